using UnityEngine;
using System.Collections;

/// <summary>
/// Exp bar that fills by a number of bars along curve. Each full bar wraps the bar to empty and
/// raises the shown level by one.
/// </summary>
public class ProgressAnimation : MonoBehaviour
{
    public UIProgressBar bar;
    public UILabel levelLabel;
    // The default is what a newly added component gets; a prefab's own curve replaces it.
    public AnimationCurve curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    float ratio;
    int level;

    public void Initialize(float ratio, int level)
    {
        this.ratio = ratio;
        this.level = level;
        Show(ratio, level);
    }

    void Show(float value, int lv)
    {
        bar.value = value;
        levelLabel.text = lv.ToString();
    }

    /// <summary>
    /// amount is in bars, e.g. 0.5 from 0.75 ends a level higher at 0.25. With toMax the bar ends
    /// full at the last level it reaches instead of wrapping to empty.
    /// </summary>
    public IEnumerator Animation(float amount, bool toMax)
    {
        float maxTime = curve.keys[curve.keys.Length - 1].time;
        float time = 0;
        float start = ratio;

        while (time < maxTime)
        {
            time += Time.deltaTime;
            if (time >= maxTime)
                break;

            float progress = start + amount * curve.Evaluate(time);
            int levels = Mathf.FloorToInt(progress);
            Show(progress - levels, level + levels);

            yield return new WaitForEndOfFrame();
        }

        float end = start + amount;
        if (toMax)
        {
            // The total then ends on a whole bar; rounding keeps float error from adding a level.
            level += Mathf.RoundToInt(end) - 1;
            ratio = 1f;
        }
        else
        {
            // A small margin keeps a sum like 0.9999999 from missing the level it reached.
            int levels = Mathf.FloorToInt(end + 0.0001f);
            level += levels;
            ratio = Mathf.Max(0f, end - levels);
        }
        Show(ratio, level);
    }
}
