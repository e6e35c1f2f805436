/*
 * Samples the array as a piecewise-linear curve, spreading t from 0 to 1 across the elements and
 * clamping to the end values outside that range.
 */
using UnityEngine;

public static class FloatArrayExtensions
{
    public static float Sample(this float[] fArr, float t)
    {
        int l = fArr.Length;
        if ( l == 0 ) 
            return 0;
        if ( l == 1 ) 
            return fArr[0];

        // With four elements and t = 0.5, v is 1.5, so the result lerps halfway between elements 1
        // and 2.
        float v = t * ( l - 1 );
        int first = Mathf.FloorToInt( v );
        int second = Mathf.FloorToInt( v + 1 );

        if (  second >= l )
            return fArr[l - 1];
        if (  first < 0 )
            return fArr[0];

        return Mathf.Lerp(fArr[first], fArr[second], v - first);        
    }
}
