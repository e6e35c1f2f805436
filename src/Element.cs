/// <summary>
/// An element is an order plus one of its three schools. The order of the values follows the
/// element text table in UITextHelpers; the values are also sent as ints.
/// </summary>
public enum Element
{
	/// <summary>
	/// None is zero; ElementMod subtracts one to index its table.
	/// </summary>
	None = 0,

	Astral_Gravity,
	Astral_Lunar,
	Astral_Solar,
	Dread_Death,
	Dread_Poison,
	Dread_Shadow,
	Mountain_Crystal,
	Mountain_Earth,
	Mountain_Fire,
	Nature_Animals,
	Nature_Forest,
	Nature_Soul,
	Storm_Air,
	Storm_Lightning,
	Storm_Water,
	Tech_Explosives,
	Tech_Mechanical,
	Tech_Time,
}
