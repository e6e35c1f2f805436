/*
 * Loads drop tables, loot item lists and flight mini-game pickup lists, each keyed by int ID,
 * through DataHelper.Load, and serves lookups on them. The three getters share one pattern: ID 0
 * returns null quietly, and a missing ID logs an error and returns null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class LootDatabase
{
    public const string filename = "Loot";
    const int version = 1;

    [JsonProperty] Dictionary<int, DropTable> dropTables = new Dictionary<int, DropTable>();
    [JsonProperty] Dictionary<int, LootItemList> itemLists = new Dictionary<int, LootItemList>();
    /// <summary>
    /// Json.NET uses the field name as the property key, so the data must store pickup lists under
    /// lylatWarsPickupLists, and renaming the field changes the expected key.
    /// </summary>
    [JsonProperty] Dictionary<int, FlightMiniGamePickupList> lylatWarsPickupLists = new Dictionary<int, FlightMiniGamePickupList>();

    public DropTable GetDropTable(int ID)
    {
        if (ID == 0)
        {
            return null;
        }

        DropTable dropTable = null;

        if (!dropTables.TryGetValue(ID, out dropTable))
        {
            Debug.LogError("GetDropTable() - Failed to find drop table " + ID);
        }

        return dropTable;
    }

    public LootItemList GetLootItemList(int ID)
    {
        if (ID == 0)
        {
            return null;
        }

        LootItemList itemList = null;

        if (!itemLists.TryGetValue(ID, out itemList))
        {
            Debug.LogError("GetLootItemList() - Failed to find item list " + ID);
        }

        return itemList;
    }

    public FlightMiniGamePickupList GetFlightMiniGamePickupList(int ID)
    {
        if (ID == 0)
        {
            return null;
        }

        FlightMiniGamePickupList pickupList = null;

        if (!lylatWarsPickupLists.TryGetValue(ID, out pickupList))
        {
            Debug.LogError("GetFlightMiniGamePickupList() - Failed to find pickup list " + ID);
        }

        return pickupList;
    }

    /// <summary>
    /// Returns whatever DataHelper.Load produces for this type name and version, with no
    /// post-processing, unlike ItemDatabase.CreateFrom.
    /// </summary>
    public static LootDatabase CreateFrom(string filename)
    {
        return DataHelper.Load<LootDatabase>(filename, typeof(LootDatabase).Name, null, version);
    }
}
