/*
 * Callback shape that takes a Fusable and a callback receiving a FusableVerificationState.
 */
using Framework;

namespace Framework
{
	public delegate void FusableVerificationAction(
		Fusable fusable, 
		System.Action<FusableVerificationState> verificationResult);
}
