/*
 * Defines spawn-trigger conditions and a wave object that spawns m_SpawnCount objects. With
 * m_EvenlySpaced set it spawns them all on enable; otherwise Update spawns one per
 * m_SpawnInterval. Spawn is empty here, so derived types supply the objects, and each live spawn
 * reports back through SpawnKilled. Once spawning has ended and no spawns remain, the object
 * deactivates; timed waves also tell the registered spawner the wave is complete.
 */
using UnityEngine;
using System;

[Serializable]
public class FlightMiniGameTriggerCondition
{
    /// <summary>
    /// Holds a comparison only as data; nothing in this file evaluates it.
    /// </summary>
    public enum CompareType
    {
        Interval,
        TrackConfig
    }

    public enum Operator
    {
        Equal,
        NotEqual,
        LTE,
        GTE
    }

    public CompareType m_CompareType;
    public Operator m_Operator;
    public int m_Value;
}

[Serializable]
public class FlightMiniGameTriggerConditionArray
{
    public FlightMiniGameTriggerCondition[] m_Conditions;
}

public class FlightMiniGameTriggerConfig : MonoBehaviour
{
    public FlightMiniGameTriggerConditionArray m_ConditionArray;
    public FlightMiniGameSpline m_FlightPath;
    public bool m_EvenlySpaced;
    public int m_SpawnCount;
    public float m_SpawnInterval;
    public float m_Speed;

    protected Timer m_SpawnTimer = new Timer();
    protected int m_CurrentSpawnIndex;
    protected FlightMiniGameTriggerConfig m_CurrentWaveConfig;
    protected int m_NumActiveSpawns;
    protected FlightMiniGameObjectSpawner m_Spawner;

    protected bool IsSpawning()
    {
        // Only a disabled timer ends spawning in this sense; a stopped timer still counts as
        // spawning.
        return !m_SpawnTimer.IsDisabled();
    }

    public void RegisterSpawner(FlightMiniGameObjectSpawner Spawner)
    {
        m_Spawner = Spawner;
    }

    protected virtual void Spawn()
    {

    }

    void OnEnable()
    {
        // Resets on every enable so the same object can run another wave.
        m_SpawnTimer.Stop();
        m_NumActiveSpawns = 0;
        m_CurrentSpawnIndex = 0;

        if (m_EvenlySpaced)
        {
            for (int i = 0; i < m_SpawnCount; ++i)
            {
                Spawn();
                m_NumActiveSpawns++;
                m_CurrentSpawnIndex++;
            }
        }
    }

    void Update()
    {
        // Evenly spaced waves did all their spawning in OnEnable, and a paused game holds off the
        // timer check.
        if (!IsSpawning() || m_EvenlySpaced || MiniGameManager.Instance.IsGamePaused())
        {
            return;
        }

        if (m_SpawnTimer.IsFinished())
        {
            Spawn();
            m_NumActiveSpawns++;
            m_CurrentSpawnIndex++;

            // After the last spawn the timer is disabled, which is how SpawnKilled knows no more
            // spawns are coming.
            if (m_CurrentSpawnIndex >= m_SpawnCount)
            {
                m_SpawnTimer.Disable();
            }
            else
            {
                m_SpawnTimer.Start(m_SpawnInterval, false);
            }
        }
    }

    public void SpawnKilled()
    {
        m_NumActiveSpawns--;

        // Deactivates only after spawning has ended and the last live spawn is gone: with 3
        // spawned and 2 killed, nothing happens yet.
        if (m_SpawnTimer.IsDisabled() && m_NumActiveSpawns == 0)
        {
            gameObject.SetActive(false);

            // RegisterSpawner must have run before a timed wave ends, because m_Spawner is called
            // here.
            if (!m_EvenlySpaced)
            {
                m_Spawner.WaveComplete();
            }
        }
    }
}
