/*
 * Shows the arena screen: when enabled it sends an "arena_status" request and at once fills the
 * defence-deck icons from the locally saved arena defence deck, then Success fills the rating
 * panel, tickets, standby timer and top-ranking list from the response. Awake runs before OnEnable
 * and sets entranceLimitedCount, which Success and OnReadytoArena compare against the server's
 * battleCount. OnReadytoArena checks the open period and the saved defence deck, then picks a free
 * entry, a carat-paid skip of the standby wait, or a carat-paid entry beyond the limit gated by
 * VIP level. The preseason reward flag is set by Success on PlayerContext and consumed by
 * RequestAreanaReward and ResponseArenaReward.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using LitJson;
using TELRIVIO;

public class ArenaUI : MonoBehaviour {

	[SerializeField]
	private ArenaRatingInfoUI ratingInfo;
	[SerializeField]
	private ArenaTicketUI ticket;
	[SerializeField]
	private ArenaTicketTimerUI tichetTimer;
	[SerializeField]
	private CustomScrollView scrollView;
	[SerializeField]
	private HeroIconBox[] defenceDecks;

	public List<Ranker> normalRankList = new List<Ranker>();
	public List<Ranker> guildRankList = new List<Ranker>();

	/// <summary>
	/// Stage id used in Awake to find the time-condition id, which then gives both the opening
	/// schedule and the entrance limit.
	/// </summary>
	public static readonly string arenaStageID = "50101";
	/// <summary>
	/// Set true only by the ticket timer's callback BattleTime, and reset to false on every status
	/// response, so each new response restarts the standby wait.
	/// </summary>
	private bool battleTime = false;

	/// <summary>
	/// Entrance count from the latest status response; it stays zero until the first response
	/// arrives.
	/// </summary>
	private int battleCount;
	private int entranceLimitedCount;

	private string stageTimeType;

	public bool WaitBattleTime {
		get { return !battleTime; }
	}

	/// <summary>
	/// True once the count reaches the limit, e.g. limit 5 and count 5 gives true.
	/// </summary>
	public bool OverEtranceCount{
		get { return entranceLimitedCount <= battleCount ? true:false; }
	}
	
	public void DefenseDeck() {
		GameObject deckSetting = ViewContainer.GetViewUI(UIView.BaseViewName.deck_setting);
		DeckSettingUI deckSettingUI = deckSetting.GetComponent<DeckSettingUI>();

		//방어덱을 세팅하는 경우이므로, 전투시작이 아닌경우라 여기서 false 해줌.
		deckSettingUI.OpenInArenaUI(false);
	}

	public void ArenaShop() {
		GameObject arenaMarket = ViewContainer.GetViewUI(UIView.BaseViewName.market_arena);
		arenaMarket.GetComponent<UIView>().OpenUI();
		arenaMarket.GetComponent<ArenaMarketUI>().OpenUI();
	}
	
	
	/// <summary>
	/// The checks run in a fixed order: open period, then a non-empty saved defence deck, then
	/// entrance count, so the period message wins when several conditions fail.
	/// </summary>
	public void OnReadytoArena() {

		//아리나 던젼이 열리는 시간 체크
		if (!Singleton<StageTimeInfo>.GetInstance.IsOpenedDungeon(stageTimeType)){
			SimplePopupUI simplePopup = PopupContainer.GetPopupUI(UIView.OverlayViewName.simple_popup).GetComponent<SimplePopupUI>();
			simplePopup.SetSimplePopup("Arena_Required_PeriodError", Vector3.zero);
			return;
		}

		//방어덱 체크
		string[] savedDeckHeroIDs = DeckSettingUI.GetSavedDeckHeros(DeckSettingUI.DeckType.ArenaDeffense.ToString());
		if(savedDeckHeroIDs == null || savedDeckHeroIDs.Length == 0)
		{
			SimplePopupUI simplePopup = PopupContainer.GetPopupUI(UIView.OverlayViewName.simple_popup).GetComponent<SimplePopupUI>();
			simplePopup.SetSimplePopup("Arena_Required_DefencDeck", Vector3.zero);
			return;
		}

		if(battleCount < entranceLimitedCount)
		{
			if(battleTime)
			{
				StartBattle();
			}
			else
			{
				PopupUI popupUI = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>();
				// EventDelegate calls StartBattleWithCarat by its name string, so renaming that
				// method breaks this popup; parameter 0 carries the carat cost the player is asked
				// to pay.
				EventDelegate okEvent = new EventDelegate(this, "StartBattleWithCarat");
				okEvent.parameters[0].value = Singleton<ArenaBaseInfo>.GetInstance.GetEntranceStandbyTimeReset();
				popupUI.SetCurrentDirectPopup("Arena_Required_10MinuteWait", Singleton<ArenaBaseInfo>.GetInstance.GetEntranceStandbyTimeReset(), PopupUI.currentType.Carat, okEvent);
			}
		}
		else	//입장 제한 횟수를 넘긴 경우
		{
			// Counts entries beyond the limit starting at 1, e.g. limit 5 and count 6 gives 2, the
			// second paid entry; this number selects both the VIP level and the price.
			int gamblingCount = battleCount - entranceLimitedCount + 1;
			VIPArenaOverEntranceInfo gamblingPriceInfo = Singleton<VIPArenaOverEntranceInfo>.GetInstance;

			int vipLevel = gamblingPriceInfo.GetVipLevel(gamblingCount);
			// A VIP level of -1 means the table has no row for this many extra entries, so no
			// further paid entry is offered.
			if(vipLevel != -1)
			{
				if(vipLevel <= PlayerContext.GetInstance.VIPLevel)
				{
					PopupUI popupUI = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>();
					EventDelegate okEvent = new EventDelegate(this, "StartBattleWithCarat");
					okEvent.parameters[0].value = gamblingPriceInfo.GetPrice(gamblingCount);
					popupUI.SetCurrentDirectPopup("Arena_Required_OverEntrance", gamblingPriceInfo.GetPrice(gamblingCount), PopupUI.currentType.Carat, okEvent);
				}
				else
				{
					PopupUI popupUI = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>();
					popupUI.SetPopup("Arena_Required_VipLevel", "Common_Button_Confirm");
				}
			}
			else	//더이상 초과 입장을 할 수 없음
			{
				PopupUI popupUI = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>();
				popupUI.SetPopup("Arena_Required_MaxOverLimit", "Common_Button_Confirm");
			}
		}
	}

	private void StartBattle()
	{
		GameObject deckSetting = ViewContainer.GetViewUI(UIView.BaseViewName.deck_setting);
		DeckSettingUI deckSettingUI = deckSetting.GetComponent<DeckSettingUI>();
		deckSettingUI.OpenInArenaUI(true);
	}

	/// <summary>
	/// When RequireCaratPopup returns true the deck view is not opened; otherwise the deck view
	/// opens in battle mode as in StartBattle.
	/// </summary>
	private void StartBattleWithCarat(int requireCarat)
	{
		PopupUI popupUI = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>();
		if(popupUI.RequireCaratPopup(requireCarat))
		{
			return;
		}
		else
		{
			GameObject deckSetting = ViewContainer.GetViewUI(UIView.BaseViewName.deck_setting);
			DeckSettingUI deckSettingUI = deckSetting.GetComponent<DeckSettingUI>();
			deckSettingUI.OpenInArenaUI(true);
		}
	}
	
	/// <summary>
	/// Awake runs before OnEnable, so the limit is known before the first status response arrives
	/// and Success compares against it. The page-view log is attached to later opens and re-views,
	/// and sent directly here for the first open.
	/// </summary>
	void Awake() {
		stageTimeType = Singleton<StageBaseInfo>.GetInstance.GetStageTimeConditionId(arenaStageID);

		entranceLimitedCount = Singleton<StageTimeInfo>.GetInstance.GetEnteranceLimit(stageTimeType);
		

		UIView myView = GetComponent<UIView>();
		myView.onOpenUI = SendGA;
		myView.onReViewUI = SendGA;

		// 아리나는 최초로 여는 곳이 Awake에 작성해줬음
		SendGA();
	}

	private void SendGA(){
		GoogleAnalyticsLog.GetInstance.EnterPageView(GoogleAnalyticsLog.PageView.pvpvdungeon);
	}

	void OnEnable(){
		SetArenaInfo();
	}

	/// <summary>
	/// The status request is asynchronous, so the deck icons below are filled before Success runs.
	/// Slots beyond the saved list, ids that do not parse and heroes the player no longer owns are
	/// hidden, e.g. five slots and three ids leave slots 3 and 4 hidden.
	/// </summary>
	private void SetArenaInfo() {
		NetworkManager networkManager = MonoSingletonWithCreate<NetworkManager>.GetInstance;
		networkManager.RequestProtocol2("arena_status", new JsonData(), Success, Fail, true, true);
		string[] heroIds = DeckSettingUI.GetSavedDeckHeros(DeckSettingUI.DeckType.ArenaDeffense.ToString());
		if (heroIds == null) {
			for (int i = 0; i < defenceDecks.Length; i++) {
				defenceDecks[i].gameObject.SetActive(false);
			}
		} else {
			for (int i = 0; i < defenceDecks.Length; i++) {
				if (i < heroIds.Length) {
					defenceDecks[i].gameObject.SetActive(true);
					
					int id = -1;
					if(Int32.TryParse(heroIds[i], out id))
					{
						CommonHeroInfo heroInfo = Singleton<HeroManager>.GetInstance.GetAcquiredHeroById(id);
						if(heroInfo != null)
						{
							defenceDecks[i].SetHeroIcon(heroInfo, new List<HeroIconBox.IconBoxOption>() { HeroIconBox.IconBoxOption.basic, HeroIconBox.IconBoxOption.equip, HeroIconBox.IconBoxOption.evol, HeroIconBox.IconBoxOption.level});
						}
						else
						{
							defenceDecks[i].gameObject.SetActive(false);
						}
					}
					else
					{
						defenceDecks[i].gameObject.SetActive(false);
					}
				} else {
					defenceDecks[i].gameObject.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// Passed to the ticket timer in Success as the callback for the end of the standby wait.
	/// </summary>
	private void BattleTime() {
		battleTime = true;
	}

	/// <summary>
	/// One entry of "top_ranking_list": aid, aname, cbase and rating are read unconditionally,
	/// while cpromote, battle_power and gname fall back to 0, a placeholder and an empty string.
	/// </summary>
	public class Ranker
	{
		public int aid;
		public string iconID;
		public int cpromote;
		public string userName;
		public int ranking;
		public string guildName;
		public int arenaScore;
		public string battle_power;

		public Ranker(JsonData data) {
			aid = (int)data["aid"];
			userName = data["aname"].ToString();
			iconID = data["cbase"].ToString();
			// Converted through its string form, so the rating is accepted whether the JSON holds
			// a number or a string.
			arenaScore = Convert.ToInt32(data["rating"].ToString());

			//갱신 이후 정보니 undefined(The character index of key 'cpromote' is ampty, or value is invalid.) 를 체크해주자
			cpromote = data["cpromote"] != null ? (int)data["cpromote"] : 0;
			
			//서버에서만든 이규칙을 사용합니다.
			//battle_powe는 누락되는 값일 수 있으니 null체크
			battle_power = (data["battle_power"] != null)?data["battle_power"].ToString():"??????";  
			guildName = (data["gname"] != null)?data["gname"].ToString():string.Empty;			
		}
	}



	private void Success(JsonData response) {
		int win = (int)response["win_count"];
		int rowWin = (int)response["winning_streak_count"];
		PlayerContext.GetInstance.rating = (int)response["rating"];
		int arenaRank = (int)response["arena_ranking"];
		battleCount = (int)response["entrance_count"];
		// A missing standby_time becomes an empty string for the timer.
		string standbyTime = response["standby_time"] != null ? response["standby_time"].ToString() : string.Empty;
		
		//입장 제한 횟수가 끝났는가
		if(battleCount >= entranceLimitedCount)
		{
			// Once the limit is reached the timer gets an empty string, because further entries go
			// through the paid over-limit path instead of the wait.
			standbyTime = string.Empty;
		}
		
		// The displayed battle power is summed locally from the saved deck, not taken from the
		// response.
		int totalBattlePower = 0;
		
		HeroManager heroManager = Singleton<HeroManager>.GetInstance;
		
		string[] heroIds = DeckSettingUI.GetSavedDeckHeros(DeckSettingUI.DeckType.ArenaDeffense.ToString());
		if (heroIds != null) {
			foreach(string id in heroIds)
			{
				// As in SetArenaInfo, ids that do not parse and heroes the player no longer owns
				// are skipped.
				int heroId;
				if(!Int32.TryParse(id, out heroId))
					continue;
				CommonHeroInfo heroInfo = heroManager.GetAcquiredHeroById(heroId);
				if(heroInfo != null)
					totalBattlePower += heroInfo.baseHeroInfo.battlePower;
			}
		}
		
		ratingInfo.SetUI(PlayerContext.GetInstance.rating.ToString(), arenaRank.ToString(), totalBattlePower.ToString(), win.ToString(), rowWin.ToString());
		// Remaining tickets are limit minus count, e.g. limit 5 and count 3 shows 2.
		ticket.SetUI(entranceLimitedCount - battleCount);
		// Reset before the timer starts, so only this timer's callback can set it true again.
		battleTime = false;
		//잔여 시간 UI 세팅.
		tichetTimer.SetTimer(standbyTime, BattleTime);

		List<JsonData> apiJson = response["top_ranking_list"].GetList();
		if (apiJson != null) {
			normalRankList.Clear();
			foreach (JsonData json in apiJson) {
				normalRankList.Add(new Ranker(json));
			}
			// Sorts by score, highest first; List.Sort is not stable, so players with equal scores
			// may swap order.
			normalRankList.Sort( Sort );
			
			// 순위 재설정
			if ( normalRankList.Count > 0 )
			{
				int score = normalRankList[ 0 ].arenaScore;
				int realRank = 1;
				for ( int i = 0; i < normalRankList.Count; ++i )
				{
					if ( score > normalRankList[ i ].arenaScore )
						realRank = i + 1;
					score = normalRankList[ i ].arenaScore;
					normalRankList[ i ].ranking = realRank;
				}
			}
		}
		// Refreshed even when the list is absent, in which case the previous list stays in place.
		scrollView.DataUpdated();
		
		//프리시즌 보상 받기
		PlayerContext.GetInstance.arenaRewad = response.HasField("preseason_ranking") ? true : false;
		if (PlayerContext.GetInstance.arenaRewad) {
			PlayerContext.GetInstance.preseasonRank = (int)response.GetField("preseason_ranking").GetField("ranking");
		}

	}
	
	private void Fail(string msg) {
	}
	
	/// <summary>
	/// Uses the flag from the latest status response; without it the player only sees a wait
	/// message and no request is sent.
	/// </summary>
	public void RequestAreanaReward() {
		//프리시즌 보상조건 확인.
		
		if(!PlayerContext.GetInstance.arenaRewad)
		{
			PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Arena_Reward_Wait", "Common_Button_Confirm");
			return;
		}
		
		NetworkManager networkManager = MonoSingletonWithCreate<NetworkManager>.GetInstance;
		networkManager.RequestProtocol2("arena_reward", new JsonData(), ResponseArenaReward, Fail, true, true);
	}
	
	private void ResponseArenaReward(JsonData data) {
		PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Arena_Reward_ReceiveMessage", new string[] { PlayerContext.GetInstance.preseasonRank.ToString(), data.GetField("reward").GetField("carat").ToString() }, "Common_Button_Confirm");
		// Cleared after the message, so a second tap shows the wait message until a later status
		// response sets the flag again.
		PlayerContext.GetInstance.arenaRewad = false;
	}
	
	/// <summary>
	/// Returns -1 when a has the higher score, which places higher scores first.
	/// </summary>
	private static int Sort(Ranker a, Ranker b)
	{
		if ( a.arenaScore > b.arenaScore )
			return -1;
		if ( a.arenaScore == b.arenaScore )
			return 0;
		return 1;
	}
	
	public void OnShowArenaReward() {
		GameObject arenaRewardPopup = PopupContainer.GetPopupUI(UIView.OverlayViewName.arena_reward);
		UIView rewardList = arenaRewardPopup.GetComponent<UIView>();
		rewardList.OpenUI();
	}
}
