/*
 * Creates a fixed set of marker VFX objects once. While enabled, it moves each one every frame to
 * a random point on a circle around an origin, snaps it to terrain and emits particles there.
 * Initialise must run before Activate, because it allocates the markers and leaves the component
 * disabled. Activate sets the origin and radius and enables Update; Deactivate disables it.
 */
using UnityEngine;
using Framework;

//=========================================================================================================

public class WorldMarkerHandler : MonoBehaviour
{
	public class MarkerData
	{
		public GameObject 			m_Object;
		public ParticleSystem[]		m_ParticleSystems;	
	}
	
	[GameAsset] public int		    m_VFXAsset;
	public int                      m_NumVFXMarkers;
			
	private float					m_Radius;
	private MarkerData[]			m_Markers;
	private Vector3					m_Origin;
	
	//=========================================================================================================
	//Functions
	
	public void Initialise()
	{
		m_Markers = new MarkerData[m_NumVFXMarkers];
		
		for ( int i = 0; i < m_NumVFXMarkers; i++ )
		{
			GameObject vfxGO = GameCoreClient.GameAssetDatabase.Instantiate<GameObject>(m_VFXAsset);
			vfxGO.transform.SetParent(transform);
			
			m_Markers[i] = new MarkerData();
			m_Markers[i].m_Object = vfxGO;
			m_Markers[i].m_ParticleSystems = vfxGO.GetComponentsInChildren<ParticleSystem>();			
		}
		
		enabled = false;
	}
	
	public void Activate(Vector3 Position, float Radius)
	{
		m_Origin = Position;
		m_Radius = Radius;
		enabled = true;
	}

	public void Deactivate()
	{
		enabled = false;
	}
  
	public void Update()
	{
		PositionMarkers();
	}

	public void PositionMarkers()
	{	
		int numMarkers = m_Markers.Length;
					 
		for ( int i = 0; i < numMarkers; i++ )
		{
			// A new random angle is drawn every frame, so markers jump around the ring rather than
			// travel along it.
			float angle 	= RandomNumber.FloatValue(RandomNumber.Section.Generic) * 360f;
			float xx 		= Mathf.Sin(angle * Mathf.Deg2Rad) * m_Radius;
			float zz 		= Mathf.Cos(angle * Mathf.Deg2Rad) * m_Radius;

			// The point is snapped to the floor, its 3D offset is rescaled to m_Radius, then it is
			// snapped again. Example: origin y 0, floor 3 at radius 4 gives offset (4, 3) of
			// length 5, which is rescaled to (3.2, 2.4) before the Y is re-snapped.
			Vector3 position = new Vector3( m_Origin.x + xx, m_Origin.y, m_Origin.z + zz);		
			SetYPositionToFloor(ref position);
			position = m_Origin + (position - m_Origin).normalized * m_Radius;
			SetYPositionToFloor(ref position);
			m_Markers[i].m_Object.transform.position = position;	
			
			// The first system emits one particle per frame. The second emits only when there are
			// exactly two systems, with a 10% chance per frame.
			if ( m_Markers[i].m_ParticleSystems.Length >= 1 )
			{
				m_Markers[i].m_ParticleSystems[0].Emit(1);
			}			
			
			if ( m_Markers[i].m_ParticleSystems.Length == 2 && RandomNumber.FloatValue(RandomNumber.Section.Generic) < 0.1f )
			{
				m_Markers[i].m_ParticleSystems[1].Emit(1);	
			}						
		}
	}	
	
	
	private void SetYPositionToFloor(ref Vector3 Position)
	{
		Position.y = PhysicsUtil.GetFloorHeightWithCeilingFirst(Position, Layers.TerrainMask, 100.0f, -1.0f);
	}		
}
