//--------------------------------------------------------------------------------------------------
public enum SelectableInventorySlot : int
{
	/// <summary>
	/// Same numbering as InventorySlot from -1 to 8, but without Unclaimed.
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
}
