/*
 * Holds the state of one push or pull on a character: its start, the point it moves relative to,
 * speed, distance, the causing character and two module ids. Setup activates it and clears
 * m_DistanceReached.
 */
using UnityEngine;

public class PushPullInfo 
{
	public bool m_IsActive;
	public float m_Velocity;
	
	public Vector3 m_StartPosition;
	public Vector3 m_Origin;
	public float m_Distance;
	
	public ControllableCharacterBase m_Source;
	public int m_OnCollideModule;
	public int m_NoCollideModule;

	public bool m_IsKnockBack;
	public bool m_DistanceReached;

	public void Setup(Vector3 StartPosition, Vector3 Origin, float Velocity, float Distance, ControllableCharacterBase Source, int OnCollideModuleID, int NoCollideModuleID, bool IsKnockBack)
	{
		m_IsActive = true;
		m_StartPosition = StartPosition;
		m_Origin = Origin;
		// A knockback stores the velocity negated.
		if (IsKnockBack)
		{
			m_Velocity = -Velocity;
		}
		else
		{
			m_Velocity = Velocity;
		}
		m_Distance = Distance;
		m_Source = Source;
		m_OnCollideModule = OnCollideModuleID;
		m_NoCollideModule = NoCollideModuleID;
		m_IsKnockBack = IsKnockBack;
		m_DistanceReached = false;
	}
}
