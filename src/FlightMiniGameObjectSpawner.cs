/*
 * Turns on wave configs when something enters its trigger. On entry it filters its configs by
 * their conditions against the manager's track config and interval, then activates a random set of
 * them. No new waves start while m_NumActiveWaves is above zero. Each activation adds one to that
 * count and each WaveComplete call removes one. A mini game restart hides every config and clears
 * the count.
 */
using System.Collections.Generic;
using Framework;
using UnityEngine;

public class FlightMiniGameObjectSpawner : MonoBehaviour
{
	public int m_WavesToSpawn = 1;

	public FlightMiniGameTriggerConfig[] m_WaveConfigs;

	protected int m_NumActiveWaves;

	private List<int> m_ValidConfigs;

	protected bool IsSpawning()
	{
		return m_NumActiveWaves > 0;
	}

	private void Awake()
	{
		// Each config is told its spawner and stays hidden until it is picked.
		m_ValidConfigs = new List<int>(m_WaveConfigs.Length);
		FlightMiniGameTriggerConfig[] waveConfigs = m_WaveConfigs;
		foreach (FlightMiniGameTriggerConfig flightMiniGameTriggerConfig in waveConfigs)
		{
			flightMiniGameTriggerConfig.RegisterSpawner(this);
			flightMiniGameTriggerConfig.gameObject.SetActive(value: false);
		}
	}

	private void OnEnable()
	{
		GameEventManager.OnMinigameRestarted.AddListener(OnMiniGameRestarted);
	}

	public void OnDisable()
	{
		GameEventManager.OnMinigameRestarted.RemoveListener(OnMiniGameRestarted);
	}

	public void OnMiniGameRestarted()
	{
		FlightMiniGameTriggerConfig[] waveConfigs = m_WaveConfigs;
		foreach (FlightMiniGameTriggerConfig flightMiniGameTriggerConfig in waveConfigs)
		{
			flightMiniGameTriggerConfig.gameObject.SetActive(value: false);
		}
		m_NumActiveWaves = 0;
	}

	private void GenerateValidConfigList()
	{
		m_ValidConfigs.Clear();
		int configIndex = 0;
		FlightMiniGameTriggerConfig[] waveConfigs = m_WaveConfigs;
		foreach (FlightMiniGameTriggerConfig flightMiniGameTriggerConfig in waveConfigs)
		{
			// A config is valid only when all its conditions hold. Checking stops at the first
			// failure, and a config with no conditions is valid. For example, TrackConfig Equal 2
			// drops the config when the track config is 3.
			bool isValid = true;
		    
			foreach (FlightMiniGameTriggerCondition condition in flightMiniGameTriggerConfig.m_ConditionArray.m_Conditions)
			{
				int comparedValue = 0;
				switch (condition.m_CompareType)
				{
				case FlightMiniGameTriggerCondition.CompareType.TrackConfig:
					comparedValue = MiniGameManager.Instance.TrackConfig;
					break;
				case FlightMiniGameTriggerCondition.CompareType.Interval:
					comparedValue = MiniGameManager.Instance.CurrentInterval();
					break;
				}
				switch (condition.m_Operator)
				{
				case FlightMiniGameTriggerCondition.Operator.Equal:
					isValid = comparedValue == condition.m_Value;
					break;
				case FlightMiniGameTriggerCondition.Operator.NotEqual:
					isValid = comparedValue != condition.m_Value;
					break;
				case FlightMiniGameTriggerCondition.Operator.LTE:
					isValid = comparedValue <= condition.m_Value;
					break;
				case FlightMiniGameTriggerCondition.Operator.GTE:
					isValid = comparedValue >= condition.m_Value;
					break;
				}
				if (!isValid)
				{
					break;
				}
			}
			if (isValid)
			{
				m_ValidConfigs.Add(configIndex);
			}
			configIndex++;
		}
	}

	public void OnTriggerEnter(Collider collider)
	{
		if (!IsSpawning())
		{
			// Only colliders heading within 90 degrees of the spawner's own yaw start waves.
			float angleDifference = Mathf.DeltaAngle(collider.transform.rotation.eulerAngles.y, base.transform.rotation.eulerAngles.y);
			angleDifference = FloatExt.ConstrainSignedAngle(angleDifference);
			if (Mathf.Abs(angleDifference) < 90f)
			{
				GenerateValidConfigList();
				int count = m_ValidConfigs.Count;
				// Picks up to m_WavesToSpawn distinct configs. Each pick is removed from the list,
				// so no config is chosen twice.
				int wavesLeft = Mathf.Min(m_WavesToSpawn, count);
				while (wavesLeft > 0)
				{
					int index = RandomNumber.Range(0, m_ValidConfigs.Count - 1);
					m_WaveConfigs[m_ValidConfigs[index]].gameObject.SetActive(value: true);
					m_ValidConfigs.RemoveAt(index);
					wavesLeft--;
					m_NumActiveWaves++;
				}
			}
		}
	}

	public void WaveComplete()
	{
		m_NumActiveWaves--;
	}
}
