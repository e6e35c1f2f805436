// Stand-in for the Unity engine: the player loop that a host (the example or a test) drives, with the
// lifecycle messages, coroutines, Invoke, delayed destroys, the prefab registry and the scene registry.
// Each fixed step runs FixedUpdate, then the physics step (Physics.Step: rigidbodies, triggers); each frame
// advances the live Animators after Update and the coroutines, before LateUpdate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        class InvokeEntry { public MonoBehaviour target; public string method; public float time; public float repeat; }
        class State { public bool awoken, started; }

        static readonly ConditionalWeakTable<Behaviour, State> s_States = new ConditionalWeakTable<Behaviour, State>();
        static readonly List<Behaviour> s_Behaviours = new List<Behaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<float, Action>> s_Delayed = new List<KeyValuePair<float, Action>>();
        static readonly List<Object> s_PendingDestroy = new List<Object>();
        static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();
        internal static readonly Dictionary<string, Object> s_Prefabs = new Dictionary<string, Object>();
        internal static readonly List<Action> s_FrameStartActions = new List<Action>();

        /// <summary>Seconds of game time that one frame advances.</summary>
        public static float FrameStep = 1f / 60f;

        /// <summary>Registers an asset that Resources.Load returns for the path (a prefab made with NewPrefab, or any object).</summary>
        public static void RegisterPrefab(string path, Object asset) { s_Prefabs[path] = asset; }

        /// <summary>Makes a GameObject that is an asset: it lives in no scene and its components get no messages until instantiated.</summary>
        public static GameObject NewPrefab(string name)
        {
            var go = new GameObject(name);
            go.m_IsAsset = true;
            return go;
        }

        /// <summary>Registers a scene by name: loading it runs the builder, whose new objects land in that scene.</summary>
        public static void RegisterScene(string name, Action builder, string path = null) { SceneManager.Register(name, path, builder); }

        /// <summary>Runs the action on the main thread, in the first frame in which the condition holds.</summary>
        internal static void WhenDone(Func<bool> condition, Action action)
        {
            lock (s_Watches) s_Watches.Add(new KeyValuePair<Func<bool>, Action>(condition, action));
        }

        static readonly List<KeyValuePair<Func<bool>, Action>> s_Watches = new List<KeyValuePair<Func<bool>, Action>>();

        /// <summary>Runs one frame.</summary>
        public static void Frame()
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = FrameStep;
            Time.unscaledTime += FrameStep;
            Time.deltaTime = FrameStep * Time.timeScale;
            Time.time += Time.deltaTime;

            foreach (var action in s_FrameStartActions.ToArray()) { s_FrameStartActions.Remove(action); Guard(action); }
            KeyValuePair<Func<bool>, Action>[] watches;
            lock (s_Watches) watches = s_Watches.ToArray();
            foreach (var watch in watches)
                if (watch.Key()) { lock (s_Watches) s_Watches.Remove(watch); Guard(watch.Value); }

            foreach (var b in s_Behaviours.ToArray())
            {
                var state = StateOf(b);
                if (!state.started && b.isActiveAndEnabled)
                {
                    state.started = true;
                    var result = Call(b, "Start");
                    if (result is IEnumerator routine && b is MonoBehaviour mb) StartCoroutine(mb, routine, "Start");
                }
            }

            // This runs as many fixed steps as are due, with no cap; Unity bounds this catch-up
            // through Time.maximumDeltaTime.
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                Guard(() => Physics.Step(Time.fixedDeltaTime));
            }

            Broadcast("Update");

            foreach (var entry in s_Invokes.ToArray())
            {
                if (entry.time > Time.time || !s_Invokes.Contains(entry)) continue;
                if (entry.repeat > 0f) entry.time += entry.repeat; else s_Invokes.Remove(entry);
                if (entry.target == null) { s_Invokes.Remove(entry); continue; }
                // If FindMethod cannot resolve the name, this throws NullReferenceException, which
                // Guard logs as an exception; Unity logs an error that the method couldn't be
                // called.
                if (entry.target.isActiveAndEnabled || entry.repeat <= 0f) Guard(() => FindMethod(entry.target.GetType(), entry.method).Invoke(entry.target, null));
            }

            foreach (var pair in s_Delayed.ToArray())
                if (pair.Key <= Time.time) { s_Delayed.Remove(pair); Guard(pair.Value); }

            StepCoroutines(false);
            foreach (var b in s_Behaviours.ToArray())
                if (b is Animator animator && animator.isActiveAndEnabled) Guard(() => animator.Update(Time.deltaTime));
            Broadcast("LateUpdate");
            StepCoroutines(true);

            while (s_PendingDestroy.Count > 0)
            {
                var obj = s_PendingDestroy[0];
                s_PendingDestroy.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        /// <summary>Runs frames until the condition holds (true) or maxFrames have run (false).</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 10000, int sleepMilliseconds = 0)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Frame();
                if (sleepMilliseconds > 0) System.Threading.Thread.Sleep(sleepMilliseconds);
            }
            return condition();
        }

        /// <summary>Runs the given number of frames.</summary>
        public static void RunFrames(int count) { for (int i = 0; i < count; i++) Frame(); }

        /// <summary>Destroys every object, forgets every scene and resets time: a fresh engine for the next test.</summary>
        public static void Reset()
        {
            foreach (var go in GameObject.s_Live.ToArray()) if (!go.m_Destroyed && go.transform.parent == null) DestroyNow(go);
            GameObject.s_Live.Clear();
            s_Behaviours.Clear(); s_Coroutines.Clear(); s_Invokes.Clear(); s_Delayed.Clear(); s_PendingDestroy.Clear();
            s_Prefabs.Clear(); s_FrameStartActions.Clear(); lock (s_Watches) s_Watches.Clear();
            SceneManager.Reset();
            Physics.Reset();
            PlayerPrefs.DeleteAll();
            Input.touches = null;
            Input.mouseButtons = null;
            Time.time = Time.unscaledTime = Time.fixedTime = Time.deltaTime = Time.unscaledDeltaTime = 0f;
            Time.frameCount = 0; Time.timeScale = 1f;
        }

        static void Guard(Action action)
        {
            try { action(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }

        static State StateOf(Behaviour b) { return s_States.GetOrCreateValue(b); }

        static void Broadcast(string message)
        {
            foreach (var b in s_Behaviours.ToArray())
                if (b.isActiveAndEnabled && StateOf(b).started) Call(b, message);
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + "::" + name;
            if (s_Methods.TryGetValue(key, out var cached)) return cached;
            MethodInfo found = null;
            for (var t = type; t != null && found == null && t != typeof(MonoBehaviour); t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
                    .OrderBy(m => m.GetParameters().Length).FirstOrDefault();
            s_Methods[key] = found;
            return found;
        }

        static object Call(Component c, string message)
        {
            var method = FindMethod(c.GetType(), message);
            if (method == null || method.GetParameters().Length != 0) return null;
            try { return method.Invoke(c, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, c); }
            return null;
        }

        internal static void SendMessageTo(Component c, string methodName, object value)
        {
            var method = FindMethod(c.GetType(), methodName);
            if (method == null) return;
            try { method.Invoke(c, method.GetParameters().Length == 0 ? null : new[] { value }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, c); }
        }

        internal static void ComponentAdded(Component c)
        {
            if (!(c is Behaviour b)) return;
            s_Behaviours.Add(b);
            if (c.gameObject.IsLive) Wake(b);
        }

        static void Wake(Behaviour b)
        {
            var state = StateOf(b);
            if (!state.awoken)
            {
                state.awoken = true;
                Call(b, "Awake");
            }
            if (b.enabled && !b.m_Destroyed && b.gameObject.IsLive) { b.m_EnableRun = true; Call(b, "OnEnable"); }
        }

        internal static void Activate(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray())
                if (c is Behaviour b && !b.m_Destroyed && go.IsLive)
                {
                    if (!s_Behaviours.Contains(b)) s_Behaviours.Add(b);
                    Wake(b);
                }
            foreach (Transform child in go.transform)
                if (child.gameObject.activeSelf) Activate(child.gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Transform child in go.transform)
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
            foreach (var c in go.m_Components.ToArray())
                if (c is Behaviour b && !b.m_Destroyed)
                {
                    StopCoroutines(b as MonoBehaviour, r => true);
                    b.m_EnableRun = false;
                    if (b.enabled && StateOf(b).awoken) Call(b, "OnDisable");
                }
        }

        internal static void EnabledChanged(Behaviour b, bool enabled)
        {
            if (enabled) Wake(b);
            else { b.m_EnableRun = false; if (StateOf(b).awoken) Call(b, "OnDisable"); }
        }

        internal static void QueueDestroy(Object obj) { if (!s_PendingDestroy.Contains(obj)) s_PendingDestroy.Add(obj); }

        internal static void Delay(float seconds, Action action) { s_Delayed.Add(new KeyValuePair<float, Action>(Time.time + seconds, action)); }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                if (go.IsLive) Deactivate(go);
                DestroyHierarchy(go);
                go.transform.SetParentQuiet(null);
            }
            else if (obj is Component c)
            {
                // Destroying a Transform destroys its whole GameObject here; Unity refuses to
                // destroy a Transform and logs an error telling the caller to destroy the
                // GameObject.
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                if (c is Behaviour b)
                {
                    StopCoroutines(b as MonoBehaviour, r => true);
                    b.m_EnableRun = false;
                    if (b.enabled && b.gameObject.IsLive && StateOf(b).awoken) Call(b, "OnDisable");
                    if (StateOf(b).awoken) Call(b, "OnDestroy");
                    s_Behaviours.Remove(b);
                }
                c.m_Destroyed = true;
                c.gameObject.RemoveComponent(c);
            }
            else obj.m_Destroyed = true;
        }

        static void DestroyHierarchy(GameObject go)
        {
            foreach (Transform child in go.transform) DestroyHierarchy(child.gameObject);
            foreach (var c in go.m_Components.ToArray())
            {
                if (c is Behaviour b)
                {
                    StopCoroutines(b as MonoBehaviour, r => true);
                    CancelInvokes(b as MonoBehaviour, null);
                    if (StateOf(b).awoken) Call(b, "OnDestroy");
                    s_Behaviours.Remove(b);
                }
                c.m_Destroyed = true;
            }
            go.m_Destroyed = true;
            GameObject.s_Live.Remove(go);
        }

        internal static void CopyFields(Component source, Component target, Dictionary<Object, Object> map)
        {
            if (source is Behaviour sourceBehaviour) ((Behaviour)target).m_Enabled = sourceBehaviour.m_Enabled;
            CopySerialized(source, target, source.GetType(), typeof(Component), map, 0);
            CopyListeners(source, target, map);
        }

        /// <summary>The listeners of a copy's events: all of a prefab's, which are stored with it as the
        /// engine stores a control's listeners, and those of a live object that act on objects of the
        /// copied hierarchy; each pointed at the copy's own objects (the listener's target, or the
        /// objects that a lambda captured).</summary>
        static void CopyListeners(Component source, Component target, Dictionary<Object, Object> map)
        {
            for (var t = source.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.GetValue(source) is Events.UnityEventBase from && f.GetValue(target) is Events.UnityEventBase to && from != to)
                        foreach (var listener in from.m_Listeners)
                        {
                            var copyTarget = RemapTarget(listener.Target, map);
                            // Listeners added at run time are re-created on the copy here. For an
                            // asset that means all of them; otherwise it means those that remap to
                            // copied objects. Unity's Instantiate copies only persistent
                            // listeners, not ones added with AddListener.
                            if (source.gameObject.IsAsset || copyTarget != listener.Target) to.m_Listeners.Add(Delegate.CreateDelegate(listener.GetType(), copyTarget, listener.Method));
                        }
        }

        /// <summary>The object's copy, or a copy of a lambda's captured variables with their copied
        /// objects; the object itself where nothing of it was copied.</summary>
        static object RemapTarget(object target, Dictionary<Object, Object> map)
        {
            if (target is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            if (target == null || !target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false)) return target;
            var fields = target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var values = fields.Select(f => f.GetValue(target)).ToArray();
            var copies = values.Select(value => RemapTarget(value, map)).ToArray();
            if (Enumerable.Range(0, values.Length).All(i => ReferenceEquals(values[i], copies[i]))) return target;
            var copy = RuntimeHelpers.GetUninitializedObject(target.GetType());
            for (int i = 0; i < fields.Length; i++) fields[i].SetValue(copy, copies[i]);
            return copy;
        }

        /// <summary>Copies the serialized fields; a class-typed field that the target's initialiser
        /// already filled keeps that object and gets the serialized fields copied into it.</summary>
        static void CopySerialized(object source, object target, Type type, Type stop, Dictionary<Object, Object> map, int depth)
        {
            if (depth > 8) return;
            for (var t = type; t != stop && t != typeof(Transform) && t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f)) continue;
                    var value = f.GetValue(source);
                    var existing = f.GetValue(target);
                    if (value != null && existing != null && existing != value && existing.GetType() == value.GetType() && IsPlainClass(value))
                        CopySerialized(value, existing, value.GetType(), typeof(object), map, depth + 1);
                    else f.SetValue(target, CopyValue(value, map, depth));
                }
        }

        static bool IsPlainClass(object value)
        {
            var type = value.GetType();
            return !type.IsValueType && !(value is Object) && !(value is string) && !(value is Array) && !(value is IList);
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized) return false;
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
            return IsSerializableType(f.FieldType);
        }

        static bool IsSerializableType(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)) return true;
            // Jagged arrays such as int[][] and nested lists such as List<List<int>> pass this
            // recursive check and get copied; Unity's serializer does not serialize such nested
            // collections.
            if (type.IsArray) return type.GetArrayRank() == 1 && IsSerializableType(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(type.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(type) || type.IsInterface || type.IsAbstract || type.IsGenericType) return false;
            // Any struct counts here, with or without [Serializable]; Unity's serializer needs
            // that attribute on user-defined structs.
            return type.IsValueType || type.IsSerializable;
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null || depth > 8) return value;
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || type.IsValueType) return value;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in list) copy.Add(CopyValue(item, map, depth + 1));
                return copy;
            }
            var clone = RuntimeHelpers.GetUninitializedObject(type);
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                clone = Activator.CreateInstance(type, true);
            CopySerialized(value, clone, type, typeof(object), map, depth + 1);
            return clone;
        }

        // Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var coroutine = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
            coroutine.m_Stack.Push(routine);
            s_Coroutines.Add(coroutine);
            Advance(coroutine, SceneManager.Waking);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            if (ReferenceEquals(owner, null)) return;
            foreach (var c in s_Coroutines.ToArray())
                if (ReferenceEquals(c.m_Owner, owner) && match(c)) Finish(c);
        }

        static void Finish(Coroutine c)
        {
            c.m_Done = true;
            s_Coroutines.Remove(c);
        }

        static bool IsWaiting(Coroutine c, bool endOfFrame)
        {
            var wait = c.m_Wait;
            if (wait is WaitForEndOfFrame) return !endOfFrame;
            if (endOfFrame) return true;
            switch (wait)
            {
                case null: return false;
                case WaitForSeconds w: return Time.time < c.m_WaitStart + w.m_Seconds;
                case WaitForSecondsRealtime r: return Time.realtimeSinceStartup < r.m_Until;
                case Coroutine other: return !other.m_Done;
                case AsyncOperation op: return !op.isDone;
                // WaitForFixedUpdate lands here and acts like yield null. The coroutine resumes at
                // an Update-time coroutine step, not after a fixed step and the physics step as in
                // Unity. If it is yielded from code run in Update, it resumes in that same frame,
                // because the same-frame skip in StepCoroutines applies only when m_Wait is null.
                default: return false;
            }
        }

        static void StepCoroutines(bool endOfFrame)
        {
            foreach (var c in s_Coroutines.ToArray())
            {
                if (c.m_Done || c.m_StartedFrame == Time.frameCount && !endOfFrame && c.m_Wait == null) continue;
                if (IsWaiting(c, endOfFrame)) continue;
                if (!endOfFrame && c.m_Wait is WaitForEndOfFrame) continue;
                Advance(c);
            }
        }

        static void Advance(Coroutine c, bool waking = false)
        {
            c.m_StartedFrame = Time.frameCount;
            while (c.m_Stack.Count > 0)
            {
                var top = c.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, c.m_Owner);
                    Finish(c);
                    return;
                }
                if (c.m_Done) return;
                if (!moved) { c.m_Stack.Pop(); continue; }
                var current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    c.m_Stack.Push(nested);
                    continue;
                }
                if (current is CustomYieldInstruction custom)
                {
                    if (!custom.keepWaiting && !waking) continue;
                    c.m_Stack.Push(custom);
                    c.m_Wait = null;
                    return;
                }
                c.m_Wait = current as YieldInstruction;
                c.m_WaitStart = Time.time;
                if (current is WaitForSecondsRealtime r) r.m_Until = Time.realtimeSinceStartup + r.waitTime;
                if (current is AsyncOperation op && op.isDone) continue;
                return;
            }
            Finish(c);
        }

        // Invoke

        internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeat)
        {
            s_Invokes.Add(new InvokeEntry { target = target, method = method, time = Time.time + time, repeat = repeat });
        }

        internal static void CancelInvokes(MonoBehaviour target, string method)
        {
            if (ReferenceEquals(target, null)) return;
            s_Invokes.RemoveAll(e => ReferenceEquals(e.target, target) && (method == null || e.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour target, string method)
        {
            return s_Invokes.Any(e => ReferenceEquals(e.target, target) && (method == null || e.method == method));
        }
    }
}
