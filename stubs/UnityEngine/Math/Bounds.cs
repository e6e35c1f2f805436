// Stand-in for the Unity engine: Bounds, an axis-aligned box given by centre and extents.
using System.Globalization;

namespace UnityEngine
{
    public struct Bounds
    {
        Vector3 m_Center;
        Vector3 m_Extents;

        public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 extents { get => m_Extents; set => m_Extents = value; }
        public Vector3 size { get => m_Extents * 2f; set => m_Extents = value * 0.5f; }
        public Vector3 min => m_Center - m_Extents;
        public Vector3 max => m_Center + m_Extents;

        public override string ToString() => string.Format(CultureInfo.InvariantCulture,
            "Center: {0}, Extents: {1}", m_Center, m_Extents);
    }
}
