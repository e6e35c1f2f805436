// Stand-in for the Unity engine: VertexHelper, the vertex and index lists a UI graphic builds its mesh into.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class VertexHelper : IDisposable
    {
        List<Vector3> m_Positions = new List<Vector3>();
        List<Color32> m_Colors = new List<Color32>();
        List<Vector4> m_Uv0S = new List<Vector4>();
        List<Vector4> m_Uv1S = new List<Vector4>();
        List<Vector4> m_Uv2S = new List<Vector4>();
        List<Vector4> m_Uv3S = new List<Vector4>();
        List<Vector3> m_Normals = new List<Vector3>();
        List<Vector4> m_Tangents = new List<Vector4>();
        List<int> m_Indices = new List<int>();

        static readonly Vector4 s_DefaultTangent = new Vector4(1f, 0f, 0f, -1f);
        static readonly Vector3 s_DefaultNormal = Vector3.back;

        public VertexHelper() { }

        public int currentVertCount { get { return m_Positions.Count; } }
        public int currentIndexCount { get { return m_Indices.Count; } }

        public void Clear()
        {
            m_Positions.Clear(); m_Colors.Clear();
            m_Uv0S.Clear(); m_Uv1S.Clear(); m_Uv2S.Clear(); m_Uv3S.Clear();
            m_Normals.Clear(); m_Tangents.Clear(); m_Indices.Clear();
        }

        public void Dispose() { Clear(); }

        public void PopulateUIVertex(ref UIVertex vertex, int i)
        {
            vertex.position = m_Positions[i];
            vertex.color = m_Colors[i];
            vertex.uv0 = m_Uv0S[i];
            vertex.uv1 = m_Uv1S[i];
            vertex.uv2 = m_Uv2S[i];
            vertex.uv3 = m_Uv3S[i];
            vertex.normal = m_Normals[i];
            vertex.tangent = m_Tangents[i];
        }

        public void SetUIVertex(UIVertex vertex, int i)
        {
            m_Positions[i] = vertex.position;
            m_Colors[i] = vertex.color;
            m_Uv0S[i] = vertex.uv0;
            m_Uv1S[i] = vertex.uv1;
            m_Uv2S[i] = vertex.uv2;
            m_Uv3S[i] = vertex.uv3;
            m_Normals[i] = vertex.normal;
            m_Tangents[i] = vertex.tangent;
        }

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0, Vector4 uv1, Vector4 uv2, Vector4 uv3, Vector3 normal, Vector4 tangent)
        {
            m_Positions.Add(position);
            m_Colors.Add(color);
            m_Uv0S.Add(uv0);
            m_Uv1S.Add(uv1);
            m_Uv2S.Add(uv2);
            m_Uv3S.Add(uv3);
            m_Normals.Add(normal);
            m_Tangents.Add(tangent);
        }

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0, Vector4 uv1, Vector3 normal, Vector4 tangent)
        {
            AddVert(position, color, uv0, uv1, Vector4.zero, Vector4.zero, normal, tangent);
        }

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0)
        {
            AddVert(position, color, uv0, Vector4.zero, s_DefaultNormal, s_DefaultTangent);
        }

        public void AddVert(UIVertex v) { AddVert(v.position, v.color, v.uv0, v.uv1, v.uv2, v.uv3, v.normal, v.tangent); }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            m_Indices.Add(idx0);
            m_Indices.Add(idx1);
            m_Indices.Add(idx2);
        }

        public void AddUIVertexQuad(UIVertex[] verts)
        {
            int start = currentVertCount;
            for (int i = 0; i < 4; i++) AddVert(verts[i]);
            AddTriangle(start, start + 1, start + 2);
            AddTriangle(start + 2, start + 3, start);
        }

        public void AddUIVertexStream(List<UIVertex> verts, List<int> indices)
        {
            if (verts != null) foreach (var v in verts) AddVert(v);
            if (indices != null) m_Indices.AddRange(indices);
        }

        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            if (verts == null) return;
            int start = currentVertCount;
            foreach (var v in verts) AddVert(v);
            for (int i = 0; i < verts.Count; i++) m_Indices.Add(start + i);
        }

        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (var index in m_Indices)
            {
                var v = new UIVertex();
                PopulateUIVertex(ref v, index);
                stream.Add(v);
            }
        }

        public void FillMesh(Mesh mesh)
        {
            mesh.Clear();
            if (m_Positions.Count >= 65000) throw new ArgumentException("Mesh can not have more than 65000 vertices");
            // Only x and y of the first two UV channels reach the mesh, and the third and fourth
            // channels and the tangents are dropped. Unity's VertexHelper sets all four UV
            // channels as Vector4 along with the tangents.
            var uv = new Vector2[m_Uv0S.Count];
            var uv2 = new Vector2[m_Uv1S.Count];
            var colors = new Color[m_Colors.Count];
            for (int i = 0; i < uv.Length; i++) uv[i] = new Vector2(m_Uv0S[i].x, m_Uv0S[i].y);
            for (int i = 0; i < uv2.Length; i++) uv2[i] = new Vector2(m_Uv1S[i].x, m_Uv1S[i].y);
            for (int i = 0; i < colors.Length; i++) colors[i] = m_Colors[i];
            mesh.vertices = m_Positions.ToArray();
            mesh.colors = colors;
            mesh.uv = uv;
            mesh.uv2 = uv2;
            mesh.normals = m_Normals.ToArray();
            mesh.triangles = m_Indices.ToArray();
            mesh.RecalculateBounds();
        }
    }
}
