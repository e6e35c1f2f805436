using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

using Debug = UnityEngine.Debug;

[System.Serializable]
public class SplinePoint
{
	public Vector3 m_Position;	// Point position
	public Vector3 m_M0;	// Local Handle0 position (In Unity, y is up)
	public Vector3 m_M1;	// Local Handle1 position (In Unity, y is up)
	
	/// <summary>
	/// Bit layout: bits 0-1 hold M0Type, bits 2-3 M1Type, bit 4 M0Modified, bit 5 M1Modified. For
	/// example, 0x19 is M0 Broken, M1 Linear, M0 modified.
	/// </summary>
	public int m_PointData = 0;
	
	public enum MType
	{
		Smooth	= 0x00,
		Broken	= 0x01,
		Linear	= 0x02,
	}
	
	public MType M0Type
	{
		get{ return (MType)(m_PointData & 0x03); }
		// Masking the value to two bits keeps an out-of-range MType from spilling into M1Type or
		// the modified flags.
		set{ m_PointData = (m_PointData & ~0x03) | ((int)value & 0x03); }
	}
	public MType M1Type
	{
		get{ return (MType)((m_PointData >> 2) & 0x03); }
		set{ m_PointData = (m_PointData & ~0x0C) | (((int)value & 0x03)<<2); }
	}
	public bool M0Modified
	{
		get{ return (((m_PointData >> 4) & 0x01)!=0); }
		set{ m_PointData = (m_PointData & ~0x10) | (value ? 0x10 : 0x00);}
	}
	public bool M1Modified
	{
		get{ return (((m_PointData >> 5) & 0x01)!=0); }
		set{ m_PointData = (m_PointData & ~0x20) | (value ? 0x20 : 0x00);}
	}
}

[System.Serializable]
public class SplinePointArray
{
	public SplinePoint[] m_Points;
	// Delete a point in the array, avoids this annoying List<Temp> -> Temp[]
	public void DeletePoint(int Index)
	{
		// Index outside 0..Count-1 makes RemoveAt throw before m_Points is replaced, so the array
		// stays unchanged.
		List<SplinePoint> tempList = new List<SplinePoint>(m_Points);
		tempList.RemoveAt(Index);
		m_Points = tempList.ToArray();
	}
}
