/*
 * Models a corestone item whose stats sit in up to three tiers, where zero-based tier n holds n +
 * 1 stat slots and the number of tiers comes from rarity. The copy constructor rolls any empty
 * slots through SetupTiersAndStats and SetStat. Players then unlock slots under rarity-based rules
 * in IsStatUnlockable and UnlockStat, and spend fragments into unlocked slots up to a per-tier cap
 * with SpendFragmentsOnStat. AdjustCharacterStats adds the unlocked slots plus a scaled armour or
 * DPS figure to a StatsArray, and the same call with Subtract true takes them back out. Serialise
 * and Deserialise use one field order and derive the tier layout from rarity.
 */
using Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using UnityEngine;

public class CorestoneItem : Item
{
    [JsonConverter(typeof(StringEnumConverter))]
    public CorestoneType		m_CorestoneType;

    [JsonConverter(typeof(StringEnumConverter))]
    public Order				m_Order;

    [JsonConverter(typeof(StringEnumConverter))]
    public Element				m_Element;
    

	/// <summary>
	/// Stat slots grouped by tier. JSON writes the whole array, while Serialise writes only the
	/// first NumTiers() tiers.
	/// </summary>
	public TierArray			m_TierArray;

    /// <summary>
    /// Sets the tier count, capped at 3, and the number of stats that may be unlocked. It also
    /// decides which power terms GetPotentialPower adds. The copy constructor clamps an inherited
    /// value to 1..6.
    /// </summary>
    public int                  m_Rarity = 1;

    /// <summary>
    /// Passed to the item manager when a tier's fragment cap is rolled.
    /// </summary>
    public bool                 m_IsNamedCorestone;

    [JsonIgnore]
    private int                 m_ArmourDPSVariation;

    [JsonIgnore]
    public int                  m_BaseItemID;
    
    [JsonIgnore]
    public int                  m_RandomSeed;

    public enum CorestoneType
    {
        SpiritStone,

        BattleStone,

        WarStone,
    }

    /// <summary>
    /// The values double as zero-based tier indices: Tier1 is 0, and tier index n holds n + 1
    /// stats.
    /// </summary>
    public enum TierName
    {
        Tier1,
        Tier2,
        Tier3,
    }

    /// <summary>
    /// Unlocked stats count toward character stats, spent points and gear score. Locked ones may
    /// still be unlocked. Unavailable ones stay closed until ResetPointsAndLockStats sets later
    /// tiers back to Locked.
    /// </summary>
    public enum StatStatus
    {
        Unavailable,
        Locked,
        Unlocked
    }
    
    public CorestoneItem()
    {
    }

    /// <summary>
    /// Builds a rolled copy of a template corestone. A Rarity of -1 means the template's rarity
    /// clamped to 1..6, and any other value is used as given. Rarity must be set before NumTiers()
    /// is read and before the tiers are built.
    /// </summary>
    public CorestoneItem(CorestoneItem BaseItem, int Rarity = -1) : base(BaseItem)
    {
        m_RandomSeed = RandomNumber.Seed(RandomNumber.Section.Generic);
        m_Rarity = (Rarity == -1) ? Mathf.Clamp(BaseItem.m_Rarity, 1, 6) : Rarity;
        m_IsNamedCorestone = BaseItem.m_IsNamedCorestone;
        m_CorestoneType = BaseItem.m_CorestoneType;
        m_Order = BaseItem.m_Order;
        m_Element = BaseItem.m_Element;
        int NumTiers = this.NumTiers();


        // Template tiers are copied first so the stats it already defines are kept, and
        // SetupTiersAndStats then rolls only the empty slots.
        m_TierArray = new TierArray(NumTiers, BaseItem);

        // This also resets every slot's status and spent points, so the tier 1 stat starts
        // unlocked and all others start locked.
        SetupTiersAndStats();

        // Rolled after the stats are set up, then used by every later armour or DPS lookup for
        // this stone.
        m_ArmourDPSVariation = RandomNumber.Range(-10, 10);
        m_BaseItemID = BaseItem.id;
    }

    public override ItemType type
    {
        get
        {
            return ItemType.Corestone;
        }
    }

    /// <summary>
    /// Only BattleStone and WarStone are matched here; SpiritStone and any other value fall through
    /// to the spirit name.
    /// </summary>
    public override string TypeName()
    {
        switch (m_CorestoneType)
        {
            case CorestoneType.BattleStone:
                return "Battlestone";

            case CorestoneType.WarStone:
                return "Warstone";
        }
        return "Spiritstone";
    }

    public override bool IsSpiritStone()
    {
        return m_CorestoneType == CorestoneType.SpiritStone;
    }

    public override bool IsWarStone()
    {
        return m_CorestoneType == CorestoneType.WarStone;
    }

    public override bool IsBattleStone()
    {
        return m_CorestoneType == CorestoneType.BattleStone;
    }

    /// <summary>
    /// The tier count is rarity capped at three: rarity 2 gives 2 tiers and rarity 5 gives 3. A
    /// rarity of zero gives no tiers.
    /// </summary>
    public int NumTiers()
    {
        if (m_Rarity >= (int)TierName.Tier3 + 1)
        {
            return (int)TierName.Tier3 + 1;
        }

        return m_Rarity;
    }

    public override Item Clone()
    {
        // MemberwiseClone shares the tier list, so the list is replaced with a deep copy to keep
        // edits to the clone's stats away from this item.
        CorestoneItem Clone = (CorestoneItem)this.MemberwiseClone();
        Clone.m_TierArray = m_TierArray.Clone();
        return Clone;
    }

    /// <summary>
    /// Prepares one stat slot at the given zero-based tier. Status and points are reset, an empty
    /// slot gets a random stat from its tier's pool, and a slot with no base value gets one from
    /// the type and rarity table plus a random spread. The final stat is appended to WorkStats, so
    /// the secondary and tertiary pickers, which receive that list, see what the stone already
    /// holds.
    /// </summary>
    private void SetStat(CorestoneStatData _Stat, int Tier, int Rarity, List<StatsComponent.Stat> WorkStats)
    {
        // Only the single tier 1 stat starts unlocked; every other slot must go through
        // UnlockStat.
        _Stat.m_Status = (Tier == (int)TierName.Tier1) ? StatStatus.Unlocked : StatStatus.Locked;
        _Stat.m_PointsSpent = 0;

        // If the stat was set as a chance stat but doesn't have a valid capability module set then set it to an unknown stat.
        if (CombatData.IsChanceToStat(_Stat.m_Stat) && _Stat.m_ChanceToModuleID == 0)
        {
            _Stat.m_Stat = StatsComponent.Stat.None;
        }

        // The base value is cleared here so the block below rolls a fresh value for the newly
        // picked stat.
        if (_Stat.m_Stat == StatsComponent.Stat.None)
        {
            _Stat.m_BaseValue = 0;
            _Stat.m_ChanceToModuleID = 0;

            if (Tier == (int)TierName.Tier1)
            {
                _Stat.m_Stat = CombatData.GetRandomPrimaryStat();
            }
            else if (Tier == (int)TierName.Tier2)
            {
                _Stat.m_Stat = CombatData.GetRandomSecondaryStat(this, m_Order, m_Element, WorkStats);
            }
            else
            {
                // The tertiary picker may also choose the module a chance-to stat triggers, which
                // it writes through the ref.
                _Stat.m_Stat = CombatData.GetRandomTertiaryStat(this, m_Order, m_Element, WorkStats, ref _Stat.m_ChanceToModuleID);
            }
        }

        // A non-zero base value, whether from the template or an earlier roll, is kept; zero
        // counts as unset.
        if (_Stat.m_BaseValue == 0)
        {
            _Stat.m_BaseValue = CombatData.GetCorestoneBaseStatValue(_Stat.m_Stat, m_CorestoneType, Rarity);

            // Calculate a random variation of the stat.
            int StatVariation = CombatData.GetCorestoneStatVariation(_Stat.m_Stat, m_CorestoneType);
            // Example: a table value of 20 with a variation of 3 ends in the range 17 to 23.
            _Stat.m_BaseValue += RandomNumber.Range(-StatVariation, StatVariation);
        }

        WorkStats.Add(_Stat.m_Stat);
    }

    /// <summary>
    /// Fills every unset slot and every unset tier cap. The first pass gathers stats already on the
    /// stone so the random pickers receive them. The second pass rolls caps and prepares each slot
    /// in tier order.
    /// </summary>
    public void SetupTiersAndStats()
    {
        // This list will be filled in with the stats that we find as we go.
        List<StatsComponent.Stat> WorkStats = GameCore.ItemManager.WorkStats();

        // Clear the list.
        WorkStats.Clear();

        // First, go through all the tiers and find any stats that are already defined, and add them to our list.
        for(int Tier = 0; Tier < NumTiers(); Tier++)
        {
            // Zero-based tier n holds n + 1 stats, so the inner bound grows with the tier.
            for(int TierIndex = 0, Num = (Tier + 1) ; TierIndex < Num; TierIndex++)
            {
                if (m_TierArray.m_Tiers[Tier].m_Stats[TierIndex].m_Stat != StatsComponent.Stat.None)
                {
                    WorkStats.Add(m_TierArray.m_Tiers[Tier].m_Stats[TierIndex].m_Stat);
                }
            }
        }

        // Now go through all tiers again, and find any stats that are unassigned.  If we find any, then first check the stats we know are already defined and
        // use those values, otherwise create some new ones.
        for (int Tier = 0; Tier < NumTiers(); Tier++)
        {
            int Num = Tier + 1;


            // A cap of zero counts as unset; a cap copied from the template is kept.
            if (m_TierArray.m_Tiers[Tier].m_MaxPointsAllowed == 0)
            {
                m_TierArray.m_Tiers[Tier].m_MaxPointsAllowed = GameCore.ItemManager.MaxFragmentRange(m_CorestoneType, m_Rarity, m_IsNamedCorestone);
            }

            for (int TierIndex = 0; TierIndex < Num; TierIndex++)
            {
                // SetStat adds each stat it settles on to WorkStats, so the later tiers see the
                // earlier picks.
                SetStat(m_TierArray.m_Tiers[Tier].m_Stats[TierIndex], Tier, m_Rarity, WorkStats);
            }
        }
    }

    /// <summary>
    /// Adds or subtracts each unlocked stat's base plus spent points in StatList. It returns the
    /// points spent on unlocked stats, which scale armour or DPS. Chance-to stats go into numbered
    /// slots. When adding, slot 1 is used if its module id is 0, otherwise slot 2, and the stat's
    /// module id is stored. When subtracting, the first slot whose value equals this stat's value
    /// is emptied. The slot used is recorded on the stat for GetChanceToStat.
    /// </summary>
    private int ProcessTiers(StatsArray StatList, bool Subtract)
    {
        int NumTiers = m_TierArray.m_Tiers.Count;
        int TotalPointsSpent = 0;

        for (int Tier = 0; Tier < NumTiers; Tier++)
        {
            int NumStats = m_TierArray.m_Tiers[Tier].m_Stats.Count;

            for (int TierIndex = 0; TierIndex < NumStats; TierIndex++)
            {
                // Cleared on every slot, locked ones included, so only slots handled in this call
                // report an assigned chance-to stat.
                m_TierArray.m_Tiers[Tier].m_Stats[TierIndex].m_AssignedChanceToStat = StatsComponent.Stat.None;

                if (m_TierArray.m_Tiers[Tier].m_Stats[TierIndex].m_Status == StatStatus.Unlocked)
                {
                    StatsComponent.Stat Stat = m_TierArray.m_Tiers[Tier].m_Stats[TierIndex].m_Stat;
                    // Example: a base of 12 with 5 points spent contributes 17.
                    float Value = m_TierArray.m_Tiers[Tier].m_Stats[TierIndex].m_BaseValue + m_TierArray.m_Tiers[Tier].m_Stats[TierIndex].m_PointsSpent;

                    if (CombatData.IsChanceToStat(Stat))
                    {
                        StatsComponent.Stat ChanceToStat = StatsComponent.Stat.None;

                        if (Subtract)
                        {
                            // Matching uses the value alone, checked in the order Buff1, Buff2,
                            // Debuff1, Debuff2, Summon1, Summon2, whatever kind the stat is. If
                            // nothing matches, nothing is subtracted for this stat.
                            if (StatList.Value(StatsComponent.Stat.Chance_To_Buff1) == Value)
                            {
                                ChanceToStat = StatsComponent.Stat.Chance_To_Buff1;
                            }
                            else if (StatList.Value(StatsComponent.Stat.Chance_To_Buff2) == Value)
                            {
                                ChanceToStat = StatsComponent.Stat.Chance_To_Buff2;
                            }
                            else if (StatList.Value(StatsComponent.Stat.Chance_To_Debuff1) == Value)
                            {
                                ChanceToStat = StatsComponent.Stat.Chance_To_Debuff1;
                            }
                            else if (StatList.Value(StatsComponent.Stat.Chance_To_Debuff2) == Value)
                            {
                                ChanceToStat = StatsComponent.Stat.Chance_To_Debuff2;
                            }
                            else if (StatList.Value(StatsComponent.Stat.Chance_To_Summon1) == Value)
                            {
                                ChanceToStat = StatsComponent.Stat.Chance_To_Summon1;
                            }
                            else if (StatList.Value(StatsComponent.Stat.Chance_To_Summon2) == Value)
                            {
                                ChanceToStat = StatsComponent.Stat.Chance_To_Summon2;
                            }
                        }
                        else
                        {
                            switch (Stat)
                            {
                                case StatsComponent.Stat.Chance_To_Buff:
                                    // Example: if Buff1's module id is 0 the value goes to Buff1;
                                    // if Buff1 already has a module, Buff2 is used.
                                    ChanceToStat = (StatList.ModuleID(StatsComponent.Stat.Chance_To_Buff1) == 0) ? StatsComponent.Stat.Chance_To_Buff1 : StatsComponent.Stat.Chance_To_Buff2;
                                    break;

                                case StatsComponent.Stat.Chance_To_Debuff:
                                    ChanceToStat = (StatList.ModuleID(StatsComponent.Stat.Chance_To_Debuff1) == 0) ? StatsComponent.Stat.Chance_To_Debuff1 : StatsComponent.Stat.Chance_To_Debuff2;
                                    break;

                                case StatsComponent.Stat.Chance_To_Summon:
                                    ChanceToStat = (StatList.ModuleID(StatsComponent.Stat.Chance_To_Summon1) == 0) ? StatsComponent.Stat.Chance_To_Summon1 : StatsComponent.Stat.Chance_To_Summon2;
                                    break;
                            }
                        }

                        if (ChanceToStat != StatsComponent.Stat.None)
                        {
                            if (Subtract)
                            {
                                StatList.SubValue(ChanceToStat, Value);
                                // Clearing the module id frees the slot, so a later add can pick
                                // slot 1 again.
                                StatList.SetModuleID(ChanceToStat, 0);
                            }
                            else
                            {
                                StatList.AddValue(ChanceToStat, Value);
                                StatList.SetModuleID(ChanceToStat, m_TierArray.m_Tiers[Tier].m_Stats[TierIndex].m_ChanceToModuleID);
                            }

                                m_TierArray.m_Tiers[Tier].m_Stats[TierIndex].m_AssignedChanceToStat = ChanceToStat;
                        }
                    }
                    else if (Subtract)
                    {
                        StatList.SubValue(m_TierArray.m_Tiers[Tier].m_Stats[TierIndex].m_Stat, Value);
                    }
                    else
                    {
                        StatList.AddValue(m_TierArray.m_Tiers[Tier].m_Stats[TierIndex].m_Stat, Value);
                    }

                    // Points are counted even when a chance-to stat found no slot.
                    TotalPointsSpent += m_TierArray.m_Tiers[Tier].m_Stats[TierIndex].m_PointsSpent;
                }
            }
        }

        return TotalPointsSpent;
    }

    /// <summary>
    /// Collects the stats of the first two tiers, at most three, whatever their status. They go
    /// into the list obtained from the item manager, which is cleared first, and that same list is
    /// returned rather than a copy.
    /// </summary>
    public List<StatsComponent.Stat> GetItemNameStatList()
    {
        List<StatsComponent.Stat> StatList = GameCore.ItemManager.WorkStats();
        StatList.Clear();

        int NumTiers = Mathf.Min(m_TierArray.m_Tiers.Count, 2);

        for (int Tier = 0; Tier < NumTiers; Tier++)
        {
            int NumStats = m_TierArray.m_Tiers[Tier].m_Stats.Count;

            for (int TierIndex = 0; TierIndex < NumStats; TierIndex++)
            {
                StatList.Add(m_TierArray.m_Tiers[Tier].m_Stats[TierIndex].m_Stat);
            }
        }

        return StatList;
    }

    /// <summary>
    /// Scans the tiers in order and returns the first chance-to slot recorded by the most recent
    /// ProcessTiers call, so the answer reflects the last AdjustCharacterStats call. Returns None
    /// if no slot is recorded.
    /// </summary>
    public StatsComponent.Stat GetChanceToStat()
    {
        int NumTiers = m_TierArray.m_Tiers.Count;

        for (int Tier = 0; Tier < NumTiers; Tier++)
        {
            int NumStats = m_TierArray.m_Tiers[Tier].m_Stats.Count;

            for (int TierIndex = 0; TierIndex < NumStats; TierIndex++)
            {
                if (m_TierArray.m_Tiers[Tier].m_Stats[TierIndex].m_AssignedChanceToStat != StatsComponent.Stat.None)
                {
                    return m_TierArray.m_Tiers[Tier].m_Stats[TierIndex].m_AssignedChanceToStat;
                }
            }
        }

        return StatsComponent.Stat.None;
    }

    /// <summary>
    /// Sums spent points on unlocked stats only; points on locked or unavailable slots are ignored.
    /// </summary>
    public int GetTotalPointsSpent()
    {
        int NumTiers = m_TierArray.m_Tiers.Count;
        int TotalPointsSpent = 0;

        for (int Tier = 0; Tier < NumTiers; Tier++)
        {
            int NumStats = m_TierArray.m_Tiers[Tier].m_Stats.Count;

            for (int TierIndex = 0; TierIndex < NumStats; TierIndex++)
            {
                if (m_TierArray.m_Tiers[Tier].m_Stats[TierIndex].m_Status == StatStatus.Unlocked)
                {
                    TotalPointsSpent += m_TierArray.m_Tiers[Tier].m_Stats[TierIndex].m_PointsSpent;
                }
            }
        }

        return TotalPointsSpent;
    }

    /// <summary>
    /// Sums base value plus spent points over unlocked stats. The result serves as current power
    /// and as the TotalFragments gear-score term.
    /// </summary>
    private int GetTotalStatsValue()
    {
        int NumTiers = m_TierArray.m_Tiers.Count;
        int TotalPointsSpent = 0;

        for (int Tier = 0; Tier < NumTiers; Tier++)
        {
            int NumStats = m_TierArray.m_Tiers[Tier].m_Stats.Count;

            for (int TierIndex = 0; TierIndex < NumStats; TierIndex++)
            {
                if (m_TierArray.m_Tiers[Tier].m_Stats[TierIndex].m_Status == StatStatus.Unlocked)
                {
                    TotalPointsSpent += m_TierArray.m_Tiers[Tier].m_Stats[TierIndex].m_PointsSpent;
                    TotalPointsSpent += m_TierArray.m_Tiers[Tier].m_Stats[TierIndex].m_BaseValue;
                }
            }
        }

        return TotalPointsSpent;
    }

    /// <summary>
    /// Spent points on the unlocked stats of one tier, which is what that tier's fragment cap is
    /// checked against. The index is not range-checked.
    /// </summary>
    private int PointsSpentOnTier(int TierIndex)
    {
        int TotalPointsSpent = 0;
        int NumStats = m_TierArray.m_Tiers[TierIndex].m_Stats.Count;

        for (int i = 0; i < NumStats; i++)
        {
            if (m_TierArray.m_Tiers[TierIndex].m_Stats[i].m_Status == StatStatus.Unlocked)
            {
                TotalPointsSpent += m_TierArray.m_Tiers[TierIndex].m_Stats[i].m_PointsSpent;
            }
        }

        return TotalPointsSpent;
    }

    /// <summary>
    /// Applies this stone's stats to StatList and then adds its armour or DPS. The gear-score
    /// counters are subtracted instead when Subtract is true.
    /// </summary>
    public void AdjustCharacterStats(int Level, StatsArray StatList, bool CalcGearScore, bool Subtract)
    {
        // ProcessTiers must run first, because its result, the unlocked points, scales the armour
        // or DPS below.
        int TotalPointsSpent = ProcessTiers(StatList, Subtract);

        if (m_CorestoneType == CorestoneType.SpiritStone)
        {
            float ArmourValue = GameCore.ItemManager.SpiritstoneBaseArmour(Level, m_Rarity, m_ArmourDPSVariation);
            // Each point adds 1.5% armour: 20 points multiply the base by 1.3.
            ArmourValue *= (1.0f + (TotalPointsSpent * 0.015f));

            if (Subtract)
            {
                StatList.SubValue(StatsComponent.Stat.Armour, ArmourValue);
            }
            else
            {
                StatList.AddValue(StatsComponent.Stat.Armour, ArmourValue);
            }
        }
        else
        {
            // Subtracting recomputes DPS from the current level and points, so it cancels an
            // earlier add only if neither has changed since.
            if (Subtract)
            {
                StatList.SubValue(StatsComponent.Stat.DPS, _GetCorestoneDPS(Level, TotalPointsSpent));
            }
            else
            {
                StatList.AddValue(StatsComponent.Stat.DPS, _GetCorestoneDPS(Level, TotalPointsSpent));
            }
        }

        // The gear-score terms are the value of the unlocked stats, one stone, and the count of
        // unlocked stats.
        if (CalcGearScore && Subtract)
        {
            StatList.SubValue(StatsComponent.Stat.TotalFragments, GetTotalStatsValue());
            StatList.SubValue(StatsComponent.Stat.NumberOfCorestones, 1);
            StatList.SubValue(StatsComponent.Stat.NumberOfUnlockedStats, NumStatsWithStatus(StatStatus.Unlocked));
        }
        else if (CalcGearScore)
        {
            StatList.AddValue(StatsComponent.Stat.TotalFragments, GetTotalStatsValue());
            StatList.AddValue(StatsComponent.Stat.NumberOfCorestones, 1);
            StatList.AddValue(StatsComponent.Stat.NumberOfUnlockedStats, NumStatsWithStatus(StatStatus.Unlocked));
        }
    }

    /// <summary>
    /// Warstones gain 0.75% per spent point and other types gain 1.5%. For example, 20 points give
    /// x1.15 on a warstone and x1.3 on a battlestone.
    /// </summary>
    private float _GetCorestoneDPS(int Level, int TotalPointsSpent)
    {
        float Value = GameCore.ItemManager.BaseCorestoneDPS(m_CorestoneType == CorestoneType.WarStone ,Level, m_Rarity, m_ArmourDPSVariation);
        Value *= (1.0f + (TotalPointsSpent * (m_CorestoneType == CorestoneType.WarStone ? 0.0075f : 0.015f)));

        return Value;
    }

    /// <summary>
    /// Spiritstones give armour instead of DPS, so they report zero.
    /// </summary>
    public float GetCorestoneDPS(int Level)
    {
        if (m_CorestoneType == CorestoneType.SpiritStone)
        {
            return 0.0f;
        }

        int TotalPointsSpent = GetTotalPointsSpent();

        return _GetCorestoneDPS(Level, TotalPointsSpent);
    }

    /// <summary>
    /// A tier index at or past the tier count returns 0, which the unlock rules treat as nothing
    /// unlocked on that tier.
    /// </summary>
    public int NumStatsUnlockedOnTier(int TierIndex)
    {
        int NumTiers = m_TierArray.m_Tiers.Count;

        if (TierIndex >= NumTiers)
        {
            return 0;
        }

        int NumStats = m_TierArray.m_Tiers[TierIndex].m_Stats.Count;
        int NumUnlocked = 0;

        for (int TierStatIndex = 0; TierStatIndex < NumStats; TierStatIndex++)
        {
            if (m_TierArray.m_Tiers[TierIndex].m_Stats[TierStatIndex].m_Status == StatStatus.Unlocked)
            {
                NumUnlocked++;
            }
        }

        return NumUnlocked;
    }

    /// <summary>
    /// Counts the slots in every tier whose status equals _Status.
    /// </summary>
    public int NumStatsWithStatus(StatStatus _Status)
    {
        int NumTiers = m_TierArray.m_Tiers.Count;
        int NumUnlocked = 0;

        for (int Tier = 0; Tier < NumTiers; Tier++)
        {
            int NumStats = m_TierArray.m_Tiers[Tier].m_Stats.Count;

            for (int TierIndex = 0; TierIndex < NumStats; TierIndex++)
            {
                if (m_TierArray.m_Tiers[Tier].m_Stats[TierIndex].m_Status == _Status)
                {
                    NumUnlocked++;
                }
            }
        }

        return NumUnlocked;
    }

    /// <summary>
    /// Out-of-range tier or stat indices report Unavailable instead of throwing.
    /// </summary>
    public StatStatus GetStatStatus(int TierIndex, int StatIndex)
    {
        int NumTiers = m_TierArray.m_Tiers.Count;
        if (TierIndex >= NumTiers)
        {
			return StatStatus.Unavailable;
        }

        int NumStats = m_TierArray.m_Tiers[TierIndex].m_Stats.Count;
        if (StatIndex >= NumStats)
        {
			return StatStatus.Unavailable;
        }

        return m_TierArray.m_Tiers[TierIndex].m_Stats[StatIndex].m_Status;
    }

    /// <summary>
    /// The slot must exist and be Locked, and fewer than m_Rarity stats may be unlocked so far. In
    /// tier 2 the first unlock is always allowed. Below rarity 4 the tier may hold only one
    /// unlocked stat; from rarity 4 it may hold two, and the second needs a tier 3 stat unlocked.
    /// Tier 3 needs a tier 2 stat first. Example at rarity 4: the tier 1 stat, a tier 2 stat, a
    /// tier 3 stat, then the second tier 2 stat.
    /// </summary>
    public bool IsStatUnlockable(int TierIndex, int StatIndex)
    {
        int NumTiers = m_TierArray.m_Tiers.Count;
        if (TierIndex >= NumTiers)
        {
            return false;
        }

        int NumStats = m_TierArray.m_Tiers[TierIndex].m_Stats.Count;
        if (StatIndex >= NumStats)
        {
            return false;
        }

        if (m_TierArray.m_Tiers[TierIndex].m_Stats[StatIndex].m_Status != StatStatus.Locked)
        {
            return false;
        }


        int UnlockedStats = NumStatsWithStatus(StatStatus.Unlocked);
        // Example: at rarity 3 with three stats unlocked, no further unlock is allowed.
        if (UnlockedStats >= m_Rarity)
        {
            return false;
        }


        if (TierIndex == (int)TierName.Tier2)
        {
            UnlockedStats = NumStatsUnlockedOnTier(TierIndex);
            if (UnlockedStats == 0)
            {
                return true;
            }

            int MaxOrder = m_Rarity >= 4 ? 2 : 1;

            if (UnlockedStats == MaxOrder)
            {
                return false;
            }

            UnlockedStats = NumStatsUnlockedOnTier(TierIndex + 1);
            if (UnlockedStats >= 1)
            {
                return true;
            }

            return false;
        }
        else if (TierIndex == (int)TierName.Tier3)
        {
            UnlockedStats = NumStatsUnlockedOnTier(TierIndex - 1);
            if (UnlockedStats == 0)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Does nothing when IsStatUnlockable refuses. After an unlock, the remaining choices close. At
    /// rarity 3 the other tier 2 stat becomes Unavailable. Otherwise, once the unlocked count
    /// reaches m_Rarity, every slot still Locked becomes Unavailable.
    /// </summary>
    public void UnlockStat(int TierIndex, int StatIndex)
    {
        if (!IsStatUnlockable(TierIndex, StatIndex))
        {
            return;
        }

        m_TierArray.m_Tiers[TierIndex].m_Stats[StatIndex].m_Status = StatStatus.Unlocked;

        if((m_Rarity == 3) && (TierIndex == (int)TierName.Tier2))
        { 
            // XOR with 1 picks the partner slot in the tier's pair: 0 gives 1 and 1 gives 0.
            int OtherStatIndex = StatIndex ^ 1;
            m_TierArray.m_Tiers[TierIndex].m_Stats[OtherStatIndex].m_Status = StatStatus.Unavailable;
        }
        else
        {
            int UnlockedStats = NumStatsWithStatus(StatStatus.Unlocked);
            // Reaching the rarity cap closes every Locked slot in all tiers, so later
            // IsStatUnlockable calls fail on the status check.
            if (UnlockedStats >= m_Rarity)
            {
                int NumTiers = m_TierArray.m_Tiers.Count;

                for (int Tier = 0; Tier < NumTiers; Tier++)
                {
                    int NumStats = m_TierArray.m_Tiers[Tier].m_Stats.Count;

                    for (int TierStatIndex = 0; TierStatIndex < NumStats; TierStatIndex++)
                    {
                        if (m_TierArray.m_Tiers[Tier].m_Stats[TierStatIndex].m_Status == StatStatus.Locked)
                        {
                            m_TierArray.m_Tiers[Tier].m_Stats[TierStatIndex].m_Status = StatStatus.Unavailable;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The fragment cap belongs to the tier and is shared by all its unlocked stats, so one stat
    /// can use up the cap for the others.
    /// </summary>
    public bool CanSpendFragmentsOnStat(int TierIndex, int StatIndex)
    {
        int NumTiers = m_TierArray.m_Tiers.Count;
        if (TierIndex >= NumTiers)
        {
            return false;
        }

        int NumStats = m_TierArray.m_Tiers[TierIndex].m_Stats.Count;
        if (StatIndex >= NumStats)
        {
            return false;
        }

        if (m_TierArray.m_Tiers[TierIndex].m_Stats[StatIndex].m_Status != StatStatus.Unlocked)
        {
            return false;
        }

        int TotalPointsSpent = PointsSpentOnTier(TierIndex);

        // Example: with a cap of 50 and 50 points already spread over the tier, every stat of that
        // tier is refused.
        if (TotalPointsSpent >= m_TierArray.m_Tiers[TierIndex].m_MaxPointsAllowed)
        {
            return false;
        }

        return true;
    }

    public int GetCurrentPower()
    {
        return GetTotalStatsValue();
    }

    /// <summary>
    /// Estimates the best power the stone can reach from base values, ignoring current status. Each
    /// tier the rarity reaches adds its fragment cap and its highest base value. Each rarity step
    /// from 4 to 6 adds the highest remaining base in tiers 2 and 3, and used values are zeroed so
    /// none counts twice. Example at rarity 4, with tier 2 bases [7, 4] and tier 3 bases [9, 6, 5]:
    /// 7 and 9 go first, then the extra pick is 6.
    /// </summary>
    public int GetPotentialPower()
    {
        int Value = 0;

        // All three arrays are built even for stones with fewer tiers; a tier that doesn't exist
        // gives zeros.
        int[] vals0 = GetTierBaseStatValues((int)TierName.Tier1);
        int[] vals1 = GetTierBaseStatValues((int)TierName.Tier2);
        int[] vals2 = GetTierBaseStatValues((int)TierName.Tier3);

        if (m_Rarity >= 1)
        {
            Value += m_TierArray.m_Tiers[(int)TierName.Tier1].m_MaxPointsAllowed;
            Value += GetAndUseHighestStat(vals0);
        }

        if (m_Rarity >= 2)
        {
            Value += m_TierArray.m_Tiers[(int)TierName.Tier2].m_MaxPointsAllowed;
            Value += GetAndUseHighestStat(vals1);
        }

        if (m_Rarity >= 3)
        {
            Value += m_TierArray.m_Tiers[(int)TierName.Tier3].m_MaxPointsAllowed;
            Value += GetAndUseHighestStat(vals2);
        }

        if (m_Rarity >= 4)
        {
            Value += GetAndUseHighestStat(vals1, vals2);
        }

        if (m_Rarity >= 5)
        {
            Value += GetAndUseHighestStat(vals1, vals2);
        }

        if (m_Rarity >= 6)
        {
            Value += GetAndUseHighestStat(vals1, vals2);
        }

        return Value;
    }

    /// <summary>
    /// Takes the larger of the two arrays' highest values and zeroes it in its own array; on a tie
    /// the first array wins.
    /// </summary>
    private int GetAndUseHighestStat(int[] vals1, int[] vals2)
    {
        int HighestStatIndex1 = GetHighestStatIndex(vals1);
        int HighestStat1 = vals1[HighestStatIndex1];

        int HighestStatIndex2 = GetHighestStatIndex(vals2);
        int HighestStat2 = vals2[HighestStatIndex2];

        if (HighestStat2 > HighestStat1)
        {
            vals2[HighestStatIndex2] = 0;
            return HighestStat2;
        }

        vals1[HighestStatIndex1] = 0;
        return HighestStat1;
    }

    /// <summary>
    /// Returns TierIndex + 1 base values, the slot count of that tier, left as zeros when the stone
    /// lacks the tier.
    /// </summary>
    private int[] GetTierBaseStatValues(int TierIndex)
    {
        int NumValues = TierIndex + 1;

        int[] Values = new int[NumValues];

        for (int i = 0; i < NumValues; i++)
        {
            if (TierIndex < m_TierArray.m_Tiers.Count)
            {
                Values[i] = m_TierArray.m_Tiers[TierIndex].m_Stats[i].m_BaseValue;
            }
        }

        return Values;
    }

    private int GetAndUseHighestStat(int[] vals)
    {
        int HighestStatIndex = GetHighestStatIndex(vals);
        int HighestStatValue = vals[HighestStatIndex];
        vals[HighestStatIndex] = 0;

        return HighestStatValue;
    }

    /// <summary>
    /// Returns the first index holding the largest value. Starting from -1 means any non-negative
    /// value beats it, and an all-negative array returns 0.
    /// </summary>
    private int GetHighestStatIndex(int[] vals)
    {
        int Index = 0;
        int HighestValue = -1;

        for (int i = 0; i < vals.Length; i++)
        {
            if (vals[i] > HighestValue)
            {
                HighestValue = vals[i];
                Index = i;
            }
        }

        return Index;
    }

    /// <summary>
    /// Maps each of the six element families to that family's fragment item id; any other element
    /// gets the generic fragment.
    /// </summary>
    public int GetCoreStoneCurrency()
    {
        switch (m_Element)
        {
            case Element.Astral_Gravity:
            case Element.Astral_Lunar:
            case Element.Astral_Solar:
                return GameCore.ItemDatabase.GetItemID("AstralFragment");

            case Element.Dread_Death:
            case Element.Dread_Poison:
            case Element.Dread_Shadow:
                return GameCore.ItemDatabase.GetItemID("DreadFragment");

            case Element.Mountain_Crystal:
            case Element.Mountain_Earth:
            case Element.Mountain_Fire:
                return GameCore.ItemDatabase.GetItemID("MountainFragment");

            case Element.Nature_Animals:
            case Element.Nature_Forest:
            case Element.Nature_Soul:
                return GameCore.ItemDatabase.GetItemID("NatureFragment");

            case Element.Storm_Air:
            case Element.Storm_Lightning:
            case Element.Storm_Water:
                return GameCore.ItemDatabase.GetItemID("StormFragment");

            case Element.Tech_Explosives:
            case Element.Tech_Mechanical:
            case Element.Tech_Time:
                return GameCore.ItemDatabase.GetItemID("TechFragment");
        }

        return GameCore.ItemDatabase.GetItemID("Fragment");
    }

    /// <summary>
    /// Gives the same total as GetTotalPointsSpent, built up tier by tier.
    /// </summary>
    public int GetTotalFragmentsInCorestone()
    {
        int Fragments = 0;

        int NumTiers = m_TierArray.m_Tiers.Count;
        for (int i = 0; i < NumTiers; i++)
        {
            Fragments += PointsSpentOnTier(i);
        }

        return Fragments;
    }

    /// <summary>
    /// Counts unlocked stats outside tier 1, because the single tier 1 stat starts unlocked without
    /// any unlock.
    /// </summary>
    public int GetTotalChargestonesInCorestone()
    {
        int Chargestones = 0;

        int NumTiers = m_TierArray.m_Tiers.Count;

        for (int Tier = 0; Tier < NumTiers; Tier++)
        {
            if (Tier > 0)
            {
                int NumStats = m_TierArray.m_Tiers[Tier].m_Stats.Count;

                for (int TierStatIndex = 0; TierStatIndex < NumStats; TierStatIndex++)
                {
                    if (m_TierArray.m_Tiers[Tier].m_Stats[TierStatIndex].m_Status == StatStatus.Unlocked)
                    {
                        Chargestones++;
                    }
                }
            }
        }

        return Chargestones;
    }

    /// <summary>
    /// Clears spent points in every slot and relocks tiers 2 and 3, including slots made
    /// Unavailable, which reopens every unlock choice. The tier 1 stat keeps its status.
    /// </summary>
    public void ResetPointsAndLockStats()
    {
        int NumTiers = m_TierArray.m_Tiers.Count;

        for (int Tier = 0; Tier < NumTiers; Tier++)
        {
            int NumStats = m_TierArray.m_Tiers[Tier].m_Stats.Count;

            for (int TierStatIndex = 0; TierStatIndex < NumStats; TierStatIndex++)
            {
                m_TierArray.m_Tiers[Tier].m_Stats[TierStatIndex].m_PointsSpent = 0;

                if (Tier > 0)
                {
                    m_TierArray.m_Tiers[Tier].m_Stats[TierStatIndex].m_Status = StatStatus.Locked;
                }
            }
        }
    }

    /// <summary>
    /// Spends up to Amount fragments on one unlocked stat, limited by what is left under its tier
    /// cap, and returns the unspent part. Example: with a cap of 50 and 45 already spent on the
    /// tier, an Amount of 10 adds 5 and returns 5. A refused call returns the whole Amount.
    /// </summary>
    public int SpendFragmentsOnStat(int TierIndex, int StatIndex, int Amount)
    {
        if (!CanSpendFragmentsOnStat(TierIndex, StatIndex))
        {
            return Amount;
        }

        int FragmentsAvailable = m_TierArray.m_Tiers[TierIndex].m_MaxPointsAllowed - PointsSpentOnTier(TierIndex);
        int AmountToSpend = Mathf.Min(Amount, FragmentsAvailable);

        m_TierArray.m_Tiers[TierIndex].m_Stats[StatIndex].m_PointsSpent += AmountToSpend;

        return Amount - AmountToSpend;
    }

    public override int Rarity()
    {
        return m_Rarity;
    }

    /// <summary>
    /// Must read fields in exactly the order Serialise writes them. Rarity is read before the tier
    /// array is built because the tier count follows from it. Assigned chance-to slots and the base
    /// item id are not carried.
    /// </summary>
    public override void Deserialise(NetworkReader reader)
    {
        base.Deserialise(reader);

        m_IsNamedCorestone = reader.ReadBoolean();
        m_Rarity = (int)reader.ReadInt32();
        m_CorestoneType = (CorestoneType)reader.ReadInt32();
        m_Order = (Order)reader.ReadInt32();
        m_Element = (Element)reader.ReadInt32();
        m_ArmourDPSVariation = (int)reader.ReadInt32();
        m_RandomSeed = (int)reader.ReadInt32();

        int NumTiers = this.NumTiers();
		// Fresh tiers with no template; every slot value below comes from the stream.
		m_TierArray = new TierArray(NumTiers);

        for (int Tier = 0; Tier < NumTiers; Tier++)
        {
            m_TierArray.m_Tiers[Tier].m_MaxPointsAllowed = reader.ReadInt32();

            for (int TierIndex = 0, Num = (Tier + 1) ; TierIndex < Num; TierIndex++)
            {
                m_TierArray.m_Tiers[Tier].m_Stats[TierIndex].m_BaseValue = reader.ReadInt32();
                m_TierArray.m_Tiers[Tier].m_Stats[TierIndex].m_PointsSpent = reader.ReadInt32();
                m_TierArray.m_Tiers[Tier].m_Stats[TierIndex].m_Status = (StatStatus)reader.ReadInt32();
                m_TierArray.m_Tiers[Tier].m_Stats[TierIndex].m_Stat = (StatsComponent.Stat)reader.ReadInt32();
                m_TierArray.m_Tiers[Tier].m_Stats[TierIndex].m_ChanceToModuleID = (int)reader.ReadInt32();
            }
        }
    }

    /// <summary>
    /// The tier count is not written, because the reader derives it from rarity. Each tier writes
    /// its cap and then five ints per stat. Example: rarity 2 gives 2 tiers and 3 stats, so 2 + 15
    /// ints follow the header fields.
    /// </summary>
    public override void Serialise(NetworkWriter writer)
    {
        base.Serialise(writer);

        writer.Write(m_IsNamedCorestone);
        writer.Write((int)m_Rarity);
        writer.Write((int)m_CorestoneType);
        writer.Write((int)m_Order);
        writer.Write((int)m_Element);
        writer.Write((int)m_ArmourDPSVariation);
        writer.Write((int)m_RandomSeed);

        int NumTiers = this.NumTiers();

        for (int Tier = 0; Tier < NumTiers; Tier++)
        {
            writer.Write(m_TierArray.m_Tiers[Tier].m_MaxPointsAllowed);

            for (int TierIndex = 0, Num = (Tier + 1) ; TierIndex < Num; TierIndex++)
            {
                writer.Write(m_TierArray.m_Tiers[Tier].m_Stats[TierIndex].m_BaseValue);
                writer.Write(m_TierArray.m_Tiers[Tier].m_Stats[TierIndex].m_PointsSpent);
                writer.Write((int)m_TierArray.m_Tiers[Tier].m_Stats[TierIndex].m_Status);
                writer.Write((int)m_TierArray.m_Tiers[Tier].m_Stats[TierIndex].m_Stat);
                writer.Write((int)m_TierArray.m_Tiers[Tier].m_Stats[TierIndex].m_ChanceToModuleID);
            }
        }
    }

    /// <summary>
    /// Inner classes.
    /// </summary>
    public class TierArray
    {
        /// <summary>
        /// Tiers indexed by zero-based tier. The list stays null after the parameterless
        /// constructor.
        /// </summary>
        public List<CorestoneTier> m_Tiers;

        /// <summary>
        /// Creates NumTiers empty tiers, building tier i with i + 1 to match the i + 1 stat slots
        /// the item's loops expect. It then copies in as many template tiers as both arrays have.
        /// </summary>
        public TierArray(int NumTiers, CorestoneItem BaseCorestone)
        {
            m_Tiers            = new List<CorestoneTier>(NumTiers);

            for (int i = 0; i < NumTiers; i++)
            {
                m_Tiers.Add(new CorestoneTier(i + 1));
            }

            if (BaseCorestone != null && BaseCorestone.m_TierArray != null && BaseCorestone.m_TierArray.m_Tiers != null)
            {
                for (int i = 0; i < NumTiers && i < BaseCorestone.m_TierArray.m_Tiers.Count; i++)
                {
                    m_Tiers[i].Copy(BaseCorestone.m_TierArray.m_Tiers[i]);
                }
            }
        }

        public TierArray(int NumTiers)
        {
            m_Tiers            = new List<CorestoneTier>(NumTiers);

            for (int i = 0; i < NumTiers; i++)
            {
                m_Tiers.Add(new CorestoneTier(i + 1));
            }
        }

        public TierArray()
        {
        }

        /// <summary>
        /// Each tier is cloned into a new list, so the copy's slots are independent of this
        /// array's.
        /// </summary>
        public TierArray Clone()
        {
            TierArray Clone = (TierArray)this.MemberwiseClone();

            if (m_Tiers != null)
            {
                Clone.m_Tiers = new List<CorestoneTier>();
                for (int i = 0; i < m_Tiers.Count; i++)
                {
                    Clone.m_Tiers.Add(m_Tiers[i].Clone());
                }
            }

            return Clone;
        }
    }
}
