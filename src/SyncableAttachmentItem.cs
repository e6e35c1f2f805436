/*
 * Inventory slot extended with accessory data: accessory id, level, current experience and a stat.
 * These fields are appended to the base network encoding, in the same order on write and read.
 * m_TotalXP is excluded from JSON and never written to the network stream, so it only holds a
 * locally set value.
 */
using Framework;
using Newtonsoft.Json;
using System;
using UnityEngine;

//---------------------------------------------------------------------------------------
[Serializable]
[JsonObject]
public class SyncableAttachmentItem : SyncableInventoryItem
{
    public AccessoryId                  m_AccessoryID;
    public int                          m_Level;
    public float                        m_CurrentXP;
    [JsonIgnore]
    public float                        m_TotalXP;

    public StatsComponent.Stat          m_Stat;
    //---------------------------------------------------------------------------------------
    /// <summary>
    /// Purely here for reflection to work on the json code.
    /// </summary>
    public SyncableAttachmentItem()
    {
    }

    /// <summary>
    /// The base parameterless constructor runs first and creates both m_Item and m_StatComparison.
    /// This constructor then swaps m_Item for a fresh InventoryItem before setting the pass-through
    /// properties.
    /// </summary>
    public SyncableAttachmentItem(AccessoryId _AccessoryID, int _Count, int _ItemID, int _CorestoneID)
    {
        m_AccessoryID       = _AccessoryID;
        m_Item              = new InventoryItem();
        Count               = _Count;
        ItemID              = _ItemID;
        EquippedCorestoneID = _CorestoneID;
        m_Level             = 1;
        m_Stat              = StatsComponent.Stat.None;
        m_CurrentXP         = 0.0f;
        m_TotalXP           = 0.0f;
    }

    public override void Deserialise(NetworkReader reader)
    {
        base.Deserialise(reader);
        // The read order must match Serialise exactly: base fields, accessory id, level, current
        // XP, then the stat as an Int32.
        m_AccessoryID       = (AccessoryId)reader.ReadNetworkSerialisable<AccessoryId>();
        m_Level             = (int)reader.ReadInt32();
        m_CurrentXP         = (float)reader.ReadSingle();
        m_Stat              = (StatsComponent.Stat)reader.ReadInt32();
    }

    public override void Serialise(NetworkWriter writer)
    {
        base.Serialise(writer);
        writer.Write(m_AccessoryID);
        writer.Write(m_Level);
        writer.Write(m_CurrentXP);
        // The enum is written as an int so that the ReadInt32 in Deserialise can cast it back.
        writer.Write((int)m_Stat);
    }
}
