/*
 * Shared movement state and helpers for objects flying along a FlightMiniGameSpline. Subclasses
 * advance m_CurrentTPos, call GetFacingRotation to face along the path, and call UpdateSplinePoint
 * to find waypoints just reached, which feeds ProcessWaypoint to set waits and speed modifiers.
 * While enabled, each instance listens for the mini game restart and destroys itself on it unless
 * a subclass overrides that.
 */
using Framework;
using UnityEngine;

public class FlightMiniGameObjectControl : MonoBehaviour
{
	protected FlightMiniGameSpline m_FlightPath;

	protected float m_CurrentTPos;

	protected float m_MaxSpeed;

	protected float m_CurrentSpeed;

	protected float m_DestinationSpeed;

	protected int m_CurrentSplinePoint = -1;

	protected Timer m_WaitTimer = new Timer();

	protected float m_SplineDirection = 1f;

	protected float m_SpeedModifier = 1f;

	protected Quaternion m_TravelDirection;

	protected Timer m_DurationTimer = new Timer();

	protected Quaternion m_CorridorRotation;

	protected float m_CorridorYAngle;

	protected FlightMiniGameTriggerConfig m_WaveConfig;

	public float CurrentTPos()
	{
		return m_CurrentTPos;
	}

	public float CurrentSpeed()
	{
		return m_CurrentSpeed;
	}

	public virtual void OnEnable()
	{
		GameEventManager.OnMinigameRestarted.AddListener(OnMiniGameRestarted);
	}

	public virtual void OnDisable()
	{
		GameEventManager.OnMinigameRestarted.RemoveListener(OnMiniGameRestarted);
	}

	protected Quaternion GetFacingRotation(out Quaternion TravelDirection, FlightMiniGameOrientationType Orientation)
	{
		// Looks ahead by about half a second of travel at current speed (at least 0.1), in the
		// travel direction: 10 units at speed 20. The rotation faces from the current position
		// toward that point.
		float num = m_FlightPath.MoveAlongSpline(m_CurrentTPos, Mathf.Max(0.1f, m_CurrentSpeed * 0.5f) * m_SplineDirection);
		Vector3 position = m_FlightPath.GetPosition(num);
		TravelDirection = Quaternion.LookRotation(position - base.transform.position);
		switch (Orientation)
		{
		case FlightMiniGameOrientationType.TravelDirection:
			return TravelDirection;
		case FlightMiniGameOrientationType.OppositeDirection:
			return Quaternion.LookRotation(base.transform.position - position);
		case FlightMiniGameOrientationType.MaintainDefaultRotation:
			return base.transform.rotation;
		case FlightMiniGameOrientationType.DownCorridor:
			return m_CorridorRotation;
		default:
			return Quaternion.identity;
		}
	}

	protected void UpdateSplinePoint()
	{
		// A waypoint is processed only when the index changes. When moving backward both indices
		// are shifted up by one, so going from segment 2 to segment 1 processes waypoint 2, the
		// one just passed. The starting value of -1 makes the first call process the current
		// segment's waypoint.
		int currentSplinePoint = m_CurrentSplinePoint;
		m_CurrentSplinePoint = m_FlightPath.GetSplineSegmentIndexFromPercentage(m_CurrentTPos);
		int num = m_CurrentSplinePoint;
		if (m_SplineDirection < 0f)
		{
			currentSplinePoint++;
			num = Mathf.Min(num + 1, m_FlightPath.WaypointArray().m_Points.Length - 1);
		}
		if (num != currentSplinePoint)
		{
			Waypoint waypoint = m_FlightPath.WaypointArray().Waypoint(num);
			ProcessWaypoint(waypoint);
		}
	}

	protected virtual void ProcessWaypoint(Waypoint _Waypoint)
	{
		if (_Waypoint.WaitAtWaypoint())
		{
			m_WaitTimer.Start(_Waypoint.m_WaitTime);
		}
		if (_Waypoint.ModifySpeedMultiplier())
		{
			m_SpeedModifier = _Waypoint.m_SpeedMultiplier;
		}
	}

	protected bool IsWaiting()
	{
		return !m_WaitTimer.IsFinished();
	}

	public virtual void OnMiniGameRestarted()
	{
		Object.Destroy(base.gameObject);
	}

	public virtual void HitByProjectile(float Damage, int PlayerIndex)
	{
	}
}
