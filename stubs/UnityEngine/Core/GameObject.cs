// Stand-in for the Unity engine: GameObject, holding components and running their lifecycle messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_Live = new List<GameObject>();

        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_IsAsset;
        internal Scene m_Scene;
        bool m_ActiveSelf = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_Scene = SceneManager.CreationScene;
            s_Live.Add(this);
            AddComponentInternal(typeof(Transform), false);
            foreach (var type in components) AddComponent(type);
        }

        public Transform transform { get { return (Transform)m_Components[0]; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is accepted and stored here, whereas Unity throws when a tag that is not
        /// defined in the tag manager is assigned.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || !m_ActiveSelf) return false;
                var parent = transform.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }
        public Scene scene { get { return transform.root.gameObject.m_Scene; } }

        internal bool IsAsset { get { return transform.root.gameObject.m_IsAsset; } }
        internal bool IsLive { get { return !m_Destroyed && !IsAsset && activeInHierarchy && !SceneManager.IsBuilding(scene); } }

        internal void MoveToScene(Scene scene) { m_Scene = scene; }

        public bool CompareTag(string tag) { return this.tag == tag; }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool wasLive = IsLive;
            m_ActiveSelf = value;
            bool isLive = IsLive;
            if (!wasLive && isLive) EngineHost.Activate(this);
            else if (wasLive && !isLive) EngineHost.Deactivate(this);
        }

        public Component AddComponent(Type componentType) { return AddComponentInternal(componentType, true); }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        internal Component AddComponentInternal(Type componentType, bool runLifecycle)
        {
            if (typeof(Transform).IsAssignableFrom(componentType) && m_Components.Count > 0)
            {
                if (componentType.IsInstanceOfType(transform)) return transform;
                var replacement = (Transform)Activator.CreateInstance(componentType, true);
                replacement.m_GameObject = this;
                replacement.TakeOver(transform);
                m_Components[0] = replacement;
                return replacement;
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var needed in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                    if (needed != null && GetComponent(needed) == null) AddComponent(needed);
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.m_GameObject = this;
            component.name = name;
            m_Components.Add(component);
            if (runLifecycle) EngineHost.ComponentAdded(component);
            return component;
        }

        internal void RemoveComponent(Component c) { m_Components.Remove(c); }

        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(string type) { return m_Components.FirstOrDefault(c => c.GetType().Name == type); }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }

        public Component[] GetComponents(Type type) { return m_Components.Where(c => !c.m_Destroyed && type.IsInstanceOfType(c)).ToArray(); }
        public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
        public Component GetComponentInChildren(Type type, bool includeInactive) { return GetComponentsInChildren(type, includeInactive).FirstOrDefault(); }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

        public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var result = new List<Component>();
            CollectInChildren(type, includeInactive, result);
            return result.ToArray();
        }
        void CollectInChildren(Type type, bool includeInactive, List<Component> result)
        {
            result.AddRange(GetComponents(type));
            foreach (Transform child in transform)
                if (includeInactive || child.gameObject.activeInHierarchy || IsAsset) child.gameObject.CollectInChildren(type, includeInactive, result);
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }

        public Component GetComponentInParent(Type type)
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }
        public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
        /// <summary>
        /// includeInactive is ignored in this stub, so components on inactive ancestors are always
        /// returned; Unity leaves them out unless it is true.
        /// </summary>
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
        {
            var result = new List<Component>();
            for (var t = transform; t != null; t = t.parent) result.AddRange(t.gameObject.GetComponents(type));
            return result.ToArray();
        }
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return GetComponentsInParent(typeof(T), includeInactive).Cast<T>().ToArray(); }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        /// <summary>
        /// The options argument is ignored here, so nothing is reported when no component has the
        /// method; Unity reports an error in that case under RequireReceiver.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            foreach (var c in m_Components.ToArray()) EngineHost.SendMessageTo(c, methodName, value);
        }
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            SendMessage(methodName, parameter, options);
            foreach (Transform child in transform) child.gameObject.BroadcastMessage(methodName, parameter, options);
        }
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            for (var t = transform; t != null; t = t.parent) t.gameObject.SendMessage(methodName, value, options);
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var parts = name.Trim('/').Split('/');
                foreach (var root in s_Live.Where(g => g.IsLive && g.transform.parent == null && g.name == parts[0]))
                {
                    var found = parts.Length == 1 ? root.transform : root.transform.Find(string.Join("/", parts.Skip(1)));
                    if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                }
                return null;
            }
            return s_Live.FirstOrDefault(g => g.IsLive && g.name == name);
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        /// <summary>
        /// A tag that is not defined gives null in this stub (and an empty array from
        /// FindGameObjectsWithTag), unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) { return s_Live.FirstOrDefault(g => g.IsLive && g.tag == tag); }
        public static GameObject[] FindGameObjectsWithTag(string tag) { return s_Live.Where(g => g.IsLive && g.tag == tag).ToArray(); }


        internal Component GetComponentAtSameIndex(Component original)
        {
            var path = new List<int>();
            for (var t = original.transform; t.parent != null; t = t.parent) path.Insert(0, t.GetSiblingIndex());
            var target = transform;
            foreach (var index in path) target = target.GetChild(index);
            return target.gameObject.m_Components[original.gameObject.m_Components.IndexOf(original)];
        }

        internal GameObject CloneForInstantiate(Transform parent, bool worldPositionStays)
        {
            var map = new Dictionary<Object, Object>();
            var clone = CloneHierarchy(map);
            clone.name = name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component source && !(source is Transform)) EngineHost.CopyFields(source, (Component)pair.Value, map);
            if (parent != null) clone.transform.SetParent(parent, worldPositionStays);
            if (clone.IsLive) EngineHost.Activate(clone);
            return clone;
        }

        GameObject CloneHierarchy(Dictionary<Object, Object> map)
        {
            var clone = new GameObject(name);
            clone.m_ActiveSelf = m_ActiveSelf;
            clone.tag = tag;
            clone.layer = layer;
            map[this] = clone;
            var t = transform;
            if (t.GetType() != typeof(Transform)) clone.AddComponentInternal(t.GetType(), false);
            clone.transform.CopyLocal(t);
            map[t] = clone.transform;
            foreach (var c in m_Components.Skip(1))
            {
                var copy = clone.AddComponentInternal(c.GetType(), false);
                map[c] = copy;
            }
            // the clone is built inactive-quiet: components get their messages once the whole copy is in place
            foreach (Transform child in t)
            {
                var childClone = child.gameObject.CloneHierarchy(map);
                childClone.transform.SetParentQuiet(clone.transform);
            }
            return clone;
        }
    }
}
