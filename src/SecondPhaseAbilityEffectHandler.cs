using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;


/// <summary>
/// Queues trigger events raised during a frame and hands them to the character's
/// AbilityEffectHandler once per Update as a second phase, reusing a fixed pool of entries.
/// </summary>
[System.Serializable]
public class SecondPhaseAbilityEffectHandler
{
	private List<OnTriggerData>		m_Pool;
	private List<OnTriggerData>		m_List;
	private static List<OnTriggerData>	m_TraverseList;

	private int						m_NextEntry;

	private ControllableCharacterBase	m_CharacterBase;

	//================================
	public SecondPhaseAbilityEffectHandler()
	{
	}

	//================================
	public void Create(ControllableCharacterBase _CharacterBase)
	{
		// Create a pool of entry objects to re-use each frame. This saves create/garbage collecting them every frame
		m_Pool = new List<OnTriggerData>(32);
		// The pool is filled to its capacity of 32, and that count sets the wrap point for
		// GetNextTriggerEntry.
		for(int i=0; i<m_Pool.Capacity; i++)
		{
			m_Pool.Add(new OnTriggerData());
		}

		// Create the list of the actual entries for this frame
		m_List = new List<OnTriggerData>(32);
		// This list is static, so every handler shares it and each Create replaces it for all
		// instances.
		m_TraverseList = new List<OnTriggerData>(32);

		m_CharacterBase = _CharacterBase;
	}

	//================================
	public void Initialise( ControllableCharacterBase _CharacterBase)
	{
		m_NextEntry = 0;

		ClearAllEntries();
	}

	//================================
	public void ClearAllEntries()
	{
		m_List.Clear();
	}

	//================================
	public void OnEnable()
	{
		GameEventManager.OnPostCharacterDeath.AddListener( OnCharacterDeath );
	}

	//================================
	public void OnDisable()
	{
		GameEventManager.OnPostCharacterDeath.RemoveListener( OnCharacterDeath );
	}

	//================================
	// NOTE: This is a workaround to clear any entries if a character would happen to be killed from multiple phase resolution
	// This should be viewed as a last resort - but has been added for stability as a safeguard
	public void OnCharacterDeath(ControllableCharacterBase Character)
	{
		if(Character == m_CharacterBase)
		{
			ClearAllEntries();
		}
	}

	//================================
	public OnTriggerData GetNextTriggerEntry()
	{
		// Get the next pooled entry
		// Entries wrap round the pool; if the next object is still queued in m_List, a new
		// object is inserted into the pool at that point instead of reusing it.
		if(m_List.Contains(m_Pool[m_NextEntry]))
		{
			m_Pool.Insert(m_NextEntry, new OnTriggerData());
		}
		int ThisEntry = m_NextEntry;
		m_NextEntry = (m_NextEntry + 1) % m_Pool.Count;

		return m_Pool[ThisEntry];
	}

	//================================
	private bool HasEffectAlreadyBeenReceived(int ModuleGroupID)
	{	
		// Only queued entries are checked, so duplicates are suppressed within one frame and not
		// across frames.
		int Count = m_List.Count;
		if(Count > 0)
		{
			for(int i=0; i<Count; i++)
			{
				// If its an effect receive trigger and the module group match, then we won't send again
				if(m_List[i].m_TriggerType == ModuleEffect.TriggerType.OnEffectReceived
				&& m_List[i].m_ModuleGroupID == ModuleGroupID)
				{
					return true;
				}
			}
		}
		return false;
	}

	//================================
	public void ProcessOnHealthThreshold(ControllableCharacterBase CasterOrRecipient, float Damage, Element _Element, int WeaponIndex, float HealthBefore)
	{
		float MaxHealth = m_CharacterBase.GetStatsComponent().MaxHealth();
		// Both values are fractions of max health, e.g. HealthBefore 80, Damage 30, MaxHealth 100
		// gives 0.8 before and 0.5 after; a zero MaxHealth gives infinity or NaN.
		float CurrentHealthPercentageAfter = (HealthBefore - Damage) / MaxHealth;
		float CurrentHealthPercentageBefore = HealthBefore / MaxHealth;

		m_CharacterBase.AbilityEffectHandler().ProcessSpecificTrigger( CasterOrRecipient, ModuleEffect.TriggerType.OnHealthThreshold, CurrentHealthPercentageAfter, CurrentHealthPercentageBefore, _Element, WeaponIndex);
	}

	//================================
	public void AddEntry(	ControllableCharacterBase CasterOrRecipient,
							ModuleEffect.TriggerType TriggerType,
							float Amount = 0f,
							Element _Element = Element.None,
							int WeaponIndex = -1,
							DamageHealFlags _DamageHealFlags = DamageHealFlags.None,
							int AbilityOrEffectID = 0,
							int Tags = 0,
							int ModuleGroupID = -1)
	{
		// A second OnEffectReceived for the same module group in the same frame is dropped; the
		// default group -1 also counts as a match.
		if(TriggerType == ModuleEffect.TriggerType.OnEffectReceived && HasEffectAlreadyBeenReceived(ModuleGroupID))
		{
			return;
		}

		OnTriggerData Entry = GetNextTriggerEntry();

		Entry.m_CasterOrRecipient = CasterOrRecipient;
		Entry.m_Amount.m_Min = Amount;
		Entry.m_TriggerType	 = TriggerType;
		Entry.m_Element = _Element;
		Entry.m_WeaponIndex = WeaponIndex;
		Entry.m_DamageHealFlags = _DamageHealFlags;
		Entry.m_AbilityOrEffectID = AbilityOrEffectID;
		Entry.m_Tags = Tags;
		Entry.m_ModuleGroupID = ModuleGroupID;
	
		// The list holds references to pooled objects, not copies.
		m_List.Add(Entry);
	}

	//================================
	public void Update()
	{
		int EntryCount = m_List.Count;
		if(EntryCount > 0)
		{
			// Entries are copied out first so the queue is empty before processing, letting
			// triggers raised during ProcessSecondPhase queue for the next Update.
			m_TraverseList.Clear();
			for(int i=0; i<EntryCount; i++)
			{
				m_TraverseList.Add(m_List[i]);
			}

			// Clearing only empties the queue; the pooled objects stay valid and m_NextEntry is
			// not reset.
			ClearAllEntries();

			// IMPORTANT: Process the list AFTER clearing PROCESSED entries 
			m_CharacterBase.AbilityEffectHandler().ProcessSecondPhase( m_TraverseList );
		}
	}
}
