/// <summary>
/// The point of the tracked image that an AR model's position offset is measured from.
/// </summary>
public enum ARConfigPositionRelativeTo
{
	CENTRE,
	TOP_LEFT,
	TOP_RIGHT,
	BOTTOM_RIGHT,
	BOTTOM_LEFT
}
