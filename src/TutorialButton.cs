/*
 * Records a click; nothing here resets Clicked once it is true.
 */
using UnityEngine;

public class TutorialButton : MonoBehaviour
{
    public bool Clicked { get; private set; }

    void OnClick()
    {
        Clicked = true;
    }
}
