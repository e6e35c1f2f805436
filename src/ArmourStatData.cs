/*
 * Holds one armour stat with its integer base value, defaulting to no stat and zero, and supports
 * copying into an existing instance or making a shallow clone.
 */
using Newtonsoft.Json;

public class ArmourStatData
{
    public StatsComponent.Stat  m_Stat;
    public int                  m_BaseValue;

    public ArmourStatData()
    {
        m_Stat          = StatsComponent.Stat.None;
        m_BaseValue     = 0;
    }

    public ArmourStatData(StatsComponent.Stat _Stat, int BaseValue)
    {
        m_Stat          = _Stat;
        m_BaseValue     = BaseValue;
    }

    /// <summary>
    /// Overwrites this instance's fields from rhs in place, unlike Clone, which returns a new
    /// object.
    /// </summary>
    public void Copy(ArmourStatData rhs)
    {
        m_Stat          = rhs.m_Stat;
        m_BaseValue     = rhs.m_BaseValue;
    }

    public ArmourStatData Clone()
    {
        return (ArmourStatData)MemberwiseClone();
    }
}
