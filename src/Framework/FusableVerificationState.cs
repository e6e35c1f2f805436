/*
 * Verification states, numbered 0 to 5 in declaration order.
 */
namespace Framework
{
	public enum FusableVerificationState
	{
		RequiresGuid,
		FetchingGuid,
		CanVerify,
		Verifying,
		VerifiedFailed,
		VerifiedSuccess,
	}
}
