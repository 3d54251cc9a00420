/*
 * Reason codes for failed or cancelled payments. They are serialized to and from JSON as strings
 * instead of integers. Each EnumMember value equals its member name, so the JSON text is exactly
 * the name shown, e.g. NOT_ENOUGH_FUNDS.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ZallaTix.Sdk.Enums
{
    /// <summary>
    /// StringEnumConverter writes the EnumMember value and matches incoming strings against it. A
    /// string matching no member fails deserialization rather than mapping to UNKNOWN.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ReasonCode
    {
        [EnumMember(Value = "UNKNOWN")]
        UNKNOWN,

        [EnumMember(Value = "NOT_ENOUGH_FUNDS")]
        NOT_ENOUGH_FUNDS,

        [EnumMember(Value = "CARD_LIMIT_EXCEEDED")]
        CARD_LIMIT_EXCEEDED,

        [EnumMember(Value = "CARD_EXPIRED")]
        CARD_EXPIRED,

        [EnumMember(Value = "CARD_OPERATION_NOT_AVAILABLE")]
        CARD_OPERATION_NOT_AVAILABLE,

        [EnumMember(Value = "TRANSACTION_ACQUIRING_ERROR")]
        TRANSACTION_ACQUIRING_ERROR,

        [EnumMember(Value = "INVALID_CONFIRMATION_CODE")]
        INVALID_CONFIRMATION_CODE,

        [EnumMember(Value = "THREEDS_ERROR")]
        THREEDS_ERROR,

        [EnumMember(Value = "PAYMENT_TIMEOUT")]
        PAYMENT_TIMEOUT,

        [EnumMember(Value = "ORDER_NOT_FOUND")]
        ORDER_NOT_FOUND,

        [EnumMember(Value = "MERCHANT_AUTH_ERROR")]
        MERCHANT_AUTH_ERROR,

        [EnumMember(Value = "INVALID_AMOUNT")]
        INVALID_AMOUNT,

        [EnumMember(Value = "RECEIPT_ERROR")]
        RECEIPT_ERROR,

        [EnumMember(Value = "CLIENTS_BANK_REJECT")]
        CLIENTS_BANK_REJECT,

        [EnumMember(Value = "BINDING_NOT_FOUND")]
        BINDING_NOT_FOUND,

        [EnumMember(Value = "CARD_CHALLENGE_FAILED")]
        CARD_CHALLENGE_FAILED,

        [EnumMember(Value = "ISSUER_COUNTRY_NOT_SUPPORTED")]
        ISSUER_COUNTRY_NOT_SUPPORTED,

        [EnumMember(Value = "ORDER_TTL_REACHED")]
        ORDER_TTL_REACHED,

        [EnumMember(Value = "USER_DID_NOT_START_PAYMENT")]
        USER_DID_NOT_START_PAYMENT,

        [EnumMember(Value = "PAYMENT_RETRIED_BY_USER")]
        PAYMENT_RETRIED_BY_USER,

        [EnumMember(Value = "ORDER_CANCELED")]
        ORDER_CANCELED,

        [EnumMember(Value = "USER_CANCELLED_PAYMENT")]
        USER_CANCELLED_PAYMENT
    }
}
