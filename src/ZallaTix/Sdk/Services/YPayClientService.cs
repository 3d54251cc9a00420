/*
 * Wraps YPayCashRegisterClient for the payment code and adds a stored record for refunds: each
 * refund is written to PendingRefundStore before it is sent and removed only when the service
 * answers it. YPayPayment uses the id from GetTransactionId for every call. RefundWorker calls
 * Refund(PendingRefund) again for anything still stored.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Resto.Front.Api.Data.Orders;
using ZallaTix.Sdk.Interfaces;
using ZallaTix.Sdk.Models;

namespace ZallaTix.Sdk.Services
{
    /// <summary>
    /// Forwards to the cash-register client and keeps each refund in PendingRefundStore until the
    /// service has answered it.
    /// </summary>
    public class YPayClientService : IYPayClient
    {
        private readonly YPayCashRegisterClient _client;
        private readonly PendingRefundStore     _pendingRefundStore;

        public YPayClientService(YPayCashRegisterClient client, PendingRefundStore pendingRefundStore)
        {
            _client             = client;
            _pendingRefundStore = pendingRefundStore;
        }

        public Response<PaymentResponse> Pay(string zallaTixTransactionId, string quickpayId, string posId, string cachierId,
                                             decimal sum, string cpqrPayload, IOrder order, CancellationToken cancellationToken = default) =>
            _client.Pay(zallaTixTransactionId, quickpayId, posId, cachierId, sum, cpqrPayload, cancellationToken);

        public Response<StatusResponse> CheckStatus(string zallaTixTransactionId, CancellationToken cancellationToken = default) =>
            _client.CheckStatus(zallaTixTransactionId, cancellationToken);

        /// <summary>
        /// The refund is stored before it is sent, so a send that throws or gets no answer still
        /// leaves it stored for RefundWorker.
        /// </summary>
        public Response<RefundResponse> Refund(string zallaTixTransactionId, decimal sum, IOrder order, CancellationToken cancellationToken = default) =>
            Refund(CreatePendingRefund(zallaTixTransactionId, sum, order), cancellationToken);

        public PendingRefund CreatePendingRefund(string transactionId, decimal sum, IOrder order)
        {
            // Each pending entry gets its own Guid, which Remove matches on; refunding the same
            // transaction twice therefore creates two separate entries.
            var refund = new PendingRefund { Id = Guid.NewGuid(), TransactionId = transactionId, Sum = sum, OrderId = order.Id };
            _pendingRefundStore.Add(refund);
            return refund;
        }

        /// <summary>
        /// The refund leaves the store once the service answered below 500; otherwise RefundWorker
        /// tries it again.
        /// </summary>
        public Response<RefundResponse> Refund(PendingRefund refund, CancellationToken cancellationToken = default)
        {
            var response = _client.Refund(refund.TransactionId, refund.Sum, cancellationToken);
            // A null response or a status of 500 or above keeps the entry. Any answer below 500,
            // including a refusal, removes it for good: 409 removes it, 503 keeps it.
            if (response != null && response.StatusCode < 500)
            {
                _pendingRefundStore.Remove(refund);
            }

            // The return can be null; YPayPayment.Refund reads a null as Processing.
            return response!;
        }

        public Response<RollbackResponse> Rollback(string zallaTixTransactionId, CancellationToken cancellationToken = default) =>
            _client.Rollback(zallaTixTransactionId, cancellationToken);

        public Task SendClientInfo(string clientPhone, string clientEmail, string code = null!, CancellationToken cancellationToken = default) =>
            _client.SendClientInfo(clientPhone, clientEmail, code, cancellationToken);

        public Response<StartSessionResponse> StartSession(string id, string cpqrPayload, CancellationToken cancellationToken = default) =>
            _client.StartSession(id, cpqrPayload, cancellationToken);

        /// <summary>
        /// The same order and transaction give the same id, so a refund finds its payment.
        /// </summary>
        public string GetTransactionId(Guid transactionId, Guid orderId) => $"{orderId:N}_{transactionId:N}";
    }
}
