/*
 * Carries one combo's ID, current charge and multiplier over the network, written and read as int,
 * float, int in that order.
 */
using UnityEngine;

[System.Serializable]
public class SyncableComboData : NetworkSerialisable
{
    public int m_ComboID;
    public float m_CurrentCharge;
    public int m_CurrentMultiplier;

	public	SyncableComboData( )
	{
	}

    /// <summary>
    /// Reads the fields in the same order that Serialise writes them, and the two orders must
    /// change together or every later field is misread.
    /// </summary>
    public virtual void Deserialise(Framework.NetworkReader reader)
    {
        m_ComboID = reader.ReadInt32();
        m_CurrentCharge = reader.ReadSingle();
        m_CurrentMultiplier = reader.ReadInt32();
    }

    public virtual void Serialise(Framework.NetworkWriter writer)
    {
        writer.Write(m_ComboID);
        writer.Write(m_CurrentCharge);
        writer.Write(m_CurrentMultiplier);
    }
}
