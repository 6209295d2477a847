/*
 * Shows the result screen after an invasion battle, with one path for a win and one for a loss.
 * OnWin reads the server's JSON result and runs two coroutines side by side. StarEffect reveals
 * the clear stars with spark effects. ResultAnimation counts up account level, experience and
 * gold, then animates the material rewards and wires the buttons. OnLose instead fills the
 * lost-gold labels and wires the buttons at once. BeforeResultProtocoll must run before OnWin,
 * because the content-unlock popup compares what was accessible before the battle with what is
 * accessible after it.
 */
using System;
using UnityEngine;
using TELRIVIO;
using DarkTonic.MasterAudio;
using System.Collections;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// A UI component that holds the result window; the serialized arrays are parallel and indexed by
/// the same slot number.
/// </summary>
public class InvasionBattleResult : MonoBehaviour {

    [SerializeField]
    private IncreaseNumber accountLevel;
    [SerializeField]
    private IncreaseNumber accountExp;
    [SerializeField]
    private IncreaseNumber acquiredGold;

    /// <summary>
    /// heroIconBox and heroRemains are read by slot index while SetHeroIcon walks heroes, so each
    /// needs at least as many entries as heroes.
    /// </summary>
    [SerializeField]
    private HeroIconBox[] heroIconBox;
    [SerializeField]
    private HeroRemaininfoUI[] heroRemains;
    [SerializeField]
    private GameObject[] heroes;
    [SerializeField]
    private GameObject[] rewardStar;
    /// <summary>
    /// rewards, rewadsIcon, rewardsLables, rewardsAni and targetRewardNoties are parallel per
    /// reward slot, and RewardAni walks slots up to index 9.
    /// </summary>
    [SerializeField]
    private GameObject[] rewards;
    [SerializeField]
    private UITexture[] rewadsIcon;
    [SerializeField]
    private UILabel[] rewardsLables;
    [SerializeField]
    private ScaleAnimation[] rewardsAni;
    [SerializeField]
    private GameObject[] targetRewardNoties;
    [SerializeField]
    private UIButton retryBtn;
    [SerializeField]
    private UIButton nextBtn;

    [SerializeField]
    private FxPanel fxPanel;
	[SerializeField] private UIFxController fxController;
    [SerializeField]
    private UILabel loseGold; // 패배시 잃은 골드
    [SerializeField]
    private UILabel nextWindGold01; // 패배시 파밍해야하는 골드
    [SerializeField]
    private UILabel nextWindGold02; // 패배시 1속에 파밍해야하는 골드

    /// <summary>
    /// Set by OnWin when this win made the stage's linked content accessible; ContentsOpenUI
    /// consumes it and resets it to false.
    /// </summary>
    private bool guideContentOpen = false;
    /// <summary>
    /// Snapshot taken in BeforeResultProtocoll of whether the stage's linked content was already
    /// accessible before the battle.
    /// </summary>
    public bool accessableContentBeforeBattle = false;
    
    /// <summary>
    /// These accessors fetch the singleton on every use rather than caching it.
    /// </summary>
    TELRIVIO.HeroManager heroManger { get { return Singleton<TELRIVIO.HeroManager>.GetInstance; } }
    TELRIVIO.ExperienceInfo experianceInfo { get { return Singleton<TELRIVIO.ExperienceInfo>.GetInstance; } }
    TELRIVIO.MaterialBaseInfo materialBaseInfo { get { return Singleton<TELRIVIO.MaterialBaseInfo>.GetInstance; } }
    TELRIVIO.EquipmentBaseInfo equipmnetBaseInfo { get { return Singleton<TELRIVIO.EquipmentBaseInfo>.GetInstance; } }

    public GameObject victoryWin;
    public GameObject failWin;

    private void PlayWinSound()
    {
        BGMLoader.GetInstance.PlayBGM("bgm_victory");
    }

    private void PlayLoseSound()
    {
        BGMLoader.GetInstance.PlayBGM("bgm_defeat");
    }

    /// <summary>
    /// Stage id of the current result, set by OnWin or OnLose and read later by button callbacks
    /// for tutorials, clear counts and content-open info.
    /// </summary>
    private string mStageId;
    /// <summary>
    /// Resets both content flags, then records whether the content this stage unlocks is already
    /// accessible, so a later OnWin opens the unlock popup only for content newly reached by this
    /// win.
    /// </summary>
    public void BeforeResultProtocoll(string stageID)
    {
        guideContentOpen = false;
        accessableContentBeforeBattle = false;
        IOContentOpenInfo contentOpenInfo = IOContentOpenInfo.GetInstance;
        if (contentOpenInfo.HasOpenContent(stageID))
        {
            string linkContent = contentOpenInfo.GetLinkContent(stageID);
            accessableContentBeforeBattle = ContentsLimitManager.GetInstance.IsAccessableContent(linkContent);
        }
    }
    /// <summary>
    /// Shows the first starCount star objects and hides the rest. After a delay it plays one spark
    /// per shown star, at the star's position and four times normal scale. Example: starCount 3
    /// gives sparks at 1.15s, 1.40s and 1.55s.
    /// </summary>
    IEnumerator StarEffect(int starCount)
    {
        for (int starAnimationIndex = 0; starAnimationIndex < rewardStar.Length; starAnimationIndex++)
        {
            if (starCount > starAnimationIndex)
            {
                rewardStar[starAnimationIndex].SetActive(true);
            }
            else
            {
                rewardStar[starAnimationIndex].SetActive(false);
            }
        }
        // Runs in parallel with ResultAnimation, which OnWin starts at the same time.
        yield return new WaitForSeconds(1.15f);
        List<CharacterFxInst> fxList = new List<CharacterFxInst>();
        for (int starAnimationIndex = 0; starAnimationIndex < starCount; starAnimationIndex++)
        {
            Vector3 pos = rewardStar[starAnimationIndex].transform.position;
            CharacterFxInst fx = MonoSingleton<BattlePool>.GetInstance.GetCharacterFx("ui_spark_00");
            fxList.Add(fx);
            fx.ROption = (CharacterFxInst.CharacterFxRenderOption.FollowParent);
            fx.transform.SetParent(fxPanel.transform);
            // Each spark is moved under fxPanel and its whole hierarchy is put on the UI layer, so
            // it renders with the result UI.
            ChangeChildLayer(fx.transform, "UI");
            fxPanel.AddCV(fx);
            MasterAudio.PlaySound("Sound_BG_Star_" + (starAnimationIndex + 1).ToString());
            fx.gameObject.SetActive(true);
            fx.transform.position = pos;
            fx.transform.localScale = Vector3.one * 4f;
            fx.Init();
            fx.Play(fxController, CharacterFxControlListenOption.All, false, true);
            // The gap after the first star is longer (0.25s) than after the others (0.15s).
            yield return new WaitForSeconds(starAnimationIndex == 0 ? 0.25f : 0.15f);
        }
        // Once every spark has started, they are detached from fxPanel and their scale goes back
        // to one.
        for (int starAnimationIndex = 0; starAnimationIndex < starCount; starAnimationIndex++)
        {
            fxPanel.RemoveCV(fxList[starAnimationIndex]);
            fxList[starAnimationIndex].transform.localScale = Vector3.one;
        }
    }


    /// <summary>
    /// Fills each hero slot from heroTable in order and shows the remaining HP/MP rates that
    /// InvasionManager holds for that hero. Slots beyond the table's length have their icon
    /// released and are hidden.
    /// </summary>
    private void SetHeroIcon(JsonData heroTable)
    {
        InvasionManager manager = InvasionManager.GetInstance;

        for (int i = 0; i < heroes.Length; i++)
        {
            if (i < heroTable.Count)
            {
                int heroId = (int)ExJsonData.GetField(heroTable[i], "base");
                TELRIVIO.CommonHeroInfo commonHeroInfo = heroManger.GetAcquiredHeroById((int)ExJsonData.GetField(heroTable[i], "base"));
                heroIconBox[i].SetHeroIcon(heroId.ToString(), commonHeroInfo.promote, commonHeroInfo.level, commonHeroInfo.evolution);
                heroes[i].SetActive(true);

                InvasionManager.RemainInfo remainInfo = manager.GetRemainInfo(heroId);
                heroRemains[i].SetUI(remainInfo.hpRate, remainInfo.mpRate);
            }
            else
            {
                heroIconBox[i].ReleaseIcon();
                heroes[i].SetActive(false);
            }

        }
    }

    /// <summary>
    /// Sets the level label and zeroes the experience and gold labels. After 2.1s it starts the
    /// count-up animations and then waits for the reward animation before showing the next button
    /// and binding the win buttons.
    /// </summary>
    IEnumerator ResultAnimation(JsonData data, int starNumber, int account_lv, int account_exp, int gold, JsonData heroTable, JsonData rewardTable)
    {
        accountLevel.intLabel.text = account_lv.ToString();
        accountExp.intLabel.text = "0";
        acquiredGold.intLabel.text = "0";
        yield return new WaitForSeconds(2.10f);

        AccoutChangeAni(data, account_lv, account_exp, gold);

            // Waiting on the nested coroutine makes the buttons appear only after every reward
            // slot has finished animating.
            yield return StartCoroutine(RewardAniInInvasionBattle(rewardTable));

        nextBtn.gameObject.SetActive(true);

        SetBtn(true);



    }

    /// <summary>
    /// Applies each hero's new level and experience from the result table and notifies the
    /// highlight manager, then shows retry only when this stage has been cleared more than once.
    /// </summary>
    void SetHeroInfo(JsonData heroTable)
    {
        for (int i = 0; i < heroTable.Count; i++)
        {
            JsonData remainInfo = heroTable[i];

            heroManger.HeroLevelExpChange((int)ExJsonData.GetField(remainInfo, "base"), (int)ExJsonData.GetField(remainInfo, "level"), (int)ExJsonData.GetField(remainInfo, "exp"));


            TELRIVIO.CommonHeroInfo commonHeroInfo = heroManger.GetAcquiredHeroById((int)ExJsonData.GetField(remainInfo, "base"));

            HighLightManager.GetInstance.OnHeroLvUp(commonHeroInfo);
        }

        retryBtn.gameObject.SetActive(MonoSingletonWithCreate<PlayRecords>.GetInstance.GetStageClearCount(mStageId) > 1);
        nextBtn.gameObject.SetActive(true);

        SetBtn(true);
    }

    /// <summary>
    /// Starts the count-ups: level from the player's current level to the new one, and experience
    /// and gold from zero.
    /// </summary>
    void AccoutChangeAni(JsonData data, int account_lv, int account_exp, int gold)
    {
        var playerContext = MonoSingletonWithCreate<PlayerContext>.GetInstance;
        accountLevel.Increase(playerContext.Level, account_lv);
        accountExp.Increase(0, account_exp);
        acquiredGold.Increase(0, gold);
    }

    /// <summary>
    /// Set while hero rewards are shown in RewardAni, and held until SetBtn attaches a summon-hero
    /// popup to both buttons and clears it; heroInfo keeps the last rewarded hero for that popup.
    /// </summary>
    private bool registerSummonHero = false;
    private TELRIVIO.CommonHeroInfo heroInfo;

    /// <summary>
    /// Fills reward slots with summoned heroes first and then materials, animating each slot in
    /// turn before moving to the next.
    /// </summary>
    IEnumerator RewardAni(JsonData reward)
    {
        int rewardHero = 0;

        // 소환 영웅을 체크
        if (ExJsonData.HasField(reward, "heroes"))
        {
            rewardHero = ExJsonData.GetField(reward, "heroes").Count;
            Debug.Log(rewardHero);
            for (int i = 0; i < rewardHero; ++i)
            {
                rewards[i].SetActive(true);
                MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.CHARACTER, Singleton<IOCharacterBaseInfo>.GetInstance.GetIcon(ExJsonData.GetField(reward,"heroes")[i].ToString()), rewadsIcon[i]);
                rewardsLables[i].text = "1";
                registerSummonHero = true;
                heroInfo = Singleton<TELRIVIO.HeroManager>.GetInstance.GetAcquiredHeroById(int.Parse(ExJsonData.GetField(reward, "heroes")[i].ToString()));
                yield return StartCoroutine(rewardsAni[i].Animation());
            }
        }

        if (ExJsonData.HasField(reward, "materials"))
        {
            // Material slots start right after the hero slots, so slot i holds material i -
            // rewardHero; a slot whose index is not below the material count is hidden.
            for (int i = rewardHero; i < 10; ++i)
            {
                if (i < ExJsonData.GetField(reward, "materials").Count)
                {
                    rewards[i].SetActive(true);
                    MasterAudio.PlaySound("Sound_Reward");

                    string rewardID = ExJsonData.GetField(ExJsonData.GetField(reward, "materials")[i - rewardHero], "mbase").ToString();

                    // Marks the slot when its item id equals the player's chosen target item, and
                    // clears the mark otherwise so reused slots don't keep an old mark.
                    if (!string.IsNullOrEmpty(TargetItemHolder.GetInstance.TargetItem) && rewardID == TargetItemHolder.GetInstance.TargetItem)
                    {
                        targetRewardNoties[i].SetActive(true);
                    }        
                    else
                    {        
                    targetRewardNoties[i].SetActive(false);
                    }

                    // Item ids whose content code is "01" take their icon from the equipment
                    // table; all others use the material table.
                    if (ContainerUtil.GetContentsFromItemId(rewardID) == "01")
                    {
                        MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.EQUIPMENT, equipmnetBaseInfo.GetIcon(rewardID), rewadsIcon[i]);
                    }
                    else
                    {
                        MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.MATERIAL, materialBaseInfo.GetIcon(rewardID), rewadsIcon[i]);
                    }

                    rewardsLables[i].text = ExJsonData.GetField(ExJsonData.GetField(reward, "materials")[i - rewardHero], "count").ToString();
                    yield return StartCoroutine(rewardsAni[i].Animation());
                }
                else
                {
                    rewards[i].SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// The invasion form of the reward animation: it reads the "materials" entries with "base" and
    /// "amount" fields and puts material i in slot i, with no hero slots ahead of them.
    /// </summary>
    IEnumerator RewardAniInInvasionBattle(JsonData reward)
    {
        if (ExJsonData.HasField(reward, "materials"))
        {
            for (int i = 0; i < ExJsonData.GetField(reward, "materials").Count; ++i)
            {
                if (i < ExJsonData.GetField(reward, "materials").Count)
                {
                    rewards[i].SetActive(true);
                    MasterAudio.PlaySound("Sound_Reward");

                    string rewardID = ExJsonData.GetField(ExJsonData.GetField(reward, "materials")[i], "base").ToString();


                    if (!string.IsNullOrEmpty(TargetItemHolder.GetInstance.TargetItem) && rewardID == TargetItemHolder.GetInstance.TargetItem)
                    {
                        targetRewardNoties[i].SetActive(true);
                    }
                    else
                    {
                        targetRewardNoties[i].SetActive(false);
                    }

                    if (ContainerUtil.GetContentsFromItemId(rewardID) == "01")
                    {
                        MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.EQUIPMENT, equipmnetBaseInfo.GetIcon(rewardID), rewadsIcon[i]);
                    }
                    else
                    {
                        MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.MATERIAL, materialBaseInfo.GetIcon(rewardID), rewadsIcon[i]);
                    }

                    rewardsLables[i].text = ExJsonData.GetField(ExJsonData.GetField(reward, "materials")[i], "amount").ToString();
                    yield return StartCoroutine(rewardsAni[i].Animation());
                }
                else
                {
                    rewards[i].SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds both buttons' click lists from scratch. NGUI runs them in list order and resolves
    /// each method by the name given here, so renaming a target method breaks the binding. Retry
    /// closes the result, pops the deck screen and may show the content popup; next also pops the
    /// stage info popup before that.
    /// </summary>
    public void SetBtn(bool win)
    {
        EventDelegate evnetDelegate_closeUI = new EventDelegate(this, "CloseUI");
        EventDelegate evnetDelegate_decksetting = new EventDelegate(this, "PopDecksettingUI");
        EventDelegate evnetDelegate_stage = new EventDelegate(this, "PopStage");
        EventDelegate evnetDelegate_contentopen = new EventDelegate(this, "ContentsOpenUI");
        EventDelegate evnetDelegate_begintutorial = new EventDelegate(this, "BeginTutorial");

        List<EventDelegate> buttonDelegate_retryBtn = new List<EventDelegate>();
        buttonDelegate_retryBtn.Add(evnetDelegate_closeUI);
        buttonDelegate_retryBtn.Add(evnetDelegate_decksetting);
        buttonDelegate_retryBtn.Add(evnetDelegate_contentopen);

        retryBtn.onClick = buttonDelegate_retryBtn;

        List<EventDelegate> buttonDelegate_nextBtn = new List<EventDelegate>();
        buttonDelegate_nextBtn.Add(evnetDelegate_closeUI);
        buttonDelegate_nextBtn.Add(evnetDelegate_decksetting);
        buttonDelegate_nextBtn.Add(evnetDelegate_stage);
        buttonDelegate_nextBtn.Add(evnetDelegate_contentopen);

        nextBtn.onClick = buttonDelegate_nextBtn;
        // A pending summoned hero adds a summon popup to both buttons, and that popup's close
        // callback can start the tutorial. Otherwise a tutorial is added to next, but only on a
        // win.
        if (registerSummonHero)
        {
            EventDelegate eventSummonHero = new EventDelegate(this, "RegisterSummonHero");
            eventSummonHero.parameters[0].value = heroInfo;
            retryBtn.onClick.Add(eventSummonHero);
            nextBtn.onClick.Add(eventSummonHero);

        }
        else
        {
            if (win && TutorialManager.GetInstance.HasTutorial(mStageId))
            {
                nextBtn.onClick.Add(evnetDelegate_begintutorial);
            }
        }
        // Cleared so the summon popup binds only once and does not carry over into a later result.
        registerSummonHero = false;
    }

    public void PopDecksettingUI()
    {
        UIFlow.GetInstance.Pop(true);
    }

    /// <summary>
    /// Pops one more UIFlow level, but only while the stage info popup opened from home is active.
    /// </summary>
    public void PopStage()
    {
        GameObject command = PopupContainer.GetPopupUI(UIView.OverlayViewName.stage_info_from_home);

        if(command.activeSelf == true)
        {
            UIFlow.GetInstance.Pop(true);
        }       
    }

    /// <summary>
    /// Opens the summon-hero popup for the given hero, with TutorialOrQuestComplete as the callback
    /// it receives.
    /// </summary>
    public void RegisterSummonHero(TELRIVIO.CommonHeroInfo heroInfo)
    {
        GameObject popupSummonHero = PopupContainer.GetPopupUI(UIView.OverlayViewName.summon_hero);
        popupSummonHero.GetComponent<SummonHero>().SetSummonCharacter(heroInfo, new EventDelegate(this, "TutorialOrQuestComplete"));
        popupSummonHero.GetComponent<UIView>().OpenUI();

    }

    /// <summary>
    /// Hides this window, calls the caller's finish callback, then switches from the battle root to
    /// the UI root. It comes first in both button lists, so the later callbacks run after the
    /// battle view is gone.
    /// </summary>
    public void CloseUI()
    {
        System.GC.Collect();
        gameObject.SetActive(false);

        if (mOnResultFinish != null)
        {
            mOnResultFinish();
        }

        RootContainer.GetInstance.ViewBattleRoot(false);
        RootContainer.GetInstance.ViewUIRoot(true);
    }

    /// <summary>
    /// Opens the content-unlock popup with the stage's description and linked content only when
    /// OnWin flagged new access. It always clears the flag so the popup shows at most once per
    /// result.
    /// </summary>
    public void ContentsOpenUI()
    {
        if (guideContentOpen)
        {
            IOContentOpenInfo contentOpenInfo = IOContentOpenInfo.GetInstance;

            if (contentOpenInfo.HasOpenContent(mStageId))
            {
                StageTileController stagetTileController = UIFlow.GetInstance.stageUI.GetComponentInChildren<StageTileController>();
                GameObject contentOpenPopup = PopupContainer.GetPopupUI(UIView.OverlayViewName.contents_open_popup);
                ContentsOpenPopup contentsOpenPopup = contentOpenPopup.GetComponent<ContentsOpenPopup>();
                contentsOpenPopup.SetData(contentOpenInfo.GetDescription(mStageId), contentOpenInfo.GetLinkContent(mStageId));
                contentsOpenPopup.GetComponent<UIView>().OpenUI();
            }
        }
        guideContentOpen = false;
    }

    private void BeginTutorial()
    {
        TutorialManager.GetInstance.BeginTutorial(mStageId, false);
    }

    public void TutorialOrQuestComplete()
    {
        if (TutorialManager.GetInstance.HasTutorial(mStageId))
        {
            BeginTutorial();
        }
    }

    /// <summary>
    /// Callback given to OnWin or OnLose and called from CloseUI when the window closes.
    /// </summary>
    private Action mOnResultFinish;

    /// <summary>
    /// Entry point for a win. It records the stage and callback, preloads the spark effect, hides
    /// buttons and reward slots, and starts the star and result coroutines. It also computes the
    /// experience gained across any level-ups.
    /// </summary>
    public void OnWin(string stageId, JsonData data, int preExp, int preLevel, Action onResultFinish)
    {
        mOnResultFinish = onResultFinish;
        mStageId = stageId;
        MonoSingleton<BattlePool>.GetInstance.LoadUIFx("ui_spark_00", null);
        IOContentOpenInfo contentOpenInfo = IOContentOpenInfo.GetInstance;
        // The unlock popup is flagged only when the linked content was not accessible before the
        // battle and is accessible now.
        if (contentOpenInfo.HasOpenContent(mStageId))
        {
            string linkContent = contentOpenInfo.GetLinkContent(mStageId);
            if ((accessableContentBeforeBattle == false) && ContentsLimitManager.GetInstance.IsAccessableContent(linkContent))
            {
                guideContentOpen = true;
            }
        }
        GoogleAnalyticsLog.GetInstance.WinStage();
        PlayWinSound();

        victoryWin.SetActive(true);
        failWin.SetActive(false);

        retryBtn.gameObject.SetActive(false);
        nextBtn.gameObject.SetActive(false);

        for (int i = 0; i < rewards.Length; ++i)
        {
            rewards[i].SetActive(false);
        }
        int starCount = (int)ExJsonData.GetField(data, "clear_rank");
        StartCoroutine(StarEffect(starCount));


        var heroTable = ExJsonData.GetField(data, "updated_player_remain_info");
        JsonData rewardTable = ExJsonData.GetField(data, "reward");

        SetHeroIcon(heroTable);

        // Across a level change, the gain is the rest of the old level plus every full level in
        // between plus the experience in the new level. Example: preLevel 5 with preExp 30 and a
        // level-5 requirement of 100, new level 7, level-6 requirement 150, account_exp 10: 70 +
        // 150 + 10 = 230.
        int totalExp = 0;

        // 레벨이 이전과 다르다면 이전 경험치부터 레벨 까지의 총 합 
        if (preLevel != (int)ExJsonData.GetField(data, "account_lv"))
        {
            totalExp += experianceInfo.GetAccoutExp(preLevel.ToString()) - preExp;

            for (int i = preLevel + 1; i < (int)ExJsonData.GetField(data, "account_lv"); ++i)
            {
                totalExp += experianceInfo.GetAccoutExp(i.ToString());
            }
            totalExp += (int)ExJsonData.GetField(data, "account_exp");
        }
        else
        {
            totalExp = (int)ExJsonData.GetField(data, "account_exp") - preExp;
        }

        // Gold comes from the "gold" field of the reward object, while account level and
        // experience come from the top level of the result.
        StartCoroutine(ResultAnimation(data, (int)ExJsonData.GetField(data, "clear_rank"), (int)ExJsonData.GetField(data, "account_lv"), totalExp, (int)ExJsonData.GetField(rewardTable, "gold"), heroTable, rewardTable));
    }

    /// <summary>
    /// Entry point for a loss. It shows the defeat panel, shows and binds both buttons at once with
    /// no tutorial, fills the gold labels and records the loss.
    /// </summary>
    public void OnLose(string stageId, int gold, int loseCount, Action onResultFinish)
    {
        mOnResultFinish = onResultFinish;
        
        mStageId = stageId;

        GoogleAnalyticsLog.GetInstance.LoseStage();
        PlayLoseSound();
        victoryWin.SetActive(false);
        failWin.SetActive(true);


        retryBtn.gameObject.SetActive(true);
        nextBtn.gameObject.SetActive(true);

        SetBtn(false);

        loseGold.text = StageInvasionInfo.GetInstance.LoseLostGold.ToString("#,###");
        // Gold needed next time is the passed gold plus the per-loss amount for every earlier
        // loss. Example: gold 1000, LoseLostGold 200 and loseCount 3 give 1000 + 400, shown as
        // "1,400".
        nextWindGold01.text = (gold + StageInvasionInfo.GetInstance.LoseLostGold * (loseCount - 1)).ToString("#,###");
        nextWindGold02.text = StageInvasionInfo.GetInstance.LoseLostGold.ToString("#,###");
        MonoSingletonWithCreate<PlayRecords>.GetInstance.LoseBattle();
    }



    /// <summary>
    /// Sets the named layer on target and, through recursion, on every descendant at any depth.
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
