using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Shows the time left until the next stamina or skill point refill, read each frame from the
/// SJTimer countdown of that key.
/// </summary>
public class SkillPointTimer : MonoBehaviour
{
    public UILabel timerLabel;

    SJTimer.Timers key;

    public void StartTimer(SJTimer.Timers key)
    {
        this.key = key;

        StopCoroutine("UpdateTimer");
        StartCoroutine("UpdateTimer");
    }

    IEnumerator UpdateTimer()
    {
        SJTimer timer = MonoSingletonWithCreate<SJTimer>.GetInstance;

        while (true)
        {
            double remain;
            // With no running countdown the label keeps its last text.
            if (timer.timeElapse.TryGetValue(key, out remain))
            {
                TimeSpan left = TimeSpan.FromSeconds(Math.Ceiling(Math.Max(0, remain)));
                timerLabel.text = string.Format("{0:D2}:{1:D2}", (int)left.TotalMinutes, left.Seconds);
            }

            yield return null;
        }
    }
}
