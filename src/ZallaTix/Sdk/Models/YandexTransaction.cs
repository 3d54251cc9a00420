/*
 * The library's own record of one payment or refund attempt, returned by YPayPayment; ReasonCode
 * is filled only when the service supplied one.
 */
using System;
using ZallaTix.Sdk.Enums;

namespace ZallaTix.Sdk.Models
{
    public class YandexTransaction
    {
        public string Id { get; set; } = "";
        public Guid OrderId { get; set; }
        public decimal Sum { get; set; }
        public YandexTransactionStatus Status { get; set; }
        public ReasonCode? ReasonCode { get; set; }
    }
}
