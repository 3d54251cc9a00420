/*
 * Kinds of payment operation: authorization or refund.
 */
namespace ZallaTix.Sdk.Enums
{
    public enum OperationType
    {
        AUTHORIZE,
        REFUND,
    }
}
