/*
 * FusableSlot indices, each pinned to an explicit value from 0 to 4.
 */
namespace Framework
{
    //--------------------------------------------------------------------------------------------------
    public enum FusableSlot
	{
		FusionCore = 0,
		Figure = 1,
		LeftHand = 2,
		RightHand = 3,
		Back = 4,
	}
}
