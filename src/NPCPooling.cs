/*
 * Defines a poolable, network-serialisable entry that pairs a hash with a character id. It also
 * defines a base handler that keeps a list of such entries, taken from a pool constructed with
 * 256. Derived handlers fill the list through AddToSpawnList. They release entries through
 * ClearSpawnList or RemoveSpawnListEntry, which return them to the pool.
 */
using Framework;
using Framework.UnityPort;
using System.Collections.Generic;

public class NPCSpawnListEntry : NetworkSerialisable, IObjectPoolItem
{
    public int	m_Hash;
    public int	m_CharacterID;

    public void Set(int Hash, int CharacterID)
    {
        m_Hash         = Hash;
        m_CharacterID  = CharacterID;
    }

    /// <summary>
    /// Reads fields in the same order that Serialise writes them, so both must change together.
    /// </summary>
    public void Deserialise(Framework.NetworkReader reader)
    {
        m_Hash = reader.ReadInt32();
        m_CharacterID = reader.ReadInt32();
    }

    public void Serialise(Framework.NetworkWriter writer)
    {
        writer.Write(m_Hash);
        writer.Write(m_CharacterID);
    }

    /// <summary>
    /// PoolReset is empty, so a reused entry keeps its old values until Set overwrites them, as
    /// AddToSpawnList does.
    /// </summary>
    public void PoolReset()
    {
    }
}



public abstract class NPCSpawnPointHandler : NetworkBehaviour
{
    [SyncAuto]
	[UnityEngine.SerializeField]
    protected SyncArrayInt   m_MapMin;

    private ObjectPool<NPCSpawnListEntry>   m_NPCSpawnListPool  = new ObjectPool<NPCSpawnListEntry>(256);
    public List<NPCSpawnListEntry>          m_SpawnList         = new List<NPCSpawnListEntry>(512);

    public NPCSpawnListEntry AllocateNPCSpawnListEntry()
    {
        return m_NPCSpawnListPool.Allocate();
    }

    public void FreeNPCSpawnListEntry(NPCSpawnListEntry _NPCSpawnListEntry)
    {
        m_NPCSpawnListPool.Free(_NPCSpawnListEntry);
    }

    protected void AddToSpawnList(int Hash, int CharacterID)
    {
        NPCSpawnListEntry Entry = AllocateNPCSpawnListEntry();

        Entry.Set(Hash, CharacterID);
        m_SpawnList.Add(Entry);
    }

    protected void ClearSpawnList()
    {
        // Each entry goes back to the pool before the list is emptied.
        for (int EntryLookup = 0, EntryCount = m_SpawnList.Count; EntryLookup < EntryCount; ++EntryLookup)
        {
            FreeNPCSpawnListEntry(m_SpawnList[EntryLookup]);
        }

        m_SpawnList.Clear();
    }

    protected void RemoveSpawnListEntry(NPCSpawnListEntry Entry)
    {
        FreeNPCSpawnListEntry(Entry);
        m_SpawnList.Remove(Entry);
    }
}
