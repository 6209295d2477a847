// Stand-in for the Unity engine's Animator (a state clock: the current state's time advances each frame, 1 s per
// state), AnimatorStateInfo, and the legacy Animation/AnimationState (clips by name).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal int m_FullPath, m_ShortName;
        internal float m_NormalizedTime, m_Length;
        internal bool m_Loop;

        public int fullPathHash { get { return m_FullPath; } }
        public int shortNameHash { get { return m_ShortName; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        public float length { get { return m_Length; } }
        public bool loop { get { return m_Loop; } }

        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == m_FullPath || hash == m_ShortName;
        }
    }

    public sealed class Animator : Behaviour
    {
        const string BaseLayer = "Base Layer.";

        string m_State = "";
        int m_StateHash;
        float m_StateTime;
        float m_Speed = 1f;

        // no clips here: every state lasts one second
        const float StateLength = 1f;

        public float speed { get { return m_Speed; } set { m_Speed = value; } }
        public AnimatorUpdateMode updateMode { get; set; }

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

        void OnEnable()
        {
            m_StateTime = 0f;
        }

        void Update()
        {
            float dt = updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            m_StateTime += dt * m_Speed;
        }

        /// <summary>
        /// Any name is accepted and takes effect at once, and the layer argument is ignored. Unity
        /// warns about and ignores a state the controller lacks, and reports the new state only
        /// after the next update.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            string path = FullPath(stateName ?? "");
            int hash = StringToHash(path);
            if (hash != m_StateHash || !float.IsNegativeInfinity(normalizedTime))
                m_StateTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * StateLength;
            m_State = path;
            m_StateHash = hash;
        }

        /// <summary>
        /// One clock serves every layer, so layerIndex is ignored, and loop is always false here,
        /// whereas Unity reports the state's own clip.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimatorStateInfo info = new AnimatorStateInfo();
            info.m_FullPath = m_StateHash;
            info.m_ShortName = StringToHash(m_State.Substring(m_State.LastIndexOf('.') + 1));
            info.m_Length = StateLength;
            info.m_NormalizedTime = m_StateTime / StateLength;
            return info;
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
            wrapMode = clip.wrapMode;
        }

        public AnimationClip clip { get; private set; }
        public string name { get; set; }
        public float time { get; set; }
        public float speed { get; set; }
        public WrapMode wrapMode { get; set; }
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
        public WrapMode wrapMode { get; set; }

        AnimationState State(string name)
        {
            foreach (AnimationState s in states)
                if (s.name == name) return s;
            AnimationClip c = new AnimationClip();
            c.name = name;
            c.wrapMode = wrapMode;
            AnimationState state = new AnimationState(c);
            states.Add(state);
            return state;
        }

        /// <summary>
        /// An unknown name makes a blank clip here, so this indexer never gives null and Play
        /// always returns true; Unity gives null and false for a clip the component does not have.
        /// </summary>
        public AnimationState this[string name] { get { return State(name); } }

        public AnimationClip GetClip(string name) { return State(name).clip; }

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState s in states)
                    if (s.playing) return true;
                return false;
            }
        }

        public bool Play(string animation)
        {
            AnimationState target = State(animation);
            foreach (AnimationState s in states)
                if (s != target) s.playing = false;
            if (!target.playing) target.time = 0f;
            target.playing = true;
            return true;
        }

        public void Stop()
        {
            foreach (AnimationState s in states) { s.playing = false; s.time = 0f; }
        }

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
                    s.time = 0f;
                }
            }
        }

        public IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }
    }
}
