using Framework;
using UnityEngine;

public class ShieldEffect : IObjectPoolItem
{
    public float m_RemainingShield;
    public AbilityEffect m_AbilityEffect;

    public ShieldEffect()
    {
        
    }

    public void Set(AbilityEffect _AbilityEffect, float ShieldValue)
    {
        m_RemainingShield = ShieldValue;
        m_AbilityEffect = _AbilityEffect;
    }

    //If the return value is not 0, the shield is depleted and the remaining damage is returned
    public float ApplyDamage(float Damage)
    {
        if (m_RemainingShield <= 0.0f)
            return Damage;

        m_RemainingShield -= Damage;

        if (m_RemainingShield < 0)
            return -m_RemainingShield;

        return 0;
    }

    /// <summary>
    /// m_RemainingShield is not cleared, so Set must follow each Allocate.
    /// </summary>
    public void PoolReset()
    {
        m_AbilityEffect = null;
    }
}
