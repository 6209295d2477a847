/*
 * Animates an experience bar in which every 100 points is one level. Init places the bar and the
 * level text. AddPoint starts a coroutine that fills the bar over progressDuration, wrapping past
 * 100 and raising the level text by the number of wraps. currentPoint is the state shared between
 * Init and each run.
 */
using UnityEngine;
using System.Collections;
using DarkTonic.MasterAudio;

public class ExpUpAni : MonoBehaviour
{
    public UIProgressBar progressBarUI;
    public UILabel levelLabel;
    public UILabel pointLabelUI;

    public float progressDuration;
    public float initHeight;
    public float maxHeight;
    public float textDuration;

    public string soundSourceName;

    private float currentPoint = 0;
    public GameObject LvupObj;

    WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();

    public void Init(int exp, int level)
    {
        this.currentPoint = exp;
        this.LvupObj.SetActive(false);
        // Dividing the float currentPoint by 100 maps points onto the bar's 0–1 range, so 40
        // points shows a bar at 0.4.
        this.progressBarUI.value = this.currentPoint / 100;
        if(levelLabel != null)
            levelLabel.text = level.ToString();
    }

    public void AddPoint(int _addPoint, int level)
    {
        StartCoroutine(StartPotintUp(_addPoint, level));
    }

    public IEnumerator StartPotintUp(int addPoint, int level)
    {
        // Whole levels left over from earlier runs are dropped before adding, so only the
        // remainder counts toward this run.
        this.currentPoint = currentPoint % 100;
        

        if (this.progressDuration <= 0)
        {
            Debug.LogError("Duration must be larger than zero");
            yield break;
        }

        float resultPoint = currentPoint + addPoint;
        // This always equals addPoint. An addPoint of zero or below meets the end test on the
        // first frame and lands on resultPoint.
        float totalAmount = resultPoint - this.currentPoint;

        if (!string.IsNullOrEmpty(this.soundSourceName))
        {
            MasterAudio.PlaySoundAndForget(soundSourceName);
        }

        bool isUadate = true;
        bool isLevelUpSoundPlayed = false;

        while (isUadate)
        {
            float increasePoint = totalAmount * Time.deltaTime / this.progressDuration;

            this.currentPoint += increasePoint;

            if (this.currentPoint >= resultPoint)
            {
                this.currentPoint = resultPoint;
                isUadate = false;
            }

            // Starting at 80 and adding 50 ends at 130. The bar then shows 0.3, levelup is 1, the
            // label reads level plus 1, and LvupObj turns on.
            float percentage =  this.currentPoint % 100;
            int levelup = Mathf.FloorToInt(this.currentPoint / 100);

            this.progressBarUI.value = percentage / 100;
            if (levelup >= 1)
            {
                this.LvupObj.SetActive(true);
                // The level-up sound plays once when the threshold is passed.
                if (!isLevelUpSoundPlayed)
                {
                    isLevelUpSoundPlayed = true;
                    MasterAudio.PlaySoundAndForget("Sound_level_up");
                }
            }
				
            if (levelLabel != null)
                this.levelLabel.text = (level + levelup).ToString();

            yield return waitForEndOfFrame;
        }
    }
}
