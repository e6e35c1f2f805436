/*
 * Registers the scene's gathering spawn points on the client once the HUD scene has loaded and the
 * server has signalled readiness, in either order. Each point is keyed by a hash of its position
 * relative to the synchronised map origin. Server RPCs then spawn or despawn points by that hash,
 * and ray picks choose among the registered points. Requests to start or cancel gathering go back
 * to the server.
 */
using Framework;
using System.Collections.Generic;
using UnityEngine;
using Framework.UnityPort;

[NetworkSyncId("GatheringSpawnPointHandler")]
public class GatheringSpawnPointHandlerClient : GatheringSpawnPointHandler
{
	private List<GatheringSpawnPoint> m_RegisteredSpawnPoints;
	private Dictionary<int, GatheringSpawnPoint> m_RegisteredSpawnPointLookup;
	private bool m_ServerReady;
	private bool m_ClientReady;


	/// <summary>
	/// True only when both the server and the client readiness flags are set.
	/// </summary>
	public bool ReadyToUpdate()
	{
		bool Ready = true;
		return m_ServerReady && m_ClientReady == Ready;
	}

	/// <summary>
	/// Sizes the synced arrays: three map-origin components, and six slots each for XP and skills,
	/// indexed by order minus one.
	/// </summary>
	public override void NetworkInitialise()
	{
		m_MapMin = new SyncArrayInt(false, 3, false);
		m_GatheringXP = new SyncArrayInt(false, 6, false);
		m_GatheringSkills = new SyncArrayInt(false, 6, false);
	}

	public int GetGatheringSkill(Order order)
	{
		int Index = (int)order - 1;
		return m_GatheringSkills[Index];
	}

	public void OnEnable()
	{
		// Both collections are recreated on each enable, so registrations made before a disable
		// are dropped.
		m_RegisteredSpawnPoints		 = new List<GatheringSpawnPoint>(256);
		m_RegisteredSpawnPointLookup = new Dictionary<int, GatheringSpawnPoint>(256);

		GameEventManager.OnHUDSceneLoaded.AddListener(ClientReady);
	}

	public void OnDisable()
	{
		GameEventManager.OnHUDSceneLoaded.RemoveListener(ClientReady);
	}

	/// <summary>
	/// Resets readiness and registrations, so a new level must again see both signals before points
	/// register and spawn RPCs are accepted.
	/// </summary>
	public void OnLevelPreLoad()
	{
		m_ServerReady = false;
		m_ClientReady = false;
		m_RegisteredSpawnPoints.Clear();
		m_RegisteredSpawnPointLookup.Clear();
	}

	public void ActivateSpawnPoint(GatheringSpawnPoint SpawnPoint)
	{
		if (SpawnPoint.enabled && SpawnPoint.gameObject.activeSelf)
		{
			Vector3 MapMin = new Vector3((float)m_MapMin[0], (float)m_MapMin[1], (float)m_MapMin[2]);

			// This hash keys the lookup that every server RPC uses. A point whose hash is already
			// present is logged and left unregistered.
			int Hash = HashPos.GenerateHash(MapMin, SpawnPoint.transform.position);
			if(m_RegisteredSpawnPointLookup.ContainsKey(Hash))
			{
				Debug.LogError("Gathering spawn point "+SpawnPoint.name+" already registered or there is another spawn point within 1 metre or the spawn points haven't been exported for the server.");
				return;
			}
			m_RegisteredSpawnPoints.Add(SpawnPoint);
			m_RegisteredSpawnPointLookup.Add(Hash, SpawnPoint);
			SpawnPoint.m_Hash		= Hash;
			SpawnPoint.enabled		= true;
			// default old value for zoning
			Order treeOrder = Order.None;
			Transform parent = SpawnPoint.transform.parent;
			if (parent != null)
			{
				GatheringSpawnPointGroup group = parent.GetComponent<GatheringSpawnPointGroup>();
				if (group != null)
				{
					treeOrder = group.m_Order;
				}
			}
			SpawnPoint.m_Order = treeOrder;
		}
	}

	private void ClientReady()
	{
		// Whichever of ClientReady or ServerGatheringPointsReady arrives second triggers
		// activation.
		m_ClientReady = true;
		if (m_ServerReady) ActivateGatheringSpawnPoints();
	}

	[NetworkRPC]
	public void ServerGatheringPointsReady()
	{
		m_ServerReady = true;
		if (m_ClientReady) ActivateGatheringSpawnPoints();
	}

	public void ActivateGatheringSpawnPoints()
	{
		// ActivateSpawnPoint itself skips any point that is disabled or whose object is inactive.
		var Points = RuntimeSceneUtil.GetComponents<GatheringSpawnPoint>(true).ToArray();

		for (int pointLookup = 0, pointCount = Points.Length; pointLookup < pointCount; ++pointLookup)
		{
			ActivateSpawnPoint(Points[pointLookup]);
		}
	}

	[NetworkRPC]
	public void SpawnGatherPoint(int Hash, int Rarity, bool FromSaveGame)
	{
		// Spawn messages that arrive before both readiness signals are dropped without logging.
		if (!m_ClientReady || !m_ServerReady) return;

		GatheringSpawnPoint SpawnPoint;
		if (!m_RegisteredSpawnPointLookup.TryGetValue(Hash, out SpawnPoint))
		{
			Debug.LogError("Trying to spawn gather point at spawn point " + Hash + " but there is no spawn point!");
			return;
		}
		SpawnPoint.SetHasSpawned(Rarity, FromSaveGame);
	}

	[NetworkRPC]
	public void DespawnGatherPoint(int Hash)
	{
		GatheringSpawnPoint SpawnPoint;
		if (!m_RegisteredSpawnPointLookup.TryGetValue(Hash, out SpawnPoint))
		{
			Debug.LogError("Trying to despawn gather point " + Hash + " but there is no spawn point!");
			return;
		}
		PlayerBase.Player.ValidateCurrentGatherPoint(Hash);
		SpawnPoint.Despawn(true);
	}

	public GatheringSpawnPoint SelectGatheringPoint(Ray _Ray)
	{
		const float RayDist = 200.0f;

		Vector3 RayStart = _Ray.origin;
		Vector3 RayEnd = _Ray.origin + _Ray.direction * RayDist;

		RaycastHit HitInfo;
		// RayEnd is clipped to the first terrain hit within 200 units, so CheckSelection tests
		// only the segment up to that hit.
		if (PhysicsUtil.RayCast(_Ray.origin, _Ray.direction, Layers.TerrainMask, RayDist, out HitInfo))
		{
			RayEnd = HitInfo.point;
		}

		// Returns the first registered point, in registration order, whose check passes.
		for (int i = m_RegisteredSpawnPoints.Count, j = 0; j < i; ++j)
		{
			if (m_RegisteredSpawnPoints[j].CheckSelection(RayStart, RayEnd))
			{
				return m_RegisteredSpawnPoints[j];
			}
		}
		return null;
	}

	public int GatheringPointOrder(int Hash)
	{
		GatheringSpawnPoint SpawnPoint;

		if (m_RegisteredSpawnPointLookup.TryGetValue(Hash, out SpawnPoint))
		{
			// The order becomes a zero-based slot; unknown hashes fall back to slot 0.
			return (int)SpawnPoint.m_Order-1;
		}

		// give a default value
		return 0;
	}

	public void InitiateGathering(int Hash)
	{
		NetworkRPC("InitiateGathering", Hash);
	}

	public void CancelGathering()
	{
		NetworkRPC("CancelGathering");
	}

}
