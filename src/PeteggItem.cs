/*
 * Pet egg item subtype: it reports PetEgg, never takes corestones, and stores the character ID of
 * its pet.
 */
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
public class PeteggItem : Item
{
    [Character] public int m_PetCharacterID;

    public PeteggItem() : base()
    {
    }

    public override ItemType type { get { return ItemType.PetEgg; } }
    public override bool IsCorestoneEquippable { get { return false; } }
    public override string TypeName() { return "Pet Egg"; }
}
