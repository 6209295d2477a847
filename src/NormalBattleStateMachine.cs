/*
 * Runs a multi-phase battle between a player team and an enemy team, each given as a list of
 * phases that each hold a list of heroes. Initialize reads the stage settings, starts the
 * background and music, and enters Prepare; the state machine then calls the methods named after
 * each state with _Enter, _Update or _Finally. Prepare loads hero data, StartLoading spawns every
 * character and waits for both teams and the background, StartPhase lines the teams up and plays
 * their entry, and UnderBattle watches for the end conditions. PhaseEnd sends control to WinPhase
 * or LosePhase, which either advance a phase index and loop back to StartPhase or finish in
 * EndBattle; ForceEnd covers time-out, a failed survivor count and giving up. The two phase
 * indices are shared by every state and also shift formation and camera X positions by 1280 units
 * per phase.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MonsterLove.StateMachine;
using System;
using LitJson;
using TELRIVIO;

public class NormalBattleStateMachine : BattleStateInterface
{

	/// <summary>
	/// The state machine binds methods by name, so each state method's prefix must match one of
	/// these names exactly.
	/// </summary>
	public enum BattleState
	{
		Prepare,
		StartLoading,
		StartPhase,
		UnderBattle,
		PhaseEnd,
		WinPhase,
		LosePhase,
		ForceEnd,
		EndBattle,
	}

	/// <summary>
	/// Parsed from a stage data string in Initialize. Defeat wins only when every enemy is down
	/// after the last enemy wave; Survive also wins on a ForceEnd while enough players are alive.
	/// </summary>
	public enum BattleType
	{
		Defeat,
		Survive,
	}

	/// <summary>
	/// The horizontal distance between phases. For example, on enemy phase 2 the player formation
	/// and the camera target sit 2560 units right of phase 0.
	/// </summary>
	const float cameraMoveLimit = 1280;

	#region Data
	[SerializeField] BattleCharacter   CharacterPrefab;

	BattleUIInterface                   mUI;
	[SerializeField] string             mStageID;
	/// <summary>
	/// These flags are set on init and whenever that side's phase index advances. StartPhase_Enter
	/// clears them after OnBattleEnter, so only a team whose phase changed replays its entry.
	/// </summary>
	[SerializeField] bool                  mPlayerPhaseChanged                 = false;
	[SerializeField] bool                 mEnemyPhaseChanged                  = false;
	/// <summary>
	/// A value of zero or less disables the time-out in UnderBattle_Update and the countdown. It
	/// also scales the time bonus in GetClearRank.
	/// </summary>
	[SerializeField]                       float                               LimitTime;
	[SerializeField] BattleType             battleType                          = BattleType.Defeat;
	/// <summary>
	/// Zero disables the survivor condition everywhere it is checked.
	/// </summary>
	[SerializeField]int                      requireSurvivor                     = 0;
	[SerializeField]bool                   autoBattleEnable                    = false;
	/// <summary>
	/// Set only by GiveUp. ForceEnd_Enter reads it to pick the give-up result path.
	/// </summary>
	[SerializeField]bool                    giveUp                              = false;
	/// <summary>
	/// The background load callback sets this to true, and StartLoading_Update waits for it.
	/// </summary>
	[SerializeField]bool                   bgLoaded                            = false;

	/// <summary>
	/// Holds normalized slot offsets, with X scaled by 540 and Y by 720; the list index is the
	/// formation slot. Slot 1 (0.50, 0.11) becomes player x = -270 and y = 79.2 before the phase
	/// offset. There are ten entries, so a slot index above 9 throws.
	/// </summary>
	List<Vector2> FormationKeys = new List<Vector2>()
	{
		new Vector2(0.35f, 0.18f),
		new Vector2(0.50f, 0.11f),
		new Vector2(0.65f, 0.18f),
		new Vector2(0.80f, 0.11f),
		new Vector2(0.95f, 0.18f),
		new Vector2(0.30f, 0.18f),
		new Vector2(0.45f, 0.11f),
		new Vector2(0.60f, 0.18f),
		new Vector2(0.75f, 0.11f),
		new Vector2(0.90f, 0.18f),
	};

	#endregion


	/// <summary>
	/// The stored data and reset phase state must be in place before
	/// Initialize&lt;BattleState&gt;() and mUI.Initialize read them. The method ends with an
	/// Overwrite change to Prepare, which restarts the flow whatever state was running.
	/// </summary>
	public override void Initialize(string stageID, List<List<CommonHeroInfo>> playerData, List<List<CommonHeroInfo>> enemyData, BattleUIInterface ui, JsonData extraData)
	{

        MonoSingleton<RenderOrderManager>.GetInstance.Init();
        playerData.RemoveAll(phase => phase.Count == 0);//단발성 스테이지와 연결되는 경우 blank 인원이 포함되어 있어서 빈 데이터는 포함하지 않게 했다.
        enemyData.RemoveAll(phase => phase.Count == 0);

        mStageID = stageID;
		mPlayerData = playerData;
		mEnemyData = enemyData;
		mUI = ui;
		mUI.gameObject.SetActive(true);

		mPlayerPhase = 0;
		mEnemyPhase = 0;
		mPlayerPhaseChanged = true;
		mEnemyPhaseChanged = true;

		this.Initialize<BattleState>();

		mUI.Initialize(mStageID, mPlayerData, mEnemyData, this, extraData);

		LimitTime = Singleton<TELRIVIO.StageBaseInfo>.GetInstance.GetBattleTime(mStageID);
		// Enum.Parse throws ArgumentException if the stage's condition string matches no
		// BattleType name.
		battleType = (BattleType)Enum.Parse(typeof(BattleType), Singleton<TELRIVIO.StageBaseInfo>.GetInstance.GetBattleTimeCondition(mStageID));
		requireSurvivor = Singleton<TELRIVIO.StageBaseInfo>.GetInstance.GetBattleSurvivorCondition(mStageID);
		// Auto battle is enabled once the stage has been cleared at least once.
		autoBattleEnable = MonoSingletonWithCreate<PlayRecords>.GetInstance.GetStageClearCount(mStageID) > 0 ? true : false;
		giveUp = false;
		bgLoaded = false;
		// This parse follows the same rule: an unknown asset name throws. The switch below falls
		// back to the forest music for any background other than the three listed.
		var battleBG = (BattleBackground.BGAssets)Enum.Parse(typeof(BattleBackground.BGAssets), Singleton<TELRIVIO.StageBaseInfo>.GetInstance.GetBackGroundAssetName(mStageID));
		MonoSingletonBreakable<BattleBackground>.GetInstance.bgName = battleBG;
		MonoSingletonBreakable<BattleBackground>.GetInstance.SetBackground(() => { bgLoaded = true; });

		switch (battleBG){
		case BattleBackground.BGAssets.forest:
			MonoSingleton<BGMLoader>.GetInstance.PlayBGM("bgm_forest");
			break;
		case BattleBackground.BGAssets.ocean:
			MonoSingleton<BGMLoader>.GetInstance.PlayBGM("bgm_sea");
			break;
		case BattleBackground.BGAssets.volcano:
			MonoSingleton<BGMLoader>.GetInstance.PlayBGM("bgm_volcano");
			break;
		default:
			MonoSingleton<BGMLoader>.GetInstance.PlayBGM("bgm_forest");
			break;
		}

        ChangeStateFromBM(BattleState.Prepare, StateTransition.Overwrite);
    }

    /// <summary>
    /// The flag is set before the state change so that ForceEnd_Enter sees it and reports result 0
    /// without a rank.
    /// </summary>
    public override void GiveUp()
    {
		giveUp = true;
		ChangeStateFromBM(BattleState.ForceEnd, StateTransition.Overwrite);
    }
        
    public override string GetStageId(){
        return mStageID;
    }
    /// <summary>
    /// This also returns true during ForceEnd, so it holds from the moment either ending state is
    /// entered, even while the result UI is still playing.
    /// </summary>
    public override bool BattleFinished(){
		return  IsStateOf(BattleState.EndBattle) || IsStateOf(BattleState.ForceEnd);
    }

    public override bool UnderBattle(){
        return IsStateOf(BattleState.UnderBattle);
    }

	public void ChangeStateFromBM(BattleState state, StateTransition st){
		ChangeState(state, st);
	}
	/// <summary>
	/// GetState() is null before the first state is set; the guard keeps the cast from running on
	/// null.
	/// </summary>
	public bool IsStateOf(BattleState state){
		return GetState() != null && (BattleState)GetState() == state;
	}

	#region Utility

	/// <summary>
	/// The formation work runs only for the player side. Each member's target slot is set and
	/// OnBattleNextPhase is triggered, then the coroutine yields frames until every member has been
	/// seen outside the NextPhase state at least once. Bits are never cleared, so a member counts
	/// as arrived after its first frame out of that state.
	/// </summary>
	IEnumerator ReArangeForAppear(bool player)
	{
		InitPos(player);
		if (player) {
			var team = player ? bm.PlayerTeam : bm.EnemyTeam;
			for (int i = 0; i < team.Formation.Count; ++i) {
				team.Formation[i].sm.SetFormationPosition(GetFormationPositionByIndex(i, player));
			}
			team.OnBattleNextPhase();
			// Every bit starts false, so the count starts at 0 and a non-empty formation waits at
			// least one frame.
			BitArray finMember = new BitArray(team.Formation.Count, false);
			int findMemberCount = finMember.OfType<bool>().Count(p => p);
			//첫번째Phase의경우적과 마주보도록 하기 위해서 진을 치기다림
			if (mEnemyPhase == 0)
			{
				while (findMemberCount < team.Formation.Count)
				{
					for (int i = 0; i < team.Formation.Count; ++i) {
						if (!team.Formation [i].sm.IsStateOf (BattleCharacterSM.State.NextPhase)) {
							finMember[i] = true;
						}
					}
					yield return null;
					findMemberCount = finMember.OfType<bool>().Count(p=>p);
				}
			}
			//두번째 Phase부터는 진을 미리 치고 Phase의 모든 캐릭터가 도착하기를 기다리는 동시에 Enemy Phase 휘수마다 cameraMoveLimit만큼 갔을 때에 진형 도착 여부를 판단함
			else
			{
				Camera camera = MonoSingletonBreakable<CameraContainer>.GetInstance.mainCamera;
				// The target X is 1280 times the enemy phase, for example 2560 on the third enemy
				// wave; the camera's current Y is kept.
				Vector3 camLimitPos = new Vector3(cameraMoveLimit * mEnemyPhase, camera.transform.position.y, 0);
				bool camMoveFinished = false;
				while (findMemberCount < team.Formation.Count || !camMoveFinished)
				{
					for (int i = 0; i < team.Formation.Count; ++i) {
						if (!team.Formation [i].sm.IsStateOf (BattleCharacterSM.State.NextPhase)) {
							finMember[i] = true;
						}
					}
					// The step is fixedDeltaTime × 640. With a 0.02 fixed step, that is 12.8 units
					// per frame.
					float speed = Time.fixedDeltaTime * cameraMoveLimit * 0.5f;
					MonoSingletonBreakable<CameraContainer>.GetInstance.MoveFoward(camLimitPos, speed);
					// The camera counts as done once one more step would reach or pass the target
					// X. The loop exits only when both the camera and the formation are done.
					camMoveFinished = camera.transform.localPosition.x + speed >= camLimitPos.x;
					yield return null;
					findMemberCount = finMember.OfType<bool>().Count(p=>p);
				}
			}
		}
	}
	///Phase 진입전 위치 초기화
	void InitPos(bool Player)
	{
		// Before the first enemy wave, players are placed off-screen; in later waves they keep
		// their positions and walk to their slots in ReArangeForAppear. Enemies are always
		// snapped.
		if (mEnemyPhase != 0 && Player) {
			return;
		}
		List<BattleCharacter> team = Player ? bm.PlayerTeam.Formation : bm.EnemyTeam.Formation;
		int phase = Player ? mPlayerPhase : mEnemyPhase;
		for (int ii = 0; ii < team.Count; ++ii) {
			if (!team [ii].enabled) {
				continue;
			}
			Vector3 pos = team[ii].transform.position;
			// Enemies, and players in phase 0, snap to their own-phase slot with appear 0.
			// Disabled members keep their position.
			if (phase == 0 || !Player) {
				pos = GetFormationPositionByIndex (ii, 0, Player);
			}
			if (phase == 0 && Player) {
				// For slot 2 the X becomes -940 - 256 = -1196, with Y kept from the slot, so the
				// player walks in from the left.
				pos = GetPhaseStartPositionByIndex (ii, Player, pos);
				team [ii].transform.localRotation = Quaternion.Euler (0, 0, 0);
			} 
			team [ii].transform.position = pos;
		}
	}

	///Phase 진입전 화면 밖 위치를 계산함
	Vector3 GetPhaseStartPositionByIndex(int idx, bool Player, Vector3 p)
	{
		List<BattleCharacter> team = Player ? bm.PlayerTeam.Formation : bm.EnemyTeam.Formation;
		Vector3 phasePosition = Vector3.zero;
		// Slots spread outward 128 units apart from ±940, so player slot 3 starts at x = -1324.
		if (Player) {
			phasePosition = new Vector3((-940 + idx * -128), p.y, p.z);
		} else {
			phasePosition = new Vector3((940 + idx * 128), p.y, p.z);
		}
		return phasePosition;
	}

	/// <summary>
	/// The X offset comes from the opposing side's phase, so players are laid out where the current
	/// enemy wave stands. For example, slot 0 on enemy phase 1 gives x = -189 + 1280 = 1091 and y =
	/// 129.6.
	/// </summary>
	Vector3 GetFormationPositionByIndex(int idx, bool player)
	{
		float centerX = 540;
		float centerY = 720;
		float leftSideX = -centerX * FormationKeys [idx].x;
		float rightSideX = centerX * FormationKeys [idx].x;
		Vector3 pos = Vector3.zero;
		if (player) {
			pos = new Vector3(-centerX * FormationKeys [idx].x + mEnemyPhase * cameraMoveLimit, centerY * FormationKeys [idx].y, 0);
		} else {
			pos = new Vector3(centerX * FormationKeys [idx].x + mPlayerPhase * cameraMoveLimit, centerY * FormationKeys [idx].y, 0);
		}
		return pos;
	}
	/// <summary>
	/// The offset comes from the team's own phase plus appear. For example, enemy slot 4 on phase 2
	/// with appear 0 gives x = 513 + 2560 = 3073 and y = 129.6.
	/// </summary>
	public Vector3 GetFormationPositionByIndex(int idx, int appear, bool Player)
	{
		float centerX = 540;
		float centerY = 720;
		float leftSideX = -centerX * FormationKeys [idx].x;
		float rightSideX = centerX * FormationKeys [idx].x;
		int phase = Player ? mPlayerPhase : mEnemyPhase;
		float calPhase =  (phase + appear) * cameraMoveLimit;
		Vector3 pos = Vector3.zero;
		if (Player) {
			pos = new Vector3(-centerX * FormationKeys [idx].x + calPhase, centerY * FormationKeys [idx].y, 0);
		} else {
			pos = new Vector3(centerX * FormationKeys [idx].x + calPhase, centerY * FormationKeys [idx].y, 0);
		}
		return pos;
	}
	/// <summary>
	/// This only waits one frame; the win paths yield on it before reporting.
	/// </summary>
	IEnumerator ReArrangeForBattleEnd()
	{
		yield return null;
	}

	/// <summary>
	/// A Defeat stage never wins by force end. A Survive stage wins when the survivor count is met,
	/// for example with requireSurvivor 3 and 3 members alive.
	/// </summary>
	public bool IsForceEndWin{
		get{
			switch (battleType)
			{
			case BattleType.Defeat:
				return false;
			case BattleType.Survive:
				return requireSurvivor == 0 || bm.PlayerTeam.AliveMemberCount >= requireSurvivor;
			default:
				return false;
			}
		}
	}
	/// <summary>
	/// For Defeat, every member of the current enemy formation must be in the Dead or Corpse state
	/// and the survivor condition must hold. With requireSurvivor 0, only the enemy check matters.
	/// </summary>
	public bool IsPlayerTeamWin{
		get{
			bool survive = requireSurvivor == 0 || bm.PlayerTeam.AliveMemberCount >= requireSurvivor;
			switch (battleType)
			{
			case BattleType.Defeat:
				bool allDead = true;
				bm.EnemyTeam.Formation.ForEach(bc => { if (!bc.sm.IsStateOf(BattleCharacterSM.State.Dead) && !bc.sm.IsStateOf(BattleCharacterSM.State.Corpse)) { allDead = false; } });
				return allDead && survive;
			case BattleType.Survive:
				return survive;
			default:
				return false;
			}
		}
	}
	#endregion

	#region Prepare
	/// <summary>
	/// Old team objects are destroyed, and two fresh BattleTeam objects are parented here, marked
	/// left or right, and linked as each other's opponent before any character is created.
	/// </summary>
	IEnumerator Prepare_Enter()
	{
		mUI.ShowLoading();

		if (bm.PlayerTeam != null)
		{
			Destroy(bm.PlayerTeam.gameObject);
		}
		if (bm.EnemyTeam != null)
		{
			Destroy(bm.EnemyTeam.gameObject);
		}

		var playerTeam = new GameObject("PlayerTeam");
		playerTeam.AddComponent<BattleTeam>();
		bm.PlayerTeam = playerTeam.GetComponent<BattleTeam>();
		bm.PlayerTeam.transform.SetParent(transform);
		bm.PlayerTeam.LeftSide = true;
		var enemyTeam = new GameObject("EnemyTeam");
		enemyTeam.AddComponent<BattleTeam>();
		bm.EnemyTeam = enemyTeam.GetComponent<BattleTeam>();
		bm.EnemyTeam.transform.SetParent(transform);
		bm.EnemyTeam.LeftSide = false;
		bm.EnemyTeam.Against = bm.PlayerTeam;
		bm.PlayerTeam.Against = bm.EnemyTeam;

		// The set removes duplicate heroes across phases and sides, so each id loads once. The
		// loop walks a copy because load callbacks remove ids from the original set, which keeps
		// the indices stable.
		HashSet<int> ids = new HashSet<int>();
		mPlayerData.ForEach(phase => phase.ForEach(obj => ids.Add(obj.heroId)));
		mEnemyData.ForEach(phase => phase.ForEach(obj => ids.Add(obj.heroId)));
		HashSet<int> temp = new HashSet<int>(ids);
		for (int ii = 0; ii < temp.Count; ++ii)
		{
			bm.Loader.LoadData(this, temp.ElementAt(ii), (int id) => ids.Remove(id));
		}
		// The coroutine yields until every load callback has removed its id; a load that never
		// calls back leaves the battle waiting here.
		while (ids.Count > 0)
		{
			yield return null;
		}

		ChangeState(BattleState.StartLoading);
	}

	/// <summary>
	/// Characters for every phase of both sides are created up front, with j as the slot index and
	/// i as the phase index.
	/// </summary>
	void StartLoading_Enter()
	{
		bm.LoadingStartTime = Time.realtimeSinceStartup;
		for (int i = 0; i < mPlayerData.Count; ++i)
		{
			for (int j = 0; j < mPlayerData[i].Count; ++j)
			{
				var hero = mPlayerData[i][j];
				CreateCharacter(hero, bm.Loader.GetData(hero.heroId), true, j, i, CharacterPrefab);
			}
		}

		for (int i = 0; i < mEnemyData.Count; ++i)
		{
			for (int j = 0; j < mEnemyData[i].Count; ++j)
			{
				var hero = mEnemyData[i][j];
				CreateCharacter(hero, bm.Loader.GetData(hero.heroId), false, j, i, CharacterPrefab);
			}
		}
	}

	/// <summary>
	/// The enemy team is hidden here and shown again at the start of StartPhase_Enter.
	/// </summary>
	void StartLoading_Update()
	{
		if (bm.PlayerTeam.LoadFinished && bm.EnemyTeam.LoadFinished && bgLoaded)
		{
			MonoSingletonBreakable<BattleBackground>.GetInstance.BackgroundOn(true);
			bm.EnemyTeam.gameObject.SetActive(false);
			bm.EnemyTeam.CastUltimateSkillAutomatically = true;
			ChangeState(BattleState.StartPhase);
		}
	}

	/// <summary>
	/// This runs on leaving StartLoading. It starts the battle clock, enables the countdown only
	/// for a positive limit, sets up the auto button and timer, applies the initial phases to both
	/// teams, and places the enemies.
	/// </summary>
	void StartLoading_Finally()
	{
		bm.BroadcastStartLoadingEvent(new BattleReferee(Singleton<TELRIVIO.StageBaseInfo>.GetInstance, mStageID));
		btsm.StartBattleTime();
		btsm.IsCountDown = LimitTime > 0;

		MonoSingleton<BattlePool>.GetInstance.FlushLoadingTimeStatistics();
		MonoSingleton<RenderOrderManager>.GetInstance.Init();

		if (bm.GetLoadType == BattleDataLoaderFactory.LoaderType.fromOutGame)
		{
			// For out-of-game loads, the auto button is active only after a first clear and then
			// restores the last auto state; any other load type forces it on.
			bool act = MonoSingletonWithCreate<PlayRecords>.GetInstance.GetStageClearCount(mStageID) > 0;
			mUI.SetAutoBtn(act, act ? mUI.lastAutoActive : false, true);
		}
		else
		{
			mUI.SetAutoBtn(true, true, true);
		}

        mUI.InitTimer( Singleton<TELRIVIO.StageBaseInfo>.GetInstance.GetBattleTime(mStageID) );
		mUI.DropLoading();
		MonoSingletonBreakable<CameraContainer>.GetInstance.opening = true;
		if (MonoSingleton<PopupGenerator>.HasInstance)
		{
            MonoSingleton<PopupGenerator>.GetInstance.DropUiLoading( 0, false );
        }
        // Both teams receive the enemy phase as the second argument.
        bm.PlayerTeam.SetPhase(mPlayerPhase, mEnemyPhase, false);
		bm.EnemyTeam.SetPhase(mEnemyPhase, mEnemyPhase, true);
        InitPos(false);
        MonoSingleton<RenderOrderManager>.GetInstance.Add(bm.PlayerTeam);
        MonoSingleton<RenderOrderManager>.GetInstance.Add(bm.EnemyTeam);
        if (bm.GetLoadType == BattleDataLoaderFactory.LoaderType.fromOutGame){
			Singleton<GoogleAnalyticsLog>.GetInstance.StartStage(mStageID);
		}
	}

	/// <summary>
	/// The phase banner coroutine runs without being awaited. Every other step waits in turn: the
	/// player arrival, the camera opening, the opening only on enemy phase 0, each changed team's
	/// entry, and the first-clear dialogue, before UnderBattle begins.
	/// </summary>
	IEnumerator StartPhase_Enter()
	{
		mUI.InitBattleUI(bm.PlayerTeam.Formation, bm.EnemyTeam.Formation);
		bm.EnemyTeam.gameObject.SetActive(true);
		bm.PlayerTeam.OnBattleReady();
		bm.EnemyTeam.OnBattleReady();
		bm.StartPhaseUpdator();
		StartCoroutine(mUI.OnPhaseStart(mPlayerPhase, mEnemyPhase));

		yield return StartCoroutine(ReArangeForAppear(true));
		// StartLoading_Finally raises this flag; the coroutine waits for it to drop before the
		// camera is set idle.
		while (MonoSingletonBreakable<CameraContainer>.GetInstance.opening){
			yield return null;
		}
		MonoSingletonBreakable<CameraContainer>.GetInstance.idle = true;
		if (mEnemyPhase == 0)
		{
			yield return StartCoroutine(mUI.Opening(1f));
		}

        if (mPlayerPhaseChanged)
        {
            yield return StartCoroutine(bm.PlayerTeam.OnBattleEnter());
            mPlayerPhaseChanged = false;
        }
        if (mEnemyPhaseChanged)
        {
            yield return StartCoroutine(bm.EnemyTeam.OnBattleEnter());
            mEnemyPhaseChanged = false;
        }

        // Dialogue plays only on out-of-game loads of stages never cleared. true marks the
        // dialogue at phase start, and WinPhase passes false after a win.
        if ( ( bm.GetLoadType == BattleDataLoaderFactory.LoaderType.fromOutGame ) && ( MonoSingletonWithCreate<PlayRecords>.GetInstance.GetStageClearCount( mStageID ) == 0 ) )
        {
            yield return StartCoroutine(DialogueUI.ShowInBattle(mUI.uiCamera, mStageID, mEnemyPhase, true, bm.PlayerTeam.FrontMemberID, bm.PlayerTeam.CastUltimateSkillAutomatically ) );
        }
		ChangeState(BattleState.UnderBattle);
	}
	#endregion

	#region UnderBattle
	void UnderBattle_Enter()
	{
		bm.PlayerTeam.OnBattleStart();
		bm.EnemyTeam.OnBattleStart();

		// The clock resumes here and is paused in UnderBattle_Finally, so the transitions between
		// these states fall outside it.
		btsm.ResumeBattleTime();
	}

	/// <summary>
	/// The survivor failure or time-out check comes first and returns, so no PhaseEnd is requested
	/// in the same frame. For example, LimitTime 90 with 90.5 elapsed goes to ForceEnd. Otherwise,
	/// a fully dead side not in the middle of an ultimate leads to PhaseEnd.
	/// </summary>
	void UnderBattle_Update()
	{
		bool Gameover = false;
		bool survive = requireSurvivor == 0 || bm.PlayerTeam.AliveMemberCount >= requireSurvivor;
		if (LimitTime > 0)
		{
			Gameover = !survive || btsm.BattleElapsedTime > LimitTime;
		} else
		{
			Gameover = !survive;
		}

		if (Gameover)
		{
			ChangeState(BattleState.ForceEnd);
			return;
		} else if (!bm.PlayerTeam.InUsingUltimateSkill && bm.PlayerTeam.IsAllDead)
		{
			ChangeState(BattleState.PhaseEnd);
		}
		if (!bm.EnemyTeam.InUsingUltimateSkill && bm.EnemyTeam.IsAllDead)
		{
			ChangeState(BattleState.PhaseEnd);
		}
	}

	void UnderBattle_Finally()
	{
		btsm.PauseBattleTime();
	}
	#endregion

	#region PhaseEnd
	/// <summary>
	/// Updates and bullets are stopped before deciding. If both sides are wiped, WinPhase is
	/// requested after LosePhase.
	/// </summary>
	void PhaseEnd_Enter()
	{
		MonoSingletonBreakable<CameraContainer>.GetInstance.idle = false;
		bm.StopPhaseUpdator();
		bm.BroadcastClearPhaseEvent(mEnemyPhase);
		MonoSingleton<BattlePool>.GetInstance.ClearBattleBullet();
		
		if (!bm.PlayerTeam.InUsingUltimateSkill && bm.PlayerTeam.IsAllDead)
		{
			ChangeState(BattleState.LosePhase);
		}
		if (!bm.EnemyTeam.InUsingUltimateSkill && bm.EnemyTeam.IsAllDead)
		{
			ChangeState(BattleState.WinPhase);
		}
	}

	/// <summary>
	/// The player side lost the current wave. When more player phases remain, mPlayerPhase advances
	/// and the flow returns to StartPhase. For example, with 3 player phases and mPlayerPhase at 2,
	/// 3 &gt;= 3 goes to EndBattle.
	/// </summary>
	IEnumerator LosePhase_Enter()
	{
		btsm.ResumeScene();
		yield return StartCoroutine(mUI.OnPhaseEndWithLose(mPlayerPhase));
		bm.PlayerTeam.OnBattlePrepareEndPhase();
		bm.EnemyTeam.OnBattlePrepareEndPhase();
		yield return StartCoroutine(btsm.WaitForSeconds(1f));
		if (mPlayerPhase + 1 >= mPlayerData.Count)
		{
			ChangeState(BattleState.EndBattle);
		} else
		{
			bm.PlayerTeam.OnBattleEndPhase(false);
			bm.EnemyTeam.OnBattleEndPhase(true);
			yield return StartCoroutine(btsm.WaitForSeconds(0.1f));
			mPlayerPhase++;
			mPlayerPhaseChanged = true;
			MonoSingleton<RenderOrderManager>.GetInstance.Remove(bm.PlayerTeam);
			MonoSingleton<RenderOrderManager>.GetInstance.Remove(bm.EnemyTeam);
			bm.PlayerTeam.SetPhase(mPlayerPhase, mEnemyPhase, false);
            InitPos(false);
            MonoSingleton<RenderOrderManager>.GetInstance.Add(bm.PlayerTeam);
            MonoSingleton<RenderOrderManager>.GetInstance.Add(bm.EnemyTeam);
            ChangeState(BattleState.StartPhase);
		}
	}

	/// <summary>
	/// This mirrors LosePhase for the enemy side. With 2 enemy waves, winning wave index 1 goes to
	/// EndBattle.
	/// </summary>
	IEnumerator WinPhase_Enter()
	{
		btsm.ResumeScene();
		yield return StartCoroutine(mUI.OnPhaseEndWithWin(mEnemyPhase));
		if ((bm.GetLoadType == BattleDataLoaderFactory.LoaderType.fromOutGame) && (MonoSingletonWithCreate<PlayRecords>.GetInstance.GetStageClearCount(mStageID) == 0))
		{
			yield return StartCoroutine(DialogueUI.ShowInBattle(mUI.uiCamera, mStageID, mEnemyPhase, false, bm.PlayerTeam.FrontMemberID, bm.PlayerTeam.CastUltimateSkillAutomatically));
		}
		bm.PlayerTeam.OnBattlePrepareEndPhase();
		bm.EnemyTeam.OnBattlePrepareEndPhase();
		yield return StartCoroutine(btsm.WaitForSeconds(1f));
		if (mEnemyPhase + 1 >= mEnemyData.Count)
		{
			ChangeState(BattleState.EndBattle);
		} else
		{
			bm.PlayerTeam.OnBattleEndPhase(true);
			bm.EnemyTeam.OnBattleEndPhase(false);
			yield return StartCoroutine(btsm.WaitForSeconds(0.1f));
			// Advancing this index also moves the next player formation target and camera target
			// 1280 units further right in ReArangeForAppear.
			mEnemyPhase++;
			mEnemyPhaseChanged = true;
			MonoSingleton<RenderOrderManager>.GetInstance.Remove(bm.PlayerTeam);
			MonoSingleton<RenderOrderManager>.GetInstance.Remove(bm.EnemyTeam);
			bm.EnemyTeam.SetPhase(mEnemyPhase, mEnemyPhase, true);
            InitPos(false);
            MonoSingleton<RenderOrderManager>.GetInstance.Add(bm.PlayerTeam);
            MonoSingleton<RenderOrderManager>.GetInstance.Add(bm.EnemyTeam);
            ChangeState(BattleState.StartPhase);
		}
	}
	#endregion

	#region end
	/// <summary>
	/// Both teams end the phase with false, then a result is chosen. Giving up reports 0 with no
	/// rank and broadcasts only after the result UI finishes; other force ends broadcast first and
	/// carry a clear rank. Each result callback tears down the render order, background, teams,
	/// loader and UI.
	/// </summary>
	IEnumerator ForceEnd_Enter()
	{
		yield return StartCoroutine(mUI.OnPhaseEndWithLose(mPlayerPhase));
		btsm.ResumeScene();
		bm.PlayerTeam.OnBattleEndPhase(false);
		bm.EnemyTeam.OnBattleEndPhase(false);
		MonoSingletonBreakable<CameraContainer>.GetInstance.idle = false;
		yield return StartCoroutine(mUI.Ending(1f));

		if (bm.GetLoadType == BattleDataLoaderFactory.LoaderType.fromOutGame)
		{
			if (giveUp)
			{
				JsonData data = new JsonData();
				data["battle_result"] = 0;
				yield return StartCoroutine(mUI.ShowResult(data, delegate
				{
					MonoSingleton<RenderOrderManager>.GetInstance.Init();
					bm.StopPhaseUpdator();
					MonoSingletonBreakable<BattleBackground>.GetInstance.BackgroundOn(false);
                    bm.PlayerTeam.OnBattleEnd();
                    bm.EnemyTeam.OnBattleEnd();
                    bm.Loader.OnEndBattle(bm);
                    mUI.gameObject.SetActive(false);
                }));
				// The third broadcast argument is true only on force ends that are not give-ups;
				// EndBattle always passes false.
				bm.BroadcastEndBattleEvent(mEnemyPhase, false, false);
			} else
			{
				JsonData data = new JsonData();
				if (IsForceEndWin)
				{
					data["battle_result"] = 1;
					data["clear_rank"] = GetClearRank();
					yield return StartCoroutine(ReArrangeForBattleEnd());
					bm.BroadcastEndBattleEvent(mEnemyPhase, true, true);
				}
				else
				{
					data["battle_result"] = 0;
					data["clear_rank"] = GetClearRank();
					bm.BroadcastEndBattleEvent(mEnemyPhase, false, true);
				}
				yield return StartCoroutine(mUI.ShowResult(data, delegate
				{
					MonoSingleton<RenderOrderManager>.GetInstance.Init();
					bm.StopPhaseUpdator();
					MonoSingletonBreakable<BattleBackground>.GetInstance.BackgroundOn(false);
                    bm.PlayerTeam.OnBattleEnd();
                    bm.EnemyTeam.OnBattleEnd();
                    bm.Loader.OnEndBattle(bm);
                    mUI.gameObject.SetActive(false);
                }));
			}
		}
		else
		{
			// a data-file battle (the simulator) has no result to report: its listeners hear the end, its loader cleans up and reopens the simulator
			bm.BroadcastEndBattleEvent(mEnemyPhase, !giveUp && IsForceEndWin, !giveUp);
			bm.StopPhaseUpdator();
			bm.LoaderOnEndBattle();
			mUI.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// This is reached after the last wave of either side. IsPlayerTeamWin decides the result, and
	/// clear_rank is added only on a win.
	/// </summary>
	IEnumerator EndBattle_Enter()
	{
		MonoSingletonBreakable<CameraContainer>.GetInstance.idle = false;
		yield return StartCoroutine(mUI.Ending(1f));

		if (bm.GetLoadType == BattleDataLoaderFactory.LoaderType.fromOutGame)
		{
			JsonData data = new JsonData();
			data["battle_result"] = IsPlayerTeamWin ? 1 : 0;

			if (IsPlayerTeamWin)
			{
				yield return StartCoroutine(ReArrangeForBattleEnd());
				data["clear_rank"] = GetClearRank();
				bm.BroadcastEndBattleEvent(mEnemyPhase, true, false);
			}
			else
			{
				bm.BroadcastEndBattleEvent(mEnemyPhase, false, false);
			}

			yield return StartCoroutine(mUI.ShowResult(data, delegate
			{
				MonoSingleton<RenderOrderManager>.GetInstance.Init();
				bm.StopPhaseUpdator();
				MonoSingletonBreakable<BattleBackground>.GetInstance.BackgroundOn(false);
                bm.PlayerTeam.OnBattleEnd();
                bm.EnemyTeam.OnBattleEnd();
                bm.Loader.OnEndBattle(bm);
                mUI.gameObject.SetActive(false);
			}));
		}
		else
		{
			bm.BroadcastEndBattleEvent(mEnemyPhase, IsPlayerTeamWin, false);
			bm.StopPhaseUpdator();
			bm.LoaderOnEndBattle();
			mUI.gameObject.SetActive(false);
		}
	}
	#endregion

	/// <summary>
	/// The rank starts at 1, adds 1 when no player died, and adds 1 when elapsed time is within
	/// LimitTime times the stage rank factor. For example, LimitTime 120, factor 0.5, 55 seconds
	/// elapsed and no deaths gives 3. With LimitTime 0, the time bonus needs an elapsed time of 0
	/// or less.
	/// </summary>
	int GetClearRank()
	{
		int result = 1;
		if (bm.PlayerTeam.GetDeadCount == 0)
		{
			result ++;
		}
		if (btsm.BattleElapsedTime <= LimitTime * Singleton<TELRIVIO.GeneralInfo>.GetInstance.GetStageRankConditionTime())
		{
			result ++;
		}
		return result;
	}
}
