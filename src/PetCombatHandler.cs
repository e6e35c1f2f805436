/*
 * Ties a pet's combat to its owner. The pet enters combat when the owner is alive and fighting,
 * and leaves when the owner dies or disengages. A pet whose root owner is a player attacks the
 * combat manager's current target, and any other pet targets the player. Update replaces the base
 * loop, so this class calls the auto-attack and ability updates itself.
 */
using System;
using Framework;
using UnityEngine;

[Serializable]
public class PetCombatHandler : NPCCombatHandler
{
    private PetControl m_PetControl;

    public override ControllableCharacterBase CurrentTarget()
    {
        if (m_PetControl.RootOwner().IsPlayer())
        {

            return GameCoreClient.CombatManager.CurrentTarget();
        }
        else
        {
            return PlayerBase.Player;
        }
    }

    public override void OnEnable()
    {
        // Set before base.OnEnable, so the pet reference is ready for anything the base does on
        // enable.
        m_PetControl = m_CharacterBase as PetControl;
        base.OnEnable();
    }
    public override void OnDisable()
    {
        base.OnDisable();
    }

    public override void EnterCombat(ControllableCharacterBase Source)
    {
        // Entering is one-shot. Repeat calls do not re-register the pet or fire OnEnterCombat
        // effects again.
        if (IsInCombat()) return;

        m_CharacterBase.SecondPhaseAbilityEffectHandler().AddEntry(m_CharacterBase, ModuleEffect.TriggerType.OnEnterCombat);
        GameCoreClient.CombatManager.RegisterCharacter(m_CharacterBase);
        m_IsInCombat = true;

        SetHasReachedTarget(false);
    }

    public override void LeaveCombat()
    {
        // Auto attacks are cancelled even when the pet is not in combat, before the early return.
        CancelAutoAttacks();

        if (!IsInCombat()) return;

        GameCoreClient.CombatManager.DeregisterCharacter(m_CharacterBase);
        m_IsInCombat = false;

        m_AutoAttackHandler.PauseAttackTimers(m_CharacterBase, false);

        m_CharacterBase.SecondPhaseAbilityEffectHandler().AddEntry(m_CharacterBase, ModuleEffect.TriggerType.OnLeaveCombat);

        SetHasReachedTarget(false);
    }

    // Doesn't call base class Update, so anything that needs to be done in the base class needs to be explicitly called here
    public override void Update()
    {
        if (m_CharacterBase.GetStatsComponent().IsDead())
            return;

        // Mirrors the owner's state every frame: leaving when the owner is dead or out of combat,
        // and entering when the owner is alive, fighting and the pet is not.
        if (m_PetControl.Owner().IsDead() || !m_PetControl.Owner().CombatHandler().IsInCombat())
        {
            if (IsInCombat())
            {
                LeaveCombat();
            }
        }
        else if (!m_PetControl.Owner().IsDead() && m_PetControl.Owner().CombatHandler().IsInCombat() && !IsInCombat())
        {
            EnterCombat(null);
        }

        UpdateAutoAttacks();
        UpdateAbilities();
        UpdateAutoAttack();
    }
}
