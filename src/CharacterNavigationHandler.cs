/*
 * Plans routes on the Unity nav mesh and gives the character a look-ahead point to steer toward.
 * SetDestination computes into a spare path and swaps it in only on success, so a failed query
 * keeps the current route. GetDestinationPosition projects the character onto the current segment,
 * walks forward by the configured look-ahead, refreshes the remaining distance and advances the
 * waypoint itself. Create must run first.
 */
using UnityEngine;
using UnityEngine.AI;
using Framework;

[System.Serializable]
public class CharacterNavigationHandler
{
    private NavigationHandlerConfig m_NavigationHandlerConfig = null;
    private NavMeshPath m_CurrentNavMeshPath = null;
    private NavMeshPath m_NextNavMeshPath = null;
    private NavMeshPath m_SwapNavMeshPath = null;
    /// <summary>
    /// -1 means no route. Otherwise it is the start corner of the current segment; index + 1 stays
    /// valid because paths have at least two corners.
    /// </summary>
    private int m_CurrentWaypointIndex = -1;
    public bool PathComplete { get; set; }
    private Vector3 m_Destination = Vector3.zero;
    private ControllableCharacterBase m_CharacterBase = null;
    private float m_DistanceToTravel = 0.0f;

    private void SwapCurrentNextPaths()
    {
        m_SwapNavMeshPath = m_CurrentNavMeshPath;
        m_CurrentNavMeshPath = m_NextNavMeshPath;
        m_NextNavMeshPath = m_SwapNavMeshPath;
    }

	/// <summary>
	/// A non-forced request within 0.1 units of the character, or within 0.5 units of the current
	/// destination, returns true without planning. A forced request always plans.
	/// </summary>
	public bool SetDestination(ref Vector3 Destination, bool ForceDestination = false)
	{
        if (ForceDestination && m_CurrentWaypointIndex == -1)
        {
            m_Destination = Destination;
        }

        if (ForceDestination == false)
        {
            if ((Destination - m_CharacterBase.transform.position).magnitude < 0.1f)
            {
                return true;
            }
        }

        if (ForceDestination == false)
        {
            if ((m_Destination - Destination).sqrMagnitude < 0.25f)
            {
                return true;
            }
        }

        // Area mask -1 allows every area. PathComplete is updated even when the path is rejected.
        bool CalcOk = NavMesh.CalculatePath(m_CharacterBase.transform.position, Destination, -1, m_NextNavMeshPath);
        PathComplete = m_NextNavMeshPath.status == NavMeshPathStatus.PathComplete;

        if (CalcOk && m_NextNavMeshPath.status != NavMeshPathStatus.PathInvalid && m_NextNavMeshPath.corners.Length >= 2)
        {
            SwapCurrentNextPaths();
            // The destination snaps to the path's last corner, which may differ from the request
            // on a partial path. It is written back through ref.
            Destination = m_Destination = m_CurrentNavMeshPath.corners[m_CurrentNavMeshPath.corners.Length-1];

            m_CurrentWaypointIndex = 0;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Plans with a copy, so the caller's vector is not changed.
    /// </summary>
    public bool SetDestination(Vector3 Destination, bool ForceDestination = false)
    {
        Vector3 tmp = Destination;
        return SetDestination(ref tmp, ForceDestination);
    }

    public void Create(ControllableCharacterBase _CharacterBase)
    {
        m_CharacterBase = _CharacterBase;
        m_CurrentNavMeshPath = new NavMeshPath();
        m_NextNavMeshPath = new NavMeshPath();
        m_SwapNavMeshPath = new NavMeshPath();
    }

    public void Initialise(ControllableCharacterBase _CharacterBase)
    {
        m_NavigationHandlerConfig = m_CharacterBase.m_CharacterGenericConfig.navigation;
        m_Destination = _CharacterBase.transform.position;
        m_CurrentWaypointIndex = -1;
    }

	public void OnEnable()
	{
        m_CurrentWaypointIndex = -1;
	}

    public float DistanceToTravel()
    {
        if (m_CurrentWaypointIndex == -1)
        {
            return 0.0f;
        }
        else
        {
            return m_DistanceToTravel;
        }
    }

    public void CancelNavigation()
    {
        m_CurrentWaypointIndex = -1;
        m_Destination = m_CharacterBase.transform.position;
    }

	public Vector3 GetDestinationPosition()
	{
        if (m_CurrentWaypointIndex == -1)
        {
            return m_CharacterBase.transform.position;
        }

        Vector3 CurrentWaypoint = m_CurrentNavMeshPath.corners[m_CurrentWaypointIndex];
		Vector3 NextWaypoint = m_CurrentNavMeshPath.corners[m_CurrentWaypointIndex + 1];
		// The character is projected onto the segment ignoring height, so the look-ahead starts
		// from the closest point on the route.
		Vector3 CollisionPoint = MathUtil.NearestPointOnLineIgnoringY(CurrentWaypoint, NextWaypoint, m_CharacterBase.transform.position);

        Vector3 ReturnPoint = MoveAlongPath(CollisionPoint, m_CurrentWaypointIndex + 1, m_NavigationHandlerConfig.lookAheadDistance);

        m_DistanceToTravel = CalcRemainingDistance(CollisionPoint, m_CurrentWaypointIndex + 1);

        // The waypoint advances once the projection is within 0.01 units of the next corner. It
        // never moves onto the final corner.
        if (m_CurrentWaypointIndex + 2 < m_CurrentNavMeshPath.corners.Length)
        {
            // Due to unity's navmeshagent not working for characters in our game, we have to do
            // the calculation ourself, so we can't just assume the navmeshagent will handle when the next waypoint should become the current waypoint
            if ((NextWaypoint - CollisionPoint).sqrMagnitude < 0.0001f)
            {
                m_CurrentWaypointIndex++;
            }
        }

        return ReturnPoint;
	}

	/// <summary>
	/// Example: look-ahead 3, next corner 2 units away, following leg 4 units give a point 1 unit
	/// into that leg. Running past the last corner returns m_Destination.
	/// </summary>
	private Vector3 MoveAlongPath(Vector3 StartPoint, int StartingWaypointIndex, float Distance)
	{ 
		float DistanceRemaining = Distance;
        int NumWayPoints = m_CurrentNavMeshPath.corners.Length;

		for (int i = StartingWaypointIndex; i < NumWayPoints; i++)
		{
			Vector3 NextWaypoint = m_CurrentNavMeshPath.corners[i];
            Vector3 Offset = NextWaypoint - StartPoint;
			float Delta = Offset.magnitude;

			if ((DistanceRemaining - Delta) < 0.0f)
			{
				return StartPoint + Offset.normalized * DistanceRemaining;
			}

			DistanceRemaining -= Delta;
			StartPoint = NextWaypoint;
		}

		return m_Destination;
	}

	private float CalcRemainingDistance(Vector3 StartPoint, int StartingWaypointIndex)
	{
        // NPCs and NPC pets tagged RangeAsTheCrowFlies report straight-line distance to the
        // destination instead of path length.
        if (m_CharacterBase.IsNPC() ||
            m_CharacterBase.IsNPCPet())
        {
            var NPC = m_CharacterBase as NPCBase;
            if ((NPC.NPCConfig().m_NPCTags & CharacterTags.RangeAsTheCrowFlies) != 0)
            {
                return (m_CharacterBase.transform.position - m_Destination).magnitude;
            }
        }

		float Dist = 0.0f;

        int NumWayPoints = m_CurrentNavMeshPath.corners.Length;
		for (int i = StartingWaypointIndex; i < NumWayPoints; i++)
		{
			Vector3 NextWaypoint = m_CurrentNavMeshPath.corners[i];
			Vector3 Offset = NextWaypoint - StartPoint;

            Dist += Offset.magnitude;
			StartPoint = NextWaypoint;
		}

		return Dist;
	}
}
