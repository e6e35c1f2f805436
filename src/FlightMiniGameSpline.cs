/*
 * Gives a looping flight spline a two-value spline distance at every waypoint and samples it by
 * position along the spline. On enable, SetSplineDistances carries each flagged waypoint's
 * distance forward onto the unflagged waypoints after it, so every waypoint holds a value before
 * CalcSplineDistance reads them. CalcSplineDistance finds the segment for a position, keeps the
 * start waypoint's distance for the first three quarters of it and blends to the next waypoint's
 * over the last quarter.
 */
using System;
using UnityEngine;
using Framework;
 
[Serializable]
public class FlightMiniGameWaypoint : Waypoint
{
    /// <summary>
    /// Bits match the same-named members of Waypoint.WaypointFlags, which is the type the
    /// waypoints' m_Flags field uses.
    /// </summary>
    [Flags]
    public enum LylatWaypointFlags
    {
        Wait = 1,						// 1 << 0
        IncrementInterval = 1<<6,		// 1 << 6
        ModifySpeedMultiplier = 1<<7,	// 1 << 7
        ModifySplineDistance = 1<<8,	// 1 << 8
        DisableFiring = 1<<9,		// 1 << 9
        EnableFiring = 1<<10,		// 1 << 10
        IncrementLap = 1<<11,		// 1 << 11
    }
}
 
[Serializable]
public class FlightMiniGameWaypointArray : WaypointArray
{}


[ExecuteInEditMode]
public class FlightMiniGameSpline : GameSpline
{
    public bool m_ShowSplineWidth;

    /// <summary>
    /// Scratch values overwritten on every CalcSplineDistance call.
    /// </summary>
    Vector2 m_SplineDistanceStart;
    Vector2 m_SplineDistanceEnd;

    public FlightMiniGameWaypointArray m_LylatWaypointArray = new FlightMiniGameWaypointArray();

    public override WaypointArray WaypointArray()
    {
        return m_LylatWaypointArray;
    }
 
    public void SetSplineDistances ()
    {
        // Non-looping splines keep their stored distances untouched.
        if (m_IsLooping == false) 
        {
            return;
        }
        
        int point = -1;
        int length = m_LylatWaypointArray.m_Points.Length;
        
        // check to see if any point has enabled it
        for ( int i = 0; i < length; ++i )
        {
            if( m_LylatWaypointArray.m_Points[ i ].ModifySplineDistance() )
            {
                point = i;
                break;
            }
        }
        
        // No waypoint has ModifySplineDistance set, so there is no value to carry forward.
        if ( point == -1 )
        {
            return;
        }
        
        // set the current spline distance to be what was set
        Vector2 distance = new Vector2( m_LylatWaypointArray.m_Points[ point ].m_SplineDistance[0], m_LylatWaypointArray.m_Points[ point ].m_SplineDistance[1] );
        // Walks length - 1 points starting after the first flagged one and wrapping with the
        // modulo, so each unflagged point copies the latest flagged value before it; with 5 points
        // flagged at 1 and 3, point 2 takes 1's value and points 4 and 0 take 3's.
        for ( int i = 1; i < length; ++i )
        {
            int index = ( i + point ) % length;
            
            if( m_LylatWaypointArray.m_Points[ index ].ModifySplineDistance() == false )
            {
                m_LylatWaypointArray.m_Points[ index ].m_SplineDistance[0] = distance.x;
                m_LylatWaypointArray.m_Points[ index ].m_SplineDistance[1] = distance.y;
            }
            else
            {
                distance.x = m_LylatWaypointArray.m_Points[ index ].m_SplineDistance[0];
                distance.y = m_LylatWaypointArray.m_Points[ index ].m_SplineDistance[1];
            }
        }
    }
    
    public override void OnEnable()
    {
        base.OnEnable();
        SetSplineDistances();
    }
    
    public Vector2 CalcSplineDistance( float t )
    {
        t = ClampTPos( t );
        
        int kmSplineLength = m_LylatWaypointArray.m_Points.Length;
        
        t = m_PercentToTPosCache.Sample( t );

        int segments = m_SplineSegments.Length;
        int startIdx = Mathf.Min( Mathf.FloorToInt( t * segments ), segments - 1 );
        
        t = t * kmSplineLength - startIdx;
        
       // Blender distance to start to disable spline width change that helps players going through tight gaps
        if ( t < 0.75f )
        {
            t = 0.0f;
        }
        else
        {
            // For example a local fraction of 0.9 becomes (0.9 - 0.75) / 0.25 = 0.6.
            t = t.RemapValueInRange( 0.75f, 1.0f, 0.0f, 1.0f );
        }

        m_SplineDistanceStart.x = m_LylatWaypointArray.m_Points[ startIdx ].m_SplineDistance[0];
        m_SplineDistanceStart.y = m_LylatWaypointArray.m_Points[ startIdx ].m_SplineDistance[1];
        
        // Wraps so the last segment blends toward point 0, matching the looping layout.
        startIdx = ( startIdx + 1 ) % kmSplineLength;
        
        m_SplineDistanceEnd.x = m_LylatWaypointArray.m_Points[ startIdx ].m_SplineDistance[0];
        m_SplineDistanceEnd.y = m_LylatWaypointArray.m_Points[ startIdx ].m_SplineDistance[1];
        
        return Vector2.Lerp( m_SplineDistanceStart, m_SplineDistanceEnd, t );
    }
}
