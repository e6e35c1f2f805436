/*
 * Result codes for consuming an account linking code, with Success at 0 and the failures numbered
 * 1 to 6 in declaration order.
 */
namespace Framework
{
	//--------------------------------------------------------------------------------------------------
	public enum ConsumeAccountLinkingCodeReplyCode
	{
		Success,
		FailedNotConnectedToServer,
		FailedUnknown,
		TimedOut,
		FailedNotFound,
		FailedNotConnectedToBackend,
		FailedCannotLinkToSameAccount,
	}
}
