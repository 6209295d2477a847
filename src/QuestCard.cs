/*
 * Renders one quest entry in the quest list and reacts to its buttons. SetQuest copies progress,
 * texts, the reward icon and the button layout from a QuestInfo and keeps that QuestInfo, so
 * OnEnable can refresh the data and redraw whenever the card is shown again. A completed quest
 * wires the reward button to a reward request. An unfinished main quest may instead offer a goto
 * button that opens the screen where its goal can be worked on, and several of those popups
 * re-fill the quest list when they close.
 */
using UnityEngine;
using TELRIVIO;
using System.Collections.Generic;

public class QuestCard : MonoBehaviour {
	public SJLabel title;
	public SJLabel desc;

	public UITexture rewardTex;

	/// <summary>
	/// The reward sprite.
	/// </summary>
	public UISprite rewardSprite;
	
	/// <summary>
	/// The remain count object.
	/// </summary>
	public GameObject remainCountObj;
	
	/// <summary>
	/// The max count object.
	/// </summary>
	public GameObject maxCountObj;

	/// <summary>
	/// The reward count.
	/// </summary>
	public UILabel rewardCount;

	/// <summary>
	/// The remain count.
	/// </summary>
	public UILabel remainCount;

	/// <summary>
	/// The total count.
	/// </summary>
	public UILabel totalCount;

	public UIButton rewardButton;
	public UIButton gotoButton;

	public System.Action refreshQuest;

	public GameObject disabledBtn;
	public GameObject disabledGotoBtn;

	public float progressPercent;
	public UIProgressBar progressBar;

	private QuestInfo data;

	/// <summary>
	/// Cards never filled by SetQuest skip the refresh; otherwise UpdateData runs before the redraw
	/// so the card reflects current progress.
	/// </summary>
	private void OnEnable () {
		if(data != null){
			data.UpdateData();
			SetQuest(data);
		}
	}

	public void SetQuest(QuestInfo _data) {
		data = _data;
		progressPercent = data.progressPercent;
		progressBar.value = progressPercent;

		title.SetTextByKey(_data.name);
		desc.SetTextByKey(_data.desc);
		rewardCount.text = _data.rewardAmount.ToString();

		// Every listed reward type sets a sprite name and size and places the sprite at y 0 for
		// daily quests and y 10 otherwise. The exception is vipPoint, which sits at y 12 on daily
		// quests. Any other reward type leaves the previous icon settings as they were.
		switch(_data.rewardType){
			case QuestInfo.RewardType.accountExp:
				rewardTex.gameObject.SetActive(false);
				rewardSprite.spriteName = "Exp";
				rewardSprite.width = 60;
				rewardSprite.height = 60;
				if(data.type == QuestInfo.QuestType.DailyQuest){
					rewardSprite.transform.localPosition = new Vector3(0,0,0);
				} else {
					rewardSprite.transform.localPosition = new Vector3(0,10,0);
				}
				break;
			case QuestInfo.RewardType.carat:
				rewardTex.gameObject.SetActive(false);
				rewardSprite.spriteName = "Carat";
				rewardSprite.width = 36;
				rewardSprite.height = 57;
				if(data.type == QuestInfo.QuestType.DailyQuest){
					rewardSprite.transform.localPosition = new Vector3(0,0,0);
				} else {
					rewardSprite.transform.localPosition = new Vector3(0,10,0);
				}
				break;
			case QuestInfo.RewardType.gold:
				rewardTex.gameObject.SetActive(false);
				rewardSprite.spriteName = "Gold";
				rewardSprite.width = 52;
				rewardSprite.height = 52;
				if(data.type == QuestInfo.QuestType.DailyQuest){
					rewardSprite.transform.localPosition = new Vector3(0,0,0);
				} else {
					rewardSprite.transform.localPosition = new Vector3(0,10,0);
				}
				break;
			case QuestInfo.RewardType.material:
				// Material rewards also show the texture: an item id whose contents code is "01"
				// loads an equipment icon, and any other id loads a material icon.
				rewardTex.gameObject.SetActive(true);
				rewardSprite.spriteName = "ReN Icon";

				if(ContainerUtil.GetContentsFromItemId (_data.rewardMaterialId) == "01")
				{
					MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon (IconLoader.ICON.EQUIPMENT, Singleton<EquipmentBaseInfo>.GetInstance.GetIcon(_data.rewardMaterialId), rewardTex);			
				}else
				{
					MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon (IconLoader.ICON.MATERIAL, Singleton<MaterialBaseInfo>.GetInstance.GetIcon(_data.rewardMaterialId), rewardTex);
				}

				rewardSprite.width = 60;
				rewardSprite.height = 60;
				if(data.type == QuestInfo.QuestType.DailyQuest){
					rewardSprite.transform.localPosition = new Vector3(0,0,0);
				} else {
					rewardSprite.transform.localPosition = new Vector3(0,10,0);
				}
				break;
			case QuestInfo.RewardType.stamina:
				rewardTex.gameObject.SetActive(false);
				rewardSprite.spriteName = "Stamina";
				rewardSprite.width = 34;
				rewardSprite.height = 64;
				if(data.type == QuestInfo.QuestType.DailyQuest){
					rewardSprite.transform.localPosition = new Vector3(0,0,0);
				} else {
					rewardSprite.transform.localPosition = new Vector3(0,10,0);
				}
				break;
			case QuestInfo.RewardType.vipPoint:
				rewardTex.gameObject.SetActive(false);
				rewardSprite.spriteName = "VipPoint";
				rewardSprite.width = 50;
				rewardSprite.height = 56;
				if(data.type == QuestInfo.QuestType.DailyQuest){
					rewardSprite.transform.localPosition = new Vector3(0,12,0);
				} else {
					rewardSprite.transform.localPosition = new Vector3(0,10,0);
				}
				break;
		}

		// remainCount shows progressCount and totalCount shows compCount, whichever of the two
		// count panels is visible.
		remainCount.text = _data.progressCount.ToString();
		totalCount.text = _data.compCount.ToString();

		if(_data.completed){
			// onClick is replaced with a new list on each call, so refreshing the card on enable
			// does not stack handlers. EventDelegate looks the method up by name, so receiveReward
			// and gotoContent must keep those names.
			rewardButton.onClick = new List<EventDelegate>();
			rewardButton.onClick.Add(new EventDelegate(this, "receiveReward"));
			rewardButton.gameObject.SetActive(true);
			remainCountObj.SetActive(false);
			maxCountObj.SetActive(true);
			disabledBtn.SetActive(false);
			// The goto button is only touched for main quests. A completed one hides both goto
			// buttons, while an unfinished one shows either the active or the disabled goto button
			// depending on AvailableToGo.
			if(data.type == QuestInfo.QuestType.MainQuest){
				gotoButton.onClick = new List<EventDelegate>();
				gotoButton.gameObject.SetActive(false);
				disabledGotoBtn.SetActive(false);
			}
		} else {
			rewardButton.onClick = new List<EventDelegate>();
			rewardButton.gameObject.SetActive(false);
			disabledBtn.SetActive(false);
			remainCountObj.SetActive(true);
			maxCountObj.SetActive(false);
			if(data.type == QuestInfo.QuestType.MainQuest){
				bool enable = AvailableToGo();
				gotoButton.onClick = new List<EventDelegate>();
				gotoButton.onClick.Add(new EventDelegate(this, "gotoContent"));
				gotoButton.gameObject.SetActive(enable);
				disabledGotoBtn.SetActive(!enable);
			}
		}
	}

	/// <summary>
	/// Sends the stored quest's id and type to QuestManager's reward request.
	/// </summary>
	public void receiveReward () {
		MonoSingletonWithCreate<QuestManager>.GetInstance.RequestQuestReward(data.id, data.type);
	}

	/// <summary>
	/// 바로가기 가능 여부
	/// </summary>
	/// <returns><c>true</c>, if to go was availabled, <c>false</c> otherwise.</returns>
	private bool AvailableToGo () {
		// Goto is offered for purchase, skill, evolution, promote and market goals. A stage goal
		// needs the chosen stage to be enterable and cleared at least once. Level, stage type,
		// character and unknown goals return false.
		switch(data.compCond) {
			case QuestInfo.QuestCompleteCond.accountLv:
				return false;
			case QuestInfo.QuestCompleteCond.clearStageID:
				int stageId = GetLastClearStageId(data.stageIds, data.compCount);
				return MonoSingletonWithCreate<PlayRecords>.GetInstance.IsEnterableStage (stageId.ToString ()) && MonoSingletonWithCreate<PlayRecords>.GetInstance.GetStageClearCount (stageId.ToString ()) != 0;
			case QuestInfo.QuestCompleteCond.clearStageType:
				return false;
			case QuestInfo.QuestCompleteCond.collectCharacter:
				return false;
			case QuestInfo.QuestCompleteCond.purchaseGold:
				return true;
			case QuestInfo.QuestCompleteCond.purchaseStamina:
				return true;
			case QuestInfo.QuestCompleteCond.increaseSkillLv:
				return true;
			case QuestInfo.QuestCompleteCond.evolution:
				return true;
			case QuestInfo.QuestCompleteCond.promote:
				return true;
			case QuestInfo.QuestCompleteCond.purchaseMarket:
				return true;
			default:
				return false;
		}
	}

	/// <summary>
	/// 지정된 컨텐츠로 이동
	/// </summary>
	public void gotoContent () {
		switch(data.compCond) {
		case QuestInfo.QuestCompleteCond.accountLv:
			break;
		case QuestInfo.QuestCompleteCond.clearStageID:
			// Opens stage info for the stage picked by GetLastClearStageId and hooks
			// ResetMainQuest to run when that popup closes.
			int stageId = GetLastClearStageId(data.stageIds, data.compCount);
			GameObject kit = PopupContainer.GetPopupUI(UIView.OverlayViewName.stage_info_from_home);
			kit.GetComponent<StageInfoUI>().SetStageInfo(stageId ,null);
			kit.GetComponent<UIView> ().OpenUI();
			kit.GetComponent<UIView> ().onCloseUI += ResetMainQuest;
			break;
		case QuestInfo.QuestCompleteCond.clearStageType:
			break;
		case QuestInfo.QuestCompleteCond.collectCharacter:
			break;
		case QuestInfo.QuestCompleteCond.purchaseGold:
			GameObject goldBuyGO = PopupContainer.GetPopupUI(UIView.OverlayViewName.buy_popup_gold);
			goldBuyGO.GetComponent<UIView> ().OpenUI();
			goldBuyGO.GetComponent<UIView> ().onCloseUI += ResetMainQuest;
			break;
		case QuestInfo.QuestCompleteCond.purchaseStamina:
			GameObject staminaBuyGO = PopupContainer.GetPopupUI(UIView.OverlayViewName.buy_popup_stamina); 
			staminaBuyGO.GetComponent<UIView> ().OpenUI();
			staminaBuyGO.GetComponent<UIView> ().onCloseUI += ResetMainQuest;
			break;
		case QuestInfo.QuestCompleteCond.increaseSkillLv:
			GameObject skillGo = ViewContainer.GetViewUI(UIView.BaseViewName.detail_hero_view);
			skillGo.GetComponent<UIView> ().OpenUI();
			// If the quest's hero is not owned, the first acquired hero is shown instead; the
			// evolution and promote goals both open the promote tab.
			CommonHeroInfo skillQuestHero = Singleton<HeroManager>.GetInstance.GetAcquiredHeroById (data.characterId);
			if(skillQuestHero == null){
				skillQuestHero = Singleton<HeroManager>.GetInstance.GetAcquiredHeroByIndex (0);
			}
			skillGo.GetComponent<DetailHeroInfo> ().SetDetailView (skillQuestHero, DetailHeroInfo.TabType.skill);
			break;
		case QuestInfo.QuestCompleteCond.evolution:
			GameObject heroGo = ViewContainer.GetViewUI(UIView.BaseViewName.detail_hero_view);
			heroGo.GetComponent<UIView> ().OpenUI();
			CommonHeroInfo heroQuestHero = Singleton<HeroManager>.GetInstance.GetAcquiredHeroById (data.characterId);
			if(heroQuestHero == null){
				heroQuestHero = Singleton<HeroManager>.GetInstance.GetAcquiredHeroByIndex (0);
			}
			heroGo.GetComponent<DetailHeroInfo> ().SetDetailView (heroQuestHero, DetailHeroInfo.TabType.promote);
			break;
		case QuestInfo.QuestCompleteCond.promote:
			GameObject promoteGo = ViewContainer.GetViewUI(UIView.BaseViewName.detail_hero_view);
			promoteGo.GetComponent<UIView> ().OpenUI();
			CommonHeroInfo promoteQuestHero = Singleton<HeroManager>.GetInstance.GetAcquiredHeroById (data.characterId);
			if(promoteQuestHero == null){
				promoteQuestHero = Singleton<HeroManager>.GetInstance.GetAcquiredHeroByIndex (0);
			}
			promoteGo.GetComponent<DetailHeroInfo> ().SetDetailView (promoteQuestHero, DetailHeroInfo.TabType.promote);
			break;
		case QuestInfo.QuestCompleteCond.purchaseMarket:
			GameObject marketGo = ViewContainer.GetViewUI(UIView.BaseViewName.market_newtreasure);
			// The market view is opened and initialized only when it is not already active.
			if(!marketGo.activeSelf){
				marketGo.GetComponent<UIView> ().OpenUI();
				marketGo.GetComponent<MarketNewUI> ().Init();
			}
			break;
		}
	}
	
	/// <summary>
	/// 팝업이후 해야할 작업
	/// </summary>
	private void ResetMainQuest () {
		// Re-fills the main quest list only if it is active in the hierarchy.
		GameObject QuestObject = PopupContainer.GetPopupUI (UIView.OverlayViewName.main_quest).gameObject;
		if (QuestObject.activeInHierarchy == true ) {
			QuestObject.GetComponent<QuestList> ().SetQuest ();
		}
	}

	/// <summary>
	/// 배열에 해당하는 스테이지 중에 가장 마지막으로 클리어한 스테이지 ID를 리턴한다.
	/// </summary>
	/// <returns>The last clear stage identifier.</returns>
	/// <param name="ids">연동 컨텐츠 스테이지 ID 배열</param>
	private int GetLastClearStageId (int [] ids, int compCount) {
		// Starts from ids[0], so the array must not be empty, then overwrites it with each id
		// whose clear count is still below compCount; the result is the last such id in array
		// order. With ids {101, 102, 103}, compCount 1 and clear counts 1, 0, 0 it returns 103; if
		// every count reaches 1 it returns 101.
		int lastId = ids [0];
		for (int i = 0; i < ids.Length; i++) {
			if (compCount > MonoSingletonWithCreate<PlayRecords>.GetInstance.GetStageClearCount (ids [i].ToString ()))
				lastId = ids [i];
		}
		return lastId;
	}
}
