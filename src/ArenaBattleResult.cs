/*
 * Shows the arena result panel after a battle. OnArenaWin and OnArenaLose both write the server's
 * new rating into PlayerContext, work out the change from the rating held before, read the medal
 * totals, fill the labels through SetArena, and differ only in which of the victory or lose panels
 * is visible. The next button then runs CloseUI and PopDecksettingUI in that order. CloseUI fires
 * the stored finish callback and swaps the battle root out for the UI root.
 */
using UnityEngine;
using TELRIVIO;
using LitJson;
using DarkTonic.MasterAudio;
using System;
using System.Collections.Generic;

public class ArenaBattleResult : MonoBehaviour {

    [SerializeField]
    private GameObject arenaVictory;
    [SerializeField]
    private GameObject arenaLose;

    [SerializeField]
    private UITexture illust;
    [SerializeField]
    private UILabel aname;
    [SerializeField]
    private UILabel rating;
    [SerializeField]
    private UILabel ratingUp;
    [SerializeField]
    private UILabel ratingDown;
    [SerializeField]
    private UILabel medal;
    [SerializeField]
    private UILabel acquiredMedal;
    [SerializeField]
    private UIButton nextBtn;

    /// <summary>
    /// Set by OnArenaWin or OnArenaLose. CloseUI invokes it when the player leaves, and only if it
    /// is not null.
    /// </summary>
    private Action mOnResultFinish;

    public void OnArenaLose(JsonData data, Action onResultFinish)
    {
        gameObject.SetActive(true);
        mOnResultFinish = onResultFinish;

        //rating
        int preRating = MonoSingletonWithCreate<PlayerContext>.GetInstance.rating;
        MonoSingletonWithCreate<PlayerContext>.GetInstance.rating = (int)ExJsonData.GetField(data, "rating");
        int currRating = MonoSingletonWithCreate<PlayerContext>.GetInstance.rating;
        int diffRating = MonoSingletonWithCreate<PlayerContext>.GetInstance.rating - preRating;

        //medal
        int currMedal = (int)ExJsonData.GetField(ExJsonData.GetField(data, "current"), "medal");
        int diffMedal = (int)ExJsonData.GetField(ExJsonData.GetField(data, "reward"), "medal");

        SetArena(currRating, diffRating, currMedal, diffMedal);

        arenaVictory.SetActive(false);
        arenaLose.SetActive(true);

        SetBtn(false);
    }

    public void OnArenaWin(JsonData data, Action onResultFinish)
    {
        gameObject.SetActive(true);
        mOnResultFinish = onResultFinish;

        //rating
        int preRating = MonoSingletonWithCreate<PlayerContext>.GetInstance.rating;
        MonoSingletonWithCreate<PlayerContext>.GetInstance.rating = (int)ExJsonData.GetField(data, "rating");
        int currRating = MonoSingletonWithCreate<PlayerContext>.GetInstance.rating;
        int diffRating = MonoSingletonWithCreate<PlayerContext>.GetInstance.rating - preRating;

        //medal
        int currMedal = (int)ExJsonData.GetField(ExJsonData.GetField(data, "current"), "medal");
        int diffMedal = (int)ExJsonData.GetField(ExJsonData.GetField(data, "reward"), "medal");

        SetArena(currRating, diffRating, currMedal, diffMedal);

        arenaVictory.SetActive(true);
        arenaLose.SetActive(false);

        SetBtn(true);
    }

    private void SetArena(int currRate, int diffRate, int currMedal, int diffMedal)
    {
        // Loads the illustration of the player's PresedentCharacter, looked up by its string form,
        // into the illust texture.
        MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.ILLUST, Singleton<IOCharacterBaseInfo>.GetInstance.GetIcon(MonoSingletonWithCreate<PlayerContext>.GetInstance.PresedentCharacter.ToString()), illust);
        aname.text = MonoSingletonWithCreate<PlayerContext>.GetInstance.UserName;

        rating.text = currRate.ToString();

        // Zero counts as a gain, so an unchanged rating shows "(+0)". A difference of -15 switches
        // to the down label and prints the absolute value as "(-15)".
        if (diffRate >= 0)
        {
            ratingUp.gameObject.SetActive(true);
            ratingDown.gameObject.SetActive(false);
            ratingUp.text = "(+" + diffRate.ToString() + ")";
        }
        else
        {
            ratingUp.gameObject.SetActive(false);
            ratingDown.gameObject.SetActive(true);
            ratingDown.text = "(-" + Mathf.Abs(diffRate).ToString() + ")";
        }

        medal.text = currMedal.ToString();
        // The medal gain always gets a plus sign, with no branch for negative values.
        acquiredMedal.text = "(+" + diffMedal.ToString() + ")";
    }

    private void SetBtn(bool win)
    {
        // EventDelegate resolves these methods by name on this component, so renaming CloseUI or
        // PopDecksettingUI silently unhooks the button. List order makes CloseUI run before the
        // flow pop.
        EventDelegate nextBtnClose = new EventDelegate(this, "CloseUI");
        EventDelegate nextBtnDeck = new EventDelegate(this, "PopDecksettingUI");

        List<EventDelegate> nextBtnList = new List<EventDelegate>();
        nextBtnList.Add(nextBtnClose);
        nextBtnList.Add(nextBtnDeck);

        // Assigning a new list replaces any earlier handlers, so repeated results do not stack
        // callbacks.
        nextBtn.onClick = nextBtnList;
    }

    private void PopDecksettingUI()
    {
        MonoSingleton<UIFlow>.GetInstance.Pop(true);
    }

    private void CloseUI()
    {
        // Forces a collection before hiding the panel. The finish callback runs before the battle
        // root is hidden and the UI root shown.
        GC.Collect();
        gameObject.SetActive(false);

        if (mOnResultFinish != null)
            mOnResultFinish();

        MonoSingleton<RootContainer>.GetInstance.ViewBattleRoot(false);
        MonoSingleton<RootContainer>.GetInstance.ViewUIRoot(true);
    }
}
