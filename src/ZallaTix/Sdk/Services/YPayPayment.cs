/*
 * Runs one Yandex Pay payment or refund for an order and reports the outcome as a
 * YandexTransaction rather than throwing. Pay reads what the scan and payment-screen handlers
 * stored on the order, the CPQR payload and the quickpay id. It then creates the payment and polls
 * its status. Refund sends a refund that YPayClientService keeps pending until it is answered.
 * Both derive the service id from the order and the host transaction with GetTransactionId, so a
 * refund addresses the same payment.
 */
using System;
using System.Threading;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using ZallaTix.Sdk.Enums;
using ZallaTix.Sdk.EventHandlers;
using ZallaTix.Sdk.Interfaces;
using ZallaTix.Sdk.Models;

namespace ZallaTix.Sdk.Services
{
    public class YPayPayment : IYPayPayment
    {
        /// <summary>
        /// There is a one-second pause after each check, so Pay waits about 30 seconds before it
        /// rolls back.
        /// </summary>
        private const int StatusChecks = 30;

        private readonly IYPayClient          _client;
        private readonly IExternalDataService _externalDataService;

        public YPayPayment(IYPayClient client, IExternalDataService externalDataService)
        {
            _client              = client;
            _externalDataService = externalDataService;
        }

        /// <summary>
        /// Creates the service's order for the scanned CPQR, then checks its status once a second for
        /// about half a minute; an order still not paid then is deactivated.
        /// </summary>
        public YandexTransaction Pay(IOrder order, decimal sum, Guid transactionId, IOperationService operationService)
        {
            var transaction = new YandexTransaction { Id = _client.GetTransactionId(transactionId, order.Id), OrderId = order.Id, Sum = sum };
            var payload     = _externalDataService.TryGetOrderExternalData(BarcodeScannedHandler.CpqrPayloadKey, order);
            // No payload means the order was never scanned with a CPQR, so nothing is sent to the
            // service.
            if (string.IsNullOrWhiteSpace(payload))
            {
                transaction.Status = YandexTransactionStatus.FailedPaymentToken;
                return transaction;
            }

            transaction.Status = YandexTransactionStatus.Create;
            // The quickpay id is passed as read and may be absent if no session was started or the
            // session was refused. The point of sale and cashier are the host's current ones, sent
            // as Guid text.
            var payment = _client.Pay(transaction.Id, _externalDataService.TryGetOrderExternalData(YPayService.QuickpayIdKey, order)!,
                                      operationService.GetHostTerminalPointOfSale().Id.ToString(), operationService.GetHostUser().Id.ToString(),
                                      sum, payload!, order);
            // A null response also counts as failure; the reason code then stays null.
            if (payment?.Status != Status.SUCCESS)
            {
                transaction.Status     = YandexTransactionStatus.Failed;
                transaction.ReasonCode = payment?.ReasonCode;
                return transaction;
            }

            transaction.Status = YandexTransactionStatus.Processing;
            for (var check = 0; check < StatusChecks; check++)
            {
                // A null response or null data gives a null status, which matches no case, so the
                // loop waits and checks again.
                var status = _client.CheckStatus(transaction.Id)?.Data;
                switch (status?.PaymentStatus)
                {
                    // Both CAPTURED and CONFIRMED count as paid.
                    case PaymentStatus.CAPTURED or PaymentStatus.CONFIRMED:
                        transaction.Status = YandexTransactionStatus.Completed;
                        return transaction;
                    case PaymentStatus.FAILED or PaymentStatus.VOIDED:
                        transaction.Status     = YandexTransactionStatus.Failed;
                        transaction.ReasonCode = status.ReasonCode;
                        return transaction;
                }

                // The pause comes after each check, so the first check runs at once.
                Thread.Sleep(1.Seconds());
            }

            // After 30 checks with no final status the payment is rolled back; the rollback's
            // answer is not read, and the result is Rollback either way.
            _client.Rollback(transaction.Id);
            transaction.Status = YandexTransactionStatus.Rollback;
            return transaction;
        }

        /// <summary>
        /// A refund with no answer stays pending, and RefundWorker sends it again.
        /// </summary>
        public YandexTransaction Refund(IOrder order, decimal sum, Guid transactionId, IOperationService operationService)
        {
            var transaction = new YandexTransaction { Id = _client.GetTransactionId(transactionId, order.Id), OrderId = order.Id, Sum = sum };
            // This overload first stores the refund as pending and then sends it.
            var response    = _client.Refund(transaction.Id, sum, order);
            transaction.ReasonCode = response?.ReasonCode;
            // No answer gives Processing, which the processor accepts while RefundWorker retries.
            // An answer whose operation is not SUCCESS gives Failed; the entry stays stored only
            // if that answer's code was 500 or above.
            transaction.Status = response == null ? YandexTransactionStatus.Processing
                               : response.Data?.Operation?.Status == Status.SUCCESS ? YandexTransactionStatus.Completed
                               : YandexTransactionStatus.Failed;
            return transaction;
        }
    }
}
