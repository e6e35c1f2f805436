/// <summary>
/// Order values with None at 0, so Storm through Astral are 1 to 6.
/// </summary>
public enum Order
{
	None = 0,

	Storm,
	Nature,
	Mountain,
	Dread,
	Tech,
	Astral,
}
