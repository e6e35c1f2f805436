/// <summary>
/// Items in the flight mini-game; None, value zero, stands for holding no item.
/// </summary>
public enum FlightMiniGameItemType
{
	None = 0,
	Bomb,
	HomingMissiles,
	Shield,
	Invincibility,
	SpeedBoost,
	Treacle,
}
