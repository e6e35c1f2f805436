/*
 * Tracks which characters are in combat and chooses and cycles the player's target. It also
 * gathers the characters that an area effect hits, spawns and collects combat and loot pickups,
 * shows deferred "Resisted!" hit marks, and derives the current difficulty. The constructor
 * subscribes to despawn, death, target-selected and ability-used events, so most changes reach
 * this class through those event handlers. Target queries hand out lists and entries from fixed
 * ring pools instead of allocating. A returned list or entry is reused a fixed number of calls
 * later, so callers must use it at once and not keep it. Update must be called every frame to show
 * the queued hit marks.
 */
using System;
using System.Collections.Generic;
using Framework;
using UnityEngine;

[Serializable]
public class CombatManager
{
	public enum CombatStatus
	{
		None,
		OutOfCombat,
		InCombat
	}

	public enum TargetSelection
	{
		None,
		Navigation,
		Manual,
		Retarget
	}

	/// <summary>
	/// One offset on the ring around the player, built by SetPlayerSafeSpots; both flags start
	/// false and nothing in this class sets them.
	/// </summary>
	[Serializable]
	public class PlayerSafeSpot
	{
		public bool m_IsSafe;

		public bool m_IsTaken;

		public Vector3 m_Offset;

		public PlayerSafeSpot(Vector3 Offset)
		{
			m_Offset = Offset;
			m_IsSafe = false;
			m_IsTaken = false;
		}
	}

	/// <summary>
	/// One candidate in a target query. The distance sort and the health sort overwrite the field
	/// they sort by, so those values are not meaningful once the list has been sorted.
	/// </summary>
	public class TargetListEntry
	{
		public ControllableCharacterBase m_Character;

		public float m_Distance;

		public float m_RemainingHealth;
	}

	[Expose("Cheats", false)]
	public static bool GodMode { get; set; }

	[Expose("Cheats", false)]
	public static bool OneHitKills { get; set; }

	[Expose("Cheats", false)]
	public static bool NPCGodMode { get; set; }

	[Expose("Cheats", false)]
	public static bool CancelDamageSoak { get; set; }

	[Expose("Cheats", false)]
	public static bool FastSpecialGain { get; set; }

	[Expose("Cheats", false)]
	public static bool AlwaysCritical { get; set; }

	[Expose("Combat", false, false)]
	public static bool AutoRetaliate
	{
		get
		{
			if ((bool)GameCoreClient.PlayerStateClient)
			{
				return GameCoreClient.PlayerStateClient.m_AutoRetaliate.Value;
			}
			return false;
		}
		set
		{
			if ((bool)GameCoreClient.PlayerStateClient)
			{
				GameCoreClient.PlayerStateClient.SetAutoRetaliate(value);
			}
		}
	}

	[Expose("Combat", false, false)]
	public static int NormalDifficultyOffset
	{
		get
		{
			PlayerBase player = PlayerBase.Player;
			if ((bool)player)
			{
				return player.GetPlayerState().m_NormalDifficultyOffset.Value;
			}
			return 0;
		}
		set
		{
			PlayerBase player = PlayerBase.Player;
			if (!(player == null))
			{
				player.GetPlayerState().SetNormalDifficultyOffset(value);
			}
		}
	}

	[Expose("Combat", false, false)]
	public static int DungeonDifficulty
	{
		get
		{
			PlayerBase player = PlayerBase.Player;
			if ((bool)player)
			{
				return player.GetPlayerState().m_DungeonDifficulty.Value;
			}
			return 0;
		}
		set
		{
			PlayerBase player = PlayerBase.Player;
			if (!(player == null))
			{
				player.GetPlayerState().SetDungeonDifficulty(value);
			}
		}
	}

	[Expose("Combat", false, true)]
	public static int RecommendedDifficulty
	{
		get
		{
			PlayerBase player = PlayerBase.Player;
			if ((bool)player)
			{
				return player.GetPlayerState().m_RecommendedDifficulty.Value;
			}
			return 0;
		}
	}

	[Expose("Combat", false, true)]
	public static int CurrentDifficulty { get; set; }

	[Expose("Combat", false, false)]
	public static float ComboTricklePerSecond = 4f;


	/// <summary>
	/// Pool of hit-mark records; each record is freed again by ProcessResistedHitmarks or
	/// ClearResistedHitmarks.
	/// </summary>
	private ObjectPool<ResistedHitMarkInfo> m_ResistedHitMarkPool;

	/// <summary>
	/// Characters currently in combat. Music starts when this list becomes non-empty and stops when
	/// it empties again.
	/// </summary>
	private List<ControllableCharacterBase> m_InCombatList;

	private ControllableCharacterBase m_CurrentTarget;

	/// <summary>
	/// Ring cursor into m_TargetLists, advanced before each use.
	/// </summary>
	private int m_TargetListIndex;

	/// <summary>
	/// 64 reusable result lists, handed out in turn by GetNextTargetList.
	/// </summary>
	private List<List<TargetListEntry>> m_TargetLists;

	private List<TargetListEntry> m_TargetListSort;

	/// <summary>
	/// Ring cursor into m_TargetListPool; after 256 requests an entry is handed out again.
	/// </summary>
	private int m_TargetListPoolIndex;

	private List<TargetListEntry> m_TargetListPool;

	/// <summary>
	/// Scratch slot for the swaps in the random shuffle in GetTargetsInArea.
	/// </summary>
	private TargetListEntry m_TargetListEntrySwap;

	/// <summary>
	/// Targets already visited in the current cycle through nearby enemies, so that cycling reaches
	/// each one before it repeats.
	/// </summary>
	private List<ControllableCharacterBase> m_PreviousTargets;

	/// <summary>
	/// Scratch list used to filter m_PreviousTargets without allocating.
	/// </summary>
	private List<ControllableCharacterBase> m_PreviousTargetsRebuild;

	private List<CollectibleObject> m_ActiveCombatPickups;

	private List<CollectibleObject> m_ActiveLootPickups;

	/// <summary>
	/// Set by QueueCycleTarget and consumed by HandleTargetCycling, so that several requests in one
	/// frame give a single cycle.
	/// </summary>
	private bool m_CycleTarget;

	private List<PlayerSafeSpot> m_AvailableSafeSpots;

	/// <summary>
	/// Index that UpdatePlayerSafeSpots advances and wraps over the safe-spot list.
	/// </summary>
	private int debugSafePoint;

	/// <summary>
	/// Hit marks queued since the last Update; AddResistedHitMark allows each character/source pair
	/// only once here.
	/// </summary>
	private List<ResistedHitMarkInfo> m_ResistedHitMarks = new List<ResistedHitMarkInfo>(16);

	public List<ControllableCharacterBase> GetInCombatList()
	{
		return m_InCombatList;
	}

	public ObjectPool<ResistedHitMarkInfo> ResistedHitMarkPool()
	{
		return m_ResistedHitMarkPool;
	}

	public ResistedHitMarkInfo AllocateResistedHitMarkInfo()
	{
		return m_ResistedHitMarkPool.Allocate();
	}

	public void FreeResistedHitMarkInfo(ResistedHitMarkInfo _ResistedHitMarkInfo)
	{
		m_ResistedHitMarkPool.Free(_ResistedHitMarkInfo);
	}

	/// <summary>
	/// The pool loops run up to Capacity because each list is still empty when created; this fills
	/// 64 result lists and 256 entries.
	/// </summary>
	public CombatManager()
	{
		m_InCombatList = new List<ControllableCharacterBase>(64);
		GameEventManager.OnCharacterDespawned.AddListener(OnCharacterDespawned);
		GameEventManager.OnCharacterDeath.AddListener(OnCharacterDeath);
		GameEventManager.OnTargetSelected.AddListener(OnTargetSelected);
		GameEventManager.OnAbilityUsed.AddListener(OnAbilityUsed);
		m_TargetLists = new List<List<TargetListEntry>>(64);
		for (int i = 0; i < m_TargetLists.Capacity; i++)
		{
			m_TargetLists.Add(new List<TargetListEntry>(128));
		}
		m_TargetListSort = new List<TargetListEntry>(16);
		m_TargetListPool = new List<TargetListEntry>(256);
		for (int j = 0; j < m_TargetListPool.Capacity; j++)
		{
			m_TargetListPool.Add(new TargetListEntry());
		}
		m_TargetListEntrySwap = new TargetListEntry();
		m_PreviousTargets = new List<ControllableCharacterBase>(16);
		m_PreviousTargetsRebuild = new List<ControllableCharacterBase>(16);
		m_ActiveCombatPickups = new List<CollectibleObject>(10);
		m_ActiveLootPickups = new List<CollectibleObject>(50);
		m_ResistedHitMarkPool = new ObjectPool<ResistedHitMarkInfo>(16);
		SetPlayerSafeSpots();
		CurrentDifficulty = 0;
	}

	public ControllableCharacterBase CurrentTarget()
	{
		return m_CurrentTarget;
	}

	/// <summary>
	/// Advances before indexing, so the first call returns list 1. A returned list is handed out
	/// again 64 calls later.
	/// </summary>
	public List<TargetListEntry> GetNextTargetList()
	{
		m_TargetListIndex++;
		m_TargetListIndex %= m_TargetLists.Count;
		return m_TargetLists[m_TargetListIndex];
	}

	public TargetListEntry GetNextTargetListEntry()
	{
		m_TargetListPoolIndex++;
		m_TargetListPoolIndex %= m_TargetListPool.Count;
		return m_TargetListPool[m_TargetListPoolIndex];
	}

	/// <summary>
	/// Duplicates are not checked, so a character registered twice appears twice and needs two
	/// deregistrations.
	/// </summary>
	public void RegisterCharacter(ControllableCharacterBase Character)
	{
		// The first character to enter combat starts the map's combat music, if the map defines
		// any (an id of 0 means none), and pauses the music already playing.
		if (m_InCombatList.Count == 0)
		{
			MapDefinition mapDefinition = MonoSingleton<GameCoreClient>.Instance.currentMap as MapDefinition;
			if (mapDefinition != null && mapDefinition.m_CombatMusic != 0)
			{
				GameCoreClient.AudioManager.PlayMusic(mapDefinition.m_CombatMusic, PauseCurrentMusic: true);
			}
		}
		m_InCombatList.Add(Character);
	}

	public void DeregisterCharacter(ControllableCharacterBase Character)
	{
		// Combat music stops only when a removal empties the list.
		if (m_InCombatList.Count > 0)
		{
			m_InCombatList.Remove(Character);
			if (m_InCombatList.Count == 0)
			{
				GameCoreClient.AudioManager.StopCurrentMusic();
			}
		}
	}

	public void OnCharacterDespawned(ControllableCharacterBase Character)
	{
		DeregisterCharacter(Character);
	}

	public void OnCharacterDeath(ControllableCharacterBase Character)
	{
		// A sound id of 0 means the character has no death sound. The character is deregistered
		// either way.
		int characterDeathSFX = Character.m_CharacterConfig.m_CharacterDeathSFX;
		if (characterDeathSFX != 0)
		{
			GameCoreClient.AudioManager.PlaySFX(characterDeathSFX, Character.transform);
		}
		OnCharacterDespawned(Character);
	}

	/// <summary>
	/// Calls the handler directly rather than raising the event, so other listeners of
	/// OnTargetSelected are not told about this selection.
	/// </summary>
	public void GetNewTarget()
	{
		ControllableCharacterBase nextTarget = GetNextTarget();
		OnTargetSelected(nextTarget);
	}

	public void OnTargetSelected(ControllableCharacterBase Character)
	{
		// Picking a target from no target starts a new cycle history with that character.
		if (m_CurrentTarget == null && Character != null)
		{
			m_PreviousTargets.Add(Character);
		}
		// When the player switches to a different target while in combat and auto-retaliate is
		// off, auto attacks stop and combat pauses for 5 seconds.
		if (Character != null && Character != m_CurrentTarget && PlayerBase.Player.CombatHandler().IsInCombat() && !AutoRetaliate)
		{
			PlayerBase.Player.CombatHandler().CancelAutoAttacks();
			PlayerBase.Player.CombatHandler().SetCombatPausedTimer(5f);
		}
		m_CurrentTarget = Character;
	}

	/// <summary>
	/// Only sets a flag; the cycle itself runs on the next HandleTargetCycling call.
	/// </summary>
	public void QueueCycleTarget()
	{
		m_CycleTarget = true;
	}

	public void HandleTargetCycling()
	{
		if (m_CycleTarget)
		{
			m_CycleTarget = false;
			_CycleTarget();
		}
	}

	/// <summary>
	/// Selections go through the OnTargetSelected event, which the constructor links to
	/// OnTargetSelected, and that handler updates m_CurrentTarget. Example: with candidates [A, B,
	/// C] sorted by distance and history [A], B is picked and added to the history. Once all three
	/// have been visited and C is current, index (2 + 1) % 3 = 0 picks A again.
	/// </summary>
	private void _CycleTarget()
	{
		List<TargetListEntry> cycleTargetList = GetCycleTargetList(200f);
		// With nothing within 200 units, the target is cleared and the history is reset.
		if (cycleTargetList.Count == 0)
		{
			GameEventManager.OnTargetSelected.Invoke(null);
			m_PreviousTargets.Clear();
			return;
		}
		if (CurrentTarget() == null)
		{
			m_PreviousTargets.Clear();
		}
		// Drops history entries that are no longer candidates, so a character that moved away and
		// came back counts as not yet visited.
		m_PreviousTargetsRebuild.Clear();
		int count = m_PreviousTargets.Count;
		for (int i = 0; i < count; i++)
		{
			if (IsCharacterInList(m_PreviousTargets[i], cycleTargetList))
			{
				m_PreviousTargetsRebuild.Add(m_PreviousTargets[i]);
			}
		}
		m_PreviousTargets.Clear();
		count = m_PreviousTargetsRebuild.Count;
		for (int j = 0; j < count; j++)
		{
			m_PreviousTargets.Add(m_PreviousTargetsRebuild[j]);
		}
		// Picks the nearest candidate not yet visited.
		count = cycleTargetList.Count;
		for (int k = 0; k < count; k++)
		{
			if (!IsCharacterInList(cycleTargetList[k].m_Character, m_PreviousTargets))
			{
				GameEventManager.OnTargetSelected.Invoke(cycleTargetList[k].m_Character);
				m_PreviousTargets.Add(cycleTargetList[k].m_Character);
				return;
			}
		}
		// Every candidate has been visited: take the one after the current target, wrapping
		// around. If the current target is not in the list, or there is none, index 0 (the
		// nearest) is used.
		int index = 0;
		if (CurrentTarget() != null)
		{
			for (int l = 0; l < count; l++)
			{
				if (cycleTargetList[l].m_Character == CurrentTarget())
				{
					index = (l + 1) % count;
					break;
				}
			}
		}
		GameEventManager.OnTargetSelected.Invoke(cycleTargetList[index].m_Character);
	}

	private bool IsCharacterInList(ControllableCharacterBase Character, List<TargetListEntry> TargetList)
	{
		int count = TargetList.Count;
		for (int i = 0; i < count; i++)
		{
			if (TargetList[i].m_Character == Character)
			{
				return true;
			}
		}
		return false;
	}

	private bool IsCharacterInList(ControllableCharacterBase Character, List<ControllableCharacterBase> TargetList)
	{
		int count = TargetList.Count;
		for (int i = 0; i < count; i++)
		{
			if (TargetList[i] == Character)
			{
				return true;
			}
		}
		return false;
	}

	public void OnAbilityUsed(AbilityHandler _AbilityHandler, ControllableCharacterBase Character)
	{
		Character.AbilityEffectHandler().ProcessAbility(_AbilityHandler);
	}

	/// <summary>
	/// Returns the nearest NPC or NPC pet in combat. The starting square distance of 10000 limits
	/// the search to 100 units; it returns null when nothing qualifies.
	/// </summary>
	public ControllableCharacterBase GetNextTarget()
	{
		Vector3 position = PlayerBase.Player.transform.position;
		int count = m_InCombatList.Count;
		ControllableCharacterBase result = null;
		float closestSqrDistance = 10000f;
		for (int i = 0; i < count; i++)
		{
			if (m_InCombatList[i].IsNPC() || m_InCombatList[i].IsNPCPet())
			{
				float sqrMagnitude = (m_InCombatList[i].transform.position - position).sqrMagnitude;
				if (sqrMagnitude < closestSqrDistance)
				{
					closestSqrDistance = sqrMagnitude;
					result = m_InCombatList[i];
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Radius is squared once, so distances can be compared without a square root. The m_Distance
	/// values stored are squared.
	/// </summary>
	private List<TargetListEntry> GetCycleTargetList(float Radius)
	{
		float radiusSqr = Radius * Radius;
		List<TargetListEntry> nextTargetList = GetNextTargetList();
		nextTargetList.Clear();
		ControllableCharacterBase player = PlayerBase.Player;
		Vector3 position = player.transform.position;
		// With no NPC side registered in combat, every NPC is a candidate; otherwise only the
		// combatants are.
		List<ControllableCharacterBase> candidates = ((NumNPCsWithTarget(null) <= 0) ? GameCoreClient.NPCManager.NPCList() : m_InCombatList);
		int count = candidates.Count;
		for (int i = 0; i < count; i++)
		{
			ControllableCharacterBase controllableCharacterBase = candidates[i];
			if (!controllableCharacterBase.IsNPC() && !controllableCharacterBase.IsNPCPet())
			{
				continue;
			}
			// Off-screen characters are skipped, except the current target while the player is in
			// combat, so cycling can still see it.
			if (!controllableCharacterBase.IsOnScreen() && (!PlayerBase.Player.CombatHandler().IsInCombat() || m_CurrentTarget != controllableCharacterBase))
			{
				continue;
			}
			NPCBase nPCBase = controllableCharacterBase as NPCBase;
			if (!nPCBase.IsNonCombatNPC() && nPCBase.IsTargetable())
			{
				float sqrMagnitude = (controllableCharacterBase.transform.position - position).sqrMagnitude;
				if (sqrMagnitude < radiusSqr)
				{
					TargetListEntry nextTargetListEntry = GetNextTargetListEntry();
					nextTargetListEntry.m_Character = controllableCharacterBase;
					nextTargetListEntry.m_Distance = sqrMagnitude;
					nextTargetList.Add(nextTargetListEntry);
				}
			}
		}
		SortTargetListByDistance(ref nextTargetList);
		return nextTargetList;
	}

	/// <summary>
	/// Selection sort by repeatedly taking the smallest value, then overwriting it with 1E+08 so it
	/// is not taken again. The order is rebuilt through m_TargetListSort. Each pass starts from
	/// 100000, so every entry is expected to be below that.
	/// </summary>
	private void SortTargetListByDistance(ref List<TargetListEntry> _TargetList)
	{
		m_TargetListSort.Clear();
		int count = _TargetList.Count;
		for (int i = 0; i < count; i++)
		{
			float smallestDistance = 100000f;
			int index = -1;
			for (int j = 0; j < count; j++)
			{
				if (_TargetList[j].m_Distance < smallestDistance)
				{
					smallestDistance = _TargetList[j].m_Distance;
					index = j;
				}
			}
			m_TargetListSort.Add(_TargetList[index]);
			_TargetList[index].m_Distance = 1E+08f;
		}
		_TargetList.Clear();
		for (int k = 0; k < count; k++)
		{
			_TargetList.Add(m_TargetListSort[k]);
		}
	}

	/// <summary>
	/// Same selection sort as the distance version, but on remaining health. Each pass starts from
	/// 999, so health values are expected to be below that.
	/// </summary>
	private void SortTargetListByRemainingHealth(ref List<TargetListEntry> _TargetList)
	{
		m_TargetListSort.Clear();
		int count = _TargetList.Count;
		for (int i = 0; i < count; i++)
		{
			float lowestHealth = 999f;
			int index = -1;
			for (int j = 0; j < count; j++)
			{
				if (_TargetList[j].m_RemainingHealth < lowestHealth)
				{
					lowestHealth = _TargetList[j].m_RemainingHealth;
					index = j;
				}
			}
			m_TargetListSort.Add(_TargetList[index]);
			_TargetList[index].m_RemainingHealth = 1E+08f;
		}
		_TargetList.Clear();
		for (int k = 0; k < count; k++)
		{
			_TargetList.Add(m_TargetListSort[k]);
		}
	}

	/// <summary>
	/// Circle areas use radius plus modifier. Cylinder areas pass m_Radius as both widths of the
	/// cone test. Every other type uses the cone with a single radius. The target's own range
	/// modifier is also passed, and Distance receives the value MathUtil reports.
	/// </summary>
	private bool IsCharacterInArea(ControllableCharacterBase Character, AreaData _AreaData, float RangeModifier, ref Vector3 AreaOrigin, ref Vector3 ConeDirection, ref float Distance)
	{
		bool result = false;
		if (_AreaData.m_AreaType == AreaData.AreaType.Circle)
		{
			result = MathUtil.IsPointInCircle(Character.transform.position, Character.m_CharacterConfig.rangeModifier, AreaOrigin, _AreaData.m_Radius + RangeModifier, ref Distance);
		}
		else if (_AreaData.m_AreaType == AreaData.AreaType.Cylinder)
		{
			result = MathUtil.IsPointIn2DCone(Character.transform.position, Character.m_CharacterConfig.rangeModifier, AreaOrigin, ConeDirection, _AreaData.m_Length + RangeModifier, _AreaData.m_Radius, _AreaData.m_Radius, ref Distance);
		}
		else
		{
			result = MathUtil.IsPointIn2DCone(Character.transform.position, Character.m_CharacterConfig.rangeModifier, AreaOrigin, ConeDirection, _AreaData.m_Length + RangeModifier, _AreaData.m_Radius, ref Distance);
		}
		// A hit also needs the target within 10 units of the area origin vertically.
		if (result)
		{
			float heightDifference = Character.transform.position.y - AreaOrigin.y;
			result = Mathf.Abs(heightDifference) < 10f;
		}
		return result;
	}

	/// <summary>
	/// MaxTargets of 0 or less returns every match unsorted. Otherwise the matches are ordered by
	/// SelectionType and the list is cut to MaxTargets. The result is a pooled list and pooled
	/// entries.
	/// </summary>
	public List<TargetListEntry> GetTargetsInArea(ControllableCharacterBase Requester, List<ControllableCharacterBase> CharactersToIgnore, Vector3 AreaOrigin, Quaternion Rotation, AreaData _AreaData, bool GetAllies, int MaxTargets = 0, RecipientAreaData.SelectionType SelectionType = RecipientAreaData.SelectionType.ClosestToCentre)
	{
		// Facing direction, used as the cone direction.
		Vector3 point = Rotation * Vector3.forward;
		if (_AreaData.m_ApplyOffset)
		{
			Vector3 offset = _AreaData.m_Offset;
			// The offset is rotated by the facing only when m_RotateToUserFacing is set; otherwise
			// it is applied in world axes.
			if (_AreaData.m_RotateToUserFacing)
			{
				offset = Rotation * offset;
			}
			AreaOrigin += offset;
		}
		List<TargetListEntry> nextTargetList = GetNextTargetList();
		nextTargetList.Clear();
		List<ControllableCharacterBase> npcs = GameCoreClient.NPCManager.NPCList();
		int count = npcs.Count;
		float Distance = 0f;
		float RangeModifier = (_AreaData.m_ApplyRangeModifier ? Requester.m_CharacterConfig.rangeModifier : 0f);
		// Chooses the side to collect. Example: an NPC requester asking for enemies gives true !=
		// false, so the player side is gathered; a player requester asking for enemies gives false
		// != false, so the NPCs are gathered.
		if ((Requester.IsNPC() || Requester.IsNPCPet()) != GetAllies)
		{
			// The player is tested first, without the tag filter or a death check. Only pets whose
			// root owner is a player join it.
			ControllableCharacterBase controllableCharacterBase = PlayerBase.Player;
			if (!CharactersToIgnore.Contains(controllableCharacterBase) && IsCharacterInArea(controllableCharacterBase, _AreaData, RangeModifier, ref AreaOrigin, ref point, ref Distance))
			{
				TargetListEntry nextTargetListEntry = GetNextTargetListEntry();
				nextTargetListEntry.m_Character = controllableCharacterBase;
				nextTargetListEntry.m_Distance = Distance;
				nextTargetListEntry.m_RemainingHealth = controllableCharacterBase.GetStatsComponent().RemainingHealthPercentage();
				nextTargetList.Add(nextTargetListEntry);
			}
			for (int i = 0; i < count; i++)
			{
				NPCBase nPCBase = npcs[i] as NPCBase;
				if (nPCBase == null || CharactersToIgnore.Contains(nPCBase) || nPCBase.IsDead() || !nPCBase.IsPet() || nPCBase.IsNonCombatNPC())
				{
					continue;
				}
				// Only NPCs sharing at least one tag bit with the area's filter are kept.
				if ((_AreaData.m_TargetFilterFilter & nPCBase.NPCConfig().m_NPCTags) == 0)
				{
					continue;
				}
				PetControl petControl = nPCBase as PetControl;
				if (petControl.RootOwner().IsPlayer() && IsCharacterInArea(nPCBase, _AreaData, RangeModifier, ref AreaOrigin, ref point, ref Distance))
				{
					TargetListEntry nextTargetListEntry2 = GetNextTargetListEntry();
					nextTargetListEntry2.m_Character = nPCBase;
					nextTargetListEntry2.m_Distance = Distance;
					nextTargetListEntry2.m_RemainingHealth = nPCBase.GetStatsComponent().RemainingHealthPercentage();
					nextTargetList.Add(nextTargetListEntry2);
				}
			}
		}
		else
		{
			for (int j = 0; j < count; j++)
			{
				NPCBase nPCBase2 = npcs[j] as NPCBase;
				if (nPCBase2 == null || CharactersToIgnore.Contains(nPCBase2) || nPCBase2.IsDead() || nPCBase2.IsNonCombatNPC())
				{
					continue;
				}
				if ((_AreaData.m_TargetFilterFilter & nPCBase2.NPCConfig().m_NPCTags) == 0)
				{
					continue;
				}
				// Pets owned by a player belong to the player side, so they are left out of the
				// NPC side.
				if (nPCBase2.IsPet())
				{
					PetControl petControl2 = nPCBase2 as PetControl;
					if (petControl2.RootOwner().IsPlayer())
					{
						continue;
					}
				}
				if (IsCharacterInArea(nPCBase2, _AreaData, RangeModifier, ref AreaOrigin, ref point, ref Distance))
				{
					TargetListEntry nextTargetListEntry3 = GetNextTargetListEntry();
					nextTargetListEntry3.m_Character = nPCBase2;
					nextTargetListEntry3.m_Distance = Distance;
					nextTargetListEntry3.m_RemainingHealth = nPCBase2.GetStatsComponent().RemainingHealthPercentage();
					nextTargetList.Add(nextTargetListEntry3);
				}
			}
		}
		if (MaxTargets > 0)
		{
			switch (SelectionType)
			{
			case RecipientAreaData.SelectionType.ClosestToCentre:
				SortTargetListByDistance(ref nextTargetList);
				break;
			case RecipientAreaData.SelectionType.LowestHealth:
				SortTargetListByRemainingHealth(ref nextTargetList);
				break;
			// Any other selection type shuffles the matches in place by swapping each position
			// with a random index, so the cut below keeps a random subset.
			default:
			{
				for (int k = 0; k < nextTargetList.Count; k++)
				{
					int index = RandomNumber.Range(0, nextTargetList.Count - 1);
					m_TargetListEntrySwap = nextTargetList[k];
					nextTargetList[k] = nextTargetList[index];
					nextTargetList[index] = m_TargetListEntrySwap;
				}
				break;
			}
			}
			if (nextTargetList.Count > MaxTargets)
			{
				nextTargetList.RemoveRange(MaxTargets, nextTargetList.Count - MaxTargets);
			}
		}
		return nextTargetList;
	}

	/// <summary>
	/// A null Target counts every NPC or NPC pet in combat. Otherwise it counts those whose target
	/// is Target, or a pet owned (directly or through its root owner) by Target, or the owner of
	/// Target when Target is a pet.
	/// </summary>
	public int NumNPCsWithTarget(CharacterBase Target)
	{
		int npcsWithTarget = 0;
		int count = m_InCombatList.Count;
		for (int i = 0; i < count; i++)
		{
			if (!m_InCombatList[i].IsNPC() && !m_InCombatList[i].IsNPCPet())
			{
				continue;
			}
			if (Target == null)
			{
				npcsWithTarget++;
				continue;
			}
			CharacterBase characterBase = m_InCombatList[i].CombatHandler().CurrentTarget();
			if (characterBase == null)
			{
				continue;
			}
			if (characterBase == Target)
			{
				npcsWithTarget++;
			}
			else if (characterBase.IsPet())
			{
				PetControl petControl = characterBase as PetControl;
				if (petControl.Owner() == Target || petControl.RootOwner() == Target)
				{
					npcsWithTarget++;
				}
			}
			else if (Target.IsPet())
			{
				PetControl petControl2 = Target as PetControl;
				if (petControl2.Owner() == characterBase || petControl2.RootOwner() == characterBase)
				{
					npcsWithTarget++;
				}
			}
		}
		return npcsWithTarget;
	}

	/// <summary>
	/// Pulls nearby idle NPCs into the caller's fight. The assist radius is squared to match
	/// sqrMagnitude: a radius of 8 compares against 64.
	/// </summary>
	public void CallOut(NPCBase Character)
	{
		if (Character.CombatHandler().CurrentTarget() != null)
		{
			float assistRadius = Character.NPCConfig().assistRadius;
			assistRadius *= assistRadius;
			Vector3 position = Character.transform.position;
			List<ControllableCharacterBase> npcs = GameCoreClient.NPCManager.NPCList();
			int count = npcs.Count;
			for (int i = 0; i < count; i++)
			{
				ControllableCharacterBase controllableCharacterBase = npcs[i];
				if (controllableCharacterBase.IsNPC() && controllableCharacterBase != Character && !controllableCharacterBase.CombatHandler().IsInCombat() && !controllableCharacterBase.IsDead())
				{
					float sqrMagnitude = (controllableCharacterBase.transform.position - position).sqrMagnitude;
					if (sqrMagnitude < assistRadius)
					{
						controllableCharacterBase.CombatHandler().EnterCombat(Character.CombatHandler().CurrentTarget());
					}
				}
			}
		}
	}

	/// <summary>
	/// True when more than one character is registered in combat.
	/// </summary>
	public bool IsPlayerAggroed()
	{
		int count = m_InCombatList.Count;
		return count > 1;
	}

	/// <summary>
	/// Pickups are sorted by type: CombatPickup instances go to the combat list and all others to
	/// the loot list.
	/// </summary>
	public void RegisterPickup(CollectibleObject _Pickup)
	{
		if (_Pickup is CombatPickup)
		{
			m_ActiveCombatPickups.Add(_Pickup);
		}
		else
		{
			m_ActiveLootPickups.Add(_Pickup);
		}
	}

	public void DeregisterPickup(CollectibleObject _Pickup)
	{
		if (_Pickup is CombatPickup)
		{
			m_ActiveCombatPickups.Remove(_Pickup);
		}
		else
		{
			m_ActiveLootPickups.Remove(_Pickup);
		}
	}

	/// <summary>
	/// The combat list is capped at 10 and the loot list at 50.
	/// </summary>
	public void CreateCombatPickup(Vector3 Position)
	{
		CreatePickup(m_ActiveCombatPickups, Position, "CombatPickup", 10);
	}

	public CollectibleObject CreateLootBagPickup(Vector3 Position)
	{
		return CreatePickup(m_ActiveLootPickups, Position, "LootBagPickup", 50);
	}

	/// <summary>
	/// At the cap, the pickup with the least remaining time (under 1000) starts to destroy itself.
	/// The new pickup is still spawned. This method does not add it to a list; only RegisterPickup
	/// fills the lists. Returns null when the asset or the pooled instance cannot be found.
	/// </summary>
	private CollectibleObject CreatePickup(List<CollectibleObject> _List, Vector3 Position, string PickupID, int MaxPickups)
	{
		int count = _List.Count;
		if (count >= MaxPickups)
		{
			CollectibleObject collectibleObject = null;
			float leastRemainingTime = 1000f;
			for (int i = 0; i < count; i++)
			{
				float remainingTime = _List[i].RemainingTime();
				if (remainingTime < leastRemainingTime)
				{
					leastRemainingTime = remainingTime;
					collectibleObject = _List[i];
				}
			}
			if (collectibleObject != null)
			{
				collectibleObject.InitiateDestroy();
			}
		}
		GameAsset gameAsset = GameCoreClient.GameAssetDatabase.Asset(PickupID);
		if (gameAsset != null)
		{
			PooledItemHandler pooledItemHandler = GameCoreClient.PoolInstantiate(gameAsset.id, Position, Quaternion.identity, true, false);
			if (pooledItemHandler != null)
			{
				pooledItemHandler.transform.SetParent(GameCoreClient.InstancedObjectRoot);
				return pooledItemHandler.GetComponent<CollectibleObject>();
			}
		}
		return null;
	}

	public bool CheckPickupCollect(Ray _Ray)
	{
		Vector3 origin = _Ray.origin;
		// The test segment is 200 units along the ray, shortened to the first terrain hit, so
		// pickups behind terrain are not collected.
		Vector3 r = _Ray.origin + _Ray.direction * 200f;
		RaycastHit raycastHit = default(RaycastHit);
		if (PhysicsUtil.RayCast(_Ray.origin, _Ray.direction, Layers.TerrainMask, 200f, out raycastHit))
		{
			r = raycastHit.point;
		}
		bool result = _CheckPickupCollect(m_ActiveCombatPickups, origin, r);
		// Uses a non-short-circuit OR, so loot pickups are checked even when a combat pickup was
		// collected.
		result |= _CheckPickupCollect(m_ActiveLootPickups, origin, r);
		return result;
	}

	private bool _CheckPickupCollect(List<CollectibleObject> _List, Vector3 R1, Vector3 R2)
	{
		int count = _List.Count;
		if (count == 0)
		{
			return false;
		}
		bool result = false;
		// Iterates from the end, so if collecting removes an entry from this list, the entries not
		// yet visited keep their indices.
		for (int i = count - 1; i >= 0; i--)
		{
			if (!_List[i].IsFadingOut() && _List[i].CollectIfRayIntersects(R1, R2))
			{
				_List[i].PlayCollectVFXAndSFX();
				result = true;
			}
		}
		return result;
	}

	/// <summary>
	/// Four start angles, each followed by two more at 120-degree steps, give 12 offsets 2 units
	/// from the player on the ground plane. For example, start 0 gives 0, 120 and 240, and start 30
	/// gives 30, 150 and 270. Together the four starts cover every multiple of 30 degrees exactly
	/// once.
	/// </summary>
	private void SetPlayerSafeSpots()
	{
		float[] startAngles = new float[4] { 0f, 60f, 90f, 30f };
		m_AvailableSafeSpots = new List<PlayerSafeSpot>(12);
		float angleStep = 120f;
		int startAngleCount = startAngles.Length;
		for (int i = 0; i < startAngleCount; i++)
		{
			float angle = startAngles[i];
			for (int j = 0; j < 3; j++)
			{
				Quaternion quaternion = Quaternion.Euler(0f, angle, 0f);
				m_AvailableSafeSpots.Add(new PlayerSafeSpot(quaternion * Vector3.forward * 2f));
				angle += angleStep;
			}
		}
	}

	/// <summary>
	/// Queued hit marks are dropped without being shown, so marks from the previous level do not
	/// appear.
	/// </summary>
	public void OnLevelReady()
	{
		ClearResistedHitmarks();
	}

	public void Update()
	{
		UpdatePlayerSafeSpots();
		ProcessResistedHitmarks();
	}

	/// <summary>
	/// A pair of character and source already queued this frame is ignored, so repeated resists
	/// show one mark.
	/// </summary>
	public void AddResistedHitMark(ControllableCharacterBase Character, ControllableCharacterBase Source)
	{
		int count = m_ResistedHitMarks.Count;
		for (int i = 0; i < count; i++)
		{
			if (!(m_ResistedHitMarks[i].m_Character != Character) && !(m_ResistedHitMarks[i].m_Source != Source))
			{
				return;
			}
		}
		ResistedHitMarkInfo resistedHitMarkInfo = AllocateResistedHitMarkInfo();
		resistedHitMarkInfo.m_Source = Source;
		resistedHitMarkInfo.m_Character = Character;
		m_ResistedHitMarks.Add(resistedHitMarkInfo);
	}

	private void ClearResistedHitmarks()
	{
		int count = m_ResistedHitMarks.Count;
		for (int i = 0; i < count; i++)
		{
			FreeResistedHitMarkInfo(m_ResistedHitMarks[i]);
		}
		m_ResistedHitMarks.Clear();
	}

	/// <summary>
	/// Each queued mark is shown on its character, using the source as origin, or the character
	/// itself when there is no source. Every record goes back to the pool, even when the character
	/// is gone.
	/// </summary>
	private void ProcessResistedHitmarks()
	{
		int count = m_ResistedHitMarks.Count;
		for (int i = 0; i < count; i++)
		{
			if (m_ResistedHitMarks[i].m_Character != null)
			{
				if (m_ResistedHitMarks[i].m_Source == null)
				{
					m_ResistedHitMarks[i].m_Character.CreateHitMark(m_ResistedHitMarks[i].m_Character, "Resisted!");
				}
				else
				{
					m_ResistedHitMarks[i].m_Character.CreateHitMark(m_ResistedHitMarks[i].m_Source, "Resisted!");
				}
			}
			FreeResistedHitMarkInfo(m_ResistedHitMarks[i]);
		}
		m_ResistedHitMarks.Clear();
	}

	/// <summary>
	/// Only advances and wraps the index while a player exists.
	/// </summary>
	public void UpdatePlayerSafeSpots()
	{
		PlayerBase player = PlayerBase.Player;
		if (!(player == null))
		{
			debugSafePoint++;
			if (debugSafePoint >= m_AvailableSafeSpots.Count)
			{
				debugSafePoint = 0;
			}
		}
	}

	/// <summary>
	/// Outside dungeons the player's difficulty offset is added to the recommended level; in
	/// dungeons the stored level is used. Both are clamped to at least 1. Example: recommended 5
	/// with offset -2 gives 3, and recommended 1 with offset -3 gives -2, raised to 1. The change
	/// event fires only when the value moves. The constructor resets the value to 0, so the first
	/// call after construction always fires.
	/// </summary>
	public void SetDifficulty()
	{
		PlayerBase player = PlayerBase.Player;
		if (player == null)
		{
			return;
		}
		int currentDifficulty = CurrentDifficulty;
		if (!player.GetPlayerState().IsDungeon)
		{
			CurrentDifficulty = Mathf.Max(player.GetPlayerState().m_RecommendedDifficulty.Value + player.GetPlayerState().m_CurrentDifficulty.Value, 1);
		}
		else
		{
			CurrentDifficulty = Mathf.Max(player.GetPlayerState().m_CurrentDifficulty.Value, 1);
		}
		if (CurrentDifficulty != currentDifficulty)
		{
			GameEventManager.OnDifficultyChanged.Invoke();
		}
	}

	/// <summary>
	/// Acts on the first loot bag with a matching id only. It either grants the reward and destroys
	/// the bag or reports a failed pickup.
	/// </summary>
	public void LootbagCollected(int LootID, bool Collect)
	{
		int count = m_ActiveLootPickups.Count;
		for (int i = 0; i < count; i++)
		{
			if (m_ActiveLootPickups[i] is LootBagPickup lootBagPickup && lootBagPickup.LootID() == LootID)
			{
				if (Collect)
				{
					lootBagPickup.RewardAndDestroy();
				}
				else
				{
					lootBagPickup.PickupFailed();
				}
				break;
			}
		}
	}
}
