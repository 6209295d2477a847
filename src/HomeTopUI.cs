/*
 * Drives the home screen's top bar. It fills the level, name, experience, VIP and hero icon from
 * PlayerContext, shows or hides the resource counters and content buttons, and opens the popup or
 * view behind each button. Awake builds the UI and subscribes to PlayerContext account and
 * event-quest events, and OnDestroy removes those subscriptions. OnEnable rechecks the mailbox and
 * resets the side menu. Content buttons come in enabled/disabled pairs chosen by
 * ContentsLimitManager, and most content openers first leave stage mode and pan the world map
 * camera to a matching landmark when the world prefab is present.
 */
using UnityEngine;

using LitJson;

using TELRIVIO;


public class HomeTopUI : MonoBehaviour
{
    [SerializeField]
    GameObject inHomeUI;


    /// <summary>
    /// Toggles only the account block; the resource counters and side menus keep their state.
    /// </summary>
    public void ShowAccountUI(bool value)
    {
        inHomeUI.SetActive(value);
    }


    [SerializeField]
    GameObject resources;
    /// <summary>
    /// Child counters of resources, looked up by name in Awake, so SetPlayerResources needs Awake
    /// to have run first.
    /// </summary>
    GameObject stamainaUI, goldUI, caratUI, areanMedalUI;

    public enum ViewResoures
    {
        none, off_resorces, stamina, arena, event_quest
    };
    /// <summary>
    /// The container is switched on first, so every mode except none ends with it visible, and each
    /// of those modes then sets all four counters explicitly, so the result never depends on the
    /// previous mode.
    /// </summary>
    public void SetPlayerResources(ViewResoures res)
    {
        resources.SetActive(true);

        switch (res)
        {
            // none undoes the activation above and leaves the four counters as they were.
            case ViewResoures.none:
                resources.SetActive(false);
                break;
            case ViewResoures.off_resorces:

                stamainaUI.SetActive(false);
                goldUI.SetActive(false);
                caratUI.SetActive(false);
                areanMedalUI.SetActive(false);
                break;
            // stamina also rechecks whether the event quest entry should be visible.
            case ViewResoures.stamina:
                EventQuestButtonObject.SetActive(PlayerContext.GetInstance.isOpenEventQuest());

                stamainaUI.SetActive(true);
                goldUI.SetActive(true);
                caratUI.SetActive(true);
                areanMedalUI.SetActive(false);
                break;
            case ViewResoures.arena:
                stamainaUI.SetActive(false);
                goldUI.SetActive(false);
                caratUI.SetActive(false);
                areanMedalUI.SetActive(true);
                break;
            // event_quest hides its own entry button as well as every counter.
            case ViewResoures.event_quest:
                EventQuestButtonObject.SetActive(false);

                stamainaUI.SetActive(false);
                goldUI.SetActive(false);
                caratUI.SetActive(false);
                areanMedalUI.SetActive(false);
                break;
        }
    }



    [SerializeField]
    private UILabel lv_ui;
    [SerializeField]
    private UILabel nickname;
    [SerializeField]
    private UITexture heroIcon;

    [SerializeField]
    private UIProgressBar expBar;
    [SerializeField]
    private UILabel expLabel;

    [SerializeField]
    private TweenPosition[] cloudAnis;
    /// <summary>
    /// Returns only the first cloud tween; an empty array throws IndexOutOfRangeException.
    /// </summary>
    public TweenPosition getCloudAni()
    {
        return cloudAnis[0];
    }

    [SerializeField]
    private UILabel vipLevel;

    [SerializeField]
    GameObject LeftAndRight;

    [SerializeField]
    GameObject BtnCashMarket;

    [SerializeField]
    GameObject BtnTreasureMarket, BtnTreasureMarketDisabled;
    [SerializeField]
    GameObject BtnTraining, BtnTrainingDisabled;
    [SerializeField]
    GameObject BtnArena, BtnArenaDisabled;

    [SerializeField]
    GameObject BtnDailyDungeon, BtnDailyDungeonDisabled;
    [SerializeField]
    GameObject BtnConditionDungeon, BtnConditionDungeonDisabled;
    [SerializeField]
    GameObject BtnMonsterDungeon, BtnMonsterDungeonDisabled;

    [SerializeField]
    GameObject BtnInvaion, BtnInvaionDisabled;

    
    [SerializeField]
    private MoveAnimation openAni1;
    [SerializeField]
    private RotateAnimation openAni2;

    [SerializeField]
    private MoveAnimation closeAni1;
    [SerializeField]
    private RotateAnimation closeAni2;
    /// <summary>
    /// Selects which animation pair OpenSideMenu plays next; OnEnable resets it to closed.
    /// </summary>
    bool sideMenuOpened = false;


    [SerializeField]
    private GameObject EventHighLight;



    /// <summary>
    /// Found by scene path in InitUI rather than serialized, and also toggled by
    /// SetPlayerResources.
    /// </summary>
    GameObject EventQuestButtonObject;


    WorldMapCameraController _Wmcc;
    WorldMapCameraController Wmcc
    {
        get
        {
            // Cached after the first lookup; without the instantiated world prefab (the tutorial)
            // it stays null.
            if (_Wmcc == null)
            {
                // GameObject.Find returns only active objects, so an inactive world also yields
                // null and the lookup is tried again on the next access.
                GameObject world = GameObject.Find("UIRoot/World Root/World(Clone)");
                if (world != null)
                    _Wmcc = world.GetComponent<WorldMapCameraController>();
            }
            return _Wmcc;
        }
    }


    void Awake()
    {
        // InitUI runs before the counters below are looked up and does not touch them.
        InitUI();

        Transform resourceTrans = this.resources.transform;
        // If a child is missing, Find returns null and reading .gameObject throws.
        stamainaUI = resourceTrans.Find("stamina").gameObject;
        goldUI = resourceTrans.Find("gold").gameObject;
        caratUI = resourceTrans.Find("carat").gameObject;
        areanMedalUI = resourceTrans.Find("arenaMedal").gameObject;

        // The three account events share one handler that recomputes the bar, labels and VIP text.
        PlayerContext.GetInstance.onAccountLvChange += SetAccountInfo;
        PlayerContext.GetInstance.onAccoutExpChange += SetAccountInfo;
        PlayerContext.GetInstance.onVIPLevelChange += SetAccountInfo;
        // onChangeEventQuest delivers a bool that directly shows or hides the event highlight.
        PlayerContext.GetInstance.onChangeEventQuest += ChangeEventHighLight;

        PopupGenerator.GetInstance.DropUiLoading(100);
    }
    
    void OnEnable()
    {
        // Each enable clears existNewMail and asks the server again.
        RequestNewMail();

        // Stopping the close animations and resetting the flag makes the next OpenSideMenu click
        // play the opening pair.
        closeAni1.StopAnimation();
        closeAni2.StopAnimation();
        sideMenuOpened = false;
    }

    void OnDestroy()
    {
        heroIcon.mainTexture = null;
        // Removing exactly the handlers added in Awake keeps PlayerContext from calling into this
        // destroyed component.
        if (PlayerContext.GetInstance != null)
        {
            PlayerContext.GetInstance.onAccountLvChange -= SetAccountInfo;
            PlayerContext.GetInstance.onAccoutExpChange -= SetAccountInfo;
            PlayerContext.GetInstance.onVIPLevelChange -= SetAccountInfo;
            PlayerContext.GetInstance.onChangeEventQuest -= ChangeEventHighLight;
        }
    }

    /// <summary>
    /// The bar fill is Exp divided by the requirement for Level+1; for example, Exp 50 with 200
    /// needed gives 0.25. When that lookup returns a negative value, the current level's
    /// requirement is used instead.
    /// </summary>
    void SetAccountInfo()
    {
        ExperienceInfo expInfo = ExperienceInfo.GetInstance;
        int neednext = expInfo.GetAccoutExp((PlayerContext.GetInstance.Level+1).ToString());
        if (neednext >= 0)
        {
            // The float cast avoids integer division, which would turn 50/200 into 0.
            expBar.value = (float)PlayerContext.GetInstance.Exp / neednext;
        }
        else
        {
            expBar.value = (float)PlayerContext.GetInstance.Exp / expInfo.GetAccoutExp(PlayerContext.GetInstance.Level.ToString());
        }
        // The label shows raw experience, not the bar's fraction.
        expLabel.text = "EXP "+PlayerContext.GetInstance.Exp.ToString();
       vipLevel.text = PlayerContext.GetInstance.VIPLevel.ToString();
        lv_ui.text = PlayerContext.GetInstance.Level.ToString();
    }

    void InitUI()
    {
        PlayerContext pc = PlayerContext.GetInstance;
        IOCharacterBaseInfo characterBaseInfo = IOCharacterBaseInfo.GetInstance;

        // Absolute path into topUI(Clone); the object must be active for GameObject.Find to return
        // it, or the next line throws.
        EventQuestButtonObject = GameObject.Find("UIRoot/NGUI UI Root/Camera/UI/topUI(Clone)/default/LeftMenu/eventquest");
        EventQuestButtonObject.SetActive(pc.isOpenEventQuest());

        lv_ui.text = pc.Level.ToString();
        nickname.text = pc.UserName;
        
        CommonHeroInfo cInfo = HeroManager.GetInstance.GetAcquiredHeroById(pc.PresedentCharacter);

        IconLoader.GetInstance.LoadIcon(IconLoader.ICON.CHARACTER, cInfo.icon, heroIcon);

        // Plain assignment replaces any earlier handler. A name change reruns all of InitUI, which
        // reloads the icon, recomputes account info, reassigns this handler and queries the
        // inventory again.
        pc.OnUserNameChange = delegate () {
            InitUI();
        };

        SetAccountInfo();

        ShowBottomSide(true);

        IABManager.GetInstance.QueryInventory();

        EventHighLight.SetActive(PlayerContext.GetInstance.getMainEventQuestState());
    }

    /// <summary>
    /// Refreshes only the hero icon and leaves the labels as they are.
    /// </summary>
    public void OnPresedentHeroChange()
    {
        CommonHeroInfo cInfo = HeroManager.GetInstance.GetAcquiredHeroById(PlayerContext.GetInstance.PresedentCharacter);
        IconLoader.GetInstance.LoadIcon(IconLoader.ICON.CHARACTER, cInfo.icon, heroIcon);
    }

    /// <summary>
    /// True once the server reports unread mail; it is cleared when the mailbox opens and at each
    /// new request.
    /// </summary>
    public bool existNewMail { get; private set; }
    void RequestNewMail()
    {
        existNewMail = false;
        NetworkManager nm = NetworkManager.GetInstance;
        // The reply arrives later in ReceiveCheckMail, and existNewMail stays false until then.
        nm.RequestProtocol2("check_mailbox", new JsonData(), ReceiveCheckMail);
    }

    void ReceiveCheckMail(JsonData data)
    {
        // LitJson's explicit bool cast requires "unread" to be a JSON boolean.
        existNewMail = (bool)data["unread"];
        // This only switches the mail highlight on and never turns it off.
        if (existNewMail)
        {
            HighLightManager.GetInstance.MailOn();
        }
    }

    public void OpenMailBox()
    {
        MailUI mailUI = PopupContainer.GetPopupUI(UIView.OverlayViewName.mail).GetComponent<MailUI>();
        mailUI.gameObject.GetComponent<UIView>().OpenUI();
        // The flag is passed before it is cleared, so MailUI still sees whether unread mail
        // existed.
        mailUI.OpenUI(existNewMail);
        existNewMail = false;
    }

    public void OpenDailyQuest()
    {
        GameObject questObj = PopupContainer.GetPopupUI(UIView.OverlayViewName.daily_quest);
        // The popup is fetched now, but it opens only in the callback after the quest list has
        // arrived.
        QuestManager.GetInstance.RequestQuestList(delegate ()
        {
            questObj.GetComponent<UIView>().OpenUI();
        });
    }



    public void OpenHeroManage()
    {
        GameObject goUI = ViewContainer.GetViewUI(UIView.BaseViewName.hero_manage_view);
        // Skips OpenUI when the view is already shown.
        if(goUI.activeSelf == false)
            goUI.GetComponent<UIView>().OpenUI();
    }

    public void OpenEventQuest()
     {
        GameObject goUI = ViewContainer.GetViewUI(UIView.BaseViewName.event_quest);
        if (goUI.activeSelf == false)
            goUI.GetComponent<UIView>().OpenUI();
    }

    public void OpenMainQuest()
    {
        GameObject questObj = PopupContainer.GetPopupUI(UIView.OverlayViewName.main_quest);
        QuestManager.GetInstance.RequestQuestList(delegate ()
        {
            questObj.GetComponent<UIView>().OpenUI();
        });
    }

    public void OpenAccountInfo()
    {
        GameObject goUI = PopupContainer.GetPopupUI(UIView.OverlayViewName.account_info);
        goUI.GetComponent<UIView>().OpenUI();
    }

    public void OpenDirectGoldPurchase()
    {
        GameObject goUI = PopupContainer.GetPopupUI(UIView.OverlayViewName.buy_popup_gold);
        goUI.GetComponent<UIView>().OpenUI();
    }

    public void OpenDirectStaminaPurchase()
    {
        GameObject goUI = PopupContainer.GetPopupUI(UIView.OverlayViewName.buy_popup_stamina);
        goUI.GetComponent<UIView>().OpenUI();
    }


    /// <summary>
    /// Shows a fixed temporary text popup in place of a purchase screen.
    /// </summary>
    public void OpenDirectCaratPurchse()
    {
        SimplePopupUI.PopupUIToTempText("준비중입니다.");
    }

    public void OpenOptionUI()
    {
        GameObject goUI = PopupContainer.GetPopupUI(UIView.OverlayViewName.option_ui);
        goUI.GetComponent<UIView>().OpenUI();
    }

    public void OpenChatUI()
    {
        GameObject goUI = TopViewContainer.GetTopViewUI(UIView.TopViewName.chatting);
        ChattingManager manager = goUI.GetComponent<ChattingManager>();
        // The view is opened before SetPushMode is applied to its ChattingManager.
        goUI.GetComponent<UIView>().OpenUI();
        manager.SetPushMode();
    }

    #region BottomSide

    /// <summary>
    /// show affects only LeftAndRight. The content buttons are re-evaluated either way, and the
    /// cash market button is always on.
    /// </summary>
    public void ShowBottomSide(bool show)
    {
        LeftAndRight.SetActive(show);

        BtnCashMarket.SetActive(true);
        ShowContentButton(BtnTreasureMarket, BtnTreasureMarketDisabled, "TreasureMarket");
        ShowContentButton(BtnTraining, BtnTrainingDisabled, "Training");
        ShowContentButton(BtnArena, BtnArenaDisabled, "Arena");
        ShowContentButton(BtnDailyDungeon, BtnDailyDungeonDisabled, "DailyDungeon");
        ShowContentButton(BtnConditionDungeon, BtnConditionDungeonDisabled, "ConditionDungeon");
        ShowContentButton(BtnInvaion, BtnInvaionDisabled, "SnapShot");
    }

    /// <summary>
    /// Exactly one object of the pair ends up active, depending on the content check.
    /// </summary>
    void ShowContentButton(GameObject btn, GameObject disabled, string contentName)
    {
        bool isAccessable = ContentsLimitManager.GetInstance.IsAccessableContent(contentName);
        btn.SetActive(isAccessable);
        disabled.SetActive(!isAccessable);
    }

    /// <summary>
    /// Maps a disabled button by reference to the same content key that ShowBottomSide uses; any
    /// other button leaves the name empty, so no popup appears.
    /// </summary>
    public void OnClickContentDisabledButton(GameObject button)
    {

        string contentName = string.Empty;
        if (button == BtnTreasureMarketDisabled)
        {
            contentName = "TreasureMarket";
        }
        else if (button == BtnTrainingDisabled)
        {
            contentName = "Training";
        }
        else if (button == BtnArenaDisabled)
        {
            contentName = "Arena";
        }
        else if (button == BtnDailyDungeonDisabled)
        {
            contentName = "DailyDungeon";
        }
        else if (button == BtnConditionDungeonDisabled)
        {
            contentName = "ConditionDungeon";
        }
        else if (button == BtnInvaionDisabled)
        {
            contentName = "SnapShot";
        }

        if (!string.IsNullOrEmpty(contentName))
        {
            // The message is the access condition text from ContentsLimitManager, shown with a
            // confirm button.
            string message = ContentsLimitManager.GetInstance.GetAccessConditionStr(contentName);
            Debug.Log(message);
            PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>()
                .SetPopupByRawstring(message, "Common_Button_Confirm");
        }
    }

    /// <summary>
    /// Leaves stage mode, pans the camera to the CashMarket landmark when the world is active, then
    /// opens the cash market on its carat tab.
    /// </summary>
    public void OpenCashCaratMarket()
    {
        if (Wmcc != null)
            Wmcc.closeStageMode();
        if (Wmcc != null && Wmcc.gameObject.activeSelf)
        {
            GameObject cashMarket = GameObject.Find("UIRoot/World Root/World(Clone)/world_object/dungeons/generalObject/CashMarket");
            Wmcc.MoveToStagePosition(cashMarket.transform.position);
        }

        GameObject marketObj = ViewContainer.GetViewUI(UIView.BaseViewName.market_cash);
        // A market that is already visible is left alone, and its tab is not changed.
        if (!marketObj.activeInHierarchy)
        {
            CashMarketUI marketUI = marketObj.GetComponent<CashMarketUI>();
            // Switching the object on and back off lets Unity run its activation callbacks,
            // provided its parents are active, before OpenUI and the tab selection.
            marketObj.SetActive(true);
            marketObj.SetActive(false);
            marketObj.GetComponent<UIView>().OpenUI();
            marketUI.OnCaratTabSelect();

        }

    }

    /// <summary>
    /// Same flow as OpenCashCaratMarket, but ends on the recommended tab.
    /// </summary>
    public void OpenCashRecommendedMarket()
    {
        if (Wmcc != null)
            Wmcc.closeStageMode();
        if (Wmcc != null && Wmcc.gameObject.activeSelf)
        {
            GameObject cashMarket = GameObject.Find("UIRoot/World Root/World(Clone)/world_object/dungeons/generalObject/CashMarket");
            Wmcc.MoveToStagePosition(cashMarket.transform.position);
        }

        GameObject marketObj = ViewContainer.GetViewUI(UIView.BaseViewName.market_cash);
        if (!marketObj.activeInHierarchy)
        {
            CashMarketUI marketUI = marketObj.GetComponent<CashMarketUI>();
            marketObj.SetActive(true);
            marketObj.SetActive(false);
            marketObj.GetComponent<UIView>().OpenUI();
            marketUI.OnRecommendTabSelect();

        }
    }

    /// <summary>
    /// Unlike the cash market, this reopens and calls Init on every call, even if the view is
    /// already visible.
    /// </summary>
    public void OpenTreasureMarket()
    {
        if (Wmcc != null)
            Wmcc.closeStageMode();
        if (Wmcc != null && Wmcc.gameObject.activeSelf)
        {
            GameObject treasureBox = GameObject.Find("UIRoot/World Root/World(Clone)/world_object/dungeons/generalObject/Treasurebox");
            Wmcc.MoveToStagePosition(treasureBox.transform.position);
        }

        GameObject marketObj = ViewContainer.GetViewUI(UIView.BaseViewName.market_newtreasure);
        marketObj.GetComponent<UIView>().OpenUI();
        marketObj.GetComponent<MarketNewUI>().Init();
    }

    /// <summary>
    /// True only until the first OpenTraining; every later open refreshes the scroll view.
    /// </summary>
    bool trainingFirst = true;
    public void OpenTraining()
    {
        if (Wmcc != null)
            Wmcc.closeStageMode();
        //튜토리얼 씬에서 예외처리
        if (Wmcc != null && Wmcc.gameObject.activeSelf)
        {
            GameObject trainingRoom = GameObject.Find("UIRoot/World Root/World(Clone)/world_object/dungeons/generalObject/TrannigRoom");
            Wmcc.MoveToStagePosition(trainingRoom.transform.position);
        }

        GameObject trainingObj = ViewContainer.GetViewUI(UIView.BaseViewName.training_reform);
        TrainingUI trainingUI = trainingObj.GetComponent<TrainingUI>();
        trainingObj.GetComponent<UIView>().OpenUI();
        // Sorting comes before the refresh, so a later DataUpdated sees the heroes in sorted
        // order.
        HeroManager.GetInstance.SortAllHeroes();
        if (!trainingFirst)
        {
            trainingUI.customScrollView.DataUpdated();
        }

        trainingFirst = false;
    }

    public void OpenArena()
    {
        if (Wmcc != null)
            Wmcc.closeStageMode();
        if (Wmcc != null && Wmcc.gameObject.activeSelf)
        {
            GameObject arena = GameObject.Find("UIRoot/World Root/World(Clone)/world_object/dungeons/special/Arena");
            Vector3 pos = arena.transform.position;
            Wmcc.MoveToStagePosition(pos);
        }

        GameObject arenaObj = ViewContainer.GetViewUI(UIView.BaseViewName.arena);
        arenaObj.GetComponent<UIView>().OpenUI();
    }

    /// <summary>
    /// Same pattern as OpenArena, using the Treasure landmark and the treasure_gold_dungeon view.
    /// </summary>
    public void OpenDailyDungeon()
    {
        if (Wmcc != null)
            Wmcc.closeStageMode();
        if (Wmcc != null && Wmcc.gameObject.activeSelf)
        {
            GameObject TreasureDungeon = GameObject.Find("UIRoot/World Root/World(Clone)/world_object/dungeons/special/Treasure");
            Vector3 pos = TreasureDungeon.transform.position;
            Wmcc.MoveToStagePosition(pos);
        }

        GameObject dailyObj = ViewContainer.GetViewUI(UIView.BaseViewName.treasure_gold_dungeon);
        dailyObj.GetComponent<UIView>().OpenUI();
    }

    public void OpenConditionDungeon()
    {
        if (Wmcc != null)
            Wmcc.closeStageMode();
        if (Wmcc != null && Wmcc.gameObject.activeSelf)
        {
            GameObject ScholarDungeon = GameObject.Find("UIRoot/World Root/World(Clone)/world_object/dungeons/special/Scholar");
            Vector3 pos = ScholarDungeon.transform.position;
            Wmcc.MoveToStagePosition(pos);
        }

        GameObject conObj = ViewContainer.GetViewUI(UIView.BaseViewName.scholarDungeons);
        conObj.GetComponent<UIView>().OpenUI();
    }

    /// <summary>
    /// Picks the first open monster dungeon key and opens the difficulty popup with that key's
    /// stage list.
    /// </summary>
    public void OpenMonsterDungeon()
    {
        if (Wmcc != null)
            Wmcc.closeStageMode();
        if (Wmcc != null && Wmcc.gameObject.activeSelf)
        {
            GameObject MonsterDungeon = GameObject.Find("UIRoot/World Root/World(Clone)/world_object/dungeons/special/Monster");
            Wmcc.MoveToStagePosition(MonsterDungeon.transform.position);
        }

        StageListInfo stagelistInfo = StageListInfo.GetInstance;
        StageTypeTimeInfo stageTimeInfo = StageTypeTimeInfo.GetInstance;

        string[] monKeys = {StageTypeTimeInfo.KEY_MONSTER01, StageTypeTimeInfo.KEY_MONSTER02, StageTypeTimeInfo.KEY_MONSTER03,
                        StageTypeTimeInfo.KEY_MONSTER04, StageTypeTimeInfo.KEY_MONSTER05, StageTypeTimeInfo.KEY_MONSTER06, StageTypeTimeInfo.KEY_MONSTER07 };

        // Fallback key when every monster dungeon is closed.
        string prefKeyMonster = StageTypeTimeInfo.KEY_MONSTER01;

        // Stays null when every dungeon is closed, and is passed to SetDifficultyUI as null.
        int[] stagelist = null;

        //하나의 몬스터 던전이라도 열려있으면 해당 던전으로 이동됨.
        //몬스터 던전이 전부 닫혀있을 경우 데이터 초기값으로 이동됨.
        for (int i = 0; i < monKeys.Length; i++)
        {
            // The keys are checked in order; for example, if 01 and 02 are closed and 03 is open,
            // KEY_MONSTER03 and its stage list are used.
            string monKey = monKeys[i];
            if (Singleton<StageTypeTimeInfo>.GetInstance.IsOpenedDungeon(monKey))
            {
                prefKeyMonster = monKey;
                stagelist = stagelistInfo.GetMonsterStageList(prefKeyMonster);
                break;
            }
        }

        GameObject diffObj = PopupContainer.GetPopupUI(UIView.OverlayViewName.difficulty);
        diffObj.GetComponent<UIView>().OpenUI();
        // The stage list is set before the title and description.
        diffObj.GetComponent<DifficultyUI>().SetDifficultyUI(stagelist);
        diffObj.GetComponent<DifficultyUI>().SetTitleAndDesc(prefKeyMonster);

    }

    public void OpenInventory()
    {
        GameObject invenObj = ViewContainer.GetViewUI(UIView.BaseViewName.inventory);
        invenObj.GetComponent<UIView>().OpenUI();
    }

    #endregion

    public void OpenCouponUI()
    {
        GameObject popup = PopupContainer.GetPopupUI(UIView.OverlayViewName.coupon_popup);
        popup.GetComponent<UIView>().OpenUI();
    }

    #region Event

    public void ClickScenarioButton()
    {
        // Stage mode is closed only when the UI flow is not based on the world map.
        if (MonoSingleton<UIFlow>.GetInstance.basedType != UIFlow.BasedType.WORLDMAP)
        {
            if (Wmcc != null)
                Wmcc.closeStageMode();
        }

        // With a world present, the camera pans to naviPos and stage mode starts with the name of
        // the last stage; without one, nothing happens.
        if (Wmcc != null)
        {
            WorldmapStage worldFormat = GameObject.Find("UIRoot/World Root/World(Clone)/world_object/dungeons/stages").GetComponent<WorldmapStage>();
            var name = worldFormat.LastStageObjName;
            Wmcc.MoveToStagePosition(worldFormat.naviPos.position);
           

            MonoSingleton<UIFlow>.GetInstance.StageMode(name);
        }

    }

    public void ActiveEventHighLight(bool isActive)
    {
        EventHighLight.SetActive(isActive);
    }

    #endregion

    public void OpenInvasion()
    {
        InvasionUI.OpenUI();
    }

    /// <summary>
    /// Each click alternates between the opening and closing animation pairs.
    /// </summary>
    public void OpenSideMenu()
    {
        if(sideMenuOpened == false)
        {
            openAni1.StartAnimation();
            openAni2.StartAnimation();
            sideMenuOpened = true;
        }
        else
        {
            closeAni1.StartAnimation();
            closeAni2.StartAnimation();
            sideMenuOpened = false;
        }
    }
    /// <summary>
    /// Handler for onChangeEventQuest; it has the same effect as ActiveEventHighLight.
    /// </summary>
    public void ChangeEventHighLight(bool value)
    {
        EventHighLight.SetActive(value);
    }
}
