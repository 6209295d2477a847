/*
 * Base for popups that play configurable NGUI tween animations on a target object. Awake adds
 * every start animation as a tweener. Close adds every end animation, attaches a completion
 * handler to whichever tweener finishes last, and that handler destroys the popup. When the popup
 * is destroyed, an optional callback fires so the next popup can be activated.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class BasePopup : MonoBehaviour
{
    public enum AnimType
    {
        POSITION,
        SCALE,
        ROTATE
    };

    [System.Serializable]
    public class PopupAnimation
    {
        public AnimType animType;
        public Vector3 from;
        public Vector3 to;
        public float delay;
        public float duration;
        public AnimationCurve curve;
        public bool ignoreTimeScale;
    }

    public GameObject animGO;

    public List<PopupAnimation> startAnim;
    public List<PopupAnimation> endAnim;

    /// <summary>
    /// Extra object owned by the popup; assigning a new one immediately destroys the previous one.
    /// </summary>
    GameObject _addon;

    public GameObject Addon
    {
        get
        {
            return _addon;
        }

        set
        {
            if (_addon != null)
                DestroyImmediate(_addon);

            _addon = value;
        }
    }

    public delegate void Callback();

    public delegate void NextActivatePopupCallback();
    /// <summary>
    /// Called from OnDestroy, so it fires however the popup goes away, whether through Close or
    /// through direct destruction.
    /// </summary>
    public NextActivatePopupCallback _onNextActivatePopup = null;

    protected virtual void Awake()
    {
        foreach (PopupAnimation anim in startAnim)
        {
            AddAnimation(anim);
        }
    }

    void OnDestroy()
    {
        if (_onNextActivatePopup != null)
        {
            _onNextActivatePopup();
        }
    }

    public void Close()
    {
        // With no end animations the popup is destroyed right away instead of waiting for a tween.
        if (endAnim.Count <= 0)
        {
            OnCompleteCloseAnimation();
            return;
        }

        UITweener lastTweener = null;

        foreach (PopupAnimation anim in endAnim)
        {
            float animTime = anim.delay + anim.duration;

            // Keeps the tweener with the latest end time, delay plus duration. For example,
            // entries ending at 0.4 and 0.5 seconds pick the 0.5 one. Because the comparison is
            // strict, on a tie the earlier entry is kept.
            if (lastTweener == null || ((lastTweener.delay + lastTweener.duration) < animTime))
            {
                lastTweener = AddAnimation(anim);
            }
            else
            {
                AddAnimation(anim);
            }
        }

        // Only the last-finishing tweener triggers destruction, so no end animation is cut short.
        EventDelegate.Add(lastTweener.onFinished, OnCompleteCloseAnimation);
    }

    protected virtual void OnCompleteCloseAnimation()
    {
        DestroyImmediate(this.gameObject);
    }
    
    /// <summary>
    /// Each call adds a new tween component to animGO rather than reusing an existing one.
    /// </summary>
    protected UITweener AddAnimation(PopupAnimation anim)
    {
        switch (anim.animType)
        {
            case AnimType.POSITION:
                return AddPositionAnimation(anim);
            case AnimType.SCALE:
                return AddScaleAnimation(anim);
            case AnimType.ROTATE:
                return AddRotateAnimation(anim);
            default:
                return null;
        }
    }

    protected UITweener AddPositionAnimation(PopupAnimation anim)
    {
        TweenPosition tweener = animGO.AddComponent<TweenPosition>();

        tweener.from = anim.from;
        tweener.to = anim.to;
        tweener.delay = anim.delay;
        tweener.duration = anim.duration;
        tweener.animationCurve = anim.curve;

        return tweener;
    }

    protected UITweener AddScaleAnimation(PopupAnimation anim)
    {
        TweenScale tweener = animGO.AddComponent<TweenScale>();

        tweener.from = anim.from;
        tweener.to = anim.to;
        tweener.delay = anim.delay;
        tweener.duration = anim.duration;
        tweener.animationCurve = anim.curve;

        return tweener;
    }

    protected UITweener AddRotateAnimation(PopupAnimation anim)
    {
        TweenRotation tweener = animGO.AddComponent<TweenRotation>();

        tweener.from = anim.from;
        tweener.to = anim.to;
        tweener.delay = anim.delay;
        tweener.duration = anim.duration;
        tweener.animationCurve = anim.curve;

        return tweener;
    }
}
