/// <summary>
/// FireDown shoots along the corridor; any other value aims ahead of the player.
/// </summary>
public enum FlightMiniGameFireType
{
	FireDown = 0,
}
