//--------------------------------------------------------------------------------------------------
public enum OrphanCharacterReplyCode
{
	/// <summary>
	/// Result codes in which Succeeded comes last, at value 3 rather than 0.
	/// </summary>
	FailedUnclaimedFigure,
	FailedNotFound,
	FailedUnknown,
	Succeeded
}
