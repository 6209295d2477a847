using UnityEngine;
using System.Collections;

/// <summary>
/// Tweens a sprite's fill amount from minFill to maxFill along curve.
/// </summary>
public class FillAnimation : MonoBehaviour
{
    public UISprite targetObj;
    // The default is what a newly added component gets; a prefab's own curve replaces it.
    public AnimationCurve curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    public float minFill = 0f;
    public float maxFill = 1f;

    public void StopAnimation()
    {
        StopCoroutine("Animation");

        // The fills run one after another, so stopping empties them again for the next run.
        targetObj.fillAmount = minFill;
    }

    public IEnumerator Animation()
    {
        targetObj.gameObject.SetActive(true);

        float maxTime = curve.keys[curve.keys.Length - 1].time;
        float time = 0;

        while (time < maxTime)
        {
            time += Time.deltaTime;

            targetObj.fillAmount = minFill + (maxFill - minFill) * curve.Evaluate(time);

            yield return new WaitForEndOfFrame();
        }
    }
}
