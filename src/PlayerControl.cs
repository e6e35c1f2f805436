/*
 * Drives the local player each frame: reads the jetpack toggle input, runs the base update, plays
 * out death and respawn, fires jetpack abilities or manual attacks, and handles target-mode or
 * navigation movement. Animation callbacks registered on layers 0 and 1 route manual attacks to
 * the default attack handler and finish jetpack equip and unequip transitions, setting
 * m_JetpackStatus once the clip ends or movement cuts it short. Jetpack firing relies on
 * PlayerCombatHandler holding the jetpack handlers at indices 0 and 1.
 */
using UnityEngine;
using System.Collections.Generic;
using Framework;

public class PlayerControl : PlayerBase
{
	//========================================================================
	public override void SetupAnimationHandlers()
	{
		base.SetupAnimationHandlers();

		// Both manual attack clips share one handler on layers 0 and 1; jetpack transitions are
		// handled only on layer 0.
		m_CharacterAnimationController.AddAnimationHandler(0, "ManualAttack",			new AnimationLayerEntry.AnimationHandler(HandleDefaultAttackAnim));
		m_CharacterAnimationController.AddAnimationHandler(0, "ManualAttackLeft",		new AnimationLayerEntry.AnimationHandler(HandleDefaultAttackAnim));
		m_CharacterAnimationController.AddAnimationHandler(0, "JetpackEquipped",		new AnimationLayerEntry.AnimationHandler(HandleJetpackEquipped));
		m_CharacterAnimationController.AddAnimationHandler(0, "JetpackUnequipped",		new AnimationLayerEntry.AnimationHandler(HandleJetpackUnequipped));

		m_CharacterAnimationController.AddAnimationHandler(1, "ManualAttack",			new AnimationLayerEntry.AnimationHandler(HandleDefaultAttackAnim));
		m_CharacterAnimationController.AddAnimationHandler(1, "ManualAttackLeft",		new AnimationLayerEntry.AnimationHandler(HandleDefaultAttackAnim));
	}
	//========================================================================
	public override void Create()
	{
		base.Create();
	}
	//========================================================================
	public override void Initialise(CharacterGenericConfig _CharacterGenericConfig, RaceConfig _BaseRaceConfig, CharacterConfig _CharacterConfig)
	{
        // On an active GameObject, enabling a disabled component makes Unity call OnEnable
        // immediately, so OnEnable runs before the base initialisation.
        enabled = true;
		base.Initialise(_CharacterGenericConfig, _BaseRaceConfig, _CharacterConfig);
	}
	//========================================================================
	public override void OnEnable()
	{
		base.OnEnable();

		// Layers 0 and 1 are both set to idle.
		SetIdleAnim(0, 0.0f, 0.0f);
		SetIdleAnim(1, 0.0f, 0.0f);
	}
	//========================================================================
	public void ToggleJetPack()
	{
		// Detaches whatever is attached to the back, or attaches an item there when the back is
		// empty.
		Item jetpack = CharacterAttachmentHandler().GetItem(AttachSlot.Back);

		if (jetpack != null)
		{
			CharacterAttachmentHandler().OnItemDetached(CharacterBase.AttachmentPoint.Back);
		}
		else
		{
			CharacterAttachmentHandler().OnItemAttached(11, CharacterBase.AttachmentPoint.Back);
		}
	}
	//========================================================================
	//========================================================================
	//========================================================================
	private bool IsJetpackToggleButtonPressed()
	{
		// No toggle while uninterruptible, stunned or pushed or pulled. Without a figure, or with
		// one lacking an accelerometer, the keyboard 0 key is read; otherwise the figure's button
		// 0.
		if(m_CombatHandler.IsUninterruptible() || GetStatsComponent().IsStunned() || m_CharacterController.IsPushedPulled())
			return false;

		Figure figure = GetCharacterClient().AvailableFigure;
		if (figure == null || !figure.HasAccelerometer)
			return Input.GetKeyDown(KeyCode.Alpha0);

		return figure.IsButtonDown(0);
	}
	//========================================================================
	//========================================================================
	//========================================================================
	public override void Update()
	{
		//==============================================
		if (IsJetpackToggleButtonPressed() && IsJetpackToggleable())
		{
			// Toggling happens before base.Update, so the new jetpack state applies to this
			// frame's abilities.
			ToggleJetpackActiveState(!IsJetpackActive());
		}
		//==============================================
		//Update the applicable abilities based on jetpack state
		base.Update();
		//==============================================
		
		if(IsDead()) //Playing the death animation..
		{
			// OnDeath disables the timer, so the first dead frame starts it at 5 seconds; when it
			// finishes, it is stopped and the fade to black calls RespawnAfterFade. Returning here
			// skips input and movement while dead.
			if(m_DeathTimer.IsDisabled())
				m_DeathTimer.Start(5.0f);
			else if(m_DeathTimer.IsRunning() && m_DeathTimer.IsFinished())
			{
				m_DeathTimer.Stop();
				UIFader.FadeToBlack(UIFader.FadeType.Circle, RespawnAfterFade);
			}

			return;
		}


		if(IsJetpackActive())
		{
			//Fire away
			if(JetpackButtonDown())
			{
				PlayerCombatHandler PHandler = CombatHandler() as PlayerCombatHandler;
				AbilityHandler LargeJetpackAbility = PHandler.JetpackAbilityHandler(1);
				AbilityHandler SmallJetpackAbility = PHandler.JetpackAbilityHandler(0);

				//Check range
				List<CombatManager.TargetListEntry> TargetList = GameCoreClient.CombatManager.GetNextTargetList();
				Vector3 _Temp = Vector3.zero;
				AbilityEffectHandler().SetTargetList(SmallJetpackAbility.m_Ability.m_NPCCastCriteria.m_Recipient, ref TargetList, this, null, SmallJetpackAbility.m_Ability.m_NPCCastCriteria.m_RecipientAreaData, null, null, ref _Temp);
				if(TargetList.Count > 0)
				{
					if(CombatHandler().IsAbilityAvailable(LargeJetpackAbility) == AbilityStatus.Available)
						CombatHandler().UseAbility(1);
					else if(CombatHandler().IsAbilityAvailable(SmallJetpackAbility) == AbilityStatus.Available)
						CombatHandler().UseAbility(0);
				}
			}
		}
		else	//Manual attack ready
		{
			if(Input.GetButtonDown("Attack"))
				PerformManualAttack();	
		}

		//==============================================
		//Target mode positioning
		if(m_TargetModeState == TargetModeState.Initiated || m_TargetModeState == TargetModeState.Positioning)
		{
			HandleTargetMode();
		}
		else
			GetNavTargetPosition();

		// Ground movement runs on every live frame, after either target-mode positioning or nav
		// target selection.
		HandleGroundMovementWithTargetPoint(true);
	}
	//========================================================================	
	public override void LateUpdate()
	{
		base.LateUpdate();
		// Target cycling runs after the base late update.
		GameCoreClient.CombatManager.HandleTargetCycling();
	}
	//========================================================================
	public override void OnDeath()
	{
		base.OnDeath();

		// Death plays on layer 0 while layer 1 returns to idle.
		m_CharacterAnimationController.SetAnimation("Death", 0, -1.0f);

		SetIdleAnim(1, -1.0f, 0.0f);

		CombatHandler().CancelTargetMode();

		// Disabling the timer lets Update start it afresh on the next dead frame.
		m_DeathTimer.Disable();
	}
	//========================================================================
	private void RespawnAfterFade()
	{
		// Fades back in, marks the player alive in m_PlayerState, then respawns.
		UIFader.FadeFromBlack(UIFader.FadeType.Circle);
		m_PlayerState.SetPlayerAlive(true);
		Respawn();
	}
	//========================================================================
	public override void HandleDeath(int Layer)
	{
		
	}
	//========================================================================
	//========================================================================
	public void HandleJetpackEquipped(int Layer)
	{
		// The transition counts as done once the clip passes 99% of its normalised time, or
		// earlier when locomotion is enabled and the player is moving or stunned.
		bool AnimDone = false;
		if(m_CharacterAnimationController.NormalisedAnimTimeOnLayer(Layer) > 0.99f)
			AnimDone = true;
		else if(!m_CharacterAnimationController.IsLocomotionDisabled()) //Cancel animation if any movement registered
		{
			if(m_CurrentSpeedLerp > 0.0f || GetStatsComponent().IsStunned())
				AnimDone = true;
		}

		if(AnimDone)
		{
			// Only then does the status become Equipped_Active and the jetpack stance apply; a
			// stunned player plays Stunned, otherwise layer 0 returns to idle.
			m_JetpackStatus = JetpackStatus.Equipped_Active;
			UpdateAnimationStanceAndMirrorState();
			m_CharacterAnimationController.SetAnimStance(AnimationStance.Jetpack);

			if(GetStatsComponent().IsStunned())
				CharacterAnimationController().SetAnimation("Stunned", 0, -1.0f, RandomNumber.Range(0.0f, 0.3f));
			else
				SetIdleAnim(0, 0.1f, 0.0f);

			SetIdleAnim(1, 0.0f, 0.0f);
		}
	}
	//========================================================================
	public virtual void HandleJetpackUnequipped(int Layer)
	{
		bool AnimDone = false;
		if(m_CharacterAnimationController.NormalisedAnimTimeOnLayer(Layer) > 0.99f)
			AnimDone = true;
		else if(!m_CharacterAnimationController.IsLocomotionDisabled()) //Cancel animation if any movement registered
		{
			if(m_CurrentSpeedLerp > 0.0f || GetStatsComponent().IsStunned())
				AnimDone = true;
		}

		if(AnimDone)
		{
			// Auto attacks are re-enabled once the jetpack is put away.
			m_CombatHandler.EnableAutoAttacks();

			// A manual toggle off lands with the jetpack still equipped and toggleable; a detach in
			// flight leaves it unequipped.
			m_JetpackStatus = (m_JetpackStatus == JetpackStatus.Equipped_Deactivating) ? JetpackStatus.Equipped_Inactive : JetpackStatus.Unequipped;
			// If navigation accepts the current position as its destination, the nav target moves
			// there and speed drops to zero, so the player stops where the jetpack landed.
			if(m_CharacterNavigationHandler.SetDestination(transform.position, true))
			{
				m_NavTargetPosition = transform.position;
				m_NavTargetHandler.SetTargetPoint(transform.position, false, true);
				m_CurrentSpeedLerp = 0.0f;
			}

			UpdateAnimationStanceAndMirrorState();
			if(GetStatsComponent().IsStunned())
				CharacterAnimationController().SetAnimation("Stunned", 0, -1.0f, RandomNumber.Range(0.0f, 0.3f));
			else
				SetIdleAnim(0, 0.25f, 0.0f);

			SetIdleAnim(1, 0.0f, 0.0f);
		}
	}
}
