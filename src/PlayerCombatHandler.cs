/*
 * Runs a player's combat on top of CombatHandlerBase. It keeps three groups of ability handlers:
 * HUD slots 0–4 for chosen abilities, slots 5–7 holding three special handlers for the weapon
 * specials, and up to two jetpack handlers, which it ticks alongside the base handlers each frame.
 * Weapon-special charge flows through GameEventManager: combat code raises OnWeaponSpecialUpdated,
 * and this class also listens to it, turning each event into charge, reset or combo changes on its
 * WeaponSpecial objects and ComboHandler. Create must run before Initialise, which fills the
 * special slots and rebuilds the HUD from saved player state. OnEnable and OnDisable add and
 * remove the same listeners.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections.Generic;
using Framework;

[Serializable]
public class PlayerCombatHandler : CombatHandlerBase
{
	//=================================================================================
	private PlayerBase	m_PlayerBase;
	/// <summary>
	/// Indexed by the numeric value of AbilityButton.ButtonType in OnWeaponSpecialUpdated and
	/// ResetComboSpecial; Create fills positions 0, 1 and 2 with the left, right and combo
	/// specials, in that order.
	/// </summary>
	protected WeaponSpecial[] m_WeaponSpecials;
	protected ComboHandler	m_ComboHandler;
	
	/// <summary>
	/// Maps a weapon-special button's numeric value to its HUD slot: position 0 to slot 5, 1 to 6
	/// and 2 to 7, the slots Initialise fills with the special handlers.
	/// </summary>
	private int[]			m_HudButtonIndicies		= {5, 6, 7};

	/// <summary>
	/// Slots 0–4 take user-chosen abilities and are the only ones IsAbilityOnHUD searches; slots
	/// 5–7 hold the weapon specials; a null entry is an empty slot.
	/// </summary>
	protected AbilityHandler[]				m_HUDAbilityHandlers		= new AbilityHandler[10];							//Appears on warrior hudComponent
	/// <summary>
	/// Holds exactly three handlers, taken from the AbilityManager pool in Initialise and returned
	/// to it in OnDisable.
	/// </summary>
	protected List <AbilityHandler>			m_SpecialAbilityHandlers	= new List <AbilityHandler>(3);						//Automatically appears in warrior hudComponent
	/// <summary>
	/// Index 0 holds the jetpack's standard ability and index 1 its special when both exist;
	/// ValidateJetpackAbilities rebuilds this list.
	/// </summary>
	protected List <AbilityHandler>			m_JetpackAbilityHandlers	= new List <AbilityHandler>(2);
	//=================================================================================
	public override ControllableCharacterBase	CurrentTarget()	{ return GameCoreClient.CombatManager.CurrentTarget(); }
	/// <summary>
	/// Returns null rather than throwing when the jetpack supplies fewer handlers than Index needs.
	/// </summary>
	public AbilityHandler	JetpackAbilityHandler			(int Index) { return (Index < m_JetpackAbilityHandlers.Count) ? m_JetpackAbilityHandlers[Index] : null; }
	public ComboHandler	ComboHandler					() { return m_ComboHandler; }
	//=================================================================================	
	public override AbilityStatus IsAbilityAvailable(AbilityHandler _AbilityHandler, bool ModifyStateForTargetAndRange = false, bool IsCasting = false, bool CastFinished = false, bool CheckRange = true)
	{
		AbilityStatus FinalStatus = base.IsAbilityAvailable(_AbilityHandler, ModifyStateForTargetAndRange, IsCasting, CastFinished, CheckRange);

		// With ModifyStateForTargetAndRange set, missing-target and out-of-range results count as
		// available; every other status from the base check is returned unchanged.
		if(ModifyStateForTargetAndRange)
		{
			if(FinalStatus == AbilityStatus.NoTarget || FinalStatus == AbilityStatus.OutOfRange)
				FinalStatus = AbilityStatus.Available;
		}

		return FinalStatus;
	}
	//=================================================================================
	public override AbilityHandler UsedAbilityHandler(int Index)
	{
		// The same index addresses different lists depending on jetpack state: while the jetpack
		// is active, 0 and 1 are the standard and special jetpack handlers; otherwise it is a HUD
		// slot.
		return m_PlayerBase.IsJetpackActive() ? m_JetpackAbilityHandlers[Index] : m_HUDAbilityHandlers[Index];
	}
	//=================================================================================
	public AbilityHandler GetAbilityHandlerByIndex(int index) { return (m_AbilityHandlers[index].m_Ability != null) ? m_AbilityHandlers[index] : null; }
	//=================================================================================
	public override bool CanEnterCombat(ControllableCharacterBase Target)
	{
		// Entry is refused while any ability is still running, as well as when either side is dead
		// or there is no target.
		if(m_CharacterBase.IsDead() || Target == null || Target.IsDead() || IsAbilityRunning())
			return false;
		return true;
	}
	//=================================================================================
	public override void Create(ControllableCharacterBase _CharacterBase)
	{
		base.Create(_CharacterBase);

		// Later methods dereference m_PlayerBase, so the character passed here must be a
		// PlayerBase.
		m_PlayerBase = _CharacterBase as PlayerBase;

		m_WeaponSpecials = new WeaponSpecial[3];
		m_WeaponSpecials[0] = new WeaponSpecial(AbilityButton.ButtonType.LeftSpecial);
		m_WeaponSpecials[1] = new WeaponSpecial(AbilityButton.ButtonType.RightSpecial);	
		m_WeaponSpecials[2] = new WeaponSpecial(AbilityButton.ButtonType.ComboAndManualAttack);	
		// The combo handler is built on the combo special at position 2.
		m_ComboHandler = new ComboHandler(m_WeaponSpecials[2], this);
	}
	//=================================================================================
	public override void OnEnable()
	{
		base.OnEnable();
		GameEventManager.OnTargetModeChanged.AddListener(OnTargetModeChanged);
		GameEventManager.OnCharacterCombatStatusChanged.AddListener(OnCharacterCombatStatusChanged);
		GameEventManager.OnTargetSelected.AddListener(OnTargetSelected);
		GameEventManager.OnWeaponSpecialUpdated.AddListener(OnWeaponSpecialUpdated);
		// RefreshHUDAbilities is attached to two events, so both a HUD scene load and an explicit
		// refresh request rebuild the HUD.
		GameEventManager.OnHUDSceneLoaded.AddListener(RefreshHUDAbilities);
		GameEventManager.OnRefreshHudAbilities.AddListener(RefreshHUDAbilities);
		GameEventManager.OnComboAssigned.AddListener(OnComboAssigned);
	}
	//=================================================================================
	public override void OnDisable()
	{
		base.OnDisable();

		//Free up our special ability handlers
		int MaxCount = m_SpecialAbilityHandlers.Count;
		for(int i=0; i<MaxCount; i++)
		{
			// Returns the pooled handlers taken in Initialise; ClearJetpackAbilities returns the
			// jetpack handlers next.
			GameCoreClient.AbilityManager.FreeAbilityHandler(m_SpecialAbilityHandlers[i]);
		}

		ClearJetpackAbilities();
		m_ComboHandler.OnDisable();

		// Removes exactly the listeners OnEnable added, so an enable and disable cycle leaves none
		// behind.
		GameEventManager.OnTargetModeChanged.RemoveListener(OnTargetModeChanged);
		GameEventManager.OnCharacterCombatStatusChanged.RemoveListener(OnCharacterCombatStatusChanged);
		GameEventManager.OnTargetSelected.RemoveListener(OnTargetSelected);
		GameEventManager.OnWeaponSpecialUpdated.RemoveListener(OnWeaponSpecialUpdated);
		GameEventManager.OnHUDSceneLoaded.RemoveListener(RefreshHUDAbilities);
		GameEventManager.OnRefreshHudAbilities.RemoveListener(RefreshHUDAbilities);
		GameEventManager.OnComboAssigned.RemoveListener(OnComboAssigned);
	}
	//=================================================================================
	int GetFreeHUDAbilityIndex()
	{
		// Only user slots 0–4 are searched, so the weapon-special slots 5–7 are never offered;
		// returns -1 when all five are filled.
		for(int i=0; i<5; i++)
			if(m_HUDAbilityHandlers[i] == null)
				return i;
		return -1;
	}
	//=================================================================================
	public int IsAbilityOnHUD(AbilityHandler _AbilityHandler) {	for(int i=0; i<5; i++) if(m_HUDAbilityHandlers[i] == _AbilityHandler) return i;	return -1; }
	//=================================================================================
	public void SetHUDAbilityHandler(int AbilityIndex, int HUDIndex)
	{
		// AbilityIndex selects a handler from the base m_AbilityHandlers list, while HUDIndex is
		// the destination HUD slot.
		AbilityHandler NewAbilityHandler = m_AbilityHandlers[AbilityIndex];
		int HudIndex = IsAbilityOnHUD(NewAbilityHandler);
		// An ability may sit in only one user slot: if it is already shown elsewhere, that slot is
		// emptied and announced first. Example: moving the handler from slot 2 to slot 4 raises
		// (2, null) and then (4, handler); assigning it to the slot it already holds raises two
		// events for that slot.
		if(HudIndex != -1)
		{
			m_HUDAbilityHandlers[HudIndex] = null;
			GameEventManager.OnHUDAbilityChanged.Invoke(HudIndex, m_HUDAbilityHandlers[HudIndex]);
		}
		
		//Don't clear previous ability, as this would interrupt cool downs on HUDS
		m_HUDAbilityHandlers[HUDIndex] = NewAbilityHandler;
		GameEventManager.OnHUDAbilityChanged.Invoke(HUDIndex, m_HUDAbilityHandlers[HUDIndex]);
	}
	//=================================================================================
	public void RefreshHUDAbilities()
	{
		SyncArrayInt HudIndicies = m_PlayerBase.GetPlayerState().HudAbilities();
		int MAX_HUD_ABILITIES	= HudIndicies.Count;
		// Slots up to the saved count are emptied first, so SetHUDAbilityHandler finds no stale
		// entries and raises no extra clear events while placing the saved abilities.
		for(int i=0; i<MAX_HUD_ABILITIES; i++)
			m_HUDAbilityHandlers[i] = null;

		for(int i=0; i<MAX_HUD_ABILITIES; i++)
		{
			// A saved value of -1 marks an empty slot; the event still fires with null so the UI
			// clears that button.
			if(HudIndicies[i] != -1)
				SetHUDAbilityHandler(HudIndicies[i], i);
			GameEventManager.OnHUDAbilityChanged.Invoke(i, m_HUDAbilityHandlers[i]);
		}

		//Update special abilities AFTER, as this will override the UI image
		GameEventManager.OnHUDAbilityChanged.Invoke(5, m_HUDAbilityHandlers[5]);
		GameEventManager.OnHUDAbilityChanged.Invoke(6, m_HUDAbilityHandlers[6]);
		GameEventManager.OnHUDAbilityChanged.Invoke(7, m_HUDAbilityHandlers[7]);

		// The combo button gets three separate updates, carried in the last argument: current
		// combo ID, element or order, and multiplier.
		GameEventManager.OnWeaponSpecialHUDUpdated.Invoke(AbilityButton.ButtonType.ComboAndManualAttack, WeaponSpecial.UpdateType.Refresh,				0, m_ComboHandler.CurrentComboID());
		GameEventManager.OnWeaponSpecialHUDUpdated.Invoke(AbilityButton.ButtonType.ComboAndManualAttack, WeaponSpecial.UpdateType.ElementChanged,		0, m_ComboHandler.CurrentElementOrOrder());
		GameEventManager.OnWeaponSpecialHUDUpdated.Invoke(AbilityButton.ButtonType.ComboAndManualAttack, WeaponSpecial.UpdateType.MultiplierChanged,	0, m_ComboHandler.CurrentMultiplier());

		m_WeaponSpecials[0].Refresh();
		m_WeaponSpecials[1].Refresh();
		m_WeaponSpecials[2].Refresh();
	}
	//=================================================================================
	public override void Initialise(AbilityListEntry[] Abilities)
	{
		base.Initialise(Abilities);

		// Clear keeps the capacity of 3 set at construction, so this loop takes exactly three
		// handlers from the pool, each initialised with ability ID 0 until a weapon special is
		// assigned.
		m_SpecialAbilityHandlers.Clear();
		for(int i=0; i<m_SpecialAbilityHandlers.Capacity; i++)
		{
			AbilityHandler _AbilityHandler = GameCoreClient.AbilityManager.NextAbilityHander();
			_AbilityHandler.Initialise(0, false);
			m_SpecialAbilityHandlers.Add(_AbilityHandler);
		}

		m_JetpackAbilityHandlers.Clear();

		// These slots match m_HudButtonIndicies, so the left, right and combo buttons resolve to
		// these three handlers.
		m_HUDAbilityHandlers[5] = m_SpecialAbilityHandlers[0];
		m_HUDAbilityHandlers[6] = m_SpecialAbilityHandlers[1];
		m_HUDAbilityHandlers[7] = m_SpecialAbilityHandlers[2];

		// Needs m_PlayerBase from Create, because the saved HUD layout is read from its player
		// state.
		RefreshHUDAbilities();
	}
	//=================================================================================
	private void ClearJetpackAbilities()
	{
		// Handlers go back to the pool before the list is cleared, so no freed handler stays
		// listed.
		int MaxCount = m_JetpackAbilityHandlers.Count;
		for(int i=0; i<MaxCount; i++)
		{
			GameCoreClient.AbilityManager.FreeAbilityHandler(m_JetpackAbilityHandlers[i]);
		}

		m_JetpackAbilityHandlers.Clear();
	}
	//=================================================================================
	public void ValidateJetpackAbilities()
	{
		// Reads the player's Back inventory slot; an empty slot or a non-jetpack item leaves the
		// jetpack list empty.
		InventoryItem jetpackSlot = GameCoreClient.PlayerInventoryClient.GetInventoryItem(InventorySlot.Back);
		if(jetpackSlot == null || jetpackSlot.IsEmpty)
		{
			ClearJetpackAbilities();
			return;
		}

		Item equippedItem = jetpackSlot.Item(GameCoreClient.UserInventoryClient);
		if(equippedItem == null || !equippedItem.IsJetpack())
		{
			ClearJetpackAbilities();
		}
		else
		{
			// A jetpack item is treated as a WeaponItem, which supplies its two ability IDs.
			WeaponItem jetpackItem = equippedItem as WeaponItem;
			ClearJetpackAbilities();
			// Previous handlers are freed first, so calling again with a jetpack still equipped
			// does not add more handlers. An ability ID of 0 means none. Index 0 is the standard ability
			// and index 1 the special, but only if the standard one exists.
			if(jetpackItem.JetpackStandardAbility() != 0)
			{
				AbilityHandler _AbilityHandler = GameCoreClient.AbilityManager.NextAbilityHander();
				_AbilityHandler.Initialise(jetpackItem.JetpackStandardAbility());
				m_JetpackAbilityHandlers.Add(_AbilityHandler);
			}
			if(jetpackItem.JetpackSpecialAbility() != 0)
			{
				AbilityHandler _AbilityHandler = GameCoreClient.AbilityManager.NextAbilityHander();
				_AbilityHandler.Initialise(jetpackItem.JetpackSpecialAbility());
				m_JetpackAbilityHandlers.Add(_AbilityHandler);
			}	
		}
	}
	//=================================================================================
	public void ResetComboSpecial(float Amount, int ComboID)
	{
		// Uses the combo button's position in m_HudButtonIndicies and in m_WeaponSpecials; the
		// combo charge restarts at Amount.
		int InternalIndex = m_HudButtonIndicies[(int)AbilityButton.ButtonType.ComboAndManualAttack];
		m_WeaponSpecials[(int)AbilityButton.ButtonType.ComboAndManualAttack].Reset(Amount);

		// A ComboID missing from the database leaves the combo slot initialised with ability ID 0.
		Combo combo = GameCore.ComboDatabase.Combo(ComboID);
		if(combo != null)
			m_HUDAbilityHandlers[InternalIndex].Initialise(combo.m_AbilityID);
		else
			m_HUDAbilityHandlers[InternalIndex].Initialise(0);	//Should be the basic special in this case!

		// Raised after reinitialising, so the HUD shows the new combo's ability.
		GameEventManager.OnHUDAbilityChanged.Invoke(InternalIndex, m_HUDAbilityHandlers[InternalIndex]);
	}
	//=================================================================================
	public void OnTargetSelected(ControllableCharacterBase Character)
	{
		// Clearing the target while in combat only leaves combat; queued-ability navigation is
		// handled only when that first case does not apply. With a queued ability, a null target
		// cancels auto-navigation and a new target redirects the navigator to it.
		if(Character == null && IsInCombat())
		{
			LeaveCombat();
		}
		else if(m_CharacterBase.QueuedAbilityHandler() != null)
		{
			if(Character == null)
			{
				m_CharacterBase.CancelAutoNavigation();
				return;
			}

			m_CharacterBase.AutoNavigator().ChangeTarget(Character.gameObject);
		}
	}
	//===========================================================================
	public void OnCharacterCombatStatusChanged(ControllableCharacterBase Character)
	{
		// Character is dereferenced, so the event must carry a character. Any character dropping
		// out of combat triggers this check, but this player leaves combat only if it is in combat
		// and the CombatManager reports no aggro.
		if(!Character.CombatHandler().IsInCombat() && IsInCombat() && !GameCoreClient.CombatManager.IsPlayerAggroed())
			LeaveCombat();
	}
	//===========================================================================
	public void OnTargetModeChanged(Ability _Ability, ControllableCharacterBase.TargetModeState State)
	{
		// Once target mode completes, casting starts with the handler held in
		// m_TargetModeAbilityHandler.
		if(State == ControllableCharacterBase.TargetModeState.Complete)
			StartCasting(m_TargetModeAbilityHandler);
	}
	//===========================================================================
	private void UpdateCurrentCombo()
	{
		m_ComboHandler.Update(this);
	}
	//=================================================================================
	public override void Update()
	{
		// Runs before the death check, so a lost target is dropped even while the player is dead;
		// a dead player then skips combo and ability updates.
		CheckTargetIntegrity();

		if(m_CharacterBase.GetStatsComponent().IsDead())
			return;

		// The combo updates before base.Update ticks the abilities.
		UpdateCurrentCombo();
		base.Update();
	}
	//=================================================================================
	public override void EnterCombat(ControllableCharacterBase Source)
	{
		base.EnterCombat(Source);

		ControllableCharacterBase CombatTarget = CurrentTarget();
		// The target switches to Source when there is no target, or when the current target is
		// another character that is not in combat; while enabled, this class's own
		// OnTargetSelected listener also receives the event.
		if(CombatTarget == null || (CombatTarget != Source && !CombatTarget.CombatHandler().IsInCombat()))
		{
			GameEventManager.OnTargetSelected.Invoke(Source);
			
			if(m_PlayerBase.ShouldCancelRunToEnterCombat())
			{
				m_PlayerBase.EnterCombatAndRunToTarget();
			}
		}

		// Combo and player-state combat flags are set on every entry, whether or not the target
		// changed.
		m_ComboHandler.SetCombatState(true);
		GameCoreClient.PlayerStateClient.ChangeCombatState(true);
	}
	//=================================================================================
	public override void LeaveCombat()
	{
		base.LeaveCombat();

		m_ComboHandler.SetCombatState(false);
		// The combo state is always reset; the player-state update is skipped when
		// PlayerStateClient is null.
		if(GameCoreClient.PlayerStateClient != null) 
			GameCoreClient.PlayerStateClient.ChangeCombatState(false);
	}
	//=================================================================================
	public void CheckTargetIntegrity()
	{
		ControllableCharacterBase Target = CurrentTarget();
		if(Target == null)
			return;

		// A target that is dead or no longer active in the NPCManager is dropped: auto-navigation
		// is cancelled only if the queued ability aims at it, navigation stops, and a new target
		// is requested.
		if(Target.IsDead() || !GameCoreClient.NPCManager.NPCIsActive(Target))
		{
			if(m_CharacterBase.QueuedAbilityTarget() == Target.gameObject)
				m_CharacterBase.CancelAutoNavigation();

			m_CharacterBase.CharacterNavigationHandler().CancelNavigation();
			GameCoreClient.CombatManager.GetNewTarget();

			// Combat ends only if GetNewTarget found nothing.
			if(CurrentTarget() == null && IsInCombat()) LeaveCombat();
		}
	}
	//=================================================================================
	public Ability GetWeaponSpecialAbility(AbilityButton.ButtonType _ButtonType)
	{
		// Maps the button to its weapon-special HUD slot through m_HudButtonIndicies.
		int InternalIndex = m_HudButtonIndicies[(int)_ButtonType];
		return m_HUDAbilityHandlers[InternalIndex].m_Ability;
	}
	//=================================================================================
	public void OnWeaponSpecialUpdated(AbilityButton.ButtonType _ButtonType, WeaponSpecial.UpdateType UpdateType, float Amount, int Value)
	{
		if(_ButtonType == AbilityButton.ButtonType.Ability) 	//Not applicable
			return;
		
		// Each case indexes m_WeaponSpecials and m_HudButtonIndicies by the button's numeric
		// value, so only the three weapon-special buttons fit here.
		switch(UpdateType)
		{
			case WeaponSpecial.UpdateType.Reset:																								//When equipment changes
			{
				int InternalIndex = m_HudButtonIndicies[(int)_ButtonType];
				if(_ButtonType != AbilityButton.ButtonType.ComboAndManualAttack)																						//Combo refreshed elsewhere
				{
					// The button's numeric value is cast to AttachSlot to ask whether that hand
					// holds a shield; Value is the new special's ability ID.
					m_WeaponSpecials[(int)_ButtonType].Reset(Amount, m_CharacterBase.CharacterAttachmentHandler().IsShieldEquippedInSlot((AttachSlot)_ButtonType));
					m_HUDAbilityHandlers[(int)InternalIndex].Initialise(Value);												//Assign new special (or clear it)
					GameEventManager.OnHUDAbilityChanged.Invoke(InternalIndex, m_HUDAbilityHandlers[InternalIndex]);
					GameEventManager.OnWeaponSpecialHUDUpdated.Invoke(_ButtonType, WeaponSpecial.UpdateType.Reset, 0, 0);							//Refresh UI icon
				}
			} break;
			case WeaponSpecial.UpdateType.AbilityUsed:
			{
				// Charge is cleared for every button; the combo button then moves on to a new
				// combo in combat, or readies the combo list outside combat.
				m_WeaponSpecials[(int)_ButtonType].ClearCharge();																		//Reset charge level

				if(_ButtonType == AbilityButton.ButtonType.ComboAndManualAttack)
				{
					if(IsInCombat())
						m_ComboHandler.SetNewCombo(true);
					else
						m_ComboHandler.ReadyComboList(true);
				}
				else
				{
					GameEventManager.OnWeaponSpecialHUDUpdated.Invoke(_ButtonType, WeaponSpecial.UpdateType.AbilityUsed ,  0, 0);									//Refresh UI icon to show it is not charged
				}
			} break;
			case WeaponSpecial.UpdateType.IncreaseShieldCharge:
			{
				// Shield charge and normal charge are separate events: each applies only to the
				// matching kind of special, so a single charge event never fills both kinds.
				if(m_WeaponSpecials[(int)_ButtonType].IsShield())
					{m_WeaponSpecials[(int)_ButtonType].IncreaseCharge(Amount);}
			} break;
			case WeaponSpecial.UpdateType.IncreaseCharge:	
			{
				if(!m_WeaponSpecials[(int)_ButtonType].IsShield())
					{m_WeaponSpecials[(int)_ButtonType].IncreaseCharge(Amount);}
			} break;
		}
	}
	//=====================================
	//UPDATE ABILITIES
	//=====================================	
	protected override void UpdateAbilities()
	{
		// After the base handlers, the special and jetpack handlers update with the same ref
		// flags, so casting, movement and rotation state reflect all three groups together.
		base.UpdateAbilities();

		int max = m_SpecialAbilityHandlers.Count;
		for(int i=0; i<max; i++)
			m_SpecialAbilityHandlers[i].Update(m_CharacterBase, ref m_IsCasting, ref m_IsAbilityRunning, ref m_CanCastWhilstMoving, ref m_NavigationDisabledByAbility,
			                                   ref m_RotateToTarget, ref m_RotationDisabledByAbility, ref m_IsUninterruptible, ref m_ActiveRecastDelay, m_GlobalRecastDelayTimer);

		max = m_JetpackAbilityHandlers.Count;
		for(int i=0; i<max; i++)
		{
			bool CastFinished = m_JetpackAbilityHandlers[i].Update(m_CharacterBase, ref m_IsCasting, ref m_IsAbilityRunning, ref m_CanCastWhilstMoving, ref m_NavigationDisabledByAbility,
			                                                       ref m_RotateToTarget, ref m_RotationDisabledByAbility, ref m_IsUninterruptible, ref m_ActiveRecastDelay, m_GlobalRecastDelayTimer);
			// When the jetpack special (index 1) finishes a cast, the standard ability's cooldown
			// restarts at its own cooldown plus the special's cast time. Example: cooldown 2 s and
			// cast time 1.5 s give 3.5 s.
			if(i == 1 && CastFinished)
				m_JetpackAbilityHandlers[0].m_CoolDownTimer.Start(m_JetpackAbilityHandlers[0].m_Ability.m_CoolDown + m_JetpackAbilityHandlers[1].m_Ability.m_CastTime, false);

		}
	}
	//=================================================================================
	public override void HandleAbilityComboIncreases(Ability _Ability)
	{
		// Nothing is added outside combat or for abilities flagged NoComboMultiplier. The charge
		// is raised as IncreaseCharge on the combo button, which OnWeaponSpecialUpdated applies
		// only when the combo special is not a shield.
		if(!IsInCombat()) return;
		if(_Ability.NoComboMultiplier()) return;
		if(_Ability.IsManualAttack())
		{
			// Manual attacks add a flat 0.5 scaled by the combo power bonus: a bonus of 0.2 gives
			// 0.5 × 1.2 = 0.6.
			float Amount = 0.5f * (1.0f + m_CharacterBase.GetStatsComponent().m_CurrentAdditiveAbilityStats.Value(StatsComponent.Stat.IncreasedComboPowerGain));
			GameEventManager.OnWeaponSpecialUpdated.Invoke(AbilityButton.ButtonType.ComboAndManualAttack, WeaponSpecial.UpdateType.IncreaseCharge, Amount, 0);
		}
		else
		{
			// The multiplier is checked against the ability's element before it is read, so any
			// raise already counts for this ability. Example: cooldown 4, multiplier 2 and bonus
			// 0.25 give 4 × 2 × 1.25 = 10.
			m_ComboHandler.CheckMultiplierIncrease(_Ability.m_Element);

			float Interval = _Ability.m_CoolDown;
			Interval *= m_ComboHandler.CurrentMultiplier();
			Interval *= (1.0f + m_CharacterBase.GetStatsComponent().m_CurrentAdditiveAbilityStats.Value(StatsComponent.Stat.IncreasedComboPowerGain));

			GameEventManager.OnWeaponSpecialUpdated.Invoke(AbilityButton.ButtonType.ComboAndManualAttack, WeaponSpecial.UpdateType.IncreaseCharge, Interval, 0);
		}
	}	
	//=================================================================================
	public override void HandleAutoAttackComboIncreases(Element _Element, float AttackInterval)
	{
		if(!IsInCombat()) return;

		// An auto attack whose element matches the current combo element counts double: interval
		// 1.5 with a match, multiplier 1 and no bonus gives 1.5 × 2 = 3.
		float time = m_ComboHandler.DoesElementMatchCurrentElement(_Element) ? AttackInterval * 2.0f : AttackInterval;
		time *= m_ComboHandler.CurrentMultiplier();
		time *= 1.0f + m_CharacterBase.GetStatsComponent().m_CurrentAdditiveAbilityStats.Value(StatsComponent.Stat.IncreasedComboPowerGain);

		GameEventManager.OnWeaponSpecialUpdated.Invoke(AbilityButton.ButtonType.ComboAndManualAttack, WeaponSpecial.UpdateType.IncreaseCharge, time, 0);
	}
	//=================================================================================
	private void OnComboAssigned()
	{
		// After the available list is rebuilt, the flag passed to ReadyComboList is true only when
		// a combo is set (ID not 0) and it is no longer among the available combos.
		m_ComboHandler.SetAvailableComboList();
		int CurrentCombo = m_ComboHandler.CurrentComboID();
		m_ComboHandler.ReadyComboList(CurrentCombo != 0 && !m_ComboHandler.AvailableCombos().Contains(CurrentCombo));
	}
	//=================================================================================
	public void SetInitialState()
	{
		// Loads the combo from the save game and starts out of combat.
		m_ComboHandler.SetComboFromSaveGame();
		m_ComboHandler.SetCombatState(false);
	}
	//=================================================================================
	public bool IsCurrentComboCrossOrder()
	{
		// True only when a current combo exists and its m_CrossOrderCombo flag is set.
		bool BonusCrossOrder = true;
		return m_ComboHandler.CurrentCombo() != null && m_ComboHandler.CurrentCombo().m_CrossOrderCombo == BonusCrossOrder;
	}
	//=================================================================================
}
