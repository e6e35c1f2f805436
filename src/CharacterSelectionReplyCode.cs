//--------------------------------------------------------------------------------------------------
public enum CharacterSelectionReplyCode
{
	FailedUnclaimedFigure,
	FailedProfile,
	FailedDefault,
	/// <summary>
	/// Succeeded is last, at value 3, after the three failure codes.
	/// </summary>
	Succeeded
}
