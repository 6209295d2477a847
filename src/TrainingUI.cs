/*
 * Runs a training screen where the player picks one of four ticket types and spends tickets to
 * give a hero experience. Awake wires each ticket button to OnTicketClick with its own index,
 * hooks sounds and analytics to the UIView events, and fills each slot's owned count and exp per
 * ticket from the TrainingInfo and MaterialManager singletons. Picking a ticket stores ticketType,
 * highlights that slot, raises onTicketChange and unblocks the scroll view. RequestTrainHero keeps
 * the card and hero, then sends a train_hero request; the success and failure callbacks both read
 * that shared state and clear it.
 */
using UnityEngine;
using System.Collections.Generic;

using DarkTonic.MasterAudio;
using LitJson;
using TELRIVIO;


public class TrainingUI : MonoBehaviour {

	/////////////////////
	// MemberVariables //
	/////////////////////

	public UILabel		trainingCenterLevel;
	/// <summary>
	/// Parallel arrays indexed by slot 0 to 3, which OnTicketClick and SetTicketAmount map to
	/// ticket1 to ticket4; OnDisable indexes ticketDeActive by ticketActive.Length, so the two must
	/// be the same length.
	/// </summary>
	public UIButton[]	tickets;
	public UILabel[]	ticketsAmount;
	public DecreaseNumber[] ticketAmountAni;
	public GameObject[]	ticketActive;
	public GameObject[] ticketDeActive;
	public UILabel[]	expPerTickets;
	public GameObject	scrollViewBlock;
	public CustomScrollView customScrollView;

	/// <summary>
	/// Set by OnTicketClick; RequestTrainHero turns it into the ticket id sent to the server, and
	/// ResponseTrainHero uses it to compute the logged exp.
	/// </summary>
	public TrainingInfo.TicketType ticketType;
	private PopupUI popupUI;

	public System.Action onTicketChange = null;

	// 트레이닝 대상 캐릭터 정보
	private CommonHeroInfo heroInfo;
	/// <summary>
	/// Holds the training target only between RequestTrainHero and its response; both callbacks set
	/// this and heroInfo back to null.
	/// </summary>
	private TrainingCardUI cardUI;
	public bool inAction = false;

	////////////////////////
	//  MonoBehaiviour    //
	////////////////////////

	void Awake() {
		if(popupUI==null) {
			GameObject go = PopupContainer.GetPopupUI (UIView.OverlayViewName.popup_ui);
			popupUI = go.GetComponent<PopupUI>();
		}
		for (int i = 0; i < tickets.Length; i++) {
			List<EventDelegate> callBackList = new List<EventDelegate>();
			EventDelegate eventDelegate = new EventDelegate(this, "OnTicketClick");
			// Each delegate carries its own index, so clicking button 2 calls OnTicketClick(2).
			eventDelegate.parameters[0].value = i; // OnTicketClick arg = ticketIndex
			callBackList.Add(eventDelegate);
			tickets[i].onClick = callBackList;
		}

		List<EventDelegate> callBackList2 = new List<EventDelegate>();
		callBackList2.Add (new EventDelegate(this, "LevelupTraining"));

		SetTicketAmount();

		UIView uiview = GetComponent<UIView>();
		uiview.onOpenUI += PlayOpenSound;
		uiview.onOpenUI += SendGA;

		uiview.onRestoreUI += PlayOpenSound;
		uiview.onCloseUI += PlayCloseSound;
		uiview.onCacheUI += PlayCloseSound;
		// Besides the handlers added for later events, the sound and page view also fire once
		// here.
		PlayOpenSound();
		SendGA();
	}

	private void SendGA() {
		Singleton<GoogleAnalyticsLog>.GetInstance.EnterPageView(GoogleAnalyticsLog.PageView.traning);
	}

	private void PlayOpenSound() {
		MasterAudio.PlaySound ("Sound_Popup01");
	}
	private void PlayCloseSound() {
		MasterAudio.PlaySound ("Sound_Popup01");
	}

	void OnEnable() {
		trainingCenterLevel.text = MonoSingletonWithCreate<PlayerContext>.GetInstance.Level.ToString ();

		SetTicketAmount();
	}

	void OnDisable() {
		// Blocks the scroll view and shows every slot unselected, so after reopening a ticket must
		// be clicked before the list accepts input; ticketType itself keeps its last value.
		scrollViewBlock.SetActive(true);
		for(int i=0; i< ticketActive.Length; i++) {
			ticketActive[i].SetActive(false);
			ticketDeActive[i].SetActive(true);
		}
	}


	void OnDestroy() {

		popupUI = null;
	}

	////////////////////////
	// Member Method      //
	////////////////////////

	public void ClosePopup() {
		gameObject.SetActive (false);
	}

	public void OnTicketClick(int ticketIndex) {

		// An index above 3 leaves ticketType unchanged but still clears every highlight.
		switch(ticketIndex){
			case 0: ticketType = TrainingInfo.TicketType.ticket1; break;
			case 1: ticketType = TrainingInfo.TicketType.ticket2; break;
			case 2: ticketType = TrainingInfo.TicketType.ticket3; break;
			case 3: ticketType = TrainingInfo.TicketType.ticket4; break;
		}
		
		for(int i=0; i<ticketActive.Length; i++) {
			if(i == ticketIndex) {
				ticketActive[i].SetActive(true);
				ticketDeActive[i].SetActive(false);
			}
			else {
				ticketActive[i].SetActive(false);
				ticketDeActive[i].SetActive(true);
			}
		}

		if (this.onTicketChange != null) this.onTicketChange();
		scrollViewBlock.SetActive(false);
	}

	void OnFailedTrainCenterLevelup(string msg) {
		Debug.Log (msg);
	}

	public void SetTicketAmount() {
		TrainingInfo trnInfo = Singleton<TrainingInfo>.GetInstance;
		MaterialManager mtlManager = Singleton<MaterialManager>.GetInstance;
		for (int i=0; i< ticketsAmount.Length; i++) {
			int ticketId = 0;
			int ticketExp = 0;
			// For example, slot 2 reads ticket3's id and exp, then shows how many of that material
			// the player owns.
			switch(i){
			case 0: 
				ticketId = trnInfo.GetTicketId(TrainingInfo.TicketType.ticket1); 
				ticketExp = Singleton<TrainingInfo>.GetInstance.GetTicketExp (TrainingInfo.TicketType.ticket1);
				break;
			case 1: 
				ticketId = trnInfo.GetTicketId (TrainingInfo.TicketType.ticket2); 
				ticketExp = Singleton<TrainingInfo>.GetInstance.GetTicketExp (TrainingInfo.TicketType.ticket2);
				break;	
			case 2: 
				ticketId = trnInfo.GetTicketId (TrainingInfo.TicketType.ticket3); 
				ticketExp = Singleton<TrainingInfo>.GetInstance.GetTicketExp (TrainingInfo.TicketType.ticket3);
				break;
			case 3: 
				ticketId = trnInfo.GetTicketId (TrainingInfo.TicketType.ticket4); 
				ticketExp = Singleton<TrainingInfo>.GetInstance.GetTicketExp (TrainingInfo.TicketType.ticket4);
				break;
			}

			ticketsAmount[i].text = mtlManager.GetOwningMaterialCount(ticketId).ToString();
			expPerTickets[i].text = ticketExp.ToString();
		}
	}

	public void TicketAmountAni(int ticketPos, int startNum, int endNum, float duration) {
		ticketAmountAni[ticketPos].duration = duration;
		// The coroutine runs on this behaviour, so deactivating the object stops the count-down.
		StartCoroutine (ticketAmountAni[ticketPos].NumberDown(
			startNum,
			endNum
		));
	}

	public void RequestTrainHero(TrainingCardUI _cardUI) {
		NetworkManager networkManager = MonoSingletonWithCreate<NetworkManager>.GetInstance;
		JsonData JsonRoot = new JsonData ();

		cardUI = _cardUI;
		heroInfo = cardUI.heroInfo;
		// The request sends the hero id, the id of the selected ticket and how many tickets the
		// card chose to spend.
		JsonRoot["cbase"] = heroInfo.heroId;
		JsonRoot["mbase"] = Singleton<TrainingInfo>.GetInstance.GetTicketId (ticketType);
		JsonRoot["mbase_count"] = cardUI.ticketUsed;
		
		networkManager.RequestProtocol2("train_hero", JsonRoot, new NetworkManager.Response(ResponseTrainHero), new NetworkManager.FailMsg(this.OnFailedTrainHero), false, true);
	}

	void ResponseTrainHero(JsonData data) {
		
		if (data == null) {
			Debug.LogError("ResponseTrainHero: data == null");
			return;
		}
		if (heroInfo != null && cardUI != null) {
			// Rebuilds the hero from its current values, replacing only level, exp and power with
			// the server's figures.
			BaseHeroInfo changedHero = new BaseHeroInfo(
				heroInfo.heroId,
				heroInfo.evolution,
				(int)data.GetField("level"),
				(int)data.GetField("exp"),
				heroInfo.promote,
				heroInfo.baseHeroInfo.skill,
				heroInfo.equipments,
				heroInfo.lego_bricks,
				(int)data.GetField ("power"));

			heroInfo.HeroDataChange (changedHero, CommonHeroInfo.HeroStatus.acquired);
			// Re-reads owned counts so the labels reflect the tickets just spent.
			SetTicketAmount();
			cardUI.SetInfo(heroInfo);
			inAction = false;
			cardUI.CalcVariables();
			Singleton<HighLightManager>.GetInstance.OnHeroLvUp(heroInfo);
		} else {
			Debug.LogError("ResponseTrainHero: failed to highlight");
		}

		if (cardUI != null && Singleton<TrainingInfo>.HasInstance && Singleton<GoogleAnalyticsLog>.HasInstance) {
			// For example, a ticket worth 100 exp used 3 times logs 300.
			int exp = Singleton<TrainingInfo>.GetInstance.GetTicketExp (ticketType) * cardUI.ticketUsed;
			Singleton<GoogleAnalyticsLog>.GetInstance.MakeuseTranningroom(heroInfo.heroId, exp);
		} else {
			Debug.LogError("ResponseTrainHero: failed to ga log");
		}

		// Clearing here makes a second response for the same request take the error branches.
		heroInfo = null;
		cardUI = null;
		inAction = false;
	}

	void OnFailedTrainHero(string msg) {
		inAction = false;
		heroInfo = null;
		cardUI = null;
		inAction = false;
		Debug.Log(msg);
	}

	public void TicketUnselected() {
		// Shows the prompt to select a ticket with a single confirm button, both given as text
		// keys.
		popupUI.SetPopup ("Home_TrainingInfo_SelectTicket", "Common_Button_Confirm");
	}
}
