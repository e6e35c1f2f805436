//--------------------------------------------------------------------------------------------------
public enum InventoryCapacity : int
{
	/// <summary>
	/// Each member carries its own explicit number rather than an ordinal.
	/// </summary>
	Armour = 3,
	Trinket = 4,
	Bag = 60,
	Attachments = 16,
}
