/*
 * Wave trigger config that spawns obstacles from a game asset and passes each one to Initialise,
 * which reads its path, orientation and duration.
 */
using UnityEngine;

public class FlightMiniGameObstacleWaveConfig : FlightMiniGameTriggerConfig
{
	[GameAsset]
	public int m_Asset;

	public FlightMiniGameOrientationType m_Orientation;

	public float m_Duration;

	protected override void Spawn()
	{
		GameObject gameObject = GameCoreClient.GameAssetDatabase.Instantiate(m_Asset) as GameObject;
		// If the asset or its controller is missing, the error is logged and the spawn timer is
		// disabled instead of spawning.
		if (gameObject == null)
		{
			Debug.LogError("Failed to instantiate obstacle " + m_Asset);
			m_SpawnTimer.Disable();
		}
		else
		{
			FlightMiniGameObstacleControl component = gameObject.GetComponent<FlightMiniGameObstacleControl>();
			if (component == null)
			{
				Debug.LogError("Failed to fine obstacle controller on obstacle " + m_Asset);
				m_SpawnTimer.Disable();
			}
			else
			{
				gameObject.transform.SetParent(GameCoreClient.InstancedObjectRoot, worldPositionStays: false);
				gameObject.transform.rotation = base.transform.rotation;
				component.Initialise(this, m_Spawner);
			}
		}
	}
}
