/*
 * Adds an Evaluate wrapper to AnimationCurve, and the colour argument has no effect on the
 * returned value.
 */
using UnityEngine;

namespace Framework
{
    public static class CurveExt
    {
        public static float EvaluateExt(this AnimationCurve curve, float time, Color editorFeedbackColour = default(Color))
        {
            return curve.Evaluate(time);
        }
    }
}
