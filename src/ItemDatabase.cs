/*
 * Holds every item keyed by numeric ID, plus a map from string names to IDs, both loaded from JSON
 * by DataHelper.Load. After loading, CreateFrom collects the currency-typed items into currencies,
 * which is excluded from JSON. Lookups log an error on a miss and return null or 0.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Newtonsoft.Json;

[Serializable]
public class ItemDatabase
{
    [JsonIgnore] public List<CurrencyItem> currencies = new List<CurrencyItem>();
    
    public const string filename = "Items";
    const int version = 1;

    [JsonProperty] Dictionary<int, Item> items = new Dictionary<int, Item>();
    [JsonProperty] Dictionary<string, int> exposedItems = new Dictionary<string, int>();

    public Item GetItem(int id)
    {
        // ID 0 means no item and returns null without logging.
        if (id == 0)
        {
            return null;
        }

        Item item;
        if (!items.TryGetValue(id, out item))
        {
            Debug.LogError("Failed to find item: " + id);
        }
        return item;
    }

    public int GetItemID(string id)
    {
        int itemID;
        if (!exposedItems.TryGetValue(id, out itemID))
        {
            Debug.LogError("Failed to find item: " + id);
        }

        return itemID;
    }

    /// <summary>
    /// A missing name logs once and yields ID 0, and GetItem(0) then returns null without a second
    /// error.
    /// </summary>
    public Item GetItem(string id)
    {
        int itemID = GetItemID(id);

        Item item = GetItem(itemID);

        return item;
    }

    public static ItemDatabase CreateFrom(string filename)
    {
        ItemDatabase itemDatabase = DataHelper.Load<ItemDatabase>(filename, typeof(ItemDatabase).Name, null, version);

        if (itemDatabase != null)
        {
            for (var iter = itemDatabase.items.Values.GetEnumerator(); iter.MoveNext();)
            {
                Item item = iter.Current;

                if (item.IsCurrency())
                {
                    itemDatabase.currencies.Add(item as CurrencyItem);
                }
            }
        }

        return itemDatabase;
    }

    static int CreateCompositeToyId(uint groupId, uint modelId)
    { 
        // Shifts groupId left 8 bits and ORs in modelId: group 3 and model 5 give 768 | 5 = 773. A
        // modelId above 255 spills into the group bits.
        return (int)(groupId << 8 | modelId);
    }
}
