/*
 * Data for corestone stat slots grouped into tiers. CorestoneTier creates as many default, locked
 * slots as its tier number and either deep-clones itself or copies another tier into its existing
 * slots; each slot's Copy and Clone carry the stat, status, base value, points spent and module
 * ID.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class CorestoneStatData
{
    /// The stat to add to the character
    public StatsComponent.Stat m_Stat;
    public CorestoneItem.StatStatus m_Status;
    /// If the status above results in a randomised module, this is him
    [Module]
    public int m_ChanceToModuleID;
    public int m_BaseValue;
    [JsonIgnore]
    public int m_PointsSpent;
    /// When granted a randomised module that adds stat bonuses, this is the target stat, it currently says None
    [JsonIgnore]
    public StatsComponent.Stat m_AssignedChanceToStat;

    public CorestoneStatData()
    {
        m_Stat = StatsComponent.Stat.None;
        m_Status = CorestoneItem.StatStatus.Locked;
        m_BaseValue = 0;
        m_PointsSpent = 0;
        m_ChanceToModuleID = 0;
        m_AssignedChanceToStat = StatsComponent.Stat.None;
    }

    /// <summary>
    /// Copy resets the assigned chance-to stat instead of taking it from rhs, while Clone keeps it.
    /// </summary>
    public void Copy( CorestoneStatData rhs )
    {
        m_Stat = rhs.m_Stat;
        m_Status = rhs.m_Status;
        m_BaseValue = rhs.m_BaseValue;
        m_PointsSpent = rhs.m_PointsSpent;
        m_ChanceToModuleID = rhs.m_ChanceToModuleID;
        m_AssignedChanceToStat = StatsComponent.Stat.None;
    }

    public CorestoneStatData Clone()
    {
        return (CorestoneStatData)this.MemberwiseClone();
    }
}

public class CorestoneTier
{
    public List<CorestoneStatData> m_Stats;
    public int m_MaxPointsAllowed;

    /// <summary>
    /// The tier number doubles as slot count, so tier 3 gets three slots.
    /// </summary>
    public CorestoneTier( int Tier)
    {
        m_Stats = new List<CorestoneStatData>( Tier );

        for (int i = 0; i < Tier; i++)
        {
            m_Stats.Add(new CorestoneStatData());
        }
    }

    public CorestoneTier Clone()
    {
        CorestoneTier Copy = (CorestoneTier)this.MemberwiseClone();
        
        // A null stat list is left as it is in the copy.
        if (m_Stats != null)
        {
            Copy.m_Stats = new List<CorestoneStatData>();

            for (int i = 0; i < m_Stats.Count; i++)
            {
                Copy.m_Stats.Add(m_Stats[i].Clone());
            }
        }

        return Copy;
    }

    /// <summary>
    /// Overwrites existing slots in place; this tier needs at least as many slots as rhs, as none
    /// are added.
    /// </summary>
    public void Copy(CorestoneTier rhs)
    {
        m_MaxPointsAllowed = rhs.m_MaxPointsAllowed;
        for (int i = 0; i < rhs.m_Stats.Count; i++)
        {
            m_Stats[i].Copy(rhs.m_Stats[i]);
        }
    }

}
