/*
 * Holds one character's live combat stats and derives them from equipped weapons, armour,
 * trinkets, corestones, mastery level, a bonus stat and ability effects. Create must run first: it
 * builds every stat array, the per-stat multiplicative modifier lists and the shield containers
 * that all other methods read. Initialise clears them, and SetInitialStats or
 * CalculateCurrentStats refill m_CurrentStats before health and resource are topped up to their
 * maxima. Update then handles a pending kill and regenerates resource and health each frame
 * through ModifyResource and ModifyHealth. Item comparison copies m_CurrentStats into
 * m_ItemComparisonStats, swaps items or corestones in and out, reruns the Damage/Defence/Recovery
 * formula and writes percentage changes and status flags into a bag item's StatComparison.
 */
using Framework;
using System.Collections.Generic;
using UnityEngine;

// used for stats.
[System.Serializable]
public class StatsComponent
{
    /// <summary>
    /// Master stat list. Every table and category enum below reuses these explicit numbers, so a
    /// member of any of them can be cast straight to Stat and land on the same stat. Renumbering an
    /// entry here changes what every one of those members and casts maps to.
    /// </summary>
    public enum Stat
    {
        /// <summary>
        /// Zero is the "no stat" marker: CalculateCurrentStats skips a bonus stat of None, and
        /// AdjustStatsFromAttachedItems skips an attached item whose m_Stat is None.
        /// </summary>
        None = 0,
        Health = 1,
        Resource = 2,
        IncreasedDamageDone = 3,
        IncreasedDamageReceived = 4,
        ReducedDamageDone = 5,
        ReducedDamageReceived = 6,
        IncreasedHealingDone = 7,
        IncreasedHealingReceived = 8,
        ReducedHealingDone = 9,
        ReducedHealingReceived = 10,
        IncomingMissChance = 11,
        OutgoingMissChance = 12,
        RunSpeed = 13,
        AttackSpeed = 14,
        CastSpeed = 15,
        CriticalDamage = 16,
        CriticalChance = 17,
        ReduceBaseCooldown = 18,
        ReduceAbilityCost = 19,
        Resource_Regen = 20,
        Shield_Damage_Bonus = 21,
        DPS = 22,
        Armour = 23,
        Attack = 24,
        Special = 25,
        Vitality = 26,
        Haste = 27,
        Storm_Affinity = 28,
        Nature_Affinity = 29,
        Mountain_Affinity = 30,
        Dread_Affinity = 31,
        Tech_Affinity = 32,
        Astral_Affinity = 33,
        Crit_Rating = 34,
        Storm_Resistance = 35,
        Nature_Resistance = 36,
        Mountain_Resistance = 37,
        Dread_Resistance = 38,
        Tech_Resistance = 39,
        Astral_Resistance = 40,
        Dodge_Chance = 41,
        Health_Regen = 42,
        Cooldown_Reduction = 43,
        Storm_Air_Affinity = 44,
        Storm_Lightning_Affinity = 45,
        Storm_Water_Affinity = 46,
        Nature_Animals_Affinity = 47,
        Nature_Forest_Affinity = 48,
        Nature_Soul_Affinity = 49,
        Mountain_Crystal_Affinity = 50,
        Mountain_Earth_Affinity = 51,
        Mountain_Fire_Affinity = 52,
        Dread_Death_Affinity = 53,
        Dread_Poison_Affinity = 54,
        Dread_Shadow_Affinity = 55,
        Tech_Explosives_Affinity = 56,
        Tech_Mechanical_Affinity = 57,
        Tech_Time_Affinity = 58,
        Astral_Gravity_Affinity = 59,
        Astral_Lunar_Affinity = 60,
        Astral_Solar_Affinity = 61,
        AOE_Damage = 62,
        AOE_On_Kill = 63,
        Life_Steal = 64,
        Block_Rating = 65,
        Reflect_Rating = 66,
        Resource_Bypass = 67,
        Leadership = 68,
        /// <summary>
        /// The numbered Chance_To_* stats are in s_StatsTable and FollowerStats, so m_CurrentStats
        /// has entries for them.
        /// </summary>
        Chance_To_Buff1 = 69,
        Chance_To_Buff2 = 70,
        Chance_To_Debuff1 = 71,
        Chance_To_Debuff2 = 72,
        Chance_To_Summon1 = 73,
        Chance_To_Summon2 = 74,
        /// <summary>
        /// The unnumbered Chance_To_* stats are not in s_StatsTable; in the code shown, only
        /// WarAndBattlestoneTertiaryStats refers to them.
        /// </summary>
        Chance_To_Buff = 75,
        Chance_To_Debuff = 76,
        Chance_To_Summon = 77,
        /// <summary>
        /// Order_Affinity is not in s_StatsTable. When it appears in a mastery pool,
        /// DEBUGAllocateMasteryStatPool replaces it with the character element's m_OrderAffinity
        /// stat before adding points.
        /// </summary>
        Order_Affinity = 78,
        Order_Resistance = 79,
        Elemental_Affinity = 80,
        IncreasedComboPowerGain = 81,
        /// <summary>
        /// GearPoints and TotalFragments feed the gear score in CalculateCurrentStats, which then
        /// writes GearScore itself with SetValue, so summed gear contributions to GearScore are
        /// overwritten.
        /// </summary>
        GearPoints = 82,
        TotalFragments = 83,
        GearScore = 84,
        /// <summary>
        /// Damage, Defence and Recovery are outputs: CalculateDamageDefenceAndRecoveryStats
        /// overwrites them on whichever array it is given, and the comparison code reads them back
        /// as percentages against m_CurrentStats.
        /// </summary>
        Damage = 85,
        Defence = 86,
        Recovery = 87,
        DodgeChanceModifier = 88,
        CriticalChanceFromAutoAttacks = 89,
        /// <summary>
        /// CalculateCurrentStats sets Resilience directly to the mastery level, and it only enters
        /// the debuff mitigation term of Defence.
        /// </summary>
        Resilience = 90,
        /// <summary>
        /// NumberOfCorestones and NumberOfUnlockedStats only matter as a ratio that scales the gear
        /// score, and the ratio is applied only when the corestone count is above zero.
        /// </summary>
        NumberOfCorestones = 91,
        NumberOfUnlockedStats = 92
    }

    /// <summary>
    /// Stats whose ability modifiers are combined multiplicatively. Create makes one
    /// MultiplicativeStatModifierList per entry, keyed by the stat's int value. A stat missing from
    /// this table has no list, so Register/DeregisterMultiplicativeStatModifier log an error and
    /// drop the effect, and GetMultiplicativeStatModification returns 1 for it.
    /// </summary>
    public static Stat[] s_ModifyStatMultiplicativeStatsTable = new Stat[]
    {
        Stat.IncreasedDamageDone,
        Stat.IncreasedDamageReceived,
        Stat.ReducedDamageDone,
        Stat.ReducedDamageReceived,
        Stat.IncreasedHealingDone,
        Stat.IncreasedHealingReceived,
        Stat.ReducedHealingDone,
        Stat.ReducedHealingReceived,
        Stat.IncomingMissChance,
        Stat.OutgoingMissChance,
        Stat.CriticalDamage,
        Stat.RunSpeed,
        Stat.ReduceAbilityCost,
        Stat.ReduceBaseCooldown,
        Stat.DodgeChanceModifier
    };
    /// <summary>
    /// Mirrors s_ModifyStatMultiplicativeStatsTable member for member with the same numbers. The
    /// modifier dictionary is built from the table, not from this enum, so adding a stat here alone
    /// creates no list.
    /// </summary>
    public enum ModifyStatMultiplicativeStats
    {
        IncreasedDamageDone = Stat.IncreasedDamageDone,
        IncreasedDamageReceived = Stat.IncreasedDamageReceived,
        ReducedDamageDone = Stat.ReducedDamageDone,
        ReducedDamageReceived = Stat.ReducedDamageReceived,
        IncreasedHealingDone = Stat.IncreasedHealingDone,
        IncreasedHealingReceived = Stat.IncreasedHealingReceived,
        ReducedHealingDone = Stat.ReducedHealingDone,
        ReducedHealingReceived = Stat.ReducedHealingReceived,
        IncomingMissChance = Stat.IncomingMissChance,
        OutgoingMissChance = Stat.OutgoingMissChance,
        RunSpeed = Stat.RunSpeed,
        CriticalDamage = Stat.CriticalDamage,
        ReduceBaseCooldown = Stat.ReduceBaseCooldown,
        ReduceAbilityCost = Stat.ReduceAbilityCost,
        DodgeChanceModifier = Stat.DodgeChanceModifier
    }

    /// <summary>
    /// Stats that abilities raise by plain addition. Create gives m_CurrentAdditiveAbilityStats one
    /// entry per element here. Health, Resource and Resource_Regen in that array act as fractions
    /// (MaxHealth, MaxResource and RegenResource use 1 + value), and ApplyAbilityStats copies
    /// twelve of these into m_CurrentStats on each recalculation.
    /// </summary>
    public static Stat[] s_ModifyStatAdditiveStatsTable = new Stat[]
    {
        Stat.Haste,
        Stat.Special,
        Stat.Dodge_Chance,
        Stat.Cooldown_Reduction,
        Stat.Leadership,
        Stat.Life_Steal,
        Stat.AOE_Damage,
        Stat.Block_Rating,
        Stat.Crit_Rating,
        Stat.Resource_Bypass,
        Stat.AOE_On_Kill,
        Stat.Reflect_Rating,
        Stat.Health,
        Stat.Resource,
        Stat.CastSpeed,
        Stat.AttackSpeed,
        Stat.CriticalChance,
        Stat.Resource_Regen,
        Stat.IncreasedComboPowerGain,
        Stat.CriticalChanceFromAutoAttacks
    };
    /// <summary>
    /// Same numbers as s_ModifyStatAdditiveStatsTable, though several member names differ in
    /// spelling from Stat (DodgeChance, CoolDownReduction, AoeDamage); the numeric values still
    /// match the Stat members they are assigned from.
    /// </summary>
    public enum ModifyStatAdditiveStats
    {
        Haste = Stat.Haste,
        Special = Stat.Special,
        DodgeChance = Stat.Dodge_Chance,
        CoolDownReduction = Stat.Cooldown_Reduction,
        Leadership = Stat.Leadership,
        LifeSteal = Stat.Life_Steal,
        AoeDamage = Stat.AOE_Damage,
        BlockRating = Stat.Block_Rating,
        CritRating = Stat.Crit_Rating,
        ResourceBypass = Stat.Resource_Bypass,
        AoeOnKill = Stat.AOE_On_Kill,
        ReflectRating = Stat.Reflect_Rating,
        Health = Stat.Health,
        Resource = Stat.Resource,
        AttackSpeed = Stat.AttackSpeed,
        CastSpeed = Stat.CastSpeed,
        CriticalChance = Stat.CriticalChance,
        ResourceRegen = Stat.Resource_Regen,
        IncreasedComboPowerGain = Stat.IncreasedComboPowerGain,
        CriticalChanceFromAutoAttacks = Stat.CriticalChanceFromAutoAttacks
    }

    /// <summary>
    /// Every stat that m_CurrentStats and m_ItemComparisonStats carry; Create adds one entry per
    /// element, in this order, to both arrays. Health, Resource, Resource_Regen, Order_Affinity and
    /// the multiplicative stats are absent, so they live only in the additive array or the modifier
    /// dictionary.
    /// </summary>
    public static Stat[] s_StatsTable = new Stat[]
    {  
        Stat.Shield_Damage_Bonus,
        Stat.DPS,
        Stat.Armour,
        Stat.Attack,
        Stat.Special,
        Stat.Vitality,
        Stat.Haste,
        Stat.Storm_Affinity,
        Stat.Nature_Affinity,
        Stat.Mountain_Affinity,
        Stat.Dread_Affinity,
        Stat.Tech_Affinity,
        Stat.Astral_Affinity,
        Stat.Crit_Rating,
        Stat.Storm_Resistance,
        Stat.Nature_Resistance,
        Stat.Mountain_Resistance,
        Stat.Dread_Resistance,
        Stat.Tech_Resistance,
        Stat.Astral_Resistance,
        Stat.Dodge_Chance,
        Stat.Health_Regen,
        Stat.Cooldown_Reduction,
        Stat.Storm_Air_Affinity,
        Stat.Storm_Lightning_Affinity,
        Stat.Storm_Water_Affinity,
        Stat.Nature_Animals_Affinity,
        Stat.Nature_Forest_Affinity,
        Stat.Nature_Soul_Affinity,
        Stat.Mountain_Crystal_Affinity,
        Stat.Mountain_Earth_Affinity,
        Stat.Mountain_Fire_Affinity,
        Stat.Dread_Death_Affinity,
        Stat.Dread_Poison_Affinity,
        Stat.Dread_Shadow_Affinity,
        Stat.Tech_Explosives_Affinity,
        Stat.Tech_Mechanical_Affinity,
        Stat.Tech_Time_Affinity,
        Stat.Astral_Gravity_Affinity,
        Stat.Astral_Lunar_Affinity,
        Stat.Astral_Solar_Affinity,
        Stat.AOE_Damage,
        Stat.AOE_On_Kill,
        Stat.Life_Steal,
        Stat.Block_Rating,
        Stat.Reflect_Rating,
        Stat.Resource_Bypass,
        Stat.Leadership,
        Stat.Chance_To_Buff1,
        Stat.Chance_To_Buff2,
        Stat.Chance_To_Debuff1,
        Stat.Chance_To_Debuff2,
        Stat.Chance_To_Summon1,
        Stat.Chance_To_Summon2,
        Stat.GearPoints,
        Stat.TotalFragments,
        Stat.GearScore,
        Stat.Damage,
        Stat.Defence,
        Stat.Recovery,
        Stat.Resilience,
        Stat.NumberOfCorestones,
        Stat.NumberOfUnlockedStats
    };

    /// <summary>
    /// Stats a weapon may carry; WeaponStats mirrors it and adds None = 0.
    /// </summary>
    public static Stat[] s_WeaponStatsTable = new Stat[]
    {
        Stat.Attack,
        Stat.Special,
        Stat.Vitality,
        Stat.Haste,
        Stat.Crit_Rating,
        Stat.Dodge_Chance,
        Stat.Cooldown_Reduction,
        Stat.AOE_Damage,
        Stat.AOE_On_Kill,
        Stat.Life_Steal,
        Stat.Resource_Bypass,
        Stat.Leadership
    };
    /// <summary>
    /// None = 0 so that a default WeaponStats value casts to Stat.None.
    /// </summary>
    public enum WeaponStats
    {
        None = 0,
        Attack = Stat.Attack,
        Special = Stat.Special,
        Vitality = Stat.Vitality,
        Haste = Stat.Haste,
        Crit_Rating = Stat.Crit_Rating,
        Dodge_Chance = Stat.Dodge_Chance,
        Cooldown_Reduction = Stat.Cooldown_Reduction,
        AOE_Damage = Stat.AOE_Damage,
        AOE_On_Kill = Stat.AOE_On_Kill,
        Life_Steal = Stat.Life_Steal,
        Resource_Bypass = Stat.Resource_Bypass,
        Leadership = Stat.Leadership
    };

    /// <summary>
    /// Stats a shield may carry; ShieldStats mirrors it and adds None = 0.
    /// </summary>
    public static Stat[] s_ShieldStatsTable = new Stat[]
    {
        Stat.Attack,
        Stat.Special,
        Stat.Vitality,
        Stat.Storm_Resistance,
        Stat.Nature_Resistance,
        Stat.Mountain_Resistance,
        Stat.Dread_Resistance,
        Stat.Tech_Resistance,
        Stat.Astral_Resistance,
        Stat.Dodge_Chance,
        Stat.Health_Regen,
        Stat.Cooldown_Reduction,
        Stat.Life_Steal,
        Stat.Block_Rating,
        Stat.Reflect_Rating,
        Stat.Resource_Bypass,
        Stat.Leadership
    };

    public enum ShieldStats
    {
        None = 0,
        Attack = Stat.Attack,
        Special = Stat.Special,
        Vitality = Stat.Vitality,
        Storm_Resistance = Stat.Storm_Resistance,
        Nature_Resistance = Stat.Nature_Resistance,
        Mountain_Resistance = Stat.Mountain_Resistance,
        Dread_Resistance = Stat.Dread_Resistance,
        Tech_Resistance = Stat.Tech_Resistance,
        Astral_Resistance = Stat.Astral_Resistance,
        Dodge_Chance = Stat.Dodge_Chance,
        Health_Regen = Stat.Health_Regen,
        Cooldown_Reduction = Stat.Cooldown_Reduction,
        Life_Steal = Stat.Life_Steal,
        Block_Rating = Stat.Block_Rating,
        Reflect_Rating = Stat.Reflect_Rating,
        Resource_Bypass = Stat.Resource_Bypass,
        Leadership = Stat.Leadership
    };

    /// <summary>
    /// Like the other category enums, this keeps Stat's numbers, so casting a member to Stat yields
    /// the matching stat and None casts to Stat.None.
    /// </summary>
    public enum PrimaryStats
    {
        None = 0,
        Attack = Stat.Attack,
        Special = Stat.Special,
        Vitality = Stat.Vitality
    };

    /// <summary>
    /// This enum has no None member, so its default value 0 is not one of its named members.
    /// </summary>
    public enum ScaleByStats
    {
        Attack = Stat.Attack,
        Special = Stat.Special,
        Vitality = Stat.Vitality,
        Haste = Stat.Haste,
        Crit_Rating = Stat.Crit_Rating,
        Dodge_Chance = Stat.Dodge_Chance,
        Health_Regen = Stat.Health_Regen,
        Cooldown_Reduction = Stat.Cooldown_Reduction
    };

    /// <summary>
    /// Compared with WarAndBattlestoneSecondaryStats, this set has the six resistances and
    /// Health_Regen but neither Haste nor Crit_Rating.
    /// </summary>
    public enum SpiritstoneAndArmourSecondaryStats
    {
        None = 0,
        Storm_Resistance = Stat.Storm_Resistance,
        Nature_Resistance = Stat.Nature_Resistance,
        Mountain_Resistance = Stat.Mountain_Resistance,
        Dread_Resistance = Stat.Dread_Resistance,
        Tech_Resistance = Stat.Tech_Resistance,
        Astral_Resistance = Stat.Astral_Resistance,
        Storm_Affinity = Stat.Storm_Affinity,
        Nature_Affinity = Stat.Nature_Affinity,
        Mountain_Affinity = Stat.Mountain_Affinity,
        Dread_Affinity = Stat.Dread_Affinity,
        Tech_Affinity = Stat.Tech_Affinity,
        Astral_Affinity = Stat.Astral_Affinity,
        Dodge_Chance = Stat.Dodge_Chance,
        Health_Regen = Stat.Health_Regen,
        Cooldown_Reduction = Stat.Cooldown_Reduction,
    }

    public enum SpiritstoneAndArmourTertiaryStats
    {
        None = 0,
        Storm_Air_Affinity = Stat.Storm_Air_Affinity,
        Storm_Lightning_Affinity = Stat.Storm_Lightning_Affinity,
        Storm_Water_Affinity = Stat.Storm_Water_Affinity,
        Nature_Animals_Affinity = Stat.Nature_Animals_Affinity,
        Nature_Forest_Affinity = Stat.Nature_Forest_Affinity,
        Nature_Soul_Affinity = Stat.Nature_Soul_Affinity,
        Mountain_Crystal_Affinity = Stat.Mountain_Crystal_Affinity,
        Mountain_Earth_Affinity = Stat.Mountain_Earth_Affinity,
        Mountain_Fire_Affinity = Stat.Mountain_Fire_Affinity,
        Dread_Death_Affinity = Stat.Dread_Death_Affinity,
        Dread_Poison_Affinity = Stat.Dread_Poison_Affinity,
        Dread_Shadow_Affinity = Stat.Dread_Shadow_Affinity,
        Tech_Explosives_Affinity = Stat.Tech_Explosives_Affinity,
        Tech_Mechanical_Affinity = Stat.Tech_Mechanical_Affinity,
        Tech_Time_Affinity = Stat.Tech_Time_Affinity,
        Astral_Gravity_Affinity = Stat.Astral_Gravity_Affinity,
        Astral_Lunar_Affinity = Stat.Astral_Lunar_Affinity,
        Astral_Solar_Affinity = Stat.Astral_Solar_Affinity,
        Life_Steal = Stat.Life_Steal,
        Block_Rating = Stat.Block_Rating,
        Reflect_Rating = Stat.Reflect_Rating,
        Resource_Bypass = Stat.Resource_Bypass,
        Leadership = Stat.Leadership
    };

    /// <summary>
    /// Has the six affinities plus Haste and Crit_Rating, but no resistances and no Health_Regen.
    /// </summary>
    public enum WarAndBattlestoneSecondaryStats
    {
        None = 0,
        Storm_Affinity = Stat.Storm_Affinity,
        Nature_Affinity = Stat.Nature_Affinity,
        Mountain_Affinity = Stat.Mountain_Affinity,
        Dread_Affinity = Stat.Dread_Affinity,
        Tech_Affinity = Stat.Tech_Affinity,
        Astral_Affinity = Stat.Astral_Affinity,
        Haste = Stat.Haste,
        Crit_Rating = Stat.Crit_Rating,
        Dodge_Chance = Stat.Dodge_Chance,
        Cooldown_Reduction = Stat.Cooldown_Reduction
    };

    /// <summary>
    /// Ends with the unnumbered Chance_To_* stats, which have no entry in s_StatsTable and so no
    /// slot in m_CurrentStats.
    /// </summary>
    public enum WarAndBattlestoneTertiaryStats
    {
        None = 0,
        Storm_Air_Affinity = Stat.Storm_Air_Affinity,
        Storm_Lightning_Affinity = Stat.Storm_Lightning_Affinity,
        Storm_Water_Affinity = Stat.Storm_Water_Affinity,
        Nature_Animals_Affinity = Stat.Nature_Animals_Affinity,
        Nature_Forest_Affinity = Stat.Nature_Forest_Affinity,
        Nature_Soul_Affinity = Stat.Nature_Soul_Affinity,
        Mountain_Crystal_Affinity = Stat.Mountain_Crystal_Affinity,
        Mountain_Earth_Affinity = Stat.Mountain_Earth_Affinity,
        Mountain_Fire_Affinity = Stat.Mountain_Fire_Affinity,
        Dread_Death_Affinity = Stat.Dread_Death_Affinity,
        Dread_Poison_Affinity = Stat.Dread_Poison_Affinity,
        Dread_Shadow_Affinity = Stat.Dread_Shadow_Affinity,
        Tech_Explosives_Affinity = Stat.Tech_Explosives_Affinity,
        Tech_Mechanical_Affinity = Stat.Tech_Mechanical_Affinity,
        Tech_Time_Affinity = Stat.Tech_Time_Affinity,
        Astral_Gravity_Affinity = Stat.Astral_Gravity_Affinity,
        Astral_Lunar_Affinity = Stat.Astral_Lunar_Affinity,
        Astral_Solar_Affinity = Stat.Astral_Solar_Affinity,
        AOE_Damage = Stat.AOE_Damage,
        AOE_On_Kill = Stat.AOE_On_Kill,
        Life_Steal = Stat.Life_Steal,
        Resource_Bypass = Stat.Resource_Bypass,
        Leadership = Stat.Leadership,
        Chance_To_Buff = Stat.Chance_To_Buff,
        Chance_To_Debuff = Stat.Chance_To_Debuff,
        Chance_To_Summon = Stat.Chance_To_Summon
    };

    /// <summary>
    /// The widest secondary set: resistances, affinities, Haste, Crit_Rating, Dodge_Chance,
    /// Health_Regen and Cooldown_Reduction.
    /// </summary>
    public enum TrinketSecondaryStats
    {
        None = 0,
        Storm_Resistance = Stat.Storm_Resistance,
        Nature_Resistance = Stat.Nature_Resistance,
        Mountain_Resistance = Stat.Mountain_Resistance,
        Dread_Resistance = Stat.Dread_Resistance,
        Tech_Resistance = Stat.Tech_Resistance,
        Astral_Resistance = Stat.Astral_Resistance,
        Storm_Affinity = Stat.Storm_Affinity,
        Nature_Affinity = Stat.Nature_Affinity,
        Mountain_Affinity = Stat.Mountain_Affinity,
        Dread_Affinity = Stat.Dread_Affinity,
        Tech_Affinity = Stat.Tech_Affinity,
        Astral_Affinity = Stat.Astral_Affinity,
        Haste = Stat.Haste,
        Crit_Rating = Stat.Crit_Rating,
        Dodge_Chance = Stat.Dodge_Chance,
        Health_Regen = Stat.Health_Regen,
        Cooldown_Reduction = Stat.Cooldown_Reduction,
    };

    public enum TrinketTertiaryStats
    {
        None = 0,
        Storm_Air_Affinity = Stat.Storm_Air_Affinity,
        Storm_Lightning_Affinity = Stat.Storm_Lightning_Affinity,
        Storm_Water_Affinity = Stat.Storm_Water_Affinity,
        Nature_Animals_Affinity = Stat.Nature_Animals_Affinity,
        Nature_Forest_Affinity = Stat.Nature_Forest_Affinity,
        Nature_Soul_Affinity = Stat.Nature_Soul_Affinity,
        Mountain_Crystal_Affinity = Stat.Mountain_Crystal_Affinity,
        Mountain_Earth_Affinity = Stat.Mountain_Earth_Affinity,
        Mountain_Fire_Affinity = Stat.Mountain_Fire_Affinity,
        Dread_Death_Affinity = Stat.Dread_Death_Affinity,
        Dread_Poison_Affinity = Stat.Dread_Poison_Affinity,
        Dread_Shadow_Affinity = Stat.Dread_Shadow_Affinity,
        Tech_Explosives_Affinity = Stat.Tech_Explosives_Affinity,
        Tech_Mechanical_Affinity = Stat.Tech_Mechanical_Affinity,
        Tech_Time_Affinity = Stat.Tech_Time_Affinity,
        Astral_Gravity_Affinity = Stat.Astral_Gravity_Affinity,
        Astral_Lunar_Affinity = Stat.Astral_Lunar_Affinity,
        Astral_Solar_Affinity = Stat.Astral_Solar_Affinity,
        AOE_Damage = Stat.AOE_Damage,
        AOE_On_Kill = Stat.AOE_On_Kill,
        Life_Steal = Stat.Life_Steal,
        Block_Rating = Stat.Block_Rating,
        Reflect_Rating = Stat.Reflect_Rating,
        Resource_Bypass = Stat.Resource_Bypass,
        Leadership = Stat.Leadership
    };

    /// <summary>
    /// Uses the numbered Chance_To_*1 stats rather than the unnumbered ones used by
    /// WarAndBattlestoneTertiaryStats.
    /// </summary>
    public enum FollowerStats
    {
        None = 0,
        Attack = Stat.Attack,
        Special = Stat.Special,
        Vitality = Stat.Vitality,
        Haste = Stat.Haste,
        Storm_Affinity = Stat.Storm_Affinity,
        Nature_Affinity = Stat.Nature_Affinity,
        Mountain_Affinity = Stat.Mountain_Affinity,
        Dread_Affinity = Stat.Dread_Affinity,
        Tech_Affinity = Stat.Tech_Affinity,
        Astral_Affinity = Stat.Astral_Affinity,
        Crit_Rating = Stat.Crit_Rating,
        Storm_Resistance = Stat.Storm_Resistance,
        Nature_Resistance = Stat.Nature_Resistance,
        Mountain_Resistance = Stat.Mountain_Resistance,
        Dread_Resistance = Stat.Dread_Resistance,
        Tech_Resistance = Stat.Tech_Resistance,
        Astral_Resistance = Stat.Astral_Resistance,
        Dodge_Chance = Stat.Dodge_Chance,
        Health_Regen = Stat.Health_Regen,
        Cooldown_Reduction = Stat.Cooldown_Reduction,
        Storm_Air_Affinity = Stat.Storm_Air_Affinity,
        Storm_Lightning_Affinity = Stat.Storm_Lightning_Affinity,
        Storm_Water_Affinity = Stat.Storm_Water_Affinity,
        Nature_Animals_Affinity = Stat.Nature_Animals_Affinity,
        Nature_Forest_Affinity = Stat.Nature_Forest_Affinity,
        Nature_Soul_Affinity = Stat.Nature_Soul_Affinity,
        Mountain_Crystal_Affinity = Stat.Mountain_Crystal_Affinity,
        Mountain_Earth_Affinity = Stat.Mountain_Earth_Affinity,
        Mountain_Fire_Affinity = Stat.Mountain_Fire_Affinity,
        Dread_Death_Affinity = Stat.Dread_Death_Affinity,
        Dread_Poison_Affinity = Stat.Dread_Poison_Affinity,
        Dread_Shadow_Affinity = Stat.Dread_Shadow_Affinity,
        Tech_Explosives_Affinity = Stat.Tech_Explosives_Affinity,
        Tech_Mechanical_Affinity = Stat.Tech_Mechanical_Affinity,
        Tech_Time_Affinity = Stat.Tech_Time_Affinity,
        Astral_Gravity_Affinity = Stat.Astral_Gravity_Affinity,
        Astral_Lunar_Affinity = Stat.Astral_Lunar_Affinity,
        Astral_Solar_Affinity = Stat.Astral_Solar_Affinity,
        AOE_Damage = Stat.AOE_Damage,
        AOE_On_Kill = Stat.AOE_On_Kill,
        Life_Steal = Stat.Life_Steal,
        Block_Rating = Stat.Block_Rating,
        Reflect_Rating = Stat.Reflect_Rating,
        Resource_Bypass = Stat.Resource_Bypass,
        Leadership = Stat.Leadership,
        Chance_To_Buff1 = Stat.Chance_To_Buff1,
        Chance_To_Debuff1 = Stat.Chance_To_Debuff1,
        Chance_To_Summon1 = Stat.Chance_To_Summon1
    };

    /// <summary>
    /// Indexed directly by the int value of ModuleEffect.ModifyDamageStatType in the default branch
    /// of GetMultiplicativeStatValue, so entry order must follow that enum's numbering. The first
    /// five entries are Element.None.
    /// </summary>
    private static Element[] s_ModifyDamageStatTypeElementLookUp = new Element[]
    {
        Element.None,
        Element.None,
        Element.None,
        Element.None,
        Element.None,
        Element.Astral_Gravity,
        Element.Astral_Lunar,
        Element.Astral_Solar,
        Element.Dread_Death,
        Element.Dread_Poison,
        Element.Dread_Shadow,
        Element.Mountain_Crystal,
        Element.Mountain_Earth,
        Element.Mountain_Fire,
        Element.Nature_Animals,
        Element.Nature_Forest,
        Element.Nature_Soul,
        Element.Storm_Air,
        Element.Storm_Lightning,
        Element.Storm_Water,
        Element.Tech_Explosives,
        Element.Tech_Mechanical,
        Element.Tech_Time
    };

    /// <summary>
    /// Live health. ModifyHealth clamps it between 0 (or 1 with NoKill) and MaxHealth(), and IsDead
    /// treats 0 or below as dead.
    /// </summary>
    public float m_CurrentHealth;
    /// <summary>
    /// Live resource, clamped by ModifyResource to between 0 and MaxResource().
    /// </summary>
    public float m_CurrentResource;

    /// <summary>
    /// Counts overlapping stuns: each source adds to it and later subtracts, so the character stays
    /// stunned until every stun has been removed. ModifyStunCount resets it to 0 with an error if
    /// it goes negative.
    /// </summary>
    private int m_StunCount;
    /// <summary>
    /// Counts overlapping silences the same way as m_StunCount; IsSilenced is true while it is
    /// above zero.
    /// </summary>
    private int m_SilenceCount;
    /// <summary>
    /// Blocks only negative health changes in ModifyHealth; healing still applies.
    /// </summary>
    public bool m_IsInvincible;
    /// <summary>
    /// When set, Update refills resource to the maximum each unpaused frame after regeneration.
    /// </summary>
    public bool m_InfiniteResource;

    /// <summary>
    /// Deferred kill request set by SetKilled. Update consumes it before the pause check, so it
    /// fires even while the game is paused.
    /// </summary>
    public bool m_KillMeNow;

    /// <summary>
    /// Rebuilt from zero by each CalculateCurrentStats call; everything the comparison code
    /// measures against comes from here.
    /// </summary>
    public StatsArray m_CurrentStats = null;            // Current stats
    /// <summary>
    /// Scratch array: comparison code overwrites it with Copy(m_CurrentStats) before each slot's
    /// calculation, so values left over from an earlier slot are not carried forward.
    /// </summary>
    public StatsArray m_ItemComparisonStats = null;     // Calculation stats array for item inspection & comparison
    /// <summary>
    /// Not cleared by CalculateCurrentStats, so ability contributions persist across gear
    /// recalculations. Only Initialise, or SetInitialStats with no inventory, zeroes it, and
    /// ModifyAndSetMaxHealthOrResource adds to it.
    /// </summary>
    public StatsArray m_CurrentAdditiveAbilityStats;    // Stats that come from abilities in the module 
    /// <summary>
    /// Set by Create. Several methods cast it to PlayerBase and use the result without a null
    /// check.
    /// </summary>
    protected ControllableCharacterBase m_CharacterBase;

    // multiplicative stat modifiers
    private Dictionary<int, MultiplicativeStatModifierList> m_MultiplicativeStatModifications = null;

    // shieds
    private List<ShieldEffect> m_ActiveShieldEffects = null;
    /// <summary>
    /// Maps each registered ability effect to its pooled ShieldEffect, so re-registering updates in
    /// place. It and m_ActiveShieldEffects are always added to and removed from together.
    /// </summary>
    private Dictionary<AbilityEffect, ShieldEffect> m_ShieldEffectLookup = null;

    // Disabling
    private bool m_IsDisabling = false;

    /// <summary>
    /// Leaves every container null; Create must be called before any other member is used.
    /// </summary>
    public StatsComponent()
    {
    }

    public bool IsDead()
    {
        // Health of exactly 0 counts as dead, which is why ModifyHealth with NoKill clamps to 1
        // rather than 0.
        return m_CurrentHealth <= 0.0f;
    }

    public bool IsStunned()
    {
        return m_StunCount > 0;
    }

    public bool IsSilenced()
    {
        return m_SilenceCount > 0;
    }

    /// <summary>
    /// Only flags the kill; the killing blow is dealt on the next Update through
    /// HandleKillingBlowReceived.
    /// </summary>
    public void SetKilled()
    {
        m_KillMeNow = true;
    }

    /// <summary>
    /// Returns the live list itself, not a copy, so callers see later registrations and removals.
    /// </summary>
    public List<ShieldEffect> ActiveShields() { return m_ActiveShieldEffects; }

    public virtual void Create(ControllableCharacterBase _CharacterBase)
    {
        m_CharacterBase = _CharacterBase;

        // setup current stats
        int numCurrentStats = s_StatsTable.Length;
        // Both arrays are built from the same table in the same order, so their entries line up
        // for the comparison code.
        m_CurrentStats = new StatsArray(numCurrentStats);
        m_ItemComparisonStats = new StatsArray(numCurrentStats);

        for (int i = 0; i < numCurrentStats; ++i)
        {
            m_CurrentStats.AddEntry(new StatsArrayEntry(s_StatsTable[i]));
            m_ItemComparisonStats.AddEntry(new StatsArrayEntry(s_StatsTable[i]));
        }

        // setup additive ability stats
        numCurrentStats = s_ModifyStatAdditiveStatsTable.Length;
        // Sized from and filled with s_ModifyStatAdditiveStatsTable, so only those stats can hold
        // additive ability values.
        m_CurrentAdditiveAbilityStats = new StatsArray(numCurrentStats);
        for (int i = 0; i < numCurrentStats; ++i)
        {
            m_CurrentAdditiveAbilityStats.AddEntry(new StatsArrayEntry(s_ModifyStatAdditiveStatsTable[i]));
        }

        // setup mult stat array
        numCurrentStats = s_ModifyStatMultiplicativeStatsTable.Length;
        // One empty list per multiplicative stat, keyed by the stat's int value, which is the same
        // key Register/Deregister and GetMultiplicativeStatModification compute.
        m_MultiplicativeStatModifications = new Dictionary<int, MultiplicativeStatModifierList>(numCurrentStats);
        for (int i = 0; i < numCurrentStats; ++i)
        {
            m_MultiplicativeStatModifications.Add((int)s_ModifyStatMultiplicativeStatsTable[i], new MultiplicativeStatModifierList());
        }

        // setup shield arrays
        m_ActiveShieldEffects = new List<ShieldEffect>(8);
        // Capacity 8 is only an initial size; both shield containers grow as more shields are
        // registered.
        m_ShieldEffectLookup = new Dictionary<AbilityEffect, ShieldEffect>(8);
    }

    /// <summary>
    /// Resets values without rebuilding: the arrays keep their entries and the modifier dictionary
    /// keeps its keys, only the registered effect lists are emptied. Current health and resource
    /// are not touched here.
    /// </summary>
    public virtual void Initialise(ControllableCharacterBase _CharacterBase)
    {
        m_CurrentStats.ClearValues();
        m_CurrentAdditiveAbilityStats.ClearValues();
        for (int i = 0, NumMultStats = s_ModifyStatMultiplicativeStatsTable.Length; i < NumMultStats; ++i)
        {
            MultiplicativeStatModifierList _List;
            if (m_MultiplicativeStatModifications.TryGetValue((int)s_ModifyStatMultiplicativeStatsTable[i], out _List))
            {
                _List.m_AbilityEffects.Clear();
            }
        }

        // Counters are zeroed directly, so no negative-counter error is raised.
        m_StunCount = 0;
        m_SilenceCount = 0;

        m_ActiveShieldEffects.Clear();
        m_ShieldEffectLookup.Clear();
    }

    public virtual void OnEnable()
    {
        // Clearing the flag lets CalculateCurrentStats run again, and inventory changes trigger it
        // through the listener added next.
        m_IsDisabling = false;
        GameEventManager.OnInventoryChanged.AddListener(OnInventoryChanged);
    }

    public virtual void OnDisable()
    {
        // While this flag is set, CalculateCurrentStats returns immediately, even if it is called
        // from elsewhere.
        m_IsDisabling = true;
        GameEventManager.OnInventoryChanged.RemoveListener(OnInventoryChanged);
    }

    public virtual void SetInitialStats()
    {
        // The cast result is used without a null check, so this assumes the character is a
        // PlayerBase.
        PlayerBase _Player = m_CharacterBase as PlayerBase;

        if (_Player.GetCharacterInventory() == null)
        {
            // With no inventory both arrays are zeroed, so MaxHealth falls back to the level's
            // base health and MaxResource to 1000.
            m_CurrentStats.ClearValues();
            m_CurrentAdditiveAbilityStats.ClearValues();
        }
        else
        {
            CalculateCurrentStats();
        }

        // Maxima are read after the stats are in place, so the character starts full at its
        // gear-adjusted values.
        m_CurrentHealth = MaxHealth();
        m_CurrentResource = MaxResource();
    }

    public float RemainingHealthPercentage()
    {
        // Ratio of current to maximum health, e.g. 500 of 2000 gives 0.25.
        return m_CurrentHealth / MaxHealth();
    }

    public void ModifyHealth(float Amount, bool NoKill = false)
    {
        // A dead character ignores every change, including healing; reviving must set
        // m_CurrentHealth directly, as SetToFullHealthAndResource does.
        if (IsDead())
        {
            return;
        }

        if (Amount < 0.0f)
        {
            //if an is invincible (like rolling) or we're a player with god mode enabled, then return
            if (m_IsInvincible || (((m_CharacterBase.IsNPC() || m_CharacterBase.IsNPCPet()) && CombatManager.NPCGodMode) || (m_CharacterBase.IsPlayer() && CombatManager.GodMode)))
            {
                return;
            }
        }

        // With NoKill the floor is 1, so damage can leave the character at 1 but not kill it.
        // Example: health 30, Amount -50, NoKill true gives 1; NoKill false gives 0 and IsDead
        // becomes true.
        m_CurrentHealth = Mathf.Clamp(m_CurrentHealth + Amount, NoKill ? 1.0f : 0.0f, MaxHealth());
    }

    public void ModifyResource(float Amount, bool CheckBypassStat = false)
    {
        if (CheckBypassStat)
        {
            // Bypass fraction is stat / (stat + 500): a stat of 500 gives 0.5 and 1500 gives 0.75,
            // approaching but never reaching 1.
            float BypassStat = m_CurrentStats.Value(Stat.Resource_Bypass);
            float BypassAmount = BypassStat / (BypassStat + 500.0f);

            // If the roll is below the bypass fraction, the whole change is skipped, whatever its
            // sign.
            if (RandomNumber.FloatValue(RandomNumber.Section.Generic) < BypassAmount)
            {
                return;
            }
        }

        // Clamped to between 0 and MaxResource(), so overspending stops at 0 and regeneration
        // stops at the maximum.
        m_CurrentResource = Mathf.Clamp(m_CurrentResource + Amount, 0.0f, MaxResource());
    }

    public void SetToFullHealthAndResource()
    {
        m_CurrentHealth = MaxHealth();
        m_CurrentResource = MaxResource();
    }

    public void Update()
    {
        // The flag is cleared before the call so the kill fires only once. The character is passed
        // as its own killer, with 0 damage and Element.None.
        if (m_KillMeNow)
        {
            m_KillMeNow = false;
            m_CharacterBase.HandleKillingBlowReceived(m_CharacterBase, 0.0f, Element.None, -1);
            return;
        }

        // While paused neither resource nor health regenerates, and m_InfiniteResource does not
        // refill.
        if (GameCoreClient.IsGamePaused())
        {
            return;
        }

        // Resource regenerates before health; the two are independent, so the order only matters
        // to code watching them within the frame.
        RegenResource();
        RegenHealth();

        if (m_InfiniteResource)
        {
            // Applied after regeneration, so whatever regeneration did this frame the resource
            // ends full.
            m_CurrentResource = MaxResource();
        }
    }

    protected virtual void RegenHealth()
    {
        // NPCs use their combat handler's state. Players override it below: they count as in
        // combat only while at least one NPC has them as its target.
        bool InCombat = m_CharacterBase.CombatHandler().IsInCombat();
        if (m_CharacterBase.IsPlayer())
        {
            InCombat = GameCoreClient.CombatManager.NumNPCsWithTarget(m_CharacterBase) > 0;
        }

        // Fraction of MaxHealth restored per second. Example with Health_Regen 100: in combat 100
        // × 0.00006 = 0.006; out of combat 0.05 + 100 × 0.0002 = 0.07.
        float RegenPercentPerSecond = InCombat ? m_CurrentStats.Value(Stat.Health_Regen) * 0.00006f : 0.05f + (m_CurrentStats.Value(Stat.Health_Regen) * 0.0002f);
        // Scaled by the frame's delta time and routed through ModifyHealth, so a dead character
        // does not regenerate and health stops at the maximum.
        ModifyHealth(MaxHealth() * RegenPercentPerSecond * Time.deltaTime, false);
    }

    protected virtual void RegenResource()
    {
        // Base rate is 20 per second for NPCs and NPC pets and 40 otherwise. Example: a player
        // with Resource_Regen 0.5 gets 40 × 1.5 = 60 per second.
        float RegenPerSecond = m_CharacterBase.IsNPC() || m_CharacterBase.IsNPCPet() ? 20.0f : 40.0f;
        RegenPerSecond *= 1.0f + m_CurrentAdditiveAbilityStats.Value(Stat.Resource_Regen);

        // Passes false, so regeneration is never skipped by the Resource_Bypass roll.
        ModifyResource(RegenPerSecond * Time.deltaTime, false);
    }

    public void ModifyStunCount(int Value)
    {
        // Stun changes on a dead character are ignored, so the counter stays where it was at
        // death.
        if (IsDead())
        {
            return;
        }

        m_StunCount += Value;
        if (m_StunCount < 0)
        {
            // A negative count means more removals than additions; it is logged and reset so that
            // later stuns still register.
            Debug.LogError("Stun counter is negative!");
            m_StunCount = 0;
        }

        // Set animations
        if (!IsDead() && !m_CharacterBase.CharacterController().IsPushedPulled(true) && !m_CharacterBase.IsJetpackInTransition())
        {
            if (IsStunned())
            {
                // Entering a stun stops the character and starts the "Stunned" animation with a
                // random value from 0 to 0.3, unless a stun animation is already playing.
                m_CharacterBase.StopCharacter();

                if (!m_CharacterBase.CharacterAnimationController().IsPlayingStunAnim())
                {
                    m_CharacterBase.CharacterAnimationController().SetAnimation("Stunned", 0, -1, RandomNumber.Range(0.0f, 0.3f));
                }
            }
            else if (!IsStunned())
            {
                // When the last stun is removed, SetIdleAnim is called with first argument 0 and a
                // random value from 0 to 0.3.
                m_CharacterBase.SetIdleAnim(0, -1, RandomNumber.Range(0.0f, 0.3f));
            }

            // SetIdleAnim with first argument 1 runs on every animation update here, whether
            // stunned or not.
            m_CharacterBase.SetIdleAnim(1, -1, 0.0f);
        }
    }

    public void ClearStunAndSilenceCounters()
    {
        // Unlike the Modify methods, this ignores the dead check and logs nothing.
        m_SilenceCount = 0;
        m_StunCount = 0;
    }

    public void ModifySilenceCount(int Value)
    {
        if (IsDead())
        {
            return;
        }

        // Same rules as ModifyStunCount: ignored while dead, and reset to 0 with an error if it
        // goes negative, but with no animation side effects.
        m_SilenceCount += Value;
        if (m_SilenceCount < 0)
        {
            Debug.LogError("Silence counter is negative!");
            m_SilenceCount = 0;
        }
    }

    public float ModifyAttackRateFromHaste(float AttackRate)
    {
        float HasteMod = m_CharacterBase.GetStatsComponent().m_CurrentAdditiveAbilityStats.Value(Stat.AttackSpeed);
        // Positive AttackSpeed multiplies the rate and negative AttackSpeed divides it, so equal
        // amounts are symmetric. Example: +0.25 gives rate × 1.25; -0.25 gives rate / 1.25 = 0.8 ×
        // rate.
        if (HasteMod > 0)
        {
            AttackRate *= (1.0f + HasteMod);
        }
        else
        {
            AttackRate /= (1.0f - HasteMod);
        }

        // Haste from m_CurrentStats then scales the result by a further (1 + Haste × the Percent()
        // of 0.04) factor.
        return AttackRate * (1.0f + m_CurrentStats.Value(Stat.Haste) * (0.04f).Percent());
    }

    private void SetRecommendedDifficulty()
    {
        // Maps gear score to a whole recommended difficulty, at least 1, and hands it to the
        // player state.
        float GearScore = m_CurrentStats.Value(StatsComponent.Stat.GearScore);

        float LowerGearScoreThreshold = 20000.0f;
        float UpperGearScoreThreshold = 25000.0f;

        // DifficultyScale is 0.6 up to 20000 gear score, rises linearly to 0.7 at 25000, then
        // climbs to 1.0 at 60000, after which it stays flat. Example: 22500 gives 0.6 + 0.1 × 2500
        // / 5000 = 0.65.
        float DifficultyScale = 0.6f;
        if (GearScore > LowerGearScoreThreshold)
        {
            if (GearScore <= UpperGearScoreThreshold)
                DifficultyScale = 0.6f + 0.1f * (GearScore - LowerGearScoreThreshold) / 5000.0f;
            else
                DifficultyScale = 0.7f + 0.3f * Mathf.Min(35000.0f, GearScore - UpperGearScoreThreshold) / 35000.0f;
        }

        // Quadratic in gear score capped at 35000. Example for 22500: 22500² × -0.00000003 =
        // -15.1875, plus 0.0022 × 22500 = 49.5, gives 34.3125; × 0.65 = 22.30; +1 = 23.30,
        // truncated to 23.
        float Difficulty = Mathf.Min(35000.0f, GearScore);
        Difficulty *= Difficulty;
        Difficulty *= -0.00000003f;
        Difficulty += 0.0022f * Mathf.Min(35000.0f, GearScore);
        Difficulty *= DifficultyScale;
        Difficulty++;
        // The int cast truncates, and Max keeps the result at 1 or more; a gear score of 0 gives
        // exactly 1.
        int TempDifficulty = Mathf.Max((int)Difficulty, 1);

        PlayerBase _Player = m_CharacterBase as PlayerBase;
        _Player.GetPlayerState().SetRecommendedDifficulty(TempDifficulty);
    }

    public virtual void CalculateCurrentStats()
    {
        // Skipped while disabling, so stats are left as they were when OnDisable ran.
        if (m_IsDisabling)
        {
            return;
        }

        PlayerBase _Player = m_CharacterBase as PlayerBase;
        // The mastery level drives both Resilience and the mastery stat allocation below, as well
        // as the gear score multiplier.
        int MasteryLevel = _Player.GetPlayerState().MasteryLevel();

        // Clean up accumulative stats
        m_CurrentStats.ClearValues();

        // Weapon DPS goes in first because AdjustStatsFromAttachedItems saves and restores DPS
        // around corestone stats; with DPS already present, those corestones cannot change it.
        AdjustDPSFromWeapons(m_CurrentStats);
        AdjustStatsFromAttachedItems(m_CurrentStats);

        // With no inventory, armour and trinkets contribute nothing; weapons and attached items
        // above were still counted.
        if (_Player.GetCharacterInventory() != null)
        {
            AdjustStatsFromList(m_CurrentStats, _Player.GetCharacterInventory().ArmourItems());
            AdjustStatsFromList(m_CurrentStats, _Player.GetCharacterInventory().TrinketItems());
        }

        // A flat 100 Haste is granted when exactly one one-handed weapon is equipped and no
        // shield.
        if (m_CharacterBase.CharacterAttachmentHandler().NumShieldsEquipped() == 0 && m_CharacterBase.CharacterAttachmentHandler().Num1HEquipped() == 1)
        {
            m_CurrentStats.AddValue(Stat.Haste, 100.0f);
        }

        // Resilience
        m_CurrentStats.SetValue(StatsComponent.Stat.Resilience, MasteryLevel);
        // Mastery stat points are added only for positive levels, through the round-robin pool
        // allocation below.
        if (MasteryLevel > 0)
        {
            DEBUGAllocateMasteryLevelStats(MasteryLevel);
        }

        StatsArrayEntry BonusStat = GameCoreClient.PlayerStateClient.FigureBonusStats;
        // A bonus of Stat.None is ignored; any other stat has its value added on top of gear.
        if (BonusStat.m_Stat != StatsComponent.Stat.None)
        {
            m_CurrentStats.AddValue(BonusStat.m_Stat, BonusStat.m_Value);
        }

        // Ability stats are added after gear, so the twelve copied additive values sit on top of
        // item stats.
        ApplyAbilityStats();

        m_CharacterBase.CombatHandler().ResetWeaponData(true);

        // Fragments weigh 2.5 times as much as gear points. Example: 100 fragments and 500 gear
        // points give 750 before the shield and mastery adjustments.
        float Score = m_CurrentStats.Value(Stat.TotalFragments) * 2.5f + m_CurrentStats.Value(Stat.GearPoints);

        //add level*10 to score if a shield is equipped
        if (m_CharacterBase.CharacterAttachmentHandler().NumShieldsEquipped() > 0)
            Score += Mathf.Min(m_CharacterBase.CharacterLevel(), 25) * 10.0f;
        
        // Mastery multiplier whose per-level rate shrinks as score grows, from 0.0055 at score 0
        // towards about 0.00069. Example: score 10000, mastery 10: exp(-2.7) ≈ 0.0672, so (0.55 -
        // 0.4815 × 0.9328) / 100 × 10 ≈ 0.0101, and the score becomes ≈ 10101 before the 1.6
        // scale.
        Score *= 1.0f + (0.55f - 0.4814815f * (1.0f - Mathf.Exp(-0.00027f * Score))) / 100.0f * MasteryLevel;
        Score *= 1.6f;

        // The corestone ratio adjusts the score by 0.1 × log base 6 of unlocked stats per
        // corestone. Example: a ratio of 6 gives × 1.1, a ratio of 3 gives about × 1.061, a ratio
        // of 1 leaves it unchanged.
        float numCorestones = m_CurrentStats.Value(Stat.NumberOfCorestones);
        if (numCorestones > 0)
        {
            float numUnlockedStats = m_CurrentStats.Value(Stat.NumberOfUnlockedStats);
            float unlockedRatio = numUnlockedStats / numCorestones;
            float multi1 = (Mathf.Log10(unlockedRatio) / Mathf.Log10(6.0f)) * 0.1f;
            Score *= 1 + multi1;
        }
        m_CurrentStats.SetValue(Stat.GearScore, Score);
        // DPS is lifted to the value derived from Armour whenever it is lower, so the later Damage
        // figure has a floor tied to armour.
        float stat = m_CurrentStats.Value(Stat.Armour) * (6.0f).Percent();
        float dmg = m_CurrentStats.Value(Stat.DPS);

        //raise dmg to be similar to armor (if it is lower)
        if (dmg < stat)
        {
            m_CurrentStats.SetValue(Stat.DPS, stat);
        }

        // Damage, Defence and Recovery are computed last from the finished array, after DPS and
        // GearScore are final.
        CalculateDamageDefenceAndRecoveryStats(m_CurrentStats);

        // Runs after GearScore is written so the recommended difficulty reflects this
        // recalculation.
        SetRecommendedDifficulty();
    }

    /// <summary>
    /// Works on m_ItemComparisonStats, which the caller has just copied from m_CurrentStats: it
    /// swaps the equipped corestone's stats for the new one's, then rebuilds DPS from scratch with
    /// the new ID temporarily on the item.
    /// </summary>
    public void RecalculateDPSWithNewCorestone(AttachSlot _Slot, int NewCorestoneID)
    {
        AttachedItem _Item = m_CharacterBase.CharacterAttachmentHandler().AttachedItem(_Slot);
        AdjustComparisonStatsForItemID(m_ItemComparisonStats, _Item.EquippedCorestoneID, true);
        AdjustComparisonStatsForItemID(m_ItemComparisonStats, NewCorestoneID);
        // DPS is zeroed because AdjustDPSFromWeapons adds to the existing value rather than
        // setting it.
        m_ItemComparisonStats.SetValue(Stat.DPS, 0.0f);

        // Save values
        int OriginalCorestoneID = _Item.EquippedCorestoneID;
        // The attached item is briefly changed in place so the weapon DPS lookup sees the new
        // corestone; the restore below must follow before anything else reads the item.
        _Item.EquippedCorestoneID = NewCorestoneID;

        AdjustDPSFromWeapons(m_ItemComparisonStats);

        // Restore values
        _Item.EquippedCorestoneID = OriginalCorestoneID;
    }

    /// <summary>
    /// Fills up to three comparison passes for one armour slot: ItemOnly, CorestoneOnly and
    /// Combined. Returns at once when the bag item is empty.
    /// </summary>
    public void HandleArmourStatsRecalculation(int ComparisonIndex, InventorySlot _InventorySlot, InventoryItem _InventoryItem, SyncableInventoryItem BagSyncableInventoryItem)
    {
        if (BagSyncableInventoryItem.m_Item.IsEmpty)
            return;

        Item _Item = BagSyncableInventoryItem.m_Item.Item(GameCoreClient.UserInventoryClient);
        // Same slot: the candidate armour replaces the equipped piece. The ItemOnly pass leaves
        // both pieces' corestones out of the swap.
        if (_Item.inventorySlot == _InventorySlot)
        {
            // Remove current item
            if (!_InventoryItem.IsEmpty)
            {
                AdjustComparisonStatsForItemID(m_ItemComparisonStats, _InventoryItem.m_ItemID, true);
            }

            // Add new item
            AdjustComparisonStatsForItemID(m_ItemComparisonStats, _Item.id, false);
            // The ComparingEmptySlot argument only has an effect in CorestoneOnly passes, where it
            // sets CorestoneBestUpgrade.
            HandleDamageDefenceAndRecoveryComparison(BagSyncableInventoryItem, ComparisonIndex, StatComparison.ComparisonStatsIndex.ItemOnly, _InventoryItem.IsEmpty);

            // If candidate item has corestone then calculate current stats minus the current corestone plus the new corestone and add that comparison
            if (BagSyncableInventoryItem.m_Item.m_EquippedCorestoneID != 0)
            {
                // Each later pass starts from a fresh copy of the current stats, so the ItemOnly
                // swap does not leak into it.
                m_ItemComparisonStats.Copy(m_CurrentStats);
                if (!_InventoryItem.IsEmpty && _InventoryItem.m_EquippedCorestoneID != 0)
                {
                    AdjustComparisonStatsForItemID(m_ItemComparisonStats, _InventoryItem.m_EquippedCorestoneID, true);
                }

                AdjustComparisonStatsForItemID(m_ItemComparisonStats, BagSyncableInventoryItem.m_Item.m_EquippedCorestoneID);
                HandleDamageDefenceAndRecoveryComparison(BagSyncableInventoryItem, ComparisonIndex, StatComparison.ComparisonStatsIndex.CorestoneOnly, (_InventoryItem.IsEmpty || _InventoryItem.m_EquippedCorestoneID == 0));
            }

            // Add combined
            m_ItemComparisonStats.Copy(m_CurrentStats);
            if (!_InventoryItem.IsEmpty)
            {
                AdjustComparisonStatsForItemID(m_ItemComparisonStats, _InventoryItem.m_ItemID, true);
                if (_InventoryItem.m_EquippedCorestoneID != 0)
                {
                    AdjustComparisonStatsForItemID(m_ItemComparisonStats, _InventoryItem.m_EquippedCorestoneID, true);
                }
            }

            AdjustComparisonStatsForItemID(m_ItemComparisonStats, _Item.id, false);
            if (BagSyncableInventoryItem.m_Item.m_EquippedCorestoneID != 0)
            {
                AdjustComparisonStatsForItemID(m_ItemComparisonStats, BagSyncableInventoryItem.m_Item.m_EquippedCorestoneID, false);
            }
            HandleDamageDefenceAndRecoveryComparison(BagSyncableInventoryItem, ComparisonIndex, StatComparison.ComparisonStatsIndex.Combined, _InventoryItem.IsEmpty);
        }
        else if (_Item.IsSpiritStone())
        {
            // Nothing is compared for an empty armour slot, and this branch relies on the caller's
            // fresh copy of the current stats.
            if (!_InventoryItem.IsEmpty)
            {
                if (_InventoryItem.m_EquippedCorestoneID != 0)
                {
                    AdjustComparisonStatsForItemID(m_ItemComparisonStats, _InventoryItem.m_EquippedCorestoneID, true);
                }

                AdjustComparisonStatsForItemID(m_ItemComparisonStats, _Item.id);
                HandleDamageDefenceAndRecoveryComparison(BagSyncableInventoryItem, ComparisonIndex, StatComparison.ComparisonStatsIndex.CorestoneOnly, (_InventoryItem.m_EquippedCorestoneID == 0));
                CopyDamageDefenceAndRecoveryToCombined(BagSyncableInventoryItem, ComparisonIndex, StatComparison.ComparisonStatsIndex.CorestoneOnly);
            }
        }
        else if (BagSyncableInventoryItem.m_Item.m_EquippedCorestoneID != 0)
        {
            if (!_InventoryItem.IsEmpty)
            {
                // If candidate item has corestone and current item has different corestone then calculate stats with equipped item and candidate corestone forl gear compare
                m_ItemComparisonStats.Copy(m_CurrentStats);
                if (_InventoryItem.m_EquippedCorestoneID != 0)
                {
                    AdjustComparisonStatsForItemID(m_ItemComparisonStats, _InventoryItem.m_EquippedCorestoneID, true);
                }

                AdjustComparisonStatsForItemID(m_ItemComparisonStats, BagSyncableInventoryItem.m_Item.m_EquippedCorestoneID);
                HandleDamageDefenceAndRecoveryComparison(BagSyncableInventoryItem, ComparisonIndex, StatComparison.ComparisonStatsIndex.CorestoneOnly, (_InventoryItem.m_EquippedCorestoneID == 0));
            }
        }
    }

    private void CopyDamageDefenceAndRecoveryToCombined(SyncableInventoryItem BagSyncableInventoryItem, int ComparisonIndex, StatComparison.ComparisonStatsIndex fromComparisonStatsIndex)
    {
        // Copies the whole damage/defence/recovery entry for one pass into the Combined entry of
        // the same slot.
        BagSyncableInventoryItem.m_StatComparison.m_StatComparisons[ComparisonIndex].m_DDRStats[(int)StatComparison.ComparisonStatsIndex.Combined].Copy(BagSyncableInventoryItem.m_StatComparison.m_StatComparisons[ComparisonIndex].m_DDRStats[(int)fromComparisonStatsIndex]);
    }

    public void HandleTrinketStatsRecalculation(int ComparisonIndex, TrinketSlot _TrinketSlot, InventoryItem _InventoryItem, SyncableInventoryItem BagSyncableInventoryItem)
    {
        // Skipped for an empty bag item, for a bag item that is not a trinket, for a race mismatch
        // (race None fits everyone) and for a different trinket slot.
        if (BagSyncableInventoryItem.m_Item.IsEmpty)
            return;

        Item _Item = BagSyncableInventoryItem.m_Item.Item(GameCoreClient.UserInventoryClient);
        TrinketItem _TrinketItem = _Item as TrinketItem;
        if (_TrinketItem == null)
            return;

        if (_TrinketItem.m_Race != CharacterRace.None && _TrinketItem.m_Race != m_CharacterBase.Race())
            return;

        if (_TrinketItem.m_TrinketSlot != _TrinketSlot)
            return;

        // Remove current item
        if (!_InventoryItem.IsEmpty)
        {
            AdjustComparisonStatsForItemID(m_ItemComparisonStats, _InventoryItem.m_ItemID, true);
        }

        // Add new item
        AdjustComparisonStatsForItemID(m_ItemComparisonStats, _Item.id, false);
        // Trinkets get only the item pass; corestones are not compared here.
        HandleDamageDefenceAndRecoveryComparison(BagSyncableInventoryItem, ComparisonIndex, StatComparison.ComparisonStatsIndex.ItemOnly, false);

        // Hack for trinkets, dont calc these separately, so just copy the values across
        CopyDamageDefenceAndRecoveryToCombined(BagSyncableInventoryItem, ComparisonIndex, StatComparison.ComparisonStatsIndex.ItemOnly);
    }

    /// <summary>
    /// Percentage change with a zero baseline special case. Examples: 120 vs 100 gives 20, 80 vs
    /// 100 gives -20, 5 vs 0 gives 999, and 0 vs 0 gives 0.
    /// </summary>
    private float CalcPercentageChange(float NewValue, float OldValue)
    {
        // Special case
        if (OldValue == 0.0f)
        {
            if (NewValue == 0.0f)
            {
                return 0.0f;
            }
            else
            {
                return 999.0f;
            }
        }

        return ((NewValue - OldValue) / OldValue) * 100.0f;
    }

    private void HandleDamageDefenceAndRecoveryComparison(SyncableInventoryItem BagSyncableInventoryItem, int ComparisonIndex, StatComparison.ComparisonStatsIndex comparisonStatsIndex, bool ComparingEmptySlot)
    {
        // Overwrites Damage, Defence and Recovery on the comparison array; the current array
        // already holds its own from CalculateCurrentStats.
        CalculateDamageDefenceAndRecoveryStats(m_ItemComparisonStats);

        float ComparisonDamage = m_ItemComparisonStats.Value(StatsComponent.Stat.Damage);
        float ComparisonDefence = m_ItemComparisonStats.Value(StatsComponent.Stat.Defence);
        float ComparisonRecovery = m_ItemComparisonStats.Value(StatsComponent.Stat.Recovery);

        // Calculate overall change
        float CurrentDamage = m_CurrentStats.Value(StatsComponent.Stat.Damage);
        float CurrentDefence = m_CurrentStats.Value(StatsComponent.Stat.Defence);
        float CurrentRecovery = m_CurrentStats.Value(StatsComponent.Stat.Recovery);
        // Overall change averages the damage ratio with a defence ratio that counts recovery ten
        // times. Example: damage 110/100 = 1.1; defence 1000 + 10 × 65 = 1650 against 1000 + 10 ×
        // 50 = 1500 gives 1.1; the overall value is 1.1.
        float overallChange = ((ComparisonDamage / CurrentDamage) + ((ComparisonDefence + ComparisonRecovery * 10.0f) / (CurrentDefence + CurrentRecovery * 10.0f))) / 2.0f;

        StatComparison.StatComparisonEntry statComparisonEntry = BagSyncableInventoryItem.m_StatComparison.m_StatComparisons[ComparisonIndex];

        // Each pass writes its own entry indexed by the pass type, so the ItemOnly, CorestoneOnly
        // and Combined results for a slot sit side by side.
        statComparisonEntry.m_DDRStats[(int)comparisonStatsIndex].m_Damage = CalcPercentageChange(ComparisonDamage, CurrentDamage);
        statComparisonEntry.m_DDRStats[(int)comparisonStatsIndex].m_Defence = CalcPercentageChange(ComparisonDefence, CurrentDefence);
        statComparisonEntry.m_DDRStats[(int)comparisonStatsIndex].m_Recovery = CalcPercentageChange(ComparisonRecovery, CurrentRecovery);
        // m_OverallChange is written only by CorestoneOnly passes, so the best-corestone scan
        // later ranks slots on corestone results alone.
        if (comparisonStatsIndex == StatComparison.ComparisonStatsIndex.CorestoneOnly)
        {
            statComparisonEntry.m_OverallChange = overallChange;
            // no item equipped, compare as best upgrade
            if (ComparingEmptySlot)
            {
                statComparisonEntry.m_ComparisonStatus |= StatComparison.ComparisonStatus.CorestoneBestUpgrade;
            }
        }

        // Status flags are ORed in, so every pass run for a slot leaves its mark, and an upgrade
        // flag needs the overall change above 1.0.
        if (comparisonStatsIndex == StatComparison.ComparisonStatsIndex.ItemOnly)
        {
            statComparisonEntry.m_ComparisonStatus |= StatComparison.ComparisonStatus.ItemChange;
        }
        else if (comparisonStatsIndex == StatComparison.ComparisonStatsIndex.CorestoneOnly)
        {
            statComparisonEntry.m_ComparisonStatus |= StatComparison.ComparisonStatus.CorestoneChange;
        }
        else
        {
            statComparisonEntry.m_ComparisonStatus |= StatComparison.ComparisonStatus.CombinedChange;
        }

        // An increase
        if (overallChange > 1.0f)
        {
            if (comparisonStatsIndex == StatComparison.ComparisonStatsIndex.ItemOnly)
            {
                statComparisonEntry.m_ComparisonStatus |= StatComparison.ComparisonStatus.ItemUpgrade;
            }
            else if (comparisonStatsIndex == StatComparison.ComparisonStatsIndex.CorestoneOnly)
            {
                statComparisonEntry.m_ComparisonStatus |= StatComparison.ComparisonStatus.CorestoneUpgrade;
            }
            else
            {
                statComparisonEntry.m_ComparisonStatus |= StatComparison.ComparisonStatus.CombinedUpgrade;
            }
        }
    }

    public void CalculateItemComparisonStats(SyncableInventoryItem BagSyncableInventoryItem)
    {
        // Runs one comparison per slot index, 0 to 8: two attachment slots, three armour slots and
        // four trinket slots, then picks the best corestone slot and the first upgraded slot.
        PlayerBase _Player = m_CharacterBase as PlayerBase;

        BagSyncableInventoryItem.m_StatComparison.Clear();

        for (int K = 0; K < 9; ++K)
        {
            // Every slot starts from the current stats, so changes made for one slot never carry
            // into the next.
            m_ItemComparisonStats.Copy(m_CurrentStats);
            switch (K)
            {
                case 0:
                case 1:
                    {
                        //now handle corestone stat comparisons as long as incoming item has a corestone and we have a stone in that weapon
                        if (!BagSyncableInventoryItem.IsEmpty)
                        {
                            // K itself is cast to AttachSlot for slots 0 and 1, and nothing is
                            // compared when that slot is empty.
                            InventoryItem _InventorySlotItem = m_CharacterBase.CharacterAttachmentHandler().GetInventoryItem((AttachSlot)K);
                            if (!_InventorySlotItem.IsEmpty)
                            {
                                Item _Item = BagSyncableInventoryItem.m_Item.Item(GameCoreClient.UserInventoryClient);
                                bool CompareCorestones = false;

                                Item _InventoryItem = _InventorySlotItem.Item(GameCoreClient.UserInventoryClient);
                                // Shields compare corestones through stat adjustment: the new
                                // stone is either the candidate itself when it is a spiritstone,
                                // or the candidate's socketed corestone.
                                if (_InventoryItem.IsShield())
                                {
                                    int NewCorestoneID = 0;
                                    if (_Item.IsSpiritStone())
                                    {
                                        NewCorestoneID = _Item.id;
                                    }
                                    else if (BagSyncableInventoryItem.m_Item.m_EquippedCorestoneID != 0)
                                    {
                                        NewCorestoneID = BagSyncableInventoryItem.m_Item.m_EquippedCorestoneID;
                                    }

                                    //set current item to candidate item (with or without corestone)
                                    if (NewCorestoneID != 0)
                                    {
                                        // The shield's current corestone stats are removed before
                                        // the new stone's are added, so the net change is the
                                        // difference between them.
                                        AdjustComparisonStatsForItemID(m_ItemComparisonStats, _InventorySlotItem.m_EquippedCorestoneID, true);
                                        AdjustComparisonStatsForItemID(m_ItemComparisonStats, NewCorestoneID);
                                        CompareCorestones = true;
                                    }
                                }
                                else if (_InventoryItem.IsOneHandedWeapon() && _Item.IsBattleStone())
                                {
                                    // Weapons compare corestones through DPS: battlestones for
                                    // one-handed weapons and warstones for two-handed ones, each
                                    // recalculated with the candidate stone in place.
                                    RecalculateDPSWithNewCorestone((AttachSlot)K, _Item.id);
                                    CompareCorestones = true;
                                }
                                else if (_InventoryItem.IsTwoHandedWeapon() && _Item.IsWarStone())
                                {
                                    RecalculateDPSWithNewCorestone((AttachSlot)K, _Item.id);
                                    CompareCorestones = true;
                                }

                                if (CompareCorestones)
                                {
                                    // The empty-slot flag here means the equipped item has no
                                    // corestone, which marks the result as a best upgrade.
                                    HandleDamageDefenceAndRecoveryComparison(BagSyncableInventoryItem, K, StatComparison.ComparisonStatsIndex.CorestoneOnly,
                                        (_InventorySlotItem.m_EquippedCorestoneID == 0));
                                    // if you bought something with a corestone from the shop and it was better than your gear in terms of damage/defence/recovery, add that to the overall change so you won't get the notification that the upgrade is better in terms of gear score but not damage/defence/recovery
                                    CopyDamageDefenceAndRecoveryToCombined(BagSyncableInventoryItem, K, StatComparison.ComparisonStatsIndex.CorestoneOnly);
                                }
                            }
                        }
                        break;
                    }
                case 2:
                    {
                        HandleArmourStatsRecalculation(K, InventorySlot.Head, _Player.GetCharacterInventory().ArmourItems()[0].m_Item, BagSyncableInventoryItem);
                        break;
                    }
                case 3:
                    {
                        HandleArmourStatsRecalculation(K, InventorySlot.Chest, _Player.GetCharacterInventory().ArmourItems()[1].m_Item, BagSyncableInventoryItem);
                        break;
                    }
                case 4:
                    {
                        HandleArmourStatsRecalculation(K, InventorySlot.Legs, _Player.GetCharacterInventory().ArmourItems()[2].m_Item, BagSyncableInventoryItem);
                        break;
                    }
                case 5:
                    {
                        HandleTrinketStatsRecalculation(K, TrinketSlot.Amulet, _Player.GetCharacterInventory().TrinketItems()[0].m_Item, BagSyncableInventoryItem);
                        break;
                    }
                case 6:
                    {
                        HandleTrinketStatsRecalculation(K, TrinketSlot.Ring, _Player.GetCharacterInventory().TrinketItems()[1].m_Item, BagSyncableInventoryItem);
                        break;
                    }
                case 7:
                    {
                        HandleTrinketStatsRecalculation(K, TrinketSlot.RaceSpecific1, _Player.GetCharacterInventory().TrinketItems()[2].m_Item, BagSyncableInventoryItem);
                        break;
                    }
                case 8:
                    {
                        HandleTrinketStatsRecalculation(K, TrinketSlot.RaceSpecific2, _Player.GetCharacterInventory().TrinketItems()[3].m_Item, BagSyncableInventoryItem);
                        break;
                    }
            }
        }

        //find the corestone with the largest DDR change and flag it as the best corestone upgrade
        float LargestCorestoneChange = -1.0f;
        // Finds the slot with the largest m_OverallChange. Ties keep the lowest index because the
        // comparison is strict.
        int LargestCorestoneChangeIndex = -1;
        for (int i = 0; i < 9; ++i)
        {
            float DdrChange = BagSyncableInventoryItem.m_StatComparison.m_StatComparisons[i].m_OverallChange;
            if (DdrChange > LargestCorestoneChange)
            {
                LargestCorestoneChange = DdrChange;
                LargestCorestoneChangeIndex = i;
            }
        }
        // The index is stored even when no change exceeds 1.0; only the CorestoneBestUpgrade flag
        // requires an actual increase.
        BagSyncableInventoryItem.m_StatComparison.m_BestCorestoneUpgradeIndex = LargestCorestoneChangeIndex;
        if (LargestCorestoneChangeIndex != -1 && LargestCorestoneChange > 1.0f)
            BagSyncableInventoryItem.m_StatComparison.m_StatComparisons[LargestCorestoneChangeIndex].m_ComparisonStatus |= StatComparison.ComparisonStatus.CorestoneBestUpgrade;


        // Records the first slot, in slot order, flagged as an item or combined upgrade; if none
        // is flagged the index is left as Clear set it.
        for (int i = 0; i < 9; ++i)
        {
            if ((BagSyncableInventoryItem.m_StatComparison.m_StatComparisons[i].m_ComparisonStatus & (StatComparison.ComparisonStatus.ItemUpgrade | StatComparison.ComparisonStatus.CombinedUpgrade)) != 0)
            {
                BagSyncableInventoryItem.m_StatComparison.m_ItemUpgradeIndex = i;
                break;
            }
        }
    }

    /// <summary>
    /// Writes Damage, Defence and Recovery into the given array. Equipment checks (shields, weapon
    /// types, auto attacks) come from the character's current loadout even when the array holds a
    /// comparison.
    /// </summary>
    public void CalculateDamageDefenceAndRecoveryStats(StatsArray StatList)
    {
        float BaseDamageValue = StatList.Value(StatsComponent.Stat.DPS);
        // A 0.6 burst bonus applies whenever at least one shield is equipped.
        float IncreasedDPSWithTwohandedWeapon = m_CharacterBase.CharacterAttachmentHandler().NumShieldsEquipped() > 0 ? 0.6f : 0.0f;
        float ScaleDamageByAttack = StatList.Value(StatsComponent.Stat.Attack) * (0.14f).Percent();
        float ScaleDamageBySpecial = StatList.Value(StatsComponent.Stat.Special) * (0.12f).Percent();
        float CritOutgoingDamage = StatList.Value(StatsComponent.Stat.Haste) * (0.04f).Percent();
        float CritRatingModifier = StatList.Value(StatsComponent.Stat.Crit_Rating);
        // Crit chance adds rating / (rating + 1750) to a base chance; a rating of 1750 adds 0.5.
        float CritChance = 5.0f.Percent() + CritRatingModifier / (CritRatingModifier + 1750.0f);
        CombatData.ElementalStats characterElementalStats = CombatData.GetElementalStats(m_CharacterBase.m_CharacterConfig.baseElement);
        // The element stats used come from the character's base element, so only that element's
        // affinities count.
        float AffinityStat = StatList.Value(characterElementalStats.m_OrderAffinity) * (0.07f).Percent();
        float ElementBuff = StatList.Value(characterElementalStats.m_ElementAffinity) * (0.12f).Percent();
        float ElementBuff2 = StatList.Value(characterElementalStats.m_ElementAffinity2) * (0.12f).Percent();
        ElementBuff2 += StatList.Value(characterElementalStats.m_ElementAffinity3) * (0.12f).Percent();
        ElementBuff2 *= 0.5f;
        float AoeModifier = StatList.Value(StatsComponent.Stat.AOE_Damage) * (0.09f).Percent();
        float ChanceToProcOnKills = (StatList.Value(StatsComponent.Stat.AOE_On_Kill)).Percent() * StatList.Value(StatsComponent.Stat.DPS);
        float ArmourStat = StatList.Value(StatsComponent.Stat.Armour);
        // Armour mitigation is armour / (armour + the level's attacker reduction), approaching 1
        // as armour grows.
        float BurstMitigationPerc = ArmourStat / (ArmourStat + CombatData.AttackerArmourReduction(m_CharacterBase.CharacterLevel()));
        float DodgeStat = StatList.Value(StatsComponent.Stat.Dodge_Chance);
        float DodgeChance = 5.0f.Percent() + DodgeStat / (DodgeStat + 1750.0f);
        // Weapon type adds dodge: a two-handed melee weapon or two one-handed melee weapons add
        // the Percent() of 3, and one one-handed melee weapon adds the Percent() of 2.
        if (m_CharacterBase.CharacterAttachmentHandler().HasMelee2HEquipped())
        {
            DodgeChance += 3.0f.Percent();
        }
        else
        {
            int NumOneHandedEquipped = m_CharacterBase.CharacterAttachmentHandler().NumMelee1HEquipped();
            if (NumOneHandedEquipped == 2)
            {
                DodgeChance += 3.0f.Percent();
            }
            else if (NumOneHandedEquipped == 1)
            {
                DodgeChance += 2.0f.Percent();
            }
        }

        float DamageMitigationPerc = 0.0f;
        int NumOrderStats = CombatData.OrderResistanceStats.Length;
        for (int i = 0; i < NumOrderStats; i++)
        {
            float OrderStat = StatList.Value(CombatData.OrderResistanceStats[i]);
            // Each order resistance contributes stat / (stat + 1100); 1100 gives 0.5. The sum is
            // divided by 6.
            DamageMitigationPerc += OrderStat / (OrderStat + 1100.0f);
        }
        DamageMitigationPerc /= 6;

        float HealingPerc = StatList.Value(StatsComponent.Stat.Health_Regen) * 0.00006f;
        float LifeSteal = StatList.Value(StatsComponent.Stat.Life_Steal) * (0.036f).Percent();

        // damage calc

        float DPS = BaseDamageValue * (1.0f + ScaleDamageByAttack) * (1.0f + CritOutgoingDamage * (0.4f).Percent()) * (1.0f + CritChance) * (1.0f + AffinityStat) * (1.0f + ElementBuff * 0.67f) * (1.0f + ElementBuff2 * 0.33f);
        float Burst = BaseDamageValue * (1.0f + ScaleDamageBySpecial) * (1.0f + CritOutgoingDamage * (0.1f).Percent()) * (1.0f + CritChance) * (1.0f + AffinityStat) * (1.0f + ElementBuff * 0.67f) * (1.0f + ElementBuff2 * 0.33f) * 3.5f * (1.0f + IncreasedDPSWithTwohandedWeapon);
        float AoeDPS = DPS * AoeModifier * 0.4f;
        float AoeBurst = Burst * AoeModifier * 0.4f;
        // Total damage weights sustained and burst 70/30, with area damage added at 0.4 of the
        // area modifier and a tenth of the on-kill term.
        float TotalDPS = ((DPS + AoeDPS) * 0.7f + (Burst + AoeBurst) * 0.3f) + ChanceToProcOnKills / 10.0f;

        //defence calc

        float BaseHealth = CombatData.CharacterBaseHealth(m_CharacterBase.CharacterLevel());
        BaseHealth *= 1.0f + StatList.Value(StatsComponent.Stat.Vitality) * (0.135f).Percent();

        float Resilience = StatList.Value(StatsComponent.Stat.Resilience);
        float DebuffMitigationPerc = Resilience / (Resilience + 700.0f);
        // Effective health divides base health by each survival factor. Example: base 10000,
        // armour 0.2, resistance 0.1, dodge 0.1, debuff 0: 10000 / 0.8 / 0.9 / 0.9 / 0.792 ≈
        // 19485.
        float HealthTotal = BaseHealth / (1.0f - BurstMitigationPerc) / (1.0f - DamageMitigationPerc) / (1.0f - DodgeChance) / 0.792f / (1.0f - DebuffMitigationPerc);

        //healing calc
        float AoeKills = Mathf.Log10(ChanceToProcOnKills * 0.00006f + 1.0f) * 13500.0f / 10.0f;
        float AoeAuto = Mathf.Log10(AoeDPS / 0.4f * 0.00006f + 1.0f) * 13500.0f * 0.7f * 0.4f;
        float AoeBigHit = Mathf.Log10(AoeBurst / 0.4f * 0.00006f + 1.0f) * 13500.0f * 0.3f * 0.4f;

        // Two auto-attack entries are fetched, with true and with false; a null entry contributes
        // 0 to recovery.
        AutoAttackEntry _MeleeAutoAttackEntry = m_CharacterBase.CombatHandler().GetAutoAttackEntry(true);
        AutoAttackEntry _NeleeAutoAttackEntry = m_CharacterBase.CombatHandler().GetAutoAttackEntry(false);

        float MeleeDPS = 0.0f;
        float NeleeDPS = 0.0f;

        if (_MeleeAutoAttackEntry != null)
        {
            float DPS1 = _MeleeAutoAttackEntry.m_DPS;
            float AttackSpeed1 = _MeleeAutoAttackEntry.m_BaseAttackRate;

            // Damage per attack goes through the log curve, and the result is multiplied back by
            // the attack rate.
            MeleeDPS = Mathf.Log10(DPS1 / AttackSpeed1 * 0.00006f + 1.0f) * 13500.0f * AttackSpeed1 * 0.7f;
        }

        if (_NeleeAutoAttackEntry != null)
        {
            float DPS2 = _NeleeAutoAttackEntry.m_DPS;
            float AttackSpeed2 = _NeleeAutoAttackEntry.m_BaseAttackRate;

            NeleeDPS = Mathf.Log10(DPS2 / AttackSpeed2 * 0.00006f + 1.0f) * 13500.0f * AttackSpeed2 * 0.7f;
        }

        float SkillsDPS = Mathf.Log10(BaseDamageValue * 3.5f * 0.00006f + 1.0f) * 13500.0f * 0.3f;

        // Recovery is regeneration on base health plus life steal applied to the summed log-scaled
        // damage sources.
        float Healing = BaseHealth * HealingPerc + LifeSteal * (AoeKills + AoeAuto + AoeBigHit + MeleeDPS + NeleeDPS + SkillsDPS);

        StatList.SetValue(StatsComponent.Stat.Damage, TotalDPS);
        StatList.SetValue(StatsComponent.Stat.Defence, HealthTotal);
        StatList.SetValue(StatsComponent.Stat.Recovery, Healing);
    }

    public virtual float MaxHealth()
    {
        float BaseHealth = CombatData.CharacterBaseHealth(m_CharacterBase.CharacterLevel());
        // Vitality scales the level's base health first, then the additive Health fraction from
        // abilities. Example: Health 0.2 adds a further × 1.2.
        BaseHealth *= 1.0f + m_CurrentStats.Value(Stat.Vitality) * 0.135f.Percent();

        return BaseHealth * (1.0f + m_CurrentAdditiveAbilityStats.Value(Stat.Health));
    }

    public virtual float MaxResource()
    {
        // A flat 1000, scaled only by the additive Resource fraction; Resource 0.5 gives 1500.
        float BaseResource = 1000.0f;

        return BaseResource * (1.0f + m_CurrentAdditiveAbilityStats.Value(Stat.Resource));
    }

    protected void ApplyAbilityStats()
    {
        // Copies twelve additive ability stats into the current stats. Health, Resource,
        // AttackSpeed, CastSpeed, CriticalChance, Resource_Regen, IncreasedComboPowerGain and
        // CriticalChanceFromAutoAttacks are not copied.
        m_CurrentStats.AddValue(Stat.Haste, m_CurrentAdditiveAbilityStats.Value(Stat.Haste));
        m_CurrentStats.AddValue(Stat.Special, m_CurrentAdditiveAbilityStats.Value(Stat.Special));
        m_CurrentStats.AddValue(Stat.Dodge_Chance, m_CurrentAdditiveAbilityStats.Value(Stat.Dodge_Chance));
        m_CurrentStats.AddValue(Stat.Cooldown_Reduction, m_CurrentAdditiveAbilityStats.Value(Stat.Cooldown_Reduction));
        m_CurrentStats.AddValue(Stat.Leadership, m_CurrentAdditiveAbilityStats.Value(Stat.Leadership));
        m_CurrentStats.AddValue(Stat.Life_Steal, m_CurrentAdditiveAbilityStats.Value(Stat.Life_Steal));
        m_CurrentStats.AddValue(Stat.AOE_Damage, m_CurrentAdditiveAbilityStats.Value(Stat.AOE_Damage));
        m_CurrentStats.AddValue(Stat.Block_Rating, m_CurrentAdditiveAbilityStats.Value(Stat.Block_Rating));
        m_CurrentStats.AddValue(Stat.Crit_Rating, m_CurrentAdditiveAbilityStats.Value(Stat.Crit_Rating));
        m_CurrentStats.AddValue(Stat.Resource_Bypass, m_CurrentAdditiveAbilityStats.Value(Stat.Resource_Bypass));
        m_CurrentStats.AddValue(Stat.AOE_On_Kill, m_CurrentAdditiveAbilityStats.Value(Stat.AOE_On_Kill));
        m_CurrentStats.AddValue(Stat.Reflect_Rating, m_CurrentAdditiveAbilityStats.Value(Stat.Reflect_Rating));
    }

    protected void AdjustComparisonStatsForItemID(StatsArray StatList, int ItemID, bool Subtract = false)
    {
        // Only armour and corestones change the array; any other item type leaves StatList
        // untouched. Subtract reverses the item's contribution so it can be swapped out.
        Item _Item = GameCoreClient.UserInventoryClient.GetItem(ItemID);

        ArmourItem _ArmourItem = (_Item as ArmourItem);
        if (_ArmourItem != null)
        {
            _ArmourItem.AdjustCharacterStats(StatList, true, Subtract);
        }
        else
        {
            CorestoneItem _CorestoneItem = (_Item as CorestoneItem);
            if (_CorestoneItem != null)
            {
                // Corestone stats depend on the character's level, so the same stone can
                // contribute different values at different levels.
                _CorestoneItem.AdjustCharacterStats(m_CharacterBase.CharacterLevel(), StatList, true, Subtract);
            }
        }
    }

    protected void AdjustStatsFromList(StatsArray StatList, SyncInventoryItemArray Items)
    {
        // Adds each slot's armour stats and then its socketed corestone's stats; used for both
        // armour and trinket lists.
        int Num = Items.Count;
        for (int K = 0; K < Num; ++K)
        {
            InventoryItem _InventoryItem = Items[K].m_Item;

            ArmourItem _ArmourItem = _InventoryItem.Item(GameCoreClient.UserInventoryClient) as ArmourItem;
            if (_ArmourItem != null)
            {
                _ArmourItem.AdjustCharacterStats(StatList, true, false);
            }

            if (_InventoryItem.m_EquippedCorestoneID != 0)
            {
                CorestoneItem _CorestoneItem = GameCoreClient.UserInventoryClient.GetItem(_InventoryItem.m_EquippedCorestoneID) as CorestoneItem;
                if (_CorestoneItem != null)
                {
                    _CorestoneItem.AdjustCharacterStats(m_CharacterBase.CharacterLevel(), StatList, true, false);
                }
            }
        }
    }

    /// <summary>
    /// A reused two-element buffer; both entries are overwritten at the start of each call.
    /// </summary>
    private SyncableAttachmentItem[] m_AttachedItems = new SyncableAttachmentItem[2];
    protected void AdjustStatsFromAttachedItems(StatsArray StatList)
    {
        m_AttachedItems[0] = GameCoreClient.PlayerInventoryClient.GetAttachmentInventoryItem(InventorySlot.LeftHand);
        m_AttachedItems[1] = GameCoreClient.PlayerInventoryClient.GetAttachmentInventoryItem(InventorySlot.RightHand);

        for (int i = 0; i < 2; ++i)
        {
            SyncableAttachmentItem _AttachableInventoryItem = m_AttachedItems[i];
            if (_AttachableInventoryItem == null)
                continue;

            if (_AttachableInventoryItem.EquippedCorestoneID != 0)
            {
                CorestoneItem _CorestoneItem = GameCoreClient.UserInventoryClient.GetItem(_AttachableInventoryItem.EquippedCorestoneID) as CorestoneItem;
                if (_CorestoneItem != null)
                {
                    // DPS is saved and restored around the corestone adjustment, so hand
                    // corestones never change DPS here; weapon DPS comes only from
                    // AdjustDPSFromWeapons.
                    float DPS = StatList.Value(StatsComponent.Stat.DPS);
                    _CorestoneItem.AdjustCharacterStats(m_CharacterBase.CharacterLevel(), StatList, true, false);
                    StatList.SetValue(StatsComponent.Stat.DPS, DPS);
                }
            }

            AttachableItem _AttachableItem = _AttachableInventoryItem.m_Item.Item(GameCoreClient.UserInventoryClient) as AttachableItem;
            if (_AttachableItem == null)
                continue;

            if (_AttachableInventoryItem.m_Stat != StatsComponent.Stat.None)
            {
                // The attachment's level is remapped with arguments 1–50 to 50–250, then scaled
                // down. Example: if the remap gives 250, a one-handed item with an invalid
                // accessory ID gets 250 × 0.25 × 0.5 = 31.25.
                float AddStat = Framework.FloatExt.RemapValueInRange(
              _AttachableInventoryItem.m_Level, 1, 50, 50, 250);

                if (_AttachableInventoryItem.m_AccessoryID == AccessoryId.INVALID)
                    AddStat *= 0.25f;
				
                if (!_AttachableItem.IsTwoHandedWeapon())
                    AddStat *= 0.5f;

                StatList.AddValue(_AttachableInventoryItem.m_Stat, AddStat);
            }

            if (_AttachableItem.IsShield())
            {
                // Shields add Block_Rating of 9 plus the level remapped with arguments 1–50 to
                // 0–100; an invalid accessory ID quarters it.
                float BlockRating = 9.0f + Framework.FloatExt.RemapValueInRange(
                _AttachableInventoryItem.m_Level, 1, 50, 0, 100);

                if (_AttachableInventoryItem.m_AccessoryID == AccessoryId.INVALID)
                    BlockRating *= 0.25f;

                StatList.AddValue(StatsComponent.Stat.Block_Rating, BlockRating);
            }
        }
    }

    private void AdjustDPSFromWeapons(StatsArray StatList)
    {
        SyncableAttachmentItem LeftHandItem = GameCoreClient.PlayerInventoryClient.GetAttachmentInventoryItem(InventorySlot.LeftHand);
        SyncableAttachmentItem RightHandItem = GameCoreClient.PlayerInventoryClient.GetAttachmentInventoryItem(InventorySlot.RightHand);

        // A missing hand contributes 0, and so does a hand whose DPS lookup returns 0.
        float DPS1 = LeftHandItem != null ? GameCore.ItemManager.GetWeaponDPS(LeftHandItem, m_CharacterBase.CharacterLevel(), false) : 0.0f;
        float DPS2 = RightHandItem != null ? GameCore.ItemManager.GetWeaponDPS(RightHandItem, m_CharacterBase.CharacterLevel(), false) : 0.0f;

        if (DPS1 == 0.0f && DPS2 == 0.0f)
        {
            return;
        }

        // With only one hand dealing damage, its DPS is added as returned and the method ends.
        if (DPS1 == 0.0f)
        {
            StatList.AddValue(StatsComponent.Stat.DPS, DPS2);
            return;
        }
        else if (DPS2 == 0.0f)
        {
            StatList.AddValue(StatsComponent.Stat.DPS, DPS1);
            return;
        }

        // With two weapons, the one with lower DPS is looked up again with true as the third
        // argument, while the stronger keeps its first value. A tie recomputes the right hand.
        if (DPS1 < DPS2)
        {
            DPS1 = GameCore.ItemManager.GetWeaponDPS(LeftHandItem, m_CharacterBase.CharacterLevel(), true);
        }
        else
        {
            DPS2 = GameCore.ItemManager.GetWeaponDPS(RightHandItem, m_CharacterBase.CharacterLevel(), true);
        }

        StatList.AddValue(StatsComponent.Stat.DPS, DPS1);
        StatList.AddValue(StatsComponent.Stat.DPS, DPS2);
    }

    /// <summary>
    /// Empty virtual hook; no code here calls it.
    /// </summary>
    protected virtual void OnLevelOrDifficultyChanged()
    {

    }

    public void OnInventoryChanged(CharacterBase _CharacterBase)
    {
        // The character argument is not used; any inventory change recalculates this component,
        // then signals a pet stats recalculation.
        CalculateCurrentStats();

        GameEventManager.OnCalculatePetStats.Invoke(GameEventManager.PetStatsEventType.PlayerInventoryChange);
    }

    // multiplictive stats
    private float GetMultiplicativeStatValue(AbilityEffect _AbilityEffect, DamageHealFlags _DamageHealFlags, Element _Element, ControllableCharacterBase Receiver)
    {
        // Returns 0 when the hit falls outside the effect's scope: AoE, auto-attack, combo and
        // ability types need the matching flag, and elemental types need the element from the
        // lookup table to equal the hit's element.
        switch (_AbilityEffect.m_ModuleEffect.m_ModifyDamageStatType)
        {
            case ModuleEffect.ModifyDamageStatType.Everything:
                break;

            case ModuleEffect.ModifyDamageStatType.AOE:
                if ((_DamageHealFlags & DamageHealFlags.AoE) == 0)
                {
                    return 0.0f;
                }
                break;

            case ModuleEffect.ModifyDamageStatType.AutoAttacks:
                if ((_DamageHealFlags & DamageHealFlags.AutoAttack) == 0)
                {
                    return 0.0f;
                }
                break;

            case ModuleEffect.ModifyDamageStatType.Combos:
                if ((_DamageHealFlags & DamageHealFlags.Combo) == 0)
                {
                    return 0.0f;
                }
                break;

            case ModuleEffect.ModifyDamageStatType.AllAbilities:
                if ((_DamageHealFlags & DamageHealFlags.Ability) == 0)
                {
                    return 0.0f;
                }
                break;

            default:
                if (s_ModifyDamageStatTypeElementLookUp[(int)_AbilityEffect.m_ModuleEffect.m_ModifyDamageStatType] != _Element)
                {
                    return 0.0f;
                }
                break;
        }

        // Within scope, the effect still counts only if its conditional data passes for this
        // receiver; otherwise it contributes 0.
        if (m_CharacterBase.AbilityEffectHandler().CheckCondition(_AbilityEffect.m_Source, ref _AbilityEffect.m_ModuleEffect.m_ModifyStatConditionalData, Receiver, _AbilityEffect))
        {
            return m_CharacterBase.AbilityEffectHandler().CalculateEffectAmount(_AbilityEffect, _AbilityEffect.m_Source, _AbilityEffect.m_ModuleEffect, Receiver, false);
        }

        return 0.0f;
    }

    public float GetMultiplicativeStatModification(StatsComponent.Stat _Stat, int AbilityID = -1,
        DamageHealFlags _DamageHealFlags = DamageHealFlags.None, Element _Element = Element.None, ControllableCharacterBase Receiver = null, bool IsBeneficial = true)
    {
        MultiplicativeStatModifierList _MultiplicativeStatModifierList;
        // An unregistered stat has no list and returns 1, as does an empty list.
        m_MultiplicativeStatModifications.TryGetValue((int)_Stat, out _MultiplicativeStatModifierList);

        float MultiplicativeValue = 1.0f;

        if (_MultiplicativeStatModifierList != null)
        {
            int NumEntries = _MultiplicativeStatModifierList.m_AbilityEffects.Count;
            if (NumEntries > 0)
            {
                // The first registered effect's MultiplicativeType decides how the whole list
                // combines.
                switch (_MultiplicativeStatModifierList.m_AbilityEffects[0].m_ModuleEffect.m_MultiplicativeType)
                {
                    case ModuleEffect.MultiplicativeType.Additive:
                        // Additive mode gives 1 plus the sum of the values and ignores both
                        // AbilityID and IsBeneficial. Example: 0.1 and 0.2 give 1.3.
                        for (int i = 0; i < NumEntries; ++i)
                        {
                            float CurrentValue = GetMultiplicativeStatValue(_MultiplicativeStatModifierList.m_AbilityEffects[i], _DamageHealFlags, _Element, Receiver);
                            MultiplicativeValue += CurrentValue;
                        }
                        break;

                    case ModuleEffect.MultiplicativeType.Combined:
                        for (int i = 0; i < NumEntries; ++i)
                        {
                            AbilityEffect _AbilityEffect = _MultiplicativeStatModifierList.m_AbilityEffects[i];
                            // Combined mode uses only effects aimed at all abilities (ID 0) or at
                            // the given AbilityID. Example: 0.1 and 0.2 give 1.1 × 1.2 = 1.32 when
                            // beneficial, or 0.9 × 0.8 = 0.72 otherwise.
                            if (_AbilityEffect.m_ModuleEffect.m_StatModOrReduceCooldownAbilityID == 0 ||
                                _AbilityEffect.m_ModuleEffect.m_StatModOrReduceCooldownAbilityID == AbilityID)
                            {
                                float CurrentValue = GetMultiplicativeStatValue(_MultiplicativeStatModifierList.m_AbilityEffects[i], _DamageHealFlags, _Element, Receiver);
                                if (IsBeneficial)
                                {
                                    MultiplicativeValue *= 1.0f + CurrentValue;
                                }
                                else
                                {
                                    MultiplicativeValue *= 1.0f - CurrentValue;
                                }
                            }
                        }
                        break;

                    case ModuleEffect.MultiplicativeType.LowestAndHighest:
                        // Both extremes start at 0, so only negative values lower LowestValue and
                        // only positive values raise HighestValue.
                        float LowestValue = 0.0f;
                        float HighestValue = 0.0f;

                        for (int i = 0; i < NumEntries; ++i)
                        {
                            float CurrentValue = GetMultiplicativeStatValue(_MultiplicativeStatModifierList.m_AbilityEffects[i], _DamageHealFlags, _Element, Receiver);
                            if (CurrentValue < LowestValue)
                            {
                                LowestValue = CurrentValue;
                            }
                            else if (CurrentValue > HighestValue)
                            {
                                HighestValue = CurrentValue;
                            }
                        }

                        if (IsBeneficial)
                        {
                            LowestValue += 1.0f;
                            HighestValue += 1.0f;
                        }
                        else
                        {
                            LowestValue = 1.0f - LowestValue;
                            HighestValue = 1.0f - HighestValue;
                        }

                        // The product of the two extremes. Example: -0.1, 0.3 and 0.2 when
                        // beneficial give 0.9 × 1.3 = 1.17.
                        MultiplicativeValue = LowestValue * HighestValue;
                        break;
                }
            }
        }

        return MultiplicativeValue;
    }

    public void RegisterMultiplicativeStatModifier(AbilityEffect _AbilityEffect)
    {
        // The list is chosen by the effect's m_StatToModify; a stat outside the multiplicative
        // table logs an error and is dropped.
        int StatIndex = (int)_AbilityEffect.m_ModuleEffect.m_StatToModify;
        MultiplicativeStatModifierList _MultiplicativeStatModifierList;
        m_MultiplicativeStatModifications.TryGetValue(StatIndex, out _MultiplicativeStatModifierList);

        if (_MultiplicativeStatModifierList == null)
        {
            Debug.LogError("Failed to find multiplicative stat list (ADD) for " + _AbilityEffect.m_ModuleEffect.m_StatToModify.ToString());
            return;
        }

        // List.Add does not check for duplicates, so registering the same effect twice counts it
        // twice.
        _MultiplicativeStatModifierList.m_AbilityEffects.Add(_AbilityEffect);
    }

    public void DeregisterMultiplicativeStatModifier(AbilityEffect _AbilityEffect)
    {
        int StatIndex = (int)_AbilityEffect.m_ModuleEffect.m_StatToModify;
        MultiplicativeStatModifierList _MultiplicativeStatModifierList;
        m_MultiplicativeStatModifications.TryGetValue(StatIndex, out _MultiplicativeStatModifierList);

        if (_MultiplicativeStatModifierList == null)
        {
            Debug.LogError("Failed to find multiplicative stat list (REMOVE) for " + _AbilityEffect.m_ModuleEffect.m_StatToModify.ToString());
            return;
        }

        // List.Remove takes out only the first occurrence, so one deregistration per registration
        // is needed.
        _MultiplicativeStatModifierList.m_AbilityEffects.Remove(_AbilityEffect);
    }

    // shields
    public void RegisterShield(AbilityEffect _AbilityEffect, float ShieldValue)
    {
        ShieldEffect _ShieldEffect;
        // Registering an effect that already has a shield resets that shield's value in place
        // instead of adding a second one.
        if (m_ShieldEffectLookup.TryGetValue(_AbilityEffect, out _ShieldEffect))
        {
            _ShieldEffect.Set(_AbilityEffect, ShieldValue);
            return;
        }

        // New shields come from the ability manager's pool, and DeregisterShield hands them back
        // to it.
        _ShieldEffect = GameCoreClient.AbilityManager.NextShieldEffect();
        _ShieldEffect.Set(_AbilityEffect, ShieldValue);

        m_ActiveShieldEffects.Add(_ShieldEffect);
        m_ShieldEffectLookup.Add(_AbilityEffect, _ShieldEffect);
    }

    public void DeregisterShield(AbilityEffect _AbilityEffect)
    {
        ShieldEffect _ShieldEffect;
        // An unknown effect logs an error naming the effect and either its source ability or, when
        // there is none, its module, and then nothing is removed.
        if (!m_ShieldEffectLookup.TryGetValue(_AbilityEffect, out _ShieldEffect))
        {
            if (_AbilityEffect.m_SourceAbility != null)
            {
                Debug.LogError("DeregisterShield() - Failed to find shield effect for effect " + _AbilityEffect.m_ModuleEffect.m_Name + " from ability " + _AbilityEffect.m_SourceAbility.m_Name);
            }
            else
            {
                Debug.LogError("DeregisterShield() - Failed to find shield effect for effect " + _AbilityEffect.m_ModuleEffect.m_Name + " from module " + _AbilityEffect.m_Module.m_Name);
            }
            return;
        }

        // The shield leaves both containers before it returns to the pool.
        m_ActiveShieldEffects.Remove(_ShieldEffect);
        m_ShieldEffectLookup.Remove(_AbilityEffect);
        GameCoreClient.AbilityManager.FreeShieldEffect(_ShieldEffect);
    }

    public bool CheckShieldIntegrity(AbilityEffect _AbilityEffect)
    {
        ShieldEffect _ShieldEffect;
        // Returns false both for an unknown effect, after logging, and for a shield with no shield
        // value left.
        if (!m_ShieldEffectLookup.TryGetValue(_AbilityEffect, out _ShieldEffect))
        {
            if (_AbilityEffect.m_SourceAbility != null)
            {
                Debug.LogError("CheckShieldIntegrity() - Failed to find shield effect for effect " + _AbilityEffect.m_ModuleEffect.m_Name + " from ability " + _AbilityEffect.m_SourceAbility.m_Name);
            }
            else
            {
                Debug.LogError("CheckShieldIntegrity() - Failed to find shield effect for effect " + _AbilityEffect.m_ModuleEffect.m_Name + " from module " + _AbilityEffect.m_Module.m_Name);
            }

            return false;
        }

        if (_ShieldEffect.m_RemainingShield > 0.0f)
        {
            return true;
        }
        return false;
    }

    public float MitigateDamageUsingShields(float Damage)
    {
        ShieldEffect _ShieldEffect;
        // Shields absorb in registration order; what each ApplyDamage returns is passed to the
        // next shield, and the loop stops once nothing is left to absorb.
        for (int i = 0, Num = m_ActiveShieldEffects.Count; i < Num; ++i)
        {
            _ShieldEffect = m_ActiveShieldEffects[i];
            Damage = _ShieldEffect.ApplyDamage(Damage);
            if (Damage <= 0.0f)
            {
                break;
            }
        }

        return Damage;
    }

    public void ModifyAndSetMaxHealthOrResource(StatsComponent.Stat _Stat, float Value)
    {
        // Any stat other than Health is treated as Resource. The old maximum is read first so the
        // change can be measured.
        float MaxStat = _Stat == Stat.Health ? MaxHealth() : MaxResource();
        m_CurrentAdditiveAbilityStats.AddValue(_Stat, Value);

        float NewMax = _Stat == Stat.Health ? MaxHealth() : MaxResource();
        float Diff = NewMax - MaxStat;

        // A raised maximum also raises the current value by the same amount. Example: MaxHealth
        // 1000 plus 0.2 gives 1200, so 200 health is added through ModifyHealth (which ignores the
        // dead).
        if (Diff > 0)
        {
            if (_Stat == Stat.Health)
            {
                ModifyHealth(Diff);
            }
            else
            {
                ModifyResource(Diff, false);
            }
        }
        else
        {
            if (_Stat == Stat.Health)
            {
                // A lowered maximum only clamps the current value to the new cap; it is not
                // reduced in proportion.
                m_CurrentHealth = Mathf.Min(m_CurrentHealth, MaxHealth());
            }
            else
            {
                m_CurrentResource = Mathf.Min(m_CurrentResource, MaxResource());
            }
        }
    }

    private void DEBUGAllocateMasteryStatPool(MasteryStatPoolEntry[] pool, int NumPoints)
    {
        int NumEntries = pool.Length;
        int EntryIndex = 0;
        int Round = 0;
        // Hands out points round-robin across the pool: a negative m_MaxValue means no cap,
        // otherwise an entry is skipped once Round reaches its cap. Example: pool [A cap 1, B
        // uncapped], 3 points gives A 8, then B 8, then B 8 more.
        while (NumPoints > 0)
        {
            if (pool[EntryIndex].m_MaxValue < 0 || Round < pool[EntryIndex].m_MaxValue)
            {
                // Each point adds 8 to its stat, except Cooldown_Reduction, which gets 5.
                int PointValue = 8;
                Stat _Stat = pool[EntryIndex].m_Stat;
                if (_Stat == Stat.Order_Affinity)
                {
                    CombatData.ElementalStats characterElementalStats = CombatData.GetElementalStats(m_CharacterBase.m_CharacterConfig.baseElement);
                    _Stat = characterElementalStats.m_OrderAffinity;
                }
                else if (_Stat == Stat.Cooldown_Reduction)
                {
                    PointValue = 5;
                }

                m_CurrentStats.AddValue(_Stat, PointValue);
                NumPoints--;
            }

            EntryIndex++;
            if (EntryIndex >= NumEntries)
            {
                EntryIndex = 0;
                Round++;
            }
        }
    }

    private void DEBUGAllocateMasteryLevelStats(int MasteryLevel)
    {
        // Splits the mastery level across five pools, counting at most 1200 levels evenly.
        // Example: level 13 gives 2 per pool with 3 left, so pools 0–2 get 3 and pools 3–4 get 2,
        // 13 in total.
        int PointsPerPool = Mathf.Min(MasteryLevel, 1200) / 5;
        int RemainingPoints = MasteryLevel - PointsPerPool * 5;
        for (int i = 0; i < 5; ++i)
        {
            int NumPoints = PointsPerPool;
            if (RemainingPoints > 0)
            {
                // Above 1200, every level past 1200 goes to pool 0. Example: level 1300 gives pool
                // 0 240 + 100 = 340 and the other pools 240 each.
                if (i == 0 && MasteryLevel > 1200)
                {
                    NumPoints += RemainingPoints;
                }
                else if (i < RemainingPoints && MasteryLevel < 1200)
                {
                    NumPoints++;
                }
            }

            DEBUGAllocateMasteryStatPool(CombatData.m_MasteryStatPools[i], NumPoints);
        }
    }
}
