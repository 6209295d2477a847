using UnityEngine;
using System.Collections;

/// <summary>
/// What MoveAnimation, ScaleAnimation and RotateAnimation share: a tween of this object's transform along curve,
/// where a curve value is the rate from the start (0) to the end (1) of each one's own range.
/// </summary>
public abstract class CurveAnimation : MonoBehaviour
{
    // The default is what a newly added component gets; a prefab's own curve replaces it.
    public AnimationCurve curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    public bool playOnEnable;
    public bool loop;
    public bool aniFinished = false;

    public event MoveAnimation.EndAnimationDelegate OnEndAnimation;

    // the transform at this rate of the range
    protected abstract void Apply(float rate);

    void OnEnable()
    {
        if (!this.playOnEnable)
            return;

        // Started by name so that StopAnimation can stop it by name.
        StartCoroutine("Animation");
    }

    public void StartAnimation()
    {
        StartCoroutine("Animation");
    }

    public void StopAnimation()
    {
        StopCoroutine("Animation");

        // Stopping jumps to the curve's final value.
        Apply(curve.keys[curve.keys.Length - 1].value);
    }

    public void SetStart()
    {
        Apply(0f);
    }

    public IEnumerator Animation()
    {
        aniFinished = false;
        gameObject.SetActive(true);

        // The last curve key sets the length; the curve needs at least one key.
        float maxTime = curve.keys[curve.keys.Length - 1].time;
        float time = 0;

        while (true)
        {
            time += Time.deltaTime;

            if (time >= maxTime)
            {
                Apply(curve.keys[curve.keys.Length - 1].value);

                if (loop)
                    time = 0;
                else
                    break;
            }
            else
            {
                Apply(curve.Evaluate(time));
            }

            yield return new WaitForEndOfFrame();
        }

        // The end event and aniFinished are reached only without loop.
        if (OnEndAnimation != null)
            OnEndAnimation();

        aniFinished = true;
    }
}
