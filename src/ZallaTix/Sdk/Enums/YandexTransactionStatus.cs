/*
 * Local transaction states with fixed integer values; New is 0, the default.
 */
namespace ZallaTix.Sdk.Enums
{
	public enum YandexTransactionStatus
	{
		New = 0,
		Create = 1,
		Processing = 2,
		Completed = 3,
		Rollback = 4,
		Failed = 5,
		FailedPaymentToken = 6
	}
}
