/*
 * Synced int-keyed dictionary of zone entry point profiles. Each profile is a list of strings sent
 * as one list with automatic type name handling, and Deserialise replaces the list with the one it
 * reads.
 */
using Framework;
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SyncZoneEntryPointProfileDictionary : SyncDictionary<int, SyncableZoneEntryPointProfile>
{
    public SyncZoneEntryPointProfileDictionary(bool isServer) :
        base(isServer, NetworkTypeNameHandling.Auto)
    {
    }
}

[System.Serializable]
public class SyncableZoneEntryPointProfile : NetworkSerialisable
{
    public List<String> m_Entries = new List<String>(8);

    public virtual void Deserialise(NetworkReader reader)
    {
        m_Entries = reader.ReadList<String>();
    }

    public virtual void Serialise(NetworkWriter writer)
    {
        writer.Write(m_Entries, NetworkTypeNameHandling.Auto);
    }
}
