/*
 * Extends the base spline with two ways to sample a point with its orientation or frame, forwards
 * modification notices to listed GameObjects, and generates a circular or helical point set. Both
 * samplers clamp t, or wrap it when looping, and map it through m_PercentToTPosCache before
 * Interpolate. CreateCircleSpline writes four points per turn, then overrides the automatic
 * tangents around each quarter point. ExecuteInEditMode also runs the component in the editor.
 */
using UnityEngine;
using Framework;


[ExecuteInEditMode]
public class MeshSpline : SplineBase
{
    // ************************************************************************
    // * Constants
    // ************************************************************************
    private Vector3[] UpVectors =
    {
        Vector3.up, Vector3.down,Vector3.left,Vector3.right,Vector3.forward,Vector3.back
    };
    

    public GameObject[] m_SplineModifiedCallbacks;
    
    public UpVector UpVectorIndex = UpVector.up;
    public bool RemoveZTwist = false;
    public float ZRotation = 0.0f;

    /// <summary>
    /// The value is cast to an index into UpVectors, so the declaration order must match that
    /// array.
    /// </summary>
    public enum UpVector
    {
        up,
        down,
        left,
        right,
        forward,
        back
    };

    [Range(0.01f,2048.0f)]
    public float CircleRadius = 16.0f;
    public int NumCircles = 1;
    public float CircleStepY = 0.0f;

    public Vector3 QuickGetSplinePosAndOrientation3D(float t1, ref Quaternion orientation, bool ignoreY)
    {
        // Ensure t1 is between 0 & 1
        if (m_IsLooping == false)
            t1 = Mathf.Clamp(t1, 0.0f, 1.0f);
        else
            t1 = Mathf.Repeat(t1, 1.0f);
       
        t1 = m_PercentToTPosCache.Sample(t1);
        Vector3 spline_derivative = Vector3.zero;
        Vector3 position = Interpolate(t1,out spline_derivative);

        if (ignoreY)
        {
            spline_derivative.y = 0;
        }

        // Right is up × derivative, and upvector, derivative × Right, is perpendicular to travel;
        // both are zero when the derivative is parallel to the chosen up vector.
        Vector3 Right = Vector3.Cross(UpVectors[(int)UpVectorIndex], spline_derivative).normalized;
        Vector3 upvector = Vector3.Cross(spline_derivative, Right);

        orientation = Quaternion.LookRotation(spline_derivative, upvector);

        if (RemoveZTwist)
        {
            // First Quaternion.LookRotation - Returns a rotation that looks along forward with the head upward along upwards.
            // Now remove Z twist.
            Vector3 e = orientation.eulerAngles;
            e.z = 0;
            orientation = Quaternion.Euler(e);
        }

        Quaternion z_rot = Quaternion.Euler(0.0f, 0.0f, ZRotation);
        // Multiplying on the right rolls in the local frame about the forward axis, so ZRotation
        // 90 turns the up side a quarter turn around the tangent.
        orientation = orientation * z_rot;

        return position;
    }
    void debug()
    {
    }


    public Vector3 CalcSecondDerivative(float t)
    {
        // Clamp over entire spline as we dont process TPos conversion.
        t = ClampTPos(t);
        
        // Calc second derivative to return acceleration
        int nsegments = m_SplineSegments.Length;

        // Whole-spline t picks a segment and a local t: with 4 segments, t 0.6 gives segment 2 at
        // 0.4, and the Min keeps t 1 on segment 3 at local 1.
        int segindex = Mathf.Min(Mathf.FloorToInt(t * nsegments), nsegments - 1);
        float tt = (t * nsegments) - segindex;

        t = tt;

        Vector3 P0 = m_SplineSegments[segindex].p0;
        Vector3 Q0 = m_SplineSegments[segindex].p1;
        Vector3 M0 = m_SplineSegments[segindex].m0;
        Vector3 M1 = m_SplineSegments[segindex].m1;
        return CalcCurvature(P0, Q0, M0, M1, t);
    }
    public Vector3 NewQuickGetSplinePosAndFrame3D(float t1, ref Vector3 _frame_Tangent, ref Vector3 _frame_Normal, ref Vector3 _frame_Binormal)
    {
        // Ensure t1 is between 0 & 1
        if (m_IsLooping == false)
            t1 = Mathf.Clamp(t1, 0.0f, 1.0f);
        else
            t1 = Mathf.Repeat(t1, 1.0f);

        t1 = m_PercentToTPosCache.Sample(t1);
        Vector3 spline_derivative = Vector3.zero;
        Vector3 position = Interpolate(t1,out spline_derivative);
        
        Vector3 forward = spline_derivative;
        // The second derivative is taken at the mapped t1, the same parameter Interpolate used.
        Vector3 second_derivative = CalcSecondDerivative(t1);

        // a*s − b*f is |f|² times the part of s perpendicular to f, giving the principal normal.
        // On a straight stretch s is parallel to f, so the normal and binormal come out zero.
        float a = forward.Dot(forward);
        float b = forward.Dot(second_derivative);

        Vector3 tnormal = (a * second_derivative - b * forward);
        tnormal.Normalize();

        Vector3 tangent = forward;
        tangent.Normalize();

        Vector3 binormal = tangent.Cross(tnormal);

        _frame_Binormal = binormal;
        _frame_Normal = tnormal;
        _frame_Tangent = tangent;

        return position;
    }

    // ************************************************************************
    // * Overrides
    // ************************************************************************

    public override void OnSplineModified()
    {
        if (m_SplineModifiedCallbacks != null)
        {
            for (int i = 0; i < m_SplineModifiedCallbacks.Length; i++)
            {
                if (m_SplineModifiedCallbacks[i] != null)
                {
                    // Each listed GameObject is notified through its first component implementing
                    // ISplineModifier; null entries and objects without one are skipped.
                    SplineBase.ISplineModifier modifier_callback = m_SplineModifiedCallbacks[i].GetComponent<SplineBase.ISplineModifier>();
                    if (modifier_callback != null)
                    {
                        modifier_callback.OnSplineModified();
                    }
                }
            }
        }
    }

    // ************************************************************************
    // * Public methods
    // ************************************************************************

    public void CreateCircleSpline()
    {
        Debug.Log("CreateCircleSpline");
        m_IsLooping = false;
        float ystep = 0.0f;

        m_SplinePointArray = new SplinePointArray();
        // NumCircles * 4 + 1 points: four per turn plus one closing point. Each turn runs
        // (0,y,−R), (−R,y,0), (0,y,R), (R,y,0), with y rising by CircleStepY per point. Two turns
        // with step 1 give 9 points at y 0 through 8, the last back at (0,8,−R).
        m_SplinePointArray.m_Points = new SplinePoint[ NumCircles * 4 + 1];

        for ( int circleindex = 0; circleindex != NumCircles; ++circleindex)
        {
            SplinePoint P0 = new SplinePoint();
            P0.m_Position = new Vector3(0.0f, ystep, -CircleRadius);
            m_SplinePointArray.m_Points[ circleindex * 4 + 0] = P0;
            ystep += CircleStepY;
            
            SplinePoint P1 = new SplinePoint();
            P1.m_Position = new Vector3(-CircleRadius, ystep, 0.0f);
            m_SplinePointArray.m_Points[ circleindex * 4 + 1] = P1;
            ystep += CircleStepY;
            
            SplinePoint P2 = new SplinePoint();
            P2.m_Position = new Vector3(0.0f, ystep, CircleRadius);
            m_SplinePointArray.m_Points[ circleindex * 4 + 2] = P2;
            ystep += CircleStepY;
            
            SplinePoint P3 = new SplinePoint();
            P3.m_Position = new Vector3(CircleRadius, ystep, 0.0f);
            m_SplinePointArray.m_Points[ circleindex * 4 + 3] = P3;
            ystep += CircleStepY;
            if (circleindex == NumCircles-1)
            {
                SplinePoint P4 = new SplinePoint();
                P4.m_Position = new Vector3(0.0f, ystep, -CircleRadius);
                m_SplinePointArray.m_Points[circleindex * 4 + 4] = P4;
                ystep += CircleStepY;
            }
        }
        AutoCalcAllTangents();
        // Runs after AutoCalcAllTangents, so these values replace the automatic tangents of points
        // 4k through 4k+3 in each turn.
        for (int circleindex = 0; circleindex != NumCircles; ++circleindex)
        {
            CalcHalfCircleTangents(circleindex * 4 + 1);
            CalcHalfCircleTangents(circleindex * 4 + 3);
        }

        CalcSplineExtents();

        CentreSplinePoints();
        
    
        // A single turn's closing point duplicates point 0, so it is dropped and the spline is
        // marked looping instead. This runs after centring, so the four kept points are already
        // moved.
        if (NumCircles == 1)
        {
            // Remove last point
            SplinePointArray tmp = new SplinePointArray();
            tmp.m_Points = new SplinePoint[4];
            for (int circleindex = 0; circleindex != 4; ++circleindex)
            {
                tmp.m_Points[circleindex] = m_SplinePointArray.m_Points[circleindex];
            }
            m_SplinePointArray = tmp;
            m_IsLooping = true;
        }

        SetDirty();
    }
    /// <summary>
    /// Overwrites the tangents of midpointindex − 1 and midpointindex from the positions of those
    /// points and the next. For a flat turn of radius R with midpoint (−R,0,0), the previous
    /// point's m_M0 becomes (−2R,0,0) and the midpoint's m_M1 (2R,0,0). Both the previous point's
    /// m_M1 and the midpoint's m_M0 become (0,0,4(√2−1)R), about 1.657R.
    /// </summary>
    void CalcHalfCircleTangents(int midpointindex)
    {
        SplineBase spline = this;
        Vector3 prev = spline.m_SplinePointArray.m_Points[midpointindex - 1].m_Position;
        Vector3 next = spline.m_SplinePointArray.m_Points[midpointindex + 1].m_Position;
        Vector3 cur = spline.m_SplinePointArray.m_Points[midpointindex].m_Position;

        Vector3[] outtangent = new Vector3[2];
        outtangent[0] = CalcTangent(prev, next);
        outtangent[1] = CalcTangent(next, prev);

        Vector3 ctan = CalcTangent(prev, cur + outtangent[0]) * 4.0f;
        Vector3 pntan = CalcTangent(cur + outtangent[1], next) * 4.0f;
        
        spline.m_SplinePointArray.m_Points[midpointindex - 1].m_M0 = pntan;
        spline.m_SplinePointArray.m_Points[midpointindex - 1].M0Modified = true;

        spline.m_SplinePointArray.m_Points[midpointindex].m_M1 = ctan;
        spline.m_SplinePointArray.m_Points[midpointindex].M1Modified = true;

        //  replace start & end points
        outtangent[0] = outtangent[0] * (4.0f * (Mathf.Sqrt(2.0f) - 1.0f));
        outtangent[1] = outtangent[1] * (4.0f * (Mathf.Sqrt(2.0f) - 1.0f));

        spline.m_SplinePointArray.m_Points[midpointindex - 1].m_M1 = -outtangent[0];
        spline.m_SplinePointArray.m_Points[midpointindex - 1].M1Modified = true;

        spline.m_SplinePointArray.m_Points[midpointindex].m_M0 = outtangent[1];
        spline.m_SplinePointArray.m_Points[midpointindex].M0Modified = true;
    }
    /// <summary>
    /// Half of p1 − p2, so (prev, next) and (next, prev) give opposite signs.
    /// </summary>
    Vector3 CalcTangent(Vector3 p1, Vector3 p2 )
    {
        return (p1 - p2) * 0.5f;
    }



}
