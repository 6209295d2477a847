/*
 * Shows the ready panel for one stage: the description, reward icons, stamina cost and remaining
 * run count, plus which button groups are visible. SetStageInfo fills all of this from stage
 * config, time-limit config and play records, and rebinds every button handler. It runs again
 * whenever PlayRecords raises a clear or limit change. The buttons lead to deck setting for a
 * normal run, to a paid reset gated by VIP level, or to a quick search that sends a "highpass"
 * request. The limit fields set in SetStageInfo are the shared state that OpenDeckSetting and
 * QuickSearchBtn read later. The response updates limit records, account level and experience,
 * then opens a result popup that shows the gains measured against values saved just before the
 * request.
 */
using DarkTonic.MasterAudio;
using LitJson;
using TELRIVIO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WorldStageInfoUI : MonoBehaviour {

    [SerializeField]
    SJLabel stageNameLabel;
    [SerializeField]
    SJLabel stageDescLabel;
    [SerializeField]
    GameObject reamainCountObj;
    [SerializeField]
    UILabel remainCountLabel;
	[SerializeField]
	Color remainEnoughColor;
	[SerializeField]
	Color remainLackColor;
    [SerializeField]
    GameObject[] monstersObjs;
    [SerializeField]
    HeroIconBox[] monstersIconBoxs;
    [SerializeField]
    GameObject[] rewardsObjs;
    [SerializeField]
    UITexture[] rewardsIcons;


    /// <summary>
    /// FirstSearchBtns, NotFirstSearchBtns, NotFirstSearchBtn, ResetBtn and QuickBlock are the five
    /// objects switched by ActiveBtns.
    /// </summary>
    [SerializeField]
    GameObject FirstSearchBtns;
    [SerializeField]
    GameObject FirstSearchBtn;
    [SerializeField]
    GameObject NotFirstSearchBtns;
    [SerializeField]
    GameObject NotFirstSearchBtn;
    [SerializeField]
    GameObject ResetBtn;
    [SerializeField]
    GameObject QuickBlock;
    [SerializeField]
    UIButton[] searchBtns;
    [SerializeField]
    UILabel[] staminaLabels;
    [SerializeField]
    UIButton resetBtn;
    [SerializeField]
    GameObject quickSearchObj;
    [SerializeField]
    UIButton quickSearchBtnOn;
    [SerializeField]
    UIButton quickSearchBtnOff;
    [SerializeField]
    UIButton quickSearchSingleBtn;
    [SerializeField]
    UIButton quickSearchContinuosBtn;
    [SerializeField]
    UILabel maxHighPassLabel;
    [SerializeField]
    UILabel highPassItemCountLabel;
    [SerializeField]
    UITexture UIHerotextureImage;

    /// <summary>
    /// Zero means no stage is set; SendGA sends nothing and SetStageInfo stops after the hero
    /// texture in that case.
    /// </summary>
    int stageId;
    /// <summary>
    /// After SetStageInfo at most one of these is true. When both are false the stage has no run
    /// limit, and the quick search cap falls back to the general highpass maximum.
    /// </summary>
    bool enteranceLimited = false;
    bool completeLimited = false;
    int enteranceLimit;
    int completeLimit;
	/// <summary>
	/// Runs already used against whichever limit is active.
	/// </summary>
	int limitConsumeCount;
    int requiredStamina;

	/// <summary>
	/// Runs a continuous quick search may do at once, i.e. the limit minus the runs used, or the
	/// general maximum.
	/// </summary>
	int maxHighpassCount;
	/// <summary>
	/// Owned pass items, cached in SetStageInfo; QuickSearchBtn compares this cached value against
	/// the runs requested.
	/// </summary>
	int highPassItemCount;

    /// <summary>
    /// Saved in RequestHighpass before the request, so SetHighpass can show how much was gained.
    /// </summary>
    int formerExp;
    int formerGold;
    int formerLevel;

    /// <summary>
    /// Each of these properties looks up its singleton on every access; nothing is cached here.
    /// </summary>
    TELRIVIO.StageBaseInfo stageBaseInfo { get { return Singleton<TELRIVIO.StageBaseInfo>.GetInstance; } }
    TELRIVIO.StageTimeInfo stageTimeInfo { get { return Singleton<TELRIVIO.StageTimeInfo>.GetInstance; } }
    TELRIVIO.StageTypeTimeInfo stageTypeTimeInfo { get { return Singleton<TELRIVIO.StageTypeTimeInfo>.GetInstance; } }
    PlayerContext playerContext { get { return MonoSingletonWithCreate<PlayerContext>.GetInstance; } }
    VIPSystemInfo vipInfo { get { return Singleton<VIPSystemInfo>.GetInstance; } }
    MaterialManager materialManager { get { return Singleton<MaterialManager>.GetInstance; } }
    GeneralInfo generalInfo { get { return Singleton<GeneralInfo>.GetInstance; } }
    VIPHeroStageResetInfo vipHeroStageInfo { get { return Singleton<VIPHeroStageResetInfo>.GetInstance; } }

    PlayRecords playRecords { get { return MonoSingletonWithCreate<PlayRecords>.GetInstance; } }

    void Awake ()
    {
        // Both record events re-run SetStageInfo with the current stageId, so the panel redraws
        // after records change.
        playRecords.onClearRecordChange += ResetStageInfo;
        playRecords.onLimitRecordChange += ResetStageInfo;
        //OnOpen
        PlayOpenSound();
        // A stageId still at 0 makes this a no-op.
        SendGA();
    }

    void SendGA()
    {
        if(stageId != 0)
        {
            Singleton<GoogleAnalyticsLog>.GetInstance.StageReadyView(stageId.ToString());
        }
    }

    void RestoreSendGA()
    {
        // Runs on GameContext rather than this object, so the wait is not tied to this object's
        // coroutines; WaitOneFrame drops the call if the panel is inactive by then.
        MonoSingletonWithCreate<GameContext>.GetInstance.StartCoroutine(WaitOneFrame(SendGA));   
    }

    IEnumerator WaitOneFrame(System.Action action)
    {
        yield return new WaitForEndOfFrame();
        if(gameObject.activeSelf && action != null)
        {
            action();
        }
    }

	void PlayOpenSound(){
        MasterAudio.PlaySound("Sound_Popup01");
	}
	
	void PlayCloseSound(){
		MasterAudio.PlaySound("Sound_Popup01");
	}

    public void SetStageInfo(int _stageId)
    {
        stageId = _stageId;

        // The hero texture is loaded only while it is empty, so later calls keep the first loaded
        // image.
        if (null == UIHerotextureImage.mainTexture)
        {
            MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.DIALGUE, Singleton<IOCharacterBaseInfo>.GetInstance.GetIcon("325004101"), UIHerotextureImage);
        }

        if (stageId == 0) return;

        //StageDesc
        stageDescLabel.SetTextByKey(stageBaseInfo.GetDesc(stageId.ToString()));

        //StageCount
        enteranceLimited = false;
        completeLimited = false;
        // A per-stage time condition takes precedence over a stage-type condition. Per-stage
        // consumption is looked up by stage id; type consumption is looked up by the type
        // condition id, so every stage mapped to that id reads the same count.
        if (stageBaseInfo.HasStageTimeCondtionId(stageId.ToString()))
        {
            if (stageTimeInfo.IsCompleteLimited(stageBaseInfo.GetStageTimeConditionId(stageId.ToString())))
            {
                completeLimited = true;
                completeLimit = stageTimeInfo.GetCompleteLimit(stageBaseInfo.GetStageTimeConditionId(stageId.ToString()));
                limitConsumeCount = playRecords.GetStageCompleteConsume(stageId.ToString());
            }
            else
            {
                enteranceLimited = true;
                enteranceLimit = stageTimeInfo.GetEnteranceLimit(stageBaseInfo.GetStageTimeConditionId(stageId.ToString()));
                limitConsumeCount = playRecords.GetStageEnteranceConsume(stageId.ToString());
            }
        }
        else if (stageBaseInfo.HasStageTypeTimeCondtionId(stageId.ToString()))
        {
            if (stageTypeTimeInfo.IsCompleteLimited(stageBaseInfo.GetStageTypeTimeConditionId(stageId.ToString())))
            {
                completeLimited = true;
                completeLimit = stageTypeTimeInfo.GetCompleteLimit(stageBaseInfo.GetStageTypeTimeConditionId(stageId.ToString()));
                limitConsumeCount = playRecords.GetStageCompleteConsume(stageBaseInfo.GetStageTypeTimeConditionId(stageId.ToString()));
            }
            else
            {
                enteranceLimited = true;
                enteranceLimit = stageTypeTimeInfo.GetEnteranceLimit(stageBaseInfo.GetStageTypeTimeConditionId(stageId.ToString()));
                limitConsumeCount = playRecords.GetStageEnteranceConsume(stageBaseInfo.GetStageTypeTimeConditionId(stageId.ToString()));
            }
        }
        else
        {
            enteranceLimited = false;
            completeLimited = false;
        }

		int highpassId = generalInfo.GetHighpassMaterialId();
		highPassItemCount =	materialManager.GetOwningMaterialCount(highpassId);
		highPassItemCountLabel.text = highPassItemCount.ToString ();

        //Rewards
        List<JsonData> _rewardStrings = stageBaseInfo.GetRewardIcon(stageId.ToString());

        // Each reward entry is a JSON pair of type and id. For example, 2 rewards in 4 slots show
        // slots 0 and 1 and hide slots 2 and 3, clearing their textures. An unknown type logs an
        // error and hides that slot, and the continue keeps it hidden.
        for (int i = 0; i < rewardsObjs.Length; i++)
        {
            if (i < _rewardStrings.Count)
            {
                var itemType = _rewardStrings[i][0].ToString();
                var id = _rewardStrings[i][1].ToString();

                if (itemType == "Equipment")
                {
					MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon (IconLoader.ICON.EQUIPMENT, Singleton<EquipmentBaseInfo>.GetInstance.GetIcon(id), rewardsIcons[i]);
                }
                else if (itemType == "Material")
                {
					MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon (IconLoader.ICON.MATERIAL, Singleton<MaterialBaseInfo>.GetInstance.GetIcon(id), rewardsIcons[i]);
                }
                else if (itemType == "Character")
                {
                    MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.CHARACTER, Singleton<IOCharacterBaseInfo>.GetInstance.GetIcon(id), rewardsIcons[i]);
                }
                else
                {
                    Debug.LogError(string.Format("{0} is not expected iconType", itemType));
                    rewardsObjs[i].SetActive(false);
                    continue;
                }
                rewardsObjs[i].SetActive(true);
            }
            else
            {
                rewardsObjs[i].SetActive(false);
                rewardsIcons[i].mainTexture = null;
            }
        }

        //Btns
        if (0 == playRecords.GetStageClearCount(stageId.ToString()))
        {
            ActiveBtns(true, false, false, false, false);
        }
        else if (enteranceLimited)
        {
            if (limitConsumeCount < enteranceLimit)
            {
                //정규 전투, 복수 퀘스트
                ActiveBtns(false, true, true, false, false);
            }
            else
            {
                //던전 전투

                //별 난이도
                if (stageId.ToString()[0] == '1' || stageId.ToString()[0] == '2')
                {
                    ActiveBtns(false, true, false, true, true);
                }
                else
                {
                    ActiveBtns(false, true, true, false, false);
                }
            }
        }
        else if (completeLimited)
        {
            if (limitConsumeCount < completeLimit)
            {
                //돌파전투
                ActiveBtns(false, true, true, false, false);
            }
            else
            {
                //별 난이도
                if (stageId.ToString()[0] == '1' || stageId.ToString()[0] == '2')
                {
                    ActiveBtns(false, true, false, true, true);
                }
                else
                {
                    ActiveBtns(false, true, true, false, false);
                }
            }
        }
        else
        {
            ActiveBtns(false, true, true, false, false);
        }
		
		//OpenDeckSettingUI
		EventDelegate del = new EventDelegate(this,"OpenDeckSetting");
		EventDelegate resetDel = new EventDelegate (this, "ResetStage");

		for(int i=0; i<searchBtns.Length; i++)
		{
			searchBtns[i].onClick = new List<EventDelegate>();
			searchBtns[i].onClick.Add(del);

		}
		resetBtn.onClick = new List<EventDelegate> ();
		resetBtn.onClick.Add (resetDel);

		// The quick search panel is opened and closed by these two delegates, and its two buttons
		// call QuickSearchBtn with false for a single run and true for a continuous one.
		EventDelegate activeDel = new EventDelegate(this,"QuickSerachBtnActive");
		activeDel.parameters[0].value = true;
		EventDelegate deactiveDel = new EventDelegate(this,"QuickSerachBtnActive");
		deactiveDel.parameters[0].value = false;
		EventDelegate singleDel = new EventDelegate(this,"QuickSearchBtn");
		singleDel.parameters[0].value = false;
		EventDelegate continuosDel = new EventDelegate(this,"QuickSearchBtn");
		continuosDel.parameters[0].value = true;

		quickSearchBtnOn.onClick = new List<EventDelegate>();
		quickSearchBtnOn.onClick.Add(activeDel);
		quickSearchBtnOff.onClick = new List<EventDelegate>();
		quickSearchBtnOff.onClick.Add(deactiveDel);
		quickSearchSingleBtn.onClick = new List<EventDelegate>();
		quickSearchSingleBtn.onClick.Add(singleDel);
		quickSearchContinuosBtn.onClick = new List<EventDelegate>();
		quickSearchContinuosBtn.onClick.Add(continuosDel);
		
		requiredStamina = stageBaseInfo.GetStaminaCount(stageId.ToString());
		for(int i=0; i<staminaLabels.Length; i++)
		{
			staminaLabels[i].text = requiredStamina.ToString();
		}

		// For example, a completion limit of 3 with 1 used shows 2; QuickSearchBtn recomputes the
		// same value before using it.
		if (completeLimited)
		{
			maxHighpassCount = completeLimit - limitConsumeCount;
		}
		else if (enteranceLimited)
		{
			maxHighpassCount = enteranceLimit - limitConsumeCount;
		}
		else
		{
			maxHighpassCount = generalInfo.GetHighpassMaxLimit();
		}
		maxHighPassLabel.text = maxHighpassCount.ToString();
    }

    void ResetStageInfo()
    {
        SetStageInfo(stageId);
    }

	/// <summary>
	/// The arguments map in order to FirstSearchBtns, NotFirstSearchBtns, NotFirstSearchBtn,
	/// ResetBtn and QuickBlock.
	/// </summary>
	public void ActiveBtns (bool firstSearch, bool secondSearch, bool serach, bool reset, bool quickBolck)
	{
		FirstSearchBtns.SetActive (firstSearch);
		NotFirstSearchBtns.SetActive (secondSearch);
		NotFirstSearchBtn.SetActive (serach);
		ResetBtn.SetActive (reset);
        QuickBlock.SetActive(quickBolck);
	}

	/// <summary>
	/// Uses the limit state cached by SetStageInfo. Only the active limit kind is checked. A true
	/// result from RequireStaminaPopup also stops here before deck setting opens for the stage id.
	/// </summary>
	void OpenDeckSetting ()
	{
		if (enteranceLimited)
		{
			if (limitConsumeCount >= enteranceLimit)
			{
				PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Popup_Need_EntranceLimit", "Common_Button_Confirm");
				return;
			}
		}
		else if (completeLimited)
		{
			if (limitConsumeCount >= completeLimit)
			{
				PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Popup_Need_CompleteLimit", "Common_Button_Confirm");
				return;
			}
		}

		//Max Stamina Check
		if (PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().RequireStaminaPopup(requiredStamina))
		{
			return;
		}
		GameObject deckSetting = ViewContainer.GetViewUI(UIView.BaseViewName.deck_setting);
		DeckSettingUI deckSettingUI = deckSetting.GetComponent<DeckSettingUI>();
		deckSettingUI.OpenDeckSettingUI(stageId.ToString());
	}

    void ResetStage ()
    {
        int currentVIPLevel = playerContext.VIPLevel;
        int resetCount = playRecords.GetResetCount(stageId.ToString());
        // The reset about to be bought is number resetCount + 1; for example, after 1 reset the
        // lookup is for reset 2, and -1 means no further reset is configured.
        int requiredVIPLevel = vipHeroStageInfo.GetVipLevel(resetCount + 1);
        if (requiredVIPLevel == -1)
        {
            PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Stage_Required_LimitReset", "Common_Button_Confirm");
        }
        else if (currentVIPLevel < requiredVIPLevel)
        {
            // The first reset and later resets use different popup texts, each showing the
            // required VIP level.
            if (resetCount == 0)
            {
                PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Stage_Required_NeedVIPLevel01", new string[] {requiredVIPLevel.ToString()},"Common_Button_Confirm");
            }
            else
            {
                PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Stage_Required_NeedVIPLevel02", new string[] { requiredVIPLevel.ToString() }, "Common_Button_Confirm");
            }
        }
        else
        {
            int price = vipHeroStageInfo.GetPrice(resetCount + 1);
            EventDelegate del = new EventDelegate(this, "ResetStageBtn");
            // The price is bound into the confirm delegate, so ResetStageBtn receives the same
            // value the popup showed.
            del.parameters[0].value = price;
            PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetCurrentDirectPopup("Stage_Required_BuyEntrnaceLimit", price, PopupUI.currentType.Carat, del);
        }
    }

    void ResetStageBtn(int price)
    {
        if (PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().RequireCaratPopup(price))
        {
            return;
        }

        // A reset is refused while no completions are used; otherwise the server request is sent.
        if (playRecords.GetStageCompleteConsume(stageId.ToString()) == 0)
        {
            PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Stage_Required_NotEmptyEntranceLimit", "Common_Button_Confirm");
        }
        else
        {
            playRecords.RequestResetHeroStage(stageId);
        }
    }

	void QuickSerachBtnActive (bool on)
	{
		quickSearchObj.SetActive (on);
	}

	void QuickSearchBtn (bool continuous)
	{
        // Closes the choice panel first, then recomputes the cap from the cached limit fields in
        // the same way as SetStageInfo.
        QuickSerachBtnActive(false);

        if (completeLimited)
        {
            maxHighpassCount = completeLimit - limitConsumeCount;
        }
        else if (enteranceLimited)
        {
            maxHighpassCount = enteranceLimit - limitConsumeCount;
        }
        else
        {
            maxHighpassCount = generalInfo.GetHighpassMaxLimit();
        }

		int staminaCount;
        int requireVipUnlock;
        int searchCount;

		if (continuous)
		{
            // A continuous run asks for every remaining run at once: for example, 6 stamina per
            // run with 3 runs left needs 18 stamina and 3 searches.
            staminaCount = requiredStamina * maxHighpassCount;
            searchCount = maxHighpassCount;

            int unlock_overHighpass = vipInfo.GetUnlockOverhighPass();
            switch (stageId.ToString().Substring(0, 1))
			{
                case "3":
                    {
                        //히어로던전
                        requireVipUnlock = vipInfo.GetUnlockDailyHighPass();
                    }
					break;
				case "4":
					{
                        //조건던전
                        requireVipUnlock = vipInfo.GetUnlockConditionHighPass();
					}
					break;
				default:
                    requireVipUnlock = vipInfo.GetUnlockOverhighPass();
					break;
			}
            // For continuous runs the VIP requirement is the higher of the prefix-specific unlock
            // and the general over-highpass unlock.
            if (unlock_overHighpass > requireVipUnlock)
            {
                requireVipUnlock = unlock_overHighpass;
            }
		}
		else
		{
            staminaCount = requiredStamina;
            searchCount = 1;
			switch (stageId.ToString().Substring(0, 1))
			{
				case "3":
					{
                        //히어로던전
                        requireVipUnlock = vipInfo.GetUnlockDailyHighPass();
					}
					break;
				case "4":
					{
                        //조건던전
                        requireVipUnlock = vipInfo.GetUnlockConditionHighPass();
					}
					break;
				default:
                    // Single runs on stages with other id prefixes need no VIP level.
                    requireVipUnlock = 0;
					break;
			}
		}

		//Check Vip Unlock
		if (playerContext.VIPLevel < requireVipUnlock)
		{
			PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Popup_Need_VIPLevel", "Common_Button_Confirm");
            return;
		}

		if (PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().RequireStaminaPopup(staminaCount))
		{
			return;
		}

		//Check Howmuch Require

		if(highPassItemCount < searchCount)
		{
			//고급 모험지도 부족
			int requireHighpassCount = searchCount - highPassItemCount;
			EventDelegate del = new EventDelegate(this, "RequestHighpass");
			del.parameters[0].value = searchCount;
			del.parameters[1].value = 1;
			del.parameters[2].value = requireHighpassCount * generalInfo.GetHighpassCost();
			PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetCurrentDirectPopup("Popup_Need_HighPass", new string[]{searchCount.ToString()}, requireHighpassCount * generalInfo.GetHighpassCost(), PopupUI.currentType.Carat, del);
		}
		else if (maxHighpassCount <= 0)
		{
			//제한 카운트 OverConsume
			if (completeLimited)
			{
				PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Popup_Need_CompleteLimit", "Common_Button_Confirm");
			}
			else
			{
				PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Popup_Need_EntranceLimit", "Common_Button_Confirm");
			}
		}
		else
		{
            Singleton<GoogleAnalyticsLog>.GetInstance.QuickSearch(stageId.ToString());
			RequestHighpass(searchCount);
		}
	}

	/// <summary>
	/// useCarat 1 means the missing passes are paid for with carats; the carat check applies only
	/// then. Level, experience and gold are saved before the request for the result popup.
	/// </summary>
	void RequestHighpass(int count, int useCarat = 0, int requireCarat = 0)
	{
		if (useCarat == 1 && PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().RequireCaratPopup(requireCarat))
		{
			return;
		}

		formerExp = playerContext.Exp;
		formerGold = playerContext.Gold;
		formerLevel = playerContext.Level;

		NetworkManager networkManager = MonoSingletonWithCreate<NetworkManager>.GetInstance;
		JsonData jsonData = new JsonData ();
		jsonData ["stage"] = stageId;
		jsonData ["count"] = count;
		jsonData ["use_carat"] = useCarat;
		
		networkManager.RequestProtocol2("highpass", jsonData, new NetworkManager.Response(ResponseHighpass), new NetworkManager.FailMsg(OnFailedHighpass), true, true);
	}

	/// <summary>
	/// Each limit block is optional and may carry entrance and complete records. Level and
	/// experience are then overwritten with the server's values before the result popup opens.
	/// </summary>
	public void ResponseHighpass(JsonData data)
	{
		if (data.HasField("stage_limit"))
		{
			if (data.GetField("stage_limit").HasField("entrance"))
			{
				MonoSingletonWithCreate<PlayRecords>.GetInstance.UpdateEntaranceLimit(data.GetField("stage_limit").GetField("entrance"));
			}
			if (data.GetField("stage_limit").HasField("complete"))
			{
				MonoSingletonWithCreate<PlayRecords>.GetInstance.UpdateCompleteLimit(data.GetField("stage_limit").GetField("complete"));
			}
		}
		if (data.HasField("stage_type_limit"))
		{
			if (data.GetField("stage_type_limit").HasField("entrance"))
			{
				MonoSingletonWithCreate<PlayRecords>.GetInstance.UpdateEntaranceLimit(data.GetField("stage_type_limit").GetField("entrance"));
			}
			if (data.GetField("stage_type_limit").HasField("complete"))
			{
				MonoSingletonWithCreate<PlayRecords>.GetInstance.UpdateCompleteLimit(data.GetField("stage_type_limit").GetField("complete"));
			}
		}
		playerContext.Level = (int)data.GetField("account_lv");
		playerContext.Exp = (int)data.GetField("account_exp");
		StartCoroutine(SetHighpass(data));
	}

	/// <summary>
	/// Opens the result popup, then yields frame by frame until it is active in the hierarchy
	/// before passing the rewards and the deltas; for example, experience going from 100 to 150
	/// shows 50.
	/// </summary>
	IEnumerator SetHighpass(JsonData data)
	{
		
		GameObject popup = PopupContainer.GetPopupUI(UIView.OverlayViewName.highpass);
		popup.GetComponent<UIView>().OpenUI();
		while(!popup.activeInHierarchy)
		{
			Debug.Log("Waiting");
			yield return null;
		}
		HighpassUI highpassUI = popup.GetComponent<HighpassUI>();
		highpassUI.SetHighpass(data.GetField("reward_list"),playerContext.Gold - formerGold,playerContext.Exp - formerExp,playerContext.Level - formerLevel);
	}

	void OnFailedHighpass(string msg)
	{
		Debug.Log(msg);
	}

    public void CloseUI ()
    {
        // Only deactivates this object; the cached stage and limit fields remain set.
        gameObject.SetActive(false);
    }
}
