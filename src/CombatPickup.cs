/*
 * A collectible that picks one of several weighted entries at random each time it is enabled and
 * shows only that entry's object. On reward it adds the entry's module to the player before
 * running the base reward. GetRandomEntry runs before base.OnEnable, so the spawn velocity and
 * m_ActiveEntry are set before the lifetime timer and flags reset.
 */
using UnityEngine;
using Framework;

//=========================================================================================

[System.Serializable]
public class CombatPickupEntry : PickupEntry
{
	[Module] public int			m_ModuleID;
	public float				m_Weight;
}

//=========================================================================================

public class CombatPickup : CollectibleObject
{
	public CombatPickupEntry[]  m_Entries;

	//======================================================================
	
	protected override void Awake()
	{
		base.Awake();
		
		foreach ( CombatPickupEntry entry in m_Entries )
		{
			entry.SetRenderer();
		}
	}
	
	protected override void OnEnable()
	{
		GetRandomEntry();
		
		base.OnEnable();
	}

	/// <summary>
	/// Walks cumulative normalised weights until they reach rand. Example: weights 1 and 3 give
	/// totals 0.25 and 1.0, so a rand of 0.3 picks the second entry. If no total reaches rand,
	/// m_ActiveEntry keeps its earlier value.
	/// </summary>
	private void GetRandomEntry()
	{
		m_RigidBody.velocity = RandomVelocity();
						
		float totalWeight = 0.0f;
		
		foreach ( CombatPickupEntry entry in m_Entries )
		{
			// Every entry is hidden first so that only the chosen one ends up visible.
			entry.m_GameObject.SetActive(false);
			totalWeight += entry.m_Weight;
		}
		
		float rand = RandomNumber.FloatValue(RandomNumber.Section.Generic);
				
		float total = 0.0f;

		foreach ( CombatPickupEntry entry in m_Entries )
		{			
			total += entry.m_Weight / totalWeight;
						
			if ( rand <= total )		
			{
				entry.m_GameObject.transform.localPosition = Vector3.zero.WithY( 1.3f );	
				entry.m_GameObject.SetActive(true);
				
				entry.SetRenderer();
				Renderer entryRenderer = entry.GetRenderer();
				
				if ( entryRenderer != null )
				{
					entryRenderer.enabled = true;
				}
				
				m_ActiveEntry = entry;
				break;
			}
		}
	}
	
	public override void RewardAndDestroy()
	{
		CombatPickupEntry entry = m_ActiveEntry as CombatPickupEntry;
		
		//--- add the module to the player
		
		PlayerBase player = PlayerBase.Player;
		
		// A module id of 0 means the entry grants no module; the base effects and destroy still
		// run.
		if ( entry.m_ModuleID != 0 )
		{
			player.AbilityEffectHandler().AddModuleExternal(null, player, player.transform.position, player.transform.rotation, entry.m_ModuleID, null);
		}
		
		base.RewardAndDestroy();
	}
}
