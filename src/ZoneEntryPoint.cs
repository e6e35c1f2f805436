/*
 * A placed arrival point that caches the terrain height below it on Awake. On trigger contact it
 * disables its collider and registers its object name with the player state, so it fires once
 * while the collider stays off. It holds a camera distance (5–50) and a player facing (0–359.9
 * degrees). Gizmos draw the point's rotation in magenta and the player facing in green.
 */
using UnityEngine;

public class ZoneEntryPoint : MonoBehaviour
{
	//=====================================================

	private float		m_FloorHeight;	

	public enum Flags
	{
		Default = (1 << 0),
	}
	
	[BitMask(typeof(Flags))] public Flags	m_Flags;

	[Range(5, 50)] public float m_CameraDistance = 15;
	[HideInInspector] public float m_CameraRotation;
	[Range(0, 359.9f)] public float	m_PlayerRotation;
		
	private Collider				m_Collider;
	
	//=====================================================
	
	public float GetFloorHeight()
	{
		return m_FloorHeight;
	}
	
	void Awake()
	{
		m_FloorHeight 	= Framework.PhysicsUtil.GetFloorHeight(transform.position, Layers.TerrainMask, 10.0f, -1.0f);
		m_Collider 		= GetComponent<Collider>();
	}
	
	void OnTriggerEnter(Collider collider)
	{
		// mark the zone as reached
		
		m_Collider.enabled = false;
		GameCoreClient.PlayerStateClient.RegisterZoneEntryPoint(transform.name);
	}
	
	void OnDrawGizmos()
	{	
		CameraTrigger.DrawCameraRotation(transform.position, transform.rotation.eulerAngles, Color.magenta, 5.0f, true);	
		CameraTrigger.DrawCameraRotation(transform.position, new Vector3(0, m_PlayerRotation, 0), Color.green, 5.0f, false);
	}
	
}
