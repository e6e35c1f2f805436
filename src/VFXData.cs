/*
 * Serializable effect settings: which effect and id to use, its anchor type and attach point,
 * floor placement and an optional offset. It also holds an optional second anchor set for a
 * target.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

[System.Serializable]
public struct VFXData
{
	/// <summary>
	/// StringEnumConverter makes Newtonsoft.Json store this enum by name.
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))] public ModuleEffect.VFXType m_ApplyVFX;
	public int m_VFXID;
	[JsonConverter(typeof(StringEnumConverter))] public ModuleEffect.VFXAnchorType m_AnchorType;
	/// <summary>
	/// VFXAttachPoint fields have no converter, so Newtonsoft.Json writes them as integers by
	/// default.
	/// </summary>
	public VFXAttachPoint m_AttachPoint;
	public bool m_OnFloor;
	public bool m_ApplyOffset;
	public Vector3 m_Offset;

	public bool m_HasTarget;
	[JsonConverter(typeof(StringEnumConverter))] public ModuleEffect.VFXAnchorType m_TargetAnchorType;
	public VFXAttachPoint m_TargetAttachPoint;
	public bool m_TargetOnFloor;
}
