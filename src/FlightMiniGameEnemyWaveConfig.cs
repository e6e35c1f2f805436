/*
 * Wave trigger config that spawns enemy characters, choosing each one's character id by its place
 * in the wave.
 */
using UnityEngine;

public class FlightMiniGameEnemyWaveConfig : FlightMiniGameTriggerConfig
{
	public FlightMiniGameOrientationType m_Orientation;

	public float m_Duration;

	[FlightMiniGameCharacter]
	public int m_E1;

	[FlightMiniGameCharacter]
	public int m_E2;

	[FlightMiniGameCharacter]
	public int m_E3;

	protected override void Spawn()
	{
		// The first spawn uses m_E1, the last uses m_E3 and the rest use m_E2. A count of 4 gives
		// E1, E2, E2, E3; a count of 1 gives only E3.
		int num = m_E1;
		if (m_CurrentSpawnIndex == m_SpawnCount - 1)
		{
			num = m_E3;
		}
		else if (m_CurrentSpawnIndex > 0)
		{
			num = m_E2;
		}
		FlightMiniGameCharacterConfig flightMiniGameCharacter = GameCore.CharacterDatabase.GetFlightMiniGameCharacter(num);
		GameObject gameObject = GameCoreClient.PoolInstantiate(flightMiniGameCharacter);
		gameObject.transform.SetParent(GameCoreClient.InstancedNPCRoot, worldPositionStays: false);
		GameCore.CharacterDatabase.InitialiseFlightMiniGameEnemy(gameObject, flightMiniGameCharacter, this, m_Spawner);
	}
}
