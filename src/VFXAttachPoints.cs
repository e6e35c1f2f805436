//------------------------------------------
public enum VFXAttachPoints
{
	/// <summary>
	/// Single attach points numbered 0 to 7; NUM_ATTACH_POINTS, at 8, is their count.
	/// </summary>
	Root,
	Head,
	Chest,
	LeftHand,
	RightHand,
	LeftFoot,
	RightFoot,
	Spine,

	NUM_ATTACH_POINTS
}
