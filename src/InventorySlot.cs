//--------------------------------------------------------------------------------------------------
public enum InventorySlot : int
{
	/// <summary>
	/// None is -1, so LeftHand is 0 and Unclaimed ends at 9.
	/// </summary>
	None = -1,
	LeftHand,
	RightHand,
	Back,
	Head,
	Chest,
	Legs,
	Trinket,
	Bag,
	Attachments,
	Unclaimed,
}
