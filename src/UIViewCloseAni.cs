using UnityEngine;

/// <summary>
/// Plays a view's closing tweens. Play returns how long the longest one runs, so the caller can
/// wait that long before it hides the view.
/// </summary>
public class UIViewCloseAni : MonoBehaviour
{
    public UITweener[] tweens = new UITweener[0];

    public float Play()
    {
        float length = 0f;

        for (int i = 0; i < tweens.Length; i++)
        {
            tweens[i].Play();
            length = Mathf.Max(length, tweens[i].delay + tweens[i].duration);
        }

        return length;
    }
}
