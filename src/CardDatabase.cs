/*
 * Loads card definitions from a data file and indexes them three ways: all cards by integer ID,
 * non-digital cards in physicalCards, and cards by matte or shiny external ID strings. Only cards
 * is read from JSON; CreateFrom fills the other two maps after loading. CardDefinition holds a
 * card's display data, cost and stats, with its enums stored by name.
 */
using Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#region Data

[Serializable]
public class CardDatabase
{
    public const string filename = "Cards";
    private const int version = 1;

    public Dictionary<int, CardDefinition> cards = new Dictionary<int, CardDefinition>();

    [Newtonsoft.Json.JsonIgnore]
    public Dictionary<int, CardDefinition> physicalCards = new Dictionary<int, CardDefinition>();
    private Dictionary<string, CardDefinition> cardByExternalIDs = new Dictionary<string, CardDefinition>();

    /// <summary>
    /// ID 0 means no card and returns null without logging; any other missing ID logs an error and
    /// also returns null.
    /// </summary>
    public CardDefinition CardDefinition(int id)
    {
        if (id == 0)
            return null;

        CardDefinition cardDefinition = null; 
        if (!cards.TryGetValue(id, out cardDefinition))
        {
            Debug.LogError("Failed to find card: " + id);
        }
        return cardDefinition;
    }

    public CardDefinition CardDefinitionFromExternalID(string id)
    {
        CardDefinition cardDefinition = null;
        if (!cardByExternalIDs.TryGetValue(id, out cardDefinition))
        {
            Debug.LogError("Failed to find card: " + id);
        }

        return cardDefinition;
    }

    /// <summary>
    /// Reverse lookup by a linear search that compares references; throws if the definition is not
    /// in cards.
    /// </summary>
    public int ID(CardDefinition item)
    {
        return cards.First(kvp => kvp.Value == item).Key;
    }

    public static CardDatabase CreateFrom(string filename)
    {
        // Null when loading fails, in which case the indexing below is skipped.
        CardDatabase db = DataHelper.Load<CardDatabase>(filename, typeof(CardDatabase).Name, null, version);

        if (db != null)
        {
            foreach (var card in db.cards)
            {
                if (!card.Value.m_IsDigitalCard)
                {
                    // Keyed through ID(), which gives the first key holding this definition. If
                    // one definition sits under two keys, the second pass adds the same key again
                    // and Dictionary.Add throws.
                    db.physicalCards.Add(db.ID(card.Value), card.Value);
                }

                // Matte and shiny IDs share one map, so a string used twice across all cards
                // throws on Add.
                if(!StringExt.IsNullOrEmpty(card.Value.matteID))
                {
                    db.cardByExternalIDs.Add(card.Value.matteID, card.Value);
                }

                if (!StringExt.IsNullOrEmpty(card.Value.shinyID))
                {
                    db.cardByExternalIDs.Add(card.Value.shinyID, card.Value);
                }
            }
        }

        return db;
    }
}
#endregion

#region Definition

[Serializable]
public class CardDefinition
{

    /// <summary>
    /// One byte per corner; values 253 to 255 are named constants set apart from the rest of the
    /// byte range.
    /// </summary>
    public class Corners
    {
        public const byte Null = 255;
        public const byte ShowX = 254;
        public const byte ShowEmpty = 253;

        public byte tl;
        public byte tr;
        public byte bl;
        public byte br;

        public bool autoRotate = false;

        [Newtonsoft.Json.JsonIgnore]
        public byte this[int index]
        {
            get
            {
                if (index == 0) return tl;
                if (index == 1) return tr;
                if (index == 2) return bl;
                if (index == 3) return br;
                throw new System.ArgumentOutOfRangeException("index");
            }
        }
    }

    public enum Rarity
    {
        Common,
        Uncommon,
        Rare,
        RareStarter,
        RareToy,
    }

    public enum Type
    {
        Attack,
        Defend,
        Buff,
        Equipment,
        ComboAtt,
        ComboDef,
        ComboBuf,
        Hero,
        Tribute,
        Promo,
    }

    [Text]
    public int frontFacingName;
    [GameAsset]
    public int asset;
    /// <summary>
    /// These enums are stored by name, so renaming a member breaks existing data but reordering
    /// members does not.
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public Rarity rarity;
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public Element element;
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public Order order1;
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public Order order2;
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public Type type;
    [Newtonsoft.Json.JsonProperty("cost", ItemConverterType = typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public Element[] cost;
    [Newtonsoft.Json.JsonProperty("stats", ItemConverterType = typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public Element[] stats;
    public bool[] statVersions;
    public Corners corners;
    [Text]
    public int description;
    public int health;
    public int weight;

    public string matteID;
    public string shinyID;

    [Reward]
    public int reward;

    public bool m_IsDigitalCard;

    #region Cost

    [Newtonsoft.Json.JsonIgnore]
    public bool HasCost
    {
        get { return !cost.IsNullOrEmpty(); }
    }

    [Newtonsoft.Json.JsonIgnore]
    public int CostInCards
    {
        get { return cost.IsNullOrEmpty() ? 0 : cost.Length; }
    }

    /// <summary>
    /// A cost slot holding Element.None stands for an order cost; CostAsOrder then gives order2 for
    /// index 1 and order1 for any other index.
    /// </summary>
    public bool IsOrderCost(int index)
    {
        return cost[index] == Element.None;
    }

    public Element CostAsElement(int index)
    {
        return cost[index];
    }

    public Order CostAsOrder(int index)
    {
        return index == 1 ? order2 : order1;
    }
    #endregion

    #region Stats

    [Newtonsoft.Json.JsonIgnore]
    public bool HasStats
    {
        get { return !stats.IsNullOrEmpty(); }
    }

    [Newtonsoft.Json.JsonIgnore]
    public int StatCount
    {
        get { return stats.IsNullOrEmpty() ? 0 : stats.Length; }
    }

    public Element Stat(int index)
    {
        return stats[index];
    }

    /// <summary>
    /// With no statVersions every stat counts as premium; otherwise the flag at the stat's index is
    /// returned.
    /// </summary>
    public bool IsPremiumStat(int index)
    {
        if (statVersions.IsNullOrEmpty())
            return true;

        return statVersions[index];
    }

    #endregion
}
#endregion
