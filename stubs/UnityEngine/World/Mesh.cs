// Stand-in for the Unity engine: Mesh with real vertex, normal, uv, colour and triangle arrays, MeshFilter and CombineInstance.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector2[] m_Uv = new Vector2[0];
        Vector2[] m_Uv2 = new Vector2[0];
        Color[] m_Colors = new Color[0];
        int[][] m_SubMeshes = { new int[0] };
        Bounds m_Bounds;

        /// <summary>
        /// No setter here checks array lengths, so vertices fewer than the triangles refer to, or
        /// normals, uv or colours that do not match the vertex count, are stored as given; Unity
        /// logs an error and rejects such arrays.
        /// </summary>
        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = Copy(value); } }
        public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = Copy(value); } }
        public Vector2[] uv { get { return (Vector2[])m_Uv.Clone(); } set { m_Uv = Copy(value); } }
        public Vector2[] uv2 { get { return (Vector2[])m_Uv2.Clone(); } set { m_Uv2 = Copy(value); } }
        public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { m_Colors = Copy(value); } }
        public int vertexCount { get { return m_Vertices.Length; } }
        public int subMeshCount { get { return m_SubMeshes.Length; } }
        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (var sub in m_SubMeshes) all.AddRange(sub);
                return all.ToArray();
            }
            set
            {
                var indices = CheckedIndices(value);
                if (indices == null) return;
                m_SubMeshes = new[] { indices };
                RecalculateBounds();
            }
        }

        static T[] Copy<T>(T[] source) { return source == null ? new T[0] : (T[])source.Clone(); }

        // Like the engine, bad indices are reported and the triangles left as they were.
        int[] CheckedIndices(int[] indices)
        {
            var copy = Copy(indices);
            if (copy.Length % 3 != 0) { Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3."); return null; }
            foreach (int i in copy)
                if (i < 0 || i >= m_Vertices.Length) { Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices."); return null; }
            return copy;
        }

        public int[] GetTriangles(int submesh)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Length) throw new IndexOutOfRangeException("Submesh index " + submesh + " is out of bounds.");
            return (int[])m_SubMeshes[submesh].Clone();
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            if (submesh < 0) throw new IndexOutOfRangeException("Submesh index " + submesh + " is out of bounds.");
            var indices = CheckedIndices(triangles);
            if (indices == null) return;
            // A submesh index past the end grows the list here and fills the gap with empty
            // submeshes, so SetTriangles(t, 2) on a one-submesh mesh leaves three submeshes with
            // index 1 empty; Unity does not grow it, but logs an error unless subMeshCount was
            // raised first.
            var subMeshes = new int[Math.Max(m_SubMeshes.Length, submesh + 1)][];
            for (int i = 0; i < subMeshes.Length; i++) subMeshes[i] = i < m_SubMeshes.Length ? m_SubMeshes[i] : new int[0];
            subMeshes[submesh] = indices;
            m_SubMeshes = subMeshes;
            RecalculateBounds();
        }

        public void Clear()
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_Uv = new Vector2[0];
            m_Uv2 = new Vector2[0];
            m_Colors = new Color[0];
            m_SubMeshes = new[] { new int[0] };
            m_Bounds = default(Bounds);
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = default(Bounds); return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (var v in m_Vertices)
            {
                min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
                max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
            }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void RecalculateNormals()
        {
            var sums = new Vector3[m_Vertices.Length];
            foreach (var sub in m_SubMeshes)
                for (int i = 0; i + 2 < sub.Length; i += 3)
                {
                    Vector3 a = m_Vertices[sub[i]], b = m_Vertices[sub[i + 1]], c = m_Vertices[sub[i + 2]];
                    var n = Vector3.Cross(b - a, c - a);
                    sums[sub[i]] += n;
                    sums[sub[i + 1]] += n;
                    sums[sub[i + 2]] += n;
                }
            for (int i = 0; i < sums.Length; i++) sums[i] = sums[i].normalized;
            m_Normals = sums;
        }

        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var uv = new List<Vector2>();
            var uv2 = new List<Vector2>();
            var colors = new List<Color>();
            var subMeshes = new List<int[]>();
            var merged = new List<int>();
            bool anyNormals = false, anyUv = false, anyUv2 = false, anyColors = false;
            foreach (var ci in combine)
            {
                var source = ci.mesh;
                if (source == null) continue;
                anyNormals |= source.m_Normals.Length > 0;
                anyUv |= source.m_Uv.Length > 0;
                anyUv2 |= source.m_Uv2.Length > 0;
                anyColors |= source.m_Colors.Length > 0;
            }
            foreach (var ci in combine)
            {
                var source = ci.mesh;
                if (source == null) continue;
                int offset = vertices.Count;
                int count = source.m_Vertices.Length;
                var matrix = ci.transform;
                for (int i = 0; i < count; i++)
                {
                    vertices.Add(useMatrices ? matrix.MultiplyPoint(source.m_Vertices[i]) : source.m_Vertices[i]);
                    if (anyNormals)
                    {
                        var n = i < source.m_Normals.Length ? source.m_Normals[i] : Vector3.zero;
                        normals.Add(useMatrices ? matrix.MultiplyVector(n).normalized : n);
                    }
                    if (anyUv) uv.Add(i < source.m_Uv.Length ? source.m_Uv[i] : Vector2.zero);
                    if (anyUv2) uv2.Add(i < source.m_Uv2.Length ? source.m_Uv2[i] : Vector2.zero);
                    if (anyColors) colors.Add(i < source.m_Colors.Length ? source.m_Colors[i] : Color.white);
                }
                var indices = source.m_SubMeshes[0];
                var shifted = new int[indices.Length];
                for (int i = 0; i < indices.Length; i++) shifted[i] = indices[i] + offset;
                if (mergeSubMeshes) merged.AddRange(shifted);
                else subMeshes.Add(shifted);
            }
            m_Vertices = vertices.ToArray();
            m_Normals = normals.ToArray();
            m_Uv = uv.ToArray();
            m_Uv2 = uv2.ToArray();
            m_Colors = colors.ToArray();
            if (mergeSubMeshes) subMeshes.Add(merged.ToArray());
            if (subMeshes.Count == 0) subMeshes.Add(new int[0]);
            m_SubMeshes = subMeshes.ToArray();
            RecalculateBounds();
        }
    }

    public class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        bool m_OwnsMesh;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; m_OwnsMesh = false; } }

        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null) { m_Mesh = new Mesh(); m_OwnsMesh = true; }
                else if (!m_OwnsMesh)
                {
                    var copy = Instantiate(m_Mesh);
                    copy.name = m_Mesh.name + " Instance";
                    m_Mesh = copy;
                    m_OwnsMesh = true;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; m_OwnsMesh = true; }
        }
    }
}
