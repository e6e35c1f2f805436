/*
 * Holds a camera rotation and distance for each point of a spline and turns a position along the
 * spline into a blended camera rotation and distance. CameraSpline hands its
 * CameraSplinePointArray to SplineBase through SplinePoints and DeleteSplinePoint, so the base
 * class's segments and caches index the same points read here. Trigger objects are kept in step
 * both ways: UpdateCameraRotationTriggers pushes point values out to two end triggers, and
 * UpdateCameraSplinePoint copies a trigger's distance and rotation back into a point.
 */
using System;
using Framework;
using UnityEngine;

[Serializable]
public class CameraSplinePoint : SplinePoint
{
    public Quaternion m_Rotation;
    public float m_CameraDistance = 15.0f;
}

 [Serializable]
 public class CameraSplinePointArray
 {
  public CameraSplinePoint[] m_Points;

  /// <summary>
  /// Rebuilds the array without the element at Index, so later points shift down by one; an
  /// out-of-range Index throws from RemoveAt before m_Points is replaced.
  /// </summary>
  public void DeletePoint( int Index )
  {
    var AsList = new System.Collections.Generic.List<CameraSplinePoint>( m_Points );
    AsList.RemoveAt( Index );
    m_Points = AsList.ToArray();
  }
 }

[ExecuteInEditMode]
public class CameraSpline : SplineBase
{    
    public CameraSplinePointArray m_CameraSplinePointArray = new CameraSplinePointArray();

    public override SplinePoint[] SplinePoints()
    {
        return m_CameraSplinePointArray.m_Points;
    }

    public override void DeleteSplinePoint( int Index )
    {
        m_CameraSplinePointArray.DeletePoint( Index );
    }

    public void CalculateCameraRotationAndDistance( float Position, out Quaternion Rotation, out float Distance )
    {
        // Position is first mapped through the percent-to-parameter cache, then clamped, giving a
        // parameter t for the whole spline.
        var t = ClampTPos( m_PercentToTPosCache.Sample( Position ) );

        int segments = m_SplineSegments.Length;
        // Min keeps t of exactly 1 on the last segment instead of one past it; with 4 segments and
        // t = 0.6, startIdx = floor(2.4) = 2 and the local fraction below becomes 0.4.
        int startIdx = Mathf.Min( Mathf.FloorToInt( t * segments ), segments - 1 );

        t = t * segments - startIdx;

        var RotationA = m_CameraSplinePointArray.m_Points[startIdx].m_Rotation;
        var RotationB = RotationA;
        
        float DistanceA = m_CameraSplinePointArray.m_Points[startIdx].m_CameraDistance;
        float DistanceB = DistanceA;

        int nextIdx = startIdx + 1;
        // With no following point on a non-looping spline, B stays equal to A so the values hold
        // constant; on a looping spline the last point's successor wraps to index 0.
        if( m_IsLooping || nextIdx < m_CameraSplinePointArray.m_Points.Length )
        {
            if( m_IsLooping )
                nextIdx %= m_CameraSplinePointArray.m_Points.Length;

            DistanceB = m_CameraSplinePointArray.m_Points[nextIdx].m_CameraDistance;
            RotationB = m_CameraSplinePointArray.m_Points[nextIdx].m_Rotation;
        }

        Rotation = Quaternion.Lerp( RotationA, RotationB, t );
        Distance = Mathf.LerpAngle( DistanceA, DistanceB, t );
    }

    public void UpdateCameraRotationTriggers( CameraSplineTrigger ParentTrigger )
    {
        if( IsInitialised() == false ) return;

        if( ParentTrigger.m_CameraRotationTriggers[0] != null )
        {
            var TPos =  GetTPosForDistance( ParentTrigger.m_SplineRadius );
            ParentTrigger.m_CameraRotationTriggers[0].transform.position = GetPosition( TPos );

            var CamSplinePoint0 =  ( SplinePoints()[0] as CameraSplinePoint );
            ParentTrigger.m_CameraRotationTriggers[0].m_CameraDistance = CamSplinePoint0.m_CameraDistance;
            ParentTrigger.m_CameraRotationTriggers[0].transform.rotation = CamSplinePoint0.m_Rotation;
        }

        if( ParentTrigger.m_CameraRotationTriggers[1] != null )
        {
            var SplineLength = GetSplineLength();

            // The second trigger sits the same radius back from the end of the spline and takes
            // its values from point 1.
            var TPos =  GetTPosForDistance( SplineLength - ParentTrigger.m_SplineRadius );

            ParentTrigger.m_CameraRotationTriggers[1].transform.position = GetPosition( TPos );

            var CamPoint1 =  ( SplinePoints()[1] as CameraSplinePoint );
            ParentTrigger.m_CameraRotationTriggers[1].m_CameraDistance = CamPoint1.m_CameraDistance;
            ParentTrigger.m_CameraRotationTriggers[1].transform.rotation = CamPoint1.m_Rotation;
        }
    }

    public void UpdateCameraSplinePoint( CameraTrigger ParentTrigger, int Index )
    {
        var Point =  ( SplinePoints()[Index] as CameraSplinePoint );
        Point.m_CameraDistance = ParentTrigger.m_CameraDistance;
        Point.m_Rotation = ParentTrigger.transform.rotation;
    }
}
