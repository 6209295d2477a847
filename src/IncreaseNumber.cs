using UnityEngine;
using System.Collections;

/// <summary>
/// Counts a label up from start to end over duration seconds. Mirror of DecreaseNumber.
/// </summary>
public class IncreaseNumber : MonoBehaviour
{
    public UILabel intLabel;
    public float duration = 1f;

    public void Increase(int startNumber, int endNumber)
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

        StartCoroutine(NumberUp(startNumber, endNumber));
    }

    public IEnumerator NumberUp(int startNumber, int endNumber)
    {
        // The step per frame is proportional; e.g. 40 to 100 over 2 s at 0.5 s frames adds 15 per
        // frame.
        int totalAmount = endNumber - startNumber;
        intLabel.text = startNumber.ToString();

        float currentNumber = startNumber;
        bool isUpdate = true;

        while (isUpdate)
        {
            currentNumber += totalAmount * Time.deltaTime / duration;

            if (currentNumber >= endNumber)
            {
                currentNumber = endNumber;
                isUpdate = false;
            }

            // Flooring shows the lower integer while counting up.
            intLabel.text = Mathf.FloorToInt(currentNumber).ToString();

            yield return new WaitForEndOfFrame();
        }
    }
}
