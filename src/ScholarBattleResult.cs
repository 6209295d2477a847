/*
 * Shows the end-of-battle result panel and wires its buttons. OnWin plays victory music, animates
 * the stars, counts up level, experience and gold, and then lists reward materials. OnLose shows
 * the defeat window and a random hint. BeforeResultProtocoll records whether the stage's linked
 * content was already accessible before the fight, so OnWin can tell whether this win unlocked it.
 * Retry and next both run CloseUI first, which hides the panel, calls the stored finish callback
 * and switches back to the UI root. ContentsOpenUI runs last and shows the content-open popup once
 * if a win set the flag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using TELRIVIO;
using DarkTonic.MasterAudio;
using System;

public class ScholarBattleResult : MonoBehaviour {
	
	[SerializeField]
	private UIScrollView scrollView;
	[SerializeField]
	private UIGrid listGrid;
	[SerializeField]
	private GameObject baseList;
	[SerializeField]
	private IncreaseNumber accountLevel;
	[SerializeField]
	private IncreaseNumber accountExp;
	[SerializeField]		
	private IncreaseNumber acquiredGold;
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
	
	/// <summary>
	/// Set by OnWin only when the stage's linked content became accessible through this battle;
	/// ContentsOpenUI reads it once and clears it.
	/// </summary>
	bool guideContentOpen = false;

	/// <summary>
	/// Snapshot taken by BeforeResultProtocoll; OnWin compares it against the post-battle check to
	/// detect a new unlock.
	/// </summary>
	public bool accessableContentBeforeBattle;
	
	public GameObject victoryWin;
	public GameObject failWin;

	private string mStageId;

	/// <summary>
	/// Stored by OnWin or OnLose and invoked by CloseUI after the panel is hidden.
	/// </summary>
	private System.Action mOnResultFinish;

	/// <summary>
	/// Reward rows built by SetList; ResultAnimation destroys them when the next win is shown.
	/// </summary>
	private List<GameObject> baseLists = new List<GameObject>();

	/// <summary>
	/// Locale keys for the defeat hint; OnLose picks one at random.
	/// </summary>
	string[] messageList = {"Battle_Lose_Promote", 
		"Battle_Lose_Evolution", "Battle_Lose_Equipment",
		"Battle_Lose_Training"};

	private HeroManager heroManger
	{
		get
		{
			return HeroManager.GetInstance;
		}
	}
	private
	ExperienceInfo    	experianceInfo    
	{
		get	
		{
			return ExperienceInfo.GetInstance;
		}		
	}
	private
	MaterialBaseInfo materialBaseInfo
	{
		get
		{
			return MaterialBaseInfo.GetInstance;
		}
	}
	
	private
	EquipmentBaseInfo equipmnetBaseInfo
	{
		get
		{
			return EquipmentBaseInfo.GetInstance;
		}
	}

	void PlayWinSound()
	{
		BGMLoader.GetInstance.PlayBGM("bgm_victory");
	}

	void PlayLoseSound()
	{
		BGMLoader.GetInstance.PlayBGM("bgm_defeat");
	}

	/// <summary>
	/// Call before the battle result is shown; otherwise OnWin compares against a stale value. It
	/// resets both flags, and the snapshot stays false for stages with no linked content.
	/// </summary>
	public void BeforeResultProtocoll(string stageID)
	{
		guideContentOpen = false;
		accessableContentBeforeBattle = false;
		IOContentOpenInfo infoHolder = IOContentOpenInfo.GetInstance;	
		if ( infoHolder.HasOpenContent(stageID)){
			string linkContent = infoHolder.GetLinkContent(stageID);
			accessableContentBeforeBattle = ContentsLimitManager.GetInstance.IsAccessableContent(linkContent);
		}
	}

	/// <summary>
	/// Shows the first starCount star objects and hides the rest, so starCount must not exceed
	/// rewardStar.Length. After a delay it plays a spark and a numbered sound on each shown star in
	/// turn.
	/// </summary>
	IEnumerator StarEffect(int starCount)
	{
		for ( int i = 0 ; i < rewardStar.Length ; ++i ){
			if ( starCount > i ){
				rewardStar[i].SetActive(true);
			}else{
				rewardStar[i].SetActive(false);
			}
		}
		yield return new WaitForSeconds(1.15f);		
		List<CharacterFxInst> fxList = new List<CharacterFxInst>();
		for ( int i = 0 ; i < starCount ; ++i ){
			Vector3 pos = rewardStar[i].transform.position;
			CharacterFxInst fx = MonoSingleton<BattlePool>.GetInstance.GetCharacterFx("ui_spark_00");
			fxList.Add(fx);
			fx.ROption = CharacterFxInst.CharacterFxRenderOption.FollowParent;
			// The spark is moved under the panel and switched to the UI layer so the UI camera
			// renders it.
			fx.transform.SetParent(fxPanel.transform);
			ChangeChildLayer(fx.transform, "UI");			
			fxPanel.AddCV(fx);
			MasterAudio.PlaySound("Sound_BG_Star_" + (i+1).ToString());			
			fx.gameObject.SetActive(true);
			fx.transform.position = pos;
			fx.transform.localScale = Vector3.one * 4;
			fx.Init();
			fx.Play(fxController, CharacterFxControlListenOption.All);			
			// The first star waits longer, 0.25 s, than each later one at 0.15 s.
			yield return new WaitForSeconds(i == 0 ? 0.25f : 0.15f);
		}
		// Once every spark has started, each is detached from the panel and its scale is restored
		// from the 4x set above.
		for ( int i = 0 ; i < starCount ; ++i ){
			fxPanel.RemoveCV(fxList[i]);			
			fxList[i].transform.localScale = Vector3.one;
		}
	}

	/// <summary>
	/// Hides the buttons, resets the counters to the new level and zero, and clears old reward
	/// rows. After one second it starts the count-up and the reward list. heroTable and rewardTable
	/// are not read here.
	/// </summary>
	IEnumerator ResultAnimation(JsonData data, int starNumber, int account_lv, int account_exp, int gold, 
	                            JsonData heroTable, JsonData rewardTable)
	{
		retryBtn.gameObject.SetActive(false);
		nextBtn.gameObject.SetActive(false);
		accountLevel.intLabel.text = account_lv.ToString();
		accountExp.intLabel.text = "0";
		acquiredGold.intLabel.text = "0";
		for (int i =0; i<baseLists.Count ; i++){
			baseLists[i].SetActive(false);
		}
		// Rows are destroyed one per frame rather than all in one frame.
		while ( baseLists.Count != 0 ){
			GameObject target = baseLists[0];
			baseLists.RemoveAt(0);
			DestroyImmediate(target);
			yield return null;
		}
		yield return new WaitForSeconds(1);

		AccoutChangeAni(data, account_lv, account_exp, gold);

		// SetList is started without being awaited, so the buttons reappear while reward rows are
		// still being revealed.
		StartCoroutine(SetList(data));
		SetBtn(true);

		retryBtn.gameObject.SetActive(true);
		nextBtn.gameObject.SetActive(true);
	}

	void AccoutChangeAni(JsonData data,int account_lv, int account_exp, int gold)
	{
		PlayerContext player = PlayerContext.GetInstance;
		// Counts the level up from PlayerContext's current level to the level reported by the
		// server.
		accountLevel.Increase(player.Level, account_lv);
		accountExp.Increase(0, account_exp);
		acquiredGold.Increase(0, gold);
	}

	/// <summary>
	/// Stops without building rows when the data has no reward or no materials. Otherwise it
	/// creates one row per material and then reveals the rows one at a time.
	/// </summary>
	IEnumerator SetList(JsonData data)
	{
		if ( !data.HasField("reward")){
			Debug.Log("No Reward");
			yield break;
		}
		if ( !data.GetField("reward").HasField("materials")){
			Debug.Log("No Materials");
			yield break;
		}
		JsonData rewardData = data.GetField("reward").GetField("materials");
		for(int i = 0 ; i< rewardData.Count; ++i){
			GameObject list = UnityEngine.Object.Instantiate(baseList, Vector3.zero, Quaternion.identity) as GameObject;
			list.transform.SetParent(listGrid.transform);
			list.transform.localScale=baseList.transform.localScale;
			list.GetComponent<ScholarBattleResultBaseList>().SetList(
				(int)rewardData[i].GetField("mbase"),
				(int)rewardData[i].GetField("count"),
				int.Parse(mStageId.Substring(4,1)) + 1);
			baseLists.Add(list);
		}
		
		for (int i = 0; i < baseLists.Count; i++){
			baseLists[i].SetActive(true);

			// The grid is repositioned, and one frame passes before the scroll view is reset, so
			// the reset sees the new layout.
			listGrid.repositionNow = true;
			yield return null;
			scrollView.ResetPosition();
			yield return new WaitForSeconds(0.3f);
		}

	}

	/// <summary>
	/// Delegates are bound by method name, so renaming CloseUI, PopDecksettingUI, PopStage or
	/// ContentsOpenUI silently breaks the buttons. Each list runs in order: close, pop the deck
	/// screen, then, for next only, pop the stage info, and last the guide popup.
	/// </summary>
	public void SetBtn(bool win){
		EventDelegate closeUI = new EventDelegate(this, "CloseUI");
		EventDelegate decksettingUI = new EventDelegate(this, "PopDecksettingUI");
		EventDelegate popStage = new EventDelegate(this, "PopStage");
		EventDelegate showGuide = new EventDelegate( this, "ContentsOpenUI");
		EventDelegate beginTuto = new EventDelegate(this, "BeginTutorial");
		
		List<EventDelegate> retryDel = new List<EventDelegate>();
		retryDel.Add(closeUI);
		retryDel.Add(decksettingUI);
		retryDel.Add(showGuide);
		
		List<EventDelegate> nextDel = new List<EventDelegate>();
		nextDel.Add(closeUI);
		nextDel.Add(decksettingUI);
		nextDel.Add(popStage);
		nextDel.Add(showGuide);
		retryBtn.onClick = retryDel;
		nextBtn.onClick = nextDel;
	}

	public void PopDecksettingUI(){
		UIFlow.GetInstance.Pop();
	}
	/// <summary>
	/// Pops a second view only when the stage info overlay is currently active.
	/// </summary>
	public void PopStage(){
		GameObject stageUI = PopupContainer.GetPopupUI(UIView.OverlayViewName.stage_info_from_home);
		if ( stageUI.activeSelf )
			UIFlow.GetInstance.Pop();
	}

	public void RegisterSummonHero(CommonHeroInfo heroInfo){
		GameObject summonHero_obj = PopupContainer.GetPopupUI(UIView.OverlayViewName.summon_hero);
		summonHero_obj.GetComponent<SummonHero>().SetSummonCharacter(heroInfo, new EventDelegate(this, "TutorialOrQuestComplete"));
		summonHero_obj.GetComponent<UIView>().OpenUI();
	}

	/// <summary>
	/// The panel is deactivated before the finish callback runs, and the root switch comes after
	/// it.
	/// </summary>
	public void CloseUI(){
		System.GC.Collect();
		gameObject.SetActive(false);

		if ( mOnResultFinish != null ) mOnResultFinish();
		RootContainer.GetInstance.ViewBattleRoot(false);
		RootContainer.GetInstance.ViewUIRoot(true);
	}

	/// <summary>
	/// Shows the content-open popup only if OnWin flagged a new unlock and the stage has open
	/// content. The flag is cleared either way, so the popup appears at most once per win.
	/// </summary>
	public void ContentsOpenUI(){
		if ( guideContentOpen ){
			IOContentOpenInfo infoHolder = IOContentOpenInfo.GetInstance;	
			
			if ( infoHolder.HasOpenContent(mStageId)){
				StageTileController tileControl = UIFlow.GetInstance.stageUI.GetComponentInChildren<StageTileController>();
				
				GameObject contentOpenPopup = PopupContainer.GetPopupUI(UIView.OverlayViewName.contents_open_popup );
				ContentsOpenPopup popup = contentOpenPopup.GetComponent<ContentsOpenPopup>();
				
				popup.SetData(infoHolder.GetDescription(mStageId), infoHolder.GetLinkContent(mStageId) );
				
				popup.GetComponent<UIView>().OpenUI();
			}
		}
		
		guideContentOpen = false;
	}

	void BeginTutorial(){
		TutorialManager.GetInstance.BeginTutorial(mStageId, false);
	}

	/// <summary>
	/// Passed to the summon popup as its close callback; it starts the stage tutorial only when one
	/// exists for the current stage.
	/// </summary>
	public void TutorialOrQuestComplete(){
		if ( TutorialManager.GetInstance.HasTutorial(mStageId) )
			BeginTutorial();
	}

	public void OnWin(string stageId, JsonData data, int preExp, int preLevel, System.Action onResultFinish)
	{
		mOnResultFinish = onResultFinish;
		mStageId = stageId;
		MonoSingleton<BattlePool>.GetInstance.LoadUIFx("ui_spark_00", null);
		
		IOContentOpenInfo infoHolder = IOContentOpenInfo.GetInstance;	
		// guideContentOpen is set only when the content was inaccessible before the battle and is
		// accessible now.
		if ( infoHolder.HasOpenContent(mStageId)){
			string linkContent = infoHolder.GetLinkContent(mStageId);
			if ( accessableContentBeforeBattle == false 
			    && ContentsLimitManager.GetInstance.IsAccessableContent(linkContent)){
				guideContentOpen = true;
			}		
		}

		GoogleAnalyticsLog.GetInstance.WinStage();

		PlayWinSound();
		
		victoryWin.SetActive(true);
		failWin.SetActive(false);
		retryBtn.gameObject.SetActive(false);
		nextBtn.gameObject.SetActive(false);
		
		int starNumber = (int)data.GetField("clear_rank");
		
		StartCoroutine(StarEffect(starNumber));
		
		var heroTable = data.GetField("heroes");
		var rewardTable = data.GetField("reward");

		// When the level changed, exp is the remainder of the old level's GetAccoutExp value, plus
		// that value for every level in between, plus the new account_exp. For example, with
		// preLevel 3, preExp 40, new level 5, account_exp 10, and GetAccoutExp values of 100 and
		// 150 for levels 3 and 4, exp is 60 + 150 + 10 = 220.
		int exp = 0;
		if (preLevel != (int)data.GetField("account_lv") ){
			exp += ExperienceInfo.GetInstance.GetAccoutExp(preLevel.ToString()) - preExp;
			
			for ( int i = preLevel + 1 ; i < (int)data.GetField("account_lv") ; ++i){
				exp += ExperienceInfo.GetInstance.GetAccoutExp(i.ToString());
				
			}		
			exp += (int)data.GetField("account_exp");
		}else {
			exp = (int)data.GetField("account_exp") - preExp;

		}
		
		StartCoroutine(ResultAnimation(data,(int)data.GetField("clear_rank"), (int)data.GetField("account_lv"),
		                               exp,
		                               rewardTable != null ? (int)rewardTable.GetField("gold") : 0, heroTable, rewardTable));

	}

	/// <summary>
	/// Unlike OnWin, the buttons are shown at once because there is no animation to wait for.
	/// </summary>
	public void OnLose(string stageId, System.Action onResultFinish)
	{
		mOnResultFinish = onResultFinish;
		mStageId = stageId;
		GoogleAnalyticsLog.GetInstance.LoseStage();
        
		PlayLoseSound();
		victoryWin.SetActive(false);
		failWin.SetActive(true);
		retryBtn.gameObject.SetActive(true);
		nextBtn.gameObject.SetActive(true);

		// 도움말 랜덤 표시 (레벨 / 강화 / 진화 / 장비) 선택
		int randomMessage = UnityEngine.Random.Range(0, messageList.Length);
		Helpmessage.text = Locale.GetInstance.GetValue(messageList[randomMessage]);

		SetBtn(false);
		
		MonoSingletonWithCreate<PlayRecords>.GetInstance.LoseBattle();
		
	}

	/// <summary>
	/// Sets the named layer on target and, recursively, on every descendant.
	/// </summary>
	void ChangeChildLayer(Transform target, string name)
	{
		target.gameObject.layer = LayerMask.NameToLayer(name);
		foreach ( Transform child in target  ){
			ChangeChildLayer(child, name);
		}	
	}
}
