/*
 * Applies, tracks and expires ability effects on one character. Ability uses and external modules
 * are split into module groups and module effects: one-time effects run at once, and timed ones
 * become pooled AbilityEffect entries in m_ActiveEffects. Update counts those entries down each
 * frame, while ProcessSecondPhase and ProcessSpecificTrigger fire stored triggered entries when
 * trigger data arrives from the second-phase handler. The unique, individual and stacking
 * dictionaries decide whether a new application becomes a new entry, merges into an existing one
 * or is refused, and RemoveEffectFromList undoes that bookkeeping. Removed entries wait in
 * m_FreedEffects until ProcessFreedEffects returns them to the ability manager pool, and loops
 * over snapshots of the active list skip them. Create must run before Initialise and OnEnable, and
 * OnDisable unsubscribes from the events and then removes the active effects.
 */
using UnityEngine;
using System.Collections.Generic;
using Framework;

[System.Serializable]
public class AbilityEffectHandler
{
	/// <summary>
	/// Entries currently stored on this character. Update and the trigger paths iterate a pooled
	/// copy of it, because RemoveEffectFromList and on-expire modules edit this list while those
	/// loops run.
	/// </summary>
	List<AbilityEffect> m_ActiveEffects;
	/// <summary>
	/// The Immunity-type entries of m_ActiveEffects, kept apart so IsImmune scans only these.
	/// AddEffectToList and RemoveEffectFromList keep the two lists in step.
	/// </summary>
	List<AbilityEffect> m_ActiveImmunityEffects;
	/// <summary>
	/// Cancelled channelled abilities queued by OnChannelledAbilityCancelled. They are handled at
	/// the next Update rather than inside the event call, and each info object goes back to the
	/// ability manager pool once it is processed.
	/// </summary>
	List<ChannelledAbilityInfo> m_ChannelledAbilitiesToRemove;
	/// <summary>
	/// Entries already removed but not yet returned to the pool. RemoveEffectFromList checks this
	/// list to ignore a second removal of the same entry, and the snapshot loops skip its members.
	/// </summary>
	List<AbilityEffect> m_FreedEffects;
	/// <summary>
	/// One shared entry reused for every single-recipient target list. A list that holds it sees
	/// its character change the next time any single target is set, so such a list must be used
	/// before the next one is built.
	/// </summary>
	CombatManager.TargetListEntry m_SingleTargetEntry;
	ControllableCharacterBase m_CharacterBase;
	SecondPhaseAbilityEffectHandler m_SecondPhaseAbilityEffectHandler;
	/// <summary>
	/// Bookkeeping for Unique effects that are not global. The key is the source character, and
	/// that source's m_StackSizes holds the IDs of the module effects it has active on this
	/// character.
	/// </summary>
	Dictionary<ControllableCharacterBase, NonGlobalStackingEffect> m_NonGlobalUniqueEffects;
	/// <summary>
	/// Bookkeeping for non-global Stacking effects, keyed by source. Each m_StackSizes maps a
	/// module effect ID to its stack count from that source.
	/// </summary>
	Dictionary<ControllableCharacterBase, NonGlobalStackingEffect> m_NonGlobalStackingEffects;
	/// <summary>
	/// Global Unique effects by module effect ID. The presence of a key marks one as active; the
	/// value stored is always 1.
	/// </summary>
	Dictionary<int, int> m_UniqueEffects;
	/// <summary>
	/// Global Stacking effects: module effect ID to current stack count, which UpdateStackStatus
	/// keeps at or below m_MaxStackSize.
	/// </summary>
	Dictionary<int, int> m_StackingEffects;
	/// <summary>
	/// Individual effects: module effect ID to the number of separate entries. Each application is
	/// its own AbilityEffect in m_ActiveEffects.
	/// </summary>
	Dictionary<int, int> m_IndividualEffects;
	AbilityManager m_AbilityManager;
	/// <summary>
	/// Scratch list rebuilt by SetCharactersToIgnore before each area query. Every query must read
	/// it before the next call overwrites it.
	/// </summary>
	List<ControllableCharacterBase> m_CharactersToIgnore;
	/// <summary>
	/// Pets summoned by each stored entry. A list is freed when its last pet dies or when the entry
	/// is cancelled.
	/// </summary>
	Dictionary<AbilityEffect, PetList> m_ActivePetsByAbilityEffect;
	/// <summary>
	/// Pets summoned by all entries of one module effect. This is the count compared with
	/// m_SummonPetData.m_MaxAllowed, so the cap holds across repeated applications.
	/// </summary>
	Dictionary<ModuleEffect, PetList> m_ActivePetsByModuleEffect;
	/// <summary>
	/// Returned as the amount for the AOE_DamageStat value type. It holds whatever
	/// SetAoEDamageStatDamage last stored.
	/// </summary>
	float m_AoEDamageStatDamage;
	/// <summary>
	/// Entries whose module carries the Talent tag, so UpdateTalentEffects can strip them all
	/// before re-adding the current talents.
	/// </summary>
	List<AbilityEffect> m_ActiveTalents;

	public List<AbilityEffect> ActiveEffects()
	{
		return m_ActiveEffects;
	}

	public List<ShieldEffect> ActiveShields()
	{
		// Shields are held by the stats component. Shield effects register there in ProcessEffect
		// and deregister in CancelEffect.
		return m_CharacterBase.GetStatsComponent().ActiveShields();
	}

	public ControllableCharacterBase CharacterBase()
	{
		return m_CharacterBase;
	}

	public void SetAoEDamageStatDamage(float Damage)
	{
		m_AoEDamageStatDamage = Damage;
	}

	/// <summary>
	/// Allocates every container once; the numbers are only starting capacities. It must run before
	/// Initialise, which only clears these containers, and before any effect is added.
	/// </summary>
	public void Create(ControllableCharacterBase _CharacterBase)
	{
		m_ActiveEffects = new List<AbilityEffect>(32);
		m_ActiveImmunityEffects = new List<AbilityEffect>(32);
		m_ChannelledAbilitiesToRemove = new List<ChannelledAbilityInfo>(4);
		m_NonGlobalUniqueEffects = new Dictionary<ControllableCharacterBase, NonGlobalStackingEffect>(8);
		m_NonGlobalStackingEffects = new Dictionary<ControllableCharacterBase, NonGlobalStackingEffect>(8);
		m_IndividualEffects = new Dictionary<int, int>(32);
		m_UniqueEffects = new Dictionary<int, int>(32);
		m_StackingEffects = new Dictionary<int, int>(32);
		m_FreedEffects = new List<AbilityEffect>(32);
		m_SingleTargetEntry = new CombatManager.TargetListEntry();
		m_CharacterBase = _CharacterBase;
		// Both lookups depend on the character just stored and on the global ability manager
		// already existing.
		m_SecondPhaseAbilityEffectHandler = m_CharacterBase.SecondPhaseAbilityEffectHandler();
		m_AbilityManager = GameCoreClient.AbilityManager;
		m_CharactersToIgnore = new List<ControllableCharacterBase>(2);
		m_ActivePetsByAbilityEffect = new Dictionary<AbilityEffect, PetList>(8);
		m_ActivePetsByModuleEffect = new Dictionary<ModuleEffect, PetList>(8);
		m_ActiveTalents = new List<AbilityEffect>();
	}

	/// <summary>
	/// Empties the effect lists, stack bookkeeping and pet maps so the handler can be reused for a
	/// fresh start of the character.
	/// </summary>
	public void Initialise(ControllableCharacterBase _CharacterBase)
	{
		m_ActiveEffects.Clear();
		m_ActiveImmunityEffects.Clear();
		m_NonGlobalUniqueEffects.Clear();
		m_NonGlobalStackingEffects.Clear();
		m_IndividualEffects.Clear();
		m_UniqueEffects.Clear();
		m_StackingEffects.Clear();
		m_ActivePetsByAbilityEffect.Clear();
		m_ActivePetsByModuleEffect.Clear();
		m_ActiveTalents.Clear();
	}

	/// <summary>
	/// These subscriptions are matched one for one by the removals in OnDisable.
	/// </summary>
	public void OnEnable()
	{
		GameEventManager.OnPostCharacterDeath.AddListener(OnPostCharacterDeath);
		GameEventManager.OnChannelledAbilityCancelled.AddListener(OnChannelledAbilityCancelled);
		GameEventManager.OnRecalculatePlayerPassives.AddListener(OnRecalculatePassives);
	}

	public void OnDisable()
	{
		GameEventManager.OnPostCharacterDeath.RemoveListener(OnPostCharacterDeath);
		GameEventManager.OnChannelledAbilityCancelled.RemoveListener(OnChannelledAbilityCancelled);
		GameEventManager.OnRecalculatePlayerPassives.RemoveListener(OnRecalculatePassives);
		// Runs after the listeners are removed. Every active entry is removed with a count of 0,
		// and the freed entries go straight back to the pool.
		RemoveAllEffects();
	}

	/// <summary>
	/// Routes a death broadcast to the right removal rule: the character's own death, or the death
	/// of some other character.
	/// </summary>
	public void OnPostCharacterDeath(ControllableCharacterBase Character)
	{
		if (m_CharacterBase == Character)
		{
			// On its own death a player drops every effect, because the first test in
			// OnDeathRemoveEffects then passes for all entries. An NPC drops only RemoveOnDeath
			// and passive effects, whatever their source.
			OnDeathRemoveEffects(null, m_CharacterBase.IsPlayer());
		}
		else
		{
			// When another character dies, only entries it was the source of are removed, and only
			// if they are RemoveOnDeath or passive. The pet bookkeeping below also runs for that
			// character.
			OnDeathRemoveEffects(Character, false);
		}
	}

	/// <summary>
	/// Works on a pooled copy because each removal edits m_ActiveEffects. A count of 0 removes
	/// every stack of a stacking entry.
	/// </summary>
	public void RemoveAllEffects()
	{
		AbilityEffectList _AbilityEffectList = GameCoreClient.AbilityManager.AllocateAbilityEffectList();

		CopyActiveEffectsToList(ref _AbilityEffectList.m_List);
		int Count = _AbilityEffectList.m_List.Count;
		for (int i = 0; i < Count; i++)
		{
			RemoveEffectFromList(_AbilityEffectList.m_List[i], 0);
		}

		GameCoreClient.AbilityManager.FreeAbilityEffectList(_AbilityEffectList);

		// Frees the removed entries now instead of waiting for the next Update.
		ProcessFreedEffects();
	}

	/// <summary>
	/// Walks backwards so that removing the current entry does not shift the entries still to be
	/// visited.
	/// </summary>
	void OnDeathRemoveEffects(ControllableCharacterBase Character, bool IgnoreRemoveOnDeath)
	{
		int Count = m_ActiveEffects.Count;
		for (int i = Count - 1; i >= 0; i--)
		{
			AbilityEffect _AbilityEffect = m_ActiveEffects[i];
			// An entry is removed if all effects are being dropped. Otherwise two things must both
			// hold: the dead character was its source, or no character was given; and the entry is
			// RemoveOnDeath or passive.
			if ((IgnoreRemoveOnDeath == true) ||
				(((Character == null) || (_AbilityEffect.m_Source == Character)) &&
				 (_AbilityEffect.m_ModuleEffect.RemoveOnDeath() == true || _AbilityEffect.IsPassiveEffect())))
			{
				RemoveEffectFromList(_AbilityEffect, 0);
			}

			// Remove the effect from the pet effect if the pet died.
			if (Character != null)
			{
				if (Character.IsPet() == true)
				{
					PetControl _PetControl = Character as PetControl;
					if (_PetControl.Owner() == m_CharacterBase)
					{
						RemovePetFromPetList(_AbilityEffect, _PetControl);
					}
				}
			}
		}
	}

	// Check whether we're allowed to enter combat
	void HandleEnteringCombat(ControllableCharacterBase Character, ControllableCharacterBase Source)
	{
		// Nothing happens without a living source, so environmental or already-dead sources never
		// pull anyone into combat.
		if (Source == null || Source.IsDead() == true)
		{
			return;
		}

		// If we are a player, disable retalliate if it's not desired
		if (Character.IsPlayer() && CombatManager.AutoRetaliate == false)
		{
			if (Character.CombatHandler().IsInCombat() == false)
			{
				if ((Character.CombatHandler().CurrentTarget() == null) ||
				    (Character.CombatHandler().CurrentTarget().CombatHandler().IsInCombat() == false && Character.CombatHandler().CurrentTarget() != Source))
				{
					GameEventManager.OnTargetSelected.Invoke(Source);
				}
			}

			return;
		}

		// Both sides are pulled in. The recipient enters combat against the source and the source
		// against the recipient, and each first clears its paused-combat timer if it has already
		// reached its target.
		if (Character.CombatHandler().CanEnterCombat(Source))
		{
			if (Character.CombatHandler().HasReachedTarget() == true)
			{
				Character.CombatHandler().ClearCombatPausedTimer();
			}

			if (Character.CombatHandler().IsInCombat() == false)
			{
				Character.CombatHandler().EnterCombat(Source);
			}

			// This runs after EnterCombat above, so IsInCombat is read again here for the player's
			// auto-targeting.
			if (Character.IsPlayer())
			{
				if (Character.CombatHandler().IsInCombat() == false &&
				    Character.CombatHandler().HasReachedTarget() == true &&
				    Character.CombatHandler().CurrentTarget().CombatHandler().IsInCombat() == false &&
				    Character.CombatHandler().CurrentTarget() != Source)
				{
					GameEventManager.OnTargetSelected.Invoke(Source);
				}
			}

			if (Source.CombatHandler().HasReachedTarget() == true)
			{
				Source.CombatHandler().ClearCombatPausedTimer();
			}

			if (Source.CombatHandler().IsInCombat() == false)
			{
				Source.CombatHandler().EnterCombat(Character);
			}
		}
	}

	/// <summary>
	/// Auto-attacks are resolved here directly, as a projectile for ranged weapons or an instant
	/// hit for melee. Any other ability queues OnAbilityUsed on this character and then applies
	/// each of its modules with this character as source.
	/// </summary>
	public void ProcessAbility(AbilityHandler _AbilityHandler)
	{
		if (_AbilityHandler.m_Ability.IsAutoAttackAbility())
		{
			ControllableCharacterBase _Target = _AbilityHandler.GetAutoAttackInfo().m_Target;

			if (_Target != null)
			{
				AutoAttackHandler _AutoAttackHandler = m_CharacterBase.CombatHandler().AutoAttackHandler();
				AbilityHandler.AutoAttackInfo _AutoAttackInfo = _AbilityHandler.GetAutoAttackInfo();

				// The weapon index selects the hand and flows through damage, triggers and
				// attack-rate scaling.
				int WeaponIndex = _AutoAttackInfo.m_WeaponIndex;

				// A hand emptied while its hit was under way lands no hit.
				if (_AutoAttackHandler.WeaponItem(WeaponIndex) == null)
				{
					return;
				}

				// A ranged hit only launches the projectile; damage and triggers come later from
				// the projectile's own module. The combo increase uses the reciprocal of the
				// weapon's base attack rate, so a rate of 0.5 gives 2.
				if (_AutoAttackHandler.IsRangedWeapon(WeaponIndex))
				{
					Transform _Muzzle = _AutoAttackHandler.MuzzleTransform(WeaponIndex);
					WeaponItem _WeaponItem = _AutoAttackHandler.WeaponItem(WeaponIndex);

					ProjectileHandler.Launch(_AutoAttackHandler.ProjectileID(WeaponIndex), m_CharacterBase, _Muzzle.position, _Muzzle.rotation, _Target, Vector3.zero, _WeaponItem.m_ProjectileModuleID, WeaponIndex, 0);

					m_CharacterBase.CombatHandler().HandleAutoAttackComboIncreases(_AutoAttackInfo.m_Element, 1f / _AutoAttackHandler.BaseAttackRate(WeaponIndex));
				}
				else
				{
					// Health is captured before the hit so ProcessOnHealthThreshold can tell which
					// thresholds the damage crossed.
					float fTargetHealth = _Target.GetStatsComponent().m_CurrentHealth;

					float DamageDone = _Target.ApplyDamage(m_CharacterBase, _AutoAttackInfo.m_Element, _AutoAttackInfo.m_Damage, DamageHealFlags.AutoAttack | DamageHealFlags.Ability | DamageHealFlags.Weapon, WeaponIndex, 0);

					// If the attacker is dead after ApplyDamage, no combat entry and no triggers
					// are queued.
					if (m_CharacterBase.IsDead() == false)
					{
						HandleEnteringCombat(_Target, m_CharacterBase);
						// The attack triggers are queued even for a hit that did no damage. The
						// damage triggers and the health-threshold check need DamageDone above 0.
						m_SecondPhaseAbilityEffectHandler.AddEntry(_Target, ModuleEffect.TriggerType.OnAttackDone, DamageDone, _AutoAttackInfo.m_Element, WeaponIndex, 0, 0, 0, -1);
						_Target.SecondPhaseAbilityEffectHandler().AddEntry(m_CharacterBase, ModuleEffect.TriggerType.OnAttackReceived, DamageDone, _AutoAttackInfo.m_Element, WeaponIndex, 0, 0, 0, -1);
						if (DamageDone > 0f)
						{
							m_SecondPhaseAbilityEffectHandler.AddEntry(_Target, ModuleEffect.TriggerType.OnDamageDone, DamageDone, _AutoAttackInfo.m_Element, WeaponIndex, 0, 0, 0, -1);
							_Target.SecondPhaseAbilityEffectHandler().AddEntry(m_CharacterBase, ModuleEffect.TriggerType.OnDamageReceived, DamageDone, _AutoAttackInfo.m_Element, WeaponIndex, 0, 0, 0, -1);
							_Target.SecondPhaseAbilityEffectHandler().ProcessOnHealthThreshold(m_CharacterBase, DamageDone, _AutoAttackInfo.m_Element, WeaponIndex, fTargetHealth);
						}
					}
				}
			}
		}
		else
		{
			// Add the trigger for a normal ability
			m_SecondPhaseAbilityEffectHandler.AddEntry(m_CharacterBase, ModuleEffect.TriggerType.OnAbilityUsed, 0f, _AbilityHandler.m_Ability.m_Element, -1, 0, _AbilityHandler.m_Ability.m_ID, 0, -1);

			// In target mode, modules start from the chosen target-mode point and face away from
			// the character toward it. Otherwise they start from the character's own position and
			// rotation.
			Vector3 Origin = _AbilityHandler.m_Ability.ActivateTargetMode() ? m_CharacterBase.TargetModePosition() : m_CharacterBase.transform.position;
			Quaternion Rotation = _AbilityHandler.m_Ability.ActivateTargetMode() ? (Quaternion.LookRotation(Origin - m_CharacterBase.transform.position)) : m_CharacterBase.transform.rotation;

			// Go through the ability entries
			foreach (int _ModuleId in _AbilityHandler.m_Ability.m_Modules)
			{
				// Each module of the ability is applied to this handler, with this character as
				// both source and direct source.
				AddModule(_AbilityHandler.m_Ability, m_CharacterBase, Origin, Rotation, _ModuleId, m_CharacterBase);
			}
		}
	}

	/// <summary>
	/// Entry point used by other handlers, shield depletion, on-expire modules, passives and
	/// AddModule effects. It does nothing while this character is dead, and the direct source
	/// defaults to the source.
	/// </summary>
	public void AddModuleExternal(Ability _Ability, ControllableCharacterBase Source, Vector3 OriginPosition, Quaternion OriginRotation, int ModuleID, ControllableCharacterBase DirectSource = null, int WeaponIndex = -1)
	{
		if (m_CharacterBase.IsDead())
		{
			return;
		}

		if (DirectSource == null)
		{
			DirectSource = Source;
		}

		AddModule(_Ability, Source, OriginPosition, OriginRotation, ModuleID, DirectSource, WeaponIndex);
	}

	/// <summary>
	/// Runs on a recipient's handler when a caster's AddModule redirects a lasting effect to it.
	/// The entry is stored here as if the recipient had cast it on itself.
	/// </summary>
	void AddTargetedEffect(Ability SourceAbility, ModuleGroup _ModuleGroup, Module _Module, ModuleEffect _ModuleEffect, Vector3 OriginPosition, Quaternion OriginRotation, ControllableCharacterBase Source, float OverrideAmount, ControllableCharacterBase DirectSource)
	{
		AbilityEffect _AbilityEffect = m_AbilityManager.NextAbilityEffect();

		_AbilityEffect.m_SourceAbility = SourceAbility;
		_AbilityEffect.m_ModuleEffect = _ModuleEffect;
		_AbilityEffect.m_Source = Source;
		_AbilityEffect.m_DirectSource = DirectSource;
		_AbilityEffect.m_Module = _Module;
		_AbilityEffect.m_ModuleGroup = _ModuleGroup;

		// StatMods will get overwritten later and should always take effect. Else if the value is 0 we won't apply the mod
		if (_AbilityEffect.m_ModuleEffect.m_EffectType == ModuleEffect.EffectType.ModifyStatMultiplicative)
		{
			// A ModifyStatMultiplicative entry computes its own amount in ProcessEffect; every
			// other type keeps the amount the caster already calculated.
			_AbilityEffect.m_UseOverrideAmount = false;
		}
		else
		{
			_AbilityEffect.m_UseOverrideAmount = true;
			_AbilityEffect.m_OverrideAmount = OverrideAmount;
		}

		// Forces the recipient to be this character. AddEffect therefore checks immunity here, and
		// CalculateEffectAmount returns the amount without scaling on the first non-interval
		// application.
		_AbilityEffect.m_OverrideRecipientType = ModuleEffect.RecipientType.User;

		// AddEffect returns false for one-time effects, merged stacks and refusals. In each of
		// those cases the pooled entry is not referenced elsewhere and goes back to the pool.
		if (AddEffect(_AbilityEffect, _ModuleEffect, OriginPosition, OriginRotation, -1) == false)
		{
			m_AbilityManager.FreeAbilityEffect(_AbilityEffect);
		}
	}

	/// <summary>
	/// Rolls a chance that can be scaled. The area anchor picks the point used when the scaling
	/// counts targets in an area.
	/// </summary>
	bool CheckChanceToApply(float ChanceToApply, ref ScalingData _ScalingData, Vector3 OriginPosition, Quaternion OriginRotation, ControllableCharacterBase Source, int WeaponIndex)
	{
		// The converted chance is multiplied by the scaling factor below. For example, 0.3 scaled
		// by 2 becomes 0.6, so a roll of 0.5 passes and a roll of 0.7 fails.
		float RampedValue = ChanceToApply.Percent();
		Vector3 ScalePos = m_CharacterBase.transform.position;
		Quaternion ScaleRot = m_CharacterBase.transform.rotation;

		if (_ScalingData.m_AreaData != null)
		{
			switch (_ScalingData.m_AreaData.m_AnchorType)
			{
				case ModuleEffect.AnchorType.User:
				default:
					ScalePos = m_CharacterBase.transform.position;
					ScaleRot = m_CharacterBase.transform.rotation;
					break;
				case ModuleEffect.AnchorType.WorldAtUserLocation:
				case ModuleEffect.AnchorType.WorldAtOriginLocation:
					ScalePos = OriginPosition;
					ScaleRot = OriginRotation;
					break;
				case ModuleEffect.AnchorType.Target:
				case ModuleEffect.AnchorType.WorldAtTargetLocation:
					// A target anchor with no current target falls back to the origin point.
					ControllableCharacterBase _Target = m_CharacterBase.CombatHandler().CurrentTarget();
					if (_Target != null)
					{
						ScalePos = _Target.transform.position;
						ScaleRot = _Target.transform.rotation;
					}
					else
					{
						ScalePos = OriginPosition;
						ScaleRot = OriginRotation;
					}
					break;
			}
		}

		// The receiver is null here, so Receiver-based scaling finds no handler and gives a factor
		// of 1.
		RampedValue *= HandleScaling(ScalePos, ScaleRot, ref _ScalingData, Source, null, WeaponIndex);

		// The roll must be strictly below the value, so a value of 0 never passes.
		return RandomNumber.FloatValue(RandomNumber.Section.Generic) < RampedValue;
	}

	/// <summary>
	/// Returns true for a miss. Two independent rolls are made: one against the source's outgoing
	/// stat and one against the target's incoming stat.
	/// </summary>
	public bool CheckMissChance(ControllableCharacterBase Source, ControllableCharacterBase Target)
	{
		//
		// Outgoing miss chance
		if (RandomNumber.FloatValue(RandomNumber.Section.Generic) > Source.GetStatsComponent().GetMultiplicativeStatModification(StatsComponent.Stat.OutgoingMissChance))
		{
			return true;
		}

		//
		// Incoming miss chance
		if (Target != null &&
			RandomNumber.FloatValue(RandomNumber.Section.Generic) > Target.GetStatsComponent().GetMultiplicativeStatModification(StatsComponent.Stat.IncomingMissChance))
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Applies one module to this handler. It checks the module chance, then miss and dodge, then
	/// each group's chance; each module effect is then either redirected to its recipients or
	/// stored and processed here.
	/// </summary>
	void AddModule(Ability _Ability, ControllableCharacterBase Source, Vector3 OriginPosition, Quaternion OriginRotation, int ModuleID, ControllableCharacterBase DirectSource, int WeaponIndex = -1)
	{
		Module _Module = GameCoreClient.AbilityManager.GetModule(ModuleID);

		if(_Module == null)
		{
			return;
		}

		//
		// Check whether the module should get processed by chance
		if(CheckChanceToApply(_Module.m_ChanceToApply, ref _Module.m_ChanceScalingData, OriginPosition, OriginRotation, Source, -1) == false)
		{
			return;
		}

		// The current target is read once and shared by every group and effect of the module.
		ControllableCharacterBase _Target = m_CharacterBase.CombatHandler().CurrentTarget();

		// Directed modules roll miss first and dodge second. When this character is the caster,
		// the current target rolls dodge; when another character is the source, this character
		// rolls dodge against it. BypassDodge skips only the dodge roll, not the miss roll.
		if ((_Module.m_Tags & ModuleEffectTags.Directed) != 0)
		{
			if (CheckMissChance(Source, _Target))
			{
				return;
			}

			// A caster with no current target gets no dodge roll at all.
			if (Source == m_CharacterBase && _Target != null)
			{
				if ((_Module.m_Tags & ModuleEffectTags.BypassDodge) == 0 && _Target.CheckDodge(Source))
				{
					return;
				}
			}
			else if (Source != m_CharacterBase)
			{
				//
				// Incoming dodge chance
				if ((_Module.m_Tags & ModuleEffectTags.BypassDodge) == 0 && m_CharacterBase.CheckDodge(Source))
				{
					return;
				}
			}
		}

		//
		// Loop through the module groups
		foreach (ModuleGroup _ModuleGroup in _Module.m_ModuleGroups)
		{
			//
			// Check whether the module should get processed by chance
			if (CheckChanceToApply(_ModuleGroup.m_ChanceToApply, ref _ModuleGroup.m_ChanceScalingData, OriginPosition, OriginRotation, Source, -1) == false)
			{
				return;
			}

			//
			// If the module isn't directed but the group is then check for miss/dodge
			if ((_Module.m_Tags & ModuleEffectTags.Directed) == 0 && (_ModuleGroup.m_Tags & ModuleEffectTags.Directed) != 0)
			{
				//
				// Outgoing and incomming miss chance. Stat.IncomingMissChance and Stat.OutgoingMissChance
				if (CheckMissChance(Source, _Target))
				{
					return;
				}

				// Check to source to target dodge
				if (Source == m_CharacterBase && _Target != null)
				{
					// Either the module's or the group's BypassDodge tag skips the dodge roll.
					if ((_Module.m_Tags & ModuleEffectTags.BypassDodge) == 0 && (_ModuleGroup.m_Tags & ModuleEffectTags.BypassDodge) == 0 && _Target.CheckDodge(Source))
					{
						return;
					}
				}
				else if (Source != m_CharacterBase)
				{
					//
					// Incoming dodge chance
					if ((_Module.m_Tags & ModuleEffectTags.BypassDodge) == 0 && (_ModuleGroup.m_Tags & ModuleEffectTags.BypassDodge) == 0 && m_CharacterBase.CheckDodge(Source))
					{
						return;
					}
				}
			}

			//
			// Loop through all module groups and add them to the module group
			foreach (int _ModuleEffectIndex in _ModuleGroup.m_ModuleEffects)
			{
				ModuleEffect _ModuleGroupEffect = GameCoreClient.AbilityManager.GetModuleEffect(_ModuleEffectIndex);

				if(_ModuleGroupEffect == null)
				{
					continue;
				}

				// Check whether the module should get processed by chance
				if ((_ModuleGroupEffect.m_TriggerType == ModuleEffect.TriggerType.OnActivation || _ModuleGroupEffect.m_TriggerType == ModuleEffect.TriggerType.OnInterval) && (CheckChanceToApply(_ModuleGroupEffect.m_ChanceToApply, ref _ModuleGroupEffect.m_ChanceScalingData, OriginPosition, OriginRotation, Source, -1) == false))
				{
					continue;
				}

				// If it's directed, check whether we are allowed to apply the effect to the particular recipient. This should be the only place we check for
				// recipients so that once an effect gets added it's rules are applied until the effect expires
				if (_ModuleGroupEffect.m_ApplyEffectToRecipient == true)
				{
					// If a one time effect is being applied then deal with multiple recipients
					if ((_ModuleGroupEffect.m_TriggerDelay > 0f || _ModuleGroupEffect.m_Duration > 0f || _ModuleGroupEffect.m_IsInfiniteDuration) &&
						(_ModuleGroupEffect.m_Recipient != ModuleEffect.RecipientType.User))
					{
						if (_ModuleGroupEffect.m_EffectType == ModuleEffect.EffectType.Damage ||
						    _ModuleGroupEffect.m_EffectType == ModuleEffect.EffectType.Heal ||
						    _ModuleGroupEffect.m_EffectType == ModuleEffect.EffectType.Stun ||
						    _ModuleGroupEffect.m_EffectType == ModuleEffect.EffectType.Silence ||
						    _ModuleGroupEffect.m_EffectType == ModuleEffect.EffectType.Immunity ||
						    _ModuleGroupEffect.m_EffectType == ModuleEffect.EffectType.Shield ||
						    _ModuleGroupEffect.m_EffectType == ModuleEffect.EffectType.Taunt ||
						    _ModuleGroupEffect.m_EffectType == ModuleEffect.EffectType.NullEffect ||
						    _ModuleGroupEffect.m_EffectType == ModuleEffect.EffectType.ModifyStatAdditive ||
						    _ModuleGroupEffect.m_EffectType == ModuleEffect.EffectType.ModifyStatMultiplicative)
						{
							//
							// Use per module now
							List<CombatManager.TargetListEntry> TargetList = GameCoreClient.CombatManager.GetNextTargetList();

							switch (_ModuleGroupEffect.m_Recipient)
							{
								// Inside this switch, continue moves on to the next module effect,
								// so a Target recipient with no current target drops the effect.
								case ModuleEffect.RecipientType.Target:
									if (_Target == null)
									{
										continue;
									}

									TargetList.Clear();

									m_SingleTargetEntry.m_Character = _Target;

									TargetList.Add(m_SingleTargetEntry);
									break;
								case ModuleEffect.RecipientType.Source:
									TargetList.Clear();

									m_SingleTargetEntry.m_Character = Source;

									TargetList.Add(m_SingleTargetEntry);
									break;
								// User and WorldAtUserLocation both anchor on this character. The
								// target anchors need a current target, and an anchor not listed
								// leaves the zero position and identity rotation.
								case ModuleEffect.RecipientType.Area:
									Vector3 DirPos = Vector3.zero;
									Quaternion DirRot = Quaternion.identity;

									switch (_ModuleGroupEffect.m_RecipientAreaData.m_AnchorType)
									{
									case ModuleEffect.AnchorType.User:
									case ModuleEffect.AnchorType.WorldAtUserLocation:
										DirPos = m_CharacterBase.transform.position;
										DirRot = m_CharacterBase.transform.rotation;
										break;
									case ModuleEffect.AnchorType.WorldAtOriginLocation:
										DirPos = OriginPosition;
										DirRot = OriginRotation;
										break;
									case ModuleEffect.AnchorType.Target:
									case ModuleEffect.AnchorType.WorldAtTargetLocation:
										if (_Target == null)
										{
											continue;
										}

										DirPos = _Target.transform.position;
										DirRot = _Target.transform.rotation;
										break;
									}

									bool GetAllies = false;
									SetCharactersToIgnore(_ModuleGroupEffect.m_RecipientAreaData.m_TargetFilterType, _ModuleGroupEffect.m_RecipientAreaData.m_AnchorType, _Target, Source, _ModuleGroupEffect.m_RecipientAreaData.m_IncludeAnchor, ref GetAllies);
									// The area query returns its own list, which replaces the
									// buffer.
									TargetList = GameCoreClient.CombatManager.GetTargetsInArea(m_CharacterBase, m_CharactersToIgnore, DirPos, DirRot, _ModuleGroupEffect.m_RecipientAreaData, GetAllies, _ModuleGroupEffect.m_RecipientAreaData.m_MaxTargets, _ModuleGroupEffect.m_RecipientAreaData.m_SelectionType);
									break;
								default:
									continue;
								}

								int Count = TargetList.Count;
								for (int i = 0; i < Count; i++)
								{
									// Dead recipients are skipped. The amount is calculated on
									// this handler with no entry and no receiver, so it uses the
									// caster's value and scaling.
									if (TargetList[i].m_Character.IsDead() == false)
									{
									    TargetList[i].m_Character.AbilityEffectHandler().AddTargetedEffect(_Ability, _ModuleGroup, _Module, _ModuleGroupEffect, OriginPosition, OriginRotation, Source, CalculateEffectAmount(null, Source, _ModuleGroupEffect, null, false), DirectSource);
									}
								}

								// Skips the storing below, since each recipient now holds its own
								// copy.
								continue;
						}
					}
				}

				// Not redirected: the entry belongs to this handler, and AddEffect decides whether
				// it runs now or is stored.
				AbilityEffect _AbilityEffect = m_AbilityManager.NextAbilityEffect();
				_AbilityEffect.m_SourceAbility = _Ability;
				_AbilityEffect.m_ModuleEffect = _ModuleGroupEffect;
				_AbilityEffect.m_Source = Source;
				_AbilityEffect.m_DirectSource = DirectSource;
				_AbilityEffect.m_Module = _Module;
				_AbilityEffect.m_ModuleGroup = _ModuleGroup;
				_AbilityEffect.m_UseOverrideAmount = false;
				_AbilityEffect.m_OverrideRecipientType = ModuleEffect.RecipientType.None;
				_AbilityEffect.m_WeaponIndex = WeaponIndex;

				if (AddEffect(_AbilityEffect, _ModuleGroupEffect, OriginPosition, OriginRotation, -1) == false)
				{
					m_AbilityManager.FreeAbilityEffect(_AbilityEffect);
				}
			}
		}
	}

	/// <summary>
	/// Applies a talent's module with no chance, miss or dodge rolls; AddEffect still checks
	/// conditions and stacking. StacksToAdd replaces the module effect's own m_StacksToAdd, so 3
	/// points spent adds 3 stacks, capped at m_MaxStackSize.
	/// </summary>
	void AddTalentModule(ControllableCharacterBase Source, int ModuleID, int StacksToAdd)
	{
		Module _Module = GameCoreClient.AbilityManager.GetModule(ModuleID);

		if (_Module == null)
		{
			return;
		}

		//
		// Loop through the module groups
		foreach (ModuleGroup _ModuleGroup in _Module.m_ModuleGroups)
		{
			//
			// Loop through all module groups and add them to the module group
			foreach (int _ModuleEffectIndex in _ModuleGroup.m_ModuleEffects)
			{
				ModuleEffect _ModuleGroupEffect = GameCoreClient.AbilityManager.GetModuleEffect(_ModuleEffectIndex);

				if (_ModuleGroupEffect == null)
				{
					continue;
				}

				AbilityEffect _AbilityEffect = m_AbilityManager.NextAbilityEffect();
				_AbilityEffect.m_SourceAbility = null;
				_AbilityEffect.m_ModuleEffect = _ModuleGroupEffect;
				_AbilityEffect.m_Source = Source;
				_AbilityEffect.m_DirectSource = Source;
				_AbilityEffect.m_Module = _Module;
				_AbilityEffect.m_ModuleGroup = _ModuleGroup;
				_AbilityEffect.m_UseOverrideAmount = false;
				_AbilityEffect.m_OverrideRecipientType = ModuleEffect.RecipientType.None;
				_AbilityEffect.m_WeaponIndex = -1;

				// Talent entries have no origin, so any area anchored on the origin uses the world
				// zero point.
				if (AddEffect(_AbilityEffect, _ModuleGroupEffect, Vector3.zero, Quaternion.identity, StacksToAdd) == false)
				{
					m_AbilityManager.FreeAbilityEffect(_AbilityEffect);
				}
			}
		}
	}

	/// <summary>
	/// Returns the position with Y replaced by the floor height found on the terrain layers; X and
	/// Z are unchanged.
	/// </summary>
	Vector3 HandleOnFloorFlag(Vector3 Position)
	{
		float NewHeight = Framework.PhysicsUtil.GetFloorHeightWithCeilingFirst(Position, Layers.TerrainMask, 100f, -1f);

		return Position.WithY(NewHeight);
	}

	#region CUSTOM_SCRIPTS
	/// <summary>
	/// Spawns the VFX described by _VFXData for the entry. A Single type uses one fixed prefab, and
	/// other types pick a prefab by the order of the source's attack element.
	/// </summary>
	void ApplyVFX(AbilityEffect _AbilityEffect, ref VFXData _VFXData)
	{
		if (_VFXData.m_ApplyVFX != ModuleEffect.VFXType.None)
		{
			int _VFXID = 0;

			if (_VFXData.m_ApplyVFX == ModuleEffect.VFXType.Single)
			{
				_VFXID = _VFXData.m_VFXID;
			}
			else
			{
				// Find the ordering
				OrderVFXEntry OrderVFX = GameCoreClient.AbilityManager.GetOrderVFX(_VFXData.m_VFXID);

				if (OrderVFX == null)
				{
					return;
				}

				Order SourceCharacterOrder = Order.None;

				if (_AbilityEffect.m_Source != null)
				{
					// Determine which VFX to spawn by the agents order
					SourceCharacterOrder = CombatData.GetOrderFromElement(_AbilityEffect.AttackElement(_AbilityEffect.m_Source));
				}

				_VFXID = OrderVFX.m_VFXPrefabs[(int)SourceCharacterOrder];
			}

			// An ID of 0 means no VFX is set for this case.
			if (_VFXID == 0)
			{
				return;
			}

			// Hands and Feet use two attach points, HandsAndFeet uses four, and every other attach
			// point uses one. The loop index selects which attach point each instance goes to.
			int NumEffects = _VFXData.m_AttachPoint == VFXAttachPoint.Hands || _VFXData.m_AttachPoint == VFXAttachPoint.Feet ? 2 : (_VFXData.m_AttachPoint == VFXAttachPoint.HandsAndFeet ? 4 : 1);

			// Handlers the entry already holds are cancelled first, so a repeated call replaces
			// the persistent VFX instead of adding to them.
			_AbilityEffect.CancelVFX();

			for (int i = 0; i < NumEffects; i++)
			{
				VFXHandler _VFXHandler = GameCoreClient.PoolInstantiate(_VFXID, true, false) as VFXHandler;

				if (_VFXHandler != null)
				{
					switch (_VFXData.m_AnchorType)
					{
						// The world-anchored cases place the instance at attach point i, add the
						// offset rotated by the anchor character's facing, and reparent it under
						// the instanced root. It then stays in place rather than following anyone.
						case ModuleEffect.VFXAnchorType.WorldAtUserLocation:
							{
								Transform _Transform = m_CharacterBase.VFXAttachmentTransform(_VFXData.m_AttachPoint, i);
								_VFXHandler.transform.position = _Transform.position;
								if (_VFXData.m_ApplyOffset)
								{
									_VFXHandler.transform.position += m_CharacterBase.transform.rotation * _VFXData.m_Offset;
								}

								_VFXHandler.transform.SetParent(GameCoreClient.InstancedObjectRoot, false);
							}
							break;
						case ModuleEffect.VFXAnchorType.WorldAtSourceLocation:
							{
								Transform _Transform = _AbilityEffect.m_Source.VFXAttachmentTransform(_VFXData.m_AttachPoint, i);
								_VFXHandler.transform.position = _Transform.position;
								if (_VFXData.m_ApplyOffset)
								{
									_VFXHandler.transform.position += _AbilityEffect.m_Source.transform.rotation * _VFXData.m_Offset;
								}

								_VFXHandler.transform.SetParent(GameCoreClient.InstancedObjectRoot, true);
							}
							break;
						case ModuleEffect.VFXAnchorType.WorldAtDirectSourceLocation:
							{
								Transform _Transform = _AbilityEffect.m_DirectSource.VFXAttachmentTransform(_VFXData.m_AttachPoint, i);
								_VFXHandler.transform.position = _Transform.position;
								if (_VFXData.m_ApplyOffset)
								{
									_VFXHandler.transform.position += _AbilityEffect.m_DirectSource.transform.rotation * _VFXData.m_Offset;
								}

								_VFXHandler.transform.SetParent(GameCoreClient.InstancedObjectRoot, true);
							}
							break;
						case ModuleEffect.VFXAnchorType.WorldAtOriginLocation:
							_VFXHandler.transform.position = _AbilityEffect.m_OriginPosition;
							if (_VFXData.m_ApplyOffset)
							{
								_VFXHandler.transform.position += _AbilityEffect.m_OriginRotation * _VFXData.m_Offset;
							}

							_VFXHandler.transform.SetParent(GameCoreClient.InstancedObjectRoot, true);
							break;
						case ModuleEffect.VFXAnchorType.WorldAtTargetLocation:
							{
								ControllableCharacterBase TargetLocation = m_CharacterBase.CombatHandler().CurrentTarget();
								if (TargetLocation != null)
								{
									Transform _Transform = TargetLocation.VFXAttachmentTransform(_VFXData.m_AttachPoint, i);
									_VFXHandler.transform.position = _Transform.position;
									if (_VFXData.m_ApplyOffset)
									{
										_VFXHandler.transform.position += TargetLocation.transform.rotation * _VFXData.m_Offset;
									}

									_VFXHandler.transform.SetParent(GameCoreClient.InstancedObjectRoot, true);
								}
								else
								{
									// Without a target there is no position for the VFX, so the
									// instance goes back to its pool and the next steps are skipped.
									_VFXHandler.ForceRepool();
									_VFXHandler = null;
								}
							}
							break;
						// The attach cases parent the instance to the chosen character's attach
						// point and add the offset in local space, so the VFX moves with that
						// character.
						case ModuleEffect.VFXAnchorType.AttachToUser:
							m_CharacterBase.ParentTransformToVFXAttachmentPoint(_VFXHandler, _VFXData.m_AttachPoint, i);
							if (_VFXData.m_ApplyOffset)
							{
								_VFXHandler.transform.localPosition += _VFXData.m_Offset;
							}
							break;
						case ModuleEffect.VFXAnchorType.AttachToSource:
							if (_AbilityEffect.m_Source != null)
							{
								_AbilityEffect.m_Source.ParentTransformToVFXAttachmentPoint(_VFXHandler, _VFXData.m_AttachPoint, i);
								if (_VFXData.m_ApplyOffset)
								{
									_VFXHandler.transform.localPosition += _VFXData.m_Offset;
								}
							}
							else
							{
								_VFXHandler.ForceRepool();
								_VFXHandler = null;
							}
							break;
						case ModuleEffect.VFXAnchorType.AttachToTarget:
							if (m_CharacterBase.CombatHandler().CurrentTarget() != null)
							{
								m_CharacterBase.CombatHandler().CurrentTarget().ParentTransformToVFXAttachmentPoint(_VFXHandler, _VFXData.m_AttachPoint, i);
								if (_VFXData.m_ApplyOffset)
								{
									_VFXHandler.transform.localPosition += _VFXData.m_Offset;
								}
							}
							else
							{
								_VFXHandler.ForceRepool();
								_VFXHandler = null;
							}
							break;
					}

					// Only lasting entries keep their handlers, so CancelVFX can remove them when
					// the entry ends. One-shot VFX are left to run on their own.
					if (_VFXHandler != null)
					{
						if (_AbilityEffect.m_ModuleEffect.m_Duration > 0f || _AbilityEffect.m_ModuleEffect.m_IsInfiniteDuration == true)
						{
							_AbilityEffect.m_VFXHandlers[i] = _VFXHandler;
						}

						// Floor snapping runs after placement, so it works on the final world
						// position.
						if (_VFXData.m_OnFloor)
						{
							_VFXHandler.transform.position = HandleOnFloorFlag(_VFXHandler.transform.position);
						}

						// Aims instances that have a targeter at a second point. With no current
						// target, WorldAtTargetLocation leaves the aim at the zero vector.
						if (_VFXData.m_HasTarget && _VFXHandler.HasTargeter())
						{
							Vector3 TargetAt = Vector3.zero;

							switch (_VFXData.m_TargetAnchorType)
							{
								case ModuleEffect.VFXAnchorType.WorldAtUserLocation:
									{
										Transform _Transform = m_CharacterBase.VFXAttachmentTransform(_VFXData.m_TargetAttachPoint, i);
										TargetAt = _Transform.position;
									}
									break;
								case ModuleEffect.VFXAnchorType.WorldAtDirectSourceLocation:
									{
										Transform _Transform = _AbilityEffect.m_DirectSource.VFXAttachmentTransform(_VFXData.m_TargetAttachPoint, i);
										TargetAt = _Transform.position;
									}
									break;
								case ModuleEffect.VFXAnchorType.WorldAtSourceLocation:
									{
										Transform _Transform = _AbilityEffect.m_Source.VFXAttachmentTransform(_VFXData.m_TargetAttachPoint, i);
										TargetAt = _Transform.position;
									}
									break;
								case ModuleEffect.VFXAnchorType.WorldAtOriginLocation:
									TargetAt = _AbilityEffect.m_OriginPosition;
									break;
								case ModuleEffect.VFXAnchorType.WorldAtTargetLocation:
									{
										ControllableCharacterBase TargetLocation = m_CharacterBase.CombatHandler().CurrentTarget();
										if (TargetLocation != null)
										{
											Transform _Transform = TargetLocation.VFXAttachmentTransform(_VFXData.m_TargetAttachPoint, i);
											TargetAt = _Transform.position;
										}
									}
									break;
							}

							if (_VFXData.m_TargetOnFloor)
							{
								TargetAt = HandleOnFloorFlag(TargetAt);
							}

							_VFXHandler.SetTarget(TargetAt);
						}
					}
				}
			}
		}
	}
	#endregion

	// Apply an ability effect
	bool AddEffect(AbilityEffect _AbilityEffect, ModuleEffect _ModuleEffect, Vector3 OriginPosition, Quaternion OriginRotation, int OverrideStackCount)
	{
		// Returns true only when the entry is stored in m_ActiveEffects; on every false return the
		// caller frees it. The condition is checked with the entry's source and no receiver.
		if (!CheckCondition(_AbilityEffect.m_Source, ref _AbilityEffect.m_ModuleEffect.m_ConditionalData, null, _AbilityEffect))
		{
			return false;
		}

		// A recipient forced by AddTargetedEffect wins over the module effect's own recipient.
		ModuleEffect.RecipientType _RecipientType = ((_AbilityEffect.m_OverrideRecipientType != ModuleEffect.RecipientType.None) ? _AbilityEffect.m_OverrideRecipientType : _ModuleEffect.m_Recipient);

		// Only self-targeted entries are checked for immunity here; other recipients are checked
		// one by one in ProcessEffect.
		if (_RecipientType == ModuleEffect.RecipientType.User)
		{
			if (CheckImmunity(m_CharacterBase, _AbilityEffect))
			{
				return false;
			}
		}

		// Check the stack status
		if (CheckStackStatus(_AbilityEffect) == false)
		{
			// A refused application still queues OnEffectReceived for this character, so
			// receive-triggers fire even when stacks are full.
			m_SecondPhaseAbilityEffectHandler.AddEntry(m_CharacterBase, ModuleEffect.TriggerType.OnEffectReceived, 0f, Element.None, -1, 0, _ModuleEffect.m_ID, _AbilityEffect.GroupTags(), _AbilityEffect.m_ModuleGroup.m_ID);
			return false;
		}

		// Area entries fix their centre at application time from the area anchor. Other entries
		// keep the origin passed in.
		if (_RecipientType == ModuleEffect.RecipientType.Area)
		{
			switch (_ModuleEffect.m_RecipientAreaData.m_AnchorType)
			{
				case ModuleEffect.AnchorType.User:
				case ModuleEffect.AnchorType.WorldAtUserLocation:
					_AbilityEffect.m_OriginPosition = m_CharacterBase.transform.position;
					_AbilityEffect.m_OriginRotation = m_CharacterBase.transform.rotation;
					break;
				case ModuleEffect.AnchorType.WorldAtOriginLocation:
					_AbilityEffect.m_OriginPosition = OriginPosition;
					_AbilityEffect.m_OriginRotation = OriginRotation;
					break;
				case ModuleEffect.AnchorType.Target:
				case ModuleEffect.AnchorType.WorldAtTargetLocation:
					ControllableCharacterBase _Target = m_CharacterBase.CombatHandler().CurrentTarget();
					if (_Target != null)
					{
						_AbilityEffect.m_OriginPosition = _Target.transform.position;
						_AbilityEffect.m_OriginRotation = _Target.transform.rotation;
					}
					break;
			}
		}
		else
		{
			_AbilityEffect.m_OriginPosition = OriginPosition;
			_AbilityEffect.m_OriginRotation = OriginRotation;
		}

		// Anything with a duration, infinite duration, interval ticks or a start delay must be
		// stored. Everything else is a one-shot.
		bool IsTimedEffect = (_ModuleEffect.m_Duration > 0f || _ModuleEffect.m_IsInfiniteDuration || _ModuleEffect.m_TriggerType == ModuleEffect.TriggerType.OnInterval || _ModuleEffect.m_TriggerDelay > 0);
		// One time effects don't need to get stored and can be processed instantly
		if (IsTimedEffect == false)
		{
			PlaySFX(_AbilityEffect);
			ApplyVFX(_AbilityEffect, ref _ModuleEffect.m_VFXData);

			// Processed once with no trigger data. It then returns false so the caller frees the
			// entry at once.
			ProcessEffect(_AbilityEffect, null);
			return false;
		}
		else
		{
			// Check the recipient stack rules
			int Amount = (OverrideStackCount != -1) ? OverrideStackCount : _ModuleEffect.m_StacksToAdd;
			// False means the application merged into stacks that already exist, and that merge
			// already refreshed their duration. Only the add-time sound and VFX play, and the
			// caller frees this duplicate entry.
			if (UpdateStackStatus(_AbilityEffect, Amount) == false)
			{
				// Play any VFX on add
				PlaySFX(_AbilityEffect);
				ApplyVFX(_AbilityEffect, ref _ModuleEffect.m_VFXData);
				return false;
			}

			// Refuses summon entries whose module effect has already reached its pet cap.
			if (IsValidEffect(_AbilityEffect) == true)
			{
				// The delay is scaled by m_DelayScalingData. The effect activates in UpdateEffect
				// once this timer finishes.
				_AbilityEffect.m_Delay.Start(GetDelay(_AbilityEffect), false);
				_AbilityEffect.m_NumUses = 0;
				AddEffectToList(_AbilityEffect);
				return true;
			}
			else
			{
				return false;
			}
		}
	}

	/// <summary>
	/// With IsInterval false, the m_SFXID sound is played and its controller kept on the entry, and
	/// the one-shot sound is played without being kept. With IsInterval true, only the tick sound
	/// plays.
	/// </summary>
	void PlaySFX(AbilityEffect _AbilityEffect, bool IsInterval = false)
	{
		ModuleEffect _ModuleEffect = _AbilityEffect.m_ModuleEffect;

		if (IsInterval == false)
		{
			if (_ModuleEffect.m_SFXID != 0)
			{
				_AbilityEffect.m_SFXController = GameCoreClient.AudioManager.PlaySFX(_ModuleEffect.m_SFXID, m_CharacterBase.transform, false, true, 1f);
			}

			if (_ModuleEffect.m_OneShotSFXID != 0)
			{
				GameCoreClient.AudioManager.PlaySFX(_ModuleEffect.m_OneShotSFXID, m_CharacterBase.transform, false, false, 1f);
			}
		}
		else if (_ModuleEffect.m_TickSFX != 0)
		{
			GameCoreClient.AudioManager.PlaySFX(_ModuleEffect.m_TickSFX, m_CharacterBase.transform, false, false, 1f);
		}
	}

	/// <summary>
	/// A tick only runs when the tick condition holds. The interval flag makes ProcessEffect use
	/// the tick scaling data and skip OnEffectReceived.
	/// </summary>
	void ProcessInterval(AbilityEffect _AbilityEffect, OnTriggerData _OnTriggerData)
	{
		if (CheckCondition(_AbilityEffect.m_Source, ref _AbilityEffect.m_ModuleEffect.m_TickConditionalData, null, _AbilityEffect))
		{
			PlaySFX(_AbilityEffect, true);
			ApplyVFX(_AbilityEffect, ref _AbilityEffect.m_ModuleEffect.m_IntervalVFXData);

			ProcessEffect(_AbilityEffect, _OnTriggerData, true);
		}
	}

	/// <summary>
	/// Returns true when the effect must not land on Character, checked against that character's
	/// own immunities. Either block shows a resisted mark.
	/// </summary>
	bool CheckImmunity(ControllableCharacterBase Character, AbilityEffect _AbilityEffect)
	{
		if (Character.AbilityEffectHandler().IsImmune(_AbilityEffect))
		{
			if ((_AbilityEffect.GroupTags() & ModuleEffectTags.Detrimental) != 0 || (_AbilityEffect.ModuleTags() & ModuleEffectTags.Detrimental) != 0)
			{
				// Resisting a detrimental effect still pulls both sides into combat.
				HandleEnteringCombat(Character, _AbilityEffect.m_Source);
			}

			// Spawn a hit or resisted - Resisted
			GameCoreClient.CombatManager.AddResistedHitMark(Character, _AbilityEffect.m_Source);

			return true;
		}

		// An uninterruptible character resists only groups tagged InterruptImmunity.
		if (Character.CombatHandler().IsUninterruptible() == true)
		{
			if((_AbilityEffect.GroupTags() & ModuleEffectTags.InterruptImmunity) != 0)
			{
				// Spawn a hit or resisted - Resisted
				GameCoreClient.CombatManager.AddResistedHitMark(Character, _AbilityEffect.m_Source);

				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Returns the world position of the chosen bone. A bone not listed, or a missing attach
	/// transform, falls back to the character's root position.
	/// </summary>
	Vector3 SetProjectileStartPosition(ControllableCharacterBase Character, ModuleEffect.ProjectilePointBone Bone)
	{
		Transform _Transform = null;

		switch (Bone)
		{
			case ModuleEffect.ProjectilePointBone.Head:
				_Transform = Character.VFXAttachmentTransform(VFXAttachPoint.Head);
				break;
			case ModuleEffect.ProjectilePointBone.Chest:
				_Transform = Character.VFXAttachmentTransform(VFXAttachPoint.Chest);
				break;
			case ModuleEffect.ProjectilePointBone.LeftHand:
				_Transform = Character.VFXAttachmentTransform(VFXAttachPoint.LeftHand);
				break;
			case ModuleEffect.ProjectilePointBone.RightHand:
				_Transform = Character.VFXAttachmentTransform(VFXAttachPoint.RightHand);
				break;
		}

		if (_Transform != null)
		{
			return _Transform.position;
		}
		else
		{
			return Character.transform.position;
		}
	}

	/// <summary>
	/// Carries out one application or tick of the entry's effect on its resolved recipients. The
	/// use count rises at the end, including when no recipient was found.
	/// </summary>
	void ProcessEffect(AbilityEffect _AbilityEffect, OnTriggerData _OnTriggerData, bool IsInterval = false)
	{
		ModuleEffect _ModuleEffect = _AbilityEffect.m_ModuleEffect;
		// A MaxUseCount of 0 means unlimited uses.
		if (_ModuleEffect.m_MaxUseCount != 0 && _AbilityEffect.m_NumUses >= _ModuleEffect.m_MaxUseCount)
		{
			return;
		}
		
		//
		// Special dummy effect - this is used to process attached on trigger modules.
		if (_ModuleEffect.m_EffectType == ModuleEffect.EffectType.NullEffect)
		{
			// The dummy counts a use, so MaxUseCount can still end an entry that exists only to
			// carry triggers.
			_AbilityEffect.m_NumUses++;
			return;
		}
		
		List<CombatManager.TargetListEntry> TargetList = GameCoreClient.CombatManager.GetNextTargetList();

		ModuleEffect.RecipientType _RecipientType = ((_AbilityEffect.m_OverrideRecipientType != ModuleEffect.RecipientType.None) ? _AbilityEffect.m_OverrideRecipientType : _ModuleEffect.m_Recipient);

		// When fired by a trigger, m_OnTriggerRecipient replaces the normal recipient if it is
		// set.
		if (_OnTriggerData != null && _ModuleEffect.m_OnTriggerRecipient != ModuleEffect.RecipientType.None)
		{
			_RecipientType = _ModuleEffect.m_OnTriggerRecipient;
		}
		
		ControllableCharacterBase _CurrentTarget = m_CharacterBase.CombatHandler().CurrentTarget();
		Vector3 OriginPosition = Vector3.zero;
		// SetTargetList fills or replaces TargetList. It also sets OriginPosition, which
		// knock-back and pull use as their centre.
		SetTargetList(_RecipientType, ref TargetList, _AbilityEffect.m_Source, _CurrentTarget, _ModuleEffect.m_RecipientAreaData, _OnTriggerData, _AbilityEffect, ref OriginPosition);

		switch (_ModuleEffect.m_EffectType)
		{
			case ModuleEffect.EffectType.Damage:
				Element _Element = _AbilityEffect.AttackElement(_AbilityEffect.m_Source);
				DamageHealFlags _DamageHealFlags = _AbilityEffect.GetDamageHealFlags();
				int Count = TargetList.Count;

				for (int i = 0; i < Count; i++)
				{
					if (TargetList[i].m_Character.IsDead() == false)
					{
						// Avoid applying damage to characters that are immune
						if (CheckImmunity(TargetList[i].m_Character, _AbilityEffect) == true)
						{
							continue;
						}

						// OnEffectReceived is queued on the first application only, not on each
						// tick.
						if (IsInterval == false)
						{
							TargetList[i].m_Character.SecondPhaseAbilityEffectHandler().AddEntry(_AbilityEffect.m_Source, ModuleEffect.TriggerType.OnEffectReceived, 0f, Element.None, -1, 0, _ModuleEffect.m_ID, _AbilityEffect.GroupTags(), _AbilityEffect.m_ModuleGroup.m_ID);
						}

						float CalculatedAmount = CalculateEffectAmount(_AbilityEffect, _AbilityEffect.m_Source, _ModuleEffect, TargetList[i].m_Character, IsInterval);

						// Health is read before the hit so the health-threshold triggers can see
						// which thresholds were crossed.
						float fTargetHealth = TargetList[i].m_Character.GetStatsComponent().m_CurrentHealth;

						// A source ability ID of 0 marks damage that has no source ability.
						float DamageDone = TargetList[i].m_Character.ApplyDamage(_AbilityEffect.m_Source, _Element, CalculatedAmount, _DamageHealFlags, _AbilityEffect.m_WeaponIndex, (_AbilityEffect.m_SourceAbility != null ? _AbilityEffect.m_SourceAbility.m_ID : 0));

						if ((_AbilityEffect.GroupTags() & ModuleEffectTags.Detrimental) != 0 || (_AbilityEffect.ModuleTags() & ModuleEffectTags.Detrimental) != 0)
						{
							HandleEnteringCombat(TargetList[i].m_Character, _AbilityEffect.m_Source);
						}

						// Effects can opt out of triggers, for example to stop a damage trigger
						// from feeding itself.
						if (_ModuleEffect.ActivateTriggers())
						{
							// Groups tagged AutoAttack also queue attack triggers. The source's
							// OnAttackDone is skipped when the source ability is a manual attack.
							if ((_AbilityEffect.GroupTags() & ModuleEffectTags.AutoAttack) != 0)
							{
								if (_AbilityEffect.m_Source != null)
								{
									if (_AbilityEffect.m_SourceAbility == null || _AbilityEffect.m_SourceAbility.IsManualAttack() == false)
									{
										_AbilityEffect.m_Source.SecondPhaseAbilityEffectHandler().AddEntry(TargetList[i].m_Character, ModuleEffect.TriggerType.OnAttackDone, DamageDone, _AbilityEffect.AttackElement(_AbilityEffect.m_Source), _AbilityEffect.m_WeaponIndex, 0, 0, 0, -1);
									}
								}

								TargetList[i].m_Character.SecondPhaseAbilityEffectHandler().AddEntry(_AbilityEffect.m_Source, ModuleEffect.TriggerType.OnAttackReceived, DamageDone, _AbilityEffect.AttackElement(_AbilityEffect.m_Source), _AbilityEffect.m_WeaponIndex, 0, 0, 0, -1);
							}

							TargetList[i].m_Character.SecondPhaseAbilityEffectHandler().AddEntry(_AbilityEffect.m_Source, ModuleEffect.TriggerType.OnDamageReceived, DamageDone, _AbilityEffect.AttackElement(_AbilityEffect.m_Source), -1, 0, 0, 0, -1);
							TargetList[i].m_Character.SecondPhaseAbilityEffectHandler().ProcessOnHealthThreshold(_AbilityEffect.m_Source, DamageDone, _AbilityEffect.AttackElement(_AbilityEffect.m_Source), -1, fTargetHealth);

							if (_AbilityEffect.m_Source != null)
							{
								_AbilityEffect.m_Source.SecondPhaseAbilityEffectHandler().AddEntry(TargetList[i].m_Character, ModuleEffect.TriggerType.OnDamageDone, DamageDone, _AbilityEffect.AttackElement(_AbilityEffect.m_Source), _AbilityEffect.m_WeaponIndex, 0, 0, 0, -1);
							}
						}
					}
				}
				break;
			case ModuleEffect.EffectType.Heal:
				int TargetCount = TargetList.Count;

				for (int i = 0; i < TargetCount; i++)
				{
					if (TargetList[i].m_Character.IsDead() == false)
					{
						// Avoid healing characters that are immune
						if (CheckImmunity(TargetList[i].m_Character, _AbilityEffect) == true)
						{
							continue;
						}

						if (IsInterval == false)
						{
							TargetList[i].m_Character.SecondPhaseAbilityEffectHandler().AddEntry(_AbilityEffect.m_Source, ModuleEffect.TriggerType.OnEffectReceived, 0f, Element.None, -1, 0, _ModuleEffect.m_ID, _AbilityEffect.GroupTags(), _AbilityEffect.m_ModuleGroup.m_ID);
						}
						DamageHealFlags _HealDamageHealFlags = _AbilityEffect.GetDamageHealFlags();

						float CalculatedAmount = CalculateEffectAmount(_AbilityEffect, _AbilityEffect.m_Source, _ModuleEffect, TargetList[i].m_Character, IsInterval);

						// The amount is replaced by ApplyHeal's result, and that result is what
						// OnHealReceived reports.
						CalculatedAmount = TargetList[i].m_Character.ApplyHeal(_AbilityEffect.m_Source, CalculatedAmount, _HealDamageHealFlags, _AbilityEffect.AttackElement(_AbilityEffect.m_Source));

						if (_ModuleEffect.ActivateTriggers())
						{
							TargetList[i].m_Character.SecondPhaseAbilityEffectHandler().AddEntry(_AbilityEffect.m_Source, ModuleEffect.TriggerType.OnHealReceived, CalculatedAmount, _AbilityEffect.AttackElement(_AbilityEffect.m_Source), -1, 0, 0, 0, -1);
						}
					}
			}
			break;
			case ModuleEffect.EffectType.Stun:
				for (int i = 0; i < TargetList.Count; i++)
				{
					if (IsInterval == false)
					{
						TargetList[i].m_Character.SecondPhaseAbilityEffectHandler().AddEntry(_AbilityEffect.m_Source, ModuleEffect.TriggerType.OnEffectReceived, 0f, Element.None, -1, 0, _ModuleEffect.m_ID, _AbilityEffect.GroupTags(), _AbilityEffect.m_ModuleGroup.m_ID);
					}

					TargetList[i].m_Character.CombatHandler().InterruptCasting(0f);

					// Each application adds one to the recipient's stun count; CancelEffect takes
					// one away from the entry holder's count.
					TargetList[i].m_Character.GetStatsComponent().ModifyStunCount(1);

					if ((_AbilityEffect.GroupTags() & ModuleEffectTags.Detrimental) != 0 || (_AbilityEffect.ModuleTags() & ModuleEffectTags.Detrimental) != 0)
					{
						HandleEnteringCombat(TargetList[i].m_Character, _AbilityEffect.m_Source);
					}
				}
				break;
			case ModuleEffect.EffectType.Silence:
				for (int i = 0; i < TargetList.Count; i++)
				{
					if (IsInterval == false)
					{
						TargetList[i].m_Character.SecondPhaseAbilityEffectHandler().AddEntry(_AbilityEffect.m_Source, ModuleEffect.TriggerType.OnEffectReceived, 0f, Element.None, -1, 0, _ModuleEffect.m_ID, _AbilityEffect.GroupTags(), _AbilityEffect.m_ModuleGroup.m_ID);
					}

					TargetList[i].m_Character.GetStatsComponent().ModifySilenceCount(1);

					TargetList[i].m_Character.CombatHandler().InterruptCasting(0f);

					if ((_AbilityEffect.GroupTags() & ModuleEffectTags.Detrimental) != 0 || (_AbilityEffect.ModuleTags() & ModuleEffectTags.Detrimental) != 0)
					{
						HandleEnteringCombat(TargetList[i].m_Character, _AbilityEffect.m_Source);
					}
				}
				break;
			case ModuleEffect.EffectType.Interrupt:
				// One amount serves every target and is passed to InterruptCasting; the other
				// effect types interrupt with 0.
				float fAmount = CalculateEffectAmount(_AbilityEffect, _AbilityEffect.m_Source, _ModuleEffect, null, IsInterval);

				for (int i = 0; i < TargetList.Count; i++)
				{
					if (CheckImmunity(TargetList[i].m_Character, _AbilityEffect) == true)
					{
						continue;
					}

					if (IsInterval == false)
					{
						TargetList[i].m_Character.SecondPhaseAbilityEffectHandler().AddEntry(_AbilityEffect.m_Source, ModuleEffect.TriggerType.OnEffectReceived, 0f, Element.None, -1, 0, _ModuleEffect.m_ID, _AbilityEffect.GroupTags(), _AbilityEffect.m_ModuleGroup.m_ID);
					}

					TargetList[i].m_Character.CombatHandler().InterruptCasting(fAmount);

					if ((_AbilityEffect.GroupTags() & ModuleEffectTags.Detrimental) != 0 || (_AbilityEffect.ModuleTags() & ModuleEffectTags.Detrimental) != 0)
					{
						HandleEnteringCombat(TargetList[i].m_Character, _AbilityEffect.m_Source);
					}
				}
				break;
			case ModuleEffect.EffectType.KnockBack:
				// By default the push centre is the point SetTargetList produced: just in front of
				// this character, or the area centre. This flag uses the entry's stored origin
				// instead.
				if(_ModuleEffect.UseOriginPositionForKnockback)
				{
					OriginPosition = _AbilityEffect.m_OriginPosition;
				}

				for (int i = 0; i < TargetList.Count; i++)
				{
					if (CheckImmunity(TargetList[i].m_Character, _AbilityEffect) == true)
					{
						continue;
					}

					if (IsInterval == false)
					{
						TargetList[i].m_Character.SecondPhaseAbilityEffectHandler().AddEntry(_AbilityEffect.m_Source, ModuleEffect.TriggerType.OnEffectReceived, 0f, Element.None, -1, 0, _ModuleEffect.m_ID, _AbilityEffect.GroupTags(), _AbilityEffect.m_ModuleGroup.m_ID);
					}

					TargetList[i].m_Character.CombatHandler().InterruptCasting(0f);
					TargetList[i].m_Character.CharacterController().InitiateKnockBack(OriginPosition, _ModuleEffect.m_PushPullDistance,_AbilityEffect.m_Source, _ModuleEffect.m_ModuleToAdd, _ModuleEffect.m_PushPullModuleNoCollide);

					if ((_AbilityEffect.GroupTags() & ModuleEffectTags.Detrimental) != 0 || (_AbilityEffect.ModuleTags() & ModuleEffectTags.Detrimental) != 0)
					{
						HandleEnteringCombat(TargetList[i].m_Character, _AbilityEffect.m_Source);
					}
				}
				break;
			case ModuleEffect.EffectType.Pull:
				for (int i = 0; i < TargetList.Count; i++)
				{
					if (CheckImmunity(TargetList[i].m_Character, _AbilityEffect) == true)
					{
						continue;
					}

					if (IsInterval == false)
					{
						TargetList[i].m_Character.SecondPhaseAbilityEffectHandler().AddEntry(_AbilityEffect.m_Source, ModuleEffect.TriggerType.OnEffectReceived, 0f, Element.None, -1, 0, _ModuleEffect.m_ID, _AbilityEffect.GroupTags(), _AbilityEffect.m_ModuleGroup.m_ID);
					}

					TargetList[i].m_Character.CombatHandler().InterruptCasting(0f);
					TargetList[i].m_Character.CharacterController().InitiatePull(OriginPosition, _ModuleEffect.m_PullVelocity, _ModuleEffect.m_PushPullDistance, _AbilityEffect.m_Source, _ModuleEffect.m_ModuleToAdd, _ModuleEffect.m_PushPullModuleNoCollide, _ModuleEffect.m_MinPullAnchorDelta, _ModuleEffect.m_SubtractWeaponRange, _ModuleEffect.m_ApplyPullYVelocty);

					if ((_AbilityEffect.GroupTags() & ModuleEffectTags.Detrimental) != 0 || (_AbilityEffect.ModuleTags() & ModuleEffectTags.Detrimental) != 0)
					{
						HandleEnteringCombat(TargetList[i].m_Character, _AbilityEffect.m_Source);
					}
				}
				break;
			case ModuleEffect.EffectType.AddModule:
				// Amount in this instance is how many of the modules to add
				int TargetModuleToAddCount = (int)CalculateEffectAmount(_AbilityEffect, _AbilityEffect.m_Source, _ModuleEffect, null, IsInterval);
				for (int i = 0; i < TargetList.Count; i++)
				{
					for (int a = 0; a < TargetModuleToAddCount; a++)
					{
						TargetList[i].m_Character.AbilityEffectHandler().AddModuleExternal(_AbilityEffect.m_SourceAbility, _AbilityEffect.m_Source, _AbilityEffect.m_OriginPosition, _AbilityEffect.m_OriginRotation, _ModuleEffect.m_ModuleToAdd, m_CharacterBase);
					}
				}
				break;
			case ModuleEffect.EffectType.SummonPet:
				// Truncated to a whole number of pets; the spawn point comes from the summon
				// anchor.
				int NumPets = (int)CalculateEffectAmount(_AbilityEffect, _AbilityEffect.m_Source, _ModuleEffect, null, IsInterval);
				Vector3 Origin = Vector3.zero;
				Quaternion Rotation = Quaternion.identity;
				SetAnchorOriginAndRotation(_AbilityEffect, _ModuleEffect.m_SummonPetData.m_AnchorType, out Origin, out Rotation);

				for (int i = 0; i < TargetList.Count; i++)
				{
					PetList _PetList;
					if (m_ActivePetsByAbilityEffect.TryGetValue(_AbilityEffect, out _PetList) == false)
					{
						_PetList = m_AbilityManager.AllocatePetList();
						m_ActivePetsByAbilityEffect.Add(_AbilityEffect, _PetList);
					}

					PetList _PetListByModuleEffect;
					if (m_ActivePetsByModuleEffect.TryGetValue(_ModuleEffect, out _PetListByModuleEffect) == false)
					{
						_PetListByModuleEffect = m_AbilityManager.AllocatePetList();
						m_ActivePetsByModuleEffect.Add(_ModuleEffect, _PetListByModuleEffect);
					}

					for (int a = 0; a < NumPets; a++)
					{
						// The cap counts pets from all entries of this module effect. With
						// m_MaxAllowed 3, two pets alive and NumPets 2, only one more pet is
						// spawned.
						if (_PetListByModuleEffect.m_Pets.Count < _ModuleEffect.m_SummonPetData.m_MaxAllowed)
						{
							PetControl _PetControl = GameCore.CharacterDatabase.InstantiatePet(_ModuleEffect.m_SummonPetData.m_CharacterID, m_CharacterBase, Origin, _ModuleEffect.m_SummonPetData.m_Radius);
							if (_PetControl != null)
							{
								_PetList.m_Pets.Add(_PetControl);
								_PetListByModuleEffect.m_Pets.Add(_PetControl);
							}
							else
							{
								Debug.LogError("Can't find Pet ID " + _ModuleEffect.m_SummonPetData.m_CharacterID + ". This is bad, please fix!");
							}
						}
					}

					// Lists left empty are freed at once, so the maps hold only lists that contain
					// pets.
					if (_PetList.m_Pets.Count == 0)
					{
						m_ActivePetsByAbilityEffect.Remove(_AbilityEffect);
						m_AbilityManager.FreePetList(_PetList);
					}

					if (_PetListByModuleEffect.m_Pets.Count == 0)
					{
						m_ActivePetsByModuleEffect.Remove(_ModuleEffect);
						m_AbilityManager.FreePetList(_PetListByModuleEffect);
					}
				}
				break;
			case ModuleEffect.EffectType.RemoveEffect:
				// Truncated to a whole count; 0 removes every matching entry in full.
				int RemoveCOunt = (int)CalculateEffectAmount(_AbilityEffect, _AbilityEffect.m_Source, _ModuleEffect, null, IsInterval);

				for (int i = 0; i < TargetList.Count; i++)
				{
					if (CheckImmunity(TargetList[i].m_Character, _AbilityEffect) == true)
					{
						continue;
					}

					if (IsInterval == false)
					{
						TargetList[i].m_Character.SecondPhaseAbilityEffectHandler().AddEntry(_AbilityEffect.m_Source, ModuleEffect.TriggerType.OnEffectReceived, 0f, Element.None, -1, 0, _ModuleEffect.m_ID, _AbilityEffect.GroupTags(), _AbilityEffect.m_ModuleGroup.m_ID);
					}

					TargetList[i].m_Character.AbilityEffectHandler().HandleRemoveEffectEffect(_ModuleEffect.m_ImmunityOrRemoveType, _ModuleEffect.m_ImmunityOrRemoveValue, RemoveCOunt);

					if ((_AbilityEffect.GroupTags() & ModuleEffectTags.Detrimental) != 0 || (_AbilityEffect.ModuleTags() & ModuleEffectTags.Detrimental) != 0)
					{
						HandleEnteringCombat(TargetList[i].m_Character, _AbilityEffect.m_Source);
					}
				}
				break;
			case ModuleEffect.EffectType.ModifyStatMultiplicative:
				float Amount = CalculateEffectAmount(_AbilityEffect, _AbilityEffect.m_Source, _ModuleEffect, null, IsInterval);
				// The value is stored on the entry before registering, so the stats component can
				// read it from the entry.
				_AbilityEffect.m_ValueApplied = Amount;
				for (int i = 0; i < TargetList.Count; i++)
				{
					if (IsInterval == false)
					{
						TargetList[i].m_Character.SecondPhaseAbilityEffectHandler().AddEntry(_AbilityEffect.m_Source, ModuleEffect.TriggerType.OnEffectReceived, 0f, Element.None, -1, 0, _ModuleEffect.m_ID, _AbilityEffect.GroupTags(), _AbilityEffect.m_ModuleGroup.m_ID);
					}

					TargetList[i].m_Character.GetStatsComponent().RegisterMultiplicativeStatModifier(_AbilityEffect);

					if ((_AbilityEffect.GroupTags() & ModuleEffectTags.Detrimental) != 0 || (_AbilityEffect.ModuleTags() & ModuleEffectTags.Detrimental) != 0)
					{
						HandleEnteringCombat(TargetList[i].m_Character, _AbilityEffect.m_Source);
					}
				}
				break;
			case ModuleEffect.EffectType.ModifyStatAdditive:
				float Modifier = CalculateEffectAmount(_AbilityEffect, _AbilityEffect.m_Source, _ModuleEffect, null, IsInterval);
				// m_ValueApplied keeps the exact amount added, so CancelEffect and
				// RecalculateStatModifier can take it back off later.
				_AbilityEffect.m_ValueApplied = Modifier;
				StatsComponent.Stat _Stat = _ModuleEffect.m_StatToModify;
				for (int i = 0; i < TargetList.Count; i++)
				{
					if (IsInterval == false)
					{
						TargetList[i].m_Character.SecondPhaseAbilityEffectHandler().AddEntry(_AbilityEffect.m_Source, ModuleEffect.TriggerType.OnEffectReceived, 0f, Element.None, -1, 0, _ModuleEffect.m_ID, _AbilityEffect.GroupTags(), _AbilityEffect.m_ModuleGroup.m_ID);
					}

					// Health and Resource change the maximum through the stats component; other
					// stats go into the additive ability stats. The current stats are recalculated
					// either way.
					if (_Stat == StatsComponent.Stat.Health || _Stat == StatsComponent.Stat.Resource)
					{
						TargetList[i].m_Character.GetStatsComponent().ModifyAndSetMaxHealthOrResource(_Stat, Modifier);
					}
					else
					{
						TargetList[i].m_Character.GetStatsComponent().m_CurrentAdditiveAbilityStats.AddValue(_Stat, Modifier);
					}
					TargetList[i].m_Character.GetStatsComponent().CalculateCurrentStats();

					if ((_AbilityEffect.GroupTags() & ModuleEffectTags.Detrimental) != 0 || (_AbilityEffect.ModuleTags() & ModuleEffectTags.Detrimental) != 0)
					{
						HandleEnteringCombat(TargetList[i].m_Character, _AbilityEffect.m_Source);
					}
				}
				break;
			case ModuleEffect.EffectType.Shield:
				float fShieldAmount = CalculateEffectAmount(_AbilityEffect, _AbilityEffect.m_Source, _ModuleEffect, null, IsInterval);
				for (int i = 0; i < TargetList.Count; i++)
				{
					if (IsInterval == false)
					{
						TargetList[i].m_Character.SecondPhaseAbilityEffectHandler().AddEntry(_AbilityEffect.m_Source, ModuleEffect.TriggerType.OnEffectReceived, 0f, Element.None, -1, 0, _ModuleEffect.m_ID, _AbilityEffect.GroupTags(), _AbilityEffect.m_ModuleGroup.m_ID);
					}

					TargetList[i].m_Character.GetStatsComponent().RegisterShield(_AbilityEffect, fShieldAmount);
				}
				break;
			case ModuleEffect.EffectType.ModifyResource:
				float fResourceChange = CalculateEffectAmount(_AbilityEffect, _AbilityEffect.m_Source, _ModuleEffect, null, IsInterval);
				for (int i = 0; i < TargetList.Count; i++)
				{
					if (IsInterval == false)
					{
						TargetList[i].m_Character.SecondPhaseAbilityEffectHandler().AddEntry(_AbilityEffect.m_Source, ModuleEffect.TriggerType.OnEffectReceived, 0f, Element.None, -1, 0, _ModuleEffect.m_ID, _AbilityEffect.GroupTags(), _AbilityEffect.m_ModuleGroup.m_ID);
					}

					TargetList[i].m_Character.GetStatsComponent().ModifyResource(fResourceChange);

					if ((_AbilityEffect.GroupTags() & ModuleEffectTags.Detrimental) != 0 || (_AbilityEffect.ModuleTags() & ModuleEffectTags.Detrimental) != 0)
					{
						HandleEnteringCombat(TargetList[i].m_Character, _AbilityEffect.m_Source);
					}
				}
				break;
			// Only player characters gain XP, and the target list is not used.
			case ModuleEffect.EffectType.AddXP:
				PlayerBase PB = m_CharacterBase as PlayerBase;
				if(PB != null)
				{
					float Amount2 = CalculateEffectAmount(_AbilityEffect, _AbilityEffect.m_Source, _ModuleEffect, null, IsInterval);
					PB.GetPlayerState().AddCombatPickupXP(Amount2);
				}
				break;
			case ModuleEffect.EffectType.CreateProjectile:
				// A missing projectile ends the switch, and the use is still counted.
				Projectile _Projectile = GameCoreClient.ProjectileDatabase.GetProjectile(_ModuleEffect.m_ProjectileData.m_ProjectileID);

				if(_Projectile == null)
				{
					break;
				}

				Vector3 From = Vector3.zero;
				Vector3 To = Vector3.zero;
				Quaternion FromRotation = Quaternion.identity;
				Quaternion ToRotation = Quaternion.identity;
				ControllableCharacterBase ToTarget = null;

				switch(_ModuleEffect.m_ProjectileData.m_From.m_TargetPoint)
				{
					case ModuleEffect.ProjectilePoint.Origin:
						From = _AbilityEffect.m_OriginPosition;
						FromRotation = _AbilityEffect.m_OriginRotation;
						break;
					case ModuleEffect.ProjectilePoint.User:
						From = SetProjectileStartPosition(m_CharacterBase, _ModuleEffect.m_ProjectileData.m_From.m_Bone);
						FromRotation = m_CharacterBase.transform.rotation;
						break;
					case ModuleEffect.ProjectilePoint.Source:
						From = SetProjectileStartPosition(_AbilityEffect.m_Source, _ModuleEffect.m_ProjectileData.m_From.m_Bone);
						FromRotation = _AbilityEffect.m_Source.transform.rotation;
						break;
					case ModuleEffect.ProjectilePoint.Target:
						ControllableCharacterBase _Target = m_CharacterBase.CombatHandler().CurrentTarget();
						if(_Target == null)
						{
							// With no target the method returns before the use is counted.
							return;
						}
						From = SetProjectileStartPosition(_Target, _ModuleEffect.m_ProjectileData.m_From.m_Bone);
						FromRotation = _Target.transform.rotation;
						break;
					case ModuleEffect.ProjectilePoint.CasterOrRecipient:
						From = SetProjectileStartPosition(_OnTriggerData.m_CasterOrRecipient, _ModuleEffect.m_ProjectileData.m_From.m_Bone);
						FromRotation = _OnTriggerData.m_CasterOrRecipient.transform.rotation;
						break;
					// With a jetpack equipped the muzzle at index 2 is used; otherwise index 0,
					// falling back to index 1. With none of these, the method returns without
					// counting a use.
					case ModuleEffect.ProjectilePoint.Muzzle:
						{
							Transform _ActiveTransform = null;
							if(m_CharacterBase.IsJetpackEquipped())
							{
								_ActiveTransform = m_CharacterBase.CombatHandler().AutoAttackHandler().MuzzleTransform(2);
							}
							else
							{
								_ActiveTransform = m_CharacterBase.CombatHandler().AutoAttackHandler().MuzzleTransform(0);
								if(_ActiveTransform == null)
								{
									_ActiveTransform = m_CharacterBase.CombatHandler().AutoAttackHandler().MuzzleTransform(1);
								}
							}
							if(_ActiveTransform == null)
							{
								return;
							}
							From = _ActiveTransform.position;
							FromRotation = _ActiveTransform.rotation;
						}
						break;
				}

				if (_ModuleEffect.m_ProjectileData.m_From.m_RandomPoint)
				{
					From = From + FindRandomOffsetForProjectile(FromRotation, _ModuleEffect.m_ProjectileData.m_From);
				}

				// One projectile, unless an area destination launches one per target found.
				int ToCount = 1;

				switch (_ModuleEffect.m_ProjectileData.m_To.m_TargetPoint)
				{
					case ModuleEffect.ProjectilePoint.Origin:
						To = _AbilityEffect.m_OriginPosition;
						ToRotation = _AbilityEffect.m_OriginRotation;
						break;
					case ModuleEffect.ProjectilePoint.User:
						// Aims 1.5 units above this character's root.
						To = m_CharacterBase.transform.position + Vector3.up * 1.5f;
						ToRotation = m_CharacterBase.transform.rotation;
						break;
					case ModuleEffect.ProjectilePoint.Source:
						ToTarget = _AbilityEffect.m_Source;
						ToRotation = _AbilityEffect.m_Source.transform.rotation;
						break;
					case ModuleEffect.ProjectilePoint.Target:
						ToTarget = m_CharacterBase.CombatHandler().CurrentTarget();
						if (ToTarget == null)
						{
							return;
						}
						ToRotation = ToTarget.transform.rotation;
						break;
					case ModuleEffect.ProjectilePoint.CasterOrRecipient:
						ToTarget = _OnTriggerData.m_CasterOrRecipient;
						ToRotation = _OnTriggerData.m_CasterOrRecipient.transform.rotation;
						break;
					case ModuleEffect.ProjectilePoint.Area:
						// User and Target anchors move the entry's origin before the area query.
						// Other anchors keep the origin the entry already has.
						if (_ModuleEffect.m_ProjectileData.m_To.m_AreaData.m_AnchorType == ModuleEffect.AnchorType.User)
						{
							_AbilityEffect.m_OriginPosition = m_CharacterBase.transform.position;
							_AbilityEffect.m_OriginRotation = m_CharacterBase.transform.rotation;
						}
						else if (_ModuleEffect.m_ProjectileData.m_To.m_AreaData.m_AnchorType == ModuleEffect.AnchorType.Target)
						{
							if (_CurrentTarget == null)
							{
								return;
							}

							_AbilityEffect.m_OriginPosition = _CurrentTarget.transform.position;
							_AbilityEffect.m_OriginRotation = _CurrentTarget.transform.rotation;
						}

						bool GetAllies = false;
						SetCharactersToIgnore(_ModuleEffect.m_ProjectileData.m_To.m_AreaData.m_TargetFilterType, _ModuleEffect.m_ProjectileData.m_To.m_AreaData.m_AnchorType, _CurrentTarget, _AbilityEffect.m_Source, _ModuleEffect.m_ProjectileData.m_To.m_AreaData.m_IncludeAnchor, ref GetAllies);
						TargetList = GameCoreClient.CombatManager.GetTargetsInArea(m_CharacterBase, m_CharactersToIgnore, _AbilityEffect.m_OriginPosition, _AbilityEffect.m_OriginRotation, _ModuleEffect.m_ProjectileData.m_To.m_AreaData, GetAllies, _ModuleEffect.m_ProjectileData.m_To.m_AreaData.m_MaxTargets, _ModuleEffect.m_ProjectileData.m_To.m_AreaData.m_SelectionType);
						ToCount = TargetList.Count;
						break;
				}
				for (int i = 0; i < ToCount; i++)
				{
					if (_ModuleEffect.m_ProjectileData.m_To.m_TargetPoint == ModuleEffect.ProjectilePoint.Area)
					{
						ToTarget = TargetList[i].m_Character;
						ToRotation = ToTarget.transform.rotation;
					}
					// A random destination is taken around the target's position, and the target
					// is then cleared, so the projectile flies to a point instead of homing.
					if (_ModuleEffect.m_ProjectileData.m_To.m_RandomPoint)
					{
						if (ToTarget != null)
						{
							To = ToTarget.transform.position;
						}
						To = To + FindRandomOffsetForProjectile(ToRotation, _ModuleEffect.m_ProjectileData.m_To);
						ToTarget = null;
					}
					if (ToTarget == null)
					{
						// Point destinations are snapped to the floor, probing from one unit above
						// the point.
						To = To.WithY(Framework.PhysicsUtil.GetFloorHeight(To + Vector3.up, Layers.TerrainMask, 100f, -1f));
					}
					ProjectileHandler.Launch(_ModuleEffect.m_ProjectileData.m_ProjectileID, _AbilityEffect.m_Source, From, FromRotation, ToTarget, To, _ModuleEffect.m_ProjectileData.m_ModuleID, -1, (_AbilityEffect.m_SourceAbility != null ? _AbilityEffect.m_SourceAbility.m_ID : 0));
				}
				break;
			case ModuleEffect.EffectType.ReduceCooldown:
				float AmountToReduce = CalculateEffectAmount(_AbilityEffect, _AbilityEffect.m_Source, _ModuleEffect, null, IsInterval);
				for (int i = 0; i < TargetList.Count; i++)
				{
					if (IsInterval == false)
					{
						TargetList[i].m_Character.SecondPhaseAbilityEffectHandler().AddEntry(_AbilityEffect.m_Source, ModuleEffect.TriggerType.OnEffectReceived, 0f, Element.None, -1, 0, _ModuleEffect.m_ID, _AbilityEffect.GroupTags(), _AbilityEffect.m_ModuleGroup.m_ID);
					}

					// A nonzero ability ID reduces only that ability's cooldown. Otherwise all
					// cooldowns are reduced, and the source ability's ID, or -1, is passed along.
					// The Percentage value type marks the amount as a percentage.
					if (_ModuleEffect.m_StatModOrReduceCooldownAbilityID != 0)
					{
						TargetList[i].m_Character.CombatHandler().ReduceAbilityCooldown(AmountToReduce, _ModuleEffect.m_ValueType == ModuleEffect.ValueType.Percentage, _ModuleEffect.m_StatModOrReduceCooldownAbilityID);
					}
					else
					{
						TargetList[i].m_Character.CombatHandler().ReduceAllCooldowns(AmountToReduce, _ModuleEffect.m_ValueType == ModuleEffect.ValueType.Percentage, (_AbilityEffect.m_SourceAbility != null ? _AbilityEffect.m_SourceAbility.m_ID : -1));
					}
				}
				break;
			case ModuleEffect.EffectType.CreateObject:
				// Truncated to a whole count. The spawn point defaults to this character and falls
				// back to it when the chosen anchor character is missing.
				int ObjectsToCreate = (int)CalculateEffectAmount(_AbilityEffect, _AbilityEffect.m_Source, _ModuleEffect, null, IsInterval);
				Vector3 ObjectCreatePos = m_CharacterBase.transform.position;
				Quaternion ObjectCreateRot = m_CharacterBase.transform.rotation;

				switch(_ModuleEffect.m_CreateObjectInfo.m_SpawnLocation)
				{
					case CreateObjectInfo.SpawnLocation.WorldAtOriginLocation:
						ObjectCreatePos = _AbilityEffect.m_OriginPosition;
						ObjectCreateRot = _AbilityEffect.m_OriginRotation;
						break;
					case CreateObjectInfo.SpawnLocation.WorldAtTargetLocation:
						if(_CurrentTarget != null)
						{
							ObjectCreatePos = _CurrentTarget.transform.position;
							ObjectCreateRot = _CurrentTarget.transform.rotation;
						}
						break;
					case CreateObjectInfo.SpawnLocation.WorldAtSourceLocation:
						if(_AbilityEffect.m_Source != null)
						{
							ObjectCreatePos = _AbilityEffect.m_Source.transform.position;
							ObjectCreateRot = _AbilityEffect.m_Source.transform.rotation;
						}
						break;
				}

				GameCoreClient.ModuleEffectObjectManager.CreateObject(_ModuleEffect.m_CreateObjectInfo, _AbilityEffect.m_SourceAbility, _AbilityEffect.m_Source, ObjectCreatePos, ObjectCreateRot, ObjectsToCreate);
				break;
			case ModuleEffect.EffectType.SpawnNPC:
				IImportantItem _ImportantItem = ImportantItem.Find(_ModuleEffect.m_NPCToSpawn);
				if(_ImportantItem != null)
				{
					_ImportantItem.OnActivate();
				}
				break;
			case ModuleEffect.EffectType.UseAbility:
				for(int i = 0; i < TargetList.Count; i++)
				{
					TargetList[i].m_Character.CombatHandler().SetQueuedModuleAbility(_ModuleEffect.m_ModuleToAdd);
				}
				break;
			case ModuleEffect.EffectType.CameraShake:
				Vector3 Position;
				Quaternion ShakeRotation;
				SetAnchorOriginAndRotation(_AbilityEffect, _ModuleEffect.m_CameraShakeAnchor, out Position, out ShakeRotation);
				// m_ModuleToAdd supplies the shake's ID here, not a module.
				GameCoreClient.EffectsManager.AddCameraShake(Position, _ModuleEffect.m_ModuleToAdd);
				break;
			case ModuleEffect.EffectType.Taunt:
				{
					for (int i = 0; i < TargetList.Count; i++)
					{
						TargetList[i].m_Character.CombatHandler().SetTauntTarget(_AbilityEffect.m_Source);
					}
				}
				break;
			case ModuleEffect.EffectType.RemoveAllCreatedObjects:
				for (int i = 0; i < TargetList.Count; i++)
				{
					GameCoreClient.ModuleEffectObjectManager.RemoveAllObjectsFromSource(TargetList[i].m_Character, _ModuleEffect.m_ApplyExpireModules);
				}
				break;
			case ModuleEffect.EffectType.PlayToyAudio:
				if (GameCoreClient.PlayerStateClient != null)
				{
					if (_ModuleEffect.m_ModuleToAdd != 0)
					{
						// Play Toy Audio
						GameCoreClient.PlayerStateClient.PlayToyAudio(_ModuleEffect.m_ModuleToAdd);
					}
				}
				break;
			case ModuleEffect.EffectType.RunGraph:
				if(ControlFlowTaskManagerClient.Instance != null)
				{
					if (_ModuleEffect.m_ModuleToAdd != 0)
					{
						ControlFlowTaskManagerClient.Instance.CreateAutonomousTask(_ModuleEffect.m_ModuleToAdd);
					}
				}
				break;
		}

		// Counted for every application, including ones that found no targets.
		_AbilityEffect.m_NumUses++;
	}

	/// <summary>
	/// Picks the character whose stats feed a value type. Any other selector returns null, and the
	/// callers then use 0.
	/// </summary>
	ControllableCharacterBase GetCharacterForValueFrom(ControllableCharacterBase Source, ConditionalData.Target Target, ControllableCharacterBase Receiver)
	{
		switch (Target)
		{
			case ConditionalData.Target.User:
				return m_CharacterBase;
			case ConditionalData.Target.Target:
				ControllableCharacterBase _Target = m_CharacterBase.CombatHandler().CurrentTarget();
				return _Target;
			case ConditionalData.Target.Source:
				return Source;
			case ConditionalData.Target.Receiver:
				return Receiver;
		}
		return null;
	}

	/// <summary>
	/// Works out the raw amount from the value type, then multiplies it by the scaling factor.
	/// Pinned amounts replace the raw amount, and entries with a forced recipient skip scaling on
	/// their first application.
	/// </summary>
	public float CalculateEffectAmount(AbilityEffect _AbilityEffect, ControllableCharacterBase Source, ModuleEffect _ModuleEffect, ControllableCharacterBase Receiver, bool IsInterval)
	{
		float Amount = 0f;

		// Pinned Amounts are used by the likes of attached modules. The reason for this is so they can grab the already scaled amount
		if (_AbilityEffect != null && _AbilityEffect.m_UseOverrideAmount == true)
		{
			Amount = _AbilityEffect.m_OverrideAmount;
		}
		else
		{
			switch (_ModuleEffect.m_ValueType)
			{
				case ModuleEffect.ValueType.FixedValue:
				default:
					Amount = _ModuleEffect.m_Value;
					break;
				case ModuleEffect.ValueType.Percentage:
					Amount = _ModuleEffect.m_Value.Percent();
					break;
				case ModuleEffect.ValueType.PercentageOfMaxHealth:
					ControllableCharacterBase _Character = GetCharacterForValueFrom(Source, _ModuleEffect.m_ValueFrom, Receiver);
					// The result is never below 1 when a character exists, so 0.4 becomes 1. With
					// no character the amount is 0.
					Amount = ((_Character != null) ? Mathf.Max(_ModuleEffect.m_Value.Percent() * _Character.GetStatsComponent().MaxHealth(), 1f) : 0f);
					break;
				case ModuleEffect.ValueType.PercentageOfCurrentHealth:
					ControllableCharacterBase _Character2 = GetCharacterForValueFrom(Source, _ModuleEffect.m_ValueFrom, Receiver);
					Amount = ((_Character2 != null) ? Mathf.Max(_ModuleEffect.m_Value.Percent() * _Character2.GetStatsComponent().m_CurrentHealth, 1f) : 0f);
					break;
				case ModuleEffect.ValueType.PercentageOfDPS:
					ControllableCharacterBase _Character3 = GetCharacterForValueFrom(Source, _ModuleEffect.m_ValueFrom, Receiver);
					Amount = ((_Character3 != null) ? (_ModuleEffect.m_Value.Percent() * _Character3.GetStatsComponent().m_CurrentStats.Value(StatsComponent.Stat.DPS)) : 0f);
					// shield items give it an additional bonus
					if(_Character3 != null && _Character3.CharacterAttachmentHandler().NumShieldsEquipped() > 0)
					{
						// Equipping a shield raises the amount by a quarter, so 40 becomes 50.
						Amount *= 1.25f;
					}
					break;
				case ModuleEffect.ValueType.PercentageOfScaledDPS:
					if(Source != null && _AbilityEffect != null)
					{
						Amount = _ModuleEffect.m_Value.Percent() * Source.GetStatsComponent().m_CurrentStats.Value(StatsComponent.Stat.DPS);

						// Check whether this also holds a weapon. This is used mainly for guns/melee attacks when
						// determining the weapon scaling factor to ensure the same dps value is obtained.
						int WeaponIndex = _AbilityEffect.m_WeaponIndex;
						if(WeaponIndex != -1)
						{
							// The amount is divided by the weapon's attack rate: a rate of 0.5
							// doubles it, and a rate of 2 halves it.
							Amount = Amount * (1f / Source.CombatHandler().AttackRate(WeaponIndex));
						}

						// shield items give it an additional bonus
						if(Source.CharacterAttachmentHandler().NumShieldsEquipped() > 0)
						{
							Amount *= 1.25f;
						}
					}
					break;
				case ModuleEffect.ValueType.PercentageOfCurrentResource:
					Amount = ((Source != null) ? (_ModuleEffect.m_Value.Percent() * Source.GetStatsComponent().m_CurrentResource) : 0f);
					break;
				case ModuleEffect.ValueType.PercentageOfMaxResource:
					Amount = ((Source != null) ? (_ModuleEffect.m_Value.Percent() * Source.GetStatsComponent().MaxResource()) : 0f);
					break;
				case ModuleEffect.ValueType.AOE_DamageStat:
					Amount = m_AoEDamageStatDamage;
					break;
			}
		}

		
		// when the pinned amount is put on, dont process scaling
		if (_AbilityEffect != null && _AbilityEffect.m_OverrideRecipientType != ModuleEffect.RecipientType.None && IsInterval == false)
		{
			// Every entry with a forced recipient takes this path, pinned or not. A
			// ModifyStatMultiplicative entry from AddTargetedEffect therefore gets its raw
			// value-type amount unscaled on first application; its ticks are still scaled.
			return Amount;
		}

		float ScalingMultiplier = 1f;

		Vector3 ScalePos;
		Quaternion ScaleRot;
		// Ticks scale by m_TickScalingData and first applications by m_ScalingData, so the two can
		// grow with different counts.
		if (IsInterval == false)
		{
			SetScalingAnchorOriginAndRotation(_AbilityEffect, ref _ModuleEffect.m_ScalingData, out ScalePos, out ScaleRot);
			ScalingMultiplier = HandleScaling(ScalePos, ScaleRot, ref _ModuleEffect.m_ScalingData, Source, Receiver, -1);
		}
		else
		{
			SetScalingAnchorOriginAndRotation(_AbilityEffect, ref _ModuleEffect.m_TickScalingData, out ScalePos, out ScaleRot);
			ScalingMultiplier = HandleScaling(ScalePos, ScaleRot, ref _ModuleEffect.m_TickScalingData, Source, Receiver, -1);
		}

		// For example, an amount of 20 with a scaling factor of 1.5 gives 30.
		return Amount * ScalingMultiplier;
	}

	/// <summary>
	/// Starts at this character's position and rotation, which covers User and WorldAtUserLocation.
	/// The origin anchor needs an entry, and the target anchors keep this character's values when
	/// there is no current target.
	/// </summary>
	void SetAnchorOriginAndRotation(AbilityEffect _AbilityEffect, ModuleEffect.AnchorType Anchor, out Vector3 Origin, out Quaternion Rotation)
	{
		Origin = m_CharacterBase.transform.position;
		Rotation = m_CharacterBase.transform.rotation;

		switch (Anchor)
		{
			case ModuleEffect.AnchorType.WorldAtOriginLocation:
				if(_AbilityEffect == null)
				{
					Debug.LogError("Trying to set anchor AbilityEffect is null!");
					return;
				}
				Origin = _AbilityEffect.m_OriginPosition;
				Rotation = _AbilityEffect.m_OriginRotation;
				break;
			case ModuleEffect.AnchorType.Target:
			case ModuleEffect.AnchorType.WorldAtTargetLocation:
				ControllableCharacterBase _Target = m_CharacterBase.CombatHandler().CurrentTarget();
				if (_Target != null)
				{
					Origin = _Target.transform.position;
					Rotation = _Target.transform.rotation;
				}
				break;
		}
	}

	/// <summary>
	/// Only EnemiesInArea reads the position, so the area anchor matters only for that scale type;
	/// every other type gets this character's position.
	/// </summary>
	void SetScalingAnchorOriginAndRotation(AbilityEffect _AbilityEffect, ref ScalingData _ScalingData, out Vector3 Origin, out Quaternion Rotation)
	{
		if (_ScalingData.m_ScaleBy == ScalingData.ScaleBy.EnemiesInArea)
		{
			SetAnchorOriginAndRotation(_AbilityEffect, _ScalingData.m_AreaData.m_AnchorType, out Origin, out Rotation);
		}
		else
		{
			SetAnchorOriginAndRotation(_AbilityEffect, ModuleEffect.AnchorType.User, out Origin, out Rotation);
		}
	}

	void SetConditionAnchorOriginAndRotation(AbilityEffect _AbilityEffect, ref ConditionalData _ConditionalData, out Vector3 Origin, out Quaternion Rotation)
	{
		if (_ConditionalData.m_Condition == ConditionalData.Condition.Area)
		{
			SetAnchorOriginAndRotation(_AbilityEffect, _ConditionalData.m_AreaData.m_AnchorType, out Origin, out Rotation);
		}
		else
		{
			SetAnchorOriginAndRotation(_AbilityEffect, ModuleEffect.AnchorType.User, out Origin, out Rotation);
		}
	}

	/// <summary>
	/// Picks a distance from the min-max range and a yaw within half the angle range on either side
	/// of the rotation's yaw. For example, a 90 degree range gives ±45 degrees. Pitch and roll are
	/// dropped, so the offset is always level.
	/// </summary>
	Vector3 FindRandomOffsetForProjectile(Quaternion Rotation, ProjectileTargetData _ProjectileTargetData)
	{
		float Distance = _ProjectileTargetData.m_MinMaxDistance.GetRandomFloatValue();
		float FacingAngle = Rotation.eulerAngles.y + RandomNumber.Range(-_ProjectileTargetData.m_AngleRange * 0.5f, _ProjectileTargetData.m_AngleRange * 0.5f);
		Quaternion RandomRot = Quaternion.Euler(0, FacingAngle, 0);
		return RandomRot * (Vector3.forward * Distance);
	}

	/// <summary>
	/// Reverses the lasting changes that ProcessEffect made for this entry on this character.
	/// Effect types not listed have nothing to undo.
	/// </summary>
	void CancelEffect(AbilityEffect _AbilityEffect)
	{
		ModuleEffect _ModuleEffect = _AbilityEffect.m_ModuleEffect;

		switch (_AbilityEffect.m_ModuleEffect.m_EffectType)
		{
			case ModuleEffect.EffectType.SummonPet:
				PetList _PetList;
				if(m_ActivePetsByAbilityEffect.TryGetValue(_AbilityEffect, out _PetList) == true)
				{
					PetList _PetListByModuleEffect;
					m_ActivePetsByModuleEffect.TryGetValue(_ModuleEffect, out _PetListByModuleEffect);

					int Count = _PetList.m_Pets.Count;
					for (int i = 0; i < Count; i++)
					{
						if (_PetListByModuleEffect != null)
						{
							_PetListByModuleEffect.m_Pets.Remove(_PetList.m_Pets[i]);
						}

						// Pets are killed only while the owner is alive. Either way they leave the
						// module-effect list, and the entry's list is freed.
						if(m_CharacterBase.IsDead() == false)
						{
							_PetList.m_Pets[i].GetStatsComponent().SetKilled();
						}
					}

					m_ActivePetsByAbilityEffect.Remove(_AbilityEffect);
					m_AbilityManager.FreePetList(_PetList);

					if (_PetListByModuleEffect != null)
					{
						if (_PetListByModuleEffect.m_Pets.Count == 0)
						{
							m_ActivePetsByModuleEffect.Remove(_ModuleEffect);
							m_AbilityManager.FreePetList(_PetListByModuleEffect);
						}
					}
				}
				break;
			case ModuleEffect.EffectType.Shield:
				m_CharacterBase.GetStatsComponent().DeregisterShield(_AbilityEffect);
				break;
			case ModuleEffect.EffectType.Stun:
				m_CharacterBase.GetStatsComponent().ModifyStunCount(-1);
				break;
			case ModuleEffect.EffectType.Silence:
				m_CharacterBase.GetStatsComponent().ModifySilenceCount(-1);
				break;
			case ModuleEffect.EffectType.ModifyStatAdditive:
				if (_ModuleEffect.m_StatToModify == StatsComponent.Stat.Health || _ModuleEffect.m_StatToModify == StatsComponent.Stat.Resource)
				{
					// Removes exactly the amount stored when it was applied, even if the scaling
					// inputs have changed since.
					m_CharacterBase.GetStatsComponent().ModifyAndSetMaxHealthOrResource(_ModuleEffect.m_StatToModify, -_AbilityEffect.m_ValueApplied);
				}
				else
				{
					m_CharacterBase.GetStatsComponent().m_CurrentAdditiveAbilityStats.SubValue(_ModuleEffect.m_StatToModify, _AbilityEffect.m_ValueApplied);
				}
				m_CharacterBase.GetStatsComponent().CalculateCurrentStats();
				break;
			case ModuleEffect.EffectType.ModifyStatMultiplicative:
				m_CharacterBase.GetStatsComponent().DeregisterMultiplicativeStatModifier(_AbilityEffect);
				break;
			case ModuleEffect.EffectType.Taunt:
					m_CharacterBase.CombatHandler().CancelTauntTarget(_AbilityEffect.m_Source);
				break;
		}
	}

	// Count down existing effects
	void UpdateEffect(AbilityEffect _AbilityEffect, bool IsSecondPhase, OnTriggerData _OnTriggerData)
	{
		// Entries still in their start delay do nothing, not even tick or trigger handling.
		if (_AbilityEffect.m_Delay.IsFinished() == false)
		{
			return;
		}

		ModuleEffect _ModuleEffect = _AbilityEffect.m_ModuleEffect;

		// This block runs once, when the delay first ends, because the delay is stopped at its
		// close.
		if(_AbilityEffect.m_Delay.IsStopped() == false)
		{
			PlaySFX(_AbilityEffect);
			ApplyVFX(_AbilityEffect, ref _ModuleEffect.m_VFXData);

			// A delayed one-shot runs once if it fires on activation or interval, then removes
			// itself.
			if (_ModuleEffect.m_Duration <= 0f && _ModuleEffect.m_IsInfiniteDuration == false)
			{
				if (_ModuleEffect.m_TriggerType == ModuleEffect.TriggerType.OnInterval || _ModuleEffect.m_TriggerType == ModuleEffect.TriggerType.OnActivation)
				{
					ProcessEffect(_AbilityEffect, null);
				}

				// A stacking entry is removed with count 0, which clears every stack; other
				// entries use 1.
				RemoveEffectFromList(_AbilityEffect, (_ModuleEffect.m_StackType == ModuleEffect.StackType.Stacking) ? 0 : 1);
				return;
			}
			else
			{
				// The time by which the delay overran is taken off the new timers so they keep to
				// schedule. A 10 second duration whose delay overran by 0.02 starts at 9.98.
				float OT = _AbilityEffect.m_Delay.OverlapTime();

				if(_ModuleEffect.m_IsInfiniteDuration)
				{
					// Infinite effects start the duration timer with 1 and the flag set, instead
					// of with a real length.
					_AbilityEffect.m_Duration.Start(1f, true);
				}
				else
				{
					_AbilityEffect.m_Duration.Start(GetDuration(_AbilityEffect) - OT, false);
				}

				if (_ModuleEffect.m_TriggerType == ModuleEffect.TriggerType.OnInterval)
				{
					_AbilityEffect.m_Interval.Start(_ModuleEffect.m_TickInterval - OT, false);
					if (_ModuleEffect.m_TickOn0)
					{
						// Trigger the initial stat
						ProcessInterval(_AbilityEffect, null);
					}
				}
				else if (_ModuleEffect.m_TriggerType == ModuleEffect.TriggerType.OnActivation)
				{
					// OnActivation entries run once at start. Other trigger types wait for the
					// second phase.
					ProcessEffect(_AbilityEffect, null);
				}
			}

			_AbilityEffect.m_Delay.Stop();
		}

		// Ticks carry over any overrun too. An interval of 1 that finished 0.03 late restarts at
		// 0.97.
		if (_ModuleEffect.m_TriggerType == ModuleEffect.TriggerType.OnInterval && _AbilityEffect.m_Interval.IsFinished() == true)
		{
			float OT = _AbilityEffect.m_Interval.OverlapTime();
			_AbilityEffect.m_Interval.Start(_ModuleEffect.m_TickInterval - OT, false);
			ProcessInterval(_AbilityEffect, null);
		}

		// Check if we are running a shield and whether the integrity is still intact
		if (_ModuleEffect.m_EffectType == ModuleEffect.EffectType.Shield && m_CharacterBase.GetStatsComponent().CheckShieldIntegrity(_AbilityEffect) == false)
		{
			// When the shield breaks, the entry is removed and its depletion module is applied to
			// this character. Removing it again below is harmless, because RemoveEffectFromList
			// returns early for freed entries.
			RemoveEffectFromList(_AbilityEffect, (_ModuleEffect.m_StackType == ModuleEffect.StackType.Stacking) ? 0 : 1);

			AddModuleExternal(_AbilityEffect.m_SourceAbility, _AbilityEffect.m_Source, _AbilityEffect.m_OriginPosition, _AbilityEffect.m_OriginRotation, _ModuleEffect.m_OnShieldDepletedModule);
		}

		// End the effect
		if (_AbilityEffect.m_Duration.IsFinished())
		{
			RemoveEffectFromList(_AbilityEffect, (_ModuleEffect.m_StackType == ModuleEffect.StackType.Stacking) ? 0 : 1);
		}
		else if (IsSecondPhase)
		{
			if (CheckChanceToApply(_ModuleEffect.m_ChanceToApply, ref _ModuleEffect.m_ChanceScalingData, _AbilityEffect.m_OriginPosition, _AbilityEffect.m_OriginRotation, _AbilityEffect.m_Source, _OnTriggerData.m_WeaponIndex))
			{
				ProcessEffect(_AbilityEffect, _OnTriggerData);
			}

			// Once its uses reach MaxUseCount, the triggered entry removes itself.
			if (_AbilityEffect.m_ModuleEffect.m_MaxUseCount > 0 && _AbilityEffect.m_NumUses >= _AbilityEffect.m_ModuleEffect.m_MaxUseCount)
			{
				RemoveEffectFromList(_AbilityEffect, (_ModuleEffect.m_StackType == ModuleEffect.StackType.Stacking) ? 0 : 1);
			}
		}
		else
		{
			// On normal frames the entry's VFX and sound are kept valid, and its VFX are re-aimed.
			_AbilityEffect.ValidateVFX();
			_AbilityEffect.ValidateSFX();
			m_CharacterBase.CombatHandler().SetVFXTarget(_AbilityEffect.m_VFXHandlers, false, null);
		}
	}

	/// <summary>
	/// Each queued trigger is matched against a single snapshot of the active entries taken before
	/// any of them fire. Entries removed by an earlier trigger are skipped through m_FreedEffects.
	/// </summary>
	public void ProcessSecondPhase(List<OnTriggerData> SecondPhaseList)
	{
		int Count = SecondPhaseList.Count;

		AbilityEffectList _AbilityEffectList = GameCoreClient.AbilityManager.AllocateAbilityEffectList();

		CopyActiveEffectsToList(ref _AbilityEffectList.m_List);
		int EffectListCount = _AbilityEffectList.m_List.Count;

		for (int i = 0; i < Count; i++)
		{
			OnTriggerData CurrentTrigger = SecondPhaseList[i];

			for (int j = 0; j < EffectListCount; j++)
			{
				if (m_FreedEffects.Contains(_AbilityEffectList.m_List[j]))
				{
					continue;
				}

				ModuleEffect _ModuleEffect = _AbilityEffectList.m_List[j].m_ModuleEffect;

				// If it as the same trigger type
				if (_ModuleEffect.m_TriggerType == CurrentTrigger.m_TriggerType)
				{
					// Check whether the Element trigger is none or the element is the same
					if (_ModuleEffect.m_TriggerElement == Element.None || _ModuleEffect.m_TriggerElement == CurrentTrigger.m_Element)
					{
						switch (_ModuleEffect.m_TriggerType)
						{
							case ModuleEffect.TriggerType.OnAbilityUsed:
								// For OnAbilityUsed, m_TickOn0 restricts the trigger to combo
								// abilities.
								if (_ModuleEffect.m_TickOn0 == true)
								{
									// Check that it isn't a combo ability
									Ability _Ability = GameCoreClient.AbilityManager.GetAbility(CurrentTrigger.m_AbilityOrEffectID);
									if (_Ability == null || _Ability.IsComboAbility() == false)
									{
										continue;
									}
								}
								break;
							case ModuleEffect.TriggerType.OnEffectReceived:
								// Tag matching needs at least one shared tag bit. ID matching
								// needs the exact module effect ID.
								if ((_ModuleEffect.m_OnEffectReceivedType == ModuleEffect.OnEffectReceivedType.Tag && (CurrentTrigger.m_Tags & _ModuleEffect.m_OnEffectReceivedTagOrID) == 0) || (_ModuleEffect.m_OnEffectReceivedType == ModuleEffect.OnEffectReceivedType.ID && CurrentTrigger.m_AbilityOrEffectID != _ModuleEffect.m_OnEffectReceivedTagOrID))
								{
									continue;
								}
								break;
							case ModuleEffect.TriggerType.OnCriticalHit:
							case ModuleEffect.TriggerType.OnCriticalHitReceived:
								// Critical-hit entries filter by the damage flags and, for
								// SpecificAbility, by the ability ID. Other trigger types pass
								// unfiltered.
								switch (_ModuleEffect.m_OnCriticalHitType)
								{
									case ModuleEffect.OnCriticalHitType.AnyAbility:
										if ((CurrentTrigger.m_DamageHealFlags & DamageHealFlags.Ability) == 0)
										{
											continue;
										}
										break;
									case ModuleEffect.OnCriticalHitType.AutoAttacks:
										if ((CurrentTrigger.m_DamageHealFlags & DamageHealFlags.AutoAttack) == 0)
										{
											continue;
										}
										break;
									case ModuleEffect.OnCriticalHitType.SpecificAbility:
										if ((CurrentTrigger.m_DamageHealFlags & DamageHealFlags.Ability) == 0 || _ModuleEffect.m_OnCriticalHitAbilityID != CurrentTrigger.m_AbilityOrEffectID)
										{
											continue;
										}
										break;
								}
								break;
						}

						// Update the effect second phase
						UpdateEffect(_AbilityEffectList.m_List[j], true, SecondPhaseList[i]);
					}
				}
			}
		}

		GameCoreClient.AbilityManager.FreeAbilityEffectList(_AbilityEffectList);
	}

	/// <summary>
	/// Fires a trigger straight away instead of queueing it. It fills a trigger entry from the
	/// second-phase handler and runs every matching active entry against it.
	/// </summary>
	public void ProcessSpecificTrigger(ControllableCharacterBase CasterOrRecipient, ModuleEffect.TriggerType TriggerType, float MinAmount, float MaxAmount, Element _Element, int WeaponIndex)
	{
		// Check that the element of the trigger is the one we've triggered with
		OnTriggerData _OnTrigger = this.m_SecondPhaseAbilityEffectHandler.GetNextTriggerEntry();
		_OnTrigger.m_CasterOrRecipient = CasterOrRecipient;
		_OnTrigger.m_Amount.m_Min = MinAmount;
		_OnTrigger.m_Amount.m_Max = MaxAmount;
		_OnTrigger.m_TriggerType = TriggerType;
		_OnTrigger.m_Element = _Element;
		_OnTrigger.m_WeaponIndex = WeaponIndex;
		_OnTrigger.m_DamageHealFlags = 0;
		_OnTrigger.m_AbilityOrEffectID = 0;
		_OnTrigger.m_Tags = 0;

		AbilityEffectList _AbilityEffectList = GameCoreClient.AbilityManager.AllocateAbilityEffectList();

		CopyActiveEffectsToList(ref _AbilityEffectList.m_List);
		int Count = _AbilityEffectList.m_List.Count;

		for (int i = 0; i < Count; i++)
		{
			ModuleEffect _ModuleEffect = _AbilityEffectList.m_List[i].m_ModuleEffect;

			// If it as the same trigger type
			if (_ModuleEffect.m_TriggerType == _OnTrigger.m_TriggerType)
			{
				// Check whether the Element trigger is none or the element is the same
				if (_ModuleEffect.m_TriggerElement == Element.None || _ModuleEffect.m_TriggerElement == _OnTrigger.m_Element)
				{
					if (_ModuleEffect.m_TriggerType == ModuleEffect.TriggerType.OnHealthThreshold)
					{
						// A health-threshold entry fires only when its converted threshold lies
						// between the trigger's minimum and maximum, inclusive. For example, 0.5
						// fires for a range of 0.4 to 0.6.
						if (_ModuleEffect.m_HealthThreshold.Percent() < _OnTrigger.m_Amount.m_Min || _ModuleEffect.m_HealthThreshold.Percent() > _OnTrigger.m_Amount.m_Max)
						{
							continue;
						}
					}

					// Update the effect second phase
					UpdateEffect(_AbilityEffectList.m_List[i], true, _OnTrigger);
				}
			}
		}

		GameCoreClient.AbilityManager.FreeAbilityEffectList(_AbilityEffectList);
	}

	/// <summary>
	/// Copies the active entries into the given buffer, replacing whatever it held.
	/// </summary>
	void CopyActiveEffectsToList(ref List<AbilityEffect> _List)
	{
		_List.Clear();
		int AbilityEffectCount = m_ActiveEffects.Count;
		for (int i = 0; i < AbilityEffectCount; i++)
		{
			_List.Add(m_ActiveEffects[i]);
		}
	}

	/// <summary>
	/// Runs once per frame unless the game is paused. Entries removed since the last frame are
	/// freed first, then cancelled channelled abilities are handled, and then each remaining entry
	/// is updated.
	/// </summary>
	public void Update()
	{
		if (GameCoreClient.IsGamePaused())
		{
			return;
		}

		// Must come before the snapshot, so the snapshot never holds entries that were freed back
		// to the pool.
		ProcessFreedEffects();
		AbilityEffectList _AbilityEffectList = GameCoreClient.AbilityManager.AllocateAbilityEffectList();

		CopyActiveEffectsToList(ref _AbilityEffectList.m_List);

		// Runs after the snapshot, so entries it removes are still in the copy but are skipped
		// through m_FreedEffects.
		ProcessRemovedChannelledAbilities();

		int Count = _AbilityEffectList.m_List.Count;
		for (int i = 0; i < Count; i++)
		{
			if (m_FreedEffects.Contains(_AbilityEffectList.m_List[i]))
			{
				continue;
			}

			UpdateEffect(_AbilityEffectList.m_List[i], false, null);
		}

		GameCoreClient.AbilityManager.FreeAbilityEffectList(_AbilityEffectList);
	}

	public bool HasAnyModuleEffectsRunning()
	{
		return m_ActiveEffects.Count > 0;
	}

	/// <summary>
	/// An operator not listed compares for equality.
	/// </summary>
	bool CheckConditionOperator(int Value, ConditionalData.Operator Operator, int CompareValue)
  	{
		switch (Operator)
		{
			case ConditionalData.Operator.EqualTo:
            default:
                return Value == CompareValue;
			case ConditionalData.Operator.NotEqualTo:
                return Value != CompareValue;
            case ConditionalData.Operator.LessThan:
                return Value < CompareValue;
            case ConditionalData.Operator.LessThanOrEqualTo:
                return Value <= CompareValue;
            case ConditionalData.Operator.GreatherThan:
                return Value > CompareValue;
            case ConditionalData.Operator.GreatherThanOrEqualTo:
                return Value >= CompareValue;
		}
	}

	/// <summary>
	/// Returns the handler whose state a condition or scaling rule reads. It is null when the
	/// chosen character does not exist, and also for any selector not listed.
	/// </summary>
	AbilityEffectHandler GetConditionScaleByTarget(ControllableCharacterBase Source, ConditionalData.Target Type, ControllableCharacterBase Receiver)
	{
		AbilityEffectHandler _ConditionBy = null;

		switch (Type)
		{
			case ConditionalData.Target.Receiver:
				_ConditionBy = (Receiver != null) ? Receiver.AbilityEffectHandler() : null;
				break;
			case ConditionalData.Target.User:
				_ConditionBy = this;
				break;
			case ConditionalData.Target.Target:
				ControllableCharacterBase Target = m_CharacterBase.CombatHandler().CurrentTarget();
				_ConditionBy = (Target != null) ? Target.AbilityEffectHandler() : null;
				break;
			case ConditionalData.Target.Source:
				_ConditionBy = (Source != null) ? Source.AbilityEffectHandler() : null;
				break;
		}

		return _ConditionBy;
	}

	/// <summary>
	/// Returns true if any active immunity entry matches the incoming entry's module, group, effect
	/// ID, or any of its group tag bits.
	/// </summary>
	bool IsImmune(AbilityEffect _AbilityEffect)
	{
		int Count = m_ActiveImmunityEffects.Count;
		if(Count == 0)
		{
			return false;
		}

		for (int i = 0; i < Count; i++)
		{
			AbilityEffect _ImmunityEffect = m_ActiveImmunityEffects[i];
			int Value = _ImmunityEffect.m_ModuleEffect.m_ImmunityOrRemoveValue;
			switch (_ImmunityEffect.m_ModuleEffect.m_ImmunityOrRemoveType)
			{
				case ModuleEffect.ImmunityOrRemoveType.Module:
					if (Value == _AbilityEffect.m_Module.m_ID)
					{
						return true;
					}
					break;
				case ModuleEffect.ImmunityOrRemoveType.Group:
					if (Value == _AbilityEffect.m_ModuleGroup.m_ID)
					{
						return true;
					}
					break;
			case ModuleEffect.ImmunityOrRemoveType.Effect:
				if (Value == _AbilityEffect.m_ModuleEffect.m_ID)
				{
					return true;
				}
					break;
				case ModuleEffect.ImmunityOrRemoveType.Tags:
					if ((Value & _AbilityEffect.GroupTags()) != 0)
					{
						return true;
					}
					break;
			}
		}
		return false;
	}

	/// <summary>
	/// Removes active entries that match by module, group, effect ID or group tag. RemoveCount is
	/// also passed as the number of stacks to take, so 0 clears matching stacking entries
	/// completely.
	/// </summary>
	void HandleRemoveEffectEffect(ModuleEffect.ImmunityOrRemoveType Type, int ModuleGroupEffectOrTags, int RemoveCount)
	{
		AbilityEffectList _AbilityEffectList = GameCoreClient.AbilityManager.AllocateAbilityEffectList();

		CopyActiveEffectsToList(ref _AbilityEffectList.m_List);
		int Count = _AbilityEffectList.m_List.Count;

		// A RemoveCount of 0 lifts the limit to 10000 matches.
		int MaxCount = ((RemoveCount == 0) ? 10000 : RemoveCount);
		for (int i = 0; i < Count && MaxCount > 0; i++)
		{
			AbilityEffect _AbilityEffect = _AbilityEffectList.m_List[i];
			switch (Type)
			{
				case ModuleEffect.ImmunityOrRemoveType.Module:
					if (_AbilityEffect.m_Module.m_ID == ModuleGroupEffectOrTags)
					{
						RemoveEffectFromList(_AbilityEffect, RemoveCount);
					}
					break;
				case ModuleEffect.ImmunityOrRemoveType.Group:
					if (_AbilityEffect.m_ModuleGroup.m_ID == ModuleGroupEffectOrTags)
					{
						RemoveEffectFromList(_AbilityEffect, RemoveCount);
					}
					break;
				case ModuleEffect.ImmunityOrRemoveType.Effect:
					if (_AbilityEffect.m_ModuleEffect.m_ID == ModuleGroupEffectOrTags)
					{
						RemoveEffectFromList(_AbilityEffect, RemoveCount);
						MaxCount--;
					}
					break;
				case ModuleEffect.ImmunityOrRemoveType.Tags:
					if ((_AbilityEffect.GroupTags() & ModuleGroupEffectOrTags) != 0)
					{
						RemoveEffectFromList(_AbilityEffect, RemoveCount);
						MaxCount--;
					}
					break;
			}
		}

		GameCoreClient.AbilityManager.FreeAbilityEffectList(_AbilityEffectList);
	}

	/// <summary>
	/// A None condition always passes, and a missing handler for the chosen character fails. The
	/// check itself runs on that character's handler.
	/// </summary>
	public bool CheckCondition(ControllableCharacterBase Source, ref ConditionalData _ConditionalData, ControllableCharacterBase Receiver, AbilityEffect _AbilityEffect)
	{
		if (_ConditionalData.m_Condition == ConditionalData.Condition.None)
		{
			return true;
		}

		AbilityEffectHandler _ConditionBy = GetConditionScaleByTarget(Source, _ConditionalData.m_Target, Receiver);

		if (_ConditionBy == null)
		{
			return false;
		}

		return _ConditionBy._CheckCondition(Source, ref _ConditionalData, _AbilityEffect);
	}

	/// <summary>
	/// Runs on the handler chosen by CheckCondition, so m_CharacterBase here is the character the
	/// condition is about.
	/// </summary>
	bool _CheckCondition(ControllableCharacterBase Source, ref ConditionalData _ConditionalData, AbilityEffect _AbilityEffect)
	{
		switch (_ConditionalData.m_Condition)
		{
			case ConditionalData.Condition.StackCount:
				int StackSize = EffectStackCount(_ConditionalData.m_ID, _ConditionalData.m_FromSourceOnly ? Source : null);
				return CheckConditionOperator(StackSize, _ConditionalData.m_Operator, _ConditionalData.m_Value);
			case ConditionalData.Condition.TagCount:
				int TagCount = GroupOrTagCount(0, _ConditionalData.m_Tags, _ConditionalData.m_FromSourceOnly ? Source : null);
				return CheckConditionOperator(TagCount, _ConditionalData.m_Operator, _ConditionalData.m_Value);
			case ConditionalData.Condition.GroupCount:
				int GroupCount = GroupOrTagCount(_ConditionalData.m_ID, 0, _ConditionalData.m_FromSourceOnly ? Source : null);
				return CheckConditionOperator(GroupCount, _ConditionalData.m_Operator, _ConditionalData.m_Value);
			case ConditionalData.Condition.Health:
				// Health percentage is truncated before the comparison. 30 of 120 health gives 25.
				float HealthPercentage = (m_CharacterBase.GetStatsComponent().m_CurrentHealth / m_CharacterBase.GetStatsComponent().MaxHealth()) * 100f;
				return CheckConditionOperator((int)HealthPercentage, _ConditionalData.m_Operator, _ConditionalData.m_Value);
			case ConditionalData.Condition.Mana:
				return CheckConditionOperator((int)m_CharacterBase.GetStatsComponent().m_CurrentResource, _ConditionalData.m_Operator, _ConditionalData.m_Value);
			case ConditionalData.Condition.ManaPercentage:
				float ManaPercentage = (m_CharacterBase.GetStatsComponent().m_CurrentResource / m_CharacterBase.GetStatsComponent().MaxResource()) * 100f;
				return CheckConditionOperator((int)ManaPercentage, _ConditionalData.m_Operator, _ConditionalData.m_Value);
			case ConditionalData.Condition.EnemiesInCombat:
				int NumNpcsInCombat = GameCoreClient.CombatManager.NumNPCsWithTarget(m_CharacterBase);
				return CheckConditionOperator(NumNpcsInCombat, _ConditionalData.m_Operator, _ConditionalData.m_Value);
			case ConditionalData.Condition.IsWielding:
				if (m_CharacterBase.IsPlayer())
				{
					// A player fails when IsWielding returns -1. Non-players always pass this
					// condition.
					return (GameCoreClient.PlayerInventoryClient.IsWielding(_ConditionalData.m_WieldType, false) == -1) ? false : true;
				}
				return true;
			case ConditionalData.Condition.Area:
				List<CombatManager.TargetListEntry> TargetList = GameCoreClient.CombatManager.GetNextTargetList();
				Vector3 Origin;
				Quaternion Rotation;
				SetConditionAnchorOriginAndRotation(_AbilityEffect, ref _ConditionalData, out Origin, out Rotation);
				bool GetAllies = false;
				SetCharactersToIgnore(_ConditionalData.m_AreaData.m_TargetFilterType, _ConditionalData.m_AreaData.m_AnchorType, m_CharacterBase.CombatHandler().CurrentTarget(), Source, _ConditionalData.m_AreaData.m_IncludeAnchor, ref GetAllies);
				// Counts every character in the area, with no limit on how many, and compares the
				// count.
				TargetList = GameCoreClient.CombatManager.GetTargetsInArea(m_CharacterBase, m_CharactersToIgnore, Origin, Rotation, _ConditionalData.m_AreaData, GetAllies, 0, RecipientAreaData.SelectionType.ClosestToCentre);
				return CheckConditionOperator(TargetList.Count, _ConditionalData.m_Operator, _ConditionalData.m_Value);
			case ConditionalData.Condition.Difficulty:
				return CheckConditionOperator(CombatManager.CurrentDifficulty, _ConditionalData.m_Operator, _ConditionalData.m_Value);
			// NPC tags support only EqualTo, meaning any shared tag, and NotEqualTo, meaning none
			// shared. Players and other operators end with false.
			case ConditionalData.Condition.NPCTags:
				if (m_CharacterBase.IsPlayer() == false)
				{
					NPCBase _NPCBase = m_CharacterBase as NPCBase;
					switch (_ConditionalData.m_Operator)
					{
						case ConditionalData.Operator.EqualTo:
							return ((_NPCBase.NPCConfig().m_NPCTags & _ConditionalData.m_Tags) != 0);
						case ConditionalData.Operator.NotEqualTo:
							return ((_NPCBase.NPCConfig().m_NPCTags & _ConditionalData.m_Tags) == 0);
					}
				}
				break;
			// Compares the race's numeric value with m_Tags; only EqualTo and NotEqualTo are
			// supported.
			case ConditionalData.Condition.NPCRace:
				if (m_CharacterBase.IsPlayer() == false)
				{
					switch (_ConditionalData.m_Operator)
					{
						case ConditionalData.Operator.EqualTo:
							return ((int)m_CharacterBase.Race() == _ConditionalData.m_Tags);
						case ConditionalData.Operator.NotEqualTo:
							return ((int)m_CharacterBase.Race() != _ConditionalData.m_Tags);
					}
				}
				break;
		}

		return false;
	}

	/// <summary>
	/// Returns 1 when there is no scaling or no handler for the chosen character. Otherwise the
	/// factor is computed on that character's handler.
	/// </summary>
	public float HandleScaling(Vector3 Position, Quaternion Rotation, ref ScalingData _ScalingData, ControllableCharacterBase Source, ControllableCharacterBase Receiver, int WeaponIndex)
	{
		if(_ScalingData.m_ScaleBy == ScalingData.ScaleBy.None)
		{
			return 1f;
		}

		AbilityEffectHandler _ScaleBy = GetConditionScaleByTarget(Source, _ScalingData.m_Target, Receiver);

		if (_ScaleBy == null)
		{
			return 1f;
		}

		return _ScaleBy.GetScaleByValue(Position, Rotation, ref _ScalingData, Source, WeaponIndex);
	}

	/// <summary>
	/// Produces a count or value from this handler's character and maps it from the scale range
	/// onto the multiplier range.
	/// </summary>
	public float GetScaleByValue(Vector3 Position, Quaternion Rotation, ref ScalingData _ScalingData, ControllableCharacterBase Source, int WeaponIndex)
	{
		float ScaleByValue = 0;

		switch (_ScalingData.m_ScaleBy)
		{
			case ScalingData.ScaleBy.StackCount:
				ScaleByValue = EffectStackCount(_ScalingData.m_ID, _ScalingData.m_FromSourceOnly ? Source : null);
				break;
			case ScalingData.ScaleBy.TagCount:
				ScaleByValue = GroupOrTagCount(0, _ScalingData.m_Tags, _ScalingData.m_FromSourceOnly ? Source : null);
				break;
			case ScalingData.ScaleBy.GroupCount:
				ScaleByValue = GroupOrTagCount(_ScalingData.m_ID, 0, _ScalingData.m_FromSourceOnly ? Source : null);
				break;
			case ScalingData.ScaleBy.StatValue:
				ScaleByValue = m_CharacterBase.GetStatsComponent().m_CurrentStats.Value(_ScalingData.m_Stat);
				break;
			case ScalingData.ScaleBy.RemainingHealth:
				ScaleByValue = (m_CharacterBase.GetStatsComponent().m_CurrentHealth / m_CharacterBase.GetStatsComponent().MaxHealth()) * 100f;
				break;
			case ScalingData.ScaleBy.EnemiesInCombat:
				ScaleByValue = GameCoreClient.CombatManager.NumNPCsWithTarget(m_CharacterBase);
				break;
			case ScalingData.ScaleBy.EnemiesInArea:
				List<CombatManager.TargetListEntry> TargetList = GameCoreClient.CombatManager.GetNextTargetList();

				bool GetAllies = false;
				SetCharactersToIgnore(_ScalingData.m_AreaData.m_TargetFilterType, _ScalingData.m_AreaData.m_AnchorType, m_CharacterBase.CombatHandler().CurrentTarget(), Source, _ScalingData.m_AreaData.m_IncludeAnchor, ref GetAllies);
				TargetList = GameCoreClient.CombatManager.GetTargetsInArea(m_CharacterBase, m_CharactersToIgnore, Position, Rotation, _ScalingData.m_AreaData, GetAllies, 0, RecipientAreaData.SelectionType.ClosestToCentre);
				ScaleByValue = TargetList.Count;
				break;
			// Attack-rate scaling skips the remap and returns the reciprocal of the rate, so 0.5
			// gives 2. Without a weapon it returns 1.
			case ScalingData.ScaleBy.AttackRate:
				if(WeaponIndex == -1)
				{
					return 1f;
				}
				return (1f / m_CharacterBase.CombatHandler().AttackRate(WeaponIndex));
		}

		return (ScaleByValue.RemapValueInRange(_ScalingData.m_ScaleRange.m_Min, _ScalingData.m_ScaleRange.m_Max, _ScalingData.m_MultiplierRange.m_Min, _ScalingData.m_MultiplierRange.m_Max));
	}

	/// <summary>
	/// Returns whether a new entry of this kind may be added. It must be called before
	/// UpdateStackStatus, because that method uses Dictionary.Add, which throws on a key already
	/// present.
	/// </summary>
	public bool CheckStackStatus(AbilityEffect _AbilityEffect)
	{
		ModuleEffect _ModuleEffect = _AbilityEffect.m_ModuleEffect;

		switch (_AbilityEffect.m_ModuleEffect.m_StackType)
		{
			case ModuleEffect.StackType.Unique:
				if (_ModuleEffect.IsGlobal() == true)
				{
					return m_UniqueEffects.ContainsKey(_ModuleEffect.m_ID) ? false : true;
				}

				NonGlobalStackingEffect _NonGlobalUniqueEffect;
				if(m_NonGlobalUniqueEffects.TryGetValue(_AbilityEffect.m_Source, out _NonGlobalUniqueEffect) == true)
				{
					// Non-global uniqueness is per source: two different sources can each hold one
					// copy.
					return _NonGlobalUniqueEffect.m_StackSizes.ContainsKey(_ModuleEffect.m_ID) ? false : true;
				}

				return true;
			case ModuleEffect.StackType.Individual:
				return true;
			case ModuleEffect.StackType.Stacking:
				int CurrentCount;
				if(_ModuleEffect.IsGlobal() == true)
				{
					m_StackingEffects.TryGetValue(_ModuleEffect.m_ID, out CurrentCount);
					// With a cap of 5, a count of 4 lets the entry through. At 5, the existing
					// stacks have their duration refreshed and the application is refused.
					if (CurrentCount < _ModuleEffect.m_MaxStackSize)
					{
						return true;
					}
					else
					{
						// Pet summon modules are already checked, as they can have multiple pets and a max number.
						if (_ModuleEffect.m_EffectType == ModuleEffect.EffectType.SummonPet)
						{
							return true;
						}

						// As the stack count is full refresh the duration
						RefreshDuration(_ModuleEffect.m_ID, null);
					}
				}
				else
				{
					NonGlobalStackingEffect _NonGlobalStackingEffect;
					if (m_NonGlobalStackingEffects.TryGetValue(_AbilityEffect.m_Source, out _NonGlobalStackingEffect) == true)
					{
						_NonGlobalStackingEffect.m_StackSizes.TryGetValue(_ModuleEffect.m_ID, out CurrentCount);
						if (CurrentCount < _ModuleEffect.m_MaxStackSize)
						{
							return true;
						}
						else
						{
							// Pet summon modules are already checked, as they can have multiple pets and a max number.
							if (_ModuleEffect.m_EffectType == ModuleEffect.EffectType.SummonPet)
							{
								return true;
							}

							// As the stack count is full refresh the duration
							RefreshDuration(_ModuleEffect.m_ID, _AbilityEffect.m_Source);
						}
					}
					else
					{
						return true;
					}
				}
				break;
		}

		return false;
	}

	/// <summary>
	/// Files the entry in the active list and, by type or tag, in the immunity and talent lists.
	/// RemoveEffectFromList removes it from all three.
	/// </summary>
	public void AddEffectToList(AbilityEffect _AbilityEffect)
	{
		// Add the effect to the active list
		m_ActiveEffects.Add(_AbilityEffect);

		if (_AbilityEffect.m_ModuleEffect.m_EffectType == ModuleEffect.EffectType.Immunity)
		{
			m_ActiveImmunityEffects.Add(_AbilityEffect);
		}

		if((_AbilityEffect.ModuleTags() & ModuleEffectTags.Talent) != 0)
		{
			m_ActiveTalents.Add(_AbilityEffect);
		}
	}

	/// <summary>
	/// Records the application in the stack bookkeeping. It returns true when the entry should be
	/// stored as new, and false when it merged into stacks that already exist.
	/// </summary>
	public bool UpdateStackStatus(AbilityEffect _AbilityEffect, int Amount)
	{
		ModuleEffect _ModuleEffect = _AbilityEffect.m_ModuleEffect;
		
		switch (_AbilityEffect.m_ModuleEffect.m_StackType)
		{
			case ModuleEffect.StackType.Unique:
				if (_ModuleEffect.IsGlobal() == true)
				{
					m_UniqueEffects.Add(_ModuleEffect.m_ID, 1);
				}
				else
				{
					NonGlobalStackingEffect _NonGlobalUniqueEffect;
					if (m_NonGlobalUniqueEffects.TryGetValue(_AbilityEffect.m_Source, out _NonGlobalUniqueEffect) == false)
					{
						_NonGlobalUniqueEffect = m_AbilityManager.AllocateNonGlobalStackingEffect();
						m_NonGlobalUniqueEffects.Add(_AbilityEffect.m_Source, _NonGlobalUniqueEffect);
					}

					_NonGlobalUniqueEffect.m_StackSizes.Add(_ModuleEffect.m_ID, 1);
				}
				return true;
			case ModuleEffect.StackType.Individual:
				// Each Individual application is a separate entry; the dictionary only counts
				// them.
				int CurrentCount;
				if (m_IndividualEffects.TryGetValue(_ModuleEffect.m_ID, out CurrentCount) == false)
				{
					m_IndividualEffects.Add(_ModuleEffect.m_ID, 1);
				}
				else
				{
					m_IndividualEffects.Increment(_ModuleEffect.m_ID, 1);
				}
				return true;
			case ModuleEffect.StackType.Stacking:
				if (_ModuleEffect.IsGlobal() == true)
				{
					if (m_StackingEffects.ContainsKey(_ModuleEffect.m_ID) == false)
					{
						// The first stack entry is capped too: adding 7 with a cap of 5 stores 5.
						m_StackingEffects.Add(_ModuleEffect.m_ID, Mathf.Min(Amount, _ModuleEffect.m_MaxStackSize));
						return true;
					}
					else
					{
						// Merging adds to the count up to the cap, so 4 plus 2 with a cap of 5
						// gives 5. Every existing entry then has its duration refreshed.
						int CurrentStackCount = Mathf.Min((m_StackingEffects[_ModuleEffect.m_ID] + Amount), _ModuleEffect.m_MaxStackSize);
						m_StackingEffects[_ModuleEffect.m_ID] = CurrentStackCount;

						// If it is already has a stack entry then update the duration
						RefreshDuration(_ModuleEffect.m_ID, null);

						return false;
					}
				}
				else
				{
					NonGlobalStackingEffect _NonGlobalStackingEffect;
					if (m_NonGlobalStackingEffects.TryGetValue(_AbilityEffect.m_Source, out _NonGlobalStackingEffect) == false)
					{
						_NonGlobalStackingEffect = m_AbilityManager.AllocateNonGlobalStackingEffect();
						m_NonGlobalStackingEffects.Add(_AbilityEffect.m_Source, _NonGlobalStackingEffect);
					}

					if (_NonGlobalStackingEffect.m_StackSizes.ContainsKey(_ModuleEffect.m_ID) == false)
					{
						_NonGlobalStackingEffect.m_StackSizes.Add(_ModuleEffect.m_ID, Mathf.Min(Amount, _ModuleEffect.m_MaxStackSize));
						return true;
					}
					else
					{
						int CurrentStackCount = Mathf.Min((_NonGlobalStackingEffect.m_StackSizes[_ModuleEffect.m_ID] + Amount), _ModuleEffect.m_MaxStackSize);
						_NonGlobalStackingEffect.m_StackSizes[_ModuleEffect.m_ID] = CurrentStackCount;

						// If it is already has a stack entry then update the duration
						RefreshDuration(_ModuleEffect.m_ID, _AbilityEffect.m_Source);
						return false;
					}
				}
		}

		return false;
	}

	/// <summary>
	/// Decides whether the on-expire module runs. It is called after the stack bookkeeping has been
	/// updated, so a stacking entry qualifies only once its last stack is gone.
	/// </summary>
	public bool ApplyOnExpireModule(AbilityEffect _AbilityEffect)
	{
		ModuleEffect _ModuleEffect = _AbilityEffect.m_ModuleEffect;

		switch (_AbilityEffect.m_ModuleEffect.m_StackType)
		{
			case ModuleEffect.StackType.Unique:
			case ModuleEffect.StackType.Individual:
				return true;
			case ModuleEffect.StackType.Stacking:
				int CurrentCount;
				if (_ModuleEffect.IsGlobal() == true)
				{
					m_StackingEffects.TryGetValue(_ModuleEffect.m_ID, out CurrentCount);
					return (CurrentCount == 0);
				}
				else
				{
					NonGlobalStackingEffect _NonGlobalStackingEffect;
					if (m_NonGlobalStackingEffects.TryGetValue(_AbilityEffect.m_Source, out _NonGlobalStackingEffect) == false)
					{
						return true;
					}

					_NonGlobalStackingEffect.m_StackSizes.TryGetValue(_ModuleEffect.m_ID, out CurrentCount);
					return (CurrentCount == 0);
				}
		}

		return false;
	}

	// Returns true if the effect has been removed
	public bool RemoveEffectFromList(AbilityEffect _AbilityEffect, int RemoveCount)
	{
		// It has already been freed, don't free it again
		if (m_FreedEffects.Contains(_AbilityEffect))
		{
			// Reports true for an entry that was already freed, so repeated removal in the same
			// frame is harmless.
			return true;
		}

		ModuleEffect _ModuleEffect = _AbilityEffect.m_ModuleEffect;

		if (RemoveCount == 0)
		{
			// A count of 0 means every stack.
			RemoveCount = 100000;
		}

		bool IsReadyForRemoval = false;

		switch (_AbilityEffect.m_ModuleEffect.m_StackType)
		{
			case ModuleEffect.StackType.Unique:
				IsReadyForRemoval = true;
				if (_ModuleEffect.IsGlobal() == true)
				{
					m_UniqueEffects.Remove(_ModuleEffect.m_ID);
				}
				else
				{
					NonGlobalStackingEffect _NonGlobalUniqueEffect;
					if (m_NonGlobalUniqueEffects.TryGetValue(_AbilityEffect.m_Source, out _NonGlobalUniqueEffect) == true)
					{
						_NonGlobalUniqueEffect.m_StackSizes.Remove(_ModuleEffect.m_ID);

						// If there are no more active AbilityEffects from this source, then free it up
						if (_NonGlobalUniqueEffect.m_StackSizes.Count == 0)
						{
							m_AbilityManager.FreeNonGlobalStackingEffect(_NonGlobalUniqueEffect);
							m_NonGlobalUniqueEffects.Remove(_AbilityEffect.m_Source);
						}
					}
				}
				break;
			case ModuleEffect.StackType.Individual:
				IsReadyForRemoval = true;
				int CurrentCount;
				if (m_IndividualEffects.TryGetValue(_ModuleEffect.m_ID, out CurrentCount) == true)
				{
					if (CurrentCount <= 1)
					{
						m_IndividualEffects.Remove(_ModuleEffect.m_ID);
					}
					else
					{
						m_IndividualEffects.Decrement(_ModuleEffect.m_ID, 1);
					}
				}
				break;
			case ModuleEffect.StackType.Stacking:
				int CurrentStackCount;
				if(_ModuleEffect.IsGlobal() == true)
				{
					if (m_StackingEffects.TryGetValue(_ModuleEffect.m_ID, out CurrentStackCount) == true)
					{
						// With 4 stacks, removing 1 leaves 3 and keeps the entry, and its stat
						// modifier is recalculated for the new count. A count of 0 becomes 100000,
						// which is at least 4, so the entry goes.
						if (CurrentStackCount <= RemoveCount)
						{
							m_StackingEffects.Remove(_ModuleEffect.m_ID);
							IsReadyForRemoval = true;
						}
						else
						{
							m_StackingEffects.Decrement(_ModuleEffect.m_ID, RemoveCount);
						}
					}
				}
				else
				{
					NonGlobalStackingEffect _NonGlobalStackingEffect;
					m_NonGlobalStackingEffects.TryGetValue(_AbilityEffect.m_Source, out _NonGlobalStackingEffect);

					if (_NonGlobalStackingEffect != null)
					{
						if (_NonGlobalStackingEffect.m_StackSizes.TryGetValue(_ModuleEffect.m_ID, out CurrentStackCount) == true)
						{
							if (CurrentStackCount <= RemoveCount)
							{
								_NonGlobalStackingEffect.m_StackSizes.Remove(_ModuleEffect.m_ID);
								IsReadyForRemoval = true;
							}
							else
							{
								_NonGlobalStackingEffect.m_StackSizes.Decrement(_ModuleEffect.m_ID, RemoveCount);
							}
							// A source's structure returns to the pool as soon as it holds no IDs.
							if (_NonGlobalStackingEffect.m_StackSizes.Count == 0)
							{
								m_NonGlobalStackingEffects.Remove(_AbilityEffect.m_Source);
								m_AbilityManager.FreeNonGlobalStackingEffect(_NonGlobalStackingEffect);
							}
						}
					}
				}
				break;
		}

		// Full removal runs in this order: undo the effect, stop its VFX and sound, unlink it from
		// every list, and mark it freed. The on-expire module is applied last, once the entry is
		// already gone from the active lists.
		if (IsReadyForRemoval == true)
		{
			CancelEffect(_AbilityEffect);

			_AbilityEffect.CancelVFX();
			_AbilityEffect.StopSFX();

			m_ActiveEffects.Remove(_AbilityEffect);
			m_ActiveImmunityEffects.Remove(_AbilityEffect);
			m_ActiveTalents.Remove(_AbilityEffect);
			m_FreedEffects.Add(_AbilityEffect);
			if (_ModuleEffect.m_OnExpireModule != 0 && ApplyOnExpireModule(_AbilityEffect))
			{
				AddModuleExternal(_AbilityEffect.m_SourceAbility, _AbilityEffect.m_Source, _AbilityEffect.m_OriginPosition, _AbilityEffect.m_OriginRotation, _ModuleEffect.m_OnExpireModule);
			}

			return true;
		}
		else
		{
			// A partial stack removal keeps the entry but re-applies its additive stat change for
			// the new count.
			RecalculateStatModifier(_AbilityEffect);
		}

		return false;
	}

	/// <summary>
	/// Returns each removed entry to the ability manager pool, after which none of them may be
	/// used.
	/// </summary>
	void ProcessFreedEffects()
	{
		int Count = m_FreedEffects.Count;
		for (int i = 0; i < Count; i++)
		{
			m_AbilityManager.FreeAbilityEffect(m_FreedEffects[i]);
		}
		m_FreedEffects.Clear();
	}

	/// <summary>
	/// Replaces the additive stat change of an entry with a fresh calculation; other effect types
	/// are left alone.
	/// </summary>
	void RecalculateStatModifier(AbilityEffect _AbilityEffect)
	{
		ModuleEffect _ModuleEffect = _AbilityEffect.m_ModuleEffect;
		if (_AbilityEffect.m_ModuleEffect.m_EffectType == ModuleEffect.EffectType.ModifyStatAdditive)
		{
			// Recalculate the stats
			float OldValue = _AbilityEffect.m_ValueApplied;
			m_CharacterBase.GetStatsComponent().m_CurrentAdditiveAbilityStats.SubValue(_ModuleEffect.m_StatToModify, _AbilityEffect.m_ValueApplied);

			float Modifier = CalculateEffectAmount(_AbilityEffect, _AbilityEffect.m_Source, _ModuleEffect, null, false);
			_AbilityEffect.m_ValueApplied = Modifier;

			StatsComponent.Stat _Stat = _ModuleEffect.m_StatToModify;
			if (_Stat == StatsComponent.Stat.Health || _Stat == StatsComponent.Stat.Resource)
			{
				// Only the change goes through the max, so current health or resource follows it
				// without being refilled on a refresh.
				m_CharacterBase.GetStatsComponent().m_CurrentAdditiveAbilityStats.AddValue(_Stat, OldValue);
				// The maximum moves by the difference only: from 20 to 30 it rises by 10.
				m_CharacterBase.GetStatsComponent().ModifyAndSetMaxHealthOrResource(_Stat, Modifier - OldValue);
			}
			else
			{
				// For other stats the old 20 is subtracted above and the new 30 added here.
				m_CharacterBase.GetStatsComponent().m_CurrentAdditiveAbilityStats.AddValue(_Stat, Modifier);
			}
			m_CharacterBase.GetStatsComponent().CalculateCurrentStats();
		}
	}

	// Refresh the time of all the stacks from the same module id from the same source where required
	void RefreshDuration(int ModuleEffectID, ControllableCharacterBase Source)
	{
		// A null source matches global entries, and a given source matches that source's
		// non-global entries, so a refresh never touches stacks it does not own.
		int Count = m_ActiveEffects.Count;
		for (int i = 0; i < Count; i++)
		{
			AbilityEffect _AbilityEffect = m_ActiveEffects[i];
			ModuleEffect _ModuleEffect = _AbilityEffect.m_ModuleEffect;

			if (_ModuleEffect.m_ID != ModuleEffectID)
			{
				continue;
			}

			if ((Source == null && _ModuleEffect.IsGlobal()) || (Source != null && _ModuleEffect.IsGlobal() == false && _AbilityEffect.m_Source == Source))
			{
				if (_ModuleEffect.m_EffectType == ModuleEffect.EffectType.SummonPet || _ModuleEffect.m_EffectType == ModuleEffect.EffectType.Shield)
				{
					// Refreshing a summon or a shield also runs it again, spawning pets up to the
					// cap or registering the shield anew.
					ProcessEffect(_AbilityEffect, null);
				}

				if (_ModuleEffect.m_IsInfiniteDuration)
				{
					_AbilityEffect.m_Duration.Start(1f, true);
				}
				else
				{
					_AbilityEffect.m_Duration.Start(GetDuration(_AbilityEffect), false);
				}

				RecalculateStatModifier(_AbilityEffect);

				// The interval restarts from a full tick, so a refresh does not carry over partial
				// progress toward the next tick.
				_AbilityEffect.m_Interval.Start(_ModuleEffect.m_TickInterval, false);
				if (_ModuleEffect.m_TickOn0)
				{
					// Trigger the initial stat
					ProcessInterval(_AbilityEffect, null);
				}

				// Reset the number of uses
				_AbilityEffect.m_NumUses = 0;
			}
		}
	}

	/// <summary>
	/// Counts the active entries with this ID whose source still holds the ID in the non-global
	/// unique bookkeeping, which totals that effect across all sources.
	/// </summary>
	int NonGlobalUniqueEffectStackCount(int ModuleEffectID)
	{
		int Count = 0;
		int AbilityEffectCount = m_ActiveEffects.Count;

		for (int i = 0; i < AbilityEffectCount; i++)
		{
			AbilityEffect _AbilityEffect = m_ActiveEffects[i];
			NonGlobalStackingEffect _NonGlobalUniqueEffect;

			if (_AbilityEffect.m_ModuleEffect.m_ID == ModuleEffectID && _AbilityEffect.m_Source != null && m_NonGlobalUniqueEffects.TryGetValue(_AbilityEffect.m_Source, out _NonGlobalUniqueEffect) == true)
			{
				if (_NonGlobalUniqueEffect.m_StackSizes.ContainsKey(ModuleEffectID))
				{
					Count++;
				}
			}
		}

		return Count;
	}

	/// <summary>
	/// Adds up the stack counts of active entries with this ID, using each entry source's
	/// non-global stacking bookkeeping.
	/// </summary>
	int NonGlobalStackingEffectStackCount(int ModuleEffectID)
	{
		int Count = 0;
		int AbilityEffectCount = m_ActiveEffects.Count;

		for (int i = 0; i < AbilityEffectCount; i++)
		{
			AbilityEffect _AbilityEffect = m_ActiveEffects[i];
			NonGlobalStackingEffect _NonGlobalUniqueEffect;

			if (_AbilityEffect.m_ModuleEffect.m_ID == ModuleEffectID && _AbilityEffect.m_Source != null && m_NonGlobalStackingEffects.TryGetValue(_AbilityEffect.m_Source, out _NonGlobalUniqueEffect) == true)
			{
				int StackAmount;
				_NonGlobalUniqueEffect.m_StackSizes.TryGetValue(ModuleEffectID, out StackAmount);
				Count += StackAmount;
			}
		}

		return Count;
	}

	/// <summary>
	/// Returns how many stacks of a module effect are active. A null source totals all sources for
	/// non-global effects; a given source counts only its own.
	/// </summary>
	public int EffectStackCount(int ModuleEffectID, ControllableCharacterBase Source)
	{
		ModuleEffect _ModuleEffect = GameCoreClient.AbilityManager.GetModuleEffect(ModuleEffectID);

		switch (_ModuleEffect.m_StackType)
		{
			case ModuleEffect.StackType.Unique:
				if (_ModuleEffect.IsGlobal() == true)
				{
					return (m_UniqueEffects.ContainsKey(_ModuleEffect.m_ID) ? 1 : 0);
				}

				if (Source == null)
				{
					return NonGlobalUniqueEffectStackCount(_ModuleEffect.m_ID);
				}

				NonGlobalStackingEffect _NonGlobalUniqueEffect;
				if (m_NonGlobalUniqueEffects.TryGetValue(Source, out _NonGlobalUniqueEffect) == true)
				{
					return _NonGlobalUniqueEffect.m_StackSizes.ContainsKey(_ModuleEffect.m_ID) ? 1 : 0;
				}

				return 0;
			case ModuleEffect.StackType.Individual:
				int StackSize;
				m_IndividualEffects.TryGetValue(_ModuleEffect.m_ID, out StackSize);
				return StackSize;
			case ModuleEffect.StackType.Stacking:
				int CurrentCount;
				if (_ModuleEffect.IsGlobal() == true)
				{
					m_StackingEffects.TryGetValue(_ModuleEffect.m_ID, out CurrentCount);
					return CurrentCount;
				}

				if (Source == null)
				{
					return NonGlobalStackingEffectStackCount(_ModuleEffect.m_ID);
				}

				NonGlobalStackingEffect _NonGlobalStackingEffect;
				if (m_NonGlobalStackingEffects.TryGetValue(Source, out _NonGlobalStackingEffect) == true)
				{
					_NonGlobalStackingEffect.m_StackSizes.TryGetValue(_ModuleEffect.m_ID, out CurrentCount);
					return CurrentCount;
				}
				return 0;
		}

		return 0;
	}

	// This code is a bit hairy because we count module groups and not individual flags. So first I test if a module group already exists before adding it to the group count
	int GroupOrTagCount(int GroupID, int Tags, ControllableCharacterBase Source)
	{
		int Count = m_ActiveEffects.Count;
		// Counts distinct module groups rather than entries. Two tagged entries from group 7 and
		// one from group 9 give 2.
		int FinalGroupCount = 0;

		if (Source == null)
		{
			// The scratch dictionary belongs to the ability manager and is shared, so it is
			// cleared before each count.
			m_AbilityManager.m_WorkGroupCounter.Clear();

			for (int i = 0; i < Count; i++)
			{
				AbilityEffect _AbilityEffect = m_ActiveEffects[i];

				// Is it a checking tags?
				if (GroupID == 0)
				{
					// Check for a tag
					if ((_AbilityEffect.GroupTags() & Tags) == 0)
					{
						continue;
					}
				}
				else
				{
					// Check for a group
					if (_AbilityEffect.m_ModuleGroup.m_ID != GroupID)
					{
						continue;
					}
				}

				// Check whether the entry has already been added
				if (m_AbilityManager.m_WorkGroupCounter.ContainsKey(_AbilityEffect.m_ModuleGroup.m_ID))
				{
					continue;
				}

				// Add the module group to the group list
				m_AbilityManager.m_WorkGroupCounter.Add(_AbilityEffect.m_ModuleGroup.m_ID, 0);
				FinalGroupCount++;
			}
		}
		else
		{
			// The per-source structures are pooled and all go back at the end, leaving the scratch
			// containers empty.
			m_AbilityManager.m_WorkSourceGroupCounter.Clear();
			m_AbilityManager.m_WorkSourceGroupList.Clear();

			for (int i = 0; i < Count; i++)
			{
				AbilityEffect _AbilityEffect = m_ActiveEffects[i];

				// Is it a checking tags?
				if (GroupID == 0)
				{
					// Check for a tag
					if ((_AbilityEffect.GroupTags() & Tags) == 0)
					{
						continue;
					}
				}
				else
				{
					// Check for a group
					if (_AbilityEffect.m_ModuleGroup.m_ID != GroupID)
					{
						continue;
					}
				}

				if (_AbilityEffect.m_Source != Source)
				{
					continue;
				}

				NonGlobalStackingEffect _NonGlobalUniqueEffect;
				if (m_AbilityManager.m_WorkSourceGroupCounter.TryGetValue(Source, out _NonGlobalUniqueEffect) == false)
				{
					_NonGlobalUniqueEffect = m_AbilityManager.AllocateNonGlobalStackingEffect();
					m_AbilityManager.m_WorkSourceGroupCounter.Add(Source, _NonGlobalUniqueEffect);
					m_AbilityManager.m_WorkSourceGroupList.Add(_NonGlobalUniqueEffect);
				}

				// If it already has the entry, then next!
				if (_NonGlobalUniqueEffect.m_StackSizes.ContainsKey(_AbilityEffect.m_ModuleGroup.m_ID))
				{
					continue;
				}

				// Add the module group to the group list
				_NonGlobalUniqueEffect.m_StackSizes.Add(_AbilityEffect.m_ModuleGroup.m_ID, 1);
				FinalGroupCount++;
			}

			// Free the list
			Count = m_AbilityManager.m_WorkSourceGroupList.Count;
			for (int i = 0; i < Count; i++)
			{
				m_AbilityManager.FreeNonGlobalStackingEffect(m_AbilityManager.m_WorkSourceGroupList[i]);
			}
			m_AbilityManager.m_WorkSourceGroupCounter.Clear();
			m_AbilityManager.m_WorkSourceGroupList.Clear();
		}

		return FinalGroupCount;
	}

	/// <summary>
	/// Rebuilds m_CharactersToIgnore for an area query and reports whether the query should look
	/// for allies.
	/// </summary>
	void SetCharactersToIgnore(ModuleEffect.TargetFilterType FilterType, ModuleEffect.AnchorType Anchor, ControllableCharacterBase CurrentTarget, ControllableCharacterBase Source, bool IncludeAnchor, ref bool GetAllies)
	{
		m_CharactersToIgnore.Clear();

		// Every filter except the two enemy filters asks for allies.
		GetAllies = (FilterType != ModuleEffect.TargetFilterType.Enemies && FilterType != ModuleEffect.TargetFilterType.EnemiesNotIncludingTarget);
		if (FilterType == ModuleEffect.TargetFilterType.EnemiesNotIncludingTarget)
		{
			if (CurrentTarget != null)
			{
				m_CharactersToIgnore.Add(CurrentTarget);
			}
		}
		else if(FilterType == ModuleEffect.TargetFilterType.AlliesNotIncludingSource)
		{
			if (Source != null)
			{
				m_CharactersToIgnore.Add(Source);
			}
		}

		// Unless the anchor is included, the anchoring character is left out. A User anchor skips
		// this character, and a Target anchor skips the current target.
		if (IncludeAnchor == false)
		{
			switch (Anchor)
			{
				case ModuleEffect.AnchorType.User:
					m_CharactersToIgnore.Add(m_CharacterBase);
					break;
				case ModuleEffect.AnchorType.Target:
					m_CharactersToIgnore.Add(CurrentTarget);
					break;
			}
		}
	}

	/// <summary>
	/// The base duration times the duration scaling factor, so 8 seconds at 1.25 gives 10.
	/// </summary>
	float GetDuration(AbilityEffect _AbilityEffect)
	{
		Vector3 Origin;
		Quaternion Rotation;
		SetScalingAnchorOriginAndRotation(_AbilityEffect, ref _AbilityEffect.m_ModuleEffect.m_DurationScalingData, out Origin, out Rotation);
		float ScalingMultiplier = HandleScaling(Origin, Rotation, ref _AbilityEffect.m_ModuleEffect.m_DurationScalingData, _AbilityEffect.m_Source, null, -1);

		return (_AbilityEffect.m_ModuleEffect.m_Duration * ScalingMultiplier);
	}

	/// <summary>
	/// The start delay times the delay scaling factor, worked out the same way as the duration.
	/// </summary>
	float GetDelay(AbilityEffect _AbilityEffect)
	{
		Vector3 Origin;
		Quaternion Rotation;
		SetScalingAnchorOriginAndRotation(_AbilityEffect, ref _AbilityEffect.m_ModuleEffect.m_DelayScalingData, out Origin, out Rotation);
		float ScalingMultiplier = HandleScaling(Origin, Rotation, ref _AbilityEffect.m_ModuleEffect.m_DelayScalingData, _AbilityEffect.m_Source, null, -1);

		return (_AbilityEffect.m_ModuleEffect.m_TriggerDelay * ScalingMultiplier);
	}

	public void SetTargetList(ModuleEffect.RecipientType TargetType, ref List<CombatManager.TargetListEntry> TargetList, ControllableCharacterBase Source, ControllableCharacterBase CurrentTarget, RecipientAreaData _RecipientAreaData, OnTriggerData _OnTriggerData, AbilityEffect _AbilityEffect, ref Vector3 OriginPosition)
	{
		// Fills TargetList for one recipient type. Dead single recipients leave the list empty,
		// and an Area recipient replaces the list and moves the centre.
		TargetList.Clear();

		OriginPosition = m_CharacterBase.transform.position + (m_CharacterBase.transform.forward * 0.1f); // slightly forward to rule out any random errors

		switch (TargetType)
		{
		case ModuleEffect.RecipientType.User:
			if (m_CharacterBase.IsDead())
			{
				return;
			}
			m_SingleTargetEntry.m_Character = m_CharacterBase;
			TargetList.Add(m_SingleTargetEntry);
			break;
		// A trigger recipient needs trigger data with a caster or recipient; without it an error
		// is logged and no one is targeted.
		case ModuleEffect.RecipientType.CasterOrRecipient:
			if (_OnTriggerData == null || _OnTriggerData.m_CasterOrRecipient == null)
			{
				if (_AbilityEffect != null)
				{
					Debug.LogError("OnTriggerData or caster or recipient is NULL processing module - " + _AbilityEffect.m_ModuleEffect.m_Name);
				}
				else
				{
					Debug.LogError("OnTriggerData or caster or recipient is NULL processing module - Unknown");
				}
				return;
			}

			if (_OnTriggerData.m_CasterOrRecipient.IsDead())
			{
				return;
			}
			m_SingleTargetEntry.m_Character = _OnTriggerData.m_CasterOrRecipient;
			TargetList.Add(m_SingleTargetEntry);
			break;
		case ModuleEffect.RecipientType.Source:
			if (Source.IsDead())
			{
				return;
			}
			m_SingleTargetEntry.m_Character = Source;
			TargetList.Add(m_SingleTargetEntry);
			break;
		case ModuleEffect.RecipientType.Target:
			if (CurrentTarget == null || CurrentTarget.IsDead())
			{
				return;
			}
			m_SingleTargetEntry.m_Character = CurrentTarget;
			TargetList.Add(m_SingleTargetEntry);
			break;
		case ModuleEffect.RecipientType.Area:
			Vector3 CenterPosition = _AbilityEffect != null ? _AbilityEffect.m_OriginPosition : Vector3.zero;
			Quaternion CenterRotation = _AbilityEffect != null ? _AbilityEffect.m_OriginRotation : Quaternion.identity;

			// When fired by a trigger with an Area trigger recipient, the trigger's own area data
			// replaces the normal area data.
			if (_OnTriggerData != null && _AbilityEffect != null && _AbilityEffect.m_ModuleEffect.m_OnTriggerRecipient == ModuleEffect.RecipientType.Area)
			{
				_RecipientAreaData = _AbilityEffect.m_ModuleEffect.m_OnTriggerRecipientAreaData;
			}

			// A User anchor centres on this character, and a Target anchor on the current target,
			// or on no one if there is none. Other anchors keep the entry's stored origin.
			if (_RecipientAreaData.m_AnchorType == ModuleEffect.AnchorType.User)
			{
				CenterPosition = m_CharacterBase.transform.position;
				CenterRotation = m_CharacterBase.transform.rotation;
			}
			else if (_RecipientAreaData.m_AnchorType == ModuleEffect.AnchorType.Target)
			{
				if (CurrentTarget == null)
				{
					return;
				}

				CenterPosition = CurrentTarget.transform.position;
				CenterRotation = CurrentTarget.transform.rotation;
			}

			bool GetAllies = false;
			SetCharactersToIgnore(_RecipientAreaData.m_TargetFilterType, _RecipientAreaData.m_AnchorType, CurrentTarget, Source, _RecipientAreaData.m_IncludeAnchor, ref GetAllies);
			TargetList = GameCoreClient.CombatManager.GetTargetsInArea(m_CharacterBase, m_CharactersToIgnore, CenterPosition, CenterRotation, _RecipientAreaData, GetAllies, _RecipientAreaData.m_MaxTargets, _RecipientAreaData.m_SelectionType);
			// The centre is written back to the entry, so later steps such as knock-back from the
			// origin use the same point.
			if (_AbilityEffect != null)
			{
				_AbilityEffect.m_OriginPosition = CenterPosition;
				_AbilityEffect.m_OriginRotation = CenterRotation;
			}
			OriginPosition = CenterPosition;
			break;
		}
	}

	/// <summary>
	/// Only summon entries are checked: they are refused once the module effect has reached its pet
	/// cap.
	/// </summary>
	bool IsValidEffect(AbilityEffect _AbilityEffect)
	{
		ModuleEffect _ModuleEffect = _AbilityEffect.m_ModuleEffect;

		// Additional checks per type
		if (_ModuleEffect.m_EffectType == ModuleEffect.EffectType.SummonPet)
		{
			// Check whether we have exceeded our allowance
			PetList _PetList;
			if (m_ActivePetsByModuleEffect.TryGetValue(_ModuleEffect, out _PetList) == false)
			{
				return true;
			}

			if (_PetList.m_Pets.Count < _ModuleEffect.m_SummonPetData.m_MaxAllowed)
			{
				return true;
			}

			return false;
		}
		return true;
	}

	/// <summary>
	/// Drops one pet from an entry's lists. Once the entry has no pets left it is removed with a
	/// count of 1, and an empty module-effect list is freed.
	/// </summary>
	void RemovePetFromPetList(AbilityEffect _AbilityEffect, PetControl _PetControl)
	{
		PetList _PetList;
		if(m_ActivePetsByAbilityEffect.TryGetValue(_AbilityEffect, out _PetList) == true)
		{
			PetList _PetListByModuleEffect;
			if (m_ActivePetsByModuleEffect.TryGetValue(_AbilityEffect.m_ModuleEffect, out _PetListByModuleEffect) == true)
			{
				_PetListByModuleEffect.m_Pets.Remove(_PetControl);
			}

			_PetList.m_Pets.Remove(_PetControl);
			if (_PetList.m_Pets.Count == 0)
			{
				m_ActivePetsByAbilityEffect.Remove(_AbilityEffect);
				m_AbilityManager.FreePetList(_PetList);

				// Remove the effect from the list
				RemoveEffectFromList(_AbilityEffect, 1);
			}

			if (_PetListByModuleEffect.m_Pets.Count == 0)
			{
				m_ActivePetsByModuleEffect.Remove(_AbilityEffect.m_ModuleEffect);
				m_AbilityManager.FreePetList(_PetListByModuleEffect);
			}
		}
	}

	/// <summary>
	/// Walks backwards, since each removal shrinks m_ActiveTalents.
	/// </summary>
	void RemoveTalentEffects()
	{
		int Count = m_ActiveTalents.Count;
		if (Count > 0)
		{
			for (int i = Count-1; i >= 0; i--)
			{
				RemoveEffectFromList(m_ActiveTalents[i], 0);
			}
		}
	}

	/// <summary>
	/// Rebuilds all talent effects: every talent entry is removed, then each talent with points
	/// spent adds its module, with the points as the stack count.
	/// </summary>
	public void UpdateTalentEffects(SyncTalentArray Talents)
	{
		RemoveTalentEffects();

		int Count = Talents.Count;
		for (int i = 0; i < Count; i++)
		{
			if (Talents[i].m_PointsSpent > 0)
			{
				Talent _Talent = GameCoreClient.TalentDatabase.GetTalent(Talents[i].m_TalentID);
				if (_Talent != null)
				{
					AddTalentModule(m_CharacterBase, _Talent.m_ModuleID, Talents[i].m_PointsSpent);
				}
			}
		}
	}

	/// <summary>
	/// Passives are rebuilt only for players.
	/// </summary>
	public void OnRecalculatePassives()
	{
		if(m_CharacterBase.IsPlayer())
		{
			UpdatePassives();
		}
	}

	/// <summary>
	/// Walks backwards, since each removal shrinks m_ActiveEffects.
	/// </summary>
	void RemovePassives()
	{
		int Count = m_ActiveEffects.Count;
		for(int i = Count-1; i >= 0; i--)
		{
			AbilityEffect _AbilityEffect = m_ActiveEffects[i];
			if(_AbilityEffect.IsPassiveEffect())
			{
				RemoveEffectFromList(_AbilityEffect, 0);
			}
		}
	}

	/// <summary>
	/// Removes passives before adding them again, so repeated calls do not pile up stacks.
	/// Equipment passives are added last, through this handler.
	/// </summary>
	public void UpdatePassives()
	{
		RemovePassives();
		AddPassives();

		GameCoreClient.PlayerInventoryClient.AddEquipmentPassives(this);
	}

	/// <summary>
	/// Each configured passive module is applied with no ability and a zero origin, with this
	/// character as its source.
	/// </summary>
	public void AddPassives()
	{
		int NumPassive = m_CharacterBase.m_CharacterConfig.passives.Length;
		for(int i = 0; i < NumPassive; i++)
		{
			AddModuleExternal(null, m_CharacterBase, Vector3.zero, Quaternion.identity, m_CharacterBase.m_CharacterConfig.passives[i]);
		}
		
	}

	/// <summary>
	/// Only records the cancellation; Update removes the matching entries on the next frame.
	/// </summary>
	public void OnChannelledAbilityCancelled(Ability _Ability, ControllableCharacterBase Source)
	{
		ChannelledAbilityInfo _ChannelledAbilityInfo = GameCoreClient.AbilityManager.AllocateChannelledAbilityInfo();
		_ChannelledAbilityInfo.m_Ability = _Ability;
		_ChannelledAbilityInfo.m_Source = Source;
		m_ChannelledAbilitiesToRemove.Add(_ChannelledAbilityInfo);
	}

	// Remove effects that belong to a cancelled channelled ability
	private void RemovedChannelledAbilityEffects(ChannelledAbilityInfo _ChannelledAbilityInfo)
	{
		int Count = m_ActiveEffects.Count;
		for(int i = Count-1; i >= 0; i--)
		{
			AbilityEffect _AbilityEffect = m_ActiveEffects[i];
			// An entry goes only if both its ability and its source match the cancelled channel
			// and its module effect lacks DoNotRemoveFromChannelling.
			if (_AbilityEffect.m_SourceAbility == _ChannelledAbilityInfo.m_Ability
				&& (_ChannelledAbilityInfo.m_Source == _AbilityEffect.m_Source) 
				&& ((_AbilityEffect.m_ModuleEffect.m_Flags & ModuleEffect.ModuleEffectFlags.DoNotRemoveFromChannelling) == 0))
			{
				RemoveEffectFromList(_AbilityEffect, 0);
			}
		}
	}

	/// <summary>
	/// Each queued info is processed, then returned to the pool, and the queue is emptied.
	/// </summary>
	private void ProcessRemovedChannelledAbilities()
	{
		int Count = m_ChannelledAbilitiesToRemove.Count;
		if (Count > 0)
		{
			for (int i = 0; i < Count; i++)
			{
				RemovedChannelledAbilityEffects(m_ChannelledAbilitiesToRemove[i]);
				GameCoreClient.AbilityManager.FreeChannelledAbilityInfo(m_ChannelledAbilitiesToRemove[i]);
			}
		}

		m_ChannelledAbilitiesToRemove.Clear();
	}

	/// <summary>
	/// Removes every card-buff entry in full and frees them at once.
	/// </summary>
	public void RemoveCardBuffs()
	{
		int Count = m_ActiveEffects.Count;
		for (int i = Count - 1; i >= 0; i--)
		{
			AbilityEffect _AbilityEffect = m_ActiveEffects[i];
			if (_AbilityEffect.IsCardBuff())
			{
				RemoveEffectFromList(_AbilityEffect, 0);
			}
		}

		ProcessFreedEffects();
	}

	/// <summary>
	/// Sets the remaining time of card-buff entries whose duration timer is running; other entries
	/// keep their timers.
	/// </summary>
	public void ModifyCardBuffDurations(int RemainingTime)
	{
		int Count = m_ActiveEffects.Count;
		for (int i = Count - 1; i >= 0; i--)
		{
			AbilityEffect _AbilityEffect = m_ActiveEffects[i];
			if (_AbilityEffect.IsCardBuff() && _AbilityEffect.m_Duration.IsRunning())
			{
				_AbilityEffect.m_Duration.SetRemainingTime(RemainingTime);
			}
		}
	}
}
