/*
 * Result codes for creating an account linking code, numbered from Success at 0 to 4.
 */
namespace Framework
{
	//--------------------------------------------------------------------------------------------------
	public enum CreateAccountLinkingCodeReplyCode
	{
		Success,
		FailedNotConnectedToServer,
		FailedUnknown,
		TimedOut,
		FailedNotConnectedToBackend,
	}
}
