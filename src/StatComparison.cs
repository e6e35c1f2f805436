/*
 * Pre-allocated stat comparison slots. Each entry keeps damage, defence and recovery values for
 * three cases (item only, corestone only, combined), plus a bit-valued status and an overall
 * change score. The constructor allocates nine entries once. Clear resets them in place together
 * with the two best-index fields, so the same objects are reused between comparisons.
 */
using System.Collections.Generic;
using UnityEngine;

public class StatComparison
{
    //-------------------------------------------------------------------------
    public enum ComparisonStatus
    {
        /// <summary>
        /// Each value is a distinct single bit, so values can be OR-ed together, though the enum
        /// carries no Flags attribute.
        /// </summary>
        NoUpgrade           = 0x1,
        ItemUpgrade         = 0x2,
        CorestoneUpgrade    = 0x4,
        CombinedUpgrade     = 0x8,
        CorestoneBestUpgrade= 0x10,
        ItemChange          = 0x20,
        CorestoneChange     = 0x40,
        CombinedChange      = 0x80,
    }

    //-------------------------------------------------------------------------
    public class DDRStats
    {
        public float m_Damage;
        public float m_Defence;
        public float m_Recovery;

        public DDRStats()
        {
        }

        public void ClearValues()
        {
            m_Damage        = m_Defence = m_Recovery = 0.0f;
        }

        public void Copy(DDRStats rhs)
        {
            m_Damage    = rhs.m_Damage;
            m_Defence   = rhs.m_Defence;
            m_Recovery  = rhs.m_Recovery;
        }
    };

    //-------------------------------------------------------------------------
    public enum ComparisonStatsIndex
    {
        ItemOnly    = 0,
        CorestoneOnly,
        Combined,
    };

    //-------------------------------------------------------------------------
    public class StatComparisonEntry
    {
        public DDRStats[]           m_DDRStats;
        public ComparisonStatus     m_ComparisonStatus;
        public float                m_OverallChange;

        public StatComparisonEntry()
        {
            // The size is the last enum member plus one, which gives one DDRStats per
            // ComparisonStatsIndex value (three).
            m_DDRStats = new DDRStats[(int)ComparisonStatsIndex.Combined + 1];
            for(int Index = 0; Index < (int)ComparisonStatsIndex.Combined + 1; ++Index)
            {
                m_DDRStats[Index]   = new DDRStats();
            }

            Clear();
        }

        public void Clear()
        {
            for (int Index = 0; Index < (int)ComparisonStatsIndex.Combined + 1; ++Index)
            {
                m_DDRStats[Index].ClearValues();
            }

            m_ComparisonStatus  = ComparisonStatus.NoUpgrade;
            // MinValue marks a cleared entry; any finite computed change compares greater than it.
            m_OverallChange     = float.MinValue;
        }
    }

    public List<StatComparisonEntry>    m_StatComparisons;

    public int                          m_BestCorestoneUpgradeIndex;
    public int                          m_ItemUpgradeIndex;

    //-------------------------------------------------------------------------
    public StatComparison()
    {
        int MaxStats    = 9;
        m_StatComparisons = new List<StatComparisonEntry>(MaxStats);
        // new List(9) has Capacity 9 and Count 0. Counting down from Capacity therefore adds
        // exactly nine entries.
        for (int Index = m_StatComparisons.Capacity; Index !=0; --Index)
        {
            m_StatComparisons.Add(new StatComparisonEntry());
        }
    }

    public void Clear()
    {
        int NumEntries = m_StatComparisons.Count;
        for (int Index = 0; Index < NumEntries; ++Index)
        {
            m_StatComparisons[Index].Clear();
        }

        // -1 means no index has been chosen. The constructor does not set these fields, so they
        // stay 0 until the first Clear.
        m_BestCorestoneUpgradeIndex = -1;
        m_ItemUpgradeIndex          = -1;
    }
};
