/*
 * Swaps which GameObjects are shown while a button is pressed. A press activates every target
 * object and, when changeToTarget is set, also hides the default objects; the release reverses
 * both.
 */
using UnityEngine;

public class BtnSpriteOn : MonoBehaviour
{
    public bool changeToTarget;
    public GameObject[] defaultObj;
    public GameObject[] targetObjs;

    void OnPress(bool isPressed)
    {
        if(enabled)
        {
            if(isPressed)
            {
                // Without changeToTarget, the targets are only laid over the defaults, which stay
                // active the whole time.
                if (changeToTarget)
                {
                    for (int i = 0; i < defaultObj.Length; i++)
                    {
                        defaultObj[i].SetActive(false);
                    }
                }
                for (int i = 0; i < targetObjs.Length; i++)
                {
                    targetObjs[i].SetActive(true);
                }
            }
            else
            {
                if (changeToTarget)
                {
                    for (int i = 0; i < defaultObj.Length; i++)
                    {
                        defaultObj[i].SetActive(true);
                    }
                }
                for (int i = 0; i < targetObjs.Length; i++)
                {
                    targetObjs[i].SetActive(false);
                }
            }
        }
    }
}
