/*
 * Runs one ability slot for a character through its cast, attack-recast-delay and cooldown phases,
 * each tracked by its own Timer. StartCasting starts the cast (and, for some abilities, the
 * cooldown). The character's per-frame Update then drives completion or cancellation: it charges
 * resources, fires events, chains into the recast delay and finally hands any leftover global
 * delay to the caller's timer. Casting VFX and SFX references are owned here and are stopped or
 * dropped whenever a cast ends or the item is pooled. Update reports state back through ref flags
 * that it only sets in some paths.
 */
using UnityEngine;
using Framework;

public class AbilityHandler : Framework.IObjectPoolItem
{
    /// <summary>
    /// Copy of the last auto-attack parameters; GetAutoAttackInfo returns the struct by value, so
    /// callers cannot modify the stored copy.
    /// </summary>
    public struct AutoAttackInfo
    {
        public ControllableCharacterBase m_Target;
        public Element m_Element;
        public float m_Damage;
        public int m_WeaponIndex;
    }

	public Ability m_Ability;
    public VFXHandler[] m_CastingVFXHandlers;
    public AudioController m_CastingSFXController;

	public Timer m_CastTimer;
	public Timer m_AttackRecastDelayTimer;
    public Timer m_CoolDownTimer;

    /// <summary>
    /// Leftover global recast delay worked out when a cast completes and applied once the attack
    /// recast delay runs out.
    /// </summary>
    AutoAttackInfo m_AutoAttackInfo;

    float m_GlobalCooldown;

    public AbilityHandler()
    {
        m_CastTimer = new Timer();
        m_AttackRecastDelayTimer = new Timer();
        m_CoolDownTimer = new Timer();

        // One slot per VisualEffectType, indexed by the enum value cast to int.
        m_CastingVFXHandlers = new VFXHandler[(int)VFXHandler.VisualEffectType.MAX_TYPES];
        m_CastingVFXHandlers[(int)VFXHandler.VisualEffectType.Static_AbilityVFX] = m_CastingVFXHandlers[(int)VFXHandler.VisualEffectType.ChannelledCastEffect] = null;
    }

    public bool IsAvailable()
    {
        // == binds tighter than &&, so with this fixed at true the result is simply cooldown
        // finished and cast timer finished.
        bool IgnoreRangeCheck = true; // this function is supposed to check if ability is within range
        return m_CoolDownTimer.IsFinished()
            && m_CastTimer.IsFinished() == IgnoreRangeCheck;
    }

    public Timer CooldownTimer()
    {
        return m_CoolDownTimer;
    }

    public float CurrentCastTime()
    {
        return m_CastTimer.ElapsedTime(true);
    }

    public float RemainingCastTime()
    {
        // Uses the same ElapsedTime(true) scale as CurrentCastTime, so the two always add up to 1.
        return 1.0f - m_CastTimer.ElapsedTime(true);
    }

    public void SetAutoAttackInfo(ControllableCharacterBase Target, float Damage, Element _Element, int WeaponIndex)
    {
        m_AutoAttackInfo.m_Target = Target;
        m_AutoAttackInfo.m_Damage = Damage;
        m_AutoAttackInfo.m_Element = _Element;
        m_AutoAttackInfo.m_WeaponIndex = WeaponIndex;
    }

    public AutoAttackInfo GetAutoAttackInfo()
    {
        return m_AutoAttackInfo;
    }

    public void PoolReset()
	{
        m_CastTimer.Stop();
		m_AttackRecastDelayTimer.Stop();
        m_CoolDownTimer.Stop();

        CancelCastingVFX();

        if (m_CastingSFXController != null)
        {
            // The sound fades out over 0.1 and the reference is dropped, so a reused handler never
            // drives the old controller.
            m_CastingSFXController.FadeAndDisable(0.1f);
            m_CastingSFXController = null;
        }
	}

	public void Initialise(int AbilityID, bool IsAutoAttackAbility = false)
	{
        // The auto-attack path ignores AbilityID.
        if (IsAutoAttackAbility)
        {
            m_Ability = GameCoreClient.AbilityManager.AutoAttackAbility();
        }
        else
        {
            m_Ability = GameCoreClient.AbilityManager.GetAbility(AbilityID);
        }
        
        m_CastTimer.Stop();
        m_AttackRecastDelayTimer.Stop();
        m_CoolDownTimer.Stop();

        m_CastingVFXHandlers[(int)VFXHandler.VisualEffectType.Static_AbilityVFX] = m_CastingVFXHandlers[(int)VFXHandler.VisualEffectType.ChannelledCastEffect] = null;
    }

	/// <summary>
	/// Without a CombatHandler the ability's raw cast and cooldown times are used, with no resource
	/// cost and no event. With one, the handler's calculated times apply.
	/// </summary>
	public void StartCasting(CombatHandlerBase CombatHandler)
	{
        if(CombatHandler == null)
        {
            m_CastTimer.Start(m_Ability.m_CastTime);
            if (m_Ability.InitiateCoolDownOnCastStart())
            {
                m_CoolDownTimer.Start(m_Ability.m_CoolDown);
            }
        }
		else
        {
            m_CastTimer.Start(CombatHandler.CalcCastTime(m_Ability));
            if (m_Ability.InitiateCoolDownOnCastStart())
            {
                m_CoolDownTimer.Start(CombatHandler.CalcCooldownTime(m_Ability));
            }

            // Channelled abilities pay their cost and raise OnAbilityUsed at cast start; Update
            // charges non-channelled ones only on completion.
            if (m_Ability.IsChannelled())
            {
                CombatHandler.Character().GetStatsComponent().ModifyResource(-CombatHandler.CalcResourceCost(m_Ability), true);
                GameEventManager.OnAbilityUsed.Invoke(this, CombatHandler.Character());
            }
        }
    }

    private void CancelCastingVFX()
    {
        for (int VFXType = 0; VFXType < (int)VFXHandler.VisualEffectType.MAX_TYPES; ++VFXType)
        {
            if (m_CastingVFXHandlers[VFXType] != null)
            {
                m_CastingVFXHandlers[VFXType].DisableEmission();
                m_CastingVFXHandlers[VFXType] = null;
            }
        }
    }

    private void ValidateCastingVFX()
    {
        for (int VFXType = 0; VFXType < (int)VFXHandler.VisualEffectType.MAX_TYPES; ++VFXType)
        {
            // Drops references whose object is no longer active in the hierarchy, without calling
            // DisableEmission on them.
            if (m_CastingVFXHandlers[VFXType] != null && !m_CastingVFXHandlers[VFXType].gameObject.activeInHierarchy)
            {
                m_CastingVFXHandlers[VFXType] = null;
            }
        }
    }

    private void ValidateCastingSFX()
    {
        if (m_CastingSFXController != null && !m_CastingSFXController.gameObject.activeInHierarchy)
        {
            m_CastingSFXController = null;
        }
    }

    private void StopCastingSFX(bool IsCompleted)
    {
        if (m_CastingSFXController != null)
        {
            if (IsCompleted)
            {
                m_CastingSFXController.Complete();
            }
            else
            {
                m_CastingSFXController.Cancel();
            }

            m_CastingSFXController = null;
        }
    }

    public void CancelCasting(CombatHandlerBase CombatHandler)
    {
        CancelCastingVFX();
        StopCastingSFX(false);

        // Example: global delay 1.5, attack recast 0.5, 0.4 s already cast gives 0.6 on the combat
        // handler's global timer. CombatHandler must not be null.
        float globalCooldown = m_Ability.m_GlobalAttackRecastDelay - m_Ability.m_AttackRecastDelay - m_CastTimer.ElapsedTime(false);
        CombatHandler.GlobalRecastDelayTimer().Start(globalCooldown);
        m_AttackRecastDelayTimer.Stop();
        m_CastTimer.Stop();
    }

    public void ReduceCooldownTime(float Amount, bool ByPercent)
    {
        // The amount is negated, so a positive Amount shortens the remaining cooldown.
        m_CoolDownTimer.ModifyRemainingTime(-Amount, ByPercent);
    }

    /// <summary>
    /// Called per frame; returns true only on the frame the cast completes. The ref flags are only
    /// ever set (IsCasting and m_IsAbilityRunning only to true), so the caller must reset them
    /// before each call.
    /// </summary>
    public bool Update(ControllableCharacterBase Character, ref bool IsCasting, ref bool m_IsAbilityRunning, ref bool CanCastWhilstMoving, ref bool NavigationDisabledByAbility, ref bool RotateToTarget, ref bool RotationDisabledByAbility, ref bool IsUninterruptible, ref Timer ActiveRecastDelay, Timer GlobalRecastDelayTimer)
	{
        bool OnComplete = false;
        bool IsAbilityStillActive = false;
        if (m_CastTimer.IsRunning())
        {
            if (m_CastTimer.IsFinished())
            {
                // When a channelled cast's timer runs out, the channel-end event fires and the
                // availability check is skipped.
                if (m_Ability.IsChannelled())
                {
                    GameEventManager.OnChannelledAbilityCancelled.Invoke(m_Ability, Character);
                }
                else if(Character.CombatHandler().IsAbilityAvailable(this, false, false, true, !m_Ability.SucceedIfOutOfRange()) != AbilityStatus.Available)
                {
                    Character.CombatHandler().CancelAbilityCasting();
                    Character.CancelRunToTarget();
                    return false;
                }

                if (!m_Ability.IsChannelled())
                {
                    Character.GetStatsComponent().ModifyResource(-Character.CombatHandler().CalcResourceCost(m_Ability), true);
                }
                
                Character.CombatHandler().HandleAbilityComboIncreases(m_Ability);

                // Abilities that did not start their cooldown in StartCasting start it here, on
                // completion.
                if (!m_Ability.InitiateCoolDownOnCastStart())
                {
                    m_CoolDownTimer.Start(Character.CombatHandler().CalcCooldownTime(m_Ability));
                }

                // Computed from the elapsed cast time before the timer is stopped. Example: global
                // 2.0, elapsed 1.0, recast 0.5 gives 0.5, applied after the recast delay; a value
                // of 0 or less is never applied.
                m_GlobalCooldown = m_Ability.m_GlobalAttackRecastDelay - m_CastTimer.ElapsedTime(false) - m_Ability.m_AttackRecastDelay;

                m_CastTimer.Stop();
                m_AttackRecastDelayTimer.Start(m_Ability.m_AttackRecastDelay);

                Character.CombatHandler().SetAutoAttackRestartReduction(m_Ability.m_AttackRecastDelay);

                Character.CancelStopMovementForAbility();

                // VFX matched to cast time are left running past completion.
                if (!m_Ability.m_VFXData.m_MatchVFXToCastTime)
                {
                    CancelCastingVFX();
                }
                StopCastingSFX(true);

                bool LoseTargetOnCastCompl = m_Ability.LoseTargetOnCastComplete();

                if (!m_Ability.IsChannelled())
                {
                    // Raised before LoseTargetAndLeaveCombat, so listeners still see the current
                    // target.
                    GameEventManager.OnAbilityUsed.Invoke(this, Character);
                }

                if (LoseTargetOnCastCompl)
                {
                    Character.CombatHandler().LoseTargetAndLeaveCombat();
                }

                OnComplete = true;
            }
            else
            {
                // VFX matched to cast time are not revalidated while casting.
                if (!m_Ability.m_VFXData.m_MatchVFXToCastTime)
                {
                    ValidateCastingVFX();
                }

                ValidateCastingSFX();

                Character.CombatHandler().SetVFXTarget(m_CastingVFXHandlers, false, null);

                // Passed to the availability check each frame of the cast, with different flags
                // from the completion check.
                bool IgnoreRangeCheck = m_Ability.IsChannelled() && !m_Ability.SucceedIfOutOfRange();
                if (Character.CombatHandler().IsAbilityAvailable(this, false, true, false, IgnoreRangeCheck) != AbilityStatus.Available)
                {
                    Character.CombatHandler().CancelAbilityCasting();
                    Character.CancelRunToTarget();
                    return false;
                }

                IsUninterruptible = m_Ability.IsUninterruptible();
                IsCasting = true;
                IsAbilityStillActive = true;
            }
        }

        if (m_AttackRecastDelayTimer.IsRunning())
        {
            if (m_AttackRecastDelayTimer.IsFinished())
            {
                m_AttackRecastDelayTimer.Stop();

                if (m_GlobalCooldown > 0)
                {
                    GlobalRecastDelayTimer.Start(m_GlobalCooldown);
                }
            }
            else
            {
                IsAbilityStillActive = true;
                // Hands the caller this handler's own timer, not a copy.
                ActiveRecastDelay = m_AttackRecastDelayTimer;
            }
        }

        if (IsAbilityStillActive)
        {
            CanCastWhilstMoving = m_Ability.CanCastWhilstMoving();
            // Navigation is disabled only when the ability asks for it and the character cannot
            // cast while moving.
            NavigationDisabledByAbility = m_Ability.DisableNavigation() && !CanCastWhilstMoving;
            RotationDisabledByAbility = m_Ability.DisableRotation();

            if (Character.CombatHandler().CurrentTarget() != null && m_Ability.RotateToTarget())
            {
                // IsCasting may be true from the cast branch above or from the caller's incoming
                // value.
                if (m_Ability.DisableNavigation() || IsCasting)
                {
                    RotateToTarget = true;
                }
            }

            m_IsAbilityRunning = true;
        }

        // Stopping a finished cooldown keeps IsRunning false once the ability is ready again.
        if (m_CoolDownTimer.IsFinished() && m_CoolDownTimer.IsRunning())
        {
            m_CoolDownTimer.Stop();
        }

        return OnComplete;   	
	}
}
