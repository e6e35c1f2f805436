// Stand-in for the Unity engine: renderers, projectors and lights, which hold their settings and draw nothing.
// A renderer counts as visible (isVisible) while it is enabled, its object is active in a loaded scene and
// its position lies inside the main camera's view (Camera.main: within the viewport, between the near and
// far clip planes); its bounds are not considered.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum LightProbeUsage { Off = 0, BlendProbes = 1, UseProxyVolume = 2, CustomProvided = 4 }
}

namespace UnityEngine
{
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }
    public enum LineTextureMode { Stretch = 0, Tile = 1, DistributePerSegment = 2, RepeatPerSegment = 3 }

    public class Renderer : Component
    {
        [SerializeField] Material[] m_Materials = new Material[0];
        readonly HashSet<Material> m_Instances = new HashSet<Material>();

        [field: SerializeField] public bool enabled { get; set; } = true;
        [field: SerializeField] public bool receiveShadows { get; set; } = true;
        [field: SerializeField] public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        [field: SerializeField] public int lightmapIndex { get; set; } = -1;
        [field: SerializeField] public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1f, 1f, 0f, 0f);

        /// <summary>
        /// Unity counts a renderer as visible when any camera, scene view cameras included,
        /// rendered it, judged by its bounds; this stub asks only the main camera about the
        /// transform's position, so a large object whose centre is off screen counts as hidden
        /// here.
        /// </summary>
        public bool isVisible
        {
            get
            {
                if (!enabled || m_Destroyed || m_GameObject == null || !m_GameObject.IsLive) return false;
                var camera = Camera.main;
                if (camera == null) return false;
                var v = camera.WorldToViewportPoint(transform.position);
                return v.z >= camera.nearClipPlane && v.z <= camera.farClipPlane && v.x >= 0f && v.x <= 1f && v.y >= 0f && v.y <= 1f;
            }
        }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                else m_Materials = (Material[])m_Materials.Clone();
                m_Materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        public Material material
        {
            get { return InstanceAt(0); }
            set { sharedMaterial = value; if (value != null) m_Instances.Add(value); }
        }

        public Material[] materials
        {
            get
            {
                var result = new Material[m_Materials.Length];
                for (int i = 0; i < result.Length; i++) result[i] = InstanceAt(i);
                return result;
            }
            set
            {
                sharedMaterials = value;
                foreach (var m in m_Materials) if (m != null) m_Instances.Add(m);
            }
        }

        // The first read through material/materials gives this renderer its own copy of a shared material.
        Material InstanceAt(int index)
        {
            if (index >= m_Materials.Length) return null;
            var shared = m_Materials[index];
            if (shared == null || m_Instances.Contains(shared)) return shared;
            var copy = new Material(shared);
            copy.name = shared.name + " (Instance)";
            m_Materials = (Material[])m_Materials.Clone();
            m_Materials[index] = copy;
            m_Instances.Add(copy);
            return copy;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        [field: SerializeField] public Mesh sharedMesh { get; set; }
    }

    public class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] m_Positions = new Vector3[0];

        [field: SerializeField] public Gradient colorGradient { get; set; } = new Gradient();
        [field: SerializeField] public AnimationCurve widthCurve { get; set; } = new AnimationCurve(new Keyframe(0f, 1f));
        [field: SerializeField] public float widthMultiplier { get; set; } = 1f;
        [field: SerializeField] public LineTextureMode textureMode { get; set; }
        [field: SerializeField] public int numCapVertices { get; set; }
        [field: SerializeField] public int numCornerVertices { get; set; }

        public int numPositions
        {
            get { return m_Positions.Length; }
            set { System.Array.Resize(ref m_Positions, System.Math.Max(0, value)); }
        }

        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < positions.Length && i < m_Positions.Length; i++) m_Positions[i] = positions[i];
        }
    }

    public class Projector : Behaviour
    {
        [field: SerializeField] public float farClipPlane { get; set; } = 100f;
        [field: SerializeField] public float fieldOfView { get; set; } = 60f;
        [field: SerializeField] public float aspectRatio { get; set; } = 1f;
        [field: SerializeField] public Material material { get; set; }
    }

    public class Light : Behaviour
    {
        [field: SerializeField] public LightType type { get; set; } = LightType.Point;
        [field: SerializeField] public Color color { get; set; } = Color.white;
        [field: SerializeField] public float intensity { get; set; } = 1f;
        [field: SerializeField] public float range { get; set; } = 10f;
    }
}
