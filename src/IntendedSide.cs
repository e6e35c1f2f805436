/// <summary>
/// Left or right; Left is 0 and Right follows as 1.
/// </summary>
public enum IntendedSide
{
	Left = 0,
	Right,
}
