/*
 * Describes a currency item that cannot be equipped with corestones. It carries a currency type, a
 * finer detailed type, a dungeon map, a loot table and a token rarity, and reports the currency
 * item type and a name built from its currency type.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

public class CurrencyItem : Item
{
    [JsonConverter(typeof(StringEnumConverter))]
    public Type                     currencytype;

    [JsonConverter(typeof(StringEnumConverter))]
    public DetailedType             m_DetailedType;
    
    // For dungeon chests
    [Map]
    public int                      dungeonMapID;

    [Loot]
    public int			            lootTable;

    [JsonConverter(typeof(StringEnumConverter))]
    public TokenRarity              tokenRarity;

    public enum Type
    {
        Currency,
        Fragment,
        Crafting,
        ZoneCurrency,
        DungeonToken,
        ChestKey,
        DailyRewardToken,
    }

    public enum DetailedType
    {
        None,
        Gold,
        Zone1,
        Zone2,
        Zone3,
        Zone4,
        AstralGathering,
        DreadGathering,
        MountainGathering,
        NatureGathering,
        StormGathering,
        TechGathering,
    }

    public enum TokenRarity
    {
        Rarity1,
        Rarity2,
        Rarity3,
        Rarity4
    }

    public CurrencyItem()
    {
    }

    public override ItemType type
    {
        get
        {
            return ItemType.Currency;
        }
    }

    public override bool IsCorestoneEquippable
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Example: a Fragment currency is named "Currency (Fragment)", using the enum member's name.
    /// </summary>
    public override string TypeName()
    {
        return "Currency (" + currencytype.ToString() + ")";
    }

    /// <summary>
    /// Returns the icon value inherited from Item unchanged.
    /// </summary>
    public int GetHudIcon()
    {
        return icon;
    }
}
