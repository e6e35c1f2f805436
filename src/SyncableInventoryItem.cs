/*
 * Wraps an InventoryItem as a networked, JSON-saved inventory slot. Count, ItemID and
 * EquippedCorestoneID pass through to that InventoryItem and are the only values sent over the
 * network. An ItemID of zero marks an empty slot. Negative ids refer to items generated at run
 * time and held in the runtime item database. Before export, OnPreExportState snapshots those
 * items into save-data fields on the InventoryItem. After import, OnPostImportState rebuilds them
 * through the database and rewrites the ids to the newly assigned ones. m_StatComparison is never
 * saved.
 */
using Framework;
using Newtonsoft.Json;
using System;
using UnityEngine;

//---------------------------------------------------------------------------------------
[Serializable]
[JsonObject]
public class SyncableInventoryItem : NetworkSerialisable
{
    public InventoryItem                m_Item;
    [JsonIgnore]
    public StatComparison               m_StatComparison;

    //---------------------------------------------------------------------------------------
    /// <summary>
    /// Purely here for reflection to work on the json code.
    /// </summary>
    public SyncableInventoryItem()
    {
        m_Item              = new InventoryItem();
        Count               = 0;
        ItemID              = 0;
        EquippedCorestoneID = 0;
        //Needs to be initialised to empty on client. 
        m_StatComparison    = new StatComparison();
    }

    /// <summary>
    /// Unlike the parameterless constructor, this one leaves m_StatComparison null.
    /// </summary>
    public SyncableInventoryItem(int _Count, int _ItemID, int _CorestoneID)
    {
        m_Item              = new InventoryItem();

        Count               = _Count;
        ItemID              = _ItemID;
        EquippedCorestoneID = _CorestoneID;
    }

    [JsonIgnore]
    public int Count
    {
        get{ return m_Item.m_Count; }
        set{ m_Item.m_Count = value; }
    }

    [JsonIgnore]
    public int ItemID
    {
        get{ return m_Item.m_ItemID; }
        set{ m_Item.m_ItemID = value; }
    }

    [JsonIgnore]
    public int EquippedCorestoneID
    {
        get{ return m_Item.m_EquippedCorestoneID; }
        set{ m_Item.m_EquippedCorestoneID = value; }
    }

    [JsonIgnore]
    public bool IsEmpty
    {
        get
        {
            // Only the item id decides emptiness, so a slot with id 0 and a non-zero count still
            // counts as empty.
            return (m_Item.m_ItemID == 0);
        }
    }

    public void Clear()
    {
        // Only the three networked values are reset; the save-data fields on m_Item and
        // m_StatComparison are left as they are.
        Count               = 0;
        ItemID              = 0;
        EquippedCorestoneID = 0;
    }

    public virtual void Deserialise(NetworkReader reader)
    {
        // The order must match Serialise: count, item id, corestone id. Subclasses call this first
        // and then read their own fields.
        Count               = reader.ReadInt32();
        ItemID              = reader.ReadInt32();
        EquippedCorestoneID = reader.ReadInt32();
    }

    public virtual void Serialise(NetworkWriter writer)
    {
        writer.Write(Count);
        writer.Write(ItemID);
        writer.Write(EquippedCorestoneID);
    }

    //---------------------------------------------------------------------------------------
    public void OnPreExportState(UserInventory _UserInventory)
    {
        // Both save fields are reset first, so a slot that now holds server-wide items carries no
        // data left over from an earlier export.
        m_Item.m_ArmourSaveData     = null;
        m_Item.m_CorestoneSaveData  = null;

        //item id < 0 indicates it's not server wide and is created at run time
        //need to store the save data and reconstitute at run time
        if (ItemID < 0)
        {
            // The runtime item is resolved through the inventory. Any runtime item that is not a
            // corestone is stored as armour save data.
            var RuntimeItem = m_Item.Item(_UserInventory);
            if (RuntimeItem.IsCorestone())
            {
                m_Item.m_CorestoneSaveData  = new CorestoneItemSaveData(RuntimeItem as CorestoneItem);
            }
            else
            {
                m_Item.m_ArmourSaveData     = new ArmourItemSaveData(RuntimeItem as ArmourItem);
            }
        }

        // An equipped runtime corestone overwrites m_CorestoneSaveData. Example: ItemID 5 with
        // EquippedCorestoneID -3 saves only corestone data. ItemID -2 (armour) with
        // EquippedCorestoneID -3 saves both armour and corestone data.
        if (EquippedCorestoneID < 0)
        {
            var RuntimeItem = _UserInventory.GetItem(EquippedCorestoneID);
            m_Item.m_CorestoneSaveData = new CorestoneItemSaveData(RuntimeItem as CorestoneItem);
        }
    }

    //---------------------------------------------------------------------------------------
    public void OnPostImportState(RuntimeItemDatabase _RuntimeItemDatabase)
    {
        Item CurrentItem = null;
        //if we picked up a runtime save item, re-register it with the server
        //and setup the id of the runtime item
        if (m_Item.m_ArmourSaveData != null)
        {
            // The saved base item decides whether the trinket or the armour factory rebuilds the
            // item. The base RuntimeItemDatabase versions return null, so this relies on a
            // database that overrides them; with a null result, reading CurrentItem.id throws.
            var BaseItem = GameCore.ItemDatabase.GetItem(m_Item.m_ArmourSaveData.m_BaseItemID);
            if (BaseItem.IsTrinket())
            {
                CurrentItem = _RuntimeItemDatabase.CreateTrinketItemFromSaveGame(m_Item.m_ArmourSaveData);
            }
            else
            {
                CurrentItem = _RuntimeItemDatabase.CreateArmourItemFromSaveGame(m_Item.m_ArmourSaveData);
            }
            // The slot now points at the id the database assigned to the rebuilt item.
            ItemID = CurrentItem.id;
        }

        if (m_Item.m_CorestoneSaveData != null)
        {
            CurrentItem = _RuntimeItemDatabase.CreateCorestoneItemFromSaveGame(m_Item.m_CorestoneSaveData);

            //Corestone could be equipped or encased in a runtime armour item
            //handle both cases
            if (EquippedCorestoneID != 0)
            {
                EquippedCorestoneID = CurrentItem.id;
            }
            else
            {
                ItemID = CurrentItem.id;
            }
        }
    }
}
