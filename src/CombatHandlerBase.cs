/*
 * Holds one character's combat state and rules. It keeps the character's pooled ability handlers,
 * a ring of four auto-attack handlers and one manual-attack handler. It decides whether an ability
 * may be used, starts casts with their animation, sound and effects, and fires weapon auto-attacks
 * on timers. Create must run first because it allocates the timers, the auto-attack handler, the
 * anim slots and the taunt list that the other methods use; Initialise then takes handlers from
 * the ability manager, and OnDisable returns them. Each frame Update delivers finished auto-attack
 * hits, rebuilds the casting flags from every ability handler, then pauses, resumes or fires the
 * weapon timers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Framework;

	[System.Serializable]
	public class CombatHandlerBase
	{
		/// <summary>
		/// Set by EnterCombat and cleared by LeaveCombat and OnEnable; the combat manager register
		/// and deregister calls are guarded by it, so each happens once per combat.
		/// </summary>
		protected bool m_IsInCombat;
		/// <summary>
		/// This flag and the others down to m_RotationDisabledByAbility are cleared at the start of
		/// UpdateAbilities and set again by the ability handlers through ref arguments, so they
		/// only hold this frame's values after that step.
		/// </summary>
		protected bool m_IsCasting;
		protected bool m_IsUninterruptible;
		protected bool m_IsAbilityRunning; // generic anim delay used to stop abilities being re-cast before they are consumed
		protected bool m_RotateToTarget;
		protected bool m_NavigationDisabledByAbility;
		protected bool m_CanCastWhilstMoving;
		protected bool m_RotationDisabledByAbility;
		/// <summary>
		/// Filled through a ref argument during UpdateAbilities; null on any frame where no handler
		/// supplies one.
		/// </summary>
		protected Timer m_ActiveRecastDelay;
		/// <summary>
		/// SetImmediateAutoAttackRestart sets this to 100, and EnterCombat calls that on every new
		/// combat.
		/// </summary>
		protected float m_AutoAttackRestartReduction;
		/// <summary>
		/// Taunting characters in the order they were first added; when the current taunter is
		/// cancelled, the last entry still in the list takes over.
		/// </summary>
		protected List<ControllableCharacterBase> m_TauntTargetList;
		protected ControllableCharacterBase m_TauntTarget;
		protected ControllableCharacterBase m_Target;
		protected ControllableCharacterBase m_CharacterBase;
		/// <summary>
		/// Taken from the ability manager in Initialise without its own Initialise call;
		/// ActivateManualAttack assigns its ability before each cast.
		/// </summary>
		protected AbilityHandler m_ManualAttackAbilityHandler;
		protected AbilityHandler m_TargetModeAbilityHandler;
		/// <summary>
		/// Owns the two weapon entries, index 0 and 1, whose attack timers, DPS and weapon items
		/// the auto-attack code reads.
		/// </summary>
		protected AutoAttackHandler m_AutoAttackHandler;
		/// <summary>
		/// Read by IsCombatPaused; started by SetCombatPausedTimer, and stopped when a cast begins
		/// after the target has been reached.
		/// </summary>
		protected Timer m_CombatPausedTimer;

		// Global cool down (when an ability is used, all the other abilities must use up recast time
		protected Timer m_GlobalRecastDelayTimer;
		/// <summary>
		/// Started for the manual attack's cast time plus 0.1 seconds; auto-attack timers stay
		/// paused until it finishes.
		/// </summary>
		Timer m_ManualAttackDelay;

		/// <summary>
		/// Regular abilities, rebuilt in Initialise in the order of the entries passed in;
		/// UseAbility and UsedAbilityHandler index into this list.
		/// </summary>
		protected List<AbilityHandler> m_AbilityHandlers = new List<AbilityHandler>(64);
		/// <summary>
		/// Holds exactly four handlers after Initialise; NextAvailableAutoAttack cycles through
		/// them with a mask of 3, which assumes four entries.
		/// </summary>
		protected List<AbilityHandler> m_AutoAttackAbilityHandlers = new List<AbilityHandler>(4);
		protected bool m_HasReachedTarget;
		protected bool m_IsCloseToTarget;
		/// <summary>
		/// Counts single-weapon melee auto-attacks so the swing animation alternates.
		/// </summary>
		int m_LastAttackIndex;
		bool m_AutoAttacksDisabled;
		/// <summary>
		/// Ring position of the auto-attack handler handed out last.
		/// </summary>
		int m_NextAvailableAutoAttackHanderIndex;
		/// <summary>
		/// Either 0 or 1; it picks the hand for the next dual-wield manual attack, and each
		/// dual-wield auto-attack sets it.
		/// </summary>
		int m_ManualAttackIndex;

		// bool for safety to stop multiple attemps to query the next ability anim
		bool m_NextAbilityAnimRequested;
		/// <summary>
		/// Cached result that NextAbilityAnim returns to repeat calls within the same frame.
		/// </summary>
		string m_NextAbilityAnim;

		// ability anim stuff;
		AbilityAnimInfo[] m_AbilityAnims = new AbilityAnimInfo[(int)AbilityAnimInfoIndex.MaxNum];
		/// <summary>
		/// Slot that NextAbilityAnim returned last; -1 means the next call starts from the Into
		/// slot.
		/// </summary>
		int m_CurrentAbilityAnimIndex = -1;

		protected int m_QueuedModuleAbility = -1;// -1 none, else set by ModuleEffectImplementerCastCharAnim to synchronise types of channelled ability start/end joint casting rhythm

		public bool IsInCombat() { return m_IsInCombat; }
		public bool IsCasting() { return m_IsCasting; }
		public bool IsUninterruptible() { return m_IsUninterruptible; }
		public bool IsAbilityRunning() { return m_IsAbilityRunning; }
		public bool RotateToTarget() { return m_RotateToTarget; }
		public bool NavigationDisabledByAbility() { return m_NavigationDisabledByAbility; }
		public bool CanCastWhilstMoving() { return m_CanCastWhilstMoving; }
		public bool RotationDisabledByAbility() { return m_RotationDisabledByAbility; }
		public Timer ActiveRecastDelay() { return m_ActiveRecastDelay; }
		public virtual bool IsAlerted() { return false; }
		public virtual bool IsOutsideAggroRadius() { return false; }
		public float AutoAttackRestartReduction() { return m_AutoAttackRestartReduction; }
		public void SetAutoAttackRestartReduction(float Value) { m_AutoAttackRestartReduction = Value; }
		public void SetImmediateAutoAttackRestart() { m_AutoAttackRestartReduction = 100; }

		/// <summary>
		/// The new taunter becomes current at once. A character already in the list keeps its old
		/// position, so after setting A, B and then A again the list is A, B, and cancelling A
		/// falls back to B.
		/// </summary>
		public void SetTauntTarget(ControllableCharacterBase TauntTarget)
		{
			m_TauntTarget = TauntTarget;
			if (!m_TauntTargetList.Contains(TauntTarget))
			{
				m_TauntTargetList.Add(TauntTarget);
			}
		}

		/// <summary>
		/// Removing a character that is not listed leaves the list unchanged but still recomputes
		/// the current taunter from the last entry, or null when the list is empty.
		/// </summary>
		public void CancelTauntTarget(ControllableCharacterBase TauntTarget)
		{
			m_TauntTargetList.Remove(TauntTarget);
			if (m_TauntTargetList.Count > 0)
			{
				m_TauntTarget = m_TauntTargetList[m_TauntTargetList.Count - 1];
			}
			else
			{
				m_TauntTarget = null;
			}
		}

		public virtual ControllableCharacterBase CurrentTarget() { return m_Target; }
		public ControllableCharacterBase Character() { return m_CharacterBase; }
		public List<AbilityHandler> AvailableAbilities() { return m_AbilityHandlers; }
		public Ability TargetModeAbility() { return m_TargetModeAbilityHandler == null ? null : m_TargetModeAbilityHandler.m_Ability; }
		public void ClearTargetModeAbility() { m_TargetModeAbilityHandler = null; }
		public AutoAttackHandler AutoAttackHandler() { return m_AutoAttackHandler; }
		public Timer GlobalRecastDelayTimer() { return m_GlobalRecastDelayTimer; }
		public bool HasReachedTarget() { return m_HasReachedTarget; }
		public void SetHasReachedTarget(bool Value) { m_HasReachedTarget = Value; }
		public bool IsCloseToTarget
		{
			get { return m_IsCloseToTarget; }
			set { m_IsCloseToTarget = value; }
		}

		public void EnableAutoAttacks()
		{
			m_AutoAttacksDisabled = false;
		}

		public void DisableAutoAttacks()
		{
			m_AutoAttacksDisabled = true;
		}

		bool m_HasAttacked;
		public bool HasAttacked()
		{
			return m_HasAttacked;
		}

		public void SetQueuedModuleAbility(int AbilityID) { m_QueuedModuleAbility = AbilityID; }

		bool m_ResetWeaponData;
		public void ResetWeaponData(bool Reset)
		{
			m_ResetWeaponData = Reset;
		}

		// params tell me which hand the attack comes from. (bool)
		void SetAbilityAnimArray(Ability _Ability, bool LeftHand)
		{
			// override existing args if jetpacking 
			if (m_CharacterBase.IsJetpackActive())
			{
				// Jetpack casts always take the right-hand path. Otherwise the requested hand is
				// flipped when the character's animations are mirrored, so the result is the
				// requested hand XOR mirrored: a left request on a mirrored character plays the
				// right variant.
				LeftHand = false;
			}
			else
			{
				// append mirror data based on argument:
				LeftHand = LeftHand ? (m_CharacterBase.AreAnimsMirrored() ? false : true) : (m_CharacterBase.AreAnimsMirrored() ? true : false);
			}

			// reset
			m_NextAbilityAnimRequested = false;
			// Clearing the latch and the slot cursor makes the next NextAbilityAnim call start
			// again from this cast's Into slot.
			m_CurrentAbilityAnimIndex = -1;

			// Slot anim indices come straight from the ability; a slot with index -1 is skipped by
			// NextAbilityAnim.
			m_AbilityAnims[(int)AbilityAnimInfoIndex.Into].m_AnimIndex = (int)_Ability.m_IntoAnim;
			m_AbilityAnims[(int)AbilityAnimInfoIndex.Loop].m_AnimIndex = (int)_Ability.m_LoopAnim;
			m_AbilityAnims[(int)AbilityAnimInfoIndex.OutOf].m_AnimIndex = (int)_Ability.m_OutOfAnim;

			// Only the default branch fills the Loop and OutOf state names. The named cases set
			// just the Into state, so their Loop and OutOf slots keep whatever state names are
			// already stored.
			switch (_Ability.m_IntoAnim)
			{
				case IntoAndLoopCastAnims.ManualAttack:
					{
						if (LeftHand)
						{
							m_AbilityAnims[(int)AbilityAnimInfoIndex.Into].m_AnimState = s_ManualAttackLeft;
						}
						else
						{
							m_AbilityAnims[(int)AbilityAnimInfoIndex.Into].m_AnimState = s_ManualAttack;

                            // if not dual wielding then also pass a random index through here
                            // for varied attack anims
                            if (IsDualWielding()) {
                                // Dual-wield manual attacks pin the animator's variant parameter
                                // to 0.
                                m_CharacterBase.CharacterAnimationController().SetFloatParameter("ManualAttackIndex", 0);
							}
							else {
								int Rand = RandomNumber.Range(0, 1);// assumes max 1 manual attack anim variant per character
								m_CharacterBase.CharacterAnimationController().SetFloatParameter("ManualAttackIndex", Rand);
							}
						}
						break;
					}

				// Special Module casts
				case IntoAndLoopCastAnims.SpecialDirected:
				case IntoAndLoopCastAnims.SpecialAE:
				case IntoAndLoopCastAnims.WeaponBuff:
					{
						if (LeftHand)
						{
							// Both special tables are indexed by the into-anim enum value, so
							// their positions must line up with IntoAndLoopCastAnims.
							m_AbilityAnims[(int)AbilityAnimInfoIndex.Into].m_AnimState = s_AbilitySpecialAnimsLeft[(int)_Ability.m_IntoAnim];
						}
						else
						{
							m_AbilityAnims[(int)AbilityAnimInfoIndex.Into].m_AnimState = s_AbilitySpecialAnims[(int)_Ability.m_IntoAnim];
						}
						break;
					}

				case IntoAndLoopCastAnims.AttackLeft01:
				case IntoAndLoopCastAnims.AttackRight01:
				case IntoAndLoopCastAnims.AttackRight02:
				case IntoAndLoopCastAnims.InstantAbility01:
				case IntoAndLoopCastAnims.InstantAbility02:
				case IntoAndLoopCastAnims.InstantAbility03:
				case IntoAndLoopCastAnims.InstantAbility04:
					{
						// These cases have no left-hand variant, so the hand argument has no
						// effect here.
						m_AbilityAnims[(int)AbilityAnimInfoIndex.Into].m_AnimState = s_AbilitySpecialAnims[(int)_Ability.m_IntoAnim];
						break;
					}

				default: // standard casting anims
					{
						// Standard casts share one set of state names and pick the clip by writing
						// each slot's anim index into its animator float parameter, including -1
						// for unused slots.
						m_AbilityAnims[(int)AbilityAnimInfoIndex.Into].m_AnimState = s_StandardAbilityAnimInfoTable[(int)AbilityAnimInfoIndex.Into].m_AnimState;
						m_AbilityAnims[(int)AbilityAnimInfoIndex.Loop].m_AnimState = s_StandardAbilityAnimInfoTable[(int)AbilityAnimInfoIndex.Loop].m_AnimState;
						m_AbilityAnims[(int)AbilityAnimInfoIndex.OutOf].m_AnimState = s_StandardAbilityAnimInfoTable[(int)AbilityAnimInfoIndex.OutOf].m_AnimState;

						// set the anim index parameters
						m_CharacterBase.CharacterAnimationController().SetFloatParameter(s_StandardAbilityAnimInfoTable[(int)AbilityAnimInfoIndex.Into].m_AnimParameter,
							m_AbilityAnims[(int)AbilityAnimInfoIndex.Into].m_AnimIndex);

						m_CharacterBase.CharacterAnimationController().SetFloatParameter(s_StandardAbilityAnimInfoTable[(int)AbilityAnimInfoIndex.Loop].m_AnimParameter,
							m_AbilityAnims[(int)AbilityAnimInfoIndex.Loop].m_AnimIndex);

						m_CharacterBase.CharacterAnimationController().SetFloatParameter(s_StandardAbilityAnimInfoTable[(int)AbilityAnimInfoIndex.OutOf].m_AnimParameter,
							m_AbilityAnims[(int)AbilityAnimInfoIndex.OutOf].m_AnimIndex);


						break;
					}

			}

		}

		// can call this repeatedly. Returns current ability anim if already queries this cast
		// else continues with the next anim (could be the same as current anim if looping) that isn't unused
		public string NextAbilityAnim()
		{
			// The latch makes repeat calls in one frame return the same value. UpdateAbilities
			// clears it every frame and SetAbilityAnimArray clears it per cast, so only the first
			// call after either one advances the slot.
			if (m_NextAbilityAnimRequested)
			{
				return m_NextAbilityAnim;
			}

			m_NextAbilityAnimRequested = true;

			// Advances to the next slot whose anim index is not -1. Example: with Into 3, Loop -1
			// and OutOf 7, the first frame's call gives the Into state, a later frame's call gives
			// the OutOf state, and the call after that gives null.
			while (m_CurrentAbilityAnimIndex < (int)AbilityAnimInfoIndex.MaxNum - 1)
			{
				m_CurrentAbilityAnimIndex++;

				if (m_AbilityAnims[m_CurrentAbilityAnimIndex].m_AnimIndex != -1)
				{
					// exit cast runs through three cycles of anims: into, loop and out of
					m_NextAbilityAnim = m_AbilityAnims[m_CurrentAbilityAnimIndex].m_AnimState;
					return m_NextAbilityAnim;
				}
			}

			// Past the last slot the cursor returns to -1, and null tells the caller the sequence
			// is over; a following call starts again from Into.
			m_CurrentAbilityAnimIndex = -1;

			m_NextAbilityAnim = null;
			return null;
		}

		public virtual bool CanEnterCombat(ControllableCharacterBase Target) { return true; }

		public void SetCombatPausedTimer(float Duration)
		{
			m_CombatPausedTimer.Start(Duration);
		}

		public void ClearCombatPausedTimer()
		{
			if (!m_CombatPausedTimer.IsStopped())
			{
				m_CombatPausedTimer.Stop();
			}
		}

		public bool IsCombatPaused()
		{
			// Combat counts as paused while this timer's ElapsedTime(true) value stays below 1.
			return m_CombatPausedTimer.ElapsedTime(true) < 1f;
		}


		public void InitialiseWeaponData()
		{
			// Reloads the weapon entries from the character, then makes the same PauseAttackTimers
			// call with false that LeaveCombat uses.
			m_AutoAttackHandler.InitialiseWeapons(m_CharacterBase);
			m_AutoAttackHandler.PauseAttackTimers(m_CharacterBase, false);
		}

		public void StartCasting(AbilityHandler _AbilityHandler, bool LeftHand = false)
		{
			// No availability checks happen here; callers such as UseAbility do them before
			// calling.
			bool TransitionWhilstMoving = true;

			// The anim slots are filled before the handler starts, so the NextAbilityAnim call
			// below returns this cast's first animation.
			SetAbilityAnimArray(_AbilityHandler.m_Ability, LeftHand);

			if (!_AbilityHandler.m_Ability.CanCastWhilstMoving())
			{
				m_CharacterBase.StopMovementForAbility(); // only if not channelled as we already deal with this at update stage
			}

			// Starting a cast once the target has been reached ends any combat pause.
			if (HasReachedTarget())
			{
				ClearCombatPausedTimer();
			}

			_AbilityHandler.StartCasting(this);
			string anim = NextAbilityAnim();

			// Override here to send through ability flags
			if (!StringExt.IsNullOrEmpty(anim))
			{
				// The moving form of the animation is used only when the character is moving and
				// the ability allows casting while moving; a null or empty name plays nothing.
				m_CharacterBase.SetAttackAnim(anim, -1, -1, m_CharacterBase.IsMoving() && (_AbilityHandler.m_Ability.CanCastWhilstMoving() == TransitionWhilstMoving));
			}

			// Auto-attack timers are paused with a true flag for every ability except a manual
			// attack.
			m_AutoAttackHandler.PauseAttackTimers(m_CharacterBase, !_AbilityHandler.m_Ability.IsManualAttack());

			// Sound
			if (_AbilityHandler.m_Ability.m_CastingSFXID != 0)
			{
				// The looping cast sound's controller is kept on the handler; the one-shot sound
				// below is not stored.
				_AbilityHandler.m_CastingSFXController = GameCoreClient.AudioManager.PlaySFX(_AbilityHandler.m_Ability.m_CastingSFXID, m_CharacterBase.transform, false, true);

			}
			// Oneshot SFX
			if (_AbilityHandler.m_Ability.m_OneShotSFXID != 0)
			{
				GameCoreClient.AudioManager.PlaySFX(_AbilityHandler.m_Ability.m_OneShotSFXID, m_CharacterBase.transform);
			}

			// VFX
			if (_AbilityHandler.m_Ability.m_VFXData.m_ApplyVFX != ModuleEffect.VFXType.None)
			{
				if (_AbilityHandler.m_Ability.m_VFXData.m_CastingVFXID != 0)
				{
					int VFXRefID = 0;

					// if single type vfx
					if (_AbilityHandler.m_Ability.m_VFXData.m_ApplyVFX == ModuleEffect.VFXType.Single)
					{
						// The Single type uses the ID as the prefab directly. Any other type
						// treats the ID as a key into an order table whose prefab is picked by the
						// character's Order value; the ID stays 0 when that lookup fails, and
						// nothing spawns.
						VFXRefID = _AbilityHandler.m_Ability.m_VFXData.m_CastingVFXID;
					}
					else
					{
						OrderVFXEntry OrderEntry = GameCoreClient.AbilityManager.GetOrderVFX(_AbilityHandler.m_Ability.m_VFXData.m_CastingVFXID);

						if (OrderEntry != null)
						{
							Order _Order = m_CharacterBase.Order();
							VFXRefID = OrderEntry.m_VFXPrefabs[(int)_Order];
						}
					}

					// if valid prefab, then instantiate and get reference to handler
					if (VFXRefID != 0)
					{
						// instantiate
						int Idx = (_AbilityHandler.m_Ability.m_VFXData.m_AttachPoint == VFXAttachPoint.Hands || _AbilityHandler.m_Ability.m_VFXData.m_AttachPoint == VFXAttachPoint.Feet) ? 2 : 1;
						// Hands and Feet attach points spawn two instances, one per side through
						// vfxCnt, and other points spawn one; the handler's VFX array needs two
						// slots for the first case.
						for (int vfxCnt = 0; vfxCnt < Idx; vfxCnt++)
						{
							VFXHandler _VFXHandler = GameCoreClient.PoolInstantiate(VFXRefID, true) as VFXHandler;

							if (_VFXHandler != null)
							{
								_AbilityHandler.m_CastingVFXHandlers[vfxCnt] = _VFXHandler;

								if (_AbilityHandler.m_Ability.m_VFXData.m_ApplyCastersRotation)
								{
									// Applies the caster's world rotation on top of the prefab's
									// own local rotation before parenting.
									_VFXHandler.transform.localRotation = m_CharacterBase.transform.rotation * _VFXHandler.transform.localRotation;
								}

								if (_AbilityHandler.m_Ability.m_VFXData.m_MatchVFXToCastTime)
								{
									if (_AbilityHandler.m_CastingVFXHandlers != null)
									{
										// Lifetime follows the ability's raw cast time rather than
										// CalcCastTime, with a floor of 0.1 seconds: a cast time
										// of 0 gives 0.1.
										_AbilityHandler.m_CastingVFXHandlers[vfxCnt].SetLifetime(Mathf.Max(0.1f, _AbilityHandler.m_Ability.m_CastTime));
									}
								}

								m_CharacterBase.ParentTransformToVFXAttachmentPoint(_VFXHandler, _AbilityHandler.m_Ability.m_VFXData.m_AttachPoint, vfxCnt);
							}
						}
					}
				}
			}

		}

		public void SetVFXTarget(VFXHandler[] VFXHandlers, bool OneShot, ControllableCharacterBase _CurrentTarget = null)
		{
			// Falls back to the current target, and returns without change when there is no target
			// or the target has no chest bone.
			if (_CurrentTarget == null)
			{
				_CurrentTarget = CurrentTarget();
			}

			if (_CurrentTarget == null)
			{
				return;
			}

			Transform TargetTransform = _CurrentTarget.VFXAttachBone(VFXAttachPoints.Chest);

			if (TargetTransform == null)
			{
				return;
			}

			int vfxCount = VFXHandlers.Length;
			for (int vfxCnt = 0; vfxCnt < vfxCount; vfxCnt++)
			{
				if (VFXHandlers[vfxCnt] != null)
				{
					Vector3 npcDirection = (TargetTransform.position - m_CharacterBase.transform.position).normalized;
					// The aim point is pulled back toward the caster by the target's range
					// modifier. Example: a chest bone 10 units away with a modifier of 1 puts the
					// point 9 units from the caster on the same line.
					VFXHandlers[vfxCnt].SetTarget(TargetTransform.position - npcDirection * _CurrentTarget.m_CharacterConfig.rangeModifier, OneShot);
				}
			}
		}

		/// <summary>
		/// The base version indexes the ability list directly, so an out-of-range index throws.
		/// </summary>
		public virtual AbilityHandler UsedAbilityHandler(int Index) { return m_AbilityHandlers[Index]; }

		/// <summary>
		/// Passed to the auto navigator as the cancel callback when an out-of-range ability is
		/// queued. It announces the un-queue, stops the run to the target, and leaves combat only
		/// when no NPC targets this character, no ability is running and combat is active.
		/// </summary>
		public void CancelQueuedAbility()
		{
			GameEventManager.OnAbilityQueued.Invoke(m_CharacterBase.QueuedAbilityHandler(), false);
			m_CharacterBase.CancelRunToTarget();

			if (GameCoreClient.CombatManager.NumNPCsWithTarget(m_CharacterBase) == 0 &&
				!IsAbilityRunning() &&
				IsInCombat())
			{
				LeaveCombat();
			}
		}

		public void LoseTargetAndLeaveCombat()
		{
			// If you have lost your thread and target, there seems no point any longer continuing to follow down an auto navigation route
			// reaction to explosion in cliff, environment death, etc
			GameEventManager.OnTargetSelected.Invoke(null);
			m_CharacterBase.CancelRunToTarget();

			// Same leave-combat guard as in CancelQueuedAbility.
			if (GameCoreClient.CombatManager.NumNPCsWithTarget(m_CharacterBase) == 0 &&
				!IsAbilityRunning() &&
				IsInCombat())
			{
				LeaveCombat();
			}
		}

		public void UseAbility(int Index, bool LeftHand = false)
		{
			AbilityHandler _AbilityHandler = UsedAbilityHandler(Index);

			// Target-mode abilities only toggle aiming here. Every other ability ends target mode,
			// then for players goes through queue and range handling before casting; NPCs cast
			// straight away with no availability check.
			if (_AbilityHandler.m_Ability.ActivateTargetMode())
			{
				// A new or different target-mode ability starts aiming. Pressing the same one
				// again only announces Off, and the stored handler stays until
				// ClearTargetModeAbility is called.
				if (m_TargetModeAbilityHandler == null || _AbilityHandler.m_Ability != m_TargetModeAbilityHandler.m_Ability)
				{
					m_TargetModeAbilityHandler = _AbilityHandler;
					GameEventManager.OnTargetModeChanged.Invoke(_AbilityHandler.m_Ability, ControllableCharacterBase.TargetModeState.Initiated);
					m_CharacterBase.CancelAutoNavigation();
				}
				// second press turns off targeting
				else if (_AbilityHandler.m_Ability == m_TargetModeAbilityHandler.m_Ability)
				{
					GameEventManager.OnTargetModeChanged.Invoke(_AbilityHandler.m_Ability, ControllableCharacterBase.TargetModeState.Off);
				}
			}
			else // normal ability use
			{
				// Cancel target mode no matter what ability was used
				if (m_TargetModeAbilityHandler != null)
				{
					GameEventManager.OnTargetModeChanged.Invoke(m_TargetModeAbilityHandler.m_Ability, ControllableCharacterBase.TargetModeState.Off);
				}

				if (m_CharacterBase.IsPlayer())
				{
					//---- Queueing

					// toggle queued off if same button pressed
					if (m_CharacterBase.QueuedAbilityHandler() != null)
					{
						// toggle queued off and return
						bool AlreadyQueued = m_CharacterBase.QueuedAbilityHandler() == _AbilityHandler;
						// Any new press cancels auto-navigation toward the queued ability;
						// pressing the queued one again also returns here, which toggles it off.
						m_CharacterBase.CancelAutoNavigation();
						if (AlreadyQueued)
						{
							return;
						}
					}

					// if ability unavailable due to no target... just cycle target and return
					AbilityStatus status = IsAbilityAvailable(_AbilityHandler, false, false, false, true);
					// The status is checked with range on. With no target, the combat manager
					// cycles once and the status is checked again, so a single press can both pick
					// a target and cast.
					if (status == AbilityStatus.NoTarget)
					{
						// no target, so cycle targets then
						GameCoreClient.CombatManager.QueueCycleTarget();
						GameCoreClient.CombatManager.HandleTargetCycling();
					}

					status = IsAbilityAvailable(_AbilityHandler, false, false, false, true);
					if (status == AbilityStatus.NoTarget)
					{
						return;
					}

					// else if out of range, queue up then return
					else if (status == AbilityStatus.OutOfRange)
					{
						// Out of range queues the ability on the auto navigator, with
						// CancelQueuedAbility as its cancel callback. Any status other than
						// NoTarget and OutOfRange, such as Silenced, falls through to
						// StartCasting.
						m_CharacterBase.AutoNavigator().InitialiseQueuedAbility(CurrentTarget().gameObject, _AbilityHandler, null, CancelQueuedAbility, LeftHand);
						return;
					}
				}

				StartCasting(_AbilityHandler, LeftHand);
			}
		}

		public void CancelTargetMode()
		{
			// Only announces Off; the stored target-mode handler is not cleared here.
			if (m_TargetModeAbilityHandler != null)
			{
				GameEventManager.OnTargetModeChanged.Invoke(m_TargetModeAbilityHandler.m_Ability, ControllableCharacterBase.TargetModeState.Off);
			}
		}

		public bool CanUseManualAttacks()
		{
			// These should already be checked in the AbilityAvailable function but without them
			// We will get odd behaviour on click release (ie, attack once without holding button)
			if (m_CharacterBase.IsJetpackInTransition())
			{
				return false;
			}

			if (m_GlobalRecastDelayTimer.IsRunning())
			{
				return false;
			}

			if (IsAbilityRunning() || m_CharacterBase.IsDead() || m_CharacterBase.GetStatsComponent().IsStunned())
			{
				return false;
			}

			// Check for cancelling with auto attack anims, but only if we are not
			// in the middle of the manual attack anim - stops button mash bug
			if (m_CharacterBase.CharacterAnimationController().IsAttackAnimPlaying() && !m_CharacterBase.CharacterAnimationController().IsManualAttack())
			{
				// ALLOW CANCELLING OF DEFAULT ATTACK BY USING ABILITY AT A FIXED CANCEL POINT
				if (m_CharacterBase.CharacterAnimationController().NormalisedAnimTimeOnLayer(1) < 0.5f)
				{
					// A default attack animation can be cancelled only after half its length on
					// animator layer 1. At a normalised time of 0.4 the manual attack is refused.
					return false;
				}
			}

			return true;
		}

		public virtual AbilityStatus IsAbilityAvailable(AbilityHandler _AbilityHandler, bool ModifyStateForTargetAndRange = false, bool IsCasting = false, bool CastFinished = false, bool CheckRange = true)
		{
			// Checks run in priority order and return the first failure: jetpack transition, null
			// or dead, player item requirement, silence, stun, resource cost, readiness before a
			// cast, then target and range. IsCasting and CastFinished skip the readiness checks
			// for re-checks during or after a cast.
			bool TransitionIsWhilstMoving = true;

			// these take priority over all other checks -> exclude from game entirely
			if (m_CharacterBase.IsJetpackInTransition())
			{
				return AbilityStatus.Unavailable;
			}

			if (_AbilityHandler == null || _AbilityHandler.m_Ability == null || m_CharacterBase.IsDead())
			{
				return AbilityStatus.Unavailable;
			}

			// Player? -> check if item requirement is met. Could implement for NPCs, but will need to know what they have equipped
			if (m_CharacterBase.IsPlayer() && _AbilityHandler.m_Ability.m_RequiredItemType != ConditionalData.WieldType.None)
			{
				// An IsWielding result of -1 means no matching item is wielded.
				if (GameCoreClient.PlayerInventoryClient.IsWielding(_AbilityHandler.m_Ability.m_RequiredItemType) == -1)
				{
					return AbilityStatus.ItemRequirementNotMet;
				}
			}

			// Is character silenced? 
			if (m_CharacterBase.GetStatsComponent().IsSilenced())
			{
				return AbilityStatus.Silenced;
			}

			// Is character stunned? 
			if (m_CharacterBase.GetStatsComponent().IsStunned())
			{
				return AbilityStatus.Stunned;
			}

			// State independent checks
			bool ShouldCheckResourceCost = IsCasting && _AbilityHandler.m_Ability.IsChannelled() == TransitionIsWhilstMoving;
			// The cost check is skipped only while casting a channelled ability; every other call
			// compares the modified cost with the current resource.
			if (!ShouldCheckResourceCost && CalcResourceCost(_AbilityHandler.m_Ability) > m_CharacterBase.GetStatsComponent().m_CurrentResource)
			{
				return AbilityStatus.InsufficientMana;
			}

			// on casting state we do extra checks
			if (!IsCasting && !CastFinished)
			{
				// Handler availability, a running generic ability and the global cooldown are only
				// checked before a cast starts.
				if (!_AbilityHandler.IsAvailable() || IsAbilityRunning())// generic anims 
				{
					return AbilityStatus.Unavailable;
				}

				if (m_GlobalRecastDelayTimer.IsRunning())
				{
					return AbilityStatus.GlobalCoolDownRunning;
				}
			}

			// Target checks
			if (!_AbilityHandler.m_Ability.IsSelfTargeting() && !_AbilityHandler.m_Ability.ActivateTargetMode())
			{
				ControllableCharacterBase _Target = m_CharacterBase.CombatHandler().CurrentTarget();

				// The caster itself, a missing target and a dead target all count as no target.
				if (_Target == m_CharacterBase || _Target == null || _Target.IsDead())
				{
					return AbilityStatus.NoTarget;
				}

				// Transition distance checks
				if (CheckRange)
				{
					// During a cast only channelled abilities keep being range-checked.
					if (!IsCasting || _AbilityHandler.m_Ability.IsChannelled())
					{
						float Threshold = m_CharacterBase.m_CharacterConfig.rangeModifier;
						Threshold += _Target.m_CharacterConfig.rangeModifier;

						// The compared value is the straight-line distance from Vector3.magnitude.
						float distanceToTargetSq = (_Target.transform.position - m_CharacterBase.transform.position).magnitude;

						// Range is extended by both characters' range modifiers, and by a further
						// 20% once the cast has finished. Example: range 10 with modifiers 0.5 and
						// 1.5 gives 12, or 14.4 after the cast.
						float MaxRange = _AbilityHandler.m_Ability.m_Range + Threshold;

						// Distance to target with extended range for AE
						if (CastFinished)
						{
							MaxRange = MaxRange * 1.2f;
						}

						if (distanceToTargetSq > MaxRange)
						{
							return AbilityStatus.OutOfRange;
						}
					}
				}
			}
			return AbilityStatus.Available;
		}

		public virtual void Create(ControllableCharacterBase _CharacterBase)
		{
			// Must run before anything else, since it allocates every timer, the auto-attack
			// handler, the taunt list and the anim slots. Each slot starts with anim index -1, so
			// nothing plays until a cast fills it.
			m_CharacterBase = _CharacterBase;
			m_CombatPausedTimer = new Timer();
			m_GlobalRecastDelayTimer = new Timer();
			m_ManualAttackDelay = new Timer();
			m_AutoAttackHandler = new AutoAttackHandler(_CharacterBase);
			for (int Integer = 0; Integer < m_AbilityAnims.Length; Integer++) { m_AbilityAnims[Integer] = new AbilityAnimInfo(-1, null, null); }
			m_TauntTargetList = new List<ControllableCharacterBase>(4);
		}

		public virtual void OnEnable()
		{
			// Only clears the combat flag; it neither registers nor deregisters with the combat
			// manager.
			m_IsInCombat = false;
		}

		public virtual void OnDisable()
		{
			// Combat is left before handlers are released, so deregistration and the leave-combat
			// trigger run first; then every handler taken in Initialise goes back to the ability
			// manager and the weapon and combat timers stop.
			if (m_IsInCombat)
			{
				LeaveCombat();
			}

			int listCount = m_AbilityHandlers.Count;
			for (int Integer = 0; Integer < listCount; Integer++)
			{
				GameCoreClient.AbilityManager.FreeAbilityHandler(m_AbilityHandlers[Integer]);
			}

			listCount = m_AutoAttackAbilityHandlers.Count;
			for (int Integer = 0; Integer < listCount; Integer++)
			{
				GameCoreClient.AbilityManager.FreeAbilityHandler(m_AutoAttackAbilityHandlers[Integer]);
			}

			GameCoreClient.AbilityManager.FreeAbilityHandler(m_ManualAttackAbilityHandler);

			for (int Integer = 0; Integer < m_AutoAttackHandler.m_Entries.Length; Integer++)
				m_AutoAttackHandler.m_Entries[Integer].m_AttackTimer.Stop();

			m_CombatPausedTimer.Stop();
			m_GlobalRecastDelayTimer.Stop();
		}

		public virtual void Initialise(AbilityListEntry[] Abilities)
		{
			// Rebuilds handlers from the pool: one per list entry, four auto-attack handlers with
			// no ability ID, and one manual-attack handler; taunt state is reset. It needs Create
			// first because it clears the taunt list.
			m_AbilityHandlers.Clear();

			for (int Integer = 0; Integer < Abilities.Length; Integer++)
			{
				AbilityHandler _AbilityHandler = GameCoreClient.AbilityManager.NextAbilityHander();
				_AbilityHandler.Initialise(Abilities[Integer].m_AbilityID, false);

				m_AbilityHandlers.Add(_AbilityHandler);
			}


			m_AutoAttackAbilityHandlers.Clear();

			// Four matches the mask used by NextAvailableAutoAttack.
			for (int Integer = 0; Integer < 4; Integer++)
			{
				AbilityHandler _AbilityHandler = GameCoreClient.AbilityManager.NextAbilityHander();
				_AbilityHandler.Initialise(-1, true);

				m_AutoAttackAbilityHandlers.Add(_AbilityHandler);
			}

			m_ManualAttackAbilityHandler = GameCoreClient.AbilityManager.NextAbilityHander();
			m_TauntTargetList.Clear();
			m_TauntTarget = null;
		}

		public virtual void Update()
		{
			// Finished auto-attack hits are handled before the flags are rebuilt, and the flags
			// are rebuilt before UpdateAutoAttack reads IsAbilityRunning to decide whether to
			// pause.
			UpdateAutoAttacks();
			UpdateAbilities();
			UpdateAutoAttack();
		}

		public bool IsDualWielding() { return m_AutoAttackHandler.IsDualWielding(); }

		void ResetWeaponTimers(int weaponIndex)
		{
			// Reloads weapon data. When dual wielding and the weapon due next is the one that just
			// attacked, it swaps the two remaining times so the other hand swings next. Example:
			// weapon 0 attacked with 0.2 left against 0.8 on weapon 1; after the swap weapon 0 has
			// 0.8 and weapon 1 has 0.2.
			m_AutoAttackHandler.InitialiseWeapons(m_CharacterBase, true);

			if (m_AutoAttackHandler.IsDualWielding())
			{
				// A tie picks weapon 0.
				int weaponIndexToUse = m_AutoAttackHandler.m_Entries[1].m_AttackTimer.RemainingTime() < m_AutoAttackHandler.m_Entries[0].m_AttackTimer.RemainingTime() ? 1 : 0;
				if (weaponIndexToUse == weaponIndex)
				{
					// XOR with 1 gives the other hand.
					int weaponIndexToUseEquip = weaponIndexToUse ^ 1;

					float tempTime = m_AutoAttackHandler.m_Entries[weaponIndexToUse].m_AttackTimer.RemainingTime();
					m_AutoAttackHandler.m_Entries[weaponIndexToUse].m_AttackTimer.Start(m_AutoAttackHandler.m_Entries[weaponIndexToUseEquip].m_AttackTimer.RemainingTime());
					m_AutoAttackHandler.m_Entries[weaponIndexToUseEquip].m_AttackTimer.Start(tempTime);
				}
			}
			// Clearing the flag makes this a one-shot reset requested through ResetWeaponData.
			m_ResetWeaponData = false;
		}

		public bool IsCurrentTargetAttackable(bool CheckAngleDelta = false, bool ExtendRange = false)
		{
			ControllableCharacterBase _CurrentTarget = CurrentTarget();

			if (_CurrentTarget == null)
			{
				return false;
			}

			float distanceToTargetSq = (m_CharacterBase.transform.position - _CurrentTarget.transform.position).magnitude;
			// Reach is the weapon range plus both range modifiers plus 0.25, or plus 3 when
			// ExtendRange is set. Example: weapon range 2 and modifiers of 0.5 each give 3.25, or
			// 6 when extended.
			float attackDistance = m_CharacterBase.CharacterAttachmentHandler().GetWeaponRange() + m_CharacterBase.m_CharacterConfig.rangeModifier + (ExtendRange ? 3 : 0.25f);
			attackDistance += _CurrentTarget.m_CharacterConfig.rangeModifier;

			// Distance to target check
			if (distanceToTargetSq > attackDistance)
			{
				return false;
			}

			// Target angle check
			if (CheckAngleDelta)
			{
				Vector3 dir = (_CurrentTarget.transform.position - m_CharacterBase.transform.position);
				// always use local y-axis rotation for attention range
				float radians = Mathf.Atan2(dir.x, dir.z);
				float degAngle = radians * Mathf.Rad2Deg;
				degAngle = Mathf.DeltaAngle(degAngle, m_CharacterBase.transform.rotation.eulerAngles.y);
				float ConstrainedAngle = FloatExt.ConstrainSignedAngle(degAngle);

				// only engage attacking if difference between local axis angles is within 45 degrees
				if (Mathf.Abs(ConstrainedAngle) > 45f)
				{
					return false;
				}
			}

			return true;
		}

		protected void UpdateAutoAttack()
		{
			// Handle paused timers during game pauses / attacks etc
			if (!IsInCombat() || m_CharacterBase.IsDead())
			{
				return;
			}

			// players only, timer for combat to start again
			// Debug Note: Added to fix bug where Q->W with auto attack game, causes red circle to appear on player
			if (m_CharacterBase.IsPlayer())
			{
				// For a player without auto-retaliate, a paused combat restarts the pause timer
				// with 5 seconds.
				if (IsInCombat() && !CombatManager.AutoRetaliate && IsCombatPaused())
				{
					// if on resume, set new timer
					SetCombatPausedTimer(5.0f);
				}
			}

			// Timers pause on any blocker: disabled attacks, a running ability, combat or game
			// pause, locked locomotion, not near the target, target beyond extended reach, stun, a
			// manual attack still inside its delay, or a queued ability.
			if (m_AutoAttacksDisabled || IsAbilityRunning() || IsCombatPaused() || GameCoreClient.IsGamePaused() ||
				m_CharacterBase.CharacterAnimationController().IsLocomotionDisabled() ||
				(!HasReachedTarget() && !IsCloseToTarget) ||
				!IsCurrentTargetAttackable(false, true) ||
				m_CharacterBase.GetStatsComponent().IsStunned() ||
				!m_ManualAttackDelay.IsFinished() ||
				m_CharacterBase.QueuedAbilityHandler() != null)
			{
				m_AutoAttackHandler.PauseAttackTimers(m_CharacterBase, false);
			}
			else
			{
				m_AutoAttackHandler.ResumeAttackTimers(m_CharacterBase);
			}

			// Weapon 0 wins when both are ready in the same frame; weapon 1 waits for a later
			// frame.
			if (m_AutoAttackHandler.IsReadyToAttack(0))
			{
				PerformAutoAttack(0);

				// A pending weapon reset is applied only right after an attack.
				if (m_ResetWeaponData)
				{
					ResetWeaponTimers(0);
				}
			}
			else if (m_AutoAttackHandler.IsReadyToAttack(1))
			{
				PerformAutoAttack(1);
				if (m_ResetWeaponData)
				{
					ResetWeaponTimers(1);
				}
			}
		}

		float GetWeaponLevelDamageMod(int WeaponIndex, ref int WeaponLevel)
		{
			// WeaponLevel is forced to 0, so the modifier is always 1 and damage passes through
			// unchanged.
			WeaponLevel = 0;
			return 1f + WeaponLevel * 0.25f;
		}


		AbilityHandler NextAvailableAutoAttack()
		{
			// The index advances before it is read, so the first call returns entry 1 and entry 3
			// wraps to 0; each handler is reused every fourth attack.
			m_NextAvailableAutoAttackHanderIndex = (m_NextAvailableAutoAttackHanderIndex + 1) & 3; // max is 4
			return m_AutoAttackAbilityHandlers[m_NextAvailableAutoAttackHanderIndex];
		}

		public void ActivateManualAttack(Ability ManualAttackAbility)
		{
			m_ManualAttackAbilityHandler.m_Ability = ManualAttackAbility;

			// left only for combat handlers with single weapon, else alternate for dual wield only
			bool LeftHand = !IsDualWielding() && m_AutoAttackHandler.WeaponItem(0) != null;
			StartCasting(m_ManualAttackAbilityHandler, LeftHand ? true : IsDualWielding() && (m_ManualAttackIndex == 1));
			m_ManualAttackIndex = (m_ManualAttackIndex + 1) & 1;

			// CalcCastTime returns the raw cast time for manual attacks, so auto-attacks are
			// blocked for the cast time plus 0.1 seconds: 0.5 gives 0.6.
			float castTime = CalcCastTime(ManualAttackAbility);
			m_ManualAttackDelay.Start(castTime + 0.1f);
		}

		protected virtual void PerformAutoAttack(int WeaponIndex)
		{
			// Picks the swing animation, plays the weapon sound and arms the next ring handler.
			// Damage is not dealt here; it lands when UpdateAutoAttacks sees that handler's cast
			// timer finish.
			m_HasAttacked = true;

			// anim
			string Anim = "AttackRight";
			int EquipWeaponIndex = -1;
			// When dual wielding, weapon 0 plays AttackLeft and weapon 1 plays AttackRight. The
			// manual-attack index is synced so the next manual attack uses the other hand, and the
			// delay comes from the other weapon.
			if (m_AutoAttackHandler.IsDualWielding())
			{
				// stop odd looping when dual wielding
				if (WeaponIndex == 0) { m_ManualAttackIndex = 0; Anim = "AttackLeft"; }
				else { m_ManualAttackIndex = 1; }	// Right anim is assumed for any weaponIndex1 anim stance
				// update the weapon we need to equip
				EquipWeaponIndex = (WeaponIndex == 0) ? 1 : 0;
			}
			else if (!m_AutoAttackHandler.IsRangedWeapon(WeaponIndex))// includes unarmed && sword / shield type Anim == "AttackRight"
			{
				// Single non-ranged weapons alternate: counter values 0, 1, 2 play AttackRight02,
				// AttackRight, AttackRight02. Ranged weapons always play AttackRight.
				if ((m_LastAttackIndex & 1) == 0) // alternating attacks - shield attack ignored
					Anim = "AttackRight02";

				m_LastAttackIndex++;
			}

			float Delay = (EquipWeaponIndex != -1) ? m_AutoAttackHandler.AttackDelay(EquipWeaponIndex) : m_AutoAttackHandler.AttackDelay(WeaponIndex);// overriden in ranged weapon versions (bows)

			// sfx for auto attack weapons
			WeaponItem _WeaponItem = AutoAttackHandler().WeaponItem(WeaponIndex);
			if (_WeaponItem != null)
			{
				if (_WeaponItem.m_AutoAttackSFX != 0)
				{
					GameCoreClient.AudioManager.PlaySFX(_WeaponItem.m_AutoAttackSFX, m_CharacterBase.transform);
				}
			}
			// The moving variant is requested while the target has not yet been reached.
			m_CharacterBase.SetAttackAnim(Anim, Delay, 0.66f, !HasReachedTarget());

			int WeaponLevel = 0;
			float LevelDamageModifier = GetWeaponLevelDamageMod(WeaponIndex, ref WeaponLevel);
			float Damage = m_AutoAttackHandler.WeaponDamage(WeaponIndex);
			Damage = Damage * LevelDamageModifier;

			// Damage is updated in animation call back so ability trigger time reflects the next anim segment (attack while moving variant appends stuff)
			AbilityHandler _AbilityHandler = NextAvailableAutoAttack();
			// The hit lands at the weapon's apply-damage time, capped by the delay; a delay of 0.8
			// with an apply time of 1.0 gives 0.8, which becomes the ring handler's cast time.
			float AbilityApplyDamageTime = Mathf.Min(Delay, m_AutoAttackHandler.WeaponApplyDamageTime(WeaponIndex));

			_AbilityHandler.m_Ability.m_CastTime = AbilityApplyDamageTime;

			Element _Element = m_AutoAttackHandler.WeaponElement(WeaponIndex);

			// A weapon without an element uses the character's base element.
			if (_Element == Element.None) { _Element = m_CharacterBase.BaseElement(); }
			_AbilityHandler.SetAutoAttackInfo(CurrentTarget(), Damage, _Element, WeaponIndex);
			// A null caster is passed here, while regular casts pass this handler.
			_AbilityHandler.StartCasting(null);
		}

		public virtual void EnterCombat(ControllableCharacterBase Source)
		{
			// Only the first call in a combat does anything. It queues the OnEnterCombat trigger,
			// registers with the combat manager, resets the reached-target and HasAttacked flags
			// and requests an immediate auto-attack restart.
			if (!IsInCombat())
			{
				m_CharacterBase.SecondPhaseAbilityEffectHandler().AddEntry(m_CharacterBase, ModuleEffect.TriggerType.OnEnterCombat, 0, Element.None, -1, DamageHealFlags.None, 0, 0, -1);

				GameCoreClient.CombatManager.RegisterCharacter(m_CharacterBase);
				m_IsInCombat = true;
				SetHasReachedTarget(false);
				SetImmediateAutoAttackRestart();
				m_HasAttacked = false;
			}
		}

		public virtual void LeaveCombat()
		{
			// Auto-attack hits not yet delivered are always dropped, even outside combat; the rest
			// runs only while in combat and mirrors EnterCombat.
			CancelAutoAttacks();

			if (IsInCombat())
			{
				GameCoreClient.CombatManager.DeregisterCharacter(m_CharacterBase);
				m_IsInCombat = false;
				m_AutoAttackHandler.PauseAttackTimers(m_CharacterBase, false);// false, button down separately

				m_CharacterBase.SecondPhaseAbilityEffectHandler().AddEntry(m_CharacterBase, ModuleEffect.TriggerType.OnLeaveCombat, 0, Element.None, -1, DamageHealFlags.None, 0, 0, -1);
				SetHasReachedTarget(false);
			}
		}

		public AbilityHandler CancelAbilityCasting()
		{
			// Stops only the first regular ability whose cast timer is running, then any running
			// manual attack, and always lifts the ability movement stop. Only the regular handler
			// is returned, or null if none was casting.
			AbilityHandler _CancelledAbility = null;

			// Cancel particular ability (timer clear mostly for player )
			int AbilityHandlersCount = m_AbilityHandlers.Count;
			for (int Integer = 0; Integer < AbilityHandlersCount; Integer++)
			{
				if (m_AbilityHandlers[Integer].m_CastTimer.IsRunning())
				{
					m_AbilityHandlers[Integer].CancelCasting(this);
					_CancelledAbility = m_AbilityHandlers[Integer];

					if (_CancelledAbility.m_Ability.IsChannelled())
					{
						GameEventManager.OnChannelledAbilityCancelled.Invoke(_CancelledAbility.m_Ability, m_CharacterBase);

						// Some abilities put CD on when cast starts, but channelled abilities overide this and start
						// the cd timer on cast cancel -> to avoid abuse do a check here
						if (!m_AbilityHandlers[Integer].m_Ability.InitiateCoolDownOnCastStart())
						{
							// A channelled ability whose cooldown does not start with the cast
							// gets its full modified cooldown now.
							m_AbilityHandlers[Integer].m_CoolDownTimer.Start(CalcCooldownTime(m_AbilityHandlers[Integer].m_Ability));
						}
					}

					// stop the looping idle stance
					// Derived characters will override this to use the right stance
					m_CharacterBase.SetIdleAnim(0, -1, 0);
					m_CharacterBase.SetIdleAnim(1, -1, 0);
					break;
				}
			}

			if (m_ManualAttackAbilityHandler.m_CastTimer.IsRunning())
			{
				m_ManualAttackAbilityHandler.CancelCasting(this);
				m_CharacterBase.SetIdleAnim(0, -1, 0);
				m_CharacterBase.SetIdleAnim(1, -1, 0);
			}

			m_CharacterBase.CancelStopMovementForAbility();

			return _CancelledAbility;
		}

		public virtual void InterruptCasting(float Cooldown)
		{
			// Determine ability casting
			AbilityHandler _InterrupterAbility = CancelAbilityCasting();

			if (_InterrupterAbility != null)
			{
				// Time is the cooldown already left if it started at cast start, otherwise 0. A
				// longer interrupt cooldown wins: 5 against 3 left restarts the timer at 5.
				// Otherwise channelled abilities restart at the larger of their modified cooldown
				// and the interrupt value, and other abilities keep their timer.
				float Time = _InterrupterAbility.m_Ability.InitiateCoolDownOnCastStart() ? _InterrupterAbility.CooldownTimer().RemainingTime() : 0f;
				if (Cooldown > Time)// max of both
				{
					_InterrupterAbility.m_CoolDownTimer.Start(Cooldown);
				}
				// Channelled abilities already have a cooldown...
				else if (_InterrupterAbility.m_Ability.IsChannelled())
				{
					_InterrupterAbility.m_CoolDownTimer.Start(Mathf.Max(CalcCooldownTime(_InterrupterAbility.m_Ability), Cooldown));
				}
			}
		}

		public void SetJetpackStandardCooldown(AbilityHandler StandardAbility, AbilityHandler SpecialAbility)
		{
			// When using the special ability, it will take the time it takes to complete there, off the cooldown
			// of the standard ability 
			StandardAbility.m_CoolDownTimer.Start(StandardAbility.m_Ability.m_CoolDown + SpecialAbility.m_Ability.m_CastTime);
		}

		/// <summary>
		/// These hooks are empty here; UpdateAutoAttacks calls the auto-attack one with the
		/// weapon's seconds per attack.
		/// </summary>
		public virtual void HandleAbilityComboIncreases(Ability _Ability)
		{ }

		public virtual void HandleAutoAttackComboIncreases(Element _Element, float AttackInterval)
		{ }

		protected virtual void UpdateAbilities()
		{
			// Ability Casting Timers
			// new cast
			m_NextAbilityAnimRequested = false;

			// Flags start false, except m_CanCastWhilstMoving, which starts true, and each handler
			// may change them through its ref arguments.
			m_IsCasting = false;
			m_IsUninterruptible = false;
			m_IsAbilityRunning = false;
			m_RotateToTarget = false;
			m_NavigationDisabledByAbility = false;
			m_RotationDisabledByAbility = false;

			// Update the casting timers and reduce time by agility amount
			m_CanCastWhilstMoving = true;
			m_ActiveRecastDelay = null;

			int CurCount = m_AbilityHandlers.Count;
			for (int AbilityHandlerCnt = 0; AbilityHandlerCnt < CurCount; AbilityHandlerCnt++)
			{
				m_AbilityHandlers[AbilityHandlerCnt].Update(m_CharacterBase, ref m_IsCasting, ref m_IsAbilityRunning, ref m_CanCastWhilstMoving,
					ref m_NavigationDisabledByAbility, ref m_RotateToTarget, ref m_RotationDisabledByAbility, ref m_IsUninterruptible, ref m_ActiveRecastDelay, m_GlobalRecastDelayTimer);
			}

			// The manual-attack handler updates last with the same flags, so a manual attack also
			// counts toward casting.
			m_ManualAttackAbilityHandler.Update(m_CharacterBase, ref m_IsCasting, ref m_IsAbilityRunning, ref m_CanCastWhilstMoving,
				ref m_NavigationDisabledByAbility, ref m_RotateToTarget, ref m_RotationDisabledByAbility, ref m_IsUninterruptible, ref m_ActiveRecastDelay, m_GlobalRecastDelayTimer);

			// Update the global cooldown
			if (m_GlobalRecastDelayTimer.IsRunning() && m_GlobalRecastDelayTimer.IsFinished())
			{
				// Stopping a finished global cooldown makes IsRunning false, which
				// IsAbilityAvailable and CanUseManualAttacks test.
				m_GlobalRecastDelayTimer.Stop();
			}
		}

		public void CancelAutoAttacks()
		{
			int CurCount = m_AutoAttackAbilityHandlers.Count;
			for (int AbilityHandlerCnt = 0; AbilityHandlerCnt < CurCount; AbilityHandlerCnt++)
			{
				// UpdateAutoAttacks only acts on running timers, so stopping them drops any hit
				// not yet delivered.
				m_AutoAttackAbilityHandlers[AbilityHandlerCnt].m_CastTimer.Stop();
			}
		}

		protected void UpdateAutoAttacks()
		{
			int CurCount = m_AutoAttackAbilityHandlers.Count;
			for (int AbilityHandlerCnt = 0; AbilityHandlerCnt < CurCount; AbilityHandlerCnt++)
			{
				// anim and apply damage timer
				if (m_AutoAttackAbilityHandlers[AbilityHandlerCnt].m_CastTimer.IsRunning() &&
					m_AutoAttackAbilityHandlers[AbilityHandlerCnt].m_CastTimer.IsFinished())
				{
					// Fires once per hit because the timer is stopped right after. The combo
					// interval is seconds per attack: a base rate of 2 gives 0.5.
					GameEventManager.OnAbilityUsed.Invoke(m_AutoAttackAbilityHandlers[AbilityHandlerCnt], m_CharacterBase);
					m_AutoAttackAbilityHandlers[AbilityHandlerCnt].m_CastTimer.Stop();

					int WeaponIndex = m_AutoAttackAbilityHandlers[AbilityHandlerCnt].GetAutoAttackInfo().m_WeaponIndex;

					HandleAutoAttackComboIncreases(m_AutoAttackHandler.WeaponElement(WeaponIndex), 1f / m_AutoAttackHandler.BaseAttackRate(WeaponIndex));
				}
			}
		}

		public float CalcCastTime(Ability _Ability)
		{
			if (_Ability.IsComboAbility() || _Ability.IsManualAttack())
			{
				// Combo abilities and manual attacks ignore haste and cast speed.
				return _Ability.m_CastTime;
			}

			// Modify by haste and agility for channelled abilities here:
			float Haste = m_CharacterBase.GetStatsComponent().m_CurrentStats.Value(StatsComponent.Stat.Haste) * FloatExt.Percent(0.1f);
			// Haste divides the time. Cast speed divides by 1 plus the modifier when positive and
			// multiplies by 1 minus it when negative, so with no haste a 2 second cast becomes 1.6
			// at +0.25 and 2.4 at -0.2.
			float CastTime = (_Ability.m_CastTime / (1f + Haste));
			float _CastSpeedMod = m_CharacterBase.GetStatsComponent().m_CurrentAdditiveAbilityStats.Value(StatsComponent.Stat.CastSpeed);
			if (_CastSpeedMod < 0)
			{
				return (CastTime * (1f - _CastSpeedMod));
			}

			return (CastTime / (1f + _CastSpeedMod));
		}

		public float CalcCooldownTime(Ability _Ability)
		{
			// Base cooldown times the ability's multiplicative reduction, then divided by 1 plus
			// the scaled Cooldown_Reduction stat.
			float Cooldown = _Ability.m_CoolDown * m_CharacterBase.GetStatsComponent().GetMultiplicativeStatModification(StatsComponent.Stat.ReduceBaseCooldown, _Ability.m_ID, DamageHealFlags.None, Element.None);

			// cooldown also reduced by agility
			float Mod = m_CharacterBase.GetStatsComponent().m_CurrentStats.Value(StatsComponent.Stat.Cooldown_Reduction) * FloatExt.Percent(0.15f);
			return (Cooldown / (1f + Mod));
		}

		public float CalcResourceCost(Ability _Ability)
		{
			// Base cost times the ability's multiplicative cost reduction; IsAbilityAvailable
			// compares this against current resource.
			return _Ability.m_ResourceCost * m_CharacterBase.GetStatsComponent().GetMultiplicativeStatModification(StatsComponent.Stat.ReduceAbilityCost, _Ability.m_ID, DamageHealFlags.None, Element.None);
		}

		public float AttackRate(int WeaponIndex)
		{
			return m_AutoAttackHandler.BaseAttackRate(WeaponIndex);
		}

		public void ReduceAllCooldowns(float Amount, bool ByPercent, int AbilityToIgnore)
		{
			// Reduces every running cooldown except those of the ignored ability ID; stopped
			// timers are left alone.
			int CurCount = m_AbilityHandlers.Count;
			for (int AbilityHandlerCnt = 0; AbilityHandlerCnt < CurCount; AbilityHandlerCnt++)
			{
				// Cannot be stopped and then reduced, require a positive time otherwise it will pop
				if (m_AbilityHandlers[AbilityHandlerCnt].m_CoolDownTimer.IsRunning() &&
					m_AbilityHandlers[AbilityHandlerCnt].m_Ability.m_ID != AbilityToIgnore)
				{
					m_AbilityHandlers[AbilityHandlerCnt].ReduceCooldownTime(Amount, ByPercent);
				}
			}
		}

		public void ReduceAbilityCooldown(float Amount, bool ByPercent, int AbilityID)
		{
			// Reduces only the first running cooldown with a matching ID.
			int CurCount = m_AbilityHandlers.Count;
			for (int AbilityHandlerCnt = 0; AbilityHandlerCnt < CurCount; AbilityHandlerCnt++)
			{
				if (m_AbilityHandlers[AbilityHandlerCnt].m_CoolDownTimer.IsRunning() &&
						m_AbilityHandlers[AbilityHandlerCnt].m_Ability.m_ID == AbilityID)
				{
					m_AbilityHandlers[AbilityHandlerCnt].ReduceCooldownTime(Amount, ByPercent);
					break;
				}
			}
		}

		public WeaponItem GetMainWeaponItem()
		{
			// get the one with the highest dps
			float dpsLeft = m_AutoAttackHandler.m_Entries[0].m_DPS;
			float dpsRight = m_AutoAttackHandler.m_Entries[1].m_DPS;

			// A tie goes to entry 1, and null is returned when neither DPS is above zero.
			if (dpsLeft > 0f || dpsRight > 0f)
			{
				if (dpsLeft > dpsRight)
				{
					return m_AutoAttackHandler.m_Entries[0].m_WeaponItem;
				}
				else
				{
					return m_AutoAttackHandler.m_Entries[1].m_WeaponItem;
				}
			}

			return null;
		}

		public Element GetMainWeaponElement()
		{
			// get the one with the highest dps
			float dpsLeft = m_AutoAttackHandler.m_Entries[0].m_DPS;
			float dpsRight = m_AutoAttackHandler.m_Entries[1].m_DPS;

			// Same choice as GetMainWeaponItem, returning Element.None when neither DPS is
			// positive.
			if (dpsLeft > 0f || dpsRight > 0f)
			{
				if (dpsLeft > dpsRight)
				{
					return m_AutoAttackHandler.WeaponElement(0);
				}
				else
				{
					return m_AutoAttackHandler.WeaponElement(1);
				}
			}
			return Element.None;
		}

		public AutoAttackEntry GetAutoAttackEntry(bool MainHand)
		{
			// get the one with the highest dps
			AutoAttackEntry Primary = m_AutoAttackHandler.m_Entries[0];
			AutoAttackEntry OffHand = m_AutoAttackHandler.m_Entries[1];

			// Entries swap only when entry 1's DPS is strictly higher, so a tie keeps entry 0 as
			// the main hand, unlike GetMainWeaponItem. A hand with no positive DPS gives null.
			if (OffHand.m_DPS > Primary.m_DPS)
			{
				Primary = m_AutoAttackHandler.m_Entries[1];
				OffHand = m_AutoAttackHandler.m_Entries[0];
			}

			if (MainHand)
			{
				if (Primary.m_DPS > 0f) { return Primary; }
			}
			else
			{
				if (OffHand.m_DPS > 0f) { return OffHand; }
			}

			return null;
		}

		/// <summary>
		/// State names for the manual attack's Into slot; the left one is chosen after the hand has
		/// been mirrored.
		/// </summary>
		public static string
			s_ManualAttack = "ManualAttack",
			s_ManualAttackLeft = "ManualAttackLeft";

		/// <summary>
		/// One entry per slot in Into, Loop, OutOf order, each with the shared state name and the
		/// animator float parameter that picks the clip.
		/// </summary>
		public static AbilityAnimInfo[] s_StandardAbilityAnimInfoTable = {
			new AbilityAnimInfo (-1, "AbilityEnter", "AbilityEnterIndex"),
			new AbilityAnimInfo (-1, "AbilityLoop", "AbilityLoopIndex"),
			new AbilityAnimInfo (-1, "AbilityExit", "AbilityExitIndex")};

		/// <summary>
		/// Indexed by the IntoAndLoopCastAnims value, so each name's position must equal its enum
		/// value; the Unused entries hold those positions.
		/// </summary>
		public static string[] s_AbilitySpecialAnims = {
			/*Unused*/"Unused", "Unused", "Unused", "Unused", "Unused", "Unused", "Unused", "Unused", "Unused", "Unused",
			/*SpecialDirected*/"SpecialDirected",
			/*SpecialAoE*/"SpecialAoE",
			/*AttackLeft*/"AttackLeft",
			/*AttackRight*/"AttackRight",
			/*AttackRight02*/"AttackRight02",
			/*Unused*/"Unused",
			/*InstantAbility01*/"InstantAbility01",
			/*InstantAbility02*/"InstantAbility02",
			/*InstantAbility03*/"InstantAbility03",
			/*InstantAbility04*/"InstantAbility04",
			/*WeaponBuff*/"WeaponBuff"
		};

		/// <summary>
		/// Only the SpecialDirected, SpecialAE and WeaponBuff positions are read, through left-hand
		/// casts; the other entries keep the indices aligned.
		/// </summary>
		public static string[] s_AbilitySpecialAnimsLeft = {
			/*Unused*/"Unused", "Unused", "Unused", "Unused", "Unused", "Unused", "Unused", "Unused", "Unused", "Unused",
			/*SpecialDirectedLeft*/"SpecialDirectedLeft",
			/*SpecialAoELeft*/"SpecialAoELeft",
			/*AttackLeft*/"Unused",
			/*AttackRight*/"Unused",
			/*AttackRight02*/"Unused",
			/*Unused*/"Unused",
			/*InstantAbility01*/"Unused",
			/*InstantAbility02*/"Unused",
			/*InstantAbility03*/"Unused",
			/*InstantAbility04*/"Unused",
			/*WeaponBuffLeft*/"WeaponBuffLeft"
		};
	}
