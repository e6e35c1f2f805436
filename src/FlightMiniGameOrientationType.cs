/// <summary>
/// Ways to orient something in the flight mini-game, numbered from zero in order.
/// </summary>
public enum FlightMiniGameOrientationType
{
	TravelDirection = 0,
	OppositeDirection,
	MaintainDefaultRotation,
	DownCorridor,
}
