/*
 * Tracks active NPC characters in a list, a membership dictionary and a collider-to-character map.
 * Characters are added with RegisterNPC and removed with DeregisterNPC or on any post-death event.
 * Initialise must be called before use: it subscribes to the death event and builds the pet stats
 * array, which is null until then. Queries can look up an NPC by collider, test membership, or
 * pick the targetable NPC closest to a ray, scored by distance relative to each NPC's targeting
 * radius.
 */
using System.Collections.Generic;
using Framework;
using UnityEngine;

[System.Serializable]
public class NPCManager
{
    private List<ControllableCharacterBase> m_NPCList;
    /// <summary>
    /// Used as a set for quick membership tests. The bool value is never read.
    /// </summary>
    private Dictionary<ControllableCharacterBase, bool> m_NPCLookup;
    private Dictionary<Collider, ControllableCharacterBase> m_NPCColliderLookup;

    private StatsArray m_PetStatsArray;

    public NPCManager()
    {
        m_NPCList = new List<ControllableCharacterBase>(64);
        m_NPCLookup = new Dictionary<ControllableCharacterBase, bool>(64);
        m_NPCColliderLookup = new Dictionary<Collider, ControllableCharacterBase>(64);
    }

    [Expose("Cheats")]
    public static void KillAllNPC()
    {
        GameCoreClient.NPCManager.KillAllNPCs();
    }

    public StatsArray PetStatsArray()
    {
        return m_PetStatsArray;
    }

    public List<ControllableCharacterBase> NPCList()
    {
        return m_NPCList;
    }

    public void Initialise()
    {
        GameEventManager.OnPostCharacterDeath.AddListener(OnCharacterDeath);

        // Stat Table
        int numStats = StatsComponent.s_StatsTable.Length;
        m_PetStatsArray = new StatsArray(numStats);
        for (int i = 0; i < numStats; ++i)
        {
            m_PetStatsArray.AddEntry(new StatsArrayEntry(StatsComponent.s_StatsTable[i]));
        }
    }

    public void RegisterNPC(ControllableCharacterBase NPC)
    {
        // Registering twice is ignored, so the list never holds duplicates.
        if (m_NPCLookup.ContainsKey(NPC))
            return;

        m_NPCList.Add(NPC);
        m_NPCLookup.Add(NPC, true);

        Collider collider = NPC.CharacterController().Collider();
        // Characters without a collider are tracked but cannot be found through
        // FindCharacterByCollider.
        if (collider != null)
            m_NPCColliderLookup.Add(collider, NPC);
    }

    public void DeregisterNPC(ControllableCharacterBase NPC)
    {
        m_NPCList.Remove(NPC);
        m_NPCLookup.Remove(NPC);

        Collider collider = NPC.CharacterController().Collider();
        if (collider != null)
            m_NPCColliderLookup.Remove(collider);
    }

    public void OnCharacterDeath(ControllableCharacterBase Character)
    {
        // Every character that dies is passed here. Removing a character that is not registered
        // does nothing to the list or the dictionaries.
        DeregisterNPC(Character);
    }

    public bool NPCIsActive(ControllableCharacterBase NPC)
    {
        return m_NPCLookup.ContainsKey(NPC);
    }

    public ControllableCharacterBase FindCharacterByCollider(Collider _Collider)
    {
        ControllableCharacterBase character;
        // Returns null when the collider is unknown.
        m_NPCColliderLookup.TryGetValue(_Collider, out character);
        return character;
    }

    public ControllableCharacterBase GetClosestNPCToRay(Ray _Ray)
    {
        int numNPCs = m_NPCList.Count;

        Vector3 rayOrigin = _Ray.origin;
        // The test segment ends at 200 units or at the first terrain hit, so NPCs behind terrain
        // are not matched past that point.
        Vector3 rayEnd = _Ray.origin + _Ray.direction * 200.0f; //Default ray length

        RaycastHit hit;
        if (PhysicsUtil.RayCast(_Ray.origin, _Ray.direction, Layers.TerrainMask, 200.0f, out hit))
        {
            rayEnd = hit.point;
        }

        ControllableCharacterBase closestNPC = null;
        // Any accepted distance divided by its radius is below 1, so this start value only means
        // nothing has been accepted yet.
        float closestValue = 10.0f;

        for (int i = 0; i < numNPCs; ++i)
        {
            // Players and player pets are skipped even though they may be registered.
            if (m_NPCList[i].IsPlayer() || m_NPCList[i].IsPlayerPet())
                continue;

            NPCBase npc = m_NPCList[i] as NPCBase;

            if (!npc.IsTargetable())
                continue;

            // Each NPC is treated as a vertical segment from one unit below its position to one
            // unit above its capsule top.
            Vector3 npcPosition = npc.transform.position - Vector3.up * 1.0f; //Backup some from the NPC to work better with lookat
            Vector3 npcEnd = (npc.transform.position + npc.CharacterController().CapsuleTop()) + Vector3.up * 1.0f;

            Vector3 intersection;
            float distance = MathUtil.LineToLineDistance(rayOrigin, rayEnd, npcPosition, npcEnd, out intersection);

            if (Mathf.Abs(intersection.y) < 0.001f) //Targets perpendicular to the player only!
            {
                if (distance < npc.NPCConfig().targetingRadius) //Make sure we're within the radius of the NPC
                {
                    // Normalizing by each NPC's radius lets NPCs with different radii be compared.
                    // For example, distance 1 with radius 2 scores 0.5, and distance 1.5 with
                    // radius 4 scores 0.375 and wins.
                    distance = distance / (npc.NPCConfig().targetingRadius);
                    if (distance < closestValue)
                    {
                        closestNPC = npc;
                        closestValue = distance;
                    }
                }
            }
        }

        return closestNPC;
    }

    public void KillAllNPCs()
    {
        int numNPCs = m_NPCList.Count;
        for (int i = 0; i < numNPCs; ++i)
        {
            m_NPCList[i].GetStatsComponent().SetKilled();
        }
    }
}
