// Stand-in for the Unity engine: ParticleSystem whose modules hold their values but which never makes a particle, and its renderer.
using System;

namespace UnityEngine
{
    public enum ParticleSystemShapeType
    {
        Sphere = 0, SphereShell = 1, Hemisphere = 2, HemisphereShell = 3, Cone = 4, Box = 5, Mesh = 6,
        ConeShell = 7, ConeVolume = 8, ConeVolumeShell = 9, Circle = 10, CircleEdge = 11, SingleSidedEdge = 12,
        MeshRenderer = 13, SkinnedMeshRenderer = 14
    }

    public enum ParticleSystemMeshShapeType { Vertex = 0, Edge = 1, Triangle = 2 }
    public enum ParticleSystemRenderMode { Billboard = 0, Stretch = 1, HorizontalBillboard = 2, VerticalBillboard = 3, Mesh = 4, None = 5 }

    public class ParticleSystemRenderer : Renderer
    {
        [field: SerializeField] public ParticleSystemRenderMode renderMode { get; set; }
    }

    public class ParticleSystem : Component
    {
        [Serializable]
        class Settings
        {
            public float duration = 5f;
            public bool loop = true;
            public MinMaxCurve startLifetime = 5f;
            public MinMaxCurve startSpeed = 5f;
            public MinMaxGradient startColor = Color.white;
            public int maxParticles = 1000;
            public bool emissionEnabled = true;
            public MinMaxCurve rateOverTime = 10f;
            public bool shapeEnabled = true;
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public Vector3 box = Vector3.one;
            public float radius = 1f;
            public Mesh mesh;
            public ParticleSystemMeshShapeType meshShapeType;
            public SkinnedMeshRenderer skinnedMeshRenderer;
        }

        [SerializeField] Settings m_Settings = new Settings();
        // Systems play from the moment they exist, as with the engine's default play-on-awake.
        bool m_Playing = true;
        float m_PlayStart = Time.time;

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }

        // No particle is ever alive, so the count stays 0.
        public int particleCount { get { return 0; } }

        // Playing lasts until Stop, or for one duration plus the longest lifetime when not looping.
        public bool isPlaying
        {
            get
            {
                if (!m_Playing) return false;
                if (m_Settings.loop) return true;
                return Time.time - m_PlayStart < m_Settings.duration + m_Settings.startLifetime.constantMax;
            }
        }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            if (!isPlaying) m_PlayStart = Time.time;
            m_Playing = true;
            if (withChildren) foreach (var child in GetComponentsInChildren<ParticleSystem>()) if (child != this) child.Play(false);
        }

        public void Stop() { Stop(true); }
        public void Stop(bool withChildren)
        {
            m_Playing = false;
            if (withChildren) foreach (var child in GetComponentsInChildren<ParticleSystem>()) if (child != this) child.Stop(false);
        }

        /// <summary>
        /// Clear, both Emit overloads and SetParticles do nothing here, and GetParticles writes
        /// nothing into the array and returns 0; in Unity, Emit spawns particles that GetParticles
        /// then copies out and counts.
        /// </summary>
        public void Clear() { }
        public bool IsAlive() { return isPlaying; }
        public void Emit(int count) { }
        public void Emit(EmitParams emitParams, int count) { }
        public int GetParticles(Particle[] particles) { return 0; }
        public void SetParticles(Particle[] particles, int size) { }

        public struct MinMaxCurve
        {
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float curveMultiplier { get; set; }
            public float constant { get { return constantMax; } set { constantMin = value; constantMax = value; } }

            public MinMaxCurve(float constant) : this() { constantMin = constant; constantMax = constant; curveMultiplier = 1f; }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MinMaxGradient
        {
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public Color color { get { return colorMax; } set { colorMin = value; colorMax = value; } }

            public MinMaxGradient(Color color) : this() { colorMin = color; colorMax = color; }
            public MinMaxGradient(Color min, Color max) : this() { colorMin = min; colorMax = max; }

            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        public struct Particle
        {
            public Vector3 velocity { get; set; }
            public float startLifetime { get; set; }
            public float remainingLifetime { get; set; }
            public uint randomSeed { get; set; }
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
        }

        public struct MainModule
        {
            readonly Settings m_Settings;
            internal MainModule(ParticleSystem system) { m_Settings = system.m_Settings; }

            public float duration { get { return m_Settings.duration; } set { m_Settings.duration = value; } }
            public bool loop { get { return m_Settings.loop; } set { m_Settings.loop = value; } }
            public MinMaxCurve startLifetime { get { return m_Settings.startLifetime; } set { m_Settings.startLifetime = value; } }
            public MinMaxCurve startSpeed { get { return m_Settings.startSpeed; } set { m_Settings.startSpeed = value; } }
            public MinMaxGradient startColor { get { return m_Settings.startColor; } set { m_Settings.startColor = value; } }
            public int maxParticles { get { return m_Settings.maxParticles; } set { m_Settings.maxParticles = value; } }
        }

        public struct EmissionModule
        {
            readonly Settings m_Settings;
            internal EmissionModule(ParticleSystem system) { m_Settings = system.m_Settings; }

            public bool enabled { get { return m_Settings.emissionEnabled; } set { m_Settings.emissionEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return m_Settings.rateOverTime; } set { m_Settings.rateOverTime = value; } }
        }

        public struct ShapeModule
        {
            readonly Settings m_Settings;
            internal ShapeModule(ParticleSystem system) { m_Settings = system.m_Settings; }

            public bool enabled { get { return m_Settings.shapeEnabled; } set { m_Settings.shapeEnabled = value; } }
            public ParticleSystemShapeType shapeType { get { return m_Settings.shapeType; } set { m_Settings.shapeType = value; } }
            public Vector3 box { get { return m_Settings.box; } set { m_Settings.box = value; } }
            public float radius { get { return m_Settings.radius; } set { m_Settings.radius = value; } }
            public Mesh mesh { get { return m_Settings.mesh; } set { m_Settings.mesh = value; } }
            public ParticleSystemMeshShapeType meshShapeType { get { return m_Settings.meshShapeType; } set { m_Settings.meshShapeType = value; } }
            public SkinnedMeshRenderer skinnedMeshRenderer { get { return m_Settings.skinnedMeshRenderer; } set { m_Settings.skinnedMeshRenderer = value; } }
        }
    }
}
