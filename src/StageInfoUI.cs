/*
 * Shows a stage's ready popup with its name, description, remaining entry or clear count, enemy
 * and reward icons, and the search, reset and quick-search buttons. SetStageInfo must run with a
 * nonzero stage id before the buttons do anything, because it fills the limit fields and rebinds
 * every button's click list to this component's handlers. OpenDeckSetting, ResetStage and
 * QuickSearchBtn all read those same limit and stamina fields. Quick search sends a "highpass"
 * request. Its response updates play records and the player's level and exp, then opens a result
 * popup showing gold, exp and level gains against values saved just before the request.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using TELRIVIO;
using DarkTonic.MasterAudio;

public class StageInfoUI : MonoBehaviour
{
	[SerializeField] SJLabel stageNameLabel;
	[SerializeField] SJLabel stageDescLabel;

	/// <summary>
	/// Holds the remaining-count label, and is hidden when the stage has neither an entrance nor a
	/// completion limit.
	/// </summary>
	[SerializeField] GameObject reamainCountObj;
	[SerializeField] UILabel remainCountLabel;
	/// <summary>
	/// Used while runs remain; remainLackColor is used once the consumed count reaches the limit.
	/// </summary>
	[SerializeField] Color remainEnoughColor;
	[SerializeField] Color remainLackColor;

	[SerializeField] GameObject[] monstersObjs;
	/// <summary>
	/// Indexed by the same slot number as monstersObjs, so it needs an entry for every slot that
	/// shows an enemy.
	/// </summary>
	[SerializeField] HeroIconBox[] monstersIconBoxs;

	[SerializeField] GameObject[] rewardsObjs;
	/// <summary>
	/// Indexed for every slot of rewardsObjs, including empty ones whose texture is cleared, so it
	/// must be at least as long.
	/// </summary>
	[SerializeField] UITexture[] rewardsIcons;

	[SerializeField] GameObject FirstSearchBtns;
	[SerializeField] GameObject FirstSearchBtn;
	[SerializeField] GameObject NotFirstSearchBtns;
	[SerializeField] GameObject NotFirstSearchBtn;
	[SerializeField] GameObject ResetBtn;
	[SerializeField] GameObject QuickBlock;

	// Original Btns
	[SerializeField] UIButton[] searchBtns;
	/// <summary>
	/// Every label shows the same per-run stamina cost.
	/// </summary>
	[SerializeField] UILabel[] staminaLabels;
	[SerializeField] UIButton resetBtn;

	// Quick Serach
	[SerializeField] GameObject quickSearchObj;
	[SerializeField] UIButton quickSearchBtnOn;
	[SerializeField] UIButton quickSearchBtnOff;
	[SerializeField] UIButton quickSearchSingleBtn;
	[SerializeField] UIButton quickSearchContinuosBtn;
	/// <summary>
	/// Shows maxHighpassCount as computed in SetStageInfo.
	/// </summary>
	[SerializeField] UILabel maxHighPassLabel;
	/// <summary>
	/// Shows the owned highpass material count read in SetStageInfo.
	/// </summary>
	[SerializeField] UILabel highPassItemCountLabel;

	/// <summary>
	/// Zero means no stage has been set yet; SendGA and SetStageInfo do nothing in that case.
	/// </summary>
	private int stageId;

    /// <summary>
    /// SetStageInfo sets at most one of these two flags. limitConsumeCount is then compared against
    /// whichever limit goes with the flag that is set.
    /// </summary>
    private bool enteranceLimited = false;
    private bool completeLimited = false;
    private int enteranceLimit;
    private int completeLimit;
	private int limitConsumeCount;

	/// <summary>
	/// Stamina for one run; continuous quick search multiplies it by the remaining run count.
	/// </summary>
	private int requiredStamina;
	/// <summary>
	/// Remaining completions or entries under the active limit, or the general maximum when the
	/// stage is unlimited.
	/// </summary>
	private int maxHighpassCount;
	/// <summary>
	/// Snapshot taken in SetStageInfo; QuickSearchBtn compares against it rather than re-reading
	/// the material count.
	/// </summary>
	private int highPassItemCount;

	/// <summary>
	/// Caller-supplied callback that runs at most once, when the view closes.
	/// </summary>
	private System.Action onClose;

	/// <summary>
	/// Saved right before a highpass request so SetHighpass can show how much each value changed.
	/// </summary>
	private int formerExp;
	private int formerGold;
	private int formerLevel;

	/// <summary>
	/// Each of these properties fetches the shared singleton again on every access rather than
	/// caching it.
	/// </summary>
	TELRIVIO.StageBaseInfo stageBaseInfo {
        get { return TELRIVIO.StageBaseInfo.GetInstance; }
    }

    TELRIVIO.StageTimeInfo stageTimeInfo {
        get { return TELRIVIO.StageTimeInfo.GetInstance; }
    }

    TELRIVIO.StageTypeTimeInfo stageTypeTimeInfo {
        get { return TELRIVIO.StageTypeTimeInfo.GetInstance; }
    }

    PlayerContext playerContext {
        get { return MonoSingletonWithCreate<PlayerContext>.GetInstance; }
    }

    TELRIVIO.VIPSystemInfo vipInfo {
        get { return TELRIVIO.VIPSystemInfo.GetInstance; }
    }

    TELRIVIO.MaterialManager materialManager {
        get { return TELRIVIO.MaterialManager.GetInstance; }
    }

    TELRIVIO.GeneralInfo generalInfo {
        get { return TELRIVIO.GeneralInfo.GetInstance; }
    }

    TELRIVIO.VIPHeroStageResetInfo vipHeroStageInfo {
        get { return TELRIVIO.VIPHeroStageResetInfo.GetInstance; }
    }

    PlayRecords playRecords {
        get { return MonoSingletonWithCreate<PlayRecords>.GetInstance; }
    }

	void Awake() {
		// Either record change triggers a full redraw for the current stage.
		playRecords.onClearRecordChange += ResetStageInfo;
		playRecords.onLimitRecordChange += ResetStageInfo;
		// Clears the shared target item whenever this view closes.
		gameObject.GetComponent<UIView>().onCloseUI += TargetItemHolder . GetInstance . RemoveTargetItem;

		UIView uiView = GetComponent<UIView>();
		uiView.onOpenUI += PlayOpenSound;
		uiView.onOpenUI += SendGA;
		uiView.onRestoreUI += PlayOpenSound;
		uiView.onRestoreUI += RestoreSendGA;
		uiView.onCloseUI += PlayCloseSound;
		uiView.onCloseUI += OnClose;
		uiView.onCacheUI += PlayCloseSound;

		// These direct calls run once at creation; SendGA sends nothing until a stage id has been
		// set.
		PlayOpenSound();
		SendGA();
	}

	/// <summary>
	/// Clearing the field after the call stops a later close from firing the same callback again.
	/// </summary>
	void OnClose() {
		if (onClose != null) {
			onClose();
		}

		onClose = null;
	}

	void SendGA() {
		if (stageId != 0) {
			GoogleAnalyticsLog.GetInstance.StageReadyView(stageId.ToString());
		}
	}

	void RestoreSendGA () {
		// The coroutine runs on GameContext instead of this component. WaitOneFrame then checks
		// activeSelf, so nothing is sent if this view was turned off within that frame.
		MonoSingletonWithCreate <GameContext> . GetInstance.StartCoroutine (WaitOneFrame (SendGA));
	}

	IEnumerator WaitOneFrame (Action action) {
		yield return new WaitForEndOfFrame ();
		if (gameObject.activeSelf && action != null) {
			action ();
		}
	}

	void PlayOpenSound() {
		MasterAudio.PlaySound("Sound_Popup01");
	}

	void PlayCloseSound() {
		MasterAudio.PlaySound("Sound_Popup01");
	}

    /// <summary>
    /// Rebuilds the whole popup for a stage, and ResetStageInfo calls it again when records change.
    /// A zero id returns at once and leaves onClose and every label untouched. For example, an
    /// entrance limit of 5 with 3 used shows "2/5" in the enough color; with 5 used it shows "0/5"
    /// in the lack color.
    /// </summary>
    public void SetStageInfo(int _stageId, System.Action _onClose = null) {
		stageId = _stageId;

		if (stageId == 0) {
			return;
		}

		onClose = _onClose;

		stageNameLabel.SetTextByKey(stageBaseInfo.GetName(stageId.ToString()));
		stageDescLabel.SetTextByKey(stageBaseInfo.GetDesc(stageId.ToString()));
		
		// Enterance Limited, Complete Limited 설정
		if (stageBaseInfo.HasStageTimeCondtionId(stageId.ToString())) {
			// A per-stage time condition takes precedence over a stage-type one. Either kind makes
			// the stage completion-limited or entrance-limited, never both.
			if (stageTimeInfo.IsCompleteLimited(stageBaseInfo.GetStageTimeConditionId(stageId.ToString()))) {
				completeLimited = true;
				enteranceLimited = false;
				completeLimit = stageTimeInfo.GetCompleteLimit(stageBaseInfo.GetStageTimeConditionId(stageId.ToString()));
				limitConsumeCount = playRecords.GetStageCompleteConsume(stageId.ToString());
			} else {
				enteranceLimited = true;
				completeLimited = false;
                enteranceLimit = stageTimeInfo.GetEnteranceLimit(stageBaseInfo.GetStageTimeConditionId(stageId.ToString()));
				limitConsumeCount = playRecords.GetStageEnteranceConsume(stageId.ToString());
			}
		}
		else if (stageBaseInfo.HasStageTypeTimeCondtionId(stageId.ToString())) {
			if (stageTypeTimeInfo.IsCompleteLimited(stageBaseInfo.GetStageTypeTimeConditionId(stageId.ToString()))) {
				completeLimited = true;
				enteranceLimited = false;
				completeLimit = stageTypeTimeInfo.GetCompleteLimit(stageBaseInfo.GetStageTypeTimeConditionId(stageId.ToString()));
				// For type-level limits the consumed count is looked up by the type condition id,
				// not the stage id, so stages sharing that type share one count.
				limitConsumeCount = playRecords.GetStageCompleteConsume(stageBaseInfo.GetStageTypeTimeConditionId(stageId.ToString()));
			} else {
				enteranceLimited = true;
				completeLimited = false;
                enteranceLimit = stageTypeTimeInfo.GetEnteranceLimit(stageBaseInfo.GetStageTypeTimeConditionId(stageId.ToString()));
				limitConsumeCount = playRecords.GetStageEnteranceConsume(stageBaseInfo.GetStageTypeTimeConditionId(stageId.ToString()));
			}
		}
		else {
			// Both flags are cleared so a previous stage's limit state doesn't carry over into
			// button choices and quick-search checks.
			enteranceLimited = false;
			completeLimited = false;
		}

		if (enteranceLimited) {
			reamainCountObj.SetActive(true);

			// Reaching the limit exactly already counts as exhausted.
			if (limitConsumeCount >= enteranceLimit) {
				remainCountLabel.color = remainLackColor;
			}
			else {
				remainCountLabel.color = remainEnoughColor;
			}
			remainCountLabel.text = (enteranceLimit - limitConsumeCount).ToString() + "/" + enteranceLimit.ToString();
		}
		else if (completeLimited) {
			reamainCountObj.SetActive(true);

			if (limitConsumeCount >= completeLimit) {
				remainCountLabel.color = remainLackColor;
			}
			else {
				remainCountLabel.color = remainEnoughColor;
			}
			remainCountLabel.text = (completeLimit - limitConsumeCount).ToString() + "/" + completeLimit.ToString();
		}
		else {
			reamainCountObj.SetActive(false);
		}

		// 고대석판 사용가능 횟수 구하기
        int highpassItemId = generalInfo.GetHighpassMaterialId();
        // Read once here; QuickSearchBtn later compares against this stored count.
        highPassItemCount = materialManager.GetOwningMaterialCount(highpassItemId);

		highPassItemCountLabel.text = highPassItemCount.ToString();
		
		// 몬스터 & 보상 Icon 설정
		List<int> monsterList = stageBaseInfo.GetMonsterList(stageId.ToString());
		int enemyPromote = stageBaseInfo.GetEnemyPromote(stageId.ToString());
		int enemyLv = stageBaseInfo.GetEnemyLv(stageId.ToString());
		int enemyEvol = stageBaseInfo.GetEnemyEvol(stageId.ToString());
		int enemySkillLv = stageBaseInfo.GetEnemyPromote(stageId.ToString());
		// Slots past the end of the monster list are hidden, and monsters beyond the number of
		// slots are not shown.
		for (int i = 0; i < monstersObjs.Length; ++i) {
			if (i < monsterList.Count) {
				BaseEquipInfo baseEquipInfo = new BaseEquipInfo(10101000, false);
				BaseHeroInfo heroInfo = new BaseHeroInfo(monsterList[i], enemyEvol, enemyLv, 0, enemySkillLv, new int[]{1, 0, 0, 0}, new BaseEquipInfo[]{baseEquipInfo, baseEquipInfo, baseEquipInfo, baseEquipInfo, baseEquipInfo, baseEquipInfo}, new string[]{}, 0);
				// All enemies take their level and evolution from the stage-wide enemy settings,
				// so every icon shows the same stats.
				monstersIconBoxs[i].SetHeroIcon(monsterList[i].ToString(), enemySkillLv, enemyLv, enemyEvol);
				monstersObjs[i].SetActive(true);
			}
			else {
				monstersObjs[i].SetActive(false);
			}
		}

		List<JsonData> rewardIconList = stageBaseInfo.GetRewardIcon(stageId.ToString());
		for (int i = 0; i < rewardsObjs.Length; ++i) {
			if (i < rewardIconList.Count) {
				// Each reward entry is a two-element JSON array: the type name, then the icon
				// index used for the icon lookup.
				string iconType = rewardIconList[i][0].ToString();
				string iconIndex = rewardIconList[i][1].ToString();

				if (iconType == "Equipment") {
					IconLoader.GetInstance.LoadIcon(IconLoader.ICON.EQUIPMENT, EquipmentBaseInfo.GetInstance.GetIcon(iconIndex), rewardsIcons[i]);
				}
				else if (iconType == "Material") {
					IconLoader.GetInstance.LoadIcon(IconLoader.ICON.MATERIAL, MaterialBaseInfo.GetInstance.GetIcon(iconIndex), rewardsIcons[i]);
				}
				else if (iconType == "Character") {
					IconLoader.GetInstance.LoadIcon(IconLoader.ICON.CHARACTER, IOCharacterBaseInfo.GetInstance.GetIcon(iconIndex), rewardsIcons[i]);
				}
				else {
					// An unknown type logs an error and hides the slot; continue skips the
					// activation below.
					Debug.LogError(string.Format("{0} is not expected iconType", iconType));
					rewardsObjs[i].SetActive(false);
					continue;
				}
						
				rewardsObjs[i].SetActive(true);
			}
			else {
				rewardsObjs[i].SetActive(false);
                // Clearing the texture keeps an earlier stage's reward icon from lingering in an
                // unused slot.
                rewardsIcons[i].mainTexture = null;
			}
		}

		// 버튼 활성화
		if (playRecords.GetStageClearCount(stageId.ToString()) == 0) {
			// A stage that has never been cleared shows only the first-search group, whatever its
			// limits.
			ActiveBtns(true, false, false, false, false);
		}
		else if(enteranceLimited) {
			if (limitConsumeCount >= enteranceLimit) {
				// Ids are tested by their first decimal digit. Only an exhausted stage starting
				// with 1 or 2 swaps normal search for the reset button and the quick block; other
				// exhausted stages keep search, and OpenDeckSetting then shows the limit popup.
				if (stageId.ToString()[0] == '1' || stageId.ToString()[0] == '2') { // 던전, 각성 던전
					ActiveBtns(false, true, false, true, true);
				}
				else {
					ActiveBtns(false, true, true, false, false);
				}
			}
			else {
				ActiveBtns(false, true, true, false, false);
			}
		}
		else if(completeLimited) {
			if (limitConsumeCount >= completeLimit) {
				if (stageId.ToString()[0] == '1' || stageId.ToString()[0] == '2') { // 던전, 각성 던전
					ActiveBtns(false, true, false, true, true);
				}
				else {
					ActiveBtns(false, true, true, false, false);
				}
			}
			else {
				ActiveBtns(false, true, true, false, false);
			}
		}
		else {
			ActiveBtns(false, true, true, false, false);
		}

		// Click lists are replaced, not appended to, so calling SetStageInfo again doesn't stack
		// duplicate handlers. EventDelegate finds these methods by name, so renaming a method
		// breaks its binding.
		EventDelegate deckSettingEvent = new EventDelegate(this, "OpenDeckSetting");
		EventDelegate stageResetEvent = new EventDelegate(this, "ResetStage");

		for (int i = 0; i < searchBtns.Length; ++i) {
			searchBtns[i].onClick = new List<EventDelegate>();
			searchBtns[i].onClick.Add(deckSettingEvent);
		}

		resetBtn.onClick = new List<EventDelegate>();
		resetBtn.onClick.Add(stageResetEvent);

		EventDelegate onQuickSearchBtnOn = new EventDelegate(this, "QuickSerachBtnActive");
		// parameters[0] supplies the single bool argument of the named method: on or off for the
		// panel, single or continuous for the search.
		onQuickSearchBtnOn.parameters[0].value = true;
		EventDelegate onQuickSearchBtnOff = new EventDelegate(this, "QuickSerachBtnActive");
		onQuickSearchBtnOff.parameters[0].value = false;
		EventDelegate onQuickSearchSingle = new EventDelegate(this, "QuickSearchBtn");
		onQuickSearchSingle.parameters[0].value = false;
		EventDelegate onQuickSearchContinuous = new EventDelegate(this, "QuickSearchBtn");
		onQuickSearchContinuous.parameters[0].value = true;

		quickSearchBtnOn.onClick = new List<EventDelegate>();
		quickSearchBtnOn.onClick.Add(onQuickSearchBtnOn);
		quickSearchBtnOff.onClick = new List<EventDelegate>();
		quickSearchBtnOff.onClick.Add(onQuickSearchBtnOff);
		quickSearchSingleBtn.onClick = new List<EventDelegate>();
		quickSearchSingleBtn.onClick.Add(onQuickSearchSingle);
		quickSearchContinuosBtn.onClick = new List<EventDelegate>();
		quickSearchContinuosBtn.onClick.Add(onQuickSearchContinuous);

		requiredStamina = stageBaseInfo.GetStaminaCount(stageId.ToString());
		for (int i = 0; i < staminaLabels.Length; ++i) {
			staminaLabels[i].text = requiredStamina.ToString();
		}

		if (completeLimited) {
			// Same rule as in QuickSearchBtn. For example, a completion limit of 3 with 1 used
			// gives 2.
			maxHighpassCount = (completeLimit - limitConsumeCount);
		}
		else if (enteranceLimited) {
			maxHighpassCount = (enteranceLimit - limitConsumeCount);
		}
		else {
			maxHighpassCount = generalInfo.GetHighpassMaxLimit();
		}

		maxHighPassLabel.text = maxHighpassCount.ToString();

		// Finds the home tile view by its full scene path and skips the call when that object
		// isn't present.
		GameObject tiles = GameObject.Find("UIRoot/NGUI UI Root/Camera/UI/homeUI(Clone)/CellView/Tiles");
		if (tiles != null) {
			tiles.GetComponent<StageTileController>().HipassEnd();
		}
	}

	void ResetStageInfo() {
		// Keeps the same stage and close callback while every limit and icon is re-read.
		SetStageInfo(stageId, onClose);
	}

	/// <summary>
	/// Arguments in order: first-search group, not-first-search group, its search button, reset
	/// button, quick-search block.
	/// </summary>
	public void ActiveBtns(bool firstSearch, bool secondSearch, bool serach, bool reset, bool quickBolck) {
		FirstSearchBtns.SetActive(firstSearch);
		NotFirstSearchBtns.SetActive(secondSearch);
		NotFirstSearchBtn.SetActive(serach);
		ResetBtn.SetActive(reset);
		QuickBlock.SetActive(quickBolck);
	}

	/// <summary>
	/// Checks run in order: the active limit, then stamina, and only then does the deck setting
	/// view open for this stage. RequireStaminaPopup returning true stops here.
	/// </summary>
	void OpenDeckSetting() {
		if (enteranceLimited) {
			if (limitConsumeCount >= enteranceLimit) {
				PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Popup_Need_EntranceLimit", "Common_Button_Confirm");
				return;
			}
		}
		else if (completeLimited) {
			if (limitConsumeCount >= completeLimit) {
				PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Popup_Need_CompleteLimit", "Common_Button_Confirm");
				return;
			}
		}

		if (PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().RequireStaminaPopup(requiredStamina)) {
			return;
		}

		GameObject go = ViewContainer.GetViewUI(UIView.BaseViewName.deck_setting);
    	DeckSettingUI deckSettingUI = go.GetComponent<DeckSettingUI>();
		deckSettingUI.OpenDeckSettingUI(stageId.ToString());
	}

	void ResetStage() {
		int vipLevel = playerContext.VIPLevel;
		int resetCount = playRecords.GetResetCount(stageId.ToString());
		// The next reset's VIP level and price are both looked up at resetCount + 1, and -1 means
		// no further reset exists. With no resets so far the first entry is used and a shortfall
		// shows the 01 message; later shortfalls show the 02 message.
		int requireVIPLevel = vipHeroStageInfo.GetVipLevel(resetCount + 1);

		if (requireVIPLevel == -1) {
			PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Stage_Required_LimitReset", "Common_Button_Confirm");
			return;
		}

		if (vipLevel < requireVIPLevel) {
			if (resetCount == 0) {
				PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Stage_Required_NeedVIPLevel01", new string[]{requireVIPLevel.ToString()}, "Common_Button_Confirm");
			}
			else {
				PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Stage_Required_NeedVIPLevel02", new string[]{requireVIPLevel.ToString()}, "Common_Button_Confirm");
			}
			return;
		}

		int price = vipHeroStageInfo.GetPrice(resetCount + 1);

		// The confirm popup calls ResetStageBtn by name, with the price bound as its int argument.
		EventDelegate eventDelegate = new EventDelegate(this, "ResetStageBtn");
		eventDelegate.parameters[0].value = price;
		PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetCurrentDirectPopup("Stage_Required_BuyEntrnaceLimit", price, PopupUI.currentType.Carat, eventDelegate);
	}

	/// <summary>
	/// Carats are checked again at confirm time. A stage whose consumed completion count is zero
	/// gets a popup instead of a reset request.
	/// </summary>
	void ResetStageBtn(int price) {
		if (PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().RequireCaratPopup(price)) {
			return;
		}

		if (playRecords.GetStageCompleteConsume(stageId.ToString()) == 0) {
			PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Stage_Required_NotEmptyEntranceLimit", "Common_Button_Confirm");
		}
		else {
			playRecords.RequestResetHeroStage(stageId);				
		}
	}

	void QuickSerachBtnActive(bool on) {
		quickSearchObj.SetActive(on);
	}

	/// <summary>
	/// Closes the option panel, then checks VIP level, stamina, highpass items and remaining runs
	/// in that order; the first check that fails shows a popup and stops. A single run costs one
	/// item and one run's stamina, while continuous uses every remaining run. For example, stamina
	/// 6 with 4 runs left needs 24 stamina and 4 items.
	/// </summary>
	void QuickSearchBtn(bool continuous) {
		QuickSerachBtnActive(false);

		// maxHighpassCount 구하기
		if (completeLimited) {
			// Recomputed because records may have changed since SetStageInfo, for example after an
			// earlier quick search.
			maxHighpassCount = (completeLimit - limitConsumeCount);
		}
		else if (enteranceLimited) {
			maxHighpassCount = (enteranceLimit - limitConsumeCount);
		}
		else {
			maxHighpassCount = generalInfo.GetHighpassMaxLimit();
		}

		int requiredStamina = 0;
		int requiredVIPLevel = 0;
		int requiredHighpass = 0;

		if (continuous) {
			requiredStamina = this.requiredStamina * maxHighpassCount;
			requiredHighpass = maxHighpassCount;

			// Continuous runs need the higher of the general unlock level and the level for this
			// stage's kind, which is chosen by the id's first digit.
			int unlockOverHighpass = vipInfo.GetUnlockOverhighPass();
			int unlockDailyHighpass;

			switch (stageId.ToString().Substring(0, 1)) {
				case "3":
					unlockDailyHighpass = vipInfo.GetUnlockDailyHighPass();
					break;
				case "4":
					unlockDailyHighpass = vipInfo.GetUnlockConditionHighPass();
					break;
				default:
					unlockDailyHighpass = vipInfo.GetUnlockOverhighPass();
					break;
			}

			if (unlockOverHighpass > unlockDailyHighpass) {
				unlockDailyHighpass = unlockOverHighpass;
			}

			requiredVIPLevel = unlockDailyHighpass;
		}
		else {
			requiredStamina = this.requiredStamina;
			requiredHighpass = 1;

			// A single run on stages whose id starts with anything other than 3 or 4 has no VIP
			// requirement.
			switch (stageId.ToString().Substring(0, 1)) {
				case "3":
					requiredVIPLevel = vipInfo.GetUnlockDailyHighPass();
					break;
				case "4":
					requiredVIPLevel = vipInfo.GetUnlockConditionHighPass();
					break;
				default:
					requiredVIPLevel = 0;
					break;
			}
		}
			

		// VIP Level Popup
		if (playerContext.VIPLevel < requiredVIPLevel) {
			PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Popup_Need_VIPLevel", "Common_Button_Confirm");
			return;
		}
		// Stamina Popup
		if (PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().RequireStaminaPopup(requiredStamina)) {
			return;
		}

		// Highpass Item Count Popup
		if (highPassItemCount < requiredHighpass) {
			// Missing items are offered for carats only. For example, 4 needed and 1 owned at a
			// cost of 10 each gives 30, and the popup calls RequestHighpass with use_carat set to
			// 1.
			int notEnoughHighpass = requiredHighpass - highPassItemCount;
			
			EventDelegate eventDelegate = new EventDelegate(this, "RequestHighpass");
			eventDelegate.parameters[0].value = requiredHighpass;
			eventDelegate.parameters[1].value = 1;
			eventDelegate.parameters[2].value = notEnoughHighpass * generalInfo.GetHighpassCost();

			PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetCurrentDirectPopup("Popup_Need_HighPass", new string[]{requiredHighpass.ToString()}, notEnoughHighpass * generalInfo.GetHighpassCost(), PopupUI.currentType.Carat, eventDelegate);

			return;
		}
		else {
			// Reached only with enough items. No remaining runs blocks the request with the popup
			// for whichever limit applies.
			if (maxHighpassCount <= 0) {
                if (completeLimited) {
                    PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Popup_Need_CompleteLimit", "Common_Button_Confirm");
                }
                else {
                    PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Popup_Need_EntranceLimit", "Common_Button_Confirm");
                }
				return;
			}
			Singleton<GoogleAnalyticsLog>.GetInstance.QuickSearch(stageId.ToString());
			RequestHighpass(requiredHighpass);
		}
	}

	/// <summary>
	/// When useCarat is 1, carats are re-checked before sending; the defaults send a plain request
	/// that uses owned items. Gold, exp and level are saved first so the result popup can show the
	/// gains.
	/// </summary>
	void RequestHighpass(int count, int useCarat = 0, int requireCarat = 0) {
		if (useCarat == 1 && PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().RequireCaratPopup(requireCarat)) {
			return;
		}

		formerExp = playerContext.Exp;
		formerGold = playerContext.Gold;
		formerLevel = playerContext.Level;

		NetworkManager networkManager = MonoSingletonWithCreate<NetworkManager>.GetInstance;
		JsonData data = new JsonData();
		data["stage"] = stageId;
		data["count"] = count;
		data["use_carat"] = useCarat;

		// ResponseHighpass handles success; OnFailedHighpass only logs the message.
		networkManager.RequestProtocol2("highpass", data, ResponseHighpass, OnFailedHighpass, true, true);
	}

	/// <summary>
	/// Applies whichever entrance and completion updates the server returned, both per stage and
	/// per stage type. Level and exp are then overwritten from the response before the result popup
	/// compares them with the saved values.
	/// </summary>
	public void ResponseHighpass(JsonData data) {
		if (ExJsonData.HasField(data, "stage_limit")) {
			if (ExJsonData.HasField(data.GetField("stage_limit"), "entrance")) {
				PlayRecords.GetInstance. UpdateEntaranceLimit(data.GetField("stage_limit").GetField("entrance"));
			}

			if (ExJsonData.HasField(data.GetField("stage_limit"), "complete")) {
				PlayRecords.GetInstance.UpdateCompleteLimit(data.GetField("stage_limit").GetField("complete"));
			}
		}

		if (ExJsonData.HasField(data, "stage_type_limit")) {
			if (ExJsonData.HasField(data.GetField("stage_type_limit"), "entrance")) {
				PlayRecords.GetInstance.UpdateEntaranceLimit(data.GetField("stage_type_limit").GetField("entrance"));
			}

			if (ExJsonData.HasField(data.GetField("stage_type_limit"), "complete")) {
				PlayRecords.GetInstance.UpdateCompleteLimit(data.GetField("stage_type_limit").GetField("complete"));
			}
		}

		this.playerContext.Level = (int)data.GetField("account_lv");
		this.playerContext.Exp = (int)data.GetField("account_exp");

		StartCoroutine (SetHighpass (data));
	}

	/// <summary>
	/// Opens the result popup and waits one frame at a time until it is active in the hierarchy
	/// before filling it. For example, going from level 10 to 11 passes a level gain of 1.
	/// </summary>
	IEnumerator SetHighpass (JsonData data) {
		GameObject popup = PopupContainer.GetPopupUI(UIView.OverlayViewName.highpass);
		popup.GetComponent <UIView> ().OpenUI ();
		while (!popup.activeInHierarchy) {
			Debug.Log ("Waiting");
			yield return null;
		}
		HighpassUI highpassUI = popup.GetComponent<HighpassUI>();
		highpassUI.SetHighpass(data.GetField("reward_list"), playerContext.Gold - formerGold, playerContext.Exp - formerExp, playerContext.Level - formerLevel);
	}

	void OnFailedHighpass(string msg) {
		Debug.Log(msg);
	}

	public void CloseUI() {
		gameObject.SetActive(false);
	}
}
