using Framework;

/// <summary>
/// Slot of an accessory on a figure; the int value indexes the attachment entries 0 to 2.
/// </summary>
public enum AccessorySlot
{
	LeftHand = 0,
	RightHand,
	Back,
}

public static class AccessorySlotExt
{
	public static FusableSlot ToFusableSlot(this AccessorySlot slot)
	{
		// The accessory slots follow FusionCore and Figure in FusableSlot.
		return (FusableSlot)((int)slot + (int)FusableSlot.LeftHand);
	}
}
