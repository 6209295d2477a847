/*
 * Fades a widget's alpha between two 0–255 bounds along an AnimationCurve, one coroutine step per
 * frame. The curve's value at the elapsed time scales the span between minAlpha and maxAlpha, and
 * a pass ends at the curve's last key unless loop restarts it. The coroutine is started and
 * stopped by its string name so that the name-based stop can halt it. OnEndAnimation fires, and
 * aniFinished turns true, only when a non-looping pass completes.
 */
using UnityEngine;
using System.Collections;

public class AlphaAnimation : MonoBehaviour
{
    public UIWidget targetObj;
    public AnimationCurve curve;
    public int minAlpha;
    public int maxAlpha = 255;

    public bool playOnEnable;
    public bool loop;
    public bool aniFinished = false;

    public delegate void EndAnimationDelegate();
    public event EndAnimationDelegate OnEndAnimation;

    void OnEnable()
    {
        if (!this.playOnEnable)
            return;

        if (targetObj == null)
        {
            Debug.Log("Set target sprite to change alpha");
            return;
        }

        // With both bounds at zero or below, every frame would write an alpha of zero or less, so
        // autoplay is skipped.
        if (minAlpha <= 0 && maxAlpha <= 0)
        {
            Debug.Log("This will never Show Up");
            return;
        }

        StartCoroutine("Animation");
    }

    public void StartAnimation()
    {
        StartCoroutine("Animation");
    }

    public void StopAnimation()
    {
        StopCoroutine("Animation");
        
        // Jumps straight to the alpha of the curve's last key, which is the same value a finished
        // pass ends on.
        targetObj.alpha = ((float)minAlpha / 255f) + (((float)maxAlpha - (float)minAlpha) / 255f * curve.keys[curve.keys.Length - 1].value);
    }

    public void SetStart()
    {
        targetObj.alpha = (float)minAlpha / 255f;
    }

    public IEnumerator Animation()
    {
        aniFinished = false;
        targetObj.gameObject.SetActive(true);

        // The time of the last key marks the length of one pass.
        float maxTime = curve.keys[curve.keys.Length-1].time;
        float time = 0;
        // The bounds map to a 0–1 alpha. With minAlpha 51 and maxAlpha 255, baseAlpha is 0.2 and
        // totalAmount is 0.8, so a curve value of 0.5 gives an alpha of 0.6.
        float totalAmount = ((float)maxAlpha - (float)minAlpha) / 255f;
        float baseAlpha = (float)minAlpha / 255f;

        while (true)
        {
            time += Time.deltaTime;

            float increasedAlpha = totalAmount * curve.Evaluate(time);
            float alpha = baseAlpha + increasedAlpha;

            if(time >= maxTime)
            {
                increasedAlpha = totalAmount * curve.keys[curve.keys.Length - 1].value;
                targetObj.alpha = baseAlpha + increasedAlpha;

                // Looping sets time back to zero to restart the pass. Otherwise the loop exits
                // right after writing the last key's value, and that exit is the only path to the
                // end event below.
                if (loop)
                    time = 0;
                else
                    break;
            }

            targetObj.alpha = alpha;

            yield return new WaitForEndOfFrame();
        }

        if (OnEndAnimation != null)
            OnEndAnimation();

        aniFinished = true;
    }
}
