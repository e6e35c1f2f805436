// Stand-in for the Unity engine: Shader (found by name, property ids) and Material (property values kept in dictionaries).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();

        Shader() { }

        /// <summary>
        /// Any name that is not empty gives a shader, made the first time and reused after that,
        /// unlike Unity, which returns null when no shader of that name exists.
        /// </summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (!s_Shaders.TryGetValue(name, out var shader) || shader == null)
                s_Shaders[name] = shader = new Shader { name = name };
            return shader;
        }

        public static int PropertyToID(string name)
        {
            if (!s_PropertyIds.TryGetValue(name, out var id)) s_PropertyIds[name] = id = s_PropertyIds.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        static readonly int s_Color = Shader.PropertyToID("_Color");
        static readonly int s_MainTex = Shader.PropertyToID("_MainTex");

        class Values
        {
            public Dictionary<int, float> floats = new Dictionary<int, float>();
            public Dictionary<int, int> ints = new Dictionary<int, int>();
            public Dictionary<int, Color> colors = new Dictionary<int, Color>();
            public Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
            public Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
            public Dictionary<int, Vector2> offsets = new Dictionary<int, Vector2>();
            public Dictionary<int, Vector2> scales = new Dictionary<int, Vector2>();

            public void CopyFrom(Values v)
            {
                foreach (var p in v.floats) floats[p.Key] = p.Value;
                foreach (var p in v.ints) ints[p.Key] = p.Value;
                foreach (var p in v.colors) colors[p.Key] = p.Value;
                foreach (var p in v.vectors) vectors[p.Key] = p.Value;
                foreach (var p in v.textures) textures[p.Key] = p.Value;
                foreach (var p in v.offsets) offsets[p.Key] = p.Value;
                foreach (var p in v.scales) scales[p.Key] = p.Value;
            }
        }

        // Object.Instantiate copies a material field by field; the copy notices the values are not its own and takes its own set.
        Values m_Values = new Values();
        Material m_ValuesOwner;
        Shader m_Shader;

        public Material(Shader shader) { m_ValuesOwner = this; m_Shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            m_ValuesOwner = this;
            if (source == null) return;
            m_Shader = source.m_Shader;
            name = source.name;
            renderQueue = source.renderQueue;
            CopyPropertiesFromMaterial(source);
        }
        Material() { m_ValuesOwner = this; }

        Values V
        {
            get
            {
                if (!ReferenceEquals(m_ValuesOwner, this))
                {
                    var own = new Values();
                    own.CopyFrom(m_Values);
                    m_Values = own;
                    m_ValuesOwner = this;
                }
                return m_Values;
            }
        }

        public Shader shader { get { return m_Shader; } set { m_Shader = value; } }
        public int renderQueue { get; set; } = 2000;

        public Color color { get { return GetColor(s_Color); } set { SetColor(s_Color, value); } }
        public Texture mainTexture { get { return GetTexture(s_MainTex); } set { SetTexture(s_MainTex, value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset(s_MainTex); } set { SetTextureOffset(s_MainTex, value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale(s_MainTex); } set { SetTextureScale(s_MainTex, value); } }

        public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }
        /// <summary>
        /// Only properties that were set on this material count, and offsets and scales do not
        /// count, unlike Unity, which checks the properties the shader declares.
        /// </summary>
        public bool HasProperty(int nameID)
        {
            return V.floats.ContainsKey(nameID) || V.ints.ContainsKey(nameID) || V.colors.ContainsKey(nameID) || V.vectors.ContainsKey(nameID) || V.textures.ContainsKey(nameID);
        }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { V.floats[nameID] = value; }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return V.floats.TryGetValue(nameID, out var v) ? v : (V.ints.TryGetValue(nameID, out var i) ? i : 0f); }

        public void SetInt(string name, int value) { SetInt(Shader.PropertyToID(name), value); }
        public void SetInt(int nameID, int value) { V.ints[nameID] = value; V.floats[nameID] = value; }
        public int GetInt(string name) { return GetInt(Shader.PropertyToID(name)); }
        public int GetInt(int nameID) { return V.ints.TryGetValue(nameID, out var v) ? v : (int)GetFloat(nameID); }

        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { V.colors[nameID] = value; }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID)
        {
            if (V.colors.TryGetValue(nameID, out var c)) return c;
            if (V.vectors.TryGetValue(nameID, out var v)) return new Color(v.x, v.y, v.z, v.w);
            return nameID == s_Color ? Color.white : Color.clear;
        }

        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { V.vectors[nameID] = value; }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID)
        {
            if (V.vectors.TryGetValue(nameID, out var v)) return v;
            if (V.colors.TryGetValue(nameID, out var c)) return new Vector4(c.r, c.g, c.b, c.a);
            return Vector4.zero;
        }

        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { V.textures[nameID] = value; }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return V.textures.TryGetValue(nameID, out var t) ? t : null; }

        public void SetTextureOffset(string name, Vector2 value) { SetTextureOffset(Shader.PropertyToID(name), value); }
        public void SetTextureOffset(int nameID, Vector2 value) { V.offsets[nameID] = value; }
        public Vector2 GetTextureOffset(string name) { return GetTextureOffset(Shader.PropertyToID(name)); }
        public Vector2 GetTextureOffset(int nameID) { return V.offsets.TryGetValue(nameID, out var v) ? v : Vector2.zero; }

        public void SetTextureScale(string name, Vector2 value) { SetTextureScale(Shader.PropertyToID(name), value); }
        public void SetTextureScale(int nameID, Vector2 value) { V.scales[nameID] = value; }
        public Vector2 GetTextureScale(string name) { return GetTextureScale(Shader.PropertyToID(name)); }
        public Vector2 GetTextureScale(int nameID) { return V.scales.TryGetValue(nameID, out var v) ? v : Vector2.one; }

        public void CopyPropertiesFromMaterial(Material mat) { V.CopyFrom(mat.V); }
    }
}
