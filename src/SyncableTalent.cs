/*
 * Record of points spent on one talent, identified by tree index, tier and talent id, plus a lock
 * flag. It is persisted through JSON and sent over the network as four Int32 values followed by a
 * Boolean, read back in the same order.
 */
using Framework;
using Newtonsoft.Json;
using System;
using UnityEngine;

//---------------------------------------------------------------------------------------
[Serializable]
[JsonObject]
public class SyncableTalent : NetworkSerialisable
{
    public int                          m_TalentTreeIndex;
    public int                          m_Tier;
    public int                          m_TalentID;
    public int                          m_PointsSpent;
	public bool m_Locked;

    //---------------------------------------------------------------------------------------
    /// <summary>
    /// Purely here for reflection to work on the json code.
    /// </summary>
    public SyncableTalent()
    {
		m_TalentTreeIndex = 0;
		m_Tier = 0;
        // A default-constructed record has talent id -1 rather than 0 until JSON fills the fields.
        m_TalentID = -1;
        m_PointsSpent = 0;
		m_Locked = false;
    }

    public SyncableTalent(int TalentTreeIndex, int Tier, int TalentID, int PointsSpent)
    {
        m_TalentTreeIndex = TalentTreeIndex;
        m_Tier = Tier;
        m_TalentID = TalentID;
        m_PointsSpent = PointsSpent;
		// The lock flag always starts false here; only Deserialise or a direct assignment sets it.
		m_Locked = false;
    }

    public void Deserialise(NetworkReader reader)
    {
        m_TalentTreeIndex   = (int)reader.ReadInt32();
        m_Tier              = (int)reader.ReadInt32();
        m_TalentID          = (int)reader.ReadInt32();
        m_PointsSpent       = (int)reader.ReadInt32();
		// The Boolean is read last, matching its position in Serialise.
		m_Locked			= (bool)reader.ReadBoolean();
    }

    public void Serialise(NetworkWriter writer)
    {
        writer.Write(m_TalentTreeIndex);
        writer.Write(m_Tier);
        writer.Write(m_TalentID);
        writer.Write(m_PointsSpent);
		writer.Write(m_Locked);
    }
}
