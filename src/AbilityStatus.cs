/// <summary>
/// AbilityManager indexes its unavailable icons by the int value, so the order must match that list.
/// </summary>
public enum AbilityStatus
{
	Available = 0,
	InsufficientMana,
	ItemRequirementNotMet,
	Unavailable,
	Silenced,
	Stunned,
	GlobalCoolDownRunning,
	NoTarget,
	OutOfRange,
}
