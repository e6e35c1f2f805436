/*
 * Poolable map from integer keys to integer stack sizes, preallocated for 32 entries and cleared
 * on return to the pool.
 */
using System.Collections.Generic;
using Framework;

public class NonGlobalStackingEffect : IObjectPoolItem
{
    public Dictionary<int, int> m_StackSizes;

    public NonGlobalStackingEffect()
    {
        m_StackSizes = new Dictionary<int, int>(32);
    }

    public void PoolReset()
    {
        m_StackSizes.Clear();
    }
}
