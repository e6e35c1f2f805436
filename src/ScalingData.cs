/*
 * Serializable settings for what a value scales by and within which ranges. Its enum fields use
 * StringEnumConverter, so Newtonsoft.Json writes and reads them as names rather than numbers.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

[System.Serializable]
public struct ScalingData
{
    /// <summary>
    /// None is 0, so an unset ScalingData scales by None.
    /// </summary>
    public enum ScaleBy
    {
        None,
        StackCount,
        GroupCount,
        TagCount,
        RemainingHealth,
        EnemiesInArea,
        AttackRate,
        StatValue,
        EnemiesInCombat
    }
    [JsonConverter(typeof(StringEnumConverter))] public ScaleBy m_ScaleBy;
    [JsonConverter(typeof(StringEnumConverter))] public ConditionalData.Target m_Target;
    public bool m_FromSourceOnly;

	[JsonConverter(typeof(StringEnumConverter))]
	public StatsComponent.Stat m_Stat;

	public AreaData m_AreaData;
    public int m_ID;
    public int m_Tags;

    public MinMaxRange m_MultiplierRange;
    public MinMaxRange m_ScaleRange;
}
