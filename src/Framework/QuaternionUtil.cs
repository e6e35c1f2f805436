/*
 * Diff returns the rotation R with Q1 * R == Q2; IsZeroLength tests a squared norm below 0.001.
 */
using UnityEngine;

namespace Framework
{
    public sealed class QuaternionUtil
    {
        public static Quaternion Diff(Quaternion Q1, Quaternion Q2)
        {
            return Quaternion.Inverse(Q1) * Q2;
        }

        public static bool IsZeroLength(Quaternion Q)
        {
            return ((Q.x * Q.x + Q.y * Q.y + Q.z * Q.z + Q.w * Q.w) < 0.001f);
        }
    }
}
