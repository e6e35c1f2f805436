using Framework;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Client and server build this with the same base arguments; only the server flag differs.
/// </summary>
[Serializable] public class SyncRuntimeItemArray : SyncArray<Item> { public SyncRuntimeItemArray(bool isServer) : base(isServer, 0, false) { } }

/// <summary>
/// Base class for 'server side' runtime item generation.
/// Creates/destroys/holds generated items that only exist 'temporarily' on the server
/// and have unique ids that don't clash with auto generated ids.
/// Inherited class exists on the server and the client and therefore needs 
/// different client and server behaviour.
/// </summary>
public abstract class RuntimeItemDatabase : NetworkBehaviour
{    
    /// <summary>
    /// Replicated list of generated items; the client mirrors it into m_Items through the element
    /// callbacks.
    /// </summary>
    [SyncAuto][SerializeField] protected SyncRuntimeItemArray m_ItemList;
    /// <summary>
    /// Lookup by item id, filled only from m_ItemList callbacks, so it holds exactly the items
    /// currently in the synced list.
    /// </summary>
    protected Dictionary<int, Item> m_Items = new Dictionary<int, Item>(256);

    //---------------------------------------------------------------------------------------
    public SyncRuntimeItemArray ItemList()
    {
        return m_ItemList;
    }

    //---------------------------------------------------------------------------------------
    public Dictionary<int, Item> Items
    {
        get{ return m_Items; }
    }

    /// <summary>
    /// Returns null and logs an error when the id is not registered, so callers must handle a null
    /// result.
    /// </summary>
    public Item GetItem(int id)
    {
        Item returnValue;

        if(!m_Items.TryGetValue(id, out returnValue))
        {
            Debug.LogError("Failed to find runtime item: " + id);
        }

        return returnValue;
    }

    /// <summary>
    /// The base returns null for all three save-game factories; OnPostImportState reads .id from
    /// the result, so only a subclass that overrides these can be used there.
    /// </summary>
    public virtual CorestoneItem CreateCorestoneItemFromSaveGame(CorestoneItemSaveData SaveData)
    {
        return null;
    }

    public virtual TrinketItem CreateTrinketItemFromSaveGame(ArmourItemSaveData SaveData)
    {
        return null;
    }


    public virtual ArmourItem CreateArmourItemFromSaveGame(ArmourItemSaveData SaveData)
    {
        return null;
    }
}
