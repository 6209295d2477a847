// Stand-in for SmoothMoves' BoneAnimation (the customised build with public m-prefixed fields) and its
// AnimationStateSM: no bones are posed, but each clip has a frame clock. A clip's state wraps the legacy
// UnityEngine.AnimationState of the same name on `mAnimation` (its length and frame rate come from that clip; a clip
// unknown there is a blank one of 1 s at 30 fps), so `mAnimation[name].time` and the SmoothMoves state agree.
// The playing clip advances in Update by deltaTime * speed until something sets `time` by hand (as the battle
// visuals do each LateUpdate); from then on whoever drives it owns the clock. frameInt is floor(time * frameRate),
// wrapped for looping clips and held on the last frame otherwise; a non-looping clip's time stops at its length.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SmoothMoves
{
    public class BoneSource
    {
        public string boneName;
        public Transform boneTransform;
    }

    public class AnimationStateSM
    {
        internal BoneAnimation owner;
        internal Animation source;
        internal string name;

        public AnimationState _realAnimationState;

        internal float rawTime
        {
            get { return _realAnimationState.time; }
            set { _realAnimationState.time = value; }
        }

        public float time
        {
            get { return rawTime; }
            set { rawTime = value; owner.handDriven = true; }
        }

        public float length { get { return _realAnimationState.length; } }

        public float normalizedTime
        {
            get { float l = length; return l > 0f ? rawTime / l : 0f; }
            set { time = value * length; }
        }

        public float speed
        {
            get { return _realAnimationState.speed; }
            set { _realAnimationState.speed = value; }
        }

        public WrapMode wrapMode
        {
            get { return _realAnimationState.wrapMode; }
            set { _realAnimationState.wrapMode = value; }
        }

        internal bool Loops
        {
            get
            {
                WrapMode m = wrapMode == WrapMode.Default ? source.wrapMode : wrapMode;
                return m == WrapMode.Loop || m == WrapMode.PingPong;
            }
        }

        float frameRate
        {
            get { float r = _realAnimationState.clip.frameRate; return r > 0f ? r : 30f; }
        }

        public int totalFrames
        {
            get { return Math.Max(1, Mathf.RoundToInt(length * frameRate)); }
        }

        public int frameInt
        {
            get
            {
                int total = totalFrames;
                int f = Mathf.FloorToInt(rawTime * frameRate + 0.0001f);
                if (Loops) return ((f % total) + total) % total;
                return Mathf.Clamp(f, 0, total - 1);
            }
        }
    }

    public class BoneAnimation : MonoBehaviour
    {
        public AnimationClip clip;
        public Animation mAnimation;
        public AnimationStateSM[] mAnimationStates = new AnimationStateSM[0];
        public BoneSource[] mBoneSource = new BoneSource[0];
        public Color mMeshColor = Color.white;
        public bool updateColors;

        [NonSerialized] internal bool handDriven;
        [NonSerialized] AnimationStateSM playing;
        [NonSerialized] Material[] originalMaterials;

        // the states belong to this instance and to the current mAnimation (a copied or re-pointed one is rebuilt)
        void EnsureStates()
        {
            if (mAnimation == null)
            {
                mAnimation = GetComponent<Animation>();
                if (mAnimation == null) mAnimation = gameObject.AddComponent<Animation>();
            }
            if (mAnimationStates == null) mAnimationStates = new AnimationStateSM[0];
            for (int i = 0; i < mAnimationStates.Length; i++)
            {
                AnimationStateSM s = mAnimationStates[i];
                if (s != null && s.owner == this && s.source == mAnimation) continue;
                mAnimationStates[i] = MakeState(s != null ? s.name : null);
            }
        }

        AnimationStateSM MakeState(string clipName)
        {
            if (string.IsNullOrEmpty(clipName)) return null;
            return new AnimationStateSM { owner = this, source = mAnimation, name = clipName, _realAnimationState = mAnimation[clipName] };
        }

        public int GetAnimationClipIndex(string clipName)
        {
            if (string.IsNullOrEmpty(clipName)) return -1;
            EnsureStates();
            for (int i = 0; i < mAnimationStates.Length; i++)
                if (mAnimationStates[i] != null && mAnimationStates[i].name == clipName) return i;
            Array.Resize(ref mAnimationStates, mAnimationStates.Length + 1);
            mAnimationStates[mAnimationStates.Length - 1] = MakeState(clipName);
            return mAnimationStates.Length - 1;
        }

        public void Play()
        {
            if (clip != null) Play(GetAnimationClipIndex(clip.name));
            else if (mAnimationStates != null && mAnimationStates.Length > 0) Play(0);
        }

        public void Play(int clipIndex)
        {
            EnsureStates();
            if (clipIndex < 0 || clipIndex >= mAnimationStates.Length || mAnimationStates[clipIndex] == null) return;
            AnimationStateSM s = mAnimationStates[clipIndex];
            if (s != playing) s.rawTime = 0f;
            playing = s;
            clip = s._realAnimationState.clip;
        }

        public void Rewind()
        {
            if (playing != null) playing.rawTime = 0f;
        }

        // nothing to pose here: the clock alone is the animation's result
        public void Sample() { }

        void Update()
        {
            if (handDriven || playing == null || playing.owner != this) return;
            float t = playing.rawTime + Time.deltaTime * playing.speed;
            if (!playing.Loops && t > playing.length) t = playing.length;
            playing.rawTime = t;
        }

        public void SwapMaterial(Material fromMaterial, Material toMaterial)
        {
            Renderer r = GetComponent<Renderer>();
            if (r == null) return;
            Material[] mats = r.sharedMaterials;
            if (originalMaterials == null) originalMaterials = (Material[])mats.Clone();
            for (int i = 0; i < mats.Length; i++)
                if (mats[i] == fromMaterial) mats[i] = toMaterial;
            r.sharedMaterials = mats;
        }

        public void RestoreOriginalMaterials()
        {
            if (originalMaterials == null) return;
            Renderer r = GetComponent<Renderer>();
            if (r != null) r.sharedMaterials = originalMaterials;
            originalMaterials = null;
        }
    }
}
