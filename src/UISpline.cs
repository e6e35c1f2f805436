using UnityEngine;

[ExecuteInEditMode]
public class UISpline : SplineBase
{
	public GameObject[] m_SplineModifiedCallbacks;
    public bool m_RepaintPlease = false;	// stops constant repainting of splines - so paint once when removing points etc.

	/// -----
	// because of knot vector etc - t1 has to be 0.00 - 1.0 and works really well with fixed length mushroom slices...
	public Vector3 QuickGetSplineAndTangent2D(float t1, ref Vector3 dir)
	{
		// not looping - clamp it...
        
        if (t1==0.0f || m_Length<=0.0f)
        {
            t1 = 0.0f;
        }
		else
        if (m_IsLooping==false && t1>=1.0f)
        {
            t1 = 1.0f;
        }
        else
        {
			t1 = Mathf.Repeat(t1, 1.0f);
        }

        // use LUT to make non-uniform pts...
        t1 = m_PercentToTPosCache.Sample(t1);

		Vector3 spline_direction	= Vector3.zero;
		Vector3 pos					= Interpolate(t1, out spline_direction);


		dir = spline_direction;
		
		return pos;
	}

    /// -----
	public Vector3 QuickGetSplinePosAndOrientation3D(float t1, ref Quaternion orientation, bool ignoreY)
	{
        // not looping - clamp it...
        if (m_IsLooping==false)
        {
            t1 = Mathf.Clamp(t1, 0.0f, 1.0f);
        }
        else
        {
            t1 = Mathf.Repeat(t1, 1.0f);
        }

        // use LUT to make non-uniform pts...
        t1 = m_PercentToTPosCache.Sample(t1);
		
		Vector3 spline_direction	= Vector3.zero;
		Vector3 pos					= Interpolate(t1, out spline_direction);
		
		if (ignoreY)
		{
			spline_direction.y = 0.0f;
		}
		
		// fake quaternion for an up global vector...
		Vector3 gup		= Vector3.up;
		Vector3 right	= Vector3.Cross(gup, spline_direction).normalized;
		Vector3 up		= Vector3.Cross(spline_direction, right);
		
		orientation		= Quaternion.LookRotation(spline_direction, up);
		
		return pos;
	}
	
	
	public override void OnSplineModified()
	{
		if (m_SplineModifiedCallbacks!=null)
        {
            for (int y = 0; y < m_SplineModifiedCallbacks.Length; ++y)
            {
                if (m_SplineModifiedCallbacks[y]!=null)
                {
                    // Only listed objects that carry an ISplineModifier are told; null entries are
                    // skipped.
                    ISplineModifier modifier = m_SplineModifiedCallbacks[y].GetComponent<SplineBase.ISplineModifier>();
                    if (modifier!=null)
                    {
                        modifier.OnSplineModified();
                    }
                }
            }
        }
		
		m_RepaintPlease = true;
	}
    
}
