/*
 * Serialisable flight mini-game pickup lists: a named list wraps an array of entries. Each entry
 * names a pickup, buff, debuff and item type, all written as enum names, with a float weight.
 * LootDatabase stores these lists by ID.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

[Serializable]
public class FlightMiniGamePickupListEntry
{
    [JsonConverter(typeof(StringEnumConverter))] public FlightMiniGamePickupType m_PickupType;
    [JsonConverter(typeof(StringEnumConverter))] public FlightMiniGameBuffType m_BuffType;
    [JsonConverter(typeof(StringEnumConverter))] public FlightMiniGameDebuffType m_DebuffType;
    [JsonConverter(typeof(StringEnumConverter))] public FlightMiniGameItemType m_ItemType;
    public float m_Weight;
}

[Serializable]
public class FlightMiniGamePickupListArray
{
    public FlightMiniGamePickupListEntry[] entries = new FlightMiniGamePickupListEntry[0];
}

[Serializable]
public class FlightMiniGamePickupList
{
    public string name;
    public FlightMiniGamePickupListArray array = new FlightMiniGamePickupListArray();

    public override string ToString()
    {
        return this.name;
    }
}
