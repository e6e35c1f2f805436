/*
 * Moves an obstacle along a wave's spline, or holds it at the wave config's transform when there
 * is no path. When its duration runs out it tells the wave config and destroys itself. On a
 * non-looping path it goes back and forth between the ends, and waypoint waits freeze it.
 */
using Framework;
using UnityEngine;

public class FlightMiniGameObstacleControl : FlightMiniGameObjectControl
{
	public void Initialise(FlightMiniGameObstacleWaveConfig WaveConfig, FlightMiniGameObjectSpawner _Spawner)
	{
		m_FlightPath = WaveConfig.m_FlightPath;
		m_MaxSpeed = (m_CurrentSpeed = (m_DestinationSpeed = WaveConfig.m_Speed));
		// Lifetime is at least 1 second, whatever m_Duration says.
		m_DurationTimer.Start(Mathf.Max(1f, WaveConfig.m_Duration));
		m_WaveConfig = WaveConfig;
		m_CorridorYAngle = _Spawner.transform.rotation.eulerAngles.y + 180f;
		m_CorridorYAngle = FloatExt.ConstrainSignedAngle(m_CorridorYAngle);
		m_CorridorRotation = Quaternion.Euler(0f, m_CorridorYAngle, 0f);
		base.transform.position = m_WaveConfig.transform.position;
		base.transform.rotation = m_WaveConfig.transform.rotation;
		if (m_FlightPath != null)
		{
			m_CurrentTPos = 0f;
			base.transform.position = m_FlightPath.GetPosition(m_CurrentTPos);
			Quaternion _TravelDirection;
			base.transform.rotation = GetFacingRotation(out _TravelDirection, ((FlightMiniGameObstacleWaveConfig)m_WaveConfig).m_Orientation);
		}
	}

	public void Update()
	{
		// While it waits at a waypoint the duration is not checked either, so the obstacle is not
		// destroyed mid-wait.
		if (IsWaiting() || MiniGameManager.Instance.IsGamePaused())
		{
			return;
		}
		if (m_DurationTimer.IsFinished())
		{
			m_WaveConfig.SpawnKilled();
			Object.Destroy(base.gameObject);
			return;
		}
		if (m_FlightPath != null)
		{
			float currentTPos = m_CurrentTPos;
			m_CurrentTPos = m_FlightPath.MoveAlongSpline(m_CurrentTPos, m_CurrentSpeed * m_SplineDirection * Time.deltaTime);
			// On crossing an end, the obstacle clamps to it and reverses. At the start
			// m_CurrentSplinePoint is reset to -1, and at the end it is raised by one, so that
			// UpdateSplinePoint's backward offset sees the change.
			if (!m_FlightPath.m_IsLooping)
			{
				if (currentTPos > 0f && m_CurrentTPos <= 0f)
				{
					m_CurrentTPos = 0f;
					m_SplineDirection = 0f - m_SplineDirection;
					m_CurrentSplinePoint = -1;
				}
				else if (currentTPos < 1f && m_CurrentTPos >= 1f)
				{
					m_CurrentTPos = 1f;
					m_SplineDirection = 0f - m_SplineDirection;
					m_CurrentSplinePoint++;
				}
			}
			base.transform.position = m_FlightPath.GetPosition(m_CurrentTPos);
			Quaternion rotation = base.transform.rotation;
			Quaternion rotation2 = GetFacingRotation(out m_TravelDirection, ((FlightMiniGameObstacleWaveConfig)m_WaveConfig).m_Orientation);
			m_DestinationSpeed = m_MaxSpeed * m_SpeedModifier;
			m_CurrentSpeed = Mathf.Lerp(m_CurrentSpeed, m_DestinationSpeed, FloatExt.FrameCompensatedInterpRate(5f));
			base.transform.rotation = Quaternion.Lerp(rotation, rotation2, FloatExt.FrameCompensatedInterpRate(3f + m_CurrentSpeed / 30f));
			UpdateSplinePoint();
		}
	}
}
