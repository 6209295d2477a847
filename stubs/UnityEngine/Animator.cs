// Stand-in for the Unity engine's Animator (a state clock: the current state's time advances each frame, 1 s per
// state unless a clip says otherwise), AnimatorStateInfo, and the legacy Animation/AnimationState (clips by name).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal int m_FullPath, m_ShortName, m_Tag;
        internal float m_NormalizedTime, m_Length, m_Speed;
        internal bool m_Loop;

        public int fullPathHash { get { return m_FullPath; } }
        public int nameHash { get { return m_FullPath; } }
        public int shortNameHash { get { return m_ShortName; } }
        public int tagHash { get { return m_Tag; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        public float length { get { return m_Length; } }
        public float speed { get { return m_Speed; } }
        public bool loop { get { return m_Loop; } }

        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == m_FullPath || hash == m_ShortName;
        }

        public bool IsTag(string tag) { return Animator.StringToHash(tag) == m_Tag; }
    }

    public sealed class Animator : Behaviour
    {
        const string BaseLayer = "Base Layer.";

        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly HashSet<string> triggers = new HashSet<string>();
        readonly Dictionary<int, float> stateLengths = new Dictionary<int, float>();

        string m_State = "";
        int m_StateHash;
        float m_StateTime;
        float m_Speed = 1f;

        public float speed { get { return m_Speed; } set { m_Speed = value; } }
        public AnimatorUpdateMode updateMode { get; set; }
        public bool applyRootMotion { get; set; }
        public int layerCount { get { return 1; } }
        public bool isInitialized { get { return true; } }

        // Unity's hash of state and parameter names is the CRC-32 of the UTF-8 text.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return (int)~crc;
        }

        string FullPath(string stateName)
        {
            return stateName.IndexOf('.') >= 0 ? stateName : BaseLayer + stateName;
        }

        float StateLength(int hash)
        {
            float length;
            return stateLengths.TryGetValue(hash, out length) ? length : 1f;
        }

        void OnEnable()
        {
            m_StateTime = 0f;
        }

        void Update()
        {
            float dt = updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            m_StateTime += dt * m_Speed;
            triggers.Clear();
        }

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            string path = FullPath(stateName ?? "");
            int hash = StringToHash(path);
            if (hash != m_StateHash || !float.IsNegativeInfinity(normalizedTime))
                m_StateTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * StateLength(hash);
            m_State = path;
            m_StateHash = hash;
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (stateNameHash != m_StateHash || !float.IsNegativeInfinity(normalizedTime))
                m_StateTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * StateLength(stateNameHash);
            m_State = null;
            m_StateHash = stateNameHash;
        }

        public void CrossFade(string stateName, float transitionDuration) { Play(stateName, -1, 0f); }
        public void CrossFade(string stateName, float transitionDuration, int layer) { Play(stateName, layer, 0f); }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimatorStateInfo info = new AnimatorStateInfo();
            float length = StateLength(m_StateHash);
            info.m_FullPath = m_StateHash;
            info.m_ShortName = m_State == null ? m_StateHash : StringToHash(m_State.Substring(m_State.LastIndexOf('.') + 1));
            info.m_Length = length;
            info.m_Speed = m_Speed;
            info.m_NormalizedTime = length > 0f ? m_StateTime / length : 0f;
            return info;
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
        public bool IsInTransition(int layerIndex) { return false; }
        public bool HasState(int layerIndex, int stateID) { return true; }

        public void SetTrigger(string name) { triggers.Add(name); }
        public void ResetTrigger(string name) { triggers.Remove(name); }
        public void SetBool(string name, bool value) { bools[name] = value; }
        public bool GetBool(string name) { bool v; return bools.TryGetValue(name, out v) && v; }
        public void SetInteger(string name, int value) { ints[name] = value; }
        public int GetInteger(string name) { int v; return ints.TryGetValue(name, out v) ? v : 0; }
        public void SetFloat(string name, float value) { floats[name] = value; }
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { floats[name] = value; }
        public float GetFloat(string name) { float v; return floats.TryGetValue(name, out v) ? v : 0f; }

        public void Rebind()
        {
            m_State = "";
            m_StateHash = 0;
            m_StateTime = 0f;
        }
    }

    public sealed class AnimationState
    {
        internal bool playing;

        internal AnimationState(AnimationClip clip)
        {
            this.clip = clip;
            name = clip.name;
            speed = 1f;
            weight = 1f;
            wrapMode = clip.wrapMode;
        }

        public AnimationClip clip { get; private set; }
        public string name { get; set; }
        public float time { get; set; }
        public float speed { get; set; }
        public float weight { get; set; }
        public bool enabled { get; set; }
        public WrapMode wrapMode { get; set; }
        public int layer { get; set; }
        public float length { get { return clip.length; } }

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }
    }

    // Legacy animation: clips are asked for by name (a missing one is a blank 1 s clip); playing states advance with
    // game time and stop at their end unless looping.
    public sealed class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> states = new List<AnimationState>();

        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; }
        public WrapMode wrapMode { get; set; }
        public bool animatePhysics { get; set; }

        AnimationState State(string name, bool create)
        {
            foreach (AnimationState s in states)
                if (s.name == name) return s;
            if (!create) return null;
            AnimationClip c = new AnimationClip();
            c.name = name;
            c.wrapMode = wrapMode;
            AnimationState state = new AnimationState(c);
            states.Add(state);
            return state;
        }

        public AnimationState this[string name] { get { return State(name, true); } }

        public AnimationClip GetClip(string name) { return State(name, true).clip; }

        public int GetClipCount() { return states.Count; }

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null) return;
            AnimationState old = State(newName, false);
            if (old != null) states.Remove(old);
            AnimationState s = new AnimationState(clip);
            s.name = newName;
            states.Add(s);
        }

        public void RemoveClip(string clipName)
        {
            AnimationState s = State(clipName, false);
            if (s != null) states.Remove(s);
        }

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState s in states)
                    if (s.playing) return true;
                return false;
            }
        }

        public bool IsPlaying(string name)
        {
            AnimationState s = State(name, false);
            return s != null && s.playing;
        }

        public bool Play()
        {
            if (clip == null) return false;
            if (State(clip.name, false) == null) AddClip(clip, clip.name);
            return Play(clip.name);
        }

        public bool Play(string animation)
        {
            AnimationState target = State(animation, true);
            foreach (AnimationState s in states)
                if (s != target) { s.playing = false; s.enabled = false; }
            if (!target.playing) target.time = 0f;
            target.playing = true;
            target.enabled = true;
            return true;
        }

        public bool Play(string animation, PlayMode mode) { return Play(animation); }

        public void CrossFade(string animation) { Play(animation); }
        public void CrossFade(string animation, float fadeLength) { Play(animation); }

        public void Stop()
        {
            foreach (AnimationState s in states) { s.playing = false; s.enabled = false; s.time = 0f; }
        }

        public void Stop(string name)
        {
            AnimationState s = State(name, false);
            if (s != null) { s.playing = false; s.enabled = false; s.time = 0f; }
        }

        public void Rewind() { foreach (AnimationState s in states) s.time = 0f; }
        public void Rewind(string name) { AnimationState s = State(name, false); if (s != null) s.time = 0f; }
        public void Sample() { }

        void Update()
        {
            foreach (AnimationState s in states)
            {
                if (!s.playing) continue;
                s.time += Time.deltaTime * s.speed;
                WrapMode mode = s.wrapMode == WrapMode.Default ? wrapMode : s.wrapMode;
                if (s.time >= s.length && mode != WrapMode.Loop && mode != WrapMode.PingPong && mode != WrapMode.ClampForever)
                {
                    s.playing = false;
                    s.enabled = false;
                    s.time = 0f;
                }
            }
        }

        public IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }
    }

    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
}
