/*
 * Adapts YPayPayment's transaction results to the host's payment contract, which signals failure
 * only by throwing PaymentActionFailedException. Both methods pass the call straight through and
 * then judge the returned status, with a stricter rule for payment than for return.
 */
using System;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using ZallaTix.Sdk.Enums;
using ZallaTix.Sdk.Interfaces;
using ZallaTix.Sdk.Models;

namespace ZallaTix.Sdk.Processors
{
    /// <summary>
    /// The host's payment type: a payment must complete; a return may also stay pending for RefundWorker.
    /// </summary>
    public class YPayPaymentProcessor : IPaymentProcessor
    {
        private readonly IYPayPayment _payment;

        public YPayPaymentProcessor(IYPayPayment payment)
        {
            _payment = payment;
        }

        public void Pay(decimal sum, IOrder order, Guid transactionId, IOperationService operationService)
        {
            var transaction = _payment.Pay(order, sum, transactionId, operationService);
            // Every status except Completed counts as failure here, including Processing,
            // Rollback, Create and FailedPaymentToken, so the host never records an unfinished
            // payment as paid.
            if (transaction.Status != YandexTransactionStatus.Completed)
            {
                throw Failed(transaction);
            }
        }

        public void ReturnPayment(decimal sum, IOrder order, Guid transactionId, IOperationService operationService)
        {
            var transaction = _payment.Refund(order, sum, transactionId, operationService);
            // Processing is accepted because YPayPayment.Refund returns it when no answer came;
            // the refund is still in PendingRefundStore, and RefundWorker resends it.
            if (transaction.Status is not (YandexTransactionStatus.Completed or YandexTransactionStatus.Processing))
            {
                throw Failed(transaction);
            }
        }

        /// <summary>
        /// The message carries the status and the reason code; a null reason code prints as empty
        /// text.
        /// </summary>
        private static PaymentActionFailedException Failed(YandexTransaction transaction) =>
            new PaymentActionFailedException($"Yandex Pay: операция не выполнена, статус {transaction.Status}, причина {transaction.ReasonCode}");
    }
}
