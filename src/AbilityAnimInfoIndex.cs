/// <summary>
/// Indexes an ability's three animation phases; MaxNum is their count, 3.
/// </summary>
public enum AbilityAnimInfoIndex
{
	Into = 0,
	Loop,
	OutOf,
	MaxNum
}
