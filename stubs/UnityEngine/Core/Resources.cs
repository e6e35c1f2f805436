// Stand-in for the Unity engine: Resources (TextAssets from src/Resources, prefabs from the host's registry,
// ScriptableObjects with their fields from src/Resources/<path>.json, a blank placeholder for any other asset
// type), TextAsset and ScriptableObject.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes, string name) { m_Bytes = bytes; this.name = name; }
        public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }
        public byte[] bytes { get { return m_Bytes; } }
        public override string ToString() { return text; }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type) { return (ScriptableObject)Activator.CreateInstance(type, true); }
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        static readonly string[] s_TextExtensions = { ".json", ".txt", ".bytes", ".xml", ".csv" };

        static string Folder { get { return Path.Combine(Application.dataPath, "Resources"); } }

        static TextAsset LoadText(string path)
        {
            foreach (var extension in s_TextExtensions)
            {
                var file = Path.Combine(Folder, path + extension);
                if (File.Exists(file)) return new TextAsset(File.ReadAllBytes(file), Path.GetFileName(path));
            }
            return null;
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (EngineHost.s_Prefabs.TryGetValue(path, out var registered) && systemTypeInstance.IsInstanceOfType(registered)) return registered;
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                var text = LoadText(path);
                if (text != null) return text;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance) && !systemTypeInstance.IsAbstract)
            {
                var text = LoadText(path);
                if (text != null) return LoadScriptableObject(text, systemTypeInstance);
            }
            if (systemTypeInstance == typeof(Object) || systemTypeInstance == typeof(GameObject) || systemTypeInstance == typeof(TextAsset)
                || systemTypeInstance.IsAbstract || typeof(Component).IsAssignableFrom(systemTypeInstance))
                return null;
            // An asset of another concrete type that the steps above don't find gives a blank new
            // instance named after the last path part, where Unity's Resources.Load gives null for
            // a path it can't find.
            var placeholder = typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance)
                ? ScriptableObject.CreateInstance(systemTypeInstance)
                : (Object)Activator.CreateInstance(systemTypeInstance, true);
            placeholder.name = Path.GetFileName(path);
            return placeholder;
        }

        static readonly JsonSerializerOptions s_FieldOptions = new JsonSerializerOptions { IncludeFields = true, Converters = { new JsonStringEnumConverter() } };

        /// <summary>A ScriptableObject asset: each JSON property sets the field of that name; a field
        /// that holds an asset names it with a string, loaded from Resources.</summary>
        static ScriptableObject LoadScriptableObject(TextAsset text, Type type)
        {
            var asset = ScriptableObject.CreateInstance(type);
            asset.name = text.name;
            using (var json = JsonDocument.Parse(text.text))
            {
                foreach (var property in json.RootElement.EnumerateObject())
                {
                    var field = type.GetField(property.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (field == null) continue;
                    if (typeof(Object).IsAssignableFrom(field.FieldType) && property.Value.ValueKind == JsonValueKind.String)
                        field.SetValue(asset, Load(property.Value.GetString(), field.FieldType));
                    else
                        field.SetValue(asset, property.Value.Deserialize(field.FieldType, s_FieldOptions));
                }
            }
            return asset;
        }

        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            return EngineHost.s_Prefabs.Where(p => p.Key.StartsWith(path) && systemTypeInstance.IsInstanceOfType(p.Value)).Select(p => p.Value).ToArray();
        }

        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        /// <summary>
        /// The asset is loaded at once and the request is completed before it returns, while
        /// Unity's request loads in the background and completes on a later frame.
        /// </summary>
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var request = new ResourceRequest { asset = Load(path, type) };
            request.Complete();
            return request;
        }

        /// <summary>
        /// The path is ignored and a new instance of T comes back on each call, unlike Unity, which
        /// returns its named built-in asset.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object { return (T)Activator.CreateInstance(typeof(T), true); }
        /// <summary>
        /// Nothing is released here, unlike Unity, which unloads the asset from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
    }
}
