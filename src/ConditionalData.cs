using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

/// <summary>
/// A test on a character (stack or tag counts, health, mana, wielded item, area contents, ...)
/// compared with m_Value by m_Operator. A struct, so owners can set fields without creating it.
/// </summary>
[System.Serializable]
public struct ConditionalData
{
    public enum Condition
    {
        None,
        StackCount,
        TagCount,
        GroupCount,
        Health,
        Mana,
        ManaPercentage,
        EnemiesInCombat,
        IsWielding,
        Area,
        Difficulty,
        NPCTags,
        NPCRace
    }

    public enum Operator
    {
        EqualTo,
        NotEqualTo,
        LessThan,
        LessThanOrEqualTo,
        GreatherThan,
        GreatherThanOrEqualTo
    }

    /// <summary>
    /// Whose state the condition reads.
    /// </summary>
    public enum Target
    {
        User,
        Target,
        Source,
        Receiver
    }

    public enum WieldType
    {
        None,
        Melee,
        MeleeOneHanded,
        MeleeTwoHanded,
        Ranged,
        RangedOneHanded,
        RangedTwoHanded,
        OneHanded,
        TwoHanded,
        Shield,
        Jetpack,
        Slashing,
        Crushing
    }

    /// <summary>
    /// Stored as enum names in JSON, so renaming a member breaks saved data.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))] public Condition m_Condition;
    [JsonConverter(typeof(StringEnumConverter))] public Operator m_Operator;
    public int m_Value;
    [JsonConverter(typeof(StringEnumConverter))] public Target m_Target;
    public bool m_FromSourceOnly;
    public int m_ID;
    public int m_Tags;

    /// <summary>
    /// Area settings used by the Area condition.
    /// </summary>
    public AreaData m_AreaData;
    [JsonConverter(typeof(StringEnumConverter))] public WieldType m_WieldType;
}
