using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

/// <summary>
/// The effect an ability shows while it is cast.
/// </summary>
[System.Serializable]
public struct AbilityVFXData
{
	[JsonConverter(typeof(StringEnumConverter))] public ModuleEffect.VFXType m_ApplyVFX;
	public int m_CastingVFXID;
	public VFXAttachPoint m_AttachPoint;
	public bool m_MatchVFXToCastTime;
	public bool m_ApplyCastersRotation;
}
