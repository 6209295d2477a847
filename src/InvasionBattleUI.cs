/*
 * Drives the on-screen battle display for an invasion fight. Initialize fills the player header
 * from the player context and the opponent header from the "matcher" part of the slot data, and
 * wires the pause, resume and give-up buttons. While the state machine reports an ongoing battle,
 * Update refreshes both team HP bars every frame. ShowResult sends the outcome and slot number to
 * the server, then waits until one of two callbacks clears waitResponse. It then shows a win or
 * lose screen and records the result on that invader slot. Initialize must run before Update,
 * because Update reads the state machine that Initialize stores.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using LitJson;
using TELRIVIO;

public class InvasionBattleUI : BattleUIInterface
{
#pragma warning disable 0649
	[SerializeField]
	private GameObject upperUI;
	[SerializeField]
	private MoveAnimation upperOpenAni;
	[SerializeField]
	private MoveAnimation upperCloseAni;
	[SerializeField]
	private GameObject lowerUI;
	[SerializeField]
	private MoveAnimation lowerOpenAni;
	[SerializeField]
	private MoveAnimation lowerCloseAni;
	[SerializeField]
	private CharacterInfoUI[] thumbnails;
	[SerializeField]
	private ArenaEnemyInfo[] enemyThumbnails;
	[SerializeField]
	private InvasionLoading loading;
	[SerializeField]
	private UIButton optionBtn;
	[SerializeField]
	private UIButton continueBtn;
	[SerializeField]
	private UIButton exitBtn;
	[SerializeField]
	private GameObject pauseWindow;
	[SerializeField]
	private UILabel timerLabel;

	[SerializeField]
	private UIProgressBar PlayerTotalHp;
	[SerializeField]
	private UIProgressBar EnemyTotalHp;
	[SerializeField]
	private UITexture playerPresedentIcon;
	[SerializeField]
	private UITexture enemyPresedentIcon;
	[SerializeField]
	private UILabel PlayerLevel;
	[SerializeField]
	private UILabel EnemyLevel;
	[SerializeField]
	private UILabel PlayerName;
	[SerializeField]
	private UILabel EnemyName;
	[SerializeField]
	private UILabel PlayerVIP;
	[SerializeField]
	private UILabel EnemyVIP;

	[SerializeField]
	private InvasionBattleResult resultUI;
#pragma warning restore 0649

	public string mStageID;
	private InvasionBattleStateMachine IBSM;

	private JsonData slotData;

	private bool waitResponse;
	private bool requestSucced;

	private TimeSpan intiTime;

	private bool battleWin;
	private JsonData responseData;

	void Update()
	{
		if (IBSM.UnderBattle ())
		{
			float mPlayerTotalHp = 0;
			// Each bar shows the team's summed current HP over its summed max HP. For example, two
			// characters with 200 and 100 max HP and 150 and 0 current HP give 150 / 300 = 0.5.
			BattleManager.GetInstance.PlayerTeam.Formation.ForEach(bc => mPlayerTotalHp += bc.Stat.MaxHp.Value() );
			float mPlayerCurrentHp = 0;
			BattleManager.GetInstance.PlayerTeam.Formation.ForEach(bc => mPlayerCurrentHp += bc.Stat.Hp.Value() );

			float mEnemyTotalHp = 0;
			BattleManager.GetInstance.EnemyTeam.Formation.ForEach(bc => mEnemyTotalHp += bc.Stat.MaxHp.Value() );
			float mEnemyCurrentHp = 0;
			BattleManager.GetInstance.EnemyTeam.Formation.ForEach(bc => mEnemyCurrentHp += bc.Stat.Hp.Value() );
			
			PlayerTotalHp.value = mPlayerCurrentHp / mPlayerTotalHp;
			EnemyTotalHp.value = mEnemyCurrentHp / mEnemyTotalHp;
		}
	}

	public override void Initialize(string stageID, List<List<CommonHeroInfo>> playerData, List<List<CommonHeroInfo>> enemyData, BattleStateInterface battleState, JsonData extraData)
	{
		// Kept for later use: ShowLoading passes it to the loading screen, and ShowResult reads
		// its "slot" field.
		slotData = extraData;

		// Cleared here so that ShowResult starts from a known state before its request.
		waitResponse = false;
		requestSucced = false;

		base.Initialize(stageID, playerData, enemyData, battleState, extraData);
		mStageID = stageID;

		IBSM = battleState.GetComponent<InvasionBattleStateMachine>();
		
		// The binding is made by method name, so renaming SetPauseWindow breaks it. parameters[0]
		// supplies the bool argument, true for the option button and false for continue.
		EventDelegate optionED = new EventDelegate(this, "SetPauseWindow");
		optionED.parameters[0].value = true;
		
		optionBtn.onClick = new List<EventDelegate>() { optionED };
		
		EventDelegate continueED = new EventDelegate(this, "SetPauseWindow");
		continueED.parameters[0].value = false;
		
		continueBtn.onClick = new List<EventDelegate>() { continueED };
		
		EventDelegate stateED = new EventDelegate(IBSM, "ChangeStateFromBM");
		stateED.parameters[0].value = InvasionBattleStateMachine.BattleState.ForceEnd;
		stateED.parameters[1].value = MonsterLove.StateMachine.StateTransition.Overwrite;
		
		EventDelegate battleStateED = new EventDelegate(battleState, "GiveUp");
		
		// The delegates run in list order. First the pause window closes and game speed is
		// restored, then the battle state's GiveUp runs, and finally the state machine is switched
		// to ForceEnd with an Overwrite transition.
		exitBtn.onClick = new List<EventDelegate>() { continueED, battleStateED, stateED };

		int playerPresedent = PlayerContext.GetInstance.PresedentCharacter;
		IconLoader.GetInstance.LoadIcon(IconLoader.ICON.CHARACTER, IOCharacterBaseInfo.GetInstance.GetIcon(playerPresedent.ToString()), playerPresedentIcon);
		
		PlayerLevel.text = PlayerContext.GetInstance.Level.ToString();
		PlayerName.text = PlayerContext.GetInstance.UserName;
		PlayerVIP.text = string.Empty;
		
		IconLoader.GetInstance.LoadIcon(IconLoader.ICON.CHARACTER, IOCharacterBaseInfo.GetInstance.GetIcon(slotData.GetField("matcher").GetField("cbase").ToString()), enemyPresedentIcon);
		
		EnemyLevel.text = slotData.GetField("matcher").GetField("level").ToString();
		EnemyName.text = slotData.GetField("matcher").GetField("aname").ToString();
		EnemyVIP.text = string.Empty;
		
		PlayerTotalHp.value = 1;
		EnemyTotalHp.value = 1;
	}

	void SetPauseWindow(bool on)
	{
		// A speed of 0 pauses the battle. Resuming restores CurrentGameSpeed, so the speed the
		// player had chosen is kept across the pause.
		if (on)
			BattleTimeScaleManager.GetInstance.GameSpeed = 0;
		else
			BattleTimeScaleManager.GetInstance.GameSpeed = BattleTimeScaleManager.GetInstance.CurrentGameSpeed;

		pauseWindow.SetActive (on);
	}

	public override void ShowLoading()
	{
		loading.gameObject.SetActive(true);
		loading.SetPlayer (slotData);
		loading.SetEnemy (slotData);
	}

	public override void DropLoading()
	{
		loading.gameObject.SetActive(false);
	}

	public override void InitTimer(float initSec)
	{
		intiTime = TimeSpan.FromSeconds(initSec);
		// Only the Minutes and two-digit Seconds parts are shown. For example, 90 seconds displays
		// as "1:30" and 65 seconds as "1:05".
		timerLabel.text = string.Format("{0}:{1}", intiTime.Minutes.ToString(), intiTime.Seconds.ToString("00"));
	}
	
	public override void UpdateTimer(float totalSec, bool countDown)
	{
		// When counting down, elapsed time is subtracted from the initial time; otherwise it is
		// added. For example, an initial 180 with 45 elapsed shows "2:15" counting down and "3:45"
		// otherwise.
		if (countDown)
		{
			TimeSpan remainTime = intiTime - TimeSpan.FromSeconds(totalSec);
			timerLabel.text = string.Format("{0}:{1}", remainTime.Minutes.ToString(), remainTime.Seconds.ToString("00"));
		}
		else
		{
			TimeSpan extendTime = intiTime + TimeSpan.FromSeconds(totalSec);
			timerLabel.text = string.Format("{0}:{1}", extendTime.Minutes.ToString(), extendTime.Seconds.ToString("00"));
		}
	}
	
	public override IEnumerator Opening(float speed)
	{
		upperUI.SetActive (true);
		lowerUI.SetActive (true);
		// The lower animation is started without waiting. The opening is finished once the upper
		// animation completes.
		StartCoroutine(lowerOpenAni.Animation ());
		yield return StartCoroutine (upperOpenAni.Animation ());
	}

	public override void InitBattleUI(List<BattleCharacter> player, List<BattleCharacter> enemy)
	{

	}

	public override IEnumerator OnPhaseStart(int playerPhase, int enemyPhase)
	{
		// Thumbnail slots beyond the formation size receive null, so that unused slots are reset
		// rather than keeping an earlier character.
		for (int i = 0; i < thumbnails.Length; i++)
		{
			if (i < BattleManager.GetInstance.PlayerTeam.Formation.Count)
			{
				thumbnails[i].InitCharacterUI(BattleManager.GetInstance.PlayerTeam.Formation[i]);
			}
			else
			{
				thumbnails[i].InitCharacterUI(null);
			}
		}
		
		for (int i = 0; i < enemyThumbnails.Length; i++)
		{
			if (i < BattleManager.GetInstance.EnemyTeam.Formation.Count)
			{
				enemyThumbnails[i].SetInfo(BattleManager.GetInstance.EnemyTeam.Formation[i]);
			}
			else
			{
				enemyThumbnails[i].SetInfo(null);
			}
		}
		// The base phase-start logic runs only after both thumbnail rows are filled.
		yield return StartCoroutine (base.OnPhaseStart (playerPhase, enemyPhase));
	}

	public override IEnumerator OnPhaseEndWithWin (int currentEnemyPhase)
	{
		yield return null;
	}
	
	public override IEnumerator OnPhaseEndWithLose (int currentPlayerPhase)
	{
		yield return null;
	}
	
	public override IEnumerator Ending(float speed)
	{
		// Each damage bar has its buffs reset and its phase ended before the map is cleared and
		// the panels close.
		foreach (KeyValuePair<BattleCharacter, DamageBarUI> db in bcToDamageBar)
		{
			db.Value.ResetBuffs ();
			db.Value.OnPhaseEnd ();
		}
		bcToDamageBar.Clear ();

		StartCoroutine (lowerCloseAni.Animation ());
		yield return StartCoroutine(upperCloseAni.Animation ());
		upperUI.SetActive (false);
		lowerUI.SetActive (false);
	}

	public override IEnumerator ShowResult (JsonData data, Action onFinish)
	{
		waitResponse = true;
		// request ends up pointing at the same object as data, so the "slot" field written next is
		// also present in data.
		JsonData request = new JsonData ();
		request = data;
		
		int slot = (int)slotData["slot"];
		request["slot"] = slot;
				
		// Captured before the request, because ResponseBattleResult overwrites level and exp in
		// PlayerContext. The win screen receives these earlier values.
		int preExp = PlayerContext.GetInstance.Exp;
		int preLevel = PlayerContext.GetInstance.Level;
		
		// ResponseBattleResult or OnFailed clears waitResponse. The loop below checks it once per
		// frame.
		NetworkManager.GetInstance.RequestProtocol2 ("result_invasion", request, ResponseBattleResult, OnFailed, true, true);
		
		while (waitResponse)
			yield return null;
		
		// The result screen is shown only when the request succeeded; otherwise the slot is left
		// as it was and the caller is told to finish.
		if (!requestSucced)
		{
			// On failure, onFinish still runs so the caller can continue. No invader slot is
			// updated and no result screen is opened.
			if (onFinish != null)
				onFinish ();
			yield break;
		}
		resultUI.gameObject.SetActive (true);


		InvasionManager im = InvasionManager.GetInstance;
		// Only a value of 1 counts as a win. Any other value takes the lose path, which reads the
		// slot's reward gold and lose count after BattleLose has run.
		if ((int)data ["battle_result"] == 1)
		{
			im.invaderList[slot].BattleWin();
			resultUI.OnWin (mStageID, responseData, preExp, preLevel, onFinish);

		}
		else
		{	
			im.invaderList[slot].BattleLose();
			int gold = im.invaderList[slot].rewardGold;
			int loseCount = im.invaderList[slot].loseCount;

			resultUI.OnLose (mStageID, gold, loseCount, onFinish);

		}

		// Runs for both outcomes, after the result screen has been started.
		InvasionUI.EndBattle (slot);
	}
	
	private void ResponseBattleResult(JsonData data)
	{
		// Stored for ShowResult, which passes it to the win screen.
		responseData = data;

		requestSucced = true;
		waitResponse = false;

		if (data.HasField ("account_lv") == true)
			PlayerContext.GetInstance.Level = (int)data.GetField ("account_lv");
		if (data.HasField ("account_exp") == true)
			PlayerContext.GetInstance.Exp = (int)data.GetField ("account_exp");
		
		// Earned gold is logged to analytics only when both "reward" and its "gold" field are
		// present.
		if (data.HasField ("reward") == true) {
			if (data["reward"].HasField("gold")) {
				JsonData earnGold = data["reward"]["gold"];
				if (earnGold != null) {
					GoogleAnalyticsLog.GetInstance.EarnGoldInStage(this.mStageID, (int)earnGold);
				}
			}
		}
		
		PlayRecords.GetInstance.UpdateLastStage (mStageID);
	}
	
	private void OnFailed(string msg)
	{
		// Clearing waitResponse while leaving requestSucced false makes ShowResult skip the result
		// screen and just call onFinish.
		requestSucced = false;
		waitResponse = false;
		Debug.Log(msg);
	}
}
