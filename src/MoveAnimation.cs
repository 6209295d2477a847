using UnityEngine;
using System.Collections;

/// <summary>
/// Tweens this object's local position from minPos to maxPos along curve; curve values scale the
/// range.
/// </summary>
public class MoveAnimation : MonoBehaviour
{
    // The default is what a newly added component gets; a prefab's own curve replaces it.
    public AnimationCurve curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    public Vector3 minPos;
    public Vector3 maxPos;

    public bool playOnEnable;
    public bool loop;
    public bool aniFinished = false;

    public delegate void EndAnimationDelegate();
    public event EndAnimationDelegate OnEndAnimation;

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
        transform.localPosition = minPos + (maxPos - minPos) * curve.keys[curve.keys.Length - 1].value;
    }

    public void SetStart()
    {
        transform.localPosition = minPos;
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
                transform.localPosition = minPos + (maxPos - minPos) * curve.keys[curve.keys.Length - 1].value;

                if (loop)
                    time = 0;
                else
                    break;
            }
            else
            {
                transform.localPosition = minPos + (maxPos - minPos) * curve.Evaluate(time);
            }

            yield return new WaitForEndOfFrame();
        }

        // The end event and aniFinished are reached only without loop.
        if (OnEndAnimation != null)
            OnEndAnimation();

        aniFinished = true;
    }
}
