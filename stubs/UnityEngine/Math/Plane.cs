// Stand-in for the Unity engine: Plane, a unit normal and a signed distance from the origin.
using System.Globalization;

namespace UnityEngine
{
    public struct Plane
    {
        Vector3 m_Normal;
        float m_Distance;

        public Plane(Vector3 inNormal, Vector3 inPoint) { m_Normal = inNormal.normalized; m_Distance = -Vector3.Dot(m_Normal, inPoint); }
        public Plane(Vector3 inNormal, float d) { m_Normal = inNormal.normalized; m_Distance = d; }

        public Vector3 normal { get => m_Normal; set => m_Normal = value; }
        public float distance { get => m_Distance; set => m_Distance = value; }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture,
            "(normal:{0}, distance:{1:F1})", m_Normal, m_Distance);
    }
}
