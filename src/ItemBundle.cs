/*
 * Bundle item subtype that reports ItemBundle, refuses corestones, and holds a loot table number
 * and required inventory space.
 */
using Framework;

public class ItemBundle : Item
{
    public int lootTable;
    public int requiredInventorySpace;

    public ItemBundle() : base() { }

    public override ItemType type { get { return ItemType.ItemBundle; } }
    public override bool IsCorestoneEquippable { get { return false; } }

    public override string TypeName() { return "Bundle"; }
}
