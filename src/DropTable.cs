/*
 * Serialisable drop table data: a named DropTable wraps a DropTableArray of entries, and each
 * entry pairs a drop chance, a typed value, a quantity range and conditions with bit flags that
 * its three query methods test.
 */
using System;
using Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

[Serializable]
public class DropTableEntry
{
    public enum Flags
    {
        /// <summary>
        /// Each flag is its own bit and the queries use a bitwise AND, so m_Flags = 5 makes
        /// ScaleQuantity and ApplyPerk true and ScaleChance false.
        /// </summary>
        ScaleQuantity = 1 << 0,
        ScaleChance = 1 << 1,
        ApplyPerk = 1 << 2,
    };

    public Flags m_Flags;
    public float chanceToDrop;
    [JsonConverter(typeof(StringEnumConverter))] public LootDropItemType type = LootDropItemType.Item;
    public int value = 0; // item ID, Drop table ID, etc. 
    public MinMaxRange quantityRange = new MinMaxRange(1, 1);

    public GenericConditionArray conditions = new GenericConditionArray();

    public bool ScaleQuantity()
    {
        return ((m_Flags & Flags.ScaleQuantity) != 0);
    }

    public bool ScaleChance()
    {
        return ((m_Flags & Flags.ScaleChance) != 0);
    }

    public bool ApplyPerk()
    {
        return ((m_Flags & Flags.ApplyPerk) != 0);
    }
}

[Serializable]
public class DropTableArray
{
    public DropTableEntry[] entries = new DropTableEntry[0];
}

[Serializable]
public class DropTable
{
    public string name;
    public DropTableArray array = new DropTableArray();

    public override string ToString()
    {
        return this.name;
    }
}
