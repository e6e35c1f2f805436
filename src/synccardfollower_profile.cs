/*
 * Card follower profile sent over the network as character ID, level and stat count, followed by
 * each stat's ID, value and module ID. A SyncRef wrapper type is provided for referencing it. The
 * timer is not part of this format.
 */
using UnityEngine;
using Framework;
using Newtonsoft.Json;
using System;
using Framework.UnityPort;

[System.Serializable]
public class SyncableCardFollowerProfileRef : SyncRef<SyncableCardFollowerProfile>
{
    public SyncableCardFollowerProfileRef()
    { 

    }
}

[System.Serializable]
public class SyncableCardFollowerProfile : NetworkSerialisable
{
    public int m_CharacterID;
    public Timer m_Life = new Timer();
    public int m_Level = 1;
    
    public StatsArray m_Stats = new StatsArray(4);
    public int m_NumStats;

    public SyncableCardFollowerProfile()
    {
        
    }

    public virtual void Deserialise(Framework.NetworkReader reader)
    {
        m_CharacterID = reader.ReadInt32();
        m_Level = reader.ReadInt32();

        m_NumStats = reader.ReadInt32();
        // The stats array is rebuilt with the count just read, so the stream must supply exactly
        // that many triples in the order Serialise writes them.
        m_Stats = new StatsArray(m_NumStats);
        for (int i = 0; i < m_NumStats; ++i)
        {
            var stat = (StatsComponent.Stat)reader.ReadInt32();

            m_Stats.SetValue(stat, reader.ReadSingle());
            m_Stats.SetModuleID(stat, reader.ReadInt32());
        }
    }

    public virtual void Serialise(Framework.NetworkWriter writer)
    {
        writer.Write(m_CharacterID);
        writer.Write(m_Level);
        
        // The count is taken from the stat list at write time, not from the stored field.
        m_NumStats = m_Stats.m_StatList.Count;
        writer.Write(m_NumStats);
        
        for (int i = 0; i < m_NumStats; ++i )
        {
            writer.Write((int)m_Stats.m_StatList[i].m_Stat);
            writer.Write(m_Stats.m_StatList[i].m_Value);
            writer.Write(m_Stats.m_StatList[i].m_ModuleID);
        }
    }
}
