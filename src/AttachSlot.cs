/// <summary>
/// Index into the attached items; LeftHand and RightHand line up with the left and right special
/// button types.
/// </summary>
public enum AttachSlot
{
	LeftHand = 0,
	RightHand,
	Back,
	Num
}
