using System;

namespace ZallaTix.Sdk.Models
{
    /// <summary>
    /// A refund kept until the payment service has answered it.
    /// </summary>
    public class PendingRefund
    {
        public Guid Id { get; set; }
        public string TransactionId { get; set; } = "";
        public decimal Sum { get; set; }
        public Guid OrderId { get; set; }
    }
}
