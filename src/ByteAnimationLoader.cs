/*
 * Animates sprites on a GameObject whose Animator only picks the state, by swapping sprites from
 * per-clip keyframe metadata. Load gets AnimatorMetaData from ByteAnimationPool's instance and
 * builds one SpriteTextureReplacement per clip, each holding one binding per target path. Play
 * starts AniUpdator. AniUpdator restarts the Animator in "Base Layer.Idle" and matches the
 * reported state's full path hash to a replacement. Each frame it applies the keyframe for the
 * elapsed time, which is advanced by the controller's delta. Load must have built Replacements
 * before Play; otherwise Play only logs an error.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Debug = UnityEngine.Debug;


[Serializable]
public class AnimatorMetaData
{
    public string AnimatorName;

    public List<ClipMetaData> Clips;
}

[Serializable]
public class ClipMetaData
{
    public string Name;

    public string State;

    public List<BindingMetaData> Bindings;

    public bool IsLoop;

}

[Serializable]
public class BindingMetaData
{
    public string BindingType;

    public string Path;

    public List<ByteTextureAnimationKeyMetaData> Frames;

    public string GetAssembly()
    {
        // Returns the text before the last dot, so "UnityEngine.SpriteRenderer" gives
        // "UnityEngine"; a type with no dot makes LastIndexOf return -1 and Substring throw
        // ArgumentOutOfRangeException.
        return BindingType.Substring(0, BindingType.LastIndexOf('.'));
    }
}

[Serializable]
public class ByteTextureAnimationKeyMetaData
{
    public float Time;
    public string SpriteName;

    /// <summary>
    /// Set only through SetSprite; until then GetSprite returns null, and a binding playing this
    /// key assigns null to its renderer.
    /// </summary>
    protected Sprite Sprite;
    public int Idx;

    public void SetSprite(Sprite spr)
    {
        Sprite = spr;
    }

    public Sprite GetSprite()
    {
        return Sprite;
    }
}

public class ByteAnimationLoader : MonoBehaviour
{
    [Serializable]
    public class SpriteTextureReplacement
    {
        public string Clip;
        /// <summary>
        /// Compared against AnimatorStateInfo.fullPathHash in GetCurrent, so State must be the full
        /// path such as "Base Layer.Idle", not the bare state name.
        /// </summary>
        public int StateHash;
        public List<SpriteTextureReplacementBinding> Targets;
        /// <summary>
        /// The latest last-key time over all bindings, e.g. bindings ending at 0.5 and 0.8 give
        /// 0.8; it stays 0 when the clip has no bindings.
        /// </summary>
        public float Length;

        protected SpriteTextureReplacement()
        {
        }

        public SpriteTextureReplacement(GameObject go, ClipMetaData data)
        {
            Clip = data.Name;
            StateHash = Animator.StringToHash(data.State);

            Targets = new List<SpriteTextureReplacementBinding>();
            for (int i = 0; i < data.Bindings.Count; i++)
            {
                var binding = data.Bindings[i];
                var target = new SpriteTextureReplacementBinding(go, binding);
                Targets.Add(target);
            }

            Length = 0;
            for (int i = 0; i < Targets.Count; i++)
            {
                Length = Mathf.Max(Length, Targets[i].Length);
            }
        }

        /// <summary>
        /// Each binding picks its own key from the same elapsed time, so bindings with different
        /// key spacing stay in step.
        /// </summary>
        public void Play(float elapsed)
        {
            for (int i = 0; i < Targets.Count; i++)
            {
                Targets[i].Play(elapsed);
            }
        }

        public void Finish()
        {
            for (int i = 0; i < Targets.Count; i++)
            {
                Targets[i].Finish();
            }
        }
    }

    [Serializable]
    public class SpriteTextureReplacementBinding
    {
        public string Path;

        public ByteTextureLoader.LoaderTarget Target;

        public List<ByteTextureAnimationKeyMetaData> Frames;

        public float Length;

        protected SpriteTextureReplacementBinding()
        {
        }

        /// <summary>
        /// An empty path uses the ByteTextureLoader target on the same object and throws if that
        /// component is absent. Otherwise the target is found by transform.Find relative to go, and
        /// only binding types containing ".SpriteRenderer" get one; other types leave Target null.
        /// </summary>
        public SpriteTextureReplacementBinding(GameObject go, BindingMetaData data)
        {
            Path = data.Path;
            if (string.IsNullOrEmpty(Path))
            {
                var loader = go.GetComponent<ByteTextureLoader>();
                Target = loader.Target;
            }
            else if (data.BindingType.IndexOf(".SpriteRenderer") != -1)
            {
                var spr = go.transform.Find(data.Path).gameObject.GetComponent<SpriteRenderer>();
                var target = new ByteTextureLoader.LoaderTarget(spr);
                Target = target;
            }
            Frames = data.Frames;

            if (Frames.Count > 0)
            {
                // Frames are read as ascending in time: Length is the last frame's time, and
                // getKeyData's FindLast likewise depends on that order.
                Length = data.Frames[Frames.Count - 1].Time;
            }
            else
            {
                // The tag of the ByteAnimationLoader on the same object fills {1} and the binding
                // path fills {0}.
                Debug.LogErrorFormat("{1} - {0} has no frame", data.Path,
                    go.GetComponent<ByteAnimationLoader>().AnimatorTag);
                Length = 0;
            }
        }

        private ByteTextureAnimationKeyMetaData getKeyData(float elapsed)
        {
            // With keys at 0, 0.1 and 0.2, elapsed 0.15 returns the 0.1 key; an elapsed before the
            // first key returns null, and Play then leaves the sprite unchanged.
            return Frames.FindLast((f) => f.Time <= elapsed);
        }

        /// <summary>
        /// Remembers the applied key so the sprite is reassigned only when the key changes; Finish
        /// resets it so the next run applies its first key again.
        /// </summary>
        private ByteTextureAnimationKeyMetaData LastKey;

        public void Play(float elapsed)
        {
            var key = getKeyData(elapsed);

            if (key != null && key != LastKey)
            {
                Target.Sprite = key.GetSprite();
                LastKey = key;
            }
        }

        public void Finish()
        {
            // Clears the sprite instead of restoring one.
            Target.Sprite = null;
            LastKey = null;
        }
    }

    public string AnimatorTag;

    /// <summary>
    /// The Animator on this GameObject, fetched lazily by CreateTarget; Load does nothing while it
    /// is missing.
    /// </summary>
    private Animator Target;

    /// <summary>
    /// OnEnable reloads only when this is null, has no clips or has an empty animator name, so
    /// filled data is kept across re-enables.
    /// </summary>
    public AnimatorMetaData Data;

    public TextAsset MetaData;

    public ByteTextureStructure[] ByteTextures;

    public bool AutoLoad = true;

    /// <summary>
    /// One entry per clip in clip order; null until LoadAnimator has run.
    /// </summary>
    private List<SpriteTextureReplacement> Replacements;

    private SpriteTextureReplacement Current;

    /// <summary>
    /// Kept so a new Play can stop the running updater, leaving only one coroutine driving Current.
    /// </summary>
    private Coroutine aniUpdatorRoutine;

    void OnEnable()
    {
        Current = null;
        if (Data == null || Data.Clips.Count == 0 || string.IsNullOrEmpty(Data.AnimatorName))
            Load();
    }

    /// <summary>
    /// Finishing the current replacement clears its sprites before the reference is dropped, which
    /// also makes a running AniUpdator exit on its next step.
    /// </summary>
    void OnDisable()
    {
        if (Current != null)
        {
            Current.Finish();
        }

        Current = null;
    }

    private void CreateTarget()
    {
        if (Target == null)
        {
            Target = gameObject.GetComponent<Animator>();
        }
    }


    public void Load()
    {
        CreateTarget();
        if (Target != null)
            StartCoroutine(LoadAnimator());
    }


    /// <summary>
    /// Has no yield return, so StartCoroutine runs it to completion before Load returns. The
    /// Animator is off while replacements are built and back on afterwards; a missing pool instance
    /// exits before the Animator is touched.
    /// </summary>
    IEnumerator LoadAnimator()
    {
        if (ByteAnimationPool.GetInstance == null)
        {
            yield break;
        }

        Target.enabled = false;

        Data = ByteAnimationPool.GetInstance.GetAnimationData(this);


        Replacements = new List<SpriteTextureReplacement>();
        for (int i = 0; i < Data.Clips.Count;)
        {
            var clip = Data.Clips[i];

            Replacements.Add(new SpriteTextureReplacement(gameObject, clip));

            ++i;
        }

        Target.enabled = true;
    }

    private float getCurrentTime(Animator animator)
    {
        // Real time since startup for an Animator in unscaled-time mode, scaled game time
        // otherwise.
        if (Target.updateMode == AnimatorUpdateMode.UnscaledTime)
        {
            return Time.realtimeSinceStartup;
        }
        else
        {
            return Time.time;
        }
    }

    private CharacterFxController Controller;

    private bool AutoDestroy;

    private bool IgnoreDeltaModifier;

    /// <summary>
    /// The Animator is turned off here and turned back on by AniUpdator's first step.
    /// </summary>
    public void Play(CharacterFxController controller, bool ignoreDeltaModifier, bool autoDestroy)
    {
        Controller = controller;
        AutoDestroy = autoDestroy;
        IgnoreDeltaModifier = ignoreDeltaModifier;

        Target.enabled = false;

        if (Replacements != null)
        {
            if (aniUpdatorRoutine != null)
                StopCoroutine(aniUpdatorRoutine);
            aniUpdatorRoutine = StartCoroutine(AniUpdator());
        }
        else
        {
            Debug.LogErrorFormat("{0} has no replacements", AnimatorTag);
        }
    }

    IEnumerator AniUpdator()
    {
        if (Target == null)
        {
            yield break;
        }

        // Enabling and then waiting a frame lets the Animator run before Play. The next wait lets
        // the state info report the restarted state rather than the previous one.
        Target.enabled = true;
        yield return null;

        Target.Play("Base Layer.Idle", -1, 0);
        yield return null;

        var info = Target.GetCurrentAnimatorStateInfo(0);
        // Current is the replacement whose State matches the state the Animator reports after that
        // frame; when no clip matches, the coroutine ends without touching any sprite.
        Current = GetCurrent();

        if (Data == null || Current == null)
        {
            yield break;
        }

        var clip = Data.Clips.Find(c => c.Name == Current.Clip);

        // The longer of the Animator state length and the keyframe length; e.g. 1.0 and 1.2 give
        // 1.2. A zero duration skips the loop and goes straight to Finish.
        float duration = Mathf.Max(info.length, Current.Length);
        if (duration == 0)
            AutoDestroy = false;

        var elapsed = 0f;
        while (elapsed < duration)
        {
            if (Current == null)
            {
                yield break;
            }
            Current.Play(elapsed);
            if (Controller == null)
            {
                yield break;
            }
            // Time advances by the controller's delta rather than Unity time; a null controller
            // ends the run without Finish, so the last sprite stays.
            elapsed += Controller.GetLastDelta(IgnoreDeltaModifier);
            // A looping state wraps elapsed to 0 once it reaches duration, so the loop only ends
            // when Current is cleared, the controller goes null or Play restarts it. With duration
            // 1.0, 0.98 + 0.05 becomes 0 and the overshoot is dropped.
            if (!AutoDestroy && info.loop)
            {
                if (elapsed >= duration)
                    elapsed = 0;
            }
            yield return null;
        }

        if (Current != null)
        {
            Current.Finish();
        }
    }

    /// <summary>
    /// Matches the layer 0 state's full path hash against each StateHash and returns the first
    /// match or null; Replacements must already exist.
    /// </summary>
    public SpriteTextureReplacement GetCurrent()
    {
        var info = Target.GetCurrentAnimatorStateInfo(0);
        return Replacements.Find(r => r.StateHash == info.fullPathHash);
    }
}
