/*
 * Request bodies for the payment service, serialised with camelCase names, so OrderId becomes
 * "orderId" and CpqrPayload becomes "cpqrPayload".
 */
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace ZallaTix.Sdk.Models.YandexModels
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class Order(string orderId, decimal amount, int quantity, string cpqrPayload, string? quickpayId, string posId, string cashierId)
    {
        public string OrderId { get; } = orderId;
        /// <summary>
        /// The amount is sent as invariant-culture text, so 150.5m becomes "150.5" on any locale
        /// and never "150,5".
        /// </summary>
        public string Amount { get; } = amount.ToString(CultureInfo.InvariantCulture);
        public int Quantity { get; } = quantity;
        public string CpqrPayload { get; } = cpqrPayload;
        public string? QuickpayId { get; } = quickpayId;
        public string PosId { get; } = posId;
        public string CashierId { get; } = cashierId;
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class RefundRequest
    {
        public string ExternalOperationId { get; set; } = "";
        /// <summary>
        /// RefundAmount is text too, so callers must format it the same invariant way as
        /// Order.Amount.
        /// </summary>
        public string RefundAmount { get; set; } = "";
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class ResolveRequest
    {
        public string? Phone { get; set; }
        public string? Email { get; set; }
        public string? Code { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class StartSessionRequest
    {
        public string CpqrPayload { get; set; } = "";
        public string QuickpayId { get; set; } = "";
    }
}
