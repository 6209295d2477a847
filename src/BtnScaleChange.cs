/*
 * Scales a transform along a curve while a press is held, then plays the curve backward on
 * release. A press sets pressing and starts the coroutine. Its first loop grows the scale until
 * release or the curve's last key, the second waits while the press is still held, and the third
 * walks time back to zero from wherever it stopped.
 */
using UnityEngine;
using System.Collections;

public class BtnScaleChange : MonoBehaviour
{
    public Transform defaultObj;
    public Vector3 minScale = Vector3.zero;
    public Vector3 maxScale = Vector3.one;
    public AnimationCurve curve;

    bool pressing;

    void OnPress(bool isPressed)
    {
        if (enabled)
        {
            if (isPressed)
            {
                pressing = true;
                StartCoroutine(Animation());
            }
            else
            {
                pressing = false;
            }
        }
    }

    /// <summary>
    /// Resets to unit scale whenever the component is disabled, whatever minScale and maxScale are.
    /// </summary>
    void OnDisable()
    {
        this.defaultObj.localScale = Vector3.one;
    }

    IEnumerator Animation()
    {
        float maxTime = curve.keys[curve.keys.Length - 1].time;
        float time = 0;
        Vector3 totalAmount = maxScale - minScale;
        
        while (pressing)
        {
            time += Time.deltaTime;

            Vector3 increasedScale = totalAmount * curve.Evaluate(time);
            Vector3 scale = minScale + increasedScale;

            if (time >= maxTime)
            {
                time = maxTime;
                increasedScale = totalAmount * curve.keys[curve.keys.Length - 1].value;
                defaultObj.localScale = minScale + increasedScale;
                break;
            }

            defaultObj.localScale = scale;

            yield return new WaitForEndOfFrame();
        }

        while (pressing)
        {
            yield return new WaitForEndOfFrame();
        }

        maxTime = time;
        totalAmount = maxScale - minScale;
        // The reverse pass starts from the time the grow pass reached. A release at 0.1 seconds on
        // a 0.3-second curve starts this loop at 0.1, so shrinking takes as long as growing did.
        while (true)
        {
            time -= Time.deltaTime;

            Vector3 increasedScale = totalAmount * curve.Evaluate(time);
            Vector3 scale = minScale + increasedScale;
            
            // Once time passes zero, the first key's value is applied, so the scale settles on the
            // curve's starting point.
            if (time <= 0)
            {
                increasedScale = totalAmount * curve.keys[0].value;
                defaultObj.localScale = minScale + increasedScale;
                break;
            }

            defaultObj.localScale = scale;

            yield return new WaitForEndOfFrame();
        }
    }
}
