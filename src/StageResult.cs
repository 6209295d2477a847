/*
 * Drives the result screen after stage, snapshot and arena battles. OnBattleStart must run first:
 * it stores the stage id and whether that stage's linked content was already accessible, and the
 * win handlers compare against that to decide whether ContentsOpenUI shows the content-open popup.
 * A stage win starts coroutines that show stars, count up account values and animate hero
 * experience from the pre-battle data in HeroManager. They then reveal rewards one slot at a time,
 * and only after that store the new hero levels and wire the buttons. Flags set while rewards are
 * revealed decide which extra handler SetBtn attaches.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using TELRIVIO;
using DarkTonic.MasterAudio;

public class StageResult : MonoBehaviour {
	
	private HeroManager heroManger{
		get{
			return Singleton<HeroManager>.GetInstance;
		}
	}
	
	private ExperienceInfo experianceInfo{
		get{
			return Singleton<ExperienceInfo>.GetInstance;
		}
	}
	
	private MaterialBaseInfo materialBaseInfo{
		get {
			return Singleton<MaterialBaseInfo>.GetInstance;
		}
	}
	
	private EquipmentBaseInfo equipmnetBaseInfo{
		get{
			return Singleton<EquipmentBaseInfo>.GetInstance;
		}
	}
	
	public IncreaseNumber				accountLevel;
	public IncreaseNumber				accountExp;
	public IncreaseNumber				acquiredGold;
	
	public IncreaseNumber[]				heroExpLabels;
	public GameObject[] 				heroes;
	public GameObject[]					rewardStar;
	public GameObject[]					rewards;
	public UITexture[]					rewadsIcon;
	public UILabel[]					rewardsLables;
	public ScaleAnimation[]				rewardsAni;
	public GameObject[]					targetRewardNoties;
	public UIButton						retryBtn;
	public UIButton						nextBtn;

	public GameObject					victoryWin;
	public GameObject					failWin;

	public GameObject					arenaObj;
	public GameObject					arenaVictory;
	public GameObject					arenaLose;
	
	public UITexture					illust;
	public UILabel						aname;
	public UILabel						rating;
	public UILabel						ratingUp;
	public UILabel						ratingDown;
	public UILabel						medal;
	public UILabel						acquiredMedal;

	public UILabel						Helpmessage;
	
	public ExpUpAni[]					HeroExpProgresses;
	
	[SerializeField]
	private FxPanel						fxPanel;
	
	[SerializeField]
	private UIFxController				fxController;
	
	private PlaylistController			pl;
	
	private WaitForEndOfFrame			waitForEndOfFrame = new WaitForEndOfFrame();

	private int							stageId;

	/// <summary>
	/// Localization keys for the hint shown on defeat; OnLose and OnSnapshotLose pick one at
	/// random.
	/// </summary>
	private string[]					messageList = new string[]{
			"Battle_Lose_Promote",
			"Battle_Lose_Evolution",
			"Battle_Lose_Equipment",
			"Battle_Lose_Training"
		};

	/// <summary>
	/// Set when this battle made the stage's linked content accessible; ContentsOpenUI consumes it
	/// and clears it.
	/// </summary>
	private bool						guideContentOpen;
	/// <summary>
	/// Accessibility as it stood in OnBattleStart, so a win only flags content that the battle
	/// newly opened.
	/// </summary>
	private bool						accessableContentBeforeBattle;
	private bool						summonHeroState;
	/// <summary>
	/// Set by RewardAni when a hero is among the rewards; SetBtn reads it once, attaches the summon
	/// popup handler and clears it.
	/// </summary>
	private bool						registerSummonHero;
	/// <summary>
	/// Hero passed to the summon popup; when several heroes are rewarded, only the last one
	/// revealed is kept.
	/// </summary>
	private CommonHeroInfo				heroInfo;

	/// <summary>
	/// Hiding hero slots, reward slots and target notices on disable makes the next result start
	/// from empty slots.
	/// </summary>
	private void OnDisable()
	{
		SetAllInactive();
	}
	
	public void PlayLoseSound()
	{
		MonoSingleton<BGMLoader>.GetInstance.PlayBGM("bgm_defeat");
	}
	
	private void PlayWinSound()
	{
		MonoSingleton<BGMLoader>.GetInstance.PlayBGM("bgm_victory");
	}

	public void OnArenaLose(int currRate, int diffRate, int currMedal, int diffMedal)
	{
		// Arena results hide both stage panels but reuse SetBtn, so the tutorial check on a win
		// still uses the last stageId.
		SetArena(currRate, diffRate, currMedal, diffMedal);

		victoryWin.SetActive(false);
		failWin.SetActive(false);
		arenaObj.SetActive(true);
		arenaVictory.SetActive(false);
		arenaLose.SetActive(true);
		SetBtn(false);
	}

	public void OnArenaWin(int currRate, int diffRate, int currMedal, int diffMedal)
	{
		SetArena(currRate, diffRate, currMedal, diffMedal);

		victoryWin.SetActive(false);
		failWin.SetActive(false);
		arenaObj.SetActive(true);
		arenaVictory.SetActive(true);
		arenaLose.SetActive(false);
		SetBtn(true);
	}

	private void SetArena(int currRate, int diffRate, int currMedal, int diffMedal)
	{
		MonoSingletonWithCreate<IconLoader>.GetInstance
			.LoadIcon(IconLoader.ICON.ILLUST, Singleton<IOCharacterBaseInfo>.GetInstance.GetIcon(MonoSingletonWithCreate<PlayerContext>.GetInstance.PresedentCharacter.ToString()), illust);

		aname.text = MonoSingletonWithCreate<PlayerContext>.GetInstance.UserName;

		rating.text = currRate.ToString();
		// A zero change counts as a gain and reads "(+0)"; a negative change shows its absolute
		// value after a minus sign, so -15 reads "(-15)".
		if (diffRate >= 0) {
			ratingUp.gameObject.SetActive(true);
			ratingDown.gameObject.SetActive(false);
			ratingUp.text = string.Concat("(+", diffRate.ToString(), ")");
		} else {
			ratingUp.gameObject.SetActive(false);
			ratingDown.gameObject.SetActive(true);
			ratingDown.text = string.Concat("(-", Mathf.Abs(diffRate).ToString(), ")");
		}

		medal.text = currMedal.ToString();
		acquiredMedal.text = string.Concat("(+", diffMedal.ToString(), ")");
	}


	/// <summary>
	/// Follows the same flow as OnWin, but it neither loads nor spawns spark effects: each earned
	/// star only plays its sound, staggered by half a second (0, 0.5 and 1.0 s for three stars).
	/// </summary>
	public void OnSnapshotWin(JsonData data, int preExp, int preLevel)
	{
		// ga log
		Singleton<GoogleAnalyticsLog>.GetInstance.WinStage();
		// 전투 클리어로 열리는 컨텐츠 체크
		IOContentOpenInfo cInfo = Singleton<IOContentOpenInfo>.GetInstance;
		string key = stageId.ToString();
		if(cInfo.HasOpenContent(key)) {
			string linkContent = cInfo.GetLinkContent(key);
			// 전투전엔 열려있지 않던 컨텐츠인 경우만 LinkPopupOpen 팝업 보여줌
			if(!accessableContentBeforeBattle
				&& Singleton<ContentsLimitManager>.GetInstance.IsAccessableContent(linkContent)) {
				guideContentOpen = true;
			}
		}
		
		PlayWinSound();
		victoryWin.SetActive(true);
		failWin.SetActive(false);
		arenaObj.SetActive(false);
		retryBtn.gameObject.SetActive(false);
		nextBtn.gameObject.SetActive(false);
		// Stars with an index below clear_rank are shown and the rest are hidden, so a rank of 2
		// lights the first two.
		int starCount = (int)ExJsonData.GetField(data, "clear_rank");

		for(int i = 0; i < rewardStar.Length; i++)
		{
			if(starCount > i)
			{
				rewardStar[i].SetActive(true);
				float	delay = i * 0.5f;

				MasterAudio.PlaySound("Sound_BG_Star_" + (i+1), 1, null, delay);
			}
			else
			{
				rewardStar[i].SetActive(false);
			}
		}

		JsonData heroTable = ExJsonData.GetField(data, "heroes");
		JsonData rewardTable = ExJsonData.GetField(data, "reward");

		SetHeroIcon(heroTable);

		int expIncreaseAmount = 0;
		// After a level-up, the gain is what remained of the old level, plus every full level in
		// between, plus the exp reached in the new level. For example, with preLevel 3, preExp 40,
		// account_lv 5, account_exp 10 and table values of 100 for level 3 and 150 for level 4,
		// the gain is 60 + 150 + 10 = 220. Without a level change it is account_exp - preExp, so
		// 70 - 40 = 30.
		if(preLevel != (int)ExJsonData.GetField(data, "account_lv"))
		{
			expIncreaseAmount += Singleton<ExperienceInfo>
							.GetInstance
							.GetAccoutExp(preLevel.ToString()) - preExp;
			
			for(int i = preLevel + 1; i < (int)ExJsonData.GetField(data, "account_lv"); i++)
			{
				expIncreaseAmount += Singleton<ExperienceInfo>
								.GetInstance
								.GetAccoutExp(i.ToString());
			}
			
			expIncreaseAmount += (int)ExJsonData.GetField(data, "account_exp"); 
		}
		else
		{
			expIncreaseAmount = (int)ExJsonData.GetField(data, "account_exp") - preExp;
		}
		StartCoroutine(ResultAnimation(
					data,
					(int)ExJsonData.GetField(data, "clear_rank"), 
					(int)ExJsonData.GetField(data, "account_lv"),
					expIncreaseAmount,
					(int)ExJsonData.GetField(rewardTable, "gold"),
					heroTable,
					rewardTable
					));
	}

	public void OnSnapshotLose()
	{
		// ga log
		Singleton<GoogleAnalyticsLog>.GetInstance.LoseStage();

		PlayLoseSound();
		victoryWin.SetActive(false);
		failWin.SetActive(true);
		arenaObj.SetActive(false);
		retryBtn.gameObject.SetActive(true);
		nextBtn.gameObject.SetActive(true);
		int value = Random.Range(0,3);
		Helpmessage.text = Singleton<Locale>.GetInstance.GetValue(messageList[value]);
		// Passing false keeps the stage tutorial off the next button after a defeat.
		SetBtn(false);
		
		MonoSingletonWithCreate<PlayRecords>.GetInstance
			.LoseBattle();
	}

	public void OnLose()
	{
		// ga log
		Singleton<GoogleAnalyticsLog>.GetInstance.LoseStage();

		PlayLoseSound();
		victoryWin.SetActive(false);
		failWin.SetActive(true);
		arenaObj.SetActive(false);
		retryBtn.gameObject.SetActive(true);
		nextBtn.gameObject.SetActive(true);
		int value = Random.Range(0,3);
		Helpmessage.text = Singleton<Locale>.GetInstance.GetValue(messageList[value]);
		SetBtn(false);
		
		MonoSingletonWithCreate<PlayRecords>.GetInstance
			.LoseBattle();
	}

	public void OnBattleStart(int _stageId)
	{
		// Resets both content flags on every battle start, so state from an earlier battle cannot
		// reach this result.
		stageId = _stageId;
		guideContentOpen = false;
		accessableContentBeforeBattle = false;
		IOContentOpenInfo cInfo = Singleton<IOContentOpenInfo>.GetInstance;
		string key = stageId.ToString();
		if(cInfo.HasOpenContent(key)) {
			string linkContent = cInfo.GetLinkContent(key);
			accessableContentBeforeBattle = Singleton<ContentsLimitManager>.GetInstance.IsAccessableContent(linkContent);
		}
	}
	
	public void OnWin(JsonData data, int preExp, int preLevel)
	{
		// Loads the spark effect by name before StarEffect asks BattlePool for instances of it.
		MonoSingleton<BattlePool>.GetInstance.LoadUIFx("ui_spark_00", null);

		// 전투 클리어로 열리는 컨텐츠 체크
		IOContentOpenInfo cInfo = Singleton<IOContentOpenInfo>.GetInstance;
		string key = stageId.ToString();
		if(cInfo.HasOpenContent(key)) {
			string linkContent = cInfo.GetLinkContent(key);
			// 전투전엔 열려있지 않던 컨텐츠인 경우만 LinkPopupOpen 팝업 보여줌
			if(!accessableContentBeforeBattle
				&& Singleton<ContentsLimitManager>.GetInstance.IsAccessableContent(linkContent)) {
				guideContentOpen = true;
			}
		}

		// ga log
		Singleton<GoogleAnalyticsLog>.GetInstance.WinStage();
		
		PlayWinSound();
		victoryWin.SetActive(true);
		failWin.SetActive(false);
		arenaObj.SetActive(false);
		
		retryBtn.gameObject.SetActive(false);
		nextBtn.gameObject.SetActive(false);
		int starCount = (int)ExJsonData.GetField(data, "clear_rank");
		
		// StarEffect runs alongside ResultAnimation; neither coroutine waits for the other.
		StartCoroutine(StarEffect(starCount));
		
		JsonData heroTable = ExJsonData.GetField(data, "heroes");
		JsonData rewardTable = ExJsonData.GetField(data, "reward");
		
		SetHeroIcon(heroTable);
		
		int expIncreaseAmount = 0;
		// Same account exp calculation as in OnSnapshotWin.
		if(preLevel != (int)ExJsonData.GetField(data, "account_lv"))
		{
			expIncreaseAmount += Singleton<ExperienceInfo>
				.GetInstance
				.GetAccoutExp(preLevel.ToString()) - preExp;
			
			for(int i = preLevel + 1; i < (int)ExJsonData.GetField(data, "account_lv"); i++)
			{
				expIncreaseAmount += Singleton<ExperienceInfo>
					.GetInstance
					.GetAccoutExp(i.ToString());
			}
			
			expIncreaseAmount += (int)ExJsonData.GetField(data, "account_exp"); 
		}
		else
		{
			expIncreaseAmount = (int)ExJsonData.GetField(data, "account_exp") - preExp;
		}
		StartCoroutine(ResultAnimation(
			data,
			(int)ExJsonData.GetField(data, "clear_rank"), 
			(int)ExJsonData.GetField(data, "account_lv"),
			expIncreaseAmount,
			(int)ExJsonData.GetField(rewardTable, "gold"),
			heroTable,
			rewardTable
			));
	}
	
	private IEnumerator StarEffect(int starCount)
	{
		for(int i = 0; i < rewardStar.Length; i++)
		{
			if(starCount > i)
				rewardStar[i].SetActive(true);
			else
				rewardStar[i].SetActive(false);
		}
		
		// Stars appear at once and the sparks follow after 1.15 s. Each spark then waits 0.25 s
		// after the first star and 0.15 s after later ones, so three sparks take 0.55 s from the
		// first to the end of the loop.
		yield return new WaitForSeconds(1.15f);

		List<CharacterFxInst> fxList = new List<CharacterFxInst>();

		// Indexes rewardStar by starCount, so clear_rank must not exceed the number of star
		// objects.
		for(int i = 0; i < starCount; i++)
		{
			Vector3 pos = rewardStar[i].transform.position;
			CharacterFxInst fx = MonoSingleton<BattlePool>.GetInstance.GetCharacterFx("ui_spark_00");
			fxList.Add(fx);
			// Each spark is parented under fxPanel and moved to the UI layer with all its
			// children, then placed on its star at four times normal scale.
			fx.ROption = CharacterFxInst.CharacterFxRenderOption.FollowParent;
			fx.transform.SetParent(fxPanel.transform);
			ChangeChildLayer(fx.transform, "UI");
			fxPanel.AddCV(fx);
			MasterAudio.PlaySound("Sound_BG_Star_" + (i+1));
			fx.gameObject.SetActive(true);
			fx.transform.position = pos;
			fx.transform.localScale = Vector3.one * 4;
			fx.Init();
			fx.Play(fxController, CharacterFxControlListenOption.All, false, true);
			yield return new WaitForSeconds(i == 0 ? 0.25f : 0.15f);
		}

		// Once every spark has started, each is removed from the panel and its scale is set back
		// to one.
		for(int i = 0; i < starCount; i++)
		{
			fxPanel.RemoveCV(fxList[i]);
			fxList[i].transform.localScale = Vector3.one;
		}
	}
	
	/// <summary>
	/// Replaces both onClick lists instead of appending, so repeated calls don't stack handlers.
	/// Handlers run in list order. Retry closes the result, pops the flow and checks for opened
	/// content. Next also pops the stage info popup when it is open. At most one extra handler
	/// follows: the summon popup when a hero was rewarded, otherwise the stage tutorial on a win if
	/// one exists.
	/// </summary>
	public void SetBtn(bool win)
	{
		EventDelegate clickClose = new EventDelegate(this, "CloseUI");
		EventDelegate clickDesh = new EventDelegate(this, "PopDecksettingUI");
		EventDelegate clickStage = new EventDelegate(this, "PopStage");
		EventDelegate clickContents = new EventDelegate(this, "ContentsOpenUI");
		EventDelegate clickTutorial = new EventDelegate(this, "BeginTutorial");

		List<EventDelegate> retryBtnDelegates = new List<EventDelegate>();
		retryBtnDelegates.Add(clickClose);
		retryBtnDelegates.Add(clickDesh);
		retryBtnDelegates.Add(clickContents);
		retryBtn.onClick = retryBtnDelegates;

		List<EventDelegate> nextBtnDelegates = new List<EventDelegate>();
		nextBtnDelegates.Add(clickClose);
		nextBtnDelegates.Add(clickDesh);
		nextBtnDelegates.Add(clickStage);
		nextBtnDelegates.Add(clickContents);
		nextBtn.onClick = nextBtnDelegates;

		if(registerSummonHero) {
			EventDelegate enterSummonHero = new EventDelegate(this, "RegisterSummonHero");
			// RegisterSummonHero is bound by name, so its CommonHeroInfo argument has to be filled
			// into the delegate's parameter here.
			enterSummonHero.parameters[0].value = heroInfo;
			retryBtn.onClick.Add(enterSummonHero);
			nextBtn.onClick.Add(enterSummonHero);
		} else if(win && MonoSingleton<TutorialManager>.GetInstance.HasTutorial(stageId.ToString())) {
			nextBtn.onClick.Add(clickTutorial);
		}

		summonHeroState = registerSummonHero;
		// Clearing the flag makes the summon handler a one-time attachment for this result.
		registerSummonHero = false;
	}

	public void PopDecksettingUI()
	{
		MonoSingleton<UIFlow>.GetInstance.Pop(true);
	}

	/// <summary>
	/// Pops the UI flow only while the stage info popup opened from home is active; otherwise this
	/// handler does nothing.
	/// </summary>
	public void PopStage()
	{
		GameObject obj = PopupContainer.GetPopupUI(UIView.OverlayViewName.stage_info_from_home);
		
		if(obj.activeSelf)
		{
			MonoSingleton<UIFlow>.GetInstance.Pop(true);
		}
	}

	public void CloseUI()
	{
		// Forces a garbage collection, then hides the result and switches from the battle root
		// back to the UI root.
		System.GC.Collect();
		gameObject.SetActive(false);
		MonoSingleton<RootContainer>.GetInstance.ViewBattleRoot(false);
		MonoSingleton<RootContainer>.GetInstance.ViewUIRoot(true);
	}
	
	/// <summary>
	/// Both buttons run this, but the popup appears only after a win that newly opened content; the
	/// flag is cleared either way.
	/// </summary>
	public void ContentsOpenUI() {
		string key = stageId.ToString();
		// 전투 클리어로 인해 컨텐츠가 열리는 경우만 해당
		if(guideContentOpen) {
			IOContentOpenInfo cinfo = Singleton<IOContentOpenInfo>.GetInstance;
			if(cinfo.HasOpenContent(key)) {
				// 컨텐츠가 열렸다는 팝업 오픈
				StageTileController stage = MonoSingleton<UIFlow>.GetInstance.stageUI.GetComponentInChildren<StageTileController>();
				GameObject go = PopupContainer.GetPopupUI(UIView.OverlayViewName.contents_open_popup);
				ContentsOpenPopup popup = go.GetComponent<ContentsOpenPopup>();
				popup.SetData(cinfo.GetDescription(key), cinfo.GetLinkContent(key));
				popup.GetComponent<UIView>().OpenUI();
			}
		}
		guideContentOpen = false;
		
	}
	
	public void SetAllInactive()
	{
		for(int i = 0; i < heroes.Length; i++)
		{
			heroes[i].SetActive(false);
		}

		for(int i = 0; i < rewards.Length; i++)
		{
			rewards[i].SetActive(false);
		}
		
		for(int i = 0; i < targetRewardNoties.Length; i++)
		{
			targetRewardNoties[i].SetActive(false);
		}
	}

	/// <summary>
	/// Fills hero slots in order from the battle's hero list and hides the rest. The bars start
	/// from the hero data HeroManager holds now, which SetHeroInfo updates only later. They
	/// therefore show pre-battle progress: exp 45 with a table value of 150 gives 30 percent.
	/// </summary>
	private void SetHeroIcon(JsonData heroTable)
	{
		for(int i = 0; i < heroes.Length; i++)
		{
			if(i < heroTable.Count)
			{
				heroIconBox[i].SetHeroIcon(((int)ExJsonData.GetField(heroTable[i], "base")).ToString(),
				                           heroManger.GetAcquiredHeroById((int)ExJsonData.GetField(heroTable[i], "base")).promote,
				                           0,
				                           0);
				heroes[i].SetActive(true);
				CommonHeroInfo heroInfo = heroManger.GetAcquiredHeroById((int)ExJsonData.GetField(heroTable[i], "base"));
				HeroExpProgresses[i].Init(Mathf.FloorToInt(((float)heroInfo.exp / (float)experianceInfo.GetHeroExp(heroInfo.level.ToString()))*100), heroInfo.level);
			}
			else
			{
				heroIconBox[i].ReleaseIcon();
				heroes[i].SetActive(false);
			}
		}
	}

	/// <summary>
	/// Parallel to heroes, HeroExpProgresses and heroExpLabels, so index i in each array belongs to
	/// the same hero.
	/// </summary>
	public HeroIconBox[] heroIconBox;

	private void SetHeroInfo(JsonData heroTable)
	{
		for(int i = 0; i < heroTable.Count; i++)
		{
			JsonData hero = heroTable[i];

			// Writes the server's level and exp into HeroManager; this must come after HeroExpAni,
			// which computes gains from the old values.
			heroManger.HeroLevelExpChange((int)ExJsonData.GetField(hero, "base"),
			                              (int)ExJsonData.GetField(hero, "level"),
			                              (int)ExJsonData.GetField(hero, "exp"));

			CommonHeroInfo heroInfo = heroManger.GetAcquiredHeroById((int)ExJsonData.GetField(hero, "base"));
			Singleton<HighLightManager>.GetInstance.OnHeroLvUp(heroInfo);
		}
		
		// Retry only appears once the stage has been cleared more than once.
		retryBtn.gameObject.SetActive((MonoSingletonWithCreate<PlayRecords>.GetInstance)
									  .GetStageClearCount(stageId.ToString()) > 1);
		nextBtn.gameObject.SetActive(true);
		SetBtn(true);
	}

	private IEnumerator ResultAnimation(JsonData data, int starNumber, int account_lv, int account_exp, int gold, JsonData heroTable, JsonData rewardTable)
	{
		yield return new WaitForSeconds(2.1f);
		// Order matters here. RewardAni sets the summon flag that SetHeroInfo's SetBtn call reads.
		// SetHeroInfo must also not update heroes before HeroExpAni has read their old levels.
		AccoutChangeAni(data, account_lv, account_exp, gold);

		yield return StartCoroutine(HeroExpAni(heroTable));
		yield return StartCoroutine(RewardAni(rewardTable));
		SetHeroInfo(heroTable);
	}

	private void AccoutChangeAni(JsonData data, int account_lv, int account_exp, int gold)
	{
		PlayerContext player = MonoSingletonWithCreate<PlayerContext>.GetInstance;

		// Level counts up from the player's stored level, while exp and gold count up from zero to
		// the amounts gained.
		accountLevel.Increase(player.Level, account_lv);
		accountExp.Increase(0, account_exp);
		acquiredGold.Increase(0, gold);
	}

	private IEnumerator HeroExpAni(JsonData heroTable)
	{
		// Has no yield inside the loop, so every hero's bar and label is started within the step
		// that began the coroutine.
		int heroCount = 0;
		while(heroCount < heroTable.Count)
		{
			JsonData hero = heroTable[heroCount];
			CommonHeroInfo heroInfo = heroManger.GetAcquiredHeroById((int)ExJsonData.GetField(hero, "base"));

			int expIncreaseAmount = 0;
			int delta = 0;
			// The gain adds the table value of each level passed plus the exp difference. Going
			// from level 2 with exp 50 to level 3 with exp 20, with a table value of 100 for level
			// 2, gives 100 + 20 - 50 = 70.
			while(delta < (int)ExJsonData.GetField(hero, "level") - heroInfo.level)
			{
				expIncreaseAmount += experianceInfo.GetHeroExp((heroInfo.level + delta).ToString());

				delta++;
			}
			expIncreaseAmount += (int)ExJsonData.GetField(hero, "exp") - heroInfo.exp;


			// Bar movement is counted in percent across levels: the rest of the current bar, then
			// 100 for each full level in between, then the new level's share. A bar at 0.4 going
			// from level 2 to level 4 with 30 of 120 exp gives 60 + 100 + 25 = 185.
			float	pointToAdd = 0;
			if((int)ExJsonData.GetField(hero, "level") > heroInfo.level)
			{
				int currentMaxExp = experianceInfo.GetHeroExp(heroInfo.level.ToString());
				pointToAdd += (1f - HeroExpProgresses[heroCount].progressBarUI.value) * 100;
				int	levelDelta = 1;
				while(levelDelta < (int)ExJsonData.GetField(hero, "level") - heroInfo.level)
				{
					pointToAdd += 100f;
					levelDelta++;
				}
				// When exp equals the new level's table value, that level counts as 99 percent
				// rather than 100.
				if(experianceInfo.GetHeroExp(ExJsonData.GetField(hero, "level").ToString()) == (int)ExJsonData.GetField(hero, "exp"))
				{
					pointToAdd += 99;
				}
				else
				{
					pointToAdd += (float)ExJsonData.GetField(hero, "exp") /
						(float)experianceInfo.GetHeroExp(ExJsonData.GetField(hero, "level").ToString()) * 100;
				}
				HeroExpProgresses[heroCount].AddPoint(Mathf.FloorToInt(pointToAdd), heroInfo.level);
			}
			else
			{
				if(experianceInfo.GetHeroExp(ExJsonData.GetField(hero, "level").ToString()) == (int)ExJsonData.GetField(hero, "exp"))
				{
					pointToAdd += 99;
				}
				else
				{
					
					pointToAdd += (float)ExJsonData.GetField(hero, "exp") / 
						(float)experianceInfo.GetHeroExp(ExJsonData.GetField(hero, "level").ToString()) * 100;
				}
				HeroExpProgresses[heroCount].Init(Mathf.FloorToInt(pointToAdd), heroInfo.level);
			}

			heroExpLabels[heroCount].Increase(0, expIncreaseAmount);
			
			heroCount++;
		}
		yield break;
	}

	/// <summary>
	/// Hero rewards take the first slots, and materials fill from the next free slot up to slot 9;
	/// each slot is revealed only after the previous slot's animation finishes. With two heroes and
	/// three materials, slots 0 and 1 hold heroes, slots 2 to 4 hold materials, and slots 5 to 9
	/// are hidden.
	/// </summary>
	private IEnumerator RewardAni(JsonData reward)
	{
		int		rewardHero = 0;
		if(ExJsonData.HasField(reward, "heroes"))
		{
			rewardHero = ExJsonData.GetField(reward, "heroes").Count;
			Debug.Log(rewardHero);
			for(int i = 0; i < rewardHero; i++)
			{
				rewards[i].SetActive(true);
				MonoSingletonWithCreate<IconLoader>.GetInstance
					.LoadIcon(IconLoader.ICON.CHARACTER, Singleton<IOCharacterBaseInfo>.GetInstance.GetIcon(ExJsonData.GetField(reward, "heroes")[i].ToString()), rewadsIcon[i]);
				rewardsLables[i].text = "1";
				// Each hero reward overwrites heroInfo and arms the summon popup that SetBtn
				// attaches later.
				registerSummonHero = true;
				heroInfo = Singleton<HeroManager>.GetInstance.GetAcquiredHeroById(int.Parse(ExJsonData.GetField(reward, "heroes")[i].ToString()));

				yield return StartCoroutine(rewardsAni[i].Animation());
			}
		}

		if(ExJsonData.HasField(reward, "materials"))
		{
			for(int i = rewardHero;i < 10; i++)
			{
				
				if(i - rewardHero < ExJsonData.GetField(reward, "materials").Count)
				{
					rewards[i].SetActive(true);
					MasterAudio.PlaySound("Sound_Reward");
					
					string rewardID = ExJsonData.GetField(ExJsonData.GetField(reward, "materials")[ i - rewardHero]
					                                      , "mbase").ToString();

					// quest용 타겟 아이템 저장 후 체크
					if(!string.IsNullOrEmpty(Singleton<TargetItemHolder>.GetInstance.TargetItem) && rewardID == Singleton<TargetItemHolder>.GetInstance.TargetItem) {
						// A slot gets the notice marker only when its item matches the item
						// TargetItemHolder holds; an empty target never matches.
						targetRewardNoties[i].SetActive(true);
					} else {
						targetRewardNoties[i].SetActive(false);
					}

					// Item ids whose contents code is "01" load an equipment icon; every other id
					// is shown as a material.
					if(ContainerUtil.GetContentsFromItemId(rewardID) == "01")
					{
						MonoSingletonWithCreate<IconLoader>.GetInstance
							.LoadIcon(IconLoader.ICON.EQUIPMENT, equipmnetBaseInfo.GetIcon(rewardID), rewadsIcon[i]);
					}
					else
					{
						MonoSingletonWithCreate<IconLoader>.GetInstance
							.LoadIcon(IconLoader.ICON.MATERIAL, materialBaseInfo.GetIcon(rewardID), rewadsIcon[i]);
					}
					rewardsLables[i].text = ExJsonData.GetField(ExJsonData.GetField(reward, "materials")[ i - rewardHero]
					                                            , "count").ToString();

					yield return StartCoroutine(rewardsAni[i].Animation());
				}
				else
				{
					rewards[i].SetActive(false);
				}
			}
		}
		yield break;
	}
	
	
	/// <summary>
	/// Opens the summon popup for the rewarded hero and gives it TutorialOrQuestComplete as its
	/// finish callback, which starts any tutorial that SetBtn left off.
	/// </summary>
	public void RegisterSummonHero(CommonHeroInfo heroInfo)
	{
		GameObject go = PopupContainer.GetPopupUI(UIView.OverlayViewName.summon_hero);
		go.GetComponent<SummonHero>().SetSummonCharacter(heroInfo, new EventDelegate(this, "TutorialOrQuestComplete"));
		go.GetComponent<UIView>().OpenUI();
	}
	
	public void TutorialOrQuestComplete() {
		if(MonoSingleton<TutorialManager>.GetInstance.HasTutorial(stageId.ToString()))
			BeginTutorial();
	}
	
	private void BeginTutorial() {
		string tutorialKey = stageId.ToString();
		MonoSingleton<TutorialManager>.GetInstance.BeginTutorial(tutorialKey, false);
	}

	/// <summary>
	/// Recurses through every descendant, so the whole effect hierarchy moves to the named layer.
	/// </summary>
	void ChangeChildLayer(Transform target, string name)
	{
		target.gameObject.layer = LayerMask.NameToLayer(name);
		foreach(Transform go in target)
		{
			ChangeChildLayer(go, name);
		}
	}
}
