//--------------------------------------------------------------------------------------------------
public enum SpecificItemType : int
{
	/// <summary>
	/// None is 0, and Melee_1H through Jetpack are numbered 1 to 5.
	/// </summary>
	None = 0,
	Melee_1H,
	Melee_2H,
	Ranged_2H,
	Shield,
	Jetpack,
}
