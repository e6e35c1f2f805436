/*
 * Client mirror of the server's runtime item table. NetworkInitialise builds a client-mode synced
 * array and hooks its insert, remove, replace and modify events. As elements arrive, each item
 * gets a generated display name and is indexed by id in the inherited dictionary that GetItem
 * reads. Modify events leave that dictionary alone and only raise the inventory-changed event for
 * the local player.
 */
using Framework;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Client side of the runtime item database responsible for turning 
/// generated items into unique names/reps so when 
/// </summary>
[NetworkSyncId("RuntimeItemDb")]
public class RuntimeItemDatabaseClient : RuntimeItemDatabase
{
    //---------------------------------------------------------------------------------------
    // CONSTRUCTION
    //---------------------------------------------------------------------------------------

    //---------------------------------------------------------------------------------------
    public RuntimeItemDatabaseClient()
    {
    }

    //---------------------------------------------------------------------------------------
    public override void NetworkInitialise()
    {
        // The false argument builds the array in client mode. The handlers must be attached here,
        // before synced data arrives, or inserted items would never reach m_Items.
        m_ItemList = new SyncRuntimeItemArray(false);
        m_ItemList.OnElementInserted += OnItemInserted;
        m_ItemList.OnElementRemoved += OnItemRemoved;
        m_ItemList.OnElementReplaced += OnItemReplaced;
        m_ItemList.OnElementModified += OnItemModified;
    }

    //---------------------------------------------------------------------------------------
    public void OnItemInserted(int index, Item _Item)
    {
        CreateName(_Item);
        // The name is set before the item is indexed. Dictionary.Add throws if an item with this
        // id is already present.
        m_Items.Add(_Item.id, _Item);
    }

    public void OnItemRemoved(int index, Item _Item)
    {
        m_Items.Remove(_Item.id);
    }

    public void OnItemReplaced(int index, Item OldItem, Item NewItem)
    {
        CreateName(NewItem);
        // The old id is removed before the new one is added, so a replacement that keeps the same
        // id does not hit Add's duplicate-key exception.
        m_Items.Remove(OldItem.id);
        m_Items.Add(NewItem.id, NewItem);
    }

    public void OnItemModified(int index, Item NewItem)
    {
        // The m_Items entry is left untouched; listeners are told only when a local player exists.
        if(PlayerBase.Player != null)
        {
            GameEventManager.OnInventoryChanged.Invoke(PlayerBase.Player);
        }
    }

    /// <summary>
    /// The item kind picks the naming overload and the cast to the matching subclass. An item that
    /// is none of the three kinds gets an empty name, which overwrites any name it had.
    /// </summary>
    public void CreateName(Item _Item)
    {
        string ItemName = string.Empty;

        if(_Item.IsCorestone())
        {
            var CorestoneItem = _Item as CorestoneItem;
            ItemName = GameCore.ProceduralItemNames().CreateName(CorestoneItem);
        }
        else if(_Item.IsTrinket())
        {
            var TrinketItem = _Item as TrinketItem;
            ItemName = GameCore.ProceduralItemNames().CreateName(TrinketItem);
        }
        else if(_Item.IsArmour())
        {
            var ArmourItem = _Item as ArmourItem;
            ItemName = GameCore.ProceduralItemNames().CreateName(ArmourItem);
        }

        _Item.name = ItemName;
    }
}
