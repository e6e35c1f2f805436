// Stand-in for the Unity engine: Animator, its controller, clips, clip events and state-machine behaviours,
// written from what the project's code calls.
//
// No animation assets are loaded here (src/Resources/Animations.json only gives each state its flags and
// blend times, never a clip length or an event), so the host (the start or a test) builds a controller in
// code and registers it like a prefab, under the asset name the code loads it by (GameAssets.json, e.g.
// "PlayerAnimator", "NPCAnimator"):
//
//     var controller = new RuntimeAnimatorController { name = "NPCAnimator" };
//     controller.AddLayer("Upper Body");                                   // layer 1 (layer 0 is "Base Layer")
//     controller.AddState("Idle", new AnimationClip { name = "Idle", length = 2f, isLooping = true });
//     controller.AddState("Spawn", new AnimationClip { name = "Spawn", length = 1f });   // on every layer
//     var death = controller.AddState("Death", new AnimationClip { name = "Death", length = 1.5f,
//         events = new[] { new AnimationEvent { functionName = "OnFall", time = 1f, intParameter = 2 } } }, 0);
//     death.behaviours.Add(ScriptableObject.CreateInstance<SingleAudioDefinition>());
//     controller.AddTransition("Hit", "Idle");                              // when Hit's clip ends
//     controller.AddTransition(null, "Press", "Pressed");                   // from any state on a trigger/bool
//     EngineHost.RegisterPrefab("NPCAnimator", controller);
//
// How it runs:
// - The frame loop (EngineHost.Frame) advances every live (active and enabled) Animator after Update and
//   the coroutines, before LateUpdate, by Time.deltaTime × speed × the state's speed; Animator.Update(dt)
//   does the same step by hand. Culling modes are held and do not stop it.
// - Play / CrossFade / CrossFadeInFixedTime switch the layer's state at once (a crossfade does not blend:
//   IsInTransition is false, GetNextAnimatorStateInfo is empty). Layer -1 means the first layer that
//   declares the state, else layer 0. Play with no time given on the state already playing keeps it going.
// - normalizedTime is the time in the state over its clip's length and keeps counting past 1 (the whole
//   part is the number of loops), so a state "ends" when it reaches 1: clip events (AnimationEvent, called
//   on the components of the Animator's object by functionName with their int, float or event parameter)
//   fire as their time is passed (every loop for a looping clip, once otherwise), and a transition from
//   the state with no parameter is taken then. Transitions with a parameter are taken as soon as the bool
//   has the given value or the trigger is set (a trigger is used up).
// - The state's StateMachineBehaviours (each Animator has its own copies, which GetBehaviour finds) get
//   OnStateEnter on the first update in the state, OnStateUpdate on each update and OnStateExit on the
//   update that leaves it.
// - Enabling the Animator puts each layer in its default state (the first state declared for it), as
//   the project's code expects of the engine (UISideBarMenu).
// - A state with no known clip (not declared, declared without one, or with length 0): the code implies
//   no default length (it reads a length only to fit speeds, and treats one that is not positive and
//   finite as not known yet), so such a state stays at the time it was started at, reports length 0,
//   fires no events and is never left by an end-of-clip transition.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; } = "";
        public int nameHash { get { return Animator.StringToHash(name); } }
        public AnimatorControllerParameterType type { get; set; }
    }

    public struct AnimatorStateInfo
    {
        internal int m_ShortNameHash;
        internal float m_NormalizedTime;
        internal float m_Length;

        public int shortNameHash { get { return m_ShortNameHash; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        public float length { get { return m_Length; } }
        public bool IsName(string name) { return Animator.StringToHash(name) == m_ShortNameHash; }
    }

    public class AnimationEvent
    {
        public string functionName { get; set; } = "";
        public float time { get; set; }
        public int intParameter { get; set; }
        public float floatParameter { get; set; }
    }

    public class AnimationClip : Object
    {
        AnimationEvent[] m_Events = new AnimationEvent[0];

        public AnimationEvent[] events { get { return (AnimationEvent[])m_Events.Clone(); } set { m_Events = value == null ? new AnimationEvent[0] : (AnimationEvent[])value.Clone(); } }

        /// <summary>Seconds; set by the host, since no clip is loaded from an asset here.</summary>
        public float length { get; set; }

        /// <summary>A looping clip fires its events again on every loop.</summary>
        public bool isLooping { get; set; }

        internal AnimationEvent[] SortedEvents() { return m_Events.Where(e => e != null).OrderBy(e => e.time).ToArray(); }
    }

    /// <summary>A state of a controller, as the host declares it (the editor's state machine is not here).</summary>
    public sealed class AnimatorState
    {
        internal AnimatorState(string name, int layer) { this.name = name; this.layer = layer; nameHash = Animator.StringToHash(name); }

        public string name { get; }
        public int nameHash { get; }
        /// <summary>The layer the state is on; -1 for every layer.</summary>
        public int layer { get; }
        public AnimationClip motion { get; set; }
        public float speed { get; set; } = 1f;
        public List<StateMachineBehaviour> behaviours { get; } = new List<StateMachineBehaviour>();

        internal bool IsOn(int layerIndex) { return layer < 0 || layer == layerIndex; }
        internal float Length { get { return motion != null && motion.length > 0f && !float.IsInfinity(motion.length) ? motion.length : 0f; } }
    }

    public class RuntimeAnimatorController : Object
    {
        internal sealed class Transition
        {
            public int from;            // 0: any state
            public bool anyState;
            public int to;
            public string parameter;    // null: when the from state's clip ends
            public bool value;
        }

        readonly List<string> m_Layers = new List<string> { "Base Layer" };
        internal readonly List<AnimatorState> m_States = new List<AnimatorState>();
        internal readonly List<Transition> m_Transitions = new List<Transition>();
        internal readonly List<AnimatorControllerParameter> m_Parameters = new List<AnimatorControllerParameter>();
        AnimationClip[] m_Clips = new AnimationClip[0];

        /// <summary>The clips of the declared states, in the order declared, then any set here.</summary>
        public AnimationClip[] animationClips
        {
            get { return m_States.Select(s => s.motion).Where(c => c != null).Concat(m_Clips).Distinct().ToArray(); }
            set { m_Clips = value == null ? new AnimationClip[0] : (AnimationClip[])value.Clone(); }
        }

        internal int layerCount { get { return m_Layers.Count; } }
        internal int LayerIndex(string name) { return m_Layers.IndexOf(name); }

        /// <summary>Adds a layer and returns its index.</summary>
        public int AddLayer(string name) { m_Layers.Add(name); return m_Layers.Count - 1; }

        /// <summary>Declares a state on a layer (-1: on every layer). The first state declared for a layer is its default state.</summary>
        public AnimatorState AddState(string name, AnimationClip clip = null, int layer = -1)
        {
            var state = new AnimatorState(name, layer) { motion = clip };
            m_States.Add(state);
            return state;
        }

        /// <summary>Declares a parameter, listed by Animator.parameters in the order declared.</summary>
        public void AddParameter(string name, AnimatorControllerParameterType type)
        {
            if (m_Parameters.All(p => p.name != name)) m_Parameters.Add(new AnimatorControllerParameter { name = name, type = type });
        }

        /// <summary>A transition from a state (null: from any state other than the target) to another: with no
        /// parameter, taken when the state's clip ends; with one, when that bool has the value or that trigger is set.</summary>
        public void AddTransition(string from, string to, string parameter = null, bool value = true)
        {
            m_Transitions.Add(new Transition { anyState = from == null, from = from == null ? 0 : Animator.StringToHash(from), to = Animator.StringToHash(to), parameter = parameter, value = value });
        }

        internal AnimatorState Find(int hash, int layer)
        {
            foreach (var s in m_States) if (s.nameHash == hash && s.IsOn(layer)) return s;
            return null;
        }

        internal AnimatorState DefaultState(int layer)
        {
            foreach (var s in m_States) if (s.IsOn(layer)) return s;
            return null;
        }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Animator : Behaviour
    {
        static readonly uint[] s_Crc = BuildCrcTable();

        // What one layer is playing.
        sealed class Playing
        {
            public int hash;
            public AnimatorState state;     // null when the controller does not declare it
            public float time;              // seconds in the state
            public float startNormalized;   // where a state with no known clip stays
            public bool entered;            // OnStateEnter has been called
            public bool fresh;              // no update yet: an event at the start time still fires
            public float Length { get { return state != null ? state.Length : 0f; } }
            public float Normalized { get { float l = Length; return l > 0f ? time / l : startNormalized; } }
        }

        readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        readonly Dictionary<int, AnimatorControllerParameter> m_Parameters = new Dictionary<int, AnimatorControllerParameter>();
        readonly Dictionary<int, Playing> m_Layers = new Dictionary<int, Playing>();
        readonly Dictionary<int, Playing> m_PendingExit = new Dictionary<int, Playing>();
        readonly Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();
        readonly Dictionary<AnimatorState, StateMachineBehaviour[]> m_Behaviours = new Dictionary<AnimatorState, StateMachineBehaviour[]>();
        RuntimeAnimatorController m_Bound;
        int m_Version;

        [field: SerializeField] public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        [field: SerializeField] public AnimatorCullingMode cullingMode { get; set; }
        [field: SerializeField] public float speed { get; set; } = 1f;

        /// <summary>The controller's declared parameters, then those the code has set by name.</summary>
        public AnimatorControllerParameter[] parameters
        {
            get
            {
                var declared = runtimeAnimatorController != null ? runtimeAnimatorController.m_Parameters : new List<AnimatorControllerParameter>();
                return declared.Concat(m_Parameters.Values.Where(p => declared.All(d => d.nameHash != p.nameHash))).ToArray();
            }
        }

        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? "")) crc = s_Crc[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return (int)~crc;
        }

        static uint[] BuildCrcTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[i] = c;
            }
            return table;
        }

        void Declare(string name, AnimatorControllerParameterType type)
        {
            int hash = StringToHash(name);
            if (!m_Parameters.ContainsKey(hash)) m_Parameters[hash] = new AnimatorControllerParameter { name = name, type = type };
        }

        public void SetFloat(string name, float value) { Declare(name, AnimatorControllerParameterType.Float); SetFloat(StringToHash(name), value); }
        public void SetFloat(int id, float value) { m_Floats[id] = value; }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { return m_Floats.TryGetValue(id, out var v) ? v : 0f; }

        public void SetBool(string name, bool value) { Declare(name, AnimatorControllerParameterType.Bool); SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { m_Bools[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { return m_Bools.TryGetValue(id, out var v) && v; }

        public void SetTrigger(string name) { Declare(name, AnimatorControllerParameterType.Trigger); SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id) { m_Bools[id] = true; }

        bool IsTrigger(int hash)
        {
            if (m_Parameters.TryGetValue(hash, out var p) && p.type == AnimatorControllerParameterType.Trigger) return true;
            return runtimeAnimatorController != null && runtimeAnimatorController.m_Parameters.Any(d => d.nameHash == hash && d.type == AnimatorControllerParameterType.Trigger);
        }

        /// <summary>This Animator's own copy of a state-machine behaviour of its controller.</summary>
        public T GetBehaviour<T>() where T : StateMachineBehaviour
        {
            Bind();
            foreach (var copies in m_Behaviours.Values)
                foreach (var b in copies) if (b is T t) return t;
            return null;
        }

        public int GetLayerIndex(string layerName)
        {
            var controller = runtimeAnimatorController;
            if (controller != null) return controller.LayerIndex(layerName);
            return layerName == "Base Layer" ? 0 : -1;
        }

        public void SetLayerWeight(int layerIndex, float weight) { m_LayerWeights[layerIndex] = weight; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Bind();
            return m_Layers.TryGetValue(Math.Max(layerIndex, 0), out var p) ? Info(p) : default(AnimatorStateInfo);
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return default(AnimatorStateInfo); }
        public bool IsInTransition(int layerIndex) { return false; }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(StringToHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Bind();
            int index = LayerFor(stateNameHash, layer);
            if (float.IsNegativeInfinity(normalizedTime))
            {
                if (m_Layers.TryGetValue(index, out var current) && current.hash == stateNameHash) return;
                normalizedTime = 0f;
            }
            Switch(index, stateNameHash, normalizedTime, null);
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity)
        {
            Bind();
            int hash = StringToHash(stateName);
            Switch(LayerFor(hash, layer), hash, float.IsNegativeInfinity(normalizedTimeOffset) ? 0f : normalizedTimeOffset, null);
        }

        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) { CrossFadeInFixedTime(StringToHash(stateName), fixedTransitionDuration, layer, fixedTimeOffset); }
        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f)
        {
            Bind();
            Switch(LayerFor(stateHashName, layer), stateHashName, 0f, fixedTimeOffset);
        }

        /// <summary>Advances the layers by deltaTime seconds (scaled by speed): behaviours, clip events and transitions.</summary>
        public void Update(float deltaTime)
        {
            Bind();
            foreach (int layer in m_Layers.Keys.Union(m_PendingExit.Keys).OrderBy(k => k).ToArray())
            {
                if (m_Destroyed) return;
                StepLayer(layer, deltaTime * speed);
            }
        }

        void OnEnable()
        {
            Bind();
            ResetToDefaults();
        }

        // Layer -1 plays the state on the first layer that declares it.
        int LayerFor(int hash, int layer)
        {
            if (layer >= 0) return layer;
            var controller = runtimeAnimatorController;
            if (controller != null)
                for (int i = 0; i < controller.layerCount; i++)
                    if (controller.Find(hash, i) != null) return i;
            return 0;
        }

        // Makes the copies of the controller's behaviours when the controller has changed (set, or copied in by Instantiate).
        void Bind()
        {
            var controller = runtimeAnimatorController;
            if (ReferenceEquals(controller, m_Bound)) return;
            m_Bound = controller;
            m_Behaviours.Clear();
            m_PendingExit.Clear();
            m_Layers.Clear();
            if (controller == null) return;
            foreach (var state in controller.m_States)
                m_Behaviours[state] = state.behaviours.Where(b => b != null).Select(b => Instantiate(b)).ToArray();
            ResetToDefaults();
        }

        void ResetToDefaults()
        {
            var controller = runtimeAnimatorController;
            m_Layers.Clear();
            m_PendingExit.Clear();
            m_Version++;
            if (controller == null) return;
            for (int i = 0; i < controller.layerCount; i++)
            {
                var state = controller.DefaultState(i);
                if (state != null) m_Layers[i] = new Playing { hash = state.nameHash, state = state, fresh = true };
            }
        }

        void Switch(int layer, int hash, float normalizedTime, float? seconds)
        {
            var controller = runtimeAnimatorController;
            var state = controller != null ? controller.Find(hash, layer) : null;
            var next = new Playing { hash = hash, state = state, fresh = true };
            float length = next.Length;
            if (seconds.HasValue) { next.time = seconds.Value; next.startNormalized = length > 0f ? seconds.Value / length : 0f; }
            else { next.time = normalizedTime * length; next.startNormalized = normalizedTime; }
            // The state left gets OnStateExit on the next update, if it was ever entered.
            if (m_Layers.TryGetValue(layer, out var previous) && previous.entered && !m_PendingExit.ContainsKey(layer)) m_PendingExit[layer] = previous;
            m_Layers[layer] = next;
            m_Version++;
        }

        static AnimatorStateInfo Info(Playing p)
        {
            return new AnimatorStateInfo { m_ShortNameHash = p.hash, m_NormalizedTime = p.Normalized, m_Length = p.Length };
        }

        StateMachineBehaviour[] BehavioursOf(Playing p)
        {
            return p.state != null && m_Behaviours.TryGetValue(p.state, out var b) ? b : new StateMachineBehaviour[0];
        }

        void StepLayer(int layer, float delta)
        {
            if (m_PendingExit.TryGetValue(layer, out var left))
            {
                m_PendingExit.Remove(layer);
                Each(BehavioursOf(left), b => b.OnStateExit(this, Info(left), layer), -1);
            }
            if (!m_Layers.TryGetValue(layer, out var playing)) return;
            int version = m_Version;
            if (!playing.entered)
            {
                playing.entered = true;
                if (!Each(BehavioursOf(playing), b => b.OnStateEnter(this, Info(playing), layer), version)) return;
            }

            float step = delta * (playing.state != null ? playing.state.speed : 0f);
            if (playing.Length > 0f && step > 0f)
            {
                float from = playing.time;
                playing.time += step;
                if (!FireEvents(playing, from, playing.time, version)) return;
                playing.fresh = false;
            }

            if (!Each(BehavioursOf(playing), b => b.OnStateUpdate(this, Info(playing), layer), version)) return;

            var transition = FindTransition(playing);
            if (transition == null) return;
            if (transition.parameter != null && IsTrigger(StringToHash(transition.parameter))) m_Bools[StringToHash(transition.parameter)] = false;
            if (!Each(BehavioursOf(playing), b => b.OnStateExit(this, Info(playing), layer), version)) return;
            var controller = runtimeAnimatorController;
            var next = new Playing { hash = transition.to, state = controller.Find(transition.to, layer), entered = true, fresh = true };
            m_Layers[layer] = next;
            m_Version++;
            Each(BehavioursOf(next), b => b.OnStateEnter(this, Info(next), layer), m_Version);
        }

        // Calls each behaviour (an exception is logged, as the engine does); false once a call has switched the
        // state (version -1: never stop).
        bool Each(StateMachineBehaviour[] behaviours, Action<StateMachineBehaviour> call, int version)
        {
            foreach (var b in behaviours)
            {
                try { call(b); }
                catch (Exception e) { Debug.LogException(e, this); }
                if (m_Destroyed || version >= 0 && m_Version != version) return false;
            }
            return true;
        }

        RuntimeAnimatorController.Transition FindTransition(Playing playing)
        {
            var controller = runtimeAnimatorController;
            if (controller == null) return null;
            foreach (var t in controller.m_Transitions)
            {
                if (t.anyState ? t.to == playing.hash : t.from != playing.hash) continue;
                if (t.parameter == null)
                {
                    if (!t.anyState && playing.Length > 0f && playing.Normalized >= 1f) return t;
                }
                else if (GetBool(StringToHash(t.parameter)) == t.value) return t;
            }
            return null;
        }

        // Calls the events whose time lies in (from, to] (from included on the state's first update); false if
        // an event's receiver switched the state.
        bool FireEvents(Playing playing, float from, float to, int version)
        {
            var clip = playing.state.motion;
            var events = clip.SortedEvents();
            if (events.Length == 0) return true;
            float length = clip.length;
            int firstLoop = clip.isLooping ? (int)Math.Floor(from / length) : 0;
            int lastLoop = clip.isLooping ? (int)Math.Floor(to / length) : 0;
            for (int loop = firstLoop; loop <= lastLoop; loop++)
                foreach (var e in events)
                {
                    if (e.time < 0f || e.time > length) continue;
                    float at = loop * length + e.time;
                    bool passed = at > from || (playing.fresh && at >= from);
                    if (!passed || at > to) continue;
                    Dispatch(e);
                    if (m_Version != version || m_Destroyed) return false;
                }
            return true;
        }

        // An event calls the method of that name on each script of the Animator's object, with the event's
        // parameter of the method's type.
        void Dispatch(AnimationEvent e)
        {
            if (gameObject == null) return;
            foreach (var component in gameObject.GetComponents<MonoBehaviour>())
            {
                var method = EngineHost.FindMethod(component.GetType(), e.functionName);
                if (method == null) continue;
                var parameters = method.GetParameters();
                object[] args = null;
                if (parameters.Length == 1)
                {
                    var type = parameters[0].ParameterType;
                    object value = null;
                    if (type == typeof(int)) value = e.intParameter;
                    else if (type == typeof(float)) value = e.floatParameter;
                    else if (type == typeof(AnimationEvent)) value = e;
                    else if (type.IsEnum) value = Enum.ToObject(type, e.intParameter);
                    else if (type.IsValueType) value = Activator.CreateInstance(type);
                    args = new[] { value };
                }
                try { method.Invoke(component, args); }
                catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex, component); }
            }
        }
    }
}
