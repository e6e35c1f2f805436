/*
 * Derives an NPC's damage and maximum health from its config, level, difficulty and solo flag.
 * Health is cached when the stats are recalculated. When the level or difficulty changes, the
 * stats are rebuilt and the current health keeps the same fraction of the new maximum. The NPC
 * heals outside combat.
 */
using System;
using Framework;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class NPCStatsComponent : StatsComponent
{
    protected float m_CachedMaxHealth;

    private NPCBase m_NPCBase;

    #region StatsComponent

    public override void Create(ControllableCharacterBase _CharacterBase)
    {
        base.Create(_CharacterBase);
        // NPCBase is needed for the config, level and difficulty reads. The rest of this class
        // assumes the character really is an NPCBase.
        m_NPCBase = _CharacterBase as NPCBase;
    }

    public override void Initialise(ControllableCharacterBase _CharacterBase)
    {
        base.Initialise(_CharacterBase);
    }

    public override void OnEnable()
    {
        GameEventManager.OnDifficultyChanged.AddListener(OnLevelOrDifficultyChanged);
        GameEventManager.OnLevelChanged.AddListener(OnLevelOrDifficultyChanged);
    }
    public override void OnDisable()
    {
        GameEventManager.OnDifficultyChanged.RemoveListener(OnLevelOrDifficultyChanged);
        GameEventManager.OnLevelChanged.RemoveListener(OnLevelOrDifficultyChanged);
    }

    public override void SetInitialStats()
    {
        CalculateCurrentStats();
        // CalculateCurrentStats must run first, because MaxHealth only returns the value it
        // caches.
        m_CurrentHealth = MaxHealth();
        m_CurrentResource = MaxResource();
    }

    #endregion

    protected override void RegenHealth()
    {
        if (m_CharacterBase.CombatHandler().IsInCombat())
            return;

        // Heals 20% of max health per second. A 1000 health NPC regains 200 per second once out of
        // combat.
        ModifyHealth(MaxHealth() * 0.2f * Time.deltaTime, false);
    }

    protected override void OnLevelOrDifficultyChanged()
    {
        float percent = RemainingHealthPercentage();

        CalculateCurrentStats();

        // Keeps the same health fraction. At 50% of 1000, a new max of 1200 gives 600.
        m_CurrentHealth = MaxHealth() * percent;
    }

    public override void CalculateCurrentStats()
    {
        m_CurrentStats.ClearValues();

        float DPSScaler = 1.0f + CombatData.NPCDPSScaler(m_NPCBase.CharacterLevel()).Percent();
        float difficultyScaler = 1.0f + CombatData.NPCDifficultyScalar(m_NPCBase.DifficultyLevel()).damageScaler.Percent();
        float BOSSDamageScaler = m_NPCBase.NPCConfig().isSoloNPC ? 2.3f : 1.0f;

        // Multiplies config DPS by the level and difficulty factors, and by 2.3 for solo NPCs.
        // With DPS 10, factors 1.5 and 1.2, and a solo NPC, the result is 10 × 1.5 × 1.2 × 2.3 =
        // 41.4.
        m_CurrentStats.SetValue(Stat.DPS, m_NPCBase.NPCConfig().DPS * DPSScaler * difficultyScaler * BOSSDamageScaler);

        ApplyAbilityStats();

        // Reset basic attack data
        m_CharacterBase.CombatHandler().ResetWeaponData(true);

        // Must come after the stats are rebuilt, because it reads Vitality from m_CurrentStats.
        CacheMaxHealth();
    }

    private void CacheMaxHealth()
    {
        // Non-combat NPCs get a fixed 1000 health, whatever their config, level or difficulty.
        if (m_NPCBase.IsNonCombatNPC())
            m_CachedMaxHealth = 1000.0f;
        else
        {
            m_CachedMaxHealth = m_NPCBase.NPCConfig().health;
            m_CachedMaxHealth *= 1.0f + CombatData.NPCHealthScaler(m_NPCBase.CharacterLevel()).Percent();
            m_CachedMaxHealth *= 1.0f + CombatData.NPCDifficultyScalar(m_NPCBase.DifficultyLevel()).healthScaler.Percent();
            // Percent() binds to 0.135f before the multiply, so the factor is 1 + Vitality ×
            // (0.135f.Percent()).
            m_CachedMaxHealth *= 1.0f + m_CurrentStats.Value(Stat.Vitality) * 0.135f.Percent();

            if (m_NPCBase.NPCConfig().isSoloNPC)
                m_CachedMaxHealth *= 2.0f;
        }
    }

    public override float MaxHealth()
    {
        return m_CachedMaxHealth;
    }
}
