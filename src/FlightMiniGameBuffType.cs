/// <summary>
/// Kinds of buff in the flight mini-game, numbered from zero in declaration order.
/// </summary>
public enum FlightMiniGameBuffType
{
	DamageBoost = 0,
	Score,
	Upgrade,
}
