/*
 * Wave trigger config whose spawns each create a pickup from its drop table, passing spawn index,
 * no launch velocity, and no dropping player.
 */
using UnityEngine;

public class FlightMiniGamePickupWaveConfig : FlightMiniGameTriggerConfig
{
    [FlightMiniGamePickup]
    public int      m_DropTable;
    public float    m_RespawnTime;
    public float    m_LifeTime  = 60.0f;

    protected override void Spawn()
    {
        MiniGameManager.Instance.CreatePickup(Vector3.zero, "FlightMiniGamePickup", m_DropTable, this, m_CurrentSpawnIndex, Vector3.zero, -1);
    }
}
