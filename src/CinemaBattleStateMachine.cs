/*
 * Runs one stage's battle as a state machine over BattleState, optionally wrapped in a scripted
 * cinematic before and after the fight. Initialize reads the stage's time limit, win type and
 * survivor quota, starts the background and music, and enters the cinematic path when the stage
 * has Events or the plain wave battle otherwise. The cinematic path loads a one-phase cast and
 * plays timed events on its own clock, cinematicElapse; an event can start a scripted fight (the
 * MidCinema states), a normal wave battle or the end. The wave battle loops StartPhase,
 * UnderBattle and PhaseEnd, then WinPhase or LosePhase advance mEnemyPhase or mPlayerPhase, with
 * each new enemy wave placed 1280 units further right. Fights finish in EndBattle or ForceEnd,
 * where giveUp picks the reported result, or carry on into the Suffix states when
 * AfterBattleEvents exist.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MonsterLove.StateMachine;
using System;
using TELRIVIO;
using LitJson;

/// <summary>
/// State handlers are found by name: each BattleState member X is served by methods named X_Enter,
/// X_Update and X_Finally below, bound by the Initialize&lt;BattleState&gt;() call in Initialize.
/// An Enter that returns IEnumerator runs as a coroutine, so the state can wait across frames
/// before it changes state itself.
/// </summary>
public class CinemaBattleStateMachine : BattleStateInterface
{
	/// <summary>
	/// Three groups: PreCinema and MidCinema states for the opening cinematic and its scripted
	/// fight, Suffix states for the closing cinematic, and the rest for the wave battle and its
	/// endings. BattleFinished treats EndBattle and ForceEnd as the finished states.
	/// </summary>
	public enum BattleState
	{
		PreCinemaPrepare,
		PreCinemaLoading,
		PreUnderCinama,
		MidCinemaUnderBattle,
		MidCinemaEndBattle,
		SuffixCinemaFromMid,
		SuffixCinemaPrepare,
		SuffixCinemaLoading,
		SuffixUnderCinema,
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
	/// Decides the win rule: Defeat needs every enemy in the current formation dead or a corpse
	/// plus the survivor quota, while Survive needs only the quota, so a timeout can still count as
	/// a win (see IsForceEndWin).
	/// </summary>
	public enum BattleType
	{
		Defeat,
		Survive,
	}
	
	/// <summary>
	/// World-space x distance between consecutive enemy waves: enemy slots, player slots and the
	/// camera target all shift by this amount per enemy phase, e.g. the third wave (phase 2) sits
	/// at +2560.
	/// </summary>
	const float cameraMoveLimit = 1280;

    /// <summary>
    /// Ten slot fractions indexed by formation position; x is scaled by 540 and y by 720 in
    /// GetFormationPositionByIndex, so slot 0 maps to x ±189, y 129.6. There is no eleventh entry,
    /// so a formation index of 10 or more fails on lookup.
    /// </summary>
    private List<Vector2> FormationKeys = new List<Vector2> 
	{ 
		new Vector2(0.350f, 0.18f), 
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
	
	[SerializeField]
	private BattleCharacter CharacterPrefab;
	
	/// <summary>
	/// Single-phase casts built from CinemaData.Players and CinemaData.Enemys for the opening and
	/// closing cinematics; the wave battle uses mPlayerData and mEnemyData instead.
	/// </summary>
	private List<List<CommonHeroInfo>> cinemaPlayerData;
	private List<List<CommonHeroInfo>> cinemaEnemyData;
	private CinemaBattleUI mUI;
	[SerializeField]
	private string mStageID;
	[SerializeField]
	private bool mPlayerPhaseChanged;
	[SerializeField]
	private bool mEnemyPhaseChanged;
	[SerializeField]
	private float LimitTime;
	[SerializeField]
	private BattleType battleType;
	[SerializeField]
	private int requireSurvivor;
	[SerializeField]
	private bool autoBattleEnable;
	[SerializeField]
	private bool giveUp;
	[SerializeField]
	private bool bgLoaded;
	
	/// <summary>
	/// Cinematic script for the stage; its Events, AfterBattleEvents, BattleEvents, cast lists and
	/// position tables drive every cinematic state.
	/// </summary>
	private CinematicData CinemaData;
	private JsonData mExtraData;
	/// <summary>
	/// True while a PlayEvent dialogue is open; it stops cinematicElapse from advancing.
	/// </summary>
	private bool cinematicDialogue;
	/// <summary>
	/// Cinematic clock: advanced by the PreUnderCinama and SuffixUnderCinema update handlers with
	/// the time-scale manager's deltaTime, reset to 0 whenever a new set of events starts, and read
	/// by WaitForCinematicSeconds and MoveCharacter.
	/// </summary>
	private float cinematicElapse;
	private List<string> playedEvents;
	/// <summary>
	/// Objects made by PlayBattleEvents during a scripted fight, keyed by ObjName; emptied by
	/// GiveUp, MidCinemaEndBattle_Enter and the closing-cinematic states.
	/// </summary>
	private Dictionary<string, GameObject> cinemaBattleObjPool = new Dictionary<string, GameObject>();
	/// <summary>
	/// Objects made by PlayEvent's Instantiate and InstantiateUI actions, keyed by ObjName; emptied
	/// when a StartCinematicBattle event fires.
	/// </summary>
	private Dictionary<string, GameObject> cinemaObjPool = new Dictionary<string, GameObject>();
	
	public CinemaBattleStateMachine()
	{

	}
	
	#region BattleInterface
	
	/// <summary>
	/// Entry point. Reads the stage's limits and win type, starts the background load and music,
	/// then enters PreCinemaPrepare when the stage has cinematic Events, or Prepare otherwise.
	/// Enum.Parse throws if the stage data names no BattleType or BGAssets member.
	/// </summary>
	public override void Initialize(string stageID, List<List<CommonHeroInfo>> playerData, List<List<CommonHeroInfo>> enemyData, BattleUIInterface ui, JsonData extraData)
	{
		MonoSingleton<RenderOrderManager>.GetInstance.Init();
		// Empty waves are dropped first, so mPlayerData.Count and mEnemyData.Count equal the real
		// wave counts that LosePhase_Enter and WinPhase_Enter compare against.
		playerData.RemoveAll(phase => phase.Count == 0);
		enemyData.RemoveAll(phase => phase.Count == 0);
		mStageID = stageID;
		mPlayerData = playerData;
		mEnemyData = enemyData;
		mExtraData = extraData;
		mUI = ui.GetComponent<CinemaBattleUI>();
		mUI.gameObject.SetActive(true);
		mPlayerPhase = 0;
		mEnemyPhase = 0;
		// Both flags start true so the first StartPhase plays both sides' entrances.
		mPlayerPhaseChanged = true;
		mEnemyPhaseChanged = true;
        
		// The state machine has to be set up before the ChangeStateFromBM calls at the end of this
		// method.
		Initialize<BattleState>();
		mUI.Initialize(mStageID, mPlayerData, mEnemyData, this, extraData);
		//---
		LimitTime = StageBaseInfo.GetInstance.GetBattleTime(mStageID);
		battleType = (BattleType)Enum.Parse(typeof(BattleType), StageBaseInfo.GetInstance.GetBattleTimeCondition(mStageID));
		requireSurvivor = StageBaseInfo.GetInstance.GetBattleSurvivorCondition(mStageID);
		autoBattleEnable = MonoSingletonWithCreate<PlayRecords>.GetInstance.GetStageClearCount(mStageID) > 0;
		giveUp = false;
		bgLoaded = false;
		BattleBackground.BGAssets bgAsset = (BattleBackground.BGAssets)Enum.Parse(typeof(BattleBackground.BGAssets), StageBaseInfo.GetInstance.GetBackGroundAssetName(mStageID));
		MonoSingletonBreakable<BattleBackground>.GetInstance.bgName = bgAsset;
		// The background keeps loading in the background; only the cinematic loading states block
		// on bgLoaded.
		MonoSingletonBreakable<BattleBackground>.GetInstance.SetBackground(() => 
		{
			bgLoaded = true;
		});
		// Any background other than ocean or volcano falls back to the forest track.
		switch(bgAsset)
		{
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
		
		CinemaData = CinematicInfo.GetInstance.GetData(mStageID);
		// A stage with no Events list skips every cinematic state and goes straight to the wave
		// battle.
		if(CinemaData.Events != null)
			ChangeStateFromBM(BattleState.PreCinemaPrepare);
		else
			ChangeStateFromBM(BattleState.Prepare);
	}
	
	/// <summary>
	/// The survivor check passes when requireSurvivor is 0 or at least that many players are alive;
	/// requireSurvivor 3 with 2 alive fails. For Defeat it then scans every enemy formation member
	/// and needs each one in Dead or Corpse.
	/// </summary>
	private bool IsPlayerTeamWin
	{
		get
		{
			var survivorCheck = requireSurvivor == 0 || !(bm.PlayerTeam.AliveMemberCount < requireSurvivor);
			switch (battleType)
			{
			case BattleType.Defeat:
				bool allDead = true;
				bm.EnemyTeam.Formation.ForEach(bc => {
					if (!bc.sm.IsStateOf(BattleCharacterSM.State.Dead) && !bc.sm.IsStateOf(BattleCharacterSM.State.Corpse))
					{
						allDead = false;
					}
				});
				return allDead && survivorCheck;
			case BattleType.Survive:
				return survivorCheck;
			default:
				return false;
			}
		}
	}
	
	/// <summary>
	/// Result when the fight is cut short: a Defeat stage can never be won this way, and a Survive
	/// stage is won when the survivor check still holds.
	/// </summary>
	private bool IsForceEndWin
	{
		get
		{
			switch (battleType)
			{
			case BattleType.Defeat:
				return false;
			case BattleType.Survive:
				return requireSurvivor == 0 || !(bm.PlayerTeam.AliveMemberCount < requireSurvivor);
			default:
				return false;
			}
		}
	}
	
	/// <summary>
	/// Marks the run as given up so ForceEnd_Enter shows a loss, clears the scripted-fight UI
	/// objects, and jumps straight to ForceEnd from whatever state is active.
	/// </summary>
	public override void GiveUp()
	{
		giveUp = true;
		MonoSingletonBreakable<CameraContainer>.GetInstance.idle = false;
		StartCoroutine(mUI.Ending(1f));
		// Keys are copied to a list first because removing from a Dictionary while enumerating its
		// Keys throws; the Clear afterwards leaves the pool empty either way.
		var temp = cinemaBattleObjPool.Keys.ToList();
		for(int i=0; i<temp.Count; ++i)
		{
			var go = cinemaBattleObjPool[temp[i]];
			cinemaBattleObjPool.Remove(temp[i]);
			GameObject.DestroyImmediate(go);
		}
		cinemaBattleObjPool.Clear();
		ChangeStateFromBM(BattleState.ForceEnd);
	}
	
	public override string GetStageId()
	{
		return mStageID;
	}
	
	/// <summary>
	/// ForceEnd can still lead on to SuffixCinemaPrepare when AfterBattleEvents exist, after which
	/// this returns false again.
	/// </summary>
	public override bool BattleFinished()
	{
		return IsStateOf(BattleState.EndBattle) || IsStateOf(BattleState.ForceEnd);
	}
	
	/// <summary>
	/// True only in the two states where a fight is running.
	/// </summary>
	public override bool UnderBattle()
	{
		return IsStateOf(BattleState.MidCinemaUnderBattle) || IsStateOf(BattleState.UnderBattle);
	}
	
	#endregion
	
	#region Helper
	
	/// <summary>
	/// The default Overwrite transition replaces the current state even while its Enter coroutine
	/// is still running.
	/// </summary>
	public void ChangeStateFromBM(BattleState state, StateTransition st = StateTransition.Overwrite)
	{
		ChangeState(state, st);
	}
	
	/// <summary>
	/// Returns false before any state is set, because unboxing a null state to the enum would
	/// throw.
	/// </summary>
	public bool IsStateOf(BattleState state)
	{
		if(GetState() == null)
			return false;
		return (BattleState)GetState() == state;
	}
	
	/// <summary>
	/// Does work only for the player side. It sends each player member toward its slot, then waits
	/// until every member has left NextPhase at least once; finMember latches each member, so one
	/// that goes back into NextPhase still counts. From the second enemy wave on, the same loop
	/// also pans the camera to x = 1280 × mEnemyPhase and waits for both to finish.
	/// </summary>
	private IEnumerator ReArangeForAppear(bool player)
	{
		if (player)
		{
			InitPos(player);
			var team = player ? bm.PlayerTeam : bm.EnemyTeam;
			// 每个角色设定 formationPosition
			for (int i = 0; i < team.Formation.Count; ++i)
			{
				team.Formation[i].sm.SetFormationPosition(GetFormationPositionByIndex(i, player));
			}
			team.OnBattleNextPhase();
			// A new BitArray is all false, so the count starts at 0 and an empty formation skips
			// the wait.
			var finMember = new BitArray(team.Formation.Count);
			var findMemberCount = finMember.OfType<bool>().Count(p => p);
			if (mEnemyPhase == 0)
			{
				//已经到达目标的角色各自开始idle
				while (findMemberCount < team.Formation.Count)
				{
					for (int i = 0; i < team.Formation.Count; ++i)
					{
						if (!team.Formation[i].sm.IsStateOf(BattleCharacterSM.State.NextPhase))
						{
							finMember[i] = true;
						}
					}
					yield return null;
					findMemberCount = finMember.OfType<bool>().Count(p => p);
				}
			}
			else
			{
				//摄像机向前移动，同时等待角色跑至目标地点
				var camera = MonoSingletonBreakable<CameraContainer>.GetInstance.mainCamera;
				// Camera target for the current wave: with mEnemyPhase 2 the target x is 2560,
				// keeping the camera's current y.
				var camLimitPos = new Vector3(cameraMoveLimit * mEnemyPhase, camera.transform.position.y, 0f);
				var camMoveFinished = false;
				while (findMemberCount < team.Formation.Count || !camMoveFinished)
				{
					for (int i = 0; i < team.Formation.Count; ++i)
					{
						if (!team.Formation[i].sm.IsStateOf(BattleCharacterSM.State.NextPhase))
						{
							finMember[i] = true;
						}
					}
					// The step per frame is half of cameraMoveLimit per fixed-step second, e.g.
					// 0.02 × 640 = 12.8 units with a 0.02 fixed step, so a 1280 pan takes about
					// 100 frames.
					var speed = Time.fixedDeltaTime * cameraMoveLimit * 0.5f;
					MonoSingletonBreakable<CameraContainer>.GetInstance.MoveFoward(camLimitPos, speed);
					// The pan counts as finished once one more step would reach the target.
					camMoveFinished = camera.transform.localPosition.x + speed >= camLimitPos.x;
					yield return null;
					findMemberCount = finMember.OfType<bool>().Count(p => p);
				}
			}
		}
	}
	
	/// <summary>
	/// Places one side at the start of a wave. Players are placed only while mEnemyPhase is 0: at
	/// player phase 0 they start off-screen left at their slot height, and at later player phases
	/// they stay where they are. Enemies always go to their slot for the current enemy phase.
	/// Disabled characters are skipped.
	/// </summary>
	private void InitPos(bool Player)
	{
		if(mEnemyPhase != 0 && Player)
			return;
		var team = Player ? bm.PlayerTeam.Formation : bm.EnemyTeam.Formation;
		var phase = Player ? mPlayerPhase : mEnemyPhase;
		for (int i = 0; i < team.Count; ++i)
		{
			if(!team[i].enabled)
				continue;
			var p = team[i].transform.position;
			if (phase == 0 || !Player)
			{
				// With appear 0 the slot offset is the side's own phase × 1280.
				p = GetFormationPositionByIndex(i, 0, Player);
			}
			if(phase == 0 && Player)
			{
				// Keeps y from the slot, replaces x with the staggered start position, and resets
				// rotation to zero.
				p = GetPhaseStartPositionByIndex(i, Player, p);
				team[i].transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
			}
			team[i].transform.position = p;
		}
	}
	
	/// <summary>
	/// Staggered start x outside the view: players at -940 minus 128 per index, enemies at 940 plus
	/// 128 per index, so index 2 gives -1196 or 1196. y and z are taken from p.
	/// </summary>
	private Vector3 GetPhaseStartPositionByIndex(int idx, bool Player, Vector3 p)
	{
		var team = Player ? bm.PlayerTeam.Formation : bm.EnemyTeam.Formation;
		if (Player)
			return new Vector3((-940) + idx * -128, p.y, p.z);
		else
			return new Vector3((940) + idx * 128, p.y, p.z);
	}
	
	/// <summary>
	/// Slot position used by ReArangeForAppear: x = ∓540 × key.x and y = 720 × key.y, shifted by
	/// 1280 per phase, with players shifted by mEnemyPhase and enemies by mPlayerPhase. Player slot
	/// 0 in enemy wave 1 gives x = -189 + 1280 = 1091, y = 129.6.
	/// </summary>
	private Vector3 GetFormationPositionByIndex(int idx, bool player)
	{
		float wMapHalf = 540;
		float hMapHalf = 720;
		float leftX = -wMapHalf * FormationKeys[idx].x;
        float rightX = wMapHalf * FormationKeys[idx].x;
        Vector3 bcPosition = Vector3.zero;
        if (player)
        {
            bcPosition = new Vector3(-wMapHalf * FormationKeys[idx].x + mEnemyPhase * cameraMoveLimit, hMapHalf * FormationKeys[idx].y, 0.0f);
        }
        else
        {
            bcPosition = new Vector3(wMapHalf * FormationKeys[idx].x + mPlayerPhase * cameraMoveLimit, hMapHalf * FormationKeys[idx].y, 0.0f);
        }
        return bcPosition;
	}
	
	/// <summary>
	/// Slot position with the offset taken from the side's own phase plus appear, (phase + appear)
	/// × 1280. Enemy slot 1 at mEnemyPhase 0 with appear 1 gives x = 270 + 1280 = 1550, y = 79.2.
	/// </summary>
	public Vector3 GetFormationPositionByIndex(int idx, int appear, bool Player)
	{
		float wMapHalf = 540;
		float hMapHalf = 720;
		//slot
		float leftX = -wMapHalf * FormationKeys[idx].x;
        float rightX = wMapHalf * FormationKeys[idx].x;
        //off set
		var phase = Player?mPlayerPhase:mEnemyPhase;
        float offset = (phase + appear) * cameraMoveLimit;
		//position
        Vector3 bcPosition = Vector3.zero;
		if (Player)
		{
			bcPosition = new Vector3(-wMapHalf * FormationKeys[idx].x + offset, hMapHalf * FormationKeys[idx].y, 0.0f);
		}
		else
		{
			bcPosition = new Vector3(wMapHalf * FormationKeys[idx].x + offset, hMapHalf * FormationKeys[idx].y, 0.0f);
		}
        return bcPosition;
	}
	
	#endregion
	
	#region PreCinema
	
	
	/// <summary>
	/// Rebuilds both teams from scratch, loads hero data for the cinematic cast, and moves to
	/// PreCinemaLoading once every load has reported back. The cast is one phase per side, taken in
	/// order from CinemaData.Players and CinemaData.Enemys.
	/// </summary>
	private IEnumerator PreCinemaPrepare_Enter()
	{
		mUI.ShowLoading();
		// Any existing team objects are destroyed so a repeat entry does not leave stale teams
		// behind.
		if(bm.PlayerTeam != null)
			Destroy(bm.PlayerTeam.gameObject);
		if(bm.EnemyTeam != null)
			Destroy(bm.EnemyTeam.gameObject);
		var team = new GameObject("PlayerTeam");
		team.AddComponent<BattleTeam>();
		bm.PlayerTeam = team.GetComponent<BattleTeam>();
		bm.PlayerTeam.transform.SetParent(transform);
		bm.PlayerTeam.LeftSide = true;
		team = new GameObject("EnemyTeam");
		team.AddComponent<BattleTeam>();
		bm.EnemyTeam = team.GetComponent<BattleTeam>();
		bm.EnemyTeam.transform.SetParent(transform);
		bm.EnemyTeam.LeftSide = false;
		// Each team is linked to the other through Against.
		bm.EnemyTeam.Against = bm.PlayerTeam;
		bm.PlayerTeam.Against = bm.EnemyTeam;
		cinemaPlayerData = new List<List<CommonHeroInfo>>();
        cinemaPlayerData.Add(new List<CommonHeroInfo>());
		for(int i=0; i<CinemaData.Players.Count; ++i)
		{
			cinemaPlayerData[0].Add(CinemaData.Players[i].MakeCommonHeroInfo());
		}
		cinemaEnemyData = new List<List<CommonHeroInfo>>();
        cinemaEnemyData.Add(new List<CommonHeroInfo>());
		for(int i=0; i<CinemaData.Enemys.Count; ++i)
		{
			cinemaEnemyData[0].Add(CinemaData.Enemys[i].MakeCommonHeroInfo());
		}
		mUI.Initialize(mStageID, cinemaPlayerData, cinemaEnemyData, this, mExtraData);
		// A HashSet, so a hero that appears several times or on both sides is requested only once.
		var ids = new HashSet<int>();
        cinemaPlayerData.ForEach(phase =>
		{
			phase.ForEach(obj => { ids.Add(obj.heroId); });
		});
        cinemaEnemyData.ForEach(phase =>
        {
            phase.ForEach(obj => { ids.Add(obj.heroId); });
        });
		// Loads start from a copy because the callbacks remove ids from the live set. The wait
		// below ends only when that set is empty, so a load that never calls back keeps the state
		// here.
		var temp = new HashSet<int>(ids);
		for(int i=0; i<temp.Count; ++i)
		{
			bm.Loader.LoadData(this, temp.ElementAt(i), id =>
			{
				ids.Remove(id);
			});
		}
		while (ids.Count > 0) { yield return null; } // 等Loader读取资料
		
		ChangeStateFromBM(BattleState.PreCinemaLoading);
	}
	
	/// <summary>
	/// Starts the asset-bundle load and creates every character, passing j as the slot index and i
	/// as the phase index; PreCinemaLoading_Update polls for completion.
	/// </summary>
	private void PreCinemaLoading_Enter()
	{
		mUI.ImmediateFadeIn();
		MonoSingletonWithCreate<CinematicAssetLoader>.GetInstance.LoadObjs(CinemaData.AssetBundles);
		bm.LoadingStartTime = Time.realtimeSinceStartup;
		for (int i = 0; i < cinemaPlayerData.Count; i++)
		{
			for (int j = 0; j < cinemaPlayerData[i].Count; j++)
			{
				var o = cinemaPlayerData[i][j];
				CreateCharacter(o, bm.Loader.GetData(o.heroId), true, j, i, CharacterPrefab);
			}
		}
		for (int i = 0; i < cinemaEnemyData.Count; i++)
		{
			for (int j = 0; j < cinemaEnemyData[i].Count; j++)
			{
				var o = cinemaEnemyData[i][j];
				CreateCharacter(o, bm.Loader.GetData(o.heroId), false, j, i, CharacterPrefab);
			}
		}
	}
	
	/// <summary>
	/// Moves on only when both teams, the cinematic assets and the background have all finished
	/// loading.
	/// </summary>
	private void PreCinemaLoading_Update()
	{
		if (bm.PlayerTeam.LoadFinished &&
			bm.EnemyTeam.LoadFinished && 
			MonoSingletonWithCreate<CinematicAssetLoader>.GetInstance.loadFinished &&
			bgLoaded)
		{
			if (MonoSingleton<PopupGenerator>.HasInstance)
			{
				MonoSingleton<PopupGenerator>.GetInstance.DropUiLoading();
			}
			MonoSingletonBreakable<BattleBackground>.GetInstance.BackgroundOn(true);
			ChangeState(BattleState.PreUnderCinama);
		}
	}
	
	/// <summary>
	/// Runs on leaving PreCinemaLoading, so the cinematic set is built just before PreUnderCinama
	/// starts: the optional Under and Above prefabs go under the background root, both teams are
	/// set to phase 0, and the cast is placed from the data.
	/// </summary>
	private void PreCinemaLoading_Finally()
	{
		if(CinemaData.Prefabs.Under != null)
		{
			var Under = MonoSingletonWithCreate<CinematicAssetLoader>.GetInstance.GetAsset(CinemaData.Prefabs.Under);
			var goUnder = (GameObject)Instantiate(Under, Vector3.zero, Quaternion.identity);
			goUnder.transform.SetParent(MonoSingletonBreakable<BattleBackground>.GetInstance.bgRoot);
			goUnder.transform.localScale = Vector3.one;
			goUnder.transform.localPosition = Vector3.zero;
			MonoSingleton<RenderOrderManager>.GetInstance.AttachCinematicBG(goUnder.GetComponent<CinematicRenderOrder>(), true);
		}
		
		if(CinemaData.Prefabs.Above != null)
		{
			var Above = MonoSingletonWithCreate<CinematicAssetLoader>.GetInstance.GetAsset(CinemaData.Prefabs.Above);
			var goAbove = (GameObject)Instantiate(Above, Vector3.zero, Quaternion.identity);
			goAbove.transform.SetParent(MonoSingletonBreakable<BattleBackground>.GetInstance.bgRoot);
			goAbove.transform.localScale = Vector3.one;
			goAbove.transform.localPosition = Vector3.zero;
			MonoSingleton<RenderOrderManager>.GetInstance.AttachCinematicBG(goAbove.GetComponent<CinematicRenderOrder>(), false);
		}

		bm.PlayerTeam.SetPhase(0, 0);
		bm.EnemyTeam.SetPhase(0, 0, true);
		
		for(int i=0; i<bm.PlayerTeam.Formation.Count; ++i)
		{
			var bc = bm.PlayerTeam.Formation[i];
			// PlayersPos and EnemysPos are keyed by the formation index as a string ("0", "1", …),
			// so every formation member needs an entry.
			bc.transform.position = new Vector3(CinemaData.PlayersPos[i.ToString()].x,CinemaData.PlayersPos[i.ToString()].y,0);
			// The same Dir gives opposite rotations on each side: "left" turns a player 180° about
			// y but leaves an enemy at 0°.
			bc.transform.localRotation = CinemaData.PlayersPos[i.ToString()].Dir == "left" ? Quaternion.Euler(0f, 180f, 0f) : Quaternion.Euler(0f, 0f, 0f);
		}
		for(int i=0; i<bm.EnemyTeam.Formation.Count; ++i)
		{
			var bc = bm.EnemyTeam.Formation[i];
			bc.transform.position = new Vector3(CinemaData.EnemysPos[i.ToString()].x,CinemaData.EnemysPos[i.ToString()].y,0);
			bc.transform.localRotation = CinemaData.EnemysPos[i.ToString()].Dir == "left" ? Quaternion.Euler(0f, 0f, 0f) : Quaternion.Euler(0f, 180f, 0f);
		}
		
		bm.EnemyTeam.gameObject.SetActive(true);
		MonoSingleton<RenderOrderManager>.GetInstance.InitCinematicMode(bm.PlayerTeam, bm.EnemyTeam, CinemaData);
		mUI.DropLoading();
	}

	/// <summary>
	/// All events start at once. Each waits its own StartDelay on the cinematic clock from this
	/// moment, so delays do not add up: delays of 1 and 3 fire at cinematic seconds 1 and 3.
	/// </summary>
	private void PreUnderCinama_Enter()
	{
		MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.StartBattleTime();
		bm.StartPhaseUpdator();
		cinematicElapse = 0;
		playedEvents = new List<string>();
		for (int i=0; i<CinemaData.Events.Count; ++i)
		{
			StartCoroutine(PlayEvent(CinemaData.Events[i]));
		}
	}
	
	/// <summary>
	/// The clock stands still while a dialogue is open, which holds every pending event delay and
	/// MoveCharacter in place.
	/// </summary>
	private void PreUnderCinama_Update()
	{
		//计时用
		if(!cinematicDialogue)
			cinematicElapse += MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.deltaTime;
	}

	/// <summary>
	/// Starts the scripted fight set up by a StartCinematicBattle event. Both formations become
	/// phase 0 of the trimmed Phases and auto controls are turned off. After the camera opening,
	/// the timer and the entrances, the battle clock starts and every BattleEvents entry is
	/// launched as its own coroutine.
	/// </summary>
	private IEnumerator MidCinemaUnderBattle_Enter()
	{
		//设置一战角色
		bm.PlayerTeam.Formation.Clear();
		// Phases[0] is the first phase that kept any member after the trimming in PlayEvent.
		bm.PlayerTeam.Formation.AddRange(bm.PlayerTeam.Phases[0]);
		bm.PlayerTeam.Members.Clear();
		bm.PlayerTeam.Members.AddRange(bm.PlayerTeam.Phases[0]);
		mUI.SetAutoBtn(false, false, false);
		bm.PlayerTeam.Members.ForEach(bc => {
			bc.gameObject.SetActive(true);
			bc.cv.ChangeAnimation("Idle", false);
		});
		
		bm.EnemyTeam.Formation.Clear();
		bm.EnemyTeam.Formation.AddRange(bm.EnemyTeam.Phases[0]);
		bm.EnemyTeam.Members.Clear();
		bm.EnemyTeam.Members.AddRange(bm.EnemyTeam.Phases[0]);
		bm.EnemyTeam.Members.ForEach(bc => {
			bc.gameObject.SetActive(true);
			bc.cv.ChangeAnimation("Idle", false);
		});
		MonoSingleton<RenderOrderManager>.GetInstance.Init(bm.PlayerTeam, bm.EnemyTeam);
		MonoSingletonBreakable<CameraContainer>.GetInstance.InitCinemaBattle();
		mUI.InitBattleUI(bm.PlayerTeam.Formation, bm.EnemyTeam.Formation);
		bm.EnemyTeam.gameObject.SetActive(true);
		bm.PlayerTeam.OnBattleReady();
		bm.EnemyTeam.OnBattleReady();
		bm.StartPhaseUpdator();
		StartCoroutine(mUI.OnPhaseStart(mPlayerPhase, mEnemyPhase));
		
		// Waits for the camera's opening move to finish before starting the timer and the
		// entrances.
		while(MonoSingletonBreakable<CameraContainer>.GetInstance.opening)
		{
			yield return null;
		}
		
		MonoSingletonBreakable<CameraContainer>.GetInstance.idle = true;
		
		mUI.InitTimer(StageBaseInfo.GetInstance.GetBattleTime(mStageID));
		
		yield return StartCoroutine(mUI.Opening(1f));
		
		//第一波角色入场
		yield return StartCoroutine(bm.PlayerTeam.OnBattleEnter());
		// Entrances play in turn, player first; each flag is cleared once its side has arrived.
		mPlayerPhaseChanged = false;
		yield return StartCoroutine(bm.EnemyTeam.OnBattleEnter());
		mEnemyPhaseChanged = false;
		
		bm.PlayerTeam.OnBattleStart();
		bm.EnemyTeam.OnBattleStart();
		MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.IsCountDown = true;
		MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.StartBattleTime();
		btsm.ResumeBattleTime();
		
		for (int i=0; i<CinemaData.BattleEvents.Count; ++i)
		{
			StartCoroutine(PlayBattleEvents(CinemaData.BattleEvents[i]));
		}
	}
	
	/// <summary>
	/// The time limit is checked first, so a timeout takes precedence over a wipe-out in the same
	/// frame; either side being all dead outside an ultimate skill ends the fight.
	/// </summary>
	private void MidCinemaUnderBattle_Update()
	{
		if(btsm.BattleElapsedTime > LimitTime)
		{
			ChangeState(BattleState.ForceEnd);
			return;
		}
		if (!bm.PlayerTeam.InUsingUltimateSkill && bm.PlayerTeam.IsAllDead)
		{
			ChangeState(BattleState.MidCinemaEndBattle);
		}
		if (!bm.EnemyTeam.InUsingUltimateSkill && bm.EnemyTeam.IsAllDead)
		{
			ChangeState(BattleState.MidCinemaEndBattle);
		}
	}
	
	/// <summary>
	/// Battle time is paused however the fight ends.
	/// </summary>
	private void MidCinemaUnderBattle_Finally()
	{
		btsm.PauseBattleTime();
	}
	
	/// <summary>
	/// Closes the scripted fight: end-phase callbacks for both teams, bullets cleared, scene
	/// resumed and the ending played. An out-of-game run then reports the result from
	/// IsPlayerTeamWin. It moves on to the closing cinematic when AfterBattleEvents exist, or to
	/// ForceEnd otherwise.
	/// </summary>
	private IEnumerator MidCinemaEndBattle_Enter()
	{
		bm.PlayerTeam.OnBattlePrepareEndPhase();
		bm.EnemyTeam.OnBattlePrepareEndPhase();
		bm.PlayerTeam.OnBattleEndPhase( false );
		bm.EnemyTeam.OnBattleEndPhase( false );
		bm.BroadcastClearPhaseEvent( mEnemyPhase );
		MonoSingleton<BattlePool>.GetInstance.ClearBattleBullet();
		btsm.ResumeScene();
		
		yield return StartCoroutine(mUI.Ending(1f));
		
		if (bm.GetLoadType == BattleDataLoaderFactory.LoaderType.fromOutGame)
		{
			if (IsPlayerTeamWin)
			{
				bm.BroadcastEndBattleEvent(mEnemyPhase, true);
			}
			else
			{
				bm.BroadcastEndBattleEvent(mEnemyPhase, false);
			}
		}
		
		var keyCollection = cinemaBattleObjPool.Keys.ToList();
		for(int i=0; i<keyCollection.Count; ++i)
		{
			var go = cinemaBattleObjPool[keyCollection[i]];
			cinemaBattleObjPool.Remove(keyCollection[i]);
			GameObject.DestroyImmediate(go);
		}
		cinemaBattleObjPool.Clear();
		
		if(CinemaData.AfterBattleEvents != null)
		{
			// The cinematic clock restarts so after-battle delays count from here;
			// SuffixCinemaFromMid_Enter resets it again.
			cinematicElapse = 0;
			ChangeStateFromBM(BattleState.SuffixCinemaFromMid);
		}
		else
		{
			ChangeStateFromBM(BattleState.ForceEnd);
		}
	}
	#endregion
	
	#region SuffixCinema
	/// <summary>
	/// Closing cinematic straight after a scripted fight. The current teams and scene are kept and
	/// nothing is reloaded; the after-battle events start on a fresh clock before the state hands
	/// over to SuffixUnderCinema.
	/// </summary>
	private void SuffixCinemaFromMid_Enter()
	{
		MonoSingletonBreakable<CameraContainer>.GetInstance.idle = false;
		var keyCollection = cinemaBattleObjPool.Keys.ToList();
		for(int i=0; i<keyCollection.Count; ++i)
		{
			var go = cinemaBattleObjPool[keyCollection[i]];
			cinemaBattleObjPool.Remove(keyCollection[i]);
			GameObject.DestroyImmediate(go);
		}
		cinemaBattleObjPool.Clear();
		cinematicElapse = 0;
		for (int i=0; i<CinemaData.AfterBattleEvents.Count; ++i)
		{
			StartCoroutine(PlayEvent(CinemaData.AfterBattleEvents[i]));
		}
		ChangeStateFromBM(BattleState.SuffixUnderCinema);
	}
	
	/// <summary>
	/// Closing cinematic after a wave battle, reached from ForceEnd_Enter. It does the same rebuild
	/// and hero-data load as PreCinemaPrepare_Enter with the same cast lists, except that the UI
	/// gets null extra data.
	/// </summary>
	private IEnumerator SuffixCinemaPrepare_Enter()
	{
		mUI.ShowLoading();
		if(bm.PlayerTeam != null)
			Destroy(bm.PlayerTeam.gameObject);
		if(bm.EnemyTeam != null)
			Destroy(bm.EnemyTeam.gameObject);
		var team = new GameObject("PlayerTeam");
		team.AddComponent<BattleTeam>();
		bm.PlayerTeam = team.GetComponent<BattleTeam>();
		bm.PlayerTeam.transform.SetParent(transform);
		bm.PlayerTeam.LeftSide = true;
		team = new GameObject("EnemyTeam");
		team.AddComponent<BattleTeam>();
		bm.EnemyTeam = team.GetComponent<BattleTeam>();
		bm.EnemyTeam.transform.SetParent(transform);
		bm.EnemyTeam.LeftSide = false;
		bm.EnemyTeam.Against = bm.PlayerTeam;
		bm.PlayerTeam.Against = bm.EnemyTeam;
		cinemaPlayerData = new List<List<CommonHeroInfo>>();
        cinemaPlayerData.Add(new List<CommonHeroInfo>());
		for(int i=0; i<CinemaData.Players.Count; ++i)
		{
			cinemaPlayerData[0].Add(CinemaData.Players[i].MakeCommonHeroInfo());
		}
		cinemaEnemyData = new List<List<CommonHeroInfo>>();
        cinemaEnemyData.Add(new List<CommonHeroInfo>());
		for(int i=0; i<CinemaData.Enemys.Count; ++i)
		{
			cinemaEnemyData[0].Add(CinemaData.Enemys[i].MakeCommonHeroInfo());
		}
		mUI.Initialize(mStageID, cinemaPlayerData, cinemaEnemyData, this, null);
		var ids = new HashSet<int>();
        cinemaPlayerData.ForEach(phase =>
		{
			phase.ForEach(obj => { ids.Add(obj.heroId); });
		});
        cinemaEnemyData.ForEach(phase =>
        {
            phase.ForEach(obj => { ids.Add(obj.heroId); });
        });
		var temp = new HashSet<int>(ids);
		for(int i=0; i<temp.Count; ++i)
		{
			bm.Loader.LoadData(this, temp.ElementAt(i), id =>
			{
				ids.Remove(id);
			});
		}
		while (ids.Count > 0) { yield return null; } // 等Loader读取资料
		
		ChangeStateFromBM(BattleState.SuffixCinemaLoading);
	}
	
	/// <summary>
	/// Same as PreCinemaLoading_Enter, for the closing cinematic.
	/// </summary>
	private void SuffixCinemaLoading_Enter()
	{
		mUI.ImmediateFadeIn();
		MonoSingletonWithCreate<CinematicAssetLoader>.GetInstance.LoadObjs(CinemaData.AssetBundles);
		bm.LoadingStartTime = Time.realtimeSinceStartup;
		for (int i = 0; i < cinemaPlayerData.Count; i++)
		{
			for (int j = 0; j < cinemaPlayerData[i].Count; j++)
			{
				var o = cinemaPlayerData[i][j];
				CreateCharacter(o, bm.Loader.GetData(o.heroId), true, j, i, CharacterPrefab);
			}
		}
		for (int i = 0; i < cinemaEnemyData.Count; i++)
		{
			for (int j = 0; j < cinemaEnemyData[i].Count; j++)
			{
				var o = cinemaEnemyData[i][j];
				CreateCharacter(o, bm.Loader.GetData(o.heroId), false, j, i, CharacterPrefab);
			}
		}
	}
	
	/// <summary>
	/// Same four readiness checks as PreCinemaLoading_Update, then on to SuffixUnderCinema.
	/// </summary>
	private void SuffixCinemaLoading_Update()
	{
		if (bm.PlayerTeam.LoadFinished &&
			bm.EnemyTeam.LoadFinished && 
			MonoSingletonWithCreate<CinematicAssetLoader>.GetInstance.loadFinished &&
			bgLoaded)
		{
			if (MonoSingleton<PopupGenerator>.HasInstance)
			{
				MonoSingleton<PopupGenerator>.GetInstance.DropUiLoading();
			}
			MonoSingletonBreakable<BattleBackground>.GetInstance.BackgroundOn(true);
			ChangeState(BattleState.SuffixUnderCinema);
		}
	}
	
	/// <summary>
	/// Builds the set and places the cast as PreCinemaLoading_Finally does, then resets the
	/// cinematic clock and launches every AfterBattleEvents entry.
	/// </summary>
	private void SuffixCinemaLoading_Finally()
	{
		if(CinemaData.Prefabs.Under != null)
		{
			var Under = MonoSingletonWithCreate<CinematicAssetLoader>.GetInstance.GetAsset(CinemaData.Prefabs.Under);
			var goUnder = (GameObject)Instantiate(Under, Vector3.zero, Quaternion.identity);
			goUnder.transform.SetParent(MonoSingletonBreakable<BattleBackground>.GetInstance.bgRoot);
			goUnder.transform.localScale = Vector3.one;
			goUnder.transform.localPosition = Vector3.zero;
			MonoSingleton<RenderOrderManager>.GetInstance.AttachCinematicBG(goUnder.GetComponent<CinematicRenderOrder>(), true);
		}
		
		if(CinemaData.Prefabs.Above != null)
		{
			var Above = MonoSingletonWithCreate<CinematicAssetLoader>.GetInstance.GetAsset(CinemaData.Prefabs.Above);
			var goAbove = (GameObject)Instantiate(Above, Vector3.zero, Quaternion.identity);
			goAbove.transform.SetParent(MonoSingletonBreakable<BattleBackground>.GetInstance.bgRoot);
			goAbove.transform.localScale = Vector3.one;
			goAbove.transform.localPosition = Vector3.zero;
			MonoSingleton<RenderOrderManager>.GetInstance.AttachCinematicBG(goAbove.GetComponent<CinematicRenderOrder>(), false);
		}

		bm.PlayerTeam.SetPhase(0, 0);
		bm.EnemyTeam.SetPhase(0, 0, true);
		
		for(int i=0; i<bm.PlayerTeam.Formation.Count; ++i)
		{
			var bc = bm.PlayerTeam.Formation[i];
			bc.transform.position = new Vector3(CinemaData.PlayersPos[i.ToString()].x,CinemaData.PlayersPos[i.ToString()].y,0);
			bc.transform.localRotation = CinemaData.PlayersPos[i.ToString()].Dir == "left" ? Quaternion.Euler(0f, 180f, 0f) : Quaternion.Euler(0f, 0f, 0f);
		}
		for(int i=0; i<bm.EnemyTeam.Formation.Count; ++i)
		{
			var bc = bm.EnemyTeam.Formation[i];
			bc.transform.position = new Vector3(CinemaData.EnemysPos[i.ToString()].x,CinemaData.EnemysPos[i.ToString()].y,0);
			bc.transform.localRotation = CinemaData.EnemysPos[i.ToString()].Dir == "left" ? Quaternion.Euler(0f, 0f, 0f) : Quaternion.Euler(0f, 180f, 0f);
		}
		
		bm.EnemyTeam.gameObject.SetActive(true);
		MonoSingleton<RenderOrderManager>.GetInstance.InitCinematicMode(bm.PlayerTeam, bm.EnemyTeam, CinemaData);
		mUI.DropLoading();
		cinematicElapse = 0;
		for (int i=0; i<CinemaData.AfterBattleEvents.Count; ++i)
		{
			StartCoroutine(PlayEvent(CinemaData.AfterBattleEvents[i]));
		}
	}
	
	/// <summary>
	/// Restarts battle time and the phase updater for the closing cinematic; its events were
	/// already started by the state that led here.
	/// </summary>
	private void SuffixUnderCinema_Enter()
	{
		MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.StartBattleTime();
		bm.StartPhaseUpdator();
	}
	
	private void SuffixUnderCinema_Update()
	{
		//计时用
		if(!cinematicDialogue)
			cinematicElapse += MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.deltaTime;
	}
	
	/// <summary>
	/// Destroys any UI objects left over from battle events when the closing cinematic ends.
	/// </summary>
	private void SuffixUnderCinema_Finally()
	{
		var keyCollection = cinemaBattleObjPool.Keys.ToList();
		for(int i=0; i<keyCollection.Count; ++i)
		{
			var go = cinemaBattleObjPool[keyCollection[i]];
			cinemaBattleObjPool.Remove(keyCollection[i]);
			GameObject.DestroyImmediate(go);
		}
		cinemaBattleObjPool.Clear();
	}
	
	#endregion
	
	#region Normal Battle
	
	/// <summary>
	/// Ends the battle early: end-phase callbacks run, bullets are cleared and the scene is
	/// resumed, then one of three paths is chosen from giveUp and CinemaData.AfterBattleEvents.
	/// </summary>
	private IEnumerator ForceEnd_Enter()
	{
		MonoSingletonBreakable<CameraContainer>.GetInstance.idle = false;
        mUI.OnPhaseEndWithLose(mEnemyPhase);
		bm.PlayerTeam.OnBattlePrepareEndPhase();
		bm.EnemyTeam.OnBattlePrepareEndPhase();
		bm.PlayerTeam.OnBattleEndPhase( false );
		bm.EnemyTeam.OnBattleEndPhase( false );
		bm.BroadcastClearPhaseEvent(mEnemyPhase);
		MonoSingleton<BattlePool>.GetInstance.ClearBattleBullet();
		btsm.ResumeScene();
		// A give-up, running out of player waves, or a forced end that is no win reports
		// battle_result 0. Teardown runs inside the ShowResult callback, after the result screen.
		if (giveUp)
		{
			// When the run is not out-of-game, a give-up stops here with no result screen and no
			// teardown.
			if (bm.GetLoadType == BattleDataLoaderFactory.LoaderType.fromOutGame)
			{
				var data = new JsonData();
                data["battle_result"] = 0;//lose
				yield return StartCoroutine(mUI.ShowResult(data, () => {
					MonoSingleton<RenderOrderManager>.GetInstance.DettachCinematicBG(true);
					MonoSingleton<RenderOrderManager>.GetInstance.DettachCinematicBG(false);
					MonoSingletonWithCreate<CinematicAssetLoader>.GetInstance.ReleaseObjs();
					MonoSingleton<RenderOrderManager>.GetInstance.ReleaseAll();
					MonoSingleton<RenderOrderManager>.GetInstance.Init();
					bm.BroadcastEndBattleEvent(mEnemyPhase, false);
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
			if(CinemaData.AfterBattleEvents != null)
			{
				// Cinematic assets and render orders are released and reset before the closing
				// cinematic loads its own.
				MonoSingletonWithCreate<CinematicAssetLoader>.GetInstance.ReleaseObjs();
				MonoSingleton<RenderOrderManager>.GetInstance.ReleaseAll();
				MonoSingleton<RenderOrderManager>.GetInstance.Init();
				ChangeState(BattleState.SuffixCinemaPrepare);
			}
			else if (bm.GetLoadType == BattleDataLoaderFactory.LoaderType.fromOutGame)
			{
				var data = new JsonData();
				// The win is broadcast before the result screen opens, while the loss path
				// broadcasts inside the callback.
				bm.BroadcastEndBattleEvent(mEnemyPhase, true, true);
                data["battle_result"] = 1;//win
                data["clear_rank"] = 3; //3 stars
                yield return StartCoroutine(mUI.ShowResult(data, () => {
					MonoSingleton<RenderOrderManager>.GetInstance.DettachCinematicBG(true);
					MonoSingleton<RenderOrderManager>.GetInstance.DettachCinematicBG(false);
					MonoSingletonWithCreate<CinematicAssetLoader>.GetInstance.ReleaseObjs();
					MonoSingleton<RenderOrderManager>.GetInstance.ReleaseAll();
					MonoSingleton<RenderOrderManager>.GetInstance.Init();
					MonoSingletonBreakable<BattleBackground>.GetInstance.BackgroundOn(false);
					bm.PlayerTeam.OnBattleEnd();
					bm.EnemyTeam.OnBattleEnd();
					bm.Loader.OnEndBattle(bm);
					mUI.gameObject.SetActive(false);
				}));
			}
		}
		yield break;
	}
	
	/// <summary>
	/// Reached from the last won wave when there are no after-battle events, or from an EndCinema
	/// event. It always reports a win with clear_rank 3, and teardown runs only for out-of-game
	/// runs, inside the ShowResult callback.
	/// </summary>
	private IEnumerator EndBattle_Enter()
	{
		bm.PlayerTeam.OnBattlePrepareEndPhase();
		bm.EnemyTeam.OnBattlePrepareEndPhase();
		bm.PlayerTeam.OnBattleEndPhase( false );
		bm.EnemyTeam.OnBattleEndPhase( false );
		bm.BroadcastClearPhaseEvent( mEnemyPhase );
		MonoSingleton<BattlePool>.GetInstance.ClearBattleBullet();
		btsm.ResumeScene();
		
		var data = new JsonData();
        data["battle_result"] = 1;//win
        data["clear_rank"] = 3; //3 stars
        if (bm.GetLoadType == BattleDataLoaderFactory.LoaderType.fromOutGame)
		{
			yield return StartCoroutine(mUI.ShowResult(data, () => {
				MonoSingleton<RenderOrderManager>.GetInstance.DettachCinematicBG(true);
				MonoSingleton<RenderOrderManager>.GetInstance.DettachCinematicBG(false);
				MonoSingletonWithCreate<CinematicAssetLoader>.GetInstance.ReleaseObjs();
				MonoSingleton<RenderOrderManager>.GetInstance.ReleaseAll();
				MonoSingleton<RenderOrderManager>.GetInstance.Init();
				MonoSingletonBreakable<BattleBackground>.GetInstance.BackgroundOn(false);
				bm.PlayerTeam.OnBattleEnd();
				bm.EnemyTeam.OnBattleEnd();
				bm.Loader.OnEndBattle(bm);
				mUI.gameObject.SetActive(false);
			}));
		}
	}
	
	/// <summary>
	/// Start of the wave battle, reached from Initialize or a StartNormalBattle event: fresh teams
	/// and a hero-data load for every member of every wave in mPlayerData and mEnemyData, then
	/// StartLoading.
	/// </summary>
	private IEnumerator Prepare_Enter()
	{
		mUI.ShowLoading();
		if(bm.PlayerTeam != null)
			Destroy(bm.PlayerTeam.gameObject);
		if(bm.EnemyTeam != null)
			Destroy(bm.EnemyTeam.gameObject);
		var team = new GameObject("PlayerTeam");
		team.AddComponent<BattleTeam>();
		bm.PlayerTeam = team.GetComponent<BattleTeam>();
		bm.PlayerTeam.transform.SetParent(transform);
		bm.PlayerTeam.LeftSide = true;
		team = new GameObject("EnemyTeam");
		team.AddComponent<BattleTeam>();
		bm.EnemyTeam = team.GetComponent<BattleTeam>();
		bm.EnemyTeam.transform.SetParent(transform);
		bm.EnemyTeam.LeftSide = false;
		bm.EnemyTeam.Against = bm.PlayerTeam;
		bm.PlayerTeam.Against = bm.EnemyTeam;
		var ids = new HashSet<int>();
        mPlayerData.ForEach(phase =>
		{
			phase.ForEach(obj => { ids.Add(obj.heroId); });
		});
        mEnemyData.ForEach(phase =>
        {
            phase.ForEach(obj => { ids.Add(obj.heroId); });
        });
		var temp = new HashSet<int>(ids);
		for(int i=0; i<temp.Count; ++i)
		{
			bm.Loader.LoadData(this, temp.ElementAt(i), id =>
			{
				ids.Remove(id);
			});
		}
		while (ids.Count > 0) { yield return null; } // 等Loader读取资料
		
		ChangeState(BattleState.StartLoading);
	}
	
	/// <summary>
	/// Creates every character of every wave up front, with j as the slot and i as the wave index.
	/// </summary>
	private void StartLoading_Enter()
	{
		bm.LoadingStartTime = Time.realtimeSinceStartup;
		for (int i = 0; i < mPlayerData.Count; i++)
		{
			for (int j = 0; j < mPlayerData[i].Count; j++)
			{
				var o = mPlayerData[i][j];
				CreateCharacter(o, bm.Loader.GetData(o.heroId), true, j, i, CharacterPrefab);
			}
		}
		for (int i = 0; i < mEnemyData.Count; i++)
		{
			for (int j = 0; j < mEnemyData[i].Count; j++)
			{
				var o = mEnemyData[i][j];
				CreateCharacter(o, bm.Loader.GetData(o.heroId), false, j, i, CharacterPrefab);
			}
		}
	}
		
	/// <summary>
	/// Unlike the cinematic loading states, this one does not wait on bgLoaded or cinematic assets.
	/// </summary>
	private void StartLoading_Update()
	{
		if (bm.PlayerTeam.LoadFinished && bm.EnemyTeam.LoadFinished)
		{
			MonoSingletonBreakable<BattleBackground>.GetInstance.BackgroundOn(true);
			// 先隐藏EnemyTeam，之后才会出现
			bm.EnemyTeam.gameObject.SetActive(false);
			// From here on, the enemy side casts its ultimate skills on its own.
			bm.EnemyTeam.CastUltimateSkillAutomatically = true;
			ChangeState(BattleState.StartPhase);
		}
	}
	
	/// <summary>
	/// Runs on leaving StartLoading, before StartPhase_Enter. It sets up the battle UI and timer,
	/// starts battle time with the countdown on only when LimitTime is above zero, sets the current
	/// phases on both teams, places the enemy wave, and registers both teams for render ordering.
	/// </summary>
	private void StartLoading_Finally()
	{
		mUI.Initialize(mStageID, mPlayerData, mEnemyData, this, mExtraData);
		mUI.InitNormalBattle();
		btsm.StartBattleTime();
		btsm.IsCountDown = LimitTime > 0f ? true : false;
		MonoSingleton<BattlePool>.GetInstance.FlushLoadingTimeStatistics();
        MonoSingleton<RenderOrderManager>.GetInstance.Init();
		// Out-of-game runs offer auto battle only after the stage has been cleared once; other
		// runs always allow it.
		if (bm.GetLoadType == BattleDataLoaderFactory.LoaderType.fromOutGame)
		{
			mUI.SetAutoBtn(MonoSingletonWithCreate<PlayRecords>.GetInstance.GetStageClearCount(mStageID) > 0, mUI.lastAutoActive, true);
		}
		else
		{
			mUI.SetAutoBtn(true, true, true);
		}
		mUI.InitTimer(StageBaseInfo.GetInstance.GetBattleTime(mStageID));
		mUI.ImmediateFadeOut();
		mUI.DropLoading();
        // Setting opening makes StartPhase_Enter wait until it is false again.
        MonoSingletonBreakable<CameraContainer>.GetInstance.opening = true;
		if (MonoSingleton<PopupGenerator>.HasInstance)
		{
			MonoSingleton<PopupGenerator>.GetInstance.DropUiLoading();
		}
		bm.PlayerTeam.SetPhase( mPlayerPhase, mEnemyPhase );
		bm.EnemyTeam.SetPhase ( mEnemyPhase, mEnemyPhase, true);
		// Only enemies are placed here; the players are placed by ReArangeForAppear in
		// StartPhase_Enter.
		InitPos( false );
		MonoSingleton<RenderOrderManager>.GetInstance.Add(bm.PlayerTeam);
		MonoSingleton<RenderOrderManager>.GetInstance.Add(bm.EnemyTeam);

		if (bm.GetLoadType == BattleDataLoaderFactory.LoaderType.fromOutGame)
		{
			Singleton<GoogleAnalyticsLog>.GetInstance.StartStage(mStageID);
		}
	}
	
	/// <summary>
	/// Runs at the start of every wave. It shows the formations, brings the players into their
	/// slots (with the camera pan on later enemy waves), waits for the camera opening, plays the
	/// opening only on the first enemy wave, plays the entrances of whichever sides changed, shows
	/// the out-of-game pre-wave dialogue, and starts the fight.
	/// </summary>
	private IEnumerator StartPhase_Enter()
	{
        mUI.InitBattleUI(bm.PlayerTeam.Formation, bm.EnemyTeam.Formation);
		bm.EnemyTeam.gameObject.SetActive(true);
        bm.PlayerTeam.OnBattleReady();
        bm.EnemyTeam.OnBattleReady();
		bm.StartPhaseUpdator();
        StartCoroutine(mUI.OnPhaseStart(mPlayerPhase, mEnemyPhase));

		// The players run into their slots before the camera-opening wait below.
		yield return StartCoroutine(ReArangeForAppear(true));
        
        while(MonoSingletonBreakable<CameraContainer>.GetInstance.opening)
        {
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

		//显示对话
		if (bm.GetLoadType == BattleDataLoaderFactory.LoaderType.fromOutGame)
		{
			// The bool argument is true here and false in WinPhase_Enter's post-wave dialogue.
			yield return StartCoroutine(DialogueUI.ShowInBattle(mUI.uiCamera, mStageID, mEnemyPhase, true, bm.PlayerTeam.FrontMemberID, bm.PlayerTeam.CastUltimateSkillAutomatically));
		}
		
		ChangeState(BattleState.UnderBattle);
	}

	/// <summary>
	/// UnderBattle_Finally paused battle time at the end of the previous wave; it resumes here.
	/// </summary>
	private void UnderBattle_Enter()
	{
		bm.PlayerTeam.OnBattleStart();
		bm.EnemyTeam.OnBattleStart();
		btsm.ResumeBattleTime();
	}

	/// <summary>
	/// Survivor check as in IsPlayerTeamWin. Failing it, or passing a positive LimitTime, ends the
	/// fight at once: LimitTime 90 with requireSurvivor 0 and 90.1 seconds elapsed forces the end.
	/// </summary>
	private void UnderBattle_Update()
	{
		bool forceEnd = false;
		var survivorCheck = requireSurvivor == 0 || !(bm.PlayerTeam.AliveMemberCount < requireSurvivor);
		if (LimitTime > 0)
		{
			forceEnd = !survivorCheck || btsm.BattleElapsedTime > LimitTime;
		}
		else
		{
			forceEnd = !survivorCheck;
		}
		if(forceEnd)
		{
			// A forced end that is no win reports a loss, as a give-up does.
			giveUp = !IsForceEndWin;
			ChangeState(BattleState.ForceEnd);
			return;
		}	
		// With no forced end, a side wiped out outside an ultimate skill leads to PhaseEnd; both
		// checks can fire in the same frame.
		if (!bm.PlayerTeam.InUsingUltimateSkill && bm.PlayerTeam.IsAllDead)
		{
			ChangeState(BattleState.PhaseEnd);
		}
		if (!bm.EnemyTeam.InUsingUltimateSkill && bm.EnemyTeam.IsAllDead)
		{
			ChangeState(BattleState.PhaseEnd);
		}
	}

	private void UnderBattle_Finally()
	{
		btsm.PauseBattleTime();
	}
	
	/// <summary>
	/// Stops the phase updater and clears bullets, then checks again which side is wiped out; the
	/// loss transition is issued before the win transition.
	/// </summary>
	private void PhaseEnd_Enter()
	{
		MonoSingletonBreakable<CameraContainer>.GetInstance.idle = false;
		bm.StopPhaseUpdator();
		bm.BroadcastClearPhaseEvent( mEnemyPhase );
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
	/// A player wave was lost. With no further player wave the run ends: with two waves and
	/// mPlayerPhase 1, 1 + 1 &gt;= 2, so giveUp is set and ForceEnd shows a loss. Otherwise the
	/// next player wave is swapped in against the same enemy wave and StartPhase runs again.
	/// </summary>
	private IEnumerator LosePhase_Enter()
	{
        btsm.ResumeScene();
        yield return StartCoroutine(mUI.OnPhaseEndWithLose(mPlayerPhase));
		
		bm.PlayerTeam.OnBattlePrepareEndPhase();
		bm.EnemyTeam.OnBattlePrepareEndPhase();
		yield return StartCoroutine(btsm.WaitForSeconds(1.0f));
        
        if (mPlayerPhase + 1 >= mPlayerData.Count)
        {
			giveUp = true;
			yield return StartCoroutine(mUI.Ending(1f));
			ChangeState(BattleState.ForceEnd);
			yield break;
        }
		
		bm.PlayerTeam.OnBattleEndPhase( false );
		bm.EnemyTeam.OnBattleEndPhase( true );
		yield return StartCoroutine(btsm.WaitForSeconds(0.1f));
		
		// Setting the flag makes StartPhase_Enter play the new player wave's entrance, while the
		// enemy flag stays false.
		++mPlayerPhase;
		mPlayerPhaseChanged = true;
		MonoSingleton<RenderOrderManager>.GetInstance.Remove(bm.PlayerTeam);
		MonoSingleton<RenderOrderManager>.GetInstance.Remove(bm.EnemyTeam);
		bm.PlayerTeam.SetPhase( mPlayerPhase, mEnemyPhase );
		InitPos( false );
		MonoSingleton<RenderOrderManager>.GetInstance.Add( bm.PlayerTeam );
		MonoSingleton<RenderOrderManager>.GetInstance.Add( bm.EnemyTeam );
		ChangeState( BattleState.StartPhase );
	}
	
	/// <summary>
	/// An enemy wave was beaten. On the last enemy wave it plays the ending, then goes to ForceEnd
	/// with giveUp false when after-battle events exist, which leads on to SuffixCinemaPrepare, or
	/// to EndBattle otherwise. Otherwise the next enemy wave is set up 1280 units further right and
	/// StartPhase pans the camera there.
	/// </summary>
	private IEnumerator WinPhase_Enter()
	{
		btsm.ResumeScene();
        yield return StartCoroutine(mUI.OnPhaseEndWithWin(mEnemyPhase));
		
		//显示对话
		if (bm.GetLoadType == BattleDataLoaderFactory.LoaderType.fromOutGame)
		{
			yield return StartCoroutine(DialogueUI.ShowInBattle(mUI.uiCamera, mStageID, mEnemyPhase, false, bm.PlayerTeam.FrontMemberID, bm.PlayerTeam.CastUltimateSkillAutomatically));
		}
		
		bm.PlayerTeam.OnBattlePrepareEndPhase();
		bm.EnemyTeam.OnBattlePrepareEndPhase();
		yield return StartCoroutine(btsm.WaitForSeconds(1.0f));
        
        // With three enemy waves this branch is taken once mEnemyPhase is 2.
        if (mEnemyPhase + 1 >= mEnemyData.Count)
        {
			yield return StartCoroutine(mUI.Ending(1f));
			if(CinemaData.AfterBattleEvents != null)
			{
				giveUp = false;
				ChangeState(BattleState.ForceEnd);
			}
			else
			{
				ChangeState(BattleState.EndBattle);
			}
            yield break;
        }
		
		bm.PlayerTeam.OnBattleEndPhase( true );
		bm.EnemyTeam.OnBattleEndPhase( false );
		yield return StartCoroutine(btsm.WaitForSeconds(0.1f));
		
        // InitPos(false) below places the new wave at an offset of mEnemyPhase × 1280, e.g. 1280
        // for the second wave.
        ++mEnemyPhase;
		mEnemyPhaseChanged = true;
		MonoSingleton<RenderOrderManager>.GetInstance.Remove(bm.PlayerTeam);
		MonoSingleton<RenderOrderManager>.GetInstance.Remove(bm.EnemyTeam);
		bm.EnemyTeam.SetPhase( mEnemyPhase, mEnemyPhase, true );
		InitPos( false );
		MonoSingleton<RenderOrderManager>.GetInstance.Add( bm.PlayerTeam );
		MonoSingleton<RenderOrderManager>.GetInstance.Add( bm.EnemyTeam );
		ChangeState( BattleState.StartPhase );
	}
	#endregion
	
	#region CinemaEvents
	
	/// <summary>
	/// Runs one cinematic event after its StartDelay on the cinematic clock. An event may carry
	/// several actions, and they run in the fixed order below. An open dialogue holds back every
	/// action after it in the same event, such as a battle start or a sound.
	/// </summary>
	private IEnumerator PlayEvent(CinematicEvent cinemaEvent)
	{
		yield return StartCoroutine(WaitForCinematicSeconds(cinemaEvent.StartDelay));
		if(cinemaEvent.Fade != null)
		{
			if(cinemaEvent.Fade.FadeIn)
				StartCoroutine(mUI.FadeIn(cinemaEvent.Fade.Duration));
			else
				StartCoroutine(mUI.FadeOut(cinemaEvent.Fade.Duration));
		}
		if(cinemaEvent.SetCameraPos != null)
		{
			MonoSingletonBreakable<CameraContainer>.GetInstance.Position = new Vector3(cinemaEvent.SetCameraPos.x, cinemaEvent.SetCameraPos.y, MonoSingletonBreakable<CameraContainer>.GetInstance.Position.z);
		}
		if(cinemaEvent.CameraPlan != null)
		{
			MonoSingletonBreakable<CameraContainer>.GetInstance.CinematicAction(cinemaEvent.CameraPlan);
		}
		if(cinemaEvent.Instantiate != null)
		{
			var Prefab = MonoSingletonWithCreate<CinematicAssetLoader>.GetInstance.GetAsset(cinemaEvent.Instantiate.PrefabName);
			var go = (GameObject)Instantiate(Prefab, Vector3.zero, Prefab.transform.localRotation);
			GameObject temp = null;
			// An object already stored under the same ObjName is destroyed and replaced, and a
			// warning is logged.
			if(cinemaObjPool.TryGetValue(cinemaEvent.Instantiate.ObjName, out temp))
			{
				Debug.LogWarningFormat("Destroy {0} first", cinemaEvent.Instantiate.ObjName);
				cinemaObjPool.Remove(cinemaEvent.Instantiate.ObjName);
				Destroy(temp);
			}
			cinemaObjPool.Add(cinemaEvent.Instantiate.ObjName, go);
			go.transform.SetParent(transform);
			go.transform.localScale = new Vector3(cinemaEvent.Instantiate.Pos.scale_x, cinemaEvent.Instantiate.Pos.scale_y, 1);
			go.transform.localPosition = new Vector3(cinemaEvent.Instantiate.Pos.x, cinemaEvent.Instantiate.Pos.y, 0);
			go.SetActive(true);
			MonoSingleton<RenderOrderManager>.GetInstance.AttachCinematicObj(go.GetComponent<CinematicPrefab>(), cinemaEvent.Instantiate.Pos.RenderOrder);
		}
		if(cinemaEvent.Destroy != null)
		{
			// The name has to be in the pool, since the Dictionary indexer throws otherwise.
			var go = cinemaObjPool[cinemaEvent.Destroy.ObjName];
			MonoSingleton<RenderOrderManager>.GetInstance.DettachCinematicObj(go.GetComponent<CinematicPrefab>());
			cinemaObjPool.Remove(cinemaEvent.Destroy.ObjName);
			Destroy(go);
		}
		if(cinemaEvent.InstantiateUI != null)
		{
			var Prefab = MonoSingletonWithCreate<CinematicAssetLoader>.GetInstance.GetAsset(cinemaEvent.InstantiateUI.PrefabName);
			var go = (GameObject)Instantiate(Prefab, Vector3.zero, Quaternion.identity);
			GameObject temp = null;
			if(cinemaObjPool.TryGetValue(cinemaEvent.InstantiateUI.ObjName, out temp))
			{
				Debug.LogWarningFormat("Destroy {0} first", cinemaEvent.InstantiateUI.ObjName);
				cinemaObjPool.Remove(cinemaEvent.InstantiateUI.ObjName);
				DestroyImmediate(temp);
			}
			go.transform.SetParent(mUI.uiCamera.transform);
			go.transform.localScale = new Vector3(cinemaEvent.InstantiateUI.Pos.scale_x, cinemaEvent.InstantiateUI.Pos.scale_y, 0);
			go.transform.localPosition = new Vector3(cinemaEvent.InstantiateUI.Pos.x, cinemaEvent.InstantiateUI.Pos.y, 0);
			cinemaObjPool.Add(cinemaEvent.InstantiateUI.ObjName, go);
			go.SetActive(true);
		}
		if(cinemaEvent.DestroyUI != null)
		{
			var go = cinemaObjPool[cinemaEvent.DestroyUI.ObjName];
			cinemaObjPool.Remove(cinemaEvent.DestroyUI.ObjName);
			go.SetActive(false);
			DestroyImmediate(go);
		}
		if(cinemaEvent.CharacterChange != null)
		{
			var characterChange = cinemaEvent.CharacterChange;
			BattleCharacter target = null;
			// Index selects a member of the chosen side's current formation.
			if(characterChange.Player)
			{
				target = bm.PlayerTeam.Formation[characterChange.Index];
			}
			else
			{
				target = bm.EnemyTeam.Formation[characterChange.Index];
			}
			if(characterChange.ChangeAnimation != null)
			{
				target.cv.ChangeAnimation(characterChange.ChangeAnimation.Name, true);
			}
			if(characterChange.ChangeDirection != null)
			{
				// Direction follows the same per-side mapping as the cast placement in the loading
				// states.
				if(characterChange.Player)
				{
					var dir = characterChange.ChangeDirection.Dir == "left" ? 180f : 0f;
					target.transform.localRotation = Quaternion.Euler(0f, dir, 0f);
				}
				else
				{
					var dir = characterChange.ChangeDirection.Dir == "left" ? 0f : 180f;
					target.transform.localRotation = Quaternion.Euler(0f, dir, 0f);
				}
			}
			if(characterChange.ChangeRenderOrder != null)
			{
				MonoSingleton<RenderOrderManager>.GetInstance.ChangeCinematicObjOrder(target.cv, characterChange.ChangeRenderOrder.RenderOrder);
			}
			if(characterChange.MoveCharacter != null)
			{
				// The move keeps the character's current z and runs on the cinematic clock.
				StartCoroutine(MoveCharacter(target, 
						new Vector3(characterChange.MoveCharacter.Movement.x, characterChange.MoveCharacter.Movement.y, target.transform.localPosition.z), 
						characterChange.MoveCharacter.Movement.Duration));
			}
		}
		// Dialogues are skipped while a BattleSimulator instance exists. cinematicDialogue freezes
		// the cinematic clock whether or not TimeStop also sets the game speed to 0; when the
		// dialogue closes, the speed is restored from btsm.CurrentGameSpeed.
		if(cinemaEvent.ShowDialogue != null && !MonoSingleton<BattleSimulator>.HasInstance)
		{
			cinematicDialogue = true;
			if(cinemaEvent.ShowDialogue.TimeStop)
			{
				MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.GameSpeed = 0f;
			}
            yield return StartCoroutine(DialogueUI.ShowInBattle(mUI.uiCamera, mStageID, cinemaEvent.ShowDialogue.Key, bm.PlayerTeam.FrontMemberID, 9));
			cinematicDialogue = false;
			if(cinemaEvent.ShowDialogue.TimeStop)
			{
				MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.GameSpeed = btsm.CurrentGameSpeed;
			}
		}
		if(cinemaEvent.CinematicBar != null)
		{
			if(cinemaEvent.CinematicBar.Open)
			{
				StartCoroutine(mUI.OpenCinematicBar(cinemaEvent.CinematicBar.Duration));
			}
			else
			{
				StartCoroutine(mUI.CloseCinematicBar(cinemaEvent.CinematicBar.Duration));
			}
		}
		

		// Trims both teams' Phases to the members the event lists. Keys are phase indices as
		// strings, values are the slot indices to keep, and a phase without a key loses all its
		// members.
		if(cinemaEvent.StartCinematicBattle != null) {	
			// setup what should show in InBattle
			Dictionary<int, List<int>> removalDic = new Dictionary<int, List<int>>();
			for(int i=0; i<bm.PlayerTeam.Phases.Count; ++i) {
				if(cinemaEvent.StartCinematicBattle.Players.ContainsKey(i.ToString())) {
					for(int j=0; j<bm.PlayerTeam.Phases[i].Count; ++j) {
						if(!cinemaEvent.StartCinematicBattle.Players[i.ToString()].Contains(j)) {
							if(!removalDic.ContainsKey(i)) {
								removalDic.Add(i, new List<int>());
							}
							removalDic[i].Add(j);
						}
					}
				} else {
					if(!removalDic.ContainsKey(i)) {
						removalDic.Add(i, new List<int>());
					}
					for(int j=0; j<bm.PlayerTeam.Phases[i].Count; ++j) {
						removalDic[i].Add(j);
					}
				}
			}
			// Indices are removed from highest to lowest so earlier removals don't shift later
			// ones. A phase of four with keep list [1, 3] yields removals [0, 2], applied as 2
			// then 0, which leaves the old slots 1 and 3.
			foreach(var phase in removalDic) {
				phase.Value.Sort();
				for(int i=0; i<phase.Value.Count; ++i) {
					bm.PlayerTeam.Phases[phase.Key].RemoveAt(phase.Value[phase.Value.Count-1-i]);
				}
			}
			// Phases left empty are dropped, so the remaining phases are numbered again from 0.
			bm.PlayerTeam.Phases.RemoveAll(l => l.Count == 0);
			
			removalDic.Clear();
			for(int i=0; i<bm.EnemyTeam.Phases.Count; ++i) {
				if(cinemaEvent.StartCinematicBattle.Enemys.ContainsKey(i.ToString())) {
					for(int j=0; j<bm.EnemyTeam.Phases[i].Count; ++j) {
						if(!cinemaEvent.StartCinematicBattle.Enemys[i.ToString()].Contains(j)) {
							if(!removalDic.ContainsKey(i)) {
								removalDic.Add(i, new List<int>());
							}
							removalDic[i].Add(j);
						}
					}
				} else {
					if(!removalDic.ContainsKey(i)) {
						removalDic.Add(i, new List<int>());
					}
					for(int j=0; j<bm.EnemyTeam.Phases[i].Count; ++j) {
						removalDic[i].Add(j);
					}
				}
			}
			foreach(var phase in removalDic) {
				phase.Value.Sort();
				for(int i=0; i<phase.Value.Count; ++i) {
					bm.EnemyTeam.Phases[phase.Key].RemoveAt(phase.Value[phase.Value.Count-1-i]);
				}
			}
			bm.EnemyTeam.Phases.RemoveAll(l => l.Count == 0);

			float Attack = 1;
			float Defence = 1;
			float Hp = 1;

			// Status lists are read as Attack, Defence and Hp multipliers, so a non-empty list
			// needs at least three entries. MaxHp 1000 with an Hp multiplier of 0.5 becomes 500.
			if(cinemaEvent.StartCinematicBattle.PlayersStatus.Count > 0) {
				var statusChange = cinemaEvent.StartCinematicBattle.PlayersStatus;
				Attack = statusChange[0];
				Defence = statusChange[1];
				Hp = statusChange[2];
			}
			foreach(var phase in bm.PlayerTeam.Phases) {
				foreach(var bc in phase) {
					bc.Stat.MaxHp = new BattleCharacterStatValue(bc, (bc.Stat.MaxHp.Value()*Hp));
					// Hp is refilled to the new MaxHp even when every multiplier is 1.
					bc.Stat.Hp = new BattleCharacterStatValue(bc, bc.Stat.MaxHp.Value());
					bc.Stat.Stats["Attack"] = new BattleCharacterStatValue(bc, bc.Stat.Stats["Attack"].Value()*Attack);
					bc.Stat.Stats["Defence"] = new BattleCharacterStatValue(bc, bc.Stat.Stats["Defence"].Value()*Defence);
				}
			}

			// If the enemy list is empty, the enemies keep their stats.
			Attack = Defence = Hp = 1;
			if(cinemaEvent.StartCinematicBattle.EnemysStatus.Count > 0) {
				var statusChange = cinemaEvent.StartCinematicBattle.EnemysStatus;
				Attack = statusChange[0];
				Defence = statusChange[1];
				Hp = statusChange[2];
			}
			foreach(var phase in bm.EnemyTeam.Phases) {
				foreach(var bc in phase) {
					bc.Stat.MaxHp = new BattleCharacterStatValue(bc, (bc.Stat.MaxHp.Value()*Hp));
					bc.Stat.Hp = new BattleCharacterStatValue(bc, bc.Stat.MaxHp.Value());
					bc.Stat.Stats["Attack"] = new BattleCharacterStatValue(bc, bc.Stat.Stats["Attack"].Value()*Attack);
					bc.Stat.Stats["Defence"] = new BattleCharacterStatValue(bc, bc.Stat.Stats["Defence"].Value()*Defence);
				}
			}
			// The cinematic backgrounds and every object in cinemaObjPool are removed before the
			// scripted fight starts.
			MonoSingleton<RenderOrderManager>.GetInstance.DettachCinematicBG(true);
			MonoSingleton<RenderOrderManager>.GetInstance.DettachCinematicBG(false);
			var keyCollection = cinemaObjPool.Keys.ToList();
			for(int i=0; i<keyCollection.Count; ++i)
			{
				var go = cinemaObjPool[keyCollection[i]];
				cinemaObjPool.Remove(keyCollection[i]);
				GameObject.DestroyImmediate(go);
			}
			ChangeStateFromBM(BattleState.MidCinemaUnderBattle);
		}
		// StartNormalBattle hands over to Prepare, which rebuilds the teams for the wave battle.
		if(cinemaEvent.StartNormalBattle)
		{
			MonoSingleton<RenderOrderManager>.GetInstance.DettachCinematicBG(true);
			MonoSingleton<RenderOrderManager>.GetInstance.DettachCinematicBG(false);
			ChangeStateFromBM(BattleState.Prepare);
		}
		// EndCinema goes straight to EndBattle, which reports a win.
		if(cinemaEvent.EndCinema)
		{
			MonoSingleton<RenderOrderManager>.GetInstance.DettachCinematicBG(true);
			MonoSingleton<RenderOrderManager>.GetInstance.DettachCinematicBG(false);
			ChangeStateFromBM(BattleState.EndBattle);
		}
		if(cinemaEvent.PlaySound != null)
		{
			DarkTonic.MasterAudio.MasterAudio.PlaySound(cinemaEvent.PlaySound.Name);
		}
	}
	
	/// <summary>
	/// Waits until the cinematic clock has moved on by more than time since the call. The loop
	/// tests the value read on the previous frame, so even a delay of 0 waits for the clock to
	/// move, and a clock held by a dialogue keeps it waiting.
	/// </summary>
	private IEnumerator WaitForCinematicSeconds(float time)
	{
		var initTime = cinematicElapse;
		float elapsed = 0f;
		while(elapsed <= time)
		{
			elapsed = cinematicElapse - initTime;
			yield return null;
		}
	}
	
	/// <summary>
	/// A linear move in local space driven by the cinematic clock, then a snap to the exact target.
	/// Moving from x 0 to 100 over 2 seconds covers 50 per cinematic second and reaches x 50 after
	/// one second. With a duration of 0 the loop is skipped and the character jumps straight to the
	/// target.
	/// </summary>
	private IEnumerator MoveCharacter(BattleCharacter bc, Vector3 Position, float duration)
	{
		var initTime = cinematicElapse;
		float elapsed = 0f;
		var bcTrans = bc.transform;
		var movePerSec = (Position - bcTrans.localPosition) / duration;
		var startPos = bcTrans.localPosition;
		while(elapsed < duration)
		{
			elapsed = cinematicElapse - initTime;
			bcTrans.localPosition = startPos + movePerSec * elapsed;
			yield return null;
		}
		bcTrans.localPosition = Position;
	}
	
	/// <summary>
	/// Battle-time counterpart of PlayEvent for scripted fights. It waits StartDelay through the
	/// time-scale manager's WaitForSeconds rather than the cinematic clock, then runs its optional
	/// actions in order.
	/// </summary>
	private IEnumerator PlayBattleEvents(BattleEvents battleEvent)
	{
		yield return StartCoroutine(MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.WaitForSeconds(battleEvent.StartDelay));
		if(battleEvent.ShowDialogue != null && !MonoSingleton<BattleSimulator>.HasInstance)
		{
			// A dialogue pauses battle time and sets the game speed to 0, and both are restored
			// when it closes.
			MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.PauseBattleTime();
			MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.GameSpeed = 0f;
            yield return StartCoroutine(DialogueUI.ShowInBattle(mUI.uiCamera, CinemaData.StageId, battleEvent.ShowDialogue.Key, bm.PlayerTeam.FrontMemberID, 9));
			MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.ResumeBattleTime();
			MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.GameSpeed = btsm.CurrentGameSpeed;
		}
		if(battleEvent.InstantiateUI != null)
		{
			var Prefab = MonoSingletonWithCreate<CinematicAssetLoader>.GetInstance.GetAsset(battleEvent.InstantiateUI.PrefabName);
			var go = (GameObject)Instantiate(Prefab, Vector3.zero, Quaternion.identity);
			go.transform.SetParent(mUI.uiCamera.transform);
			go.transform.localScale = new Vector3(battleEvent.InstantiateUI.Pos.scale_x, battleEvent.InstantiateUI.Pos.scale_y, 0);
			go.transform.localPosition = new Vector3(battleEvent.InstantiateUI.Pos.x, battleEvent.InstantiateUI.Pos.y, 0);
			// Dictionary.Add throws if ObjName is already in use; unlike PlayEvent, nothing is
			// replaced.
			cinemaBattleObjPool.Add(battleEvent.InstantiateUI.ObjName, go);
			if(battleEvent.InstantiateUI.Behaviour != null)
			{
				var script = go.GetComponent<CinematicBattleTutorial>();
				script.State = battleEvent.InstantiateUI.Behaviour.State;
				switch(script.State)
				{
				case CinematicBattleTutorial.TutorialBehaviorState.CastUltimateSkill:
					if(battleEvent.InstantiateUI.Behaviour.Player)
					{
						// Find returns null when no member has the given Id.
						script.TargetBc = bm.PlayerTeam.Members.Find(bc => bc.Id == battleEvent.InstantiateUI.Behaviour.Target);
					}
					else
					{
						script.TargetBc = bm.EnemyTeam.Members.Find(bc => bc.Id == battleEvent.InstantiateUI.Behaviour.Target);
					}
					break;
				}
			}
			go.SetActive(true);
		}
		if(battleEvent.DestroyUI != null)
		{
			var go = cinemaBattleObjPool[battleEvent.DestroyUI.ObjName];
			cinemaBattleObjPool.Remove(battleEvent.DestroyUI.ObjName);
			go.SetActive(false);
			DestroyImmediate(go);
		}
		if(battleEvent.FullMana != null)
		{
			BattleCharacter target = null;
			if(battleEvent.FullMana.Player)
			{
				// The target has to be found, since its Skills are read next.
				target = bm.PlayerTeam.Members.Find(bc => bc.Id == battleEvent.FullMana.ID);
			}
			else
			{
				target = bm.EnemyTeam.Members.Find(bc => bc.Id == battleEvent.FullMana.ID);
			}
			var us = target.Skills.Items.Find(i => i.Data.SkillType == BattleCharacterSM.State.UltimateSkill);
			if(us != null)
			{
				// Sets the ultimate skill's TimerTick to the length of its trigger timer; a
				// character without an ultimate skill is left unchanged.
				us.TimerTick = us.Data.Trigger.Condition.onTimer.Length;
			}
		}
		if(battleEvent.PlaySound != null)
		{
			DarkTonic.MasterAudio.MasterAudio.PlaySound(battleEvent.PlaySound.Name);
		}
	}
	
	#endregion
}
