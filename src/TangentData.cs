/*
 * Pairs two Vector3 values, m_M0 and m_M1.
 */
using UnityEngine;

//------------------------------------------
public struct TangentData
{
	public Vector3 m_M0;
	public Vector3 m_M1;
}
