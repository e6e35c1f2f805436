/*
 * Tracks the NPC spawn points of the loaded level on the client and applies the server's spawn and
 * despawn requests to them. Spawn points are registered under a position hash only after both the
 * ServerNPCsReady RPC and the HUD scene loaded event have arrived. Whichever of the two arrives
 * second starts activation. Server requests are queued through SpawnNPCs, and Update drains that
 * queue a few entries per frame, looking up each hash among the registered points. OnLevelPreLoad
 * resets readiness, registrations and the queue for the next level.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Framework;

[NetworkSyncId("NPCSpawnPointHandler")]
public class NPCSpawnPointHandlerClient : NPCSpawnPointHandler
{
    /// <summary>
    /// Keyed by the hash from HashPos.GenerateHash, which is also stored on the point so server
    /// messages can address it. Created in OnEnable, so OnLevelPreLoad and activation need OnEnable
    /// to have run first.
    /// </summary>
    private Dictionary<int, NPCSpawnPoint> m_ActiveNPCSpawnPoints;

    private bool m_ServerReady;
    private bool m_ClientReady;

    public bool ReadyToUpdate()
    {
        bool T = true;
        
        return (m_ServerReady == true) && (m_ClientReady == T);
    }

    public override void NetworkInitialise()
    {
        // The three elements are read as x, y and z of the map minimum, which is the origin for
        // spawn point hashes.
        m_MapMin = new SyncArrayInt(false, 3, false);
    }

    public void OnEnable()
    {
        m_ActiveNPCSpawnPoints = new Dictionary<int, NPCSpawnPoint>(256);

        GameEventManager.OnHUDSceneLoaded.AddListener(ClientReady);
    }

    public void OnDisable()
    {
        GameEventManager.OnHUDSceneLoaded.RemoveListener(ClientReady);
    }

    public void OnLevelPreLoad()
    {
        m_ServerReady = false;
        m_ClientReady = false;

        m_ActiveNPCSpawnPoints.Clear();

        ClearSpawnList();
    }

    public void ActivateSpawnPoint(NPCSpawnPoint SpawnPoint)
    {
        if (SpawnPoint.enabled == true && SpawnPoint.gameObject.activeSelf == true)
        {
            // Two points that yield the same hash collide; the later one is rejected with an error
            // and keeps its previous m_Hash.
            var MapMin = new Vector3(m_MapMin[0], m_MapMin[1], m_MapMin[2]);
            int Hash = HashPos.GenerateHash(MapMin, SpawnPoint.transform.position);

            if (m_ActiveNPCSpawnPoints.ContainsKey(Hash) == true)
            {
                Debug.LogError("Spawnpoint " + SpawnPoint.name + " already registered or there is another spawn point within 1 metre or the spawn points haven't been exported for the server.");
                return;
            }

            m_ActiveNPCSpawnPoints.Add(Hash, SpawnPoint);

            SpawnPoint.m_Hash = Hash;

            // Points under a GameTrigger stay registered by hash but are deactivated after
            // registration.
            if (SpawnPoint.GetComponentInParent<GameTrigger>() != null)
            {
                SpawnPoint.gameObject.SetActive(false);
            }
        }
    }

    private void ClientReady()
    {
        m_ClientReady = true;

        if (m_ServerReady == true)
        {
            ActivateNPCSpawnPoints();
        }
    }

    [NetworkRPC]
    public void ServerNPCsReady()
    {
        m_ServerReady = true;

        if (m_ClientReady == true)
        {
            ActivateNPCSpawnPoints();
        }
    }

    public void ActivateNPCSpawnPoints()
    {
        var TheList = RuntimeSceneUtil.GetComponents<NPCSpawnPoint>(true);
        var count = TheList.Count;
        {
            Debug.Log("Activating " + count + " NPC spawn points.");

            for (int i = 0; i < count; ++i)
            {
                ActivateSpawnPoint(TheList[i]);
            }
        }
    }

    public void SpawnNPC(int Hash, int CharacterID)
    {
        NPCSpawnPoint NPCSpawnPoint;

        // An unknown hash is dropped here without logging, unlike in DespawnNPC.
        if (m_ActiveNPCSpawnPoints.TryGetValue(Hash, out NPCSpawnPoint) == false)
        {
            return;
        }

        NPCSpawnPoint.SetCurrentSpawnedCharacterID(CharacterID);
    }

    [NetworkRPC]
    public void SpawnNPCs(List<NPCSpawnListEntry> _List)
    {
        var count = _List.Count;
        for (int i = 0; i < count; ++i)
        {
            AddToSpawnList(_List[i].m_Hash, _List[i].m_CharacterID);
        }
    }

    private void Update()
    {
        //10 per frame until we space out the nested prefab spawning properly.
        for (int i = 0; i < 10; i++)
        {
            if (m_SpawnList.Count > 0)
            {
                // A character ID of -1 marks a despawn request, and any other value spawns that
                // character. Only the front entry is read and then removed, so entries apply in
                // arrival order.
                if (m_SpawnList[0].m_CharacterID == -1)
                {
                    DespawnNPC(m_SpawnList[0].m_Hash);
                }
                else
                {
                    SpawnNPC(m_SpawnList[0].m_Hash, m_SpawnList[0].m_CharacterID);
                }

                RemoveSpawnListEntry(m_SpawnList[0]);
            }
            else
            {
                break;
            }
        }
    }

    public void DespawnNPC(int Hash)
    {
        NPCSpawnPoint NPCSpawnPoint;

        if (m_ActiveNPCSpawnPoints.TryGetValue(Hash, out NPCSpawnPoint) == false)
        {
            Debug.LogError("Trying to despawn NPC at spawn point " + Hash + " but there is no spawn point!");
            return;
        }

        NPCSpawnPoint.DespawnNPC(true);
    }
}
