using UnityEngine;
using System.Collections;

/// <summary>
/// Tweens this object's local scale from minScale to maxScale along curve; curve values scale the
/// range.
/// </summary>
public class ScaleAnimation : MonoBehaviour
{
    // The default is what a newly added component gets; a prefab's own curve replaces it.
    public AnimationCurve curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    public Vector3 minScale = Vector3.one;
    public Vector3 maxScale = Vector3.one;

    public bool playOnEnable;
    public bool loop;
    public bool aniFinished = false;

    void OnEnable()
    {
        if (!this.playOnEnable)
            return;

        StartCoroutine("Animation");
    }

    public void StartAnimation()
    {
        StartCoroutine("Animation");
    }

    public void StopAnimation()
    {
        StopCoroutine("Animation");

        transform.localScale = minScale + (maxScale - minScale) * curve.keys[curve.keys.Length - 1].value;
    }

    public IEnumerator Animation()
    {
        aniFinished = false;
        gameObject.SetActive(true);

        float maxTime = curve.keys[curve.keys.Length - 1].time;
        float time = 0;

        while (true)
        {
            time += Time.deltaTime;

            if (time >= maxTime)
            {
                transform.localScale = minScale + (maxScale - minScale) * curve.keys[curve.keys.Length - 1].value;

                if (loop)
                    time = 0;
                else
                    break;
            }
            else
            {
                transform.localScale = minScale + (maxScale - minScale) * curve.Evaluate(time);
            }

            yield return new WaitForEndOfFrame();
        }

        aniFinished = true;
    }
}
