/*
 * Marks a place where a gathering node can appear and shows or hides that node's pooled visual as
 * the local player moves nearer or farther. SetHasSpawned arms the point with a rarity. From then
 * on, Update spawns the visual within 70 units and disables its emission beyond 75. For Astral
 * order nodes that were not loaded from a save, Update first waits a random 0–2 s, launches a
 * projectile from above, and waits out its travel time before the node can appear. Despawn(true)
 * disarms the point. CheckSelection tests a ray segment against a vertical segment through the
 * point.
 */
using Framework;
using UnityEngine;

public class GatheringSpawnPoint : MonoBehaviour
{
    public const float DESPAWN_DISTANCE = 70.0f;

    public int m_Hash;

    [GatheringSpawnPointAttribute]
    public int m_SpawnPointID;

    private int m_Rarity;
    private bool m_HasSpawned;
    private bool m_IsActive;
    private float m_FloorHeight;

    public Order m_Order;

    private VFXHandler m_Object;

    private bool m_MeteorRequired;
    private Timer m_PreAstralMeteorTimer = new Timer();
    private Timer m_MeteorTravelTimer = new Timer();


	public int Rarity()
	{
		return m_Rarity;
	}

	public float GetFloorHeight()
	{
		return m_FloorHeight;
	}

	private void Awake()
	{
		// The floor is sampled once, from one unit above the point; Spawn later places the prefab
		// at this height.
		m_FloorHeight = Framework.PhysicsUtil.GetFloorHeight(transform.position + Vector3.up, Layers.TerrainMask, 20, -1);
	}

	private void Update()
    {
        if(!m_HasSpawned)
        {
            return;
        }

        // Meteor sequence: wait for the pre-launch delay, launch on the first frame the travel
        // timer is not running, then hold until the travel timer finishes.
        if(m_MeteorRequired)
        {
            if(!m_PreAstralMeteorTimer.IsFinished())
            {
                return;
            }
            if(!m_MeteorTravelTimer.IsRunning())
            {
                LaunchAstralProjectile();
                return;
            }
            if(!m_MeteorTravelTimer.IsFinished())
            {
                return;
            }
        }
        
		PlayerBase localPlayer = PlayerBase.Player;

		if(localPlayer == null)
        {
            return;
        }

		float playerDistance = (transform.position - localPlayer.transform.position).magnitude;

		if(!m_IsActive)
        {
            if(playerDistance > DESPAWN_DISTANCE)
            {
                return;
            }
			Spawn();
        }
        else if(playerDistance > DESPAWN_DISTANCE + 5.0f)
        {
			// Passing false keeps the point armed, so the node reappears when the player returns.
			Despawn(false);
		}
    }

	public void Despawn(bool ClearHasSpawned)
    {
		if(m_Object != null)
		{
			m_Object.DisableEmission();
		}
		m_IsActive = false;
		if(ClearHasSpawned)
		{
			m_HasSpawned = false;
		}
    }


    public void SetHasSpawned(int Rarity, bool FromSaveGame)
    {
        // Arming an already-armed point logs an error and fully resets the point before re-arming
        // it.
        if(m_HasSpawned)
        {
            Debug.LogError("Trying to spawn another gather point at spawn point " + m_Hash + " when one is already active!");
            Despawn(true);
        }

        m_HasSpawned = true;
        m_Rarity = Rarity;

		// Nodes restored from a save skip the meteor and appear as soon as the player is in range.
		if(!FromSaveGame && m_Order == Order.Astral)
        {
            m_MeteorRequired = true;
            m_PreAstralMeteorTimer.Start(RandomNumber.Range(0.0f, 2.0f), false);
            // Stopping the travel timer lets Update detect that no projectile has been launched
            // yet.
            m_MeteorTravelTimer.Stop();
        }
        else
        {
            m_MeteorRequired = false;
        }
    }

    private void LaunchAstralProjectile()
    {
        int projectileID = GameCore.SpawnPointDatabase.m_GlobalAssets.m_AstralProjectile;
        int projectileModule = GameCore.SpawnPointDatabase.m_GlobalAssets.m_AstralProjectileModule;
        Projectile projectileConfig = GameCoreClient.ProjectileDatabase.GetProjectile(projectileID);
        m_MeteorTravelTimer.Start(projectileConfig.m_ParabolicData.TimeTotarget, false);

        // The launch point is 50 units up, offset by up to ±50 on both x and z.
        Vector3 startPosition = transform.position + Vector3.up * 50.0f + Vector3.forward * RandomNumber.Range(-50.0f, 50.0f) + Vector3.right * RandomNumber.Range(-50.0f, 50.0f);
		ProjectileHandler.Launch(projectileID, PlayerBase.Player, startPosition, Quaternion.identity, null, transform.position, projectileModule, -1, 0);
    }

	public void Spawn()
	{
		m_IsActive = true;
		// An order value of 1 selects entry 0, and the rarity indexes that entry's prefab array.
		PooledItemHandler GatheringInstance = GameCoreClient.PoolInstantiate(GameCore.SpawnPointDatabase.m_GlobalAssets.m_OrderGatheringEntries[(int)m_Order - 1].m_Prefab[m_Rarity], transform.position.WithY(m_FloorHeight), transform.rotation, true, false);

		if(GatheringInstance != null)
		{
			GatheringInstance.transform.SetParent(GameCoreClient.InstancedObjectRoot);
			m_Object = GatheringInstance as VFXHandler;
			m_Object.EnableEmission();
		}
	}

	public bool CheckSelection(Vector3 R1, Vector3 R2)
	{
		if(!m_HasSpawned)
		{
			return false;
		}
		// The selection segment runs from 2 units below the point to 2 + rarity units above it, so
		// rarity 2 reaches 4 units up.
		float height = 2.0f + m_Rarity;
		// Calc distance first - 
		Vector3 A1;
		Vector3 B1 = transform.position - Vector3.up*2.0f;
		Vector3 B2 = transform.position + Vector3.up*height;
		
		float dist = Framework.MathUtil.LineToLineDistance(R1,R2,B1,B2, out A1);
		
		// A hit needs the two segments to pass within 2 units of each other, and needs A1's y
		// component to be near zero.
		if(Mathf.Abs(A1.y) < 0.001f && dist < 2f)
		{
			return true;
		}

		return false;
	}
	
	
	private void OnDrawGizmos()
	{
		Gizmos.color = Color.white;
		Gizmos.DrawWireSphere(transform.position, 1.0f);
	}
}
