/*
 * Armour item that rolls its stat slots and armour value from rarity and level, then applies them
 * to a character's stats. The copying constructor clamps rarity and level, sizes the stat list
 * from NumStats, copies any stats the template already has, and calls SetupStats to pick missing
 * stats and base values and to compute the armour value. AdjustCharacterStats adds or removes
 * those numbers, and optionally gear points, on a StatsArray. Serialise and Deserialise handle the
 * same fields in the same order, with the stat count derived from rarity.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class ArmourItem : Item
{
    /// <summary>
    /// One entry per stat slot; methods index it up to NumStats(), so its count must not fall below
    /// that value for the current rarity.
    /// </summary>
    public List<ArmourStatData> m_Stats = null;
    public bool m_IsNamedItem = false;
    public int m_Rarity = 1;
    public int m_Level = 1;              // maps to minimum level for character to wear it
    
    public bool m_SetToPlayerLevelOnDrop = true;
    /// <summary>
    /// Passed to ItemBaseArmour in SetupStats and taken from the template by the copying
    /// constructor.
    /// </summary>
    public int m_ArmourVariation = 10;
    
    [Module]
    public int m_PassiveModule = 0;
        
    /// <summary>
    /// Computed by SetupStats and carried through Serialise/Deserialise; reading it back does not
    /// recompute it.
    /// </summary>
    private float m_ArmourValue = 0f;

    [JsonIgnore]
    public int m_BaseItemID = 0;

    [JsonIgnore]
    public int m_RandomSeed = 0;

    public ArmourItem()
    {      
    }

    public ArmourItem(ArmourItem BaseItem, int Rarity = -1, int Level = -1) : base(BaseItem)
    {
        m_RandomSeed = RandomNumber.Seed(RandomNumber.Section.Generic);

        // -1 means inherit from the template; either way rarity is clamped to 1..6 and level to
        // 1..50, so a Rarity of 9 becomes 6.
        m_Rarity = (Rarity == -1) ? Mathf.Clamp(BaseItem.m_Rarity, 1, 6) : Mathf.Clamp(Rarity, 1, 6);
        m_Level = (Level == -1) ? Mathf.Clamp(BaseItem.m_Level, 1, 50) : Mathf.Clamp(Level, 1, 50);        

        m_ArmourVariation = BaseItem.m_ArmourVariation;
        m_PassiveModule = BaseItem.m_PassiveModule;

        int NumStat = NumStats();
        m_Stats = new List<ArmourStatData>(NumStat);

        for (int i = 0; i < NumStat; i++)
        {
            m_Stats.Add(new ArmourStatData());
        }

        if (BaseItem != null && BaseItem.m_Stats != null)
        {            
            // Copies only as many template stats as both lists hold; remaining slots keep their
            // new default data for SetupStats to fill.
            for (int i = 0; i < NumStat && i < BaseItem.m_Stats.Count; i++)
            {
    			m_Stats[i].Copy(BaseItem.m_Stats[i]);
            }
        }
        
        // Runs after rarity, level, variation and passive module are set, because the stat values
        // and armour value are derived from them.
        SetupStats();

        m_BaseItemID = BaseItem.id;
        m_IsNamedItem = BaseItem.m_IsNamedItem;
    }

    public float ArmourValue()
    {
        return m_ArmourValue;
    }

    public override ItemType type
    {
        get { return ItemType.Armour; }
    }

    public override bool IsCorestoneEquippable
    {
        get { return true; }
    }

    override public string TypeName()
    {
        return "Armour";
    }

    public int NumStats()
    {
        // Slot count rises by one every two rarity steps: rarity 1 or 2 gives 1, 3 or 4 gives 2, 5
        // or 6 gives 3.
        return (m_Rarity + 1) >> 1;        
    }

    public override Item Clone()
    {
        // MemberwiseClone would share the stats list, so each stat is cloned into a new list to
        // keep the copy's stats independent of this item.
        ArmourItem Copy = (ArmourItem)MemberwiseClone();

		Copy.m_Stats = new List<ArmourStatData>();

        for (int i = 0; i < m_Stats.Count; i++)
        {
            Copy.m_Stats.Add(m_Stats[i].Clone());
        }

        return Copy;
    }

    /// <summary>
    /// A slot with no stat gets a random one by tier (1 primary, 2 secondary, otherwise tertiary)
    /// and its base value reset so it is rolled below; a slot with a stat and a nonzero base value
    /// is left unchanged. Every slot's stat is appended to WorkStats so later picks can see it.
    /// </summary>
    void SetStat(ArmourStatData _Stat, int Tier, List<StatsComponent.Stat> WorkStats)
    {
        if (_Stat.m_Stat == StatsComponent.Stat.None)                                   // User generated items may not have one assigned
        {
            _Stat.m_BaseValue = 0;

            if (Tier == 1)
            {
                _Stat.m_Stat = CombatData.GetRandomPrimaryStat();
            }
            else if(Tier == 2)
            {
                _Stat.m_Stat = CombatData.GetRandomSecondaryStat(this, Order.None, Element.None, WorkStats);
            }
            else
            {
                int Junk = 0;
                _Stat.m_Stat = CombatData.GetRandomTertiaryStat(this, Order.None, Element.None, WorkStats, ref Junk);
            }
        }

        if (_Stat.m_BaseValue == 0)
        {
            _Stat.m_BaseValue = CombatData.GetArmourBaseStatValue(_Stat.m_Stat, m_Level, m_Rarity, inventorySlot, (m_IsNamedItem && m_PassiveModule == 0));
            // Random spread scales with rarity: rarity 3 adds an offset from
            // RandomNumber.Range(-6, 6).
            int variation = m_Rarity * 2;
            _Stat.m_BaseValue += RandomNumber.Range(-variation, variation);
        }

        WorkStats.Add(_Stat.m_Stat);
    }

    public void SetupStats()
    {
        // The list comes from the item manager and is cleared first; stats already assigned are
        // gathered before any random pick so the secondary and tertiary pickers receive them.
        List<StatsComponent.Stat> WorkStats = GameCore.ItemManager.WorkStats();
        WorkStats.Clear();

        int NumStat = NumStats();

        for (int i = 0; i < NumStat; i++)
        {
            if (m_Stats[i].m_Stat != StatsComponent.Stat.None)                
            {
                WorkStats.Add(m_Stats[i].m_Stat);
            }
        }
        
        for (int i = 0; i < NumStat; i++)
        {
            // Tier is the 1-based slot position, so slot 0 rolls a primary stat, slot 1 a
            // secondary, later slots tertiary.
            SetStat(m_Stats[i], (i + 1), WorkStats);
        }

        if (type != ItemType.Trinket)
        {
            m_ArmourValue = GameCore.ItemManager.ItemBaseArmour(m_Level, m_Rarity, m_ArmourVariation, this.inventorySlot);
        }
    }

    public List<StatsComponent.Stat> GetItemNameStatList()
    {
        // Returns the manager-supplied list itself, filled with one stat per slot in slot order,
        // not a fresh copy.
        List<StatsComponent.Stat> WorkStats = GameCore.ItemManager.WorkStats();
        WorkStats.Clear();

        int NumStat = NumStats();

        for (int i = 0; i < NumStat; i++)
        {
            WorkStats.Add(m_Stats[i].m_Stat);
        }

        return WorkStats;
    }

   	/// <summary>
   	/// Subtract reverses an earlier add with the same values, so an add followed by a subtract
   	/// leaves StatList as before only if the item's stats and armour value have not changed in
   	/// between.
   	/// </summary>
   	public void AdjustCharacterStats(StatsArray StatList, bool CalcGearScore, bool Subtract)
	{   
        int totalStat = 0;
        int NumStat = NumStats();
        for (int i = 0; i < NumStat; i++)
        {
            if (Subtract)
                StatList.SubValue(m_Stats[i].m_Stat, m_Stats[i].m_BaseValue);
            else
                StatList.AddValue(m_Stats[i].m_Stat, m_Stats[i].m_BaseValue);

            // totalStat sums the slot base values and feeds the gear points below.
            totalStat += m_Stats[i].m_BaseValue;
        }

        if (Subtract)
            StatList.SubValue(StatsComponent.Stat.Armour, m_ArmourValue);
        else
            StatList.AddValue(StatsComponent.Stat.Armour, m_ArmourValue);

		if (CalcGearScore)
		{
            // The attack multiplier falls linearly after level 20: level 20 or below gives 2.0,
            // level 35 gives 2 - 15/30*1.5 = 1.25, level 50 gives 0.5.
            float attackAmount 
                = (type != ItemType.Trinket) ? CombatData.GetArmourBaseStatValue(StatsComponent.Stat.Attack, m_Level, m_Rarity, inventorySlot, m_IsNamedItem) * (2.0f - Mathf.Max(0, m_Level - 20) / 30.0f * 1.5f)
                : 0.0f;

            // Gear points are subtracted when Subtract is set.
            if (Subtract)
                StatList.SubValue(StatsComponent.Stat.GearPoints, totalStat + attackAmount);
            else
                StatList.AddValue(StatsComponent.Stat.GearPoints, totalStat + attackAmount);
		}
	}
    
    public override int GetItemLevelRestriction()
    {
        return m_Level;
    }

    public override int Rarity()
    {
        return m_Rarity;
    }

    /// <summary>
    /// Reads must follow Serialise's order exactly; rarity is read before the stats because
    /// NumStats() derived from it gives the number of stat pairs that follow.
    /// </summary>
    override public void Deserialise(Framework.NetworkReader reader)
    {
        base.Deserialise(reader);

  		m_IsNamedItem = reader.ReadBoolean();
        m_Rarity = reader.ReadInt32();
        m_Level = reader.ReadInt32();
        m_ArmourValue = reader.ReadSingle();
        m_RandomSeed = reader.ReadInt32();
        m_PassiveModule = reader.ReadInt32();

        int NumStat = NumStats();
        m_Stats = new List<ArmourStatData>();

        for (int i = 0; i < NumStat; i++)
        {
            StatsComponent.Stat _Stat = (StatsComponent.Stat)reader.ReadInt32();
            int baseValue = reader.ReadInt32();

            m_Stats.Add(new ArmourStatData(_Stat, baseValue));
        }
    }

    override public void Serialise(Framework.NetworkWriter writer)
    {
        base.Serialise(writer);

        writer.Write(m_IsNamedItem);
        writer.Write(m_Rarity);
        writer.Write(m_Level);
        writer.Write(m_ArmourValue);
        writer.Write(m_RandomSeed);
        writer.Write(m_PassiveModule);

        int NumStat = NumStats();

        for (int i = 0; i < NumStat; i++)
        {
            // Each slot is written as its stat enum as an int followed by its base value.
            writer.Write((int)m_Stats[i].m_Stat);
           	writer.Write(m_Stats[i].m_BaseValue);
        }
    }
}
