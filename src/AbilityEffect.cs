using Framework;
using System;
using UnityEngine;

/// <summary>
/// Pooled record of one active effect. PoolReset stops timers and releases VFX and SFX, but leaves
/// the ability, module, source and weapon references set, so whoever allocates one must overwrite
/// them all.
/// </summary>
public class AbilityEffect : IObjectPoolItem
{
    public Ability m_SourceAbility;                       //The ability definition this effect came from
    public ControllableCharacterBase m_Source;            //The source, either the ability caster or the direct source
    public ControllableCharacterBase m_DirectSource;      //The direct source, can be null
    public Module m_Module;                               //Module reference
    public ModuleGroup m_ModuleGroup;                     //Module group reference
    public ModuleEffect m_ModuleEffect;                   //ModuleEffect reference
    public int m_UniqueModuleID;                          //Unique ID of the module, to be used for things such as targeting or pet alteration
    public int m_UniqueGroupID;                           //Unique ID of the group, to be used for things such as the UI
    public int m_WeaponIndex;                             //-1 if this is not for a weapon, 0 for main hand, 1 for off hand, 3 for both simultaneously
    public Timer m_Duration;                              //Remaining effect duration
    public Timer m_Delay;                                 //Duration delay
    public Timer m_Interval;                              //Effect interval for periodical effects like damaging over time or healing over time
    public Vector3 m_OriginPosition;                      //Realtime origin position
    public Quaternion m_OriginRotation;                   //Realtime origin rotation
    public int m_NumUses;                                 //Remaining uses
    public float m_ValueApplied;                          //To be applied by effect to be reverted
    public VFXHandler[] m_VFXHandlers;                    //VFX Handlers
    public AudioController m_SFXController;               //SFX Handler
    public bool m_UseOverrideAmount;                      //Using the override amount instead of the one in the database
    public float m_OverrideAmount;                        //Overriden amount for the effect scaled with the source value

    //Override recipient type
    public ModuleEffect.RecipientType m_OverrideRecipientType = ModuleEffect.RecipientType.None;

    /// <summary>
    /// The four VFX slots are created once and reused across pool cycles. Slots are only ever set
    /// to null, never resized.
    /// </summary>
    public AbilityEffect()
    {
        m_SourceAbility = null;
        m_Duration = new Timer();
        m_Delay = new Timer();
        m_Interval = new Timer();
        m_VFXHandlers = new VFXHandler[4];
    }

    /// <summary>
    /// Tag checks OR the module and group tags, so a tag on either one counts. m_Module and
    /// m_ModuleGroup must both be set before these are called.
    /// </summary>
    public bool IsPassiveEffect()
    {
        return ((m_Module.m_Tags | m_ModuleGroup.m_Tags) & ModuleEffectTags.Passive) != 0;
    }

    public bool IsCardBuff()
    {
        return ((m_Module.m_Tags | m_ModuleGroup.m_Tags) & ModuleEffectTags.CardBuff) != 0;
    }

    /// <summary>
    /// The sound fades out over 0.1 here, unlike StopSFX's -1. m_NumUses is cleared, but
    /// m_ValueApplied and the override fields are not.
    /// </summary>
    public void PoolReset()
    {
        m_Duration.Stop();
        m_Delay.Stop();
        m_Interval.Stop();

        CancelVFX();

        if (m_SFXController != null)
        {
            m_SFXController.FadeAndDisable(0.1f);
            m_SFXController = null;
        }

        m_NumUses = 0;
    }       

    /// <summary>
    /// Forgets handlers whose GameObject is no longer active in the hierarchy, so a later CancelVFX
    /// does not call DisableEmission on them.
    /// </summary>
    public void ValidateVFX()
    {
        int Count = m_VFXHandlers.Length;

        for (int i = 0; i < Count; i++)
            if (m_VFXHandlers[i] != null)
                if (!m_VFXHandlers[i].gameObject.activeInHierarchy)
                    m_VFXHandlers[i] = null;
    }

    public void ValidateSFX()
    {
        if (m_SFXController != null)
            if (!m_SFXController.gameObject.activeInHierarchy)
                m_SFXController = null;
    }

    public void StopSFX()
    {
        if (m_SFXController != null)
        {
            m_SFXController.FadeAndDisable(-1f);         //Means indefinitely stop
            m_SFXController = null;
        }
    }

    /// <summary>
    /// Only emission is disabled; the handler objects stay alive. Slots are nulled, so a second
    /// call does nothing.
    /// </summary>
    public void CancelVFX()
    {
        int Count = m_VFXHandlers.Length;

        for (int i = 0; i < Count; i++)
            if (m_VFXHandlers[i] != null)
            {
                m_VFXHandlers[i].DisableEmission();
                m_VFXHandlers[i] = null;
            }
    }

    /// <summary>
    /// The first element that is not None wins, in this order: effect, group, module, ability, the
    /// source's main weapon, then the source's base element. For example, an effect with None in a
    /// Fire group of an Ice module gives Fire. A null Source can end in None.
    /// </summary>
    public Element AttackElement(ControllableCharacterBase Source)
    {        
        if (m_ModuleEffect.m_Element != Element.None)
            return m_ModuleEffect.m_Element;

        if (m_ModuleGroup.m_Element != Element.None)
            return m_ModuleGroup.m_Element;

        if (m_Module.m_Element != Element.None)
            return m_Module.m_Element;

        if (m_SourceAbility != null)
            if (m_SourceAbility.m_Element != Element.None)
                return m_SourceAbility.m_Element;

        if (Source != null)
        {
            Element E = Source.CombatHandler().GetMainWeaponElement();

            if (E == Element.None)
                E = Source.BaseElement();

            return E;
        }

        return Element.None;
    }

    public int ModuleTags()
    {
        return m_Module.m_Tags;
    }

    public int GroupTags()
    {
        return m_ModuleGroup.m_Tags;
    }

    //Used when applying damage or healing. Only to automate source effect stuff that we don't want managing in each skill
    public DamageHealFlags GetDamageHealFlags()
    {
        // Manual attacks return a fixed set that ignores tags and effect options. This is the only
        // path that adds CanKill.
        if (m_ModuleEffect.IsManualAttack())
            return DamageHealFlags.ManualAttack | DamageHealFlags.DoesScalarDamage | DamageHealFlags.Directed | DamageHealFlags.ApplyIncreaseEffects | DamageHealFlags.ApplyDecreaseEffects | DamageHealFlags.CanKill;

        // Any weapon index other than -1 also gets a fixed set, without CanKill. The manual-attack
        // check runs first, so a manual weapon attack keeps CanKill.
        if (m_WeaponIndex != -1)
            return DamageHealFlags.Attack | DamageHealFlags.DoesScalarDamage | DamageHealFlags.Directed | DamageHealFlags.ApplyIncreaseEffects | DamageHealFlags.ApplyDecreaseEffects;

        // From here the flags are built up one by one. A non-scalable effect with no ability, tags
        // or options returns None.
        DamageHealFlags Flags = m_ModuleEffect.IsScalable() ? DamageHealFlags.DoesScalarDamage : DamageHealFlags.None;

        if (m_SourceAbility != null)
        {
            Flags |= DamageHealFlags.Ability;

            if (m_SourceAbility.IsComboAbility())
                Flags |= DamageHealFlags.Combo;
        }

        if ((ModuleTags() & ModuleEffectTags.Talent) != 0 || (GroupTags() & ModuleEffectTags.Talent) != 0)
            Flags |= DamageHealFlags.Talent;

        if ((ModuleTags() & ModuleEffectTags.AoE) != 0 || (GroupTags() & ModuleEffectTags.AoE) != 0)
            Flags |= DamageHealFlags.AoE;

        if ((ModuleTags() & ModuleEffectTags.Directed) != 0 || (GroupTags() & ModuleEffectTags.Directed) != 0)
            Flags |= DamageHealFlags.Directed;

        if (m_ModuleEffect.ApplyIncreaseEffects())
            Flags |= DamageHealFlags.ApplyIncreaseEffects;

        if (m_ModuleEffect.ApplyDecreaseEffects())
            Flags |= DamageHealFlags.ApplyDecreaseEffects;

        if (m_ModuleEffect.BypassBlock())
            Flags |= DamageHealFlags.BypassBlock;

        // BypassDodge is the only flag that either a tag or an effect option can grant.
        if ((ModuleTags() & ModuleEffectTags.BypassDodge) != 0 || (GroupTags() & ModuleEffectTags.BypassDodge) != 0 || m_ModuleEffect.BypassDodge())
            Flags |= DamageHealFlags.BypassDodge;

        if (m_ModuleEffect.BypassReflect())
            Flags |= DamageHealFlags.BypassReflect;

        if (m_ModuleEffect.BypassLifeSteal())
            Flags |= DamageHealFlags.BypassLifeSteal;

        if (m_ModuleEffect.NoKill())
            Flags |= DamageHealFlags.NoKill;

        if (m_ModuleEffect.BypassAoEDamageStat())
            Flags |= DamageHealFlags.BypassAoEDamageStat;

        if (m_ModuleEffect.BypassArmour())
            Flags |= DamageHealFlags.BypassArmour;

        if (m_ModuleEffect.BypassResistances())
            Flags |= DamageHealFlags.BypassResistances;

        if (m_ModuleEffect.CannotCrit())
            Flags |= DamageHealFlags.CannotCrit;

        return Flags;
    }
}
