//--------------------------------------------------------------------------------------------------
public enum CharacterActionReplyCode
{
	/// <summary>
	/// Being first, FailedDefault is zero, so an unset reply code equals it.
	/// </summary>
	FailedDefault,
	Succeeded
}
