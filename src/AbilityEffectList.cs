/*
 * Poolable wrapper around a reusable list of ability effects, preallocated for 64 and emptied when
 * returned to the pool.
 */
using Framework;
using System.Collections.Generic;

public class AbilityEffectList : IObjectPoolItem
{
    public List<AbilityEffect> m_List = new List<AbilityEffect>(64);

    public AbilityEffectList() { }

    public void PoolReset()
    {
        m_List.Clear();
    }
}
