/*
 * Trinket subtype of ArmourItem that adds a trinket slot and a race. It reports itself not
 * corestone-equippable and applies a race restriction only for the race-specific slots. It extends
 * network serialisation by appending both enums after the base fields.
 */
using Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;
public class TrinketItem : ArmourItem
{
    [JsonConverter(typeof(StringEnumConverter))] public TrinketSlot m_TrinketSlot = TrinketSlot.Amulet;
    [JsonConverter(typeof(StringEnumConverter))] public CharacterRace m_Race = CharacterRace.None;

    public TrinketItem() : base()
    {
    }

    /// <summary>
    /// Passes Rarity and Level to ArmourItem's constructor, then copies the slot, the named-item
    /// flag and the race from BaseItem.
    /// </summary>
    public TrinketItem(TrinketItem BaseItem, int Rarity = -1, int Level = -1) : base(BaseItem, Rarity, Level)
    {
        m_TrinketSlot = BaseItem.m_TrinketSlot;
        m_IsNamedItem = BaseItem.m_IsNamedItem;
        m_Race = BaseItem.m_Race;
    }

    public override ItemType type { get { return ItemType.Trinket; } }
    public override bool IsCorestoneEquippable { get { return false; } }

    public override string TypeName() { return "Trinket"; }

    public override CharacterRace GetItemRaceRestriction() 
    {
        if (m_TrinketSlot == TrinketSlot.RaceSpecific1 ||
            m_TrinketSlot == TrinketSlot.RaceSpecific2)
        {
            return m_Race;
        }

        return CharacterRace.None;
    }

    public override void Deserialise(Framework.NetworkReader reader)
    {
        base.Deserialise(reader);
        // The order must match Serialise: base fields first, then slot and race, each as an Int32.
        m_TrinketSlot = (TrinketSlot)reader.ReadInt32();
        m_Race = (CharacterRace)reader.ReadInt32();
    }

    public override void Serialise(Framework.NetworkWriter writer)
    {
        base.Serialise(writer);
        writer.Write((int)m_TrinketSlot);
        writer.Write((int)m_Race);
    }
}
