// Stand-in for the Unity engine: Animator (parameters held in dictionaries, states that only record their name and time), its controller, clips and events.
using System;
using System.Collections.Generic;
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
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Animator : Behaviour
    {
        static readonly uint[] s_Crc = BuildCrcTable();

        readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        readonly Dictionary<int, AnimatorControllerParameter> m_Parameters = new Dictionary<int, AnimatorControllerParameter>();
        readonly Dictionary<int, AnimatorStateInfo> m_States = new Dictionary<int, AnimatorStateInfo>();
        readonly Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();

        [field: SerializeField] public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        [field: SerializeField] public AnimatorCullingMode cullingMode { get; set; }
        [field: SerializeField] public float speed { get; set; } = 1f;

        public AnimatorControllerParameter[] parameters { get { return new List<AnimatorControllerParameter>(m_Parameters.Values).ToArray(); } }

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

        public T GetBehaviour<T>() where T : StateMachineBehaviour { return null; }

        public int GetLayerIndex(string layerName) { return layerName == "Base Layer" ? 0 : -1; }
        public void SetLayerWeight(int layerIndex, float weight) { m_LayerWeights[layerIndex] = weight; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return m_States.TryGetValue(Math.Max(layerIndex, 0), out var s) ? s : new AnimatorStateInfo { m_Length = 1f }; }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return default(AnimatorStateInfo); }
        public bool IsInTransition(int layerIndex) { return false; }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(StringToHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            int index = Math.Max(layer, 0);
            float time = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
            m_States[index] = new AnimatorStateInfo { m_ShortNameHash = stateNameHash, m_NormalizedTime = time, m_Length = 1f };
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) { Play(stateName, layer, normalizedTimeOffset); }

        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) { CrossFadeInFixedTime(StringToHash(stateName), fixedTransitionDuration, layer, fixedTimeOffset); }
        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) { Play(stateHashName, layer, fixedTimeOffset); }

        public void Update(float deltaTime)
        {
            foreach (var layer in new List<int>(m_States.Keys))
            {
                var state = m_States[layer];
                state.m_NormalizedTime += deltaTime * speed / state.m_Length;
                m_States[layer] = state;
            }
        }
    }
}
