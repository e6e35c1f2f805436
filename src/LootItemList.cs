/*
 * Serialisable weighted item list data: a named LootItemList wraps an array of entries. Each entry
 * has a weight instead of a drop chance, plus a typed value, a quantity range, conditions and bit
 * flags.
 */
using System;
using Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

[Serializable]
public class LootItemListEntry
{
    public enum Flags
    {
        ScaleQuantity = 1 << 0,
        ScaleChance = 1 << 1,
        ApplyPerk = 1 << 2,
    };

    public Flags m_Flags;
    [JsonConverter(typeof(StringEnumConverter))] public LootDropItemType type = LootDropItemType.Item;
    public int value = 0; // item ID, Drop table ID, etc. 
    public MinMaxRange quantityRange = new MinMaxRange(1, 1);
    public float weight;

    public GenericConditionArray conditions = new GenericConditionArray();

    /// <summary>
    /// The flags are tested with a bitwise AND, so m_Flags = 3 makes ScaleQuantity true and
    /// ApplyPerk false.
    /// </summary>
    public bool ScaleQuantity()
    {
        return ((m_Flags & Flags.ScaleQuantity) != 0);
    }

    public bool ApplyPerk()
    {
        return ((m_Flags & Flags.ApplyPerk) != 0);
    }
}

[Serializable]
public class LootItemListArray
{
    public LootItemListEntry[] entries = new LootItemListEntry[0];
}

[Serializable]
public class LootItemList
{
    public string name;
    public LootItemListArray array = new LootItemListArray();

    public override string ToString()
    {
        return this.name;
    }
}
