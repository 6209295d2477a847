/*
 * Counts a label's integer down from a start value to an end value at a constant rate over
 * duration seconds. Both Decrease overloads check the label and the duration, then start the same
 * NumberDown coroutine. One uses the inspector numbers and the other uses the numbers passed in.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DecreaseNumber : MonoBehaviour
{
    public UILabel intLabel;
    public int startNumber;
    public int endNumber;
    public float duration;

    bool aniPlaying;

    public void Decrease()
    {
        if (intLabel == null)
        {
            Debug.LogError("Need to choose Label to change");
            return;
        }

        if (duration <= 0)
        {
            Debug.LogError("Duration must be larger than zero");
            return;
        }

        StartCoroutine(NumberDown(this.startNumber, this.endNumber));
    }

    public void Decrease(int startNumber, int endNumber)
    {
        if (intLabel == null)
        {
            Debug.LogError("Need to choose Label to change");
            return;
        }

        if (duration <= 0)
        {
            Debug.LogError("Duration must be larger than zero");
            return;
        }

        StartCoroutine(NumberDown(startNumber, endNumber));
    }

    public IEnumerator NumberDown(int startNumber, int endNumber)
    {
        // The checks repeat here because NumberDown is public and may be started directly.
        if (intLabel == null)
        {
            Debug.LogError("Need to choose Label to change");
            yield break;
        }

        if (duration <= 0)
        {
            Debug.LogError("Duration must be larger than zero");
            yield break;
        }

        int totalAmount = startNumber - endNumber;
        intLabel.text = startNumber.ToString();
        
        float currentNumber = startNumber;
        bool isUpdate = true;

        while (isUpdate)
        {
            // Each step is a fixed share of the whole span per second. From 100 to 0 over 2
            // seconds, the value falls 50 per second, about 0.83 per frame at 60 frames per
            // second.
            float increaseNumber = totalAmount * Time.deltaTime / duration;

            currentNumber -= increaseNumber;

            // Clamping ends the run on the end value. If startNumber is not above endNumber, this
            // test already holds on the first frame, so the label jumps straight to endNumber.
            if (currentNumber <= endNumber)
            {
                currentNumber = endNumber;
                isUpdate = false;
            }

            // Flooring shows 99.2 as 99, so the label changes as soon as a whole number is
            // crossed.
            intLabel.text = Mathf.FloorToInt(currentNumber).ToString();

            yield return new WaitForEndOfFrame();
        }
    }
}
