/*
 * Drives one invasion battle through a fixed sequence of states. Prepare loads every hero used by
 * either side, and StartLoading builds both teams and waits for them and the background.
 * StartPhase moves units and camera into place, UnderBattle runs until time runs out or a side is
 * wiped, and ForceEnd or EndBattle reports the result. Per-hero HP and ultimate-skill progress are
 * read from InvasionManager before the fight and written back afterward, keyed by hero id and by
 * the invader slot given in the extra data. Initialize must run first, since it stores the data,
 * phases and slot that every state reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MonsterLove.StateMachine;
using UnityEngine;
using TELRIVIO;
using static BattleBackground;

public class InvasionBattleStateMachine : BattleStateInterface
{
	[SerializeField] private BattleCharacter CharacterPrefab;
	private BattleUIInterface mUI;

	[SerializeField] private string mStageID;
	
	[SerializeField] private bool mPlayerPhaseChanged;
	[SerializeField] private bool mEnemyPhaseChanged;

	/// <summary>
	/// Horizontal distance between phase areas. Positions and the camera target shift by this many
	/// units per phase, so enemy phase 2 is centred on x = 2560.
	/// </summary>
	private const float cameraMoveLimit = 1280.0f;

	/// <summary>
	/// Battle length read from stage data. A value of zero or less turns off both the countdown and
	/// the timeout check in UnderBattle.
	/// </summary>
	[SerializeField] private float LimitTime;

	/// <summary>
	/// Set only by GiveUp. ForceEnd reads it to tell a surrender from a timeout.
	/// </summary>
	[SerializeField] private bool giveUp = false;

	/// <summary>
	/// Set by the background load callback in Initialize. StartLoading will not advance until it is
	/// true.
	/// </summary>
	[SerializeField] private bool bgLoaded = false;

	/// <summary>
	/// Index into InvasionManager.invaderList for the invader being fought, taken from the "slot"
	/// entry of the extra data.
	/// </summary>
	private int slotIndex = -1;

	public enum BattleType
	{
		Defeat,
		Survive
	}

	/// <summary>
	/// Formation slot offsets as fractions: x scales a 540-unit width and y a 720-unit height, and
	/// y alternates so neighbouring slots stand in staggered rows. There are only ten entries, so a
	/// formation index of 10 or more throws from the list indexer.
	/// </summary>
	private List<Vector2> FormationKeys = new List<Vector2>(){
		new Vector2(0.35f,0.18f),	//	유동
		new Vector2(0.50f,0.11f),	//	유동
		new Vector2(0.65f,0.18f),	//	유동
		new Vector2(0.80f,0.11f),	//	유동
		new Vector2(0.95f,0.18f),	//	유동
		new Vector2(0.30f,0.18f),	//	유동
		new Vector2(0.45f,0.11f),	//	유동
		new Vector2(0.60f,0.18f),	//	유동
		new Vector2(0.75f,0.11f),	//	유동
		new Vector2(0.90f,0.18f),	//	유동
	};

	public InvasionBattleStateMachine():
		base(){
	}

	/// <summary>
	/// Empty phases are dropped first so the phase counters only ever index lists that hold heroes.
	/// Enum.Parse throws if the stage's background name matches no BGAssets member. The state
	/// machine is set up before the UI is initialized with it, and Prepare is entered last with
	/// Overwrite.
	/// </summary>
	public override void Initialize(string stageID, List<List<CommonHeroInfo>> playerData,
	                                List<List<CommonHeroInfo>> enemyData, BattleUIInterface ui, LitJson.JsonData extraData)
	{
		MonoSingleton<RenderOrderManager>.GetInstance.Init();

		playerData.RemoveAll(phase => phase.Count == 0);
		enemyData.RemoveAll(phase => phase.Count == 0);

		this.slotIndex = (int)extraData["slot"];

		mStageID = stageID;
		mPlayerData = playerData;
		mEnemyData = enemyData;
		mUI = ui;
		mUI.gameObject.SetActive(true);
		
		mPlayerPhase = 0;
		mEnemyPhase = 0;
		mPlayerPhaseChanged = true;
		mEnemyPhaseChanged = true;

		base.Initialize<BattleState>();
		mUI.Initialize(mStageID, mPlayerData, mEnemyData, this, extraData);

		LimitTime = StageBaseInfo.GetInstance.GetBattleTime(mStageID);

		giveUp = false;
		bgLoaded = false;

		BGAssets bgName = (BGAssets)System.Enum.Parse(typeof(BGAssets), 
		                                              StageBaseInfo.GetInstance.GetBackGroundAssetName(mStageID));
		MonoSingletonBreakable<BattleBackground>.GetInstance.bgName = bgName;
		MonoSingletonBreakable<BattleBackground>.GetInstance.SetBackground(() => {
			bgLoaded = true;
		});

		//マップBGMを再生
		MonoSingleton<BGMLoader>.GetInstance.PlayBGM("bgm_arena");

		ChangeStateFromBM(BattleState.Prepare, StateTransition.Overwrite);
	}

	#region 강제 종료(give up)
	
	/// <summary>
	/// Sets the surrender flag before switching so ForceEnd_Enter takes the loss branch rather than
	/// the timeout branch.
	/// </summary>
	public override void GiveUp()
	{
		this.giveUp = true;
		ChangeStateFromBM(BattleState.ForceEnd, StateTransition.Overwrite);
	}

	#endregion
	#region 스테이지 번호 받아오기(get stage number)
	
	public override string GetStageId()
	{
		return mStageID;
	}

	#endregion
	#region 전투종료상태인가?(is battle finished?)
	
	/// <summary>
	/// Both ending states count as finished, so this does not tell a surrender or timeout apart
	/// from a normal end.
	/// </summary>
	public override bool BattleFinished()
	{
		return IsStateOf(BattleState.EndBattle) || IsStateOf(BattleState.ForceEnd);
	}

	#endregion
	#region 전투중상태인가?(is in battle?)
	
	public override bool UnderBattle()
	{
		return IsStateOf(BattleState.UnderBattle);
	}

	#endregion

	#region 상태머신(state machine)
	#region 내부 상태(internal status)
	// All states in battle processing

	public enum BattleState
	{
		Prepare = 0,
		StartLoading,
		StartPhase,
		UnderBattle,
		ForceEnd,
		EndBattle,
	}

	#endregion


	
	public void ChangeStateFromBM(BattleState state, StateTransition st)
	{
		ChangeState(state, st);
	}
	
	/// <summary>
	/// Checks for a missing current state before casting, so a query made before Initialize returns
	/// false instead of failing the cast.
	/// </summary>
	public bool IsStateOf(BattleState state)
	{
		return GetState() != null && (BattleState)GetState() == state;
	}

	/// <summary>
	/// Replace the unit when entering the stage
	/// </summary>
	/// <param name="player">If set to <c>true</c>, represents player woori(characters).</param>

	IEnumerator ReArangeForAppear(bool player)
	{
		// Units are first put at their off-screen start spots and then given formation targets.
		// The coroutine ends once every member has been seen outside the NextPhase state, and when
		// the enemy phase is not zero it also waits for the camera to reach the next area.
		InitPos(player);

		var team = player ? bm.PlayerTeam : bm.EnemyTeam;
		for (int i = 0; i< team.Formation.Count; i++){
			team.Formation[i].sm.SetFormationPosition(GetFormationPositionByIndex(i, player));
		}

		team.OnBattleNextPhase();
		// Each bit marks a member seen outside NextPhase. Bits are never cleared, so a member that
		// leaves the state even briefly still counts as arrived.
		BitArray finMember = new BitArray(team.Formation.Count);
		int findMemberCount = finMember.OfType<bool>().Count(p => p);

		if (mEnemyPhase == 0)
		{
			while (findMemberCount < team.Formation.Count)
			{
				for (int i = 0; i< team.Formation.Count; i++){
					if(!team.Formation[i].sm.IsStateOf(BattleCharacterSM.State.NextPhase))
						finMember[i] = true;
				}

				yield return null;

				findMemberCount = finMember.OfType<bool>().Count(p => p);
			}
		}
		else
		{
			Camera camera = MonoSingletonBreakable<CameraContainer>.GetInstance.mainCamera;
			Vector3 camLimitPos = new Vector3(cameraMoveLimit * this.mEnemyPhase, camera.transform.position.y, 0);
			bool camMoveFinished = false;
			while(findMemberCount < team.Formation.Count || camMoveFinished == false)
			{
				for (int i = 0; i< team.Formation.Count; i++){
					if(!team.Formation[i].sm.IsStateOf(BattleCharacterSM.State.NextPhase))
						finMember[i] = true;
				}

				// Camera step per frame. With a fixed delta of 0.02 s this is 0.02 × 1280 × 0.5 =
				// 12.8 units, so a 1280-unit pan takes about 100 frames.
				float speed = Time.fixedDeltaTime * cameraMoveLimit * 0.5f;

				MonoSingletonBreakable<CameraContainer>.GetInstance.MoveFoward(camLimitPos, speed);

				// The move counts as done once one more step would reach the target. For enemy
				// phase 1 the target is x = 1280, so x ≥ 1267.2 ends it.
				camMoveFinished = (camera.transform.localPosition.x + speed >= camLimitPos.x);

				yield return null;

				findMemberCount = finMember.OfType<bool>().Count(p => p);
			}
		}
	}

	/// <summary>
	/// Puts each enabled unit at its phase-start spot. It keeps the formation y and z for the
	/// side's current phase and replaces x with a position past the screen edge. Disabled units
	/// stay where they are.
	/// </summary>
	void InitPos(bool Player)
	{
		List<BattleCharacter> formation = Player ? bm.PlayerTeam.Formation : bm.EnemyTeam.Formation;
		int usePhase = Player ? mPlayerPhase : mEnemyPhase;

		for(int i = 0; i< formation.Count; i++){
			if(!formation[i].enabled)
				continue;

			Vector3 pos = formation[i].transform.position;

			pos = GetFormationPositionByIndex(i, 0, Player);

			pos = GetPhaseStartPositionByIndex(i, Player, pos);

			formation[i].transform.position = pos;
		}
	}

	/// <summary>
	/// Lines units up off screen by slot index. Player index 2 gets x = −940 − 256 = −1196, and the
	/// enemy at the same index gets x = 1196. Only x changes; y and z come from p.
	/// </summary>
	private Vector3 GetPhaseStartPositionByIndex(int idx, bool Player, Vector3 p)
	{
		var formation = Player ? bm.PlayerTeam.Formation : bm.EnemyTeam.Formation;

		if (Player)
			return new Vector3(-940 + idx * -128, p.y, p.z);
		else
			return new Vector3(940 + idx * 128, p.y, p.z);
	}

	/// <summary>
	/// Target spot while entering a phase. Player x is mirrored to the left and shifted by the
	/// enemy phase; enemy x is shifted by the player phase. Player slot 1 at enemy phase 0 gives
	/// (−270, 79.2, 0).
	/// </summary>
	Vector3 GetFormationPositionByIndex(int idx, bool player)
	{
		float width = 540;
		float height = 720;
		float left = -width * FormationKeys[idx].x;
		float right = width * FormationKeys[idx].x;

		Vector3 rtn = Vector3.zero;
		if(player){
			//左側のキャラの整列(unit arrangement on the left character side)
			rtn = new Vector3(-width*FormationKeys[idx].x + (this.mEnemyPhase * cameraMoveLimit), height * FormationKeys[idx].y, 0);
		}else{
			//右側のキャラの整列(unit arrangement on the right character side)
			rtn = new Vector3(width*FormationKeys[idx].x + (this.mPlayerPhase * cameraMoveLimit), height * FormationKeys[idx].y, 0);
		}

		return rtn;
	}

	/// <summary>
	/// Same layout, but each side is shifted by its own phase plus the appear offset. Player slot 0
	/// in phase 1 with appear 0 gives x = −189 + 1280 = 1091 and y = 129.6.
	/// </summary>
	public Vector3 GetFormationPositionByIndex(int idx, int appear, bool Player)
	{
		float width = 540;
		float height = 720;
		float left = -width * FormationKeys[idx].x;
		float right = width * FormationKeys[idx].x;

		int usePhase = Player ? mPlayerPhase : mEnemyPhase;
		float pos = (usePhase + appear) * cameraMoveLimit;

		Vector3 rtn = Vector3.zero;
		if(Player){
			//左側のキャラの整列(unit arrangement on the left character side)
			rtn = new Vector3(-width*FormationKeys[idx].x + pos, height * FormationKeys[idx].y, 0);
		}else{
			//右側のキャラの整列(unit arrangement on the right character side)
			rtn = new Vector3(width*FormationKeys[idx].x + pos, height * FormationKeys[idx].y, 0);
		}

		return rtn;
	}

	/// <summary>
	/// True when every enemy is Dead or Corpse. An empty enemy formation also yields true.
	/// </summary>
	bool IsPlayerTeamWin{
		get{
			bool allDead = true;
			bm.EnemyTeam.Formation.ForEach(bc => {
				if(!bc.sm.IsStateOf(BattleCharacterSM.State.Dead) && !bc.sm.IsStateOf(BattleCharacterSM.State.Corpse))
					allDead = false;
			});

			return allDead;
		}
	}
	
	/// <summary>
	/// Destroys any teams left from before and builds two fresh teams linked through Against. It
	/// then requests data for each distinct hero id across all phases of both sides. Each callback
	/// removes the id it reports, and the coroutine waits until the set is empty, so a load that
	/// never reports back keeps the state from advancing.
	/// </summary>
	IEnumerator Prepare_Enter()
	{
		mUI.ShowLoading();
		
		if (bm.PlayerTeam != null)
			Destroy(bm.PlayerTeam.gameObject);
		if (bm.EnemyTeam != null)
			Destroy(bm.EnemyTeam.gameObject);

		GameObject s = new GameObject("PlayerTeam");
		s.AddComponent<BattleTeam>();
	
		bm.PlayerTeam = s.GetComponent<BattleTeam>();
		bm.PlayerTeam.transform.SetParent(this.transform);
		bm.PlayerTeam.LeftSide = true;
	
		s = new GameObject("EnemyTeam");
		s.AddComponent<BattleTeam>();
	
		bm.EnemyTeam = s.GetComponent<BattleTeam>();
		bm.EnemyTeam.transform.SetParent(this.transform);
		bm.EnemyTeam.LeftSide = false;
	
	
		bm.EnemyTeam.Against = bm.PlayerTeam;
		bm.PlayerTeam.Against = bm.EnemyTeam;
	
		HashSet<int> ids = new HashSet<int>();
		mPlayerData.ForEach(phase => {
			phase.ForEach(obj => {
				ids.Add(obj.heroId);
			});
		});
		
		mEnemyData.ForEach(phase => {
			phase.ForEach(obj => {
				ids.Add(obj.heroId);
			});
		});

		// Iterates a copy because the callbacks remove entries from ids, possibly while this loop
		// is still running.
		HashSet<int> temp = new HashSet<int>(ids);
		for (int i = 0; i < temp.Count; i++)
			bm.Loader.LoadData(this, temp.ElementAt(i), (id) => {
					ids.Remove(id);
			});

		while (ids.Count > 0)
			yield return null;

		ChangeState(BattleState.StartLoading);
	}

	/// <summary>
	/// Creates every hero of every phase up front, passing the slot index i and the phase index j.
	/// </summary>
	void StartLoading_Enter()
	{
		bm.LoadingStartTime = Time.realtimeSinceStartup;
		for (int j = 0; j < mPlayerData.Count; ++j)
		{
			for (int i = 0; i < mPlayerData[j].Count; ++i)
			{
				CommonHeroInfo charInfo = mPlayerData[j][i];
				CreateCharacter(charInfo, bm.Loader.GetData(charInfo.heroId), true, i, j, CharacterPrefab);
			}
		}

		for (int j = 0; j < mEnemyData.Count; ++j) {
			for (int i = 0; i < mEnemyData[j].Count; ++i)
			{
				CommonHeroInfo charInfo = mEnemyData[j][i];
				CreateCharacter(charInfo, bm.Loader.GetData(charInfo.heroId), false, i, j, CharacterPrefab);
			}
		}
	}

	void StartLoading_Update()
	{
		// Polled each frame until both teams and the background have loaded. The enemy team stays
		// inactive until StartPhase turns it on.
		if (bm.PlayerTeam.LoadFinished && bm.EnemyTeam.LoadFinished && this.bgLoaded)
		{
			MonoSingletonBreakable<BattleBackground>.GetInstance.BackgroundOn(true);
			bm.EnemyTeam.gameObject.SetActive(false);
			bm.EnemyTeam.CastUltimateSkillAutomatically = true;

			ChangeState(BattleState.StartPhase);
		}
	}

	/// <summary>
	/// Runs when leaving StartLoading. RenderOrderManager is reset before both teams are added to
	/// it.
	/// </summary>
	void StartLoading_Finally()
	{
		btsm.StartBattleTime();
		btsm.IsCountDown = LimitTime > 0.0f;

		MonoSingleton<BattlePool>.GetInstance.FlushLoadingTimeStatistics();

		MonoSingleton<RenderOrderManager>.GetInstance.Init();

		mUI.SetAutoBtn(available : true, on : mUI.lastAutoActive, changable : true);
		mUI.InitTimer(StageBaseInfo.GetInstance.GetBattleTime(mStageID));

		mUI.DropLoading();

		if (MonoSingleton<PopupGenerator>.HasInstance)
        {
			MonoSingleton<PopupGenerator>.GetInstance.DropUiLoading();
        }

		bm.PlayerTeam.SetPhase(mPlayerPhase, mEnemyPhase, false);
		bm.EnemyTeam.SetPhase(mEnemyPhase, mEnemyPhase, true);

		var im = InvasionManager.GetInstance;

		// Applies carried-over state. With MaxHp 1000 and hpRate 0.6, HP is lowered by 400. The
		// ultimate's timer is set to the same fraction of its onTimer length, so a length of 10
		// and an mpRate of 0.5 give 5.
		bm.PlayerTeam.Formation.ForEach(hero => { // 내 팀 체력 셋팅
			var remain = im.GetRemainInfo(hero.heroInfo.heroId);
			
			hero.Stat.Hp.Change(-hero.Stat.MaxHp.Value() * (1.0f - remain.hpRate));

			var skill = hero.Skills.Items.Find(s => s.Data.SkillType == BattleCharacterSM.State.UltimateSkill);
			if(skill != null){
				skill.TimerTick = skill.Data.Trigger.Condition.onTimer.Length * remain.mpRate;
			}
		});

		// Enemies are matched to the invader slot's heroes by hero id. A slot hero with no match
		// in the formation is skipped.
		im.invaderList[slotIndex].heros.ForEach(hero => { // 적팀 체력 셋팅
			var character = bm.EnemyTeam.Formation.Find(h => h.heroInfo.heroId == hero.baseHeroInfo.heroId);

			if(character != null){
				character.Stat.Hp.Change(-character.Stat.MaxHp.Value() * (1.0f - hero.remaininfo.hpRate));
				var skill = character.Skills.Items.Find(s => s.Data.SkillType == BattleCharacterSM.State.UltimateSkill);
				if(skill != null){
					skill.TimerTick = skill.Data.Trigger.Condition.onTimer.Length * hero.remaininfo.mpRate;
				}
			}
		});

		MonoSingleton<RenderOrderManager>.GetInstance.Add(bm.PlayerTeam);
		MonoSingleton<RenderOrderManager>.GetInstance.Add(bm.EnemyTeam);

		if(bm.GetLoadType == BattleDataLoaderFactory.LoaderType.fromOutGame)
			GoogleAnalyticsLog.GetInstance.StartStage(mStageID); //GA出力

		// StartPhase_Enter waits for this flag to be cleared before continuing.
		MonoSingletonBreakable<CameraContainer>.GetInstance.opening = true;
	}

	
	/// <summary>
	/// The enemy arrangement is started without waiting while the player's is awaited, so both
	/// sides move in together. Entry effects play only for a side whose phase flag is set, and that
	/// flag is then cleared. The opening effect plays only in the first enemy phase.
	/// </summary>
	IEnumerator StartPhase_Enter()
	{
		mUI.InitBattleUI(bm.PlayerTeam.Formation, bm.EnemyTeam.Formation);

		bm.EnemyTeam.gameObject.SetActive(true);
		bm.PlayerTeam.OnBattleReady();
		bm.EnemyTeam.OnBattleReady();

		bm.StartPhaseUpdator();

		StartCoroutine(mUI.OnPhaseStart(mPlayerPhase, mEnemyPhase));

		StartCoroutine(ReArangeForAppear(false));

		// 敵味方同時に開始しないといけないので まず敵を配置することで同時に開始することを実現(arrange the enemy first to realize simultaneously start)
		yield return StartCoroutine(ReArangeForAppear(true));

		while(MonoSingletonBreakable<CameraContainer>.GetInstance.opening)
			yield return null;

		MonoSingletonBreakable<CameraContainer>.GetInstance.idle = true;

		if (mEnemyPhase == 0)
			StartCoroutine(mUI.Opening(1.0f));

		if (mPlayerPhaseChanged)//味方のフェーズが切り替わったら(if phase changed)
		{
			yield return StartCoroutine(bm.PlayerTeam.OnBattleEnter());
			mPlayerPhaseChanged = false;
		}

		if (mEnemyPhaseChanged)//敵のフェーズが切り替わったら(if phase changed)
		{
			yield return StartCoroutine(bm.EnemyTeam.OnBattleEnter());
			mEnemyPhaseChanged = false;
		}

		ChangeState(BattleState.UnderBattle);
	}
	
	void UnderBattle_Enter()
	{
		//バトルスタート
		bm.PlayerTeam.OnBattleStart();
		bm.EnemyTeam.OnBattleStart();

		btsm.ResumeBattleTime();
	}

	/// <summary>
	/// The time limit is checked first and returns, so a timeout takes precedence over any deaths
	/// in the same frame. A wiped team ends the battle only once it is not casting an ultimate.
	/// </summary>
	void UnderBattle_Update()
	{		
		if (LimitTime > 0.0f && btsm.BattleElapsedTime > LimitTime) {
			ChangeState(BattleState.ForceEnd);
			return;
		}
		if (!bm.PlayerTeam.InUsingUltimateSkill && bm.PlayerTeam.IsAllDead)
		{
			ChangeState(BattleState.EndBattle);
		}
		if (!bm.EnemyTeam.InUsingUltimateSkill && bm.EnemyTeam.IsAllDead)
		{
			ChangeState(BattleState.EndBattle);
		}
	}

	/// <summary>
	/// Paired with the resume in UnderBattle_Enter, so the battle timer runs only while in this
	/// state.
	/// </summary>
	void UnderBattle_Finally()
	{
		//バトルストップ
		btsm.PauseBattleTime();
	}
	
	/// <summary>
	/// Reached by GiveUp or by the time limit, and the work after the ending animation runs only
	/// for the fromOutGame load type. A surrender reports a loss and returns straight to the UI
	/// root with no result screen. A timeout clears the invader slot, zeroes the player heroes'
	/// remaining HP and MP, and reports a win with timeout set.
	/// </summary>
	IEnumerator ForceEnd_Enter()
	{
		MonoSingletonBreakable<CameraContainer>.GetInstance.idle = false;

		bm.PlayerTeam.OnBattlePrepareEndPhase();
		bm.EnemyTeam.OnBattlePrepareEndPhase();
		bm.PlayerTeam.OnBattleEndPhase();
		bm.EnemyTeam.OnBattleEndPhase();
		bm.BroadcastClearPhaseEvent(mEnemyPhase);
		MonoSingleton<BattlePool>.GetInstance.ClearBattleBullet();

		btsm.ResumeScene();

		yield return StartCoroutine(mUI.Ending());

		if (bm.GetLoadType == BattleDataLoaderFactory.LoaderType.fromOutGame)
		{
			if(giveUp){
				
				bm.BroadcastEndBattleEvent(mEnemyPhase, win: false, timeout: false);

				MonoSingleton<RenderOrderManager>.GetInstance.Init();
				MonoSingletonBreakable<BattleBackground>.GetInstance.BackgroundOn(false);
				bm.Loader.OnEndBattle(bm);

				mUI.gameObject.SetActive(false);

				System.GC.Collect();
				
				RootContainer.GetInstance.ViewBattleRoot(false);
				RootContainer.GetInstance.ViewUIRoot(true);
			}else{
				var im = InvasionManager.GetInstance;

				im.ClearInvaderSlot(this.slotIndex);

				bm.PlayerTeam.Formation.ForEach(hero => { // 내 팀 체력 셋팅
					im.SetRemainInfo(hero.Id, 0, 0);
				});

				LitJson.JsonData data = new LitJson.JsonData();
				// Result code 2, separate from the 1 and 0 written by EndBattle_Enter.
				data["battle_result"] = 2;

				bm.BroadcastEndBattleEvent(mEnemyPhase, win: true, timeout: true);

				yield return StartCoroutine(mUI.ShowResult(data, () => 
				{
					MonoSingleton<RenderOrderManager>.GetInstance.Init();
					MonoSingletonBreakable<BattleBackground>.GetInstance.BackgroundOn(false);
					bm.PlayerTeam.OnBattleEnd();
					bm.EnemyTeam.OnBattleEnd();
					bm.Loader.OnEndBattle(bm);
					mUI.gameObject.SetActive(false);
				}));
			}
		}
	}
	
	/// <summary>
	/// Player members receive OnInvasionBattleEndPhase instead of the team-wide OnBattleEndPhase
	/// used for the enemy.
	/// </summary>
	IEnumerator EndBattle_Enter()
	{
		MonoSingletonBreakable<CameraContainer>.GetInstance.idle = false;

		bm.PlayerTeam.OnBattlePrepareEndPhase();
		bm.EnemyTeam.OnBattlePrepareEndPhase();

		bm.PlayerTeam.Members.ForEach(member => member.OnInvasionBattleEndPhase());
		bm.EnemyTeam.OnBattleEndPhase();
		bm.BroadcastClearPhaseEvent(mEnemyPhase);

		MonoSingleton<BattlePool>.GetInstance.ClearBattleBullet();

		btsm.ResumeScene();

		yield return StartCoroutine(mUI.Ending());

		if (bm.GetLoadType == BattleDataLoaderFactory.LoaderType.fromOutGame)
		{
			LitJson.JsonData data = new LitJson.JsonData();
			data["battle_result"] = IsPlayerTeamWin ? 1 : 0;

			var im = InvasionManager.GetInstance;
			var invaderSlot = im.invaderList[slotIndex];

			LitJson.JsonData remainHeroesData = new LitJson.JsonData();

			// On a win, each player hero's remaining HP ratio and ultimate progress are stored, so
			// HP 300 of 1000 with a timer of 4 of 10 stores 0.3 and 0.4. Dead heroes store zeros.
			// The report reads the stored values back as HP_10000 and MP_10000.
			if(IsPlayerTeamWin)
			{
				bm.PlayerTeam.Formation.ForEach(hero => { //내팀이 승리시에 내팀 체력 셋팅
					LitJson.JsonData d = new LitJson.JsonData();
					d["base"] = hero.heroInfo.heroId;

					// Negative HP is clamped to zero so an overkilled hero takes the dead path.
					float hp = hero.Stat.Hp.Value() < 0 ? 0 : hero.Stat.Hp.Value();
					if(hp > 0){
						var skill = hero.Skills.Items.Find(s => s.Data.SkillType == BattleCharacterSM.State.UltimateSkill);
						if(skill != null){
							var remainMp = skill.TimerTick / skill.Data.Trigger.Condition.onTimer.Length;
							im.SetRemainInfo(hero.Id, hp/hero.Stat.MaxHp.Value(), remainMp);
						}else{
							im.SetRemainInfo(hero.Id, hp/hero.Stat.MaxHp.Value(), 0);
						}
					}else{
						im.SetRemainInfo(hero.Id, 0, 0);
					}

					d["remain_hp"] = im.GetRemainInfo(hero.Id).HP_10000;
					d["remain_mp"] = im.GetRemainInfo(hero.Id).MP_10000;

					remainHeroesData.Add(d);
				}); // 게임클리어 후 내팀 체력 셋팅

				data["player_remain_info"] = remainHeroesData; // 게임클리어 후 내팀 체력셋팅

				bm.BroadcastEndBattleEvent(mEnemyPhase, win: true, timeout: false);
			}
			else // 적팀이 승리시에 적팀 체력 셋팅
			{
				// On a loss, all player heroes are zeroed. Each enemy's remaining HP and MP ratios
				// are written to the invader slot by hero id, so the next fight against this slot
				// starts from them.
				bm.PlayerTeam.Formation.ForEach(hero => { // 내팀 체력 셋팅
					im.SetRemainInfo(hero.Id, 0, 0);
				});

				bm.EnemyTeam.Formation.ForEach(hero => { //적팀 체력 셋팅
					LitJson.JsonData d = new LitJson.JsonData();
					d["base"] = hero.heroInfo.heroId;
					
					float remainHp = 0f, remainMp = 0f;
					
					float hp = hero.Stat.Hp.Value() < 0 ? 0 : hero.Stat.Hp.Value();
					if(hp > 0)
					{
						remainHp = hp/hero.Stat.MaxHp.Value();

						var skill = hero.Skills.Items.Find(s => s.Data.SkillType == BattleCharacterSM.State.UltimateSkill);
						if(skill != null){
							remainMp = skill.TimerTick / skill.Data.Trigger.Condition.onTimer.Length;
						}
					}

					//hp set
					invaderSlot.RemainHeroInfo(hero.heroInfo.heroId, remainHp, remainMp);

					d["remain_hp"] = InvasionManager.RemainInfo.ConvertToTenthousand(remainHp);
					d["remain_mp"] = InvasionManager.RemainInfo.ConvertToTenthousand(remainMp);
					
					remainHeroesData.Add(d);
				});

				data["enemy_remain_info"] = remainHeroesData; // 적팀 체력 셋팅

				bm.BroadcastEndBattleEvent(mEnemyPhase, win: false, timeout: false);
			}

			// The callback tears the battle down after the result screen. Unlike the timeout path,
			// it also stops the phase updater.
			yield return StartCoroutine(mUI.ShowResult(data, () =>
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

	#endregion
}
