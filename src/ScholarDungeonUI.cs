/*
 * Controls a screen of selector panels. Choosing one moves the others away, plays the chosen
 * panel's selection animations, then shows the difficulty panel, and closing runs the reverse.
 * DifficulyOn marks whether the difficulty panel is up, and BlockButton is true while a transition
 * runs. Both CloseUI and the back action registered with UIFlow check BlockButton. Each phase
 * counts outstanding animations in a local counter that end callbacks decrement, waits for zero,
 * then unsubscribes.
 */
using System.Collections;
using UnityEngine;

public class ScholarDungeonUI : MonoBehaviour
{
    public ScholarSelector[] Selectors;
    public ScholarDifficultyUI difficulty;
    public GameObject closeBtn;
    public bool DifficulyOn;
    public bool BlockButton;

    /// <summary>
    /// The selector chosen in SetDifficulty, which CloseDifficultyAni later uses to play that
    /// selector's back animations.
    /// </summary>
    private int currIndex;

    private void Start()
    {
        for (int i = 0; i < Selectors.Length; i++)
        {
            Selectors[i].SetInfo(i, this);
        }
        closeBtn.SetActive(true);
    }

    /// <summary>
    /// Returns at once while the panel is already open, so repeated taps during or after opening
    /// are ignored.
    /// </summary>
    public IEnumerator SetDifficulty(int index, int[] stageList, string stageType)
    {
        if (DifficulyOn)
        {
            yield break;
        }
        DifficulyOn = true;
        // The back action closes the difficulty panel, but only once BlockButton is false, which
        // is after the opening transition ends.
        MonoSingleton<UIFlow>.GetInstance.RegisterAction(difficulty.gameObject, () => { CloseDifficulty(); }, () => !BlockButton);
        closeBtn.SetActive(false);
        currIndex = index;
        BlockButton = true;

        // The counter starts at one per non-selected selector, so with four selectors it is 3 and
        // each notSelectAni end takes off one. The wait relies on every started animation raising
        // OnEndAnimation.
        int aniFinished = Selectors.Length - 1;
        MoveAnimation.EndAnimationDelegate onAniFinish = () => { aniFinished--; };
        for (int i = 0; i < Selectors.Length; i++)
        {
            if (i != index)
            {
                Selectors[i].notSelectAni.OnEndAnimation += onAniFinish;
                Selectors[i].notSelectAni.StartAnimation();
            }
        }
        while (aniFinished != 0)
        {
            yield return null;
        }
        for (int i = 0; i < Selectors.Length; i++)
        {
            if (i != index)
            {
                Selectors[i].notSelectAni.OnEndAnimation -= onAniFinish;
            }
        }

        // The counter is back at zero here and gains one for each selection animation present.
        // With neither present, the wait below ends immediately.
        MoveAnimation.EndAnimationDelegate onSelectFinish = () => { aniFinished--; };
        if (Selectors[currIndex].selectAni1 != null)
        {
            aniFinished++;
            Selectors[currIndex].selectAni1.OnEndAnimation += onSelectFinish;
            StartCoroutine(Selectors[currIndex].selectAni1.Animation());
        }
        if (Selectors[currIndex].selectAni2 != null)
        {
            aniFinished++;
            Selectors[currIndex].selectAni2.OnEndAnimation += onSelectFinish;
            StartCoroutine(Selectors[currIndex].selectAni2.Animation());
        }
        while (aniFinished != 0)
        {
            yield return null;
        }
        // Removing the handlers stops them piling up on the same animations across repeated opens.
        if (Selectors[currIndex].selectAni1 != null)
        {
            Selectors[currIndex].selectAni1.OnEndAnimation -= onSelectFinish;
        }
        if (Selectors[currIndex].selectAni2 != null)
        {
            Selectors[currIndex].selectAni2.OnEndAnimation -= onSelectFinish;
        }

        // The difficulty panel is filled before it is shown, and buttons are unblocked only after
        // that.
        difficulty.SetDifficultyUI(stageList);
        difficulty.SetTitleAndDesc(stageType);
        difficulty.gameObject.SetActive(true);
        BlockButton = false;
    }

    public void CloseDifficulty()
    {
        StartCoroutine(CloseDifficultyAni());
    }

    /// <summary>
    /// Runs opening in reverse: the chosen selector's back animations play first, then the other
    /// selectors return. The difficulty panel is hidden before either step.
    /// </summary>
    private IEnumerator CloseDifficultyAni()
    {
        if (!DifficulyOn)
        {
            yield break;
        }
        BlockButton = true;
        MonoSingleton<UIFlow>.GetInstance.RegisterAction(difficulty.gameObject, () => { }, () => !BlockButton);
        difficulty.gameObject.SetActive(false);

        int aniFinished = 0;
        MoveAnimation.EndAnimationDelegate onSelectFinish = () => { aniFinished--; };
        if (Selectors[currIndex].selectBackAni1 != null)
        {
            aniFinished++;
            Selectors[currIndex].selectBackAni1.OnEndAnimation += onSelectFinish;
            StartCoroutine(Selectors[currIndex].selectBackAni1.Animation());
        }
        if (Selectors[currIndex].selectBackAni2 != null)
        {
            aniFinished++;
            Selectors[currIndex].selectBackAni2.OnEndAnimation += onSelectFinish;
            StartCoroutine(Selectors[currIndex].selectBackAni2.Animation());
        }
        while (aniFinished != 0)
        {
            yield return null;
        }
        if (Selectors[currIndex].selectBackAni1 != null)
        {
            Selectors[currIndex].selectBackAni1.OnEndAnimation -= onSelectFinish;
        }
        if (Selectors[currIndex].selectBackAni2 != null)
        {
            Selectors[currIndex].selectBackAni2.OnEndAnimation -= onSelectFinish;
        }

        // The counter is zero again and gains one per other selector just before that selector's
        // return animation starts.
        MoveAnimation.EndAnimationDelegate onAniFinish = () => { aniFinished--; };
        for (int i = 0; i < Selectors.Length; i++)
        {
            if (i != currIndex)
            {
                aniFinished++;
                Selectors[i].notSelectBack.OnEndAnimation += onAniFinish;
                Selectors[i].notSelectBack.StartAnimation();
            }
        }
        while (aniFinished != 0)
        {
            yield return null;
        }
        for (int i = 0; i < Selectors.Length; i++)
        {
            if (i != currIndex)
            {
                Selectors[i].notSelectBack.OnEndAnimation -= onAniFinish;
            }
        }

        DifficulyOn = false;
        closeBtn.SetActive(true);
        BlockButton = false;
        // Pops UIFlow once every selector is back in place and the close button is shown again.
        MonoSingleton<UIFlow>.GetInstance.Pop(false);
    }

    /// <summary>
    /// Does nothing during a transition; otherwise pops UIFlow to leave the screen.
    /// </summary>
    public void CloseUI()
    {
        if (BlockButton)
        {
            return;
        }
        MonoSingleton<UIFlow>.GetInstance.Pop(false);
    }
}
