/*
 * Drives the arena battle's on-screen UI: the player and opponent headers, the team-wide HP bars,
 * the timer, the pause window and the request that reports the battle result. Initialize must run
 * first, because it stores the extra JSON whose "matcher" object fills the opponent header and
 * loading screen, looks up the ArenaBattleStateMachine, and wires the option, continue and exit
 * buttons. The battle state then runs the coroutines Opening, OnPhaseStart, Ending and ShowResult.
 * Update refills the HP bars from BattleManager's two formations only while the state machine
 * reports a battle underway. ShowResult and the two network callbacks share waitResponse,
 * requestSucced and responseData, which the coroutine polls until a callback answers.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using TELRIVIO;

public class ArenaBattleUI : BattleUIInterface {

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
	private ArenaLoading loading;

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
	private ArenaBattleResult resultUI;

	public string mStageID;

	ArenaBattleStateMachine ABSM;

	JsonData data;

	bool waitResponse;
	bool requestSucced;

	TimeSpan intiTime;

	JsonData responseData;

	/// <summary>
	/// Each frame, each formation's MaxHp and Hp are summed and the bar shows current over total.
	/// For example, members with max 100 and 200 at 50 and 200 HP give 250 / 300, about 0.83.
	/// </summary>
	void Update() {
		if (ABSM.UnderBattle()) {
			float mPlayerTotalHp = 0;
			MonoSingletonBreakable<BattleManager>.GetInstance.PlayerTeam.Formation.ForEach(bc => mPlayerTotalHp += bc.Stat.MaxHp.Value());

			float mPlayerCurrentHp = 0;
			MonoSingletonBreakable<BattleManager>.GetInstance.PlayerTeam.Formation.ForEach(bc => mPlayerCurrentHp += bc.Stat.Hp.Value());

			float mEnemyTotalHp = 0;
			MonoSingletonBreakable<BattleManager>.GetInstance.EnemyTeam.Formation.ForEach(bc => mEnemyTotalHp += bc.Stat.MaxHp.Value());

			float mEnemyCurrentHp = 0;
			MonoSingletonBreakable<BattleManager>.GetInstance.EnemyTeam.Formation.ForEach(bc => mEnemyCurrentHp += bc.Stat.Hp.Value());

			PlayerTotalHp.value = mPlayerCurrentHp / mPlayerTotalHp;
			EnemyTotalHp.value = mEnemyCurrentHp / mEnemyTotalHp;
		}
	}

	public override void Initialize (string stageID, List<List<CommonHeroInfo>> playerData, List<List<CommonHeroInfo>> enemyData, BattleStateInterface battleState, JsonData extraData) {
		data = extraData;

		// Both flags are cleared so a reused component starts with no pending result request.
		waitResponse = false;
		requestSucced = false;

		base.Initialize (stageID, playerData, enemyData, battleState, extraData);

		mStageID = stageID;

		// Update and the exit button both depend on this lookup.
		ABSM = battleState.GetComponent<ArenaBattleStateMachine>();

		// NGUI EventDelegate finds SetPauseWindow by name, and parameter 0 is its bool argument,
		// so the option button pauses and the continue button resumes.
		EventDelegate pauseDelegate = new EventDelegate(this, "SetPauseWindow");
		pauseDelegate.parameters [0].value = true;
		optionBtn.onClick = new List<EventDelegate> { pauseDelegate };

		EventDelegate continueDelegate = new EventDelegate(this, "SetPauseWindow");
		continueDelegate.parameters [0].value = false;
		continueBtn.onClick = new List<EventDelegate> { continueDelegate };

		EventDelegate exitDelegate = new EventDelegate (ABSM, "ChangeStateFromBM");
		exitDelegate.parameters [0].value = ArenaBattleStateMachine.BattleState.ForceEnd;
		exitDelegate.parameters [1].value = MonsterLove.StateMachine.StateTransition.Overwrite;
		EventDelegate giveUp = new EventDelegate (battleState, "GiveUp");
		// NGUI runs these in list order. The continue delegate first restores game speed and hides
		// the pause window, then the battle state gives up, then the state machine is overwritten
		// into ForceEnd.
		exitBtn.onClick = new List<EventDelegate> { continueDelegate, giveUp, exitDelegate };

		// The leader's character id is turned into a string key for the icon lookup.
		int presedent = MonoSingletonWithCreate<PlayerContext>.GetInstance.PresedentCharacter;
		MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon (IconLoader.ICON.CHARACTER, Singleton<IOCharacterBaseInfo>.GetInstance.GetIcon(presedent.ToString()), playerPresedentIcon);
		PlayerLevel.text = MonoSingletonWithCreate<PlayerContext>.GetInstance.Level.ToString ();
		PlayerName.text = MonoSingletonWithCreate<PlayerContext>.GetInstance.UserName;
		PlayerVIP.text = MonoSingletonWithCreate<PlayerContext>.GetInstance.VIPLevel.ToString ();

		// The opponent header reads cbase, level, aname and vip_level from the "matcher" object of
		// the extra data.
		MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon (IconLoader.ICON.CHARACTER, Singleton<IOCharacterBaseInfo>.GetInstance.GetIcon(ExJsonData.GetField (ExJsonData.GetField (data, "matcher"), "cbase").ToString()), enemyPresedentIcon);
		EnemyLevel.text = ExJsonData.GetField (ExJsonData.GetField (data, "matcher"), "level").ToString ();
		EnemyName.text = ExJsonData.GetField (ExJsonData.GetField (data, "matcher"), "aname").ToString ();
		EnemyVIP.text = ExJsonData.GetField (ExJsonData.GetField (data, "matcher"), "vip_level").ToString ();

		// Both bars start full and stay full until Update sees the battle underway.
		PlayerTotalHp.value = 1f;
		EnemyTotalHp.value = 1f;
	}

	void SetPauseWindow(bool on) {
		if (on) {
			MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.GameSpeed = 0;
		} else {
			// Resuming restores CurrentGameSpeed instead of a fixed value, so a speed chosen
			// before pausing comes back.
			MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.GameSpeed = MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.CurrentGameSpeed;
		}

		pauseWindow.SetActive (on);
	}

	public override void ShowLoading () {
		loading.gameObject.SetActive (true);
		loading.SetPlayer ();
		// The loading screen gets the same extra data that Initialize stored.
		loading.SetEnemy (data);
	}

	public override void DropLoading () {
		loading.gameObject.SetActive (false);
	}

	public override void InitTimer (float initSec) {
		intiTime = TimeSpan.FromSeconds (initSec);
		// Minutes are unpadded and seconds use two digits, so 90 seconds shows "1:30".
		// TimeSpan.Minutes is only the 0–59 part, so 3700 seconds shows "1:40".
		timerLabel.text = string.Format ("{0}:{1}", intiTime.Minutes.ToString (), intiTime.Seconds.ToString ("00"));
	}

	public override void UpdateTimer (float totalSec, bool countDown) {
		if (countDown) {
			// Counting down subtracts elapsed time from the start value: 180 seconds at start and
			// 45 elapsed gives 135, shown as "2:15". Counting up adds the elapsed time instead.
			TimeSpan time = intiTime - TimeSpan.FromSeconds (totalSec);
			timerLabel.text = string.Format ("{0}:{1}", time.Minutes.ToString (), time.Seconds.ToString ("00"));
		} else {
			TimeSpan time = intiTime + TimeSpan.FromSeconds(totalSec);
			timerLabel.text = string.Format ("{0}:{1}", time.Minutes.ToString (), time.Seconds.ToString ("00"));
		}
	}

	public override IEnumerator Opening (float speed) {
		upperUI.SetActive (true);
		lowerUI.SetActive (true);

		// Both panels start sliding together, but only the upper animation is awaited, so the
		// coroutine ends when the upper one does.
		StartCoroutine(lowerOpenAni.Animation ());
		yield return StartCoroutine (upperOpenAni.Animation());
	}

	public override void InitBattleUI (List<BattleCharacter> player, List<BattleCharacter> enemy) {
	}

	public override IEnumerator OnPhaseStart (int playerPhase, int enemyPhase) {
		// Slot i gets the formation member at index i. Slots past the formation's size get null,
		// so five slots and three characters leave slots 3 and 4 empty.
		for (int i = 0; i < thumbnails.Length; ++i) {
			if (i < MonoSingletonBreakable<BattleManager>.GetInstance.PlayerTeam.Formation.Count) {
				thumbnails [i].InitCharacterUI (MonoSingletonBreakable<BattleManager>.GetInstance.PlayerTeam.Formation [i]);
			} else {
				thumbnails [i].InitCharacterUI (null);
			}
		}

		for (int i = 0; i < enemyThumbnails.Length; ++i) {
			if (i < MonoSingletonBreakable<BattleManager>.GetInstance.EnemyTeam.Formation.Count) {
				enemyThumbnails [i].SetInfo (MonoSingletonBreakable<BattleManager>.GetInstance.EnemyTeam.Formation [i]);
			} else {
				enemyThumbnails [i].SetInfo (null);
			}
		}

		// Slots are refreshed before the base phase-start work runs.
		yield return StartCoroutine (base.OnPhaseStart (playerPhase, enemyPhase));
	}

	public override IEnumerator OnPhaseEndWithWin (int currentEnemyPhase) {
		yield return null;
	}

	public override IEnumerator OnPhaseEndWithLose (int currentPlayerPhase) {
		yield return null;
	}

	public override IEnumerator Ending (float speed) {
		// Each damage bar has its buffs reset and its phase ended before the map is cleared.
		// Clearing happens after the loop because changing a Dictionary during foreach throws.
		foreach (KeyValuePair<BattleCharacter, DamageBarUI> db in bcToDamageBar) {
			db.Value.ResetBuffs ();
			db.Value.OnPhaseEnd ();
		}

		bcToDamageBar.Clear ();

		StartCoroutine(lowerCloseAni.Animation ());
		yield return StartCoroutine (upperCloseAni.Animation());

		// The panels are hidden only after the upper close animation has finished.
		upperUI.SetActive (false);
		lowerUI.SetActive (false);
	}

	/// <summary>
	/// This waits until the server reply or a failure clears waitResponse, then waits for any
	/// level-up popup to close before showing the result. On failure no result is shown and the
	/// caller is told to finish.
	/// </summary>
	public override IEnumerator ShowResult (JsonData data, System.Action onFinish) {
		// The flag is raised before sending because the loop below ends only when
		// ResponseBattleResult or OnFailed clears it.
		waitResponse = true;

		MonoSingletonWithCreate<NetworkManager>.GetInstance.RequestProtocol2 ("battle_result_arena", data, ResponseBattleResult, OnFailed, true, true);

		while (waitResponse) {
			yield return null;
		}

		if (!requestSucced) {
			if (onFinish != null)
				onFinish ();
			yield break;
		}

		// The result window waits until any level-up popup has been closed.
		while (MonoSingleton<PopupGenerator>.GetInstance.showingLvUp) {
			yield return null;
		}

		// Here data is the parameter, not the field. A battle_result of 1 shows the win screen,
		// and any other value shows the loss screen.
		if ((int)data ["battle_result"] == 1) {
			resultUI.OnArenaWin (responseData, onFinish);
		} else {
			resultUI.OnArenaLose (responseData, onFinish);
		}

		// The opponent slots are cleared once resultUI has been given the response.
		for (int i = 0; i < enemyThumbnails.Length; ++i) {
			enemyThumbnails [i].Clear ();
		}
	}

	void ResponseBattleResult(JsonData data) {

		// The response is kept for ShowResult, which sees the cleared flag on its next frame.
		responseData = data;

		requestSucced = true;
		waitResponse = false;

		// The stage_limit and stage_type_limit objects may each carry entrance and complete
		// limits. Each one that is present goes to PlayRecords, and stage_type_limit is applied
		// after stage_limit.
		if (ExJsonData.HasField (data, "stage_limit")) {
			if (ExJsonData.HasField (ExJsonData.GetField (data, "stage_limit"), "entrance")) {
				MonoSingletonWithCreate<PlayRecords>.GetInstance.UpdateEntaranceLimit (ExJsonData.GetField (ExJsonData.GetField (data, "stage_limit"), "entrance"));
			}
			if (ExJsonData.HasField (ExJsonData.GetField (data, "stage_limit"), "complete")) {
				MonoSingletonWithCreate<PlayRecords>.GetInstance.UpdateCompleteLimit (ExJsonData.GetField (ExJsonData.GetField (data, "stage_limit"), "complete"));
			}
		}

		if (ExJsonData.HasField (data, "stage_type_limit")) {
			if (ExJsonData.HasField (ExJsonData.GetField (data, "stage_type_limit"), "entrance")) {
				MonoSingletonWithCreate<PlayRecords>.GetInstance.UpdateEntaranceLimit (ExJsonData.GetField (ExJsonData.GetField (data, "stage_type_limit"), "entrance"));
			}
			if (ExJsonData.HasField (ExJsonData.GetField (data, "stage_type_limit"), "complete")) {
				MonoSingletonWithCreate<PlayRecords>.GetInstance.UpdateCompleteLimit (ExJsonData.GetField (ExJsonData.GetField (data, "stage_type_limit"), "complete"));
			}
		}
	}

	/// <summary>
	/// The failure leaves requestSucced false, so ShowResult calls onFinish without showing a
	/// result. The message is only logged.
	/// </summary>
	void OnFailed(string msg) {
		requestSucced = false;
		waitResponse = false;

		Debug.Log (msg);
	}
}
