/*
 * Keeps at most one NPC alive for this point, creating it when the player comes near and returning
 * it to the pool when the player moves away. The character ID acts as the spawn request: -1 means
 * nothing to spawn, and a set ID with no live character means spawn once in range. Despawning for
 * distance keeps the ID so the same NPC comes back later. Death events reported through
 * GameEventManager clear both the ID and the character. NPCSpawnPointImportant fills in the ID by
 * a random roll when it is activated.
 */
using Framework;
using UnityEngine;

public class NPCSpawnPoint : MonoBehaviour
{
    [NPCSpawnPoint]
    public int m_SpawnPointID;
    public int m_Hash;
    public NPCSpawnEntry[] m_SpawnList;
    public float m_InitialSpawnDelay = 0f;
    public GameSpline m_PatrolPath;
    public static float DESPAWN_DISTANCE = 75f;
    [GameTag]
    public int gameTag;

    private NPCControl m_CurrentSpawnedCharacter;
    /// <summary>
    /// -1 means no NPC is assigned, and Update then does nothing. The ID can stay set while
    /// m_CurrentSpawnedCharacter is null, meaning the NPC is despawned but due to respawn.
    /// </summary>
    protected int m_CurrentSpawnedCharacterID = -1;

    private Timer m_CombatTimer = new Timer();
    private float m_FloorHeight;

    /// <summary>
    /// True only for subclasses that implement IImportantItem, such as NPCSpawnPointImportant.
    /// </summary>
    public bool IsImportant() { return this as IImportantItem != null; }
    public int CurrentSpawnedCharacterID() { return m_CurrentSpawnedCharacterID; }
    public float GetFloorHeight() { return m_FloorHeight; }

    void Awake()
    {
        // Samples the terrain starting one unit above the point, so ground level with the point
        // itself is still found.
        m_FloorHeight = PhysicsUtil.GetFloorHeight(transform.position + Vector3.up, (int) Layers.TerrainMask, 20.0f);
    }

    public virtual void OnEnable()
    {
        GameEventManager.OnPostCharacterDeath.AddListener(OnPostCharacterDeath);
    }

    void OnDisable()
    {
        if (m_CurrentSpawnedCharacter != null)
        {
            // Runs while the death listener is still registered, so the despawn event path still
            // resets this point's state.
            DespawnNPC(false);
            m_CurrentSpawnedCharacter = null;
        }

        m_CombatTimer.Stop();

        GameEventManager.OnPostCharacterDeath.RemoveListener(OnPostCharacterDeath);
    }

    private void Update()
    {
        if (m_CurrentSpawnedCharacterID == -1)
            return;

        PlayerBase player = PlayerBase.Player;
        if (player == null)
            return;

        float distance = (transform.position - player.transform.position).magnitude;

        if (m_CurrentSpawnedCharacter == null)
        {
            if (distance > DESPAWN_DISTANCE) // global spawn point range
            {
                return;
            }

            SpawnNPC();
        }
        else
        {
            // Each frame in combat restarts a 30 second timer, so the NPC counts as in combat
            // until 30 seconds after its last fight.
            if (m_CurrentSpawnedCharacter.CombatHandler().IsInCombat()) m_CombatTimer.Start(30.0f, false);
            // While in or just after combat, and always for non-combat NPCs, distance is measured
            // from the NPC itself, so one chased away from its point is not despawned while the
            // player is near it.
            if (!m_CombatTimer.IsFinished() || m_CurrentSpawnedCharacter.IsNonCombatNPC()) distance = (m_CurrentSpawnedCharacter.transform.position - player.transform.position).magnitude;
            
            // Spawning needs 75 units and despawning needs more than 80. The gap stops an NPC from
            // flickering in and out at the boundary.
            if (distance > DESPAWN_DISTANCE + 5.0f) // global despawn + a little buffer
                DespawnNPC(false);
        }
    }

    public void OnPostCharacterDeath(ControllableCharacterBase Character)
    {
        if (m_CurrentSpawnedCharacter == Character)
        {
            m_CurrentSpawnedCharacterID = -1;
            m_CurrentSpawnedCharacter = null;
        }
    }

    public void DespawnNPC(bool ClearID)
    {
        if (m_CurrentSpawnedCharacter != null)
        {
            // Invoking OnPostCharacterDeath below reaches this point's own listener, which sets
            // the ID to -1 and nulls the character. Restoring the cached ID keeps the NPC due to
            // respawn unless ClearID is set.
            int CachedCharID = m_CurrentSpawnedCharacterID;
            GameCoreClient.PoolDestroy(m_CurrentSpawnedCharacter.gameObject);
            GameEventManager.OnCharacterDespawned.Invoke(m_CurrentSpawnedCharacter);
            GameEventManager.OnPostCharacterDeath.Invoke(m_CurrentSpawnedCharacter);
            m_CurrentSpawnedCharacterID = CachedCharID;
        }

        if (ClearID) m_CurrentSpawnedCharacterID = -1;
    }

    public void SetCurrentSpawnedCharacterID(int CharacterID)
    {
        // Any NPC already alive is despawned first so the point never holds two. Its ID is then
        // replaced.
        if (m_CurrentSpawnedCharacterID != -1)
        {
            Debug.LogError("Trying to spawn another NPC at spawn point " + m_Hash + " when one is already active!");
            DespawnNPC(false);
        }
        m_CurrentSpawnedCharacterID = CharacterID;
    }

    /// <summary>
    /// Requires a valid m_CurrentSpawnedCharacterID, because the config and initialisation both
    /// look it up.
    /// </summary>
    public void SpawnNPC()
    {
        NPCConfig npcConfig = GameCore.CharacterDatabase.GetNPC(m_CurrentSpawnedCharacterID);

        GameObject spawn = GameCoreClient.PoolInstantiate(npcConfig);
        spawn.transform.SetParent(GameCoreClient.InstancedNPCRoot, false);
        GameCore.CharacterDatabase.InitialiseNPC(spawn, m_CurrentSpawnedCharacterID);

        NPCControl control = spawn.GetComponent<NonCombatNPCControl>();
        // Prefers an enabled NonCombatNPCControl and otherwise uses CombatNPCControl, so a prefab
        // with a disabled non-combat controller spawns as a combat NPC.
        if (control == null || !control.enabled) control = spawn.GetComponent<CombatNPCControl>();
        m_CurrentSpawnedCharacter = control;

        m_CurrentSpawnedCharacter.InitialiseFromSpawn(this);
        control.CharacterNavigationHandler().CancelNavigation();
        control.CharacterController().ScaleCollider(control.transform.localScale);
        control.CharacterController().InitialiseBlobShadowAndCollider();
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.white;
        Gizmos.DrawWireSphere(transform.position, 1f);
    }
}

public class NPCSpawnPointImportant : NPCSpawnPoint, IImportantItem
{
    public string key { get { return gameObject.name; } }
    public bool StartActive { get { return false; } }

    public Vector3 Position { get { return this.transform.position; } }
    public Quaternion Rotation { get { return this.transform.rotation; } }

    private int hash;
    public int Key
    {
        get
        {
            // Zero marks the hash as not yet computed, so the name is hashed on first use and
            // cached.
            if (hash == 0)
            {
                hash = ImportantItemState.StringToHash(key);
            }
            return hash;
        }
    }

    public GameObject GameObject { get { return gameObject; } }

    public void OnActivate()
    {
        // Does nothing if an ID is already assigned, so reactivating does not reroll the NPC.
        if (m_CurrentSpawnedCharacterID != -1) return;

        SpawnPoint_NPC spawnPoint = GameCore.SpawnPointDatabase.GetNPCSpawnPoint(m_SpawnPointID);
        if (spawnPoint == null) return;

        for (int i = 0, count = spawnPoint.m_Entries.Length; i < count; i++)
        {
            // Entries are tried in order and ID 0 is skipped. Each gets its own roll against its
            // chance, and the first success wins. With chances 0.5 and 0.5, the first spawns half
            // the time and the second a quarter of the time. If every roll fails, nothing is
            // assigned. The NPC appears later through Update once the player is in range.
            if (spawnPoint.m_Entries[i].m_ID != 0 && RandomNumber.FloatValue(RandomNumber.Section.Generic) < spawnPoint.m_Entries[i].m_ChanceToSpawn)
            {
                SetCurrentSpawnedCharacterID(spawnPoint.m_Entries[i].m_ID);
                break;
            }
        }
    }

    public void OnDeactivate()
    {
    }

    public void OnInteract() { }

    public void SetAnimatorProperty(string name, bool value) { }
}
