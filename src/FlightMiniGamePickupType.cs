/// <summary>
/// The int value indexes FlightMiniGamePickupControl.m_Entries, so the order must match it.
/// </summary>
public enum FlightMiniGamePickupType
{
	Buff = 0,
	Debuff,
	Item,
	SpeedUpgrade,
	RaceAmmo,
	Heal,
	Treacle,
	AutoSpeedBoost,
}
