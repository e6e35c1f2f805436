/*
 * Describes waypoints for splines: a position, rotation, flag bits and the parameters those flags
 * use, with a query method per flag. WaypointArray stores the points relative to an origin, and
 * GameSpline exposes them to SplineBase by routing SplinePoints and DeleteSplinePoint through the
 * virtual WaypointArray accessor, which a subclass can point at its own array.
 */
using System;
using UnityEngine;
using Framework;

[Serializable]
public class Waypoint : SplinePoint
{
    /// <summary>
    /// Same bit values as the first six members of WaypointFlags, the type m_Flags actually uses.
    /// </summary>
    [Flags]
    public enum GameSplineWaypointFlags
    {
        Wait = 1,						// 1 << 0
        RotateToWaypointDirection = 1<<1, // 1 << 1
        PlayGraph = 1<<2,				// 1 << 2
        ReturnToBaseDirectly = 1<<3,		// 1 << 3
        Walk = 1<<4,    				// 1 << 4
        Run = 1<<5,		 				// 1 << 5
    }
    
    [Flags]
    public enum WaypointFlags
    {
        Wait = 1,						// 1 << 0
        RotateToWaypointDirection = 1<<1, // 1 << 1
        PlayGraph = 1<<2,				// 1 << 2
        ReturnToBaseDirectly = 1<<3,		// 1 << 3
        Walk = 1<<4,    				// 1 << 4
        Run = 1<<5,		 				// 1 << 5
        IncrementInterval = 1<<6,		// 1 << 6
        ModifySpeedMultiplier = 1<<7,	// 1 << 7
        ModifySplineDistance = 1<<8,	// 1 << 8
        DisableFiring = 1<<9,		// 1 << 9
        EnableFiring = 1<<10,		// 1 << 10
        IncrementLap = 1<<11,		// 1 << 11
    }

    public Quaternion    	m_Rotation;
    public WaypointFlags    m_Flags;
    /// <summary>
    /// A negative wait time together with the Wait flag means wait indefinitely.
    /// </summary>
    public float        	m_WaitTime = 0.0f;
    [ControlFlowGraph()]
    public int          	m_GraphID;

    public float            m_SpeedMultiplier; // used when flags is set to ModifySpeedMultiplier
    /// <summary>
    /// Two entries, read as a pair by the flight spline's distance code.
    /// </summary>
    public float[]			m_SplineDistance = new float[ 2 ]; // used when set to ModifySplineDistance
    
    public void SetAsStaticNPCWaypoint()
    {
        // Wait with a negative time makes WaitIndefinitely true, and the assignment replaces any
        // other flags.
        m_WaitTime = -1.0f;
        m_Flags = WaypointFlags.Wait | WaypointFlags.RotateToWaypointDirection;
    }

    public bool            WaitAtWaypoint () 				{ return ( ( m_Flags & WaypointFlags.Wait ) != 0 );	}
    public bool            RotateToWaypointDirection () 	{ return ( ( m_Flags & WaypointFlags.RotateToWaypointDirection ) != 0 );	}
    public bool            ReturnToBaseDirectly () 		{ return ( ( m_Flags & WaypointFlags.ReturnToBaseDirectly ) != 0 ); }
    /// <summary>
    /// Both conditions are needed: a wait time of -1 without the Wait flag returns false.
    /// </summary>
    public bool            WaitIndefinitely ()				{ return ( WaitAtWaypoint () ) && ( m_WaitTime < 0.0f ); }
    public bool            PlayGraph () 					{ return ( ( m_Flags & WaypointFlags.PlayGraph ) != 0 ); }
    public bool            Walk () 							{ return ( ( m_Flags & WaypointFlags.Walk ) != 0 ); }
    public bool            Run () 							{ return ( ( m_Flags & WaypointFlags.Run ) != 0 ); }
    public bool            IncrementInterval ()             { return ( ( m_Flags & WaypointFlags.IncrementInterval ) != 0 ); }
    public bool            ModifySpeedMultiplier ()         { return ( ( m_Flags & WaypointFlags.ModifySpeedMultiplier ) != 0 ); }
    public bool            ModifySplineDistance ()          { return ( ( m_Flags & WaypointFlags.ModifySplineDistance ) != 0 ); }
    public bool            DisableFiring ()                 { return ( ( m_Flags & WaypointFlags.DisableFiring ) != 0 ); }
    public bool            EnableFiring ()                  { return ( ( m_Flags & WaypointFlags.EnableFiring ) != 0 ); }
    public bool            IncrementLap ()                  { return ( ( m_Flags & WaypointFlags.IncrementLap ) != 0 ); }
}                

// Use an array structure instead of a list purely to nicely handle the serialisation and deserialisation
// without the need for extra code
[Serializable]
public class WaypointArray
{
    /// <summary>
    /// Point positions are stored relative to m_Origin; WaypointPosition adds it back, so moving
    /// the origin moves every point.
    /// </summary>
    public Vector3     	m_Origin;
    public Waypoint[]  	m_Points;

    public void SetOrigin( Vector3 Origin ) { m_Origin = Origin; }
    public Vector3 WaypointPosition( int Index ) { return m_Points[ Index ].m_Position + m_Origin; }
    public Waypoint Waypoint( int Index ) { return m_Points[ Index ]; }

    /// <summary>
    /// Later points shift down one index; an out-of-range Index throws before m_Points is replaced.
    /// </summary>
    public void DeletePoint( int Index )
    {
        var AsList = new System.Collections.Generic.List<Waypoint>( m_Points );
        AsList.RemoveAt( Index );
        m_Points = AsList.ToArray();
    }

    /// <summary>
    /// Measures from the local origin, since m_Origin is not added; squared lengths are compared
    /// and one square root taken at the end, so points at (3,4,0) and (1,0,0) give 5 and an empty
    /// array gives 0.
    /// </summary>
    public float GetDistanceOfFurthestPoint()
    {
        var numPoints = m_Points.Length;
        float distanceSquared = 0.0f;

        for( int i = 0; i < numPoints; i++ )
        {
            var thisDistanceSquared = m_Points[ i ].m_Position.sqrMagnitude;
            if( thisDistanceSquared > distanceSquared )
                distanceSquared = thisDistanceSquared;
        }

        return Mathf.Sqrt( distanceSquared );
    }
}

[ExecuteInEditMode]
public class GameSpline : SplineBase
{
    public WaypointArray m_WaypointArray = new WaypointArray();

    /// <summary>
    /// Virtual so a subclass can supply a different array; SplinePoints and DeleteSplinePoint both
    /// go through it rather than the field.
    /// </summary>
    public virtual WaypointArray WaypointArray()      
    {
        return m_WaypointArray;
    }

    public override SplinePoint[] SplinePoints()
    {
        return WaypointArray().m_Points;
    }

    public override void DeleteSplinePoint( int Index )
    {
        WaypointArray().DeletePoint( Index );
    }
}
