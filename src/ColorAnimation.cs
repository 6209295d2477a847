/*
 * Blends a widget's color from preColor toward nextColor along an AnimationCurve, one coroutine
 * step per frame. Each RGBA channel moves by its own difference times the curve value at the
 * elapsed time. A pass ends at the curve's last key unless loop restarts it. The coroutine is
 * started and stopped by its string name so that StopAnimation can halt it.
 */
using UnityEngine;
using System.Collections;

public class ColorAnimation : MonoBehaviour
{
    public UIWidget targetObj;
    public AnimationCurve curve;
    public Color preColor;
    public Color nextColor;

    public bool playOnEnable;
    public bool loop;

    void OnEnable()
    {
        if (!this.playOnEnable)
            return;

        if (targetObj == null)
        {
            Debug.Log("Set target sprite to change color");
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

        // Stopping snaps to nextColor itself rather than to the curve's end value; the two differ
        // when the last key's value is not 1.
        targetObj.color = nextColor;
    }

    public IEnumerator Animation()
    {
        targetObj.gameObject.SetActive(true);

        float maxTime = curve.keys[curve.keys.Length - 1].time;
        float time = 0;
        // With preColor black and nextColor white, the r, g and b differences are each 1, so a
        // curve value of 0.25 gives a grey of 0.25 on each channel.
        float totalAmount_r = nextColor.r - preColor.r;
        float totalAmount_g = nextColor.g - preColor.g;
        float totalAmount_b = nextColor.b - preColor.b;
        float totalAmount_a = nextColor.a - preColor.a;

        while (true)
        {
            time += Time.deltaTime;

            float increased_r = totalAmount_r * curve.Evaluate(time);
            float increased_g = totalAmount_g * curve.Evaluate(time);
            float increased_b = totalAmount_b * curve.Evaluate(time);
            float increased_a = totalAmount_a * curve.Evaluate(time);
            Color color = new Color(preColor.r + increased_r, preColor.g + increased_g, preColor.b + increased_b, preColor.a + increased_a);

            if (time >= maxTime)
            {
                targetObj.color = new Color(preColor.r + (totalAmount_r * curve.Evaluate(maxTime)),
                    preColor.g + (totalAmount_g * curve.Evaluate(maxTime)),
                    preColor.b + (totalAmount_b * curve.Evaluate(maxTime)),
                    preColor.a + (totalAmount_a * curve.Evaluate(maxTime)));
                // Looping restarts time at zero. Otherwise the coroutine exits after writing the
                // end-of-curve color, so the widget stays on that color.
                if (loop)
                    time = 0;
                else
                    break;
            }

            targetObj.color = color;

            yield return new WaitForEndOfFrame();
        }
    }
}
