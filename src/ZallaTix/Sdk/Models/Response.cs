/*
 * Models of the payment service's JSON answers: a generic envelope plus one data shape for each
 * call (pay, status, refund, rollback, session start). Callers check Status or Data for null
 * before using the contents.
 */
using Newtonsoft.Json;
using ZallaTix.Sdk.Enums;

namespace ZallaTix.Sdk.Models
{
    /// <summary>
    /// The payment service's envelope. StatusCode is the HTTP code, set by the client, not read from JSON.
    /// </summary>
    public class Response<T>
    {
        public Status Status { get; set; }
        public T? Data { get; set; }
        public ReasonCode? ReasonCode { get; set; }
        public string? Reason { get; set; }
        /// <summary>
        /// JSON skips this field, so it stays 0 unless it is set after deserialising;
        /// YPayClientService's retry check treats 0 as an answer, since 0 is below 500.
        /// </summary>
        [JsonIgnore]
        public int StatusCode { get; set; }
    }

    public class PaymentResponse
    {
        public string OrderId { get; set; } = "";
        public PaymentStatus PaymentStatus { get; set; }
    }

    public class StatusResponse
    {
        public string OrderId { get; set; } = "";
        public PaymentStatus PaymentStatus { get; set; }
        public ReasonCode? ReasonCode { get; set; }
    }

    public class RefundResponse
    {
        /// <summary>
        /// Operation may be null; YPayPayment.Refund then reports the refund as Failed, not
        /// Completed.
        /// </summary>
        public Operation? Operation { get; set; }
    }

    public class Operation
    {
        public string OperationId { get; set; } = "";
        public string ExternalOperationId { get; set; } = "";
        public OperationType OperationType { get; set; }
        public Status Status { get; set; }
    }

    public class RollbackResponse
    {
        public string OrderId { get; set; } = "";
        public PaymentStatus PaymentStatus { get; set; }
    }

    public class StartSessionResponse
    {
        public string QuickpayId { get; set; } = "";
    }
}
