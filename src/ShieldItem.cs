/*
 * Shield subtype of AttachableItem that reports Shield and declares itself corestone-equippable.
 */
using Framework;

public class ShieldItem : AttachableItem
{
    public ShieldItem() : base() { }

    public override ItemType type { get { return ItemType.Shield; } }
    public override bool IsCorestoneEquippable { get { return true; } }

    public override string TypeName() { return "Shield"; }
}
