/*
 * Settings for one pickup type: its object, collection VFX and SFX, pickup radii, and a renderer
 * that SetRenderer caches from the object's children.
 */
using UnityEngine;

[System.Serializable]
public class FlightMiniGamePickupEntry
{
	public GameObject m_GameObject;

	[GameAsset]
	public int m_CollectVFX;

	[SFX]
	public int m_CollectSFX;

	public float m_PickupRadius = 4f;

	public float m_AdditionalAttractRadius;

	private Renderer m_Renderer;

	public Renderer GetRenderer()
	{
		return m_Renderer;
	}

	public void SetRenderer()
	{
		if (m_Renderer == null)
		{
			m_Renderer = m_GameObject.GetComponentInChildren<Renderer>();
		}
	}
}
