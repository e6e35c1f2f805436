/// <summary>
/// Kinds of debuff in the flight mini-game; Damage is the only one.
/// </summary>
public enum FlightMiniGameDebuffType
{
	Damage = 0,
}
