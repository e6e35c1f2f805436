//------------------------------------------
public enum POI
{
	/// <summary>
	/// POI kinds Player, Location, Dungeon and Quest, numbered 0 to 3.
	/// </summary>
	Player,
	Location,
	Dungeon,
	Quest,
}
