/*
 * Pairs a stat with the maximum value it may reach in a mastery pool.
 */
using Framework;

public class MasteryStatPoolEntry
{
    public StatsComponent.Stat m_Stat;
    public int m_MaxValue;

    public MasteryStatPoolEntry(StatsComponent.Stat _Stat, int MaxValue)
    {
        m_Stat = _Stat;
        m_MaxValue = MaxValue;
    }
}
