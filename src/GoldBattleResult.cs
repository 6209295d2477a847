/*
 * Runs the result screen for a gold stage. OnWin records the stage and callback, plays victory
 * music, starts the star sparks, computes the account experience gained and starts
 * ResultAnimation. ResultAnimation resets the gold bars and labels, counts the gold up, wires the
 * buttons and finally arms the bonus button. A bonus press sends a server request: success empties
 * the left bar and doubles the right amount, while failure re-arms the button. OnLose shows a
 * random hint and wires retry and next. BeforeResultProtocoll must run before OnWin so newly
 * opened content can be told apart from content that was already open.
 */
using UnityEngine;
using System.Collections;
using TELRIVIO;
using LitJson;
using System.Collections.Generic;

public class GoldBattleResult : MonoBehaviour
{
    #region Property
    private HeroManager heroManger { get { return Singleton<HeroManager>.GetInstance; } }
    private ExperienceInfo experianceInfo { get { return Singleton<ExperienceInfo>.GetInstance; } }
    private MaterialBaseInfo materialBaseInfo { get { return Singleton<MaterialBaseInfo>.GetInstance; } }
    private EquipmentBaseInfo equipmnetBaseInfo { get { return Singleton<EquipmentBaseInfo>.GetInstance; } }
    #endregion

    public GameObject victoryWin;
    public GameObject failWin;

    [SerializeField]
    private GameObject[] rewardStar;
    [SerializeField]
    private UIButton retryBtn;
    [SerializeField]
    private UIButton nextBtn;
    [SerializeField]
    private FxPanel fxPanel;
    [SerializeField]
    private UIFxController fxController;
    [SerializeField]
    private UILabel Helpmessage;
    [SerializeField]
    private UILabel leftGoldAmount;
    [SerializeField]
    private UILabel rightGoldAmount;
    [SerializeField]
    private UILabel totalGoldAmount;
    [SerializeField]
    private GameObject leftGold;
    [SerializeField]
    private GameObject rightGold;
    [SerializeField]
    private ScaleAnimation leftGoldAni;
    [SerializeField]
    private ScaleAnimation rightGoldAni;
    [SerializeField]
    private GameObject smileLord;
    [SerializeField]
    private GameObject angryLord;

    [SerializeField]
    private UILabel bonusRequireCarat;
    [SerializeField]
    private RotateAnimation[] BonusAnis1;
    [SerializeField]
    private MoveAnimation[] BonusAnis2;
    [SerializeField]
    private UIButton bonusBtn;
    [SerializeField]
    private GameObject diableBonus;

    /// <summary>
    /// Set by OnWin when the stage's linked content became accessable only through this win.
    /// ContentsOpenUI reads the flag and clears it.
    /// </summary>
    private bool guideContentOpen = false;
    /// <summary>
    /// Reset and filled by BeforeResultProtocoll and read by OnWin to compare access before and
    /// after the battle.
    /// </summary>
    public bool accessableContentBeforeBattle = false;

    private void PlayWinSound()
    {
        MonoSingleton<BGMLoader>.GetInstance.PlayBGM("bgm_victory");
    }

    private void PlayLoseSound()
    {
        MonoSingleton<BGMLoader>.GetInstance.PlayBGM("bgm_defeat");
    }

    /// <summary>
    /// Snapshots whether the stage's linked content is already accessable. Without this call the
    /// flag stays false, and any accessable content would count as newly opened.
    /// </summary>
    public void BeforeResultProtocoll(string stageID)
    {
        guideContentOpen = false;
        accessableContentBeforeBattle = false;

        IOContentOpenInfo openContentInfo = Singleton<IOContentOpenInfo>.GetInstance;
        if (openContentInfo.HasOpenContent(stageID))
        {
            string contentName = openContentInfo.GetLinkContent(stageID);
            accessableContentBeforeBattle = Singleton<ContentsLimitManager>.GetInstance.IsAccessableContent(contentName);
        }
    }

    private IEnumerator StarEffect(int starCount)
    {
        // Stars up to starCount show at once and the rest are hidden; starCount 2 with three stars
        // shows the first two. starCount must not exceed rewardStar.Length, because the later loop
        // indexes rewardStar by it.
        for (int i = 0; i < rewardStar.Length; i++)
        {
            if (starCount > i)
                rewardStar[i].SetActive(true);
            else
                rewardStar[i].SetActive(false);
        }

        yield return new WaitForSeconds(1.15f);

        List<CharacterFxInst> fxList = new List<CharacterFxInst>();

        for (int i = 0; i < starCount; i++)
        {
            var pos = rewardStar[i].transform.position;

            var fx = MonoSingleton<BattlePool>.GetInstance.GetCharacterFx("ui_spark_00");
            fxList.Add(fx);
            fx.ROption = CharacterFxInst.CharacterFxRenderOption.FollowParent;
            fx.transform.SetParent(fxPanel.transform);
            // Each pooled spark is moved onto the UI layer recursively and registered with fxPanel
            // so it renders with the panel.
            ChangeChildLayer(fx.transform, "UI");
            fxPanel.AddCV(fx);

            // Sound names count from 1, so the first star plays Sound_BG_Star_1.
            DarkTonic.MasterAudio.MasterAudio.PlaySound("Sound_BG_Star_" + (i + 1).ToString());

            fx.gameObject.SetActive(true);
            fx.transform.position = pos;
            fx.transform.localScale = Vector3.one * 4.0f;
            fx.Init();
            fx.Play(fxController, CharacterFxControlListenOption.All, false, true);

            // The first spark is followed by a 0.25 s pause and later ones by 0.15 s.
            yield return new WaitForSeconds(i == 0 ? 0.25f : 0.15f);
        }

        // After every spark has started, each is unregistered from the panel and its scale is
        // reset from 4 back to 1.
        for (int i = 0; i < starCount; i++)
        {
            fxPanel.RemoveCV(fxList[i]);
            fxList[i].transform.localScale = Vector3.one;
        }
    }

    private IEnumerator ResultAnimation(JsonData data, int starNumber, int account_lv, int account_exp, int gold, JsonData heroTable, JsonData rewardTable)
    {
        retryBtn.gameObject.SetActive(false);
        nextBtn.gameObject.SetActive(false);

        smileLord.SetActive(true);
        angryLord.SetActive(false);

        // Removing every key lets each run rebuild the same 0-to-1 curve over GoldAniDuration
        // instead of adding keys to the previous run's curve.
        while (leftGoldAni.curve.keys.Length != 0)
        {
            leftGoldAni.curve.RemoveKey(0);
        }
        while (rightGoldAni.curve.keys.Length != 0)
        {
            rightGoldAni.curve.RemoveKey(0);
        }

        leftGoldAni.curve.AddKey(0f, 0f);
        leftGoldAni.curve.AddKey(GoldAniDuration, 1f);
        // The bars start flat on Y at scale 0 and grow to full height.
        leftGoldAni.minScale = new Vector3(1f, 0f, 1f);
        leftGoldAni.maxScale = new Vector3(1f, 1f, 1f);
        leftGold.transform.localScale = leftGoldAni.minScale;

        rightGoldAni.curve.AddKey(0f, 0f);
        rightGoldAni.curve.AddKey(GoldAniDuration, 1f);
        rightGoldAni.minScale = new Vector3(1f, 0f, 1f);
        rightGoldAni.maxScale = new Vector3(1f, 1f, 1f);
        rightGold.transform.localScale = rightGoldAni.minScale;

        // Labels must start at "0" because GoldLabelAni parses the current text as its starting
        // value.
        totalGoldAmount.text = "0";
        leftGoldAmount.text = "0";
        rightGoldAmount.text = "0";

        for (int i = 0 ; i < BonusAnis1.Length; i++)
        {
            BonusAnis1[i].SetStart();
        }
        for(int i = 0; i < BonusAnis2.Length; i++)
        {
            BonusAnis2[i].SetStart();
        }

        // The bonus cost in carats is gold divided by 2000, rounded up. For example, 4500 gold
        // gives 2.25, shown as 3.
        bonusRequireCarat.text = Mathf.CeilToInt(gold / bonusCaratRatio).ToString();
        // The bonus button has no handler until SetInfo finishes counting, so it does nothing
        // mid-animation.
        bonusBtn.onClick = new List<EventDelegate>();

        yield return new WaitForSeconds(1.0f);
        yield return StartCoroutine(SetInfo(gold));

        SetBtn(true);
        retryBtn.gameObject.SetActive(true);
        nextBtn.gameObject.SetActive(true);
    }

    /// <summary>
    /// Retry closes, pops the flow and may open the content popup. Next does the same but also pops
    /// the stage-info overlay, if active, before the content popup. Handlers are looked up by name,
    /// so these method names must stay in sync.
    /// </summary>
    public void SetBtn(bool win)
    {
        EventDelegate retryBtnClose = new EventDelegate(this, "CloseUI");
        EventDelegate retryBtnDeck = new EventDelegate(this, "PopDecksettingUI");
        EventDelegate retryBtnStage = new EventDelegate(this, "PopStage");
        EventDelegate retryBtnContentOpenPopup = new EventDelegate(this, "ContentsOpenUI");

        EventDelegate nextBtnTutorialPopup = new EventDelegate(this, "BeginTutorial");

        List<EventDelegate> retryBtnList = new List<EventDelegate>();
        retryBtnList.Add(retryBtnClose);
        retryBtnList.Add(retryBtnDeck);
        retryBtnList.Add(retryBtnContentOpenPopup);

        retryBtn.onClick = retryBtnList;

        List<EventDelegate> nextBtnList = new List<EventDelegate>();
        nextBtnList.Add(retryBtnClose);
        nextBtnList.Add(retryBtnDeck);
        nextBtnList.Add(retryBtnStage);
        nextBtnList.Add(retryBtnContentOpenPopup);
        nextBtn.onClick = nextBtnList;
    }

    public void PopDecksettingUI()
    {
        MonoSingleton<UIFlow>.GetInstance.Pop(true);
    }
    public void PopStage()
    {
        // Pops the UI flow once more only while the stage-info overlay is still open.
        GameObject popupUI = PopupContainer.GetPopupUI(UIView.OverlayViewName.stage_info_from_home);

        if (popupUI.activeSelf)
        {
            MonoSingleton<UIFlow>.GetInstance.Pop(true);
        }
    }

    public void RegisterSummonHero(CommonHeroInfo heroInfo)
    {
        GameObject summanHeroUI = PopupContainer.GetPopupUI(UIView.OverlayViewName.summon_hero);

        // Gives the summon view a delegate to TutorialOrQuestComplete, which starts the stage
        // tutorial if one exists.
        summanHeroUI.GetComponent<SummonHero>().SetSummonCharacter(heroInfo, new EventDelegate(this, "TutorialOrQuestComplete"));
        summanHeroUI.GetComponent<UIView>().OpenUI();
    }

    public void CloseUI()
    {
        // Collects garbage, hides the panel and runs the finish callback before swapping the
        // battle root for the UI root.
        System.GC.Collect();

        gameObject.SetActive(false);
        
        if (mOnResultFinish != null)
            mOnResultFinish();

        MonoSingleton<RootContainer>.GetInstance.ViewBattleRoot(false);
        MonoSingleton<RootContainer>.GetInstance.ViewUIRoot(true);
    }

    public void ContentsOpenUI()
    {
        // The popup appears at most once per unlock, because the flag is cleared whether or not
        // the popup was shown.
        if (guideContentOpen)
        {
            IOContentOpenInfo openContentInfo = Singleton<IOContentOpenInfo>.GetInstance;
            if (openContentInfo.HasOpenContent(mStageId))
            {
                StageTileController tile = MonoSingleton<UIFlow>.GetInstance.stageUI.GetComponentInChildren<StageTileController>();

                GameObject popupUI = PopupContainer.GetPopupUI(UIView.OverlayViewName.contents_open_popup);
                ContentsOpenPopup openContentPopup = popupUI.GetComponent<ContentsOpenPopup>();
                openContentPopup.SetData(openContentInfo.GetDescription(mStageId), openContentInfo.GetLinkContent(mStageId));
                openContentPopup.GetComponent<UIView>().OpenUI();
            }
        }

        guideContentOpen = false;
    }

    void BeginTutorial()
    {
        MonoSingleton<TutorialManager>.GetInstance.BeginTutorial(mStageId, false);
    }

    public void TutorialOrQuestComplete()
    {       
        if (MonoSingleton<TutorialManager>.GetInstance.HasTutorial(mStageId))
        {
            BeginTutorial();
        }
    }

    private string mStageId;

    private System.Action mOnResultFinish;
    public void OnWin(string stageId, JsonData data, int preExp, int preLevel, System.Action onResultFinish)                 // Stage 전투 Result
    {
        mOnResultFinish = onResultFinish;
	    mStageId = stageId;

        // The bonus overlay is hidden so the bonus button is usable for this result.
        diableBonus.SetActive(false);

        MonoSingleton<BattlePool>.GetInstance.LoadUIFx("ui_spark_00");
        
        IOContentOpenInfo openContentInfo = Singleton<IOContentOpenInfo>.GetInstance;
        if (openContentInfo.HasOpenContent(mStageId))
        {
            string contentName = openContentInfo.GetLinkContent(mStageId);
            // guideContentOpen is set only when the content was not accessable before the battle,
            // per BeforeResultProtocoll, and is now.
            if (!accessableContentBeforeBattle && Singleton<ContentsLimitManager>.GetInstance.IsAccessableContent(contentName))
            {
                guideContentOpen = true;
            }
        }

        // Call google analytics
        Singleton<GoogleAnalyticsLog>.GetInstance.WinStage();

        PlayWinSound();
        
        victoryWin.SetActive(true);
        failWin.SetActive(false);

        // Both buttons stay hidden until ResultAnimation finishes and shows them.
        retryBtn.gameObject.SetActive(false);
        nextBtn.gameObject.SetActive(false);

        // 별 개수
        int star = (int)ExJsonData.GetField(data, "clear_rank");
        // The star sparks run alongside ResultAnimation, which starts below.
        StartCoroutine(StarEffect(star));

        // 얻은 리워드 정보
        JsonData heroTableJS = ExJsonData.GetField(data, "heroes");
        JsonData rewardTableJS = ExJsonData.GetField(data, "reward");

        // 경험치
        int exp = 0;
        // After a level-up, the gain is the rest of the old level, the GetAccoutExp value of each
        // skipped level, and the experience into the new level. From level 3 at 40 exp (level 3
        // needing 100) to level 5 at 30 exp, that is 60 + GetAccoutExp(4) + 30.
        if (preLevel != (int)ExJsonData.GetField(data, "account_lv"))
        {
            exp += Singleton<ExperienceInfo>.GetInstance.GetAccoutExp(preLevel.ToString()) - preExp;
            for (int i = preLevel + 1; i < (int)ExJsonData.GetField(data, "account_lv"); i++)
            {
                exp += Singleton<ExperienceInfo>.GetInstance.GetAccoutExp(i.ToString());
            }
            exp += (int)ExJsonData.GetField(data, "account_exp");
        }
        else
        {
            exp = (int)ExJsonData.GetField(data, "account_exp") - preExp;
        }
 
       StartCoroutine(ResultAnimation(data, (int)ExJsonData.GetField(data, "clear_rank"), (int)ExJsonData.GetField(data, "account_lv"), exp,
        (int)ExJsonData.GetField(rewardTableJS, "gold"), heroTableJS, rewardTableJS));
    }

    /// <summary>
    /// Locale keys for the hint shown on a loss.
    /// </summary>
    string[] messageList = new string[] { "Battle_Lose_Promote", "Battle_Lose_Evolution", "Battle_Lose_Equipment", "Battle_Lose_Training" };

    public void OnLose(string stageId, System.Action onResultFinish)
    {
        mOnResultFinish = onResultFinish;
        mStageId = stageId;

        // Call google analytics
        Singleton<GoogleAnalyticsLog>.GetInstance.LoseStage();
        
        PlayLoseSound();

        victoryWin.SetActive(false);
        failWin.SetActive(true);

        retryBtn.gameObject.SetActive(true);
        nextBtn.gameObject.SetActive(true);

        // Integer Random.Range excludes its upper bound, so the index is 0, 1 or 2.
        int randomMessage = Random.Range(0, 3);
        Helpmessage.text = Singleton<TELRIVIO.Locale>.GetInstance.GetValue(messageList[randomMessage]);
    
        SetBtn(false);

        // Records the loss in PlayRecords after the screen is set up.
        MonoSingletonWithCreate<PlayRecords>.GetInstance.LoseBattle();
    }

    /// <summary>
    /// Gold per carat of bonus cost. It is a float so the division keeps fractions before rounding
    /// up.
    /// </summary>
    float bonusCaratRatio = 2000;
    /// <summary>
    /// Base gold of this result, kept so ResponseBonusGold can count the right label to double it.
    /// </summary>
    private int mBasicGold;

    public float GoldAniDuration = 1.0f;

    #region set Info
    /// <summary>
    /// The total counts to twice the base while each side counts to the base; 500 gold takes the
    /// total to 1000 and each side to 500. Only the right count is awaited, since all three share
    /// one duration. Only then is the bonus handler attached.
    /// </summary>
    private IEnumerator SetInfo(int basicGold)
    {
        mBasicGold = basicGold;
        leftGoldAni.StartAnimation();
        rightGoldAni.StartAnimation();
        StartCoroutine(GoldLabelAni(totalGoldAmount, basicGold * 2));
        StartCoroutine(GoldLabelAni(leftGoldAmount, basicGold));
        yield return StartCoroutine(GoldLabelAni(rightGoldAmount, basicGold));
        
        bonusBtn.onClick.Add(new EventDelegate(this, "RequestBonusGold"));
    }

    private void RequestBonusGold()
    {
        // Handlers are cleared first so a second press cannot send another request while one is
        // pending; OnFail re-adds the handler. mStageId must be numeric for int.Parse.
        bonusBtn.onClick = new List<EventDelegate>();
        JsonData jdata = new JsonData();
        jdata["stage"] = int.Parse(mStageId);
        MonoSingletonWithCreate<NetworkManager>.GetInstance.RequestProtocol2("get_bonus_gold_daily_stage", jdata, ResponseBonusGold, OnFail, true, true);
    }

    private void ResponseBonusGold(JsonData data)
    {
        // On success the left bar shrinks from full to flat and the right grows from full to 1.2
        // height. The left label counts to 0, the right to double the base, and the lord switches
        // to angry.
        diableBonus.SetActive(true);
        leftGoldAni.minScale = new Vector3(1f, 1f, 1f);
        leftGoldAni.maxScale = new Vector3(1f, 0f, 1f);
        rightGoldAni.minScale = new Vector3(1f, 1f, 1f);
        rightGoldAni.maxScale = new Vector3(1f, 1.2f, 1f);
        leftGoldAni.StartAnimation();
        rightGoldAni.StartAnimation();

        for (int i = 0; i < BonusAnis1.Length; i++)
        {
            BonusAnis1[i].StartAnimation();
        }
        for (int i = 0; i < BonusAnis2.Length; i++)
        {
            BonusAnis2[i].StartAnimation();
        }

        StartCoroutine(GoldLabelAni(leftGoldAmount, 0));
        StartCoroutine(GoldLabelAni(rightGoldAmount, mBasicGold * 2));
        
        smileLord.SetActive(false);
        angryLord.SetActive(true);
    }

    private void OnFail(string msg)
    {
        bonusBtn.onClick.Add(new EventDelegate(this, "RequestBonusGold"));
        Debug.Log(msg);
    }

    /// <summary>
    /// Counts linearly from the label's current number to endAmount over GoldAniDuration, flooring
    /// each frame, then writes the exact end value. Going from 0 to 500 over 1 s shows 250 at 0.5
    /// s. The label must hold an integer or int.Parse throws.
    /// </summary>
    IEnumerator GoldLabelAni(UILabel targetLabel, int endAmount)
    {
        int startAmount = int.Parse(targetLabel.text);
        float speed = (float)(endAmount - startAmount) / GoldAniDuration;
        float time = GoldAniDuration;
        while (time >= 0)
        {
            targetLabel.text = Mathf.FloorToInt(startAmount + speed * (GoldAniDuration - time)).ToString();
            time -= Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        targetLabel.text = endAmount.ToString();
    }
    #endregion

    /// <summary>
    /// Sets the layer on target and, recursively, on every descendant.
    /// </summary>
    void ChangeChildLayer(Transform target, string name)
    {
        target.gameObject.layer = LayerMask.NameToLayer(name);
        foreach (Transform child in target)
        {
            ChangeChildLayer(child, name);
        }
    }
}
