//------------------------------------------
public enum VFXAttachPoint
{
	/// <summary>
	/// None is 0, and HandsAndFeet, at 9, names a combined point.
	/// </summary>
	None,
	Root,
	Head,
	Chest,
	Hands,
	Feet,
	Spine,
	LeftHand,
	RightHand,
	HandsAndFeet,
}
