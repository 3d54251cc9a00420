/*
 * Lifecycle states a payment can report, from authorization to refund.
 */
namespace ZallaTix.Sdk.Enums
{
    public enum PaymentStatus
    {
        AUTHORIZED,
        CONFIRMED,
        CAPTURED,
        PENDING,
        VOIDED,
        FAILED,
        PARTIALLY_REFUNDED,
        REFUNDED
    }
}
