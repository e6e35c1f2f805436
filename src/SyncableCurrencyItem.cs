/*
 * Currency balance that pairs an item id with a count. It is stored through JSON and sent over the
 * network as two Int32 values, id first, then count.
 */
using Framework;
using Newtonsoft.Json;
using System;
using UnityEngine;

//---------------------------------------------------------------------------------------
[Serializable]
[JsonObject]
public class SyncableCurrencyItem : NetworkSerialisable
{
    [Item]
    public int                          m_ID;
    public int                          m_Count;

    //---------------------------------------------------------------------------------------
    /// <summary>
    /// Purely here for reflection to work on the json code.
    /// </summary>
    public SyncableCurrencyItem()
    {
        // An instance created for JSON starts with id -1 and count 0 until its fields are filled.
        m_ID = -1;
        m_Count = 0;
    }

    public SyncableCurrencyItem(int ID, int Count)
    {
        m_ID    = ID;
        m_Count = Count;
    }

    public void Deserialise(NetworkReader reader)
    {
        // The read order must match Serialise: id, then count.
        m_ID        = (int)reader.ReadInt32();
        m_Count     = (int)reader.ReadInt32();
    }

    public void Serialise(NetworkWriter writer)
    {
        writer.Write(m_ID);
        writer.Write(m_Count);
    }
}
