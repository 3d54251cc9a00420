/*
 * Retries refunds that never got an answer: once a minute, as set in the base constructor, it
 * resends every stored PendingRefund through IYPayClient. Each entry leaves the store once an
 * answer below 500 arrives.
 */
using System;
using Awesome.Worker;
using ZallaTix.Sdk.Interfaces;
using ZallaTix.Sdk.Services;

namespace ZallaTix.Sdk.Workers
{
    /// <summary>
    /// Once a minute sends every pending refund again.
    /// </summary>
    public class RefundWorker : Worker
    {
        private readonly IYPayClient        _client;
        private readonly PendingRefundStore _pendingRefundStore;

        public RefundWorker(IYPayClient client, PendingRefundStore pendingRefundStore) : base(TimeSpan.FromMinutes(1))
        {
            _client             = client;
            _pendingRefundStore = pendingRefundStore;
        }

        protected override void DoWork()
        {
            foreach (var refund in _pendingRefundStore.GetAll())
            {
                // The response is not read here; Refund itself removes the entry when the service
                // has answered.
                _client.Refund(refund);
            }
        }
    }
}
