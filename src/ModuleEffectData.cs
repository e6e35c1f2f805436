/*
 * Data shapes nested inside module effects: area selection, recipient-limited areas, projectile
 * endpoints, object spawning and pet summoning. Each has constructor defaults that remain when a
 * JSON record omits a field.
 */
using System;
using Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

[Serializable]
public class AreaData
{
	public enum AreaType
	{
		Circle,
		Cone,
		Cylinder,
	};

	[JsonConverter(typeof(StringEnumConverter))]
	public AreaType m_AreaType;
	[JsonConverter(typeof(StringEnumConverter))]
	public ModuleEffect.AnchorType m_AnchorType;
	[JsonConverter(typeof(StringEnumConverter))]
	public ModuleEffect.TargetFilterType m_TargetFilterType;
	public bool m_IncludeAnchor;
	public int m_TargetFilterFilter;
	public float m_Radius;
	public float m_Length;
	public bool m_ApplyOffset;
	public UnityEngine.Vector3 m_Offset;
	public bool m_RotateToUserFacing;
	public bool m_ApplyRangeModifier;

	public AreaData()
    {
		// Starts at -1, not 0, so an area read without this field keeps -1.
		m_TargetFilterFilter = -1;
		m_IncludeAnchor = false;
    }
}


[Serializable]
public class RecipientAreaData : AreaData
{
	public int m_MaxTargets;
	[JsonConverter(typeof(StringEnumConverter))]
	public SelectionType m_SelectionType;

	public enum SelectionType
	{
		ClosestToCentre,
		LowestHealth,
		Random,
	};

	/// <summary>
	/// The base AreaData constructor runs first, so m_TargetFilterFilter is -1 here too.
	/// </summary>
	public RecipientAreaData()
	{ }
}


[Serializable]
public struct ProjectileTargetData
{
	[JsonConverter(typeof(StringEnumConverter))]
	public ModuleEffect.ProjectilePoint m_TargetPoint;
	[JsonConverter(typeof(StringEnumConverter))]
	public ModuleEffect.ProjectilePointBone m_Bone;

	public RecipientAreaData m_AreaData;
	public bool m_RandomPoint;
	public float m_AngleRange;
	public MinMaxRange m_MinMaxDistance;

	/// <summary>
	/// As a struct method, Clear resets the copy it is called on, and it leaves m_Bone and
	/// m_AreaData unchanged.
	/// </summary>
	public void Clear()
	{
		m_TargetPoint = ModuleEffect.ProjectilePoint.Origin;
		m_RandomPoint = false;
		m_AngleRange = 0;
		m_MinMaxDistance.m_Min = m_MinMaxDistance.m_Max = 0;
	}
};


public class CreateObjectInfo
{
	public enum SpawnType
	{
		Random,
		EvenlySpaced,
		AtLocation,
	}

	public enum SpawnLocation
	{
		WorldAtUserLocation,
		WorldAtSourceLocation,
		WorldAtTargetLocation,
		WorldAtOriginLocation,
	}

	public int m_ObjectToCreate;
	/// <summary>
	/// These enum fields have no StringEnumConverter, so JSON stores their integer values, and
	/// reordering SpawnType or SpawnLocation changes the meaning of saved data.
	/// </summary>
	public SpawnType m_SpawnType;
	public SpawnLocation m_SpawnLocation;
	public float m_AngleRange;
	public MinMaxRange m_MinMaxDistance;

	public CreateObjectInfo()
	{
		m_MinMaxDistance = new MinMaxRange();
	}
};


[Serializable]
public class SummonPetData
{
	public int m_CharacterID;
	[JsonConverter(typeof(StringEnumConverter))]
	public ModuleEffect.AnchorType m_AnchorType;
	public float m_Radius;
	public int m_MaxAllowed;

	/// <summary>
	/// These defaults apply to every summon record that omits a field, e.g. m_MaxAllowed stays 1
	/// and m_Radius stays 2.
	/// </summary>
	public SummonPetData()
	{
        m_CharacterID = 0;
        m_AnchorType = ModuleEffect.AnchorType.WorldAtUserLocation;
        m_Radius = 2.0f;
        m_MaxAllowed = 1;
	}
}
