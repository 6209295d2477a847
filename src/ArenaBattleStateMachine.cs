/*
 * Drives one arena fight as a state machine that moves through Prepare, StartLoading, StartPhase
 * and UnderBattle, and ends in EndBattle or ForceEnd. Initialize stores both sides' phase lists,
 * starts the background and music, and enters Prepare. Prepare rebuilds the two teams and waits
 * for every hero's data to load. StartLoading creates the characters and waits for both teams and
 * the background. StartPhase walks each side into formation while the camera pans, and UnderBattle
 * checks the time limit and wipe-outs each frame. The end states stop the teams, send the end
 * event and show a result whose battle_result is a BattleType value.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class ArenaBattleStateMachine : BattleStateInterface
{

    /// <summary>
    /// Hides the base type's BattleState, so Initialize&lt;BattleState&gt;, ChangeState and
    /// IsStateOf all work on these six states.
    /// </summary>
    public new enum BattleState : int
    {
        Prepare = 0,
        StartLoading,
        StartPhase,

        UnderBattle,

        ForceEnd,
        EndBattle,
    }
    /// <summary>
    /// The integer values are what gets written into the result JSON under "battle_result".
    /// </summary>
    public enum BattleType : int
    {
        Defeat = 0,
        Survive = 1,
    }

    #region Custom Property
    /// <summary>
    /// World-space width of one phase segment: the camera target and each formation slot shift
    /// right by this much per phase.
    /// </summary>
    private const float cameraMoveLimit = 1280.0f;
    [SerializeField]
    private BattleCharacter CharacterPrefab = null;


    /// <summary>
    /// Formation slot fractions, indexed by a member's position in its team's Formation, so a
    /// formation of more than ten members would index past the end. x scales half of 1080 and y
    /// scales 720.
    /// </summary>
    private List<Vector2> FormationKeys = new List<Vector2>()
    {
        new Vector2(.35f, .1f),
        new Vector2(.5f, 0.03f),
        new Vector2(.65f, 0.1f),
        new Vector2(.8f, 0.03f),
        new Vector2(.95f, .1f),
        new Vector2(.30f, 0.1f),
        new Vector2(.45f, 0.03f),
        new Vector2(.60f, 0.1f),
        new Vector2(.75f, 0.03f),
        new Vector2(.90f, 0.1f),
    };

    private BattleUIInterface mUI = null;

    [SerializeField]
    private string mStageID = null;
    [SerializeField]
    private bool mPlayerPhaseChanged = false;
    [SerializeField]
    private bool mEnemyPhaseChanged = false;
    
    [SerializeField]
    private float LimitTime = 0;

    [SerializeField]
    private bool giveUp = false;

    [SerializeField]
    private bool bgLoaded = false;
    #endregion Custom Property

    #region Override Function
    public override void Initialize(string stageID,
        List<List<TELRIVIO.CommonHeroInfo>> playerData,
        List<List<TELRIVIO.CommonHeroInfo>> enemyData,
        BattleUIInterface ui, LitJson.JsonData extraData)
    {
        RenderOrderManager.GetInstance.Init();

        // Empty phases are dropped before the lists are stored, so each remaining phase has at
        // least one hero and the phase counters index only real phases.
        playerData.RemoveAll((phase) => phase.Count == 0);
        enemyData.RemoveAll((phase) => phase.Count == 0);

        mStageID = stageID;
        mPlayerData = playerData;
        mEnemyData = enemyData;
        mUI = ui;
        mUI.gameObject.SetActive(true);

        mPlayerPhase = 0;
        mEnemyPhase = 0;

        mPlayerPhaseChanged = true;
        mEnemyPhaseChanged = true;

        // The state machine must be set up for BattleState before the UI is handed this object and
        // before the Prepare transition at the end.
        Initialize<BattleState>();

        mUI.Initialize(mStageID, mPlayerData, mEnemyData, this, extraData);

        LimitTime = TELRIVIO.StageBaseInfo.GetInstance.GetBattleTime(mStageID);

        giveUp = false;
        bgLoaded = false;

        
        // Enum.Parse throws if the stage's background name is not a BGAssets member. The load
        // callback only sets bgLoaded, which StartLoading_Update polls.
        BattleBackground.BGAssets bgName = (BattleBackground.BGAssets)Enum.Parse(typeof(BattleBackground.BGAssets), TELRIVIO.StageBaseInfo.GetInstance.GetBackGroundAssetName(mStageID));
        BattleBackground.GetInstance.bgName = bgName;
        BattleBackground.GetInstance.SetBackground(() =>
        {
            bgLoaded = true;
        });

        BGMLoader.GetInstance.PlayBGM("bgm_arena");

        ChangeStateFromBM(BattleState.Prepare, MonsterLove.StateMachine.StateTransition.Overwrite);
    }

    /// <summary>
    /// The flag is set before the overwriting transition, so ForceEnd_Enter can read it and report
    /// a give-up defeat.
    /// </summary>
    public override void GiveUp()
    {
        giveUp = true;
        ChangeStateFromBM(BattleState.ForceEnd, MonsterLove.StateMachine.StateTransition.Overwrite);
    }

    public override string GetStageId()
    {
        return mStageID;
    }

    public override bool BattleFinished()
    {
        // ForceEnd also counts as finished, so a timeout or give-up reports the same as a normal
        // end.
        return IsStateOf(BattleState.EndBattle) || IsStateOf(BattleState.ForceEnd);
    }

    public override bool UnderBattle()
    {
        return IsStateOf(BattleState.UnderBattle);
    }
    #endregion Override Function
    #region State Interface
    public void ChangeStateFromBM(BattleState state, MonsterLove.StateMachine.StateTransition st)
    {
        ChangeState(state, st);
    }

    public bool IsStateOf(BattleState state)
    {
        // GetState is null before the machine has entered any state. Comparing then returns false
        // instead of failing the cast.
        return GetState() != null && (BattleState)GetState() == state;
    }
    #endregion State Interface

    #region Search Character
    /// <summary>
    /// Places the side at its off-screen start, gives each member its formation target and calls
    /// OnBattleNextPhase. Then it yields once per frame until every member has left NextPhase. For
    /// a later enemy phase it also waits until the camera reaches the next segment.
    /// </summary>
    private IEnumerator ReArangeForAppear(bool player)
    {
        InitPos(player);
        

        var team = player ? bm.PlayerTeam : bm.EnemyTeam;
        for (int i = 0; i < team.Formation.Count; i++)
        {
            team.Formation[i].sm.SetFormationPosition(GetFormationPositionByIndex(i, player));
        }
        
        team.OnBattleNextPhase();

        // The bits start false, so the count is 0. A bit is set once its member leaves NextPhase
        // and is never cleared.
        System.Collections.BitArray finMember = new System.Collections.BitArray(team.Formation.Count);
        int findMemberCount = finMember.OfType<bool>().Count(p => p);

        if (mEnemyPhase == 0)
        {
            while(findMemberCount < team.Formation.Count)
            {
                for (int i = 0; i < team.Formation.Count; i++)
                {
                    if (!team.Formation[i].sm.IsStateOf(BattleCharacterSM.State.NextPhase))
                        finMember[i] = true;
                }
                yield return null;
                findMemberCount = finMember.OfType<bool>().Count(p => p);
            }
        }
        else
        {
            //카메라 위치 변경
            var camera = CameraContainer.GetInstance.mainCamera;
            // Target x is 1280 per enemy phase, e.g. phase 2 gives 2560. Y stays at the camera's
            // current height.
            Vector3 camLimitPos = new Vector3(cameraMoveLimit * mEnemyPhase, camera.transform.position.y, 0);

            bool camMoveFinished = false;

            while (findMemberCount < team.Formation.Count || !camMoveFinished)
            {
                for (int i = 0; i < team.Formation.Count; i++)
                {
                    if (!team.Formation[i].sm.IsStateOf(BattleCharacterSM.State.NextPhase))
                        finMember[i] = true;
                }
                // Moves at half a segment per second of fixed time, 640 units per second.
                var speed = Time.fixedDeltaTime * cameraMoveLimit * .5f;
                CameraContainer.GetInstance.MoveFoward(camLimitPos, speed);

                // Counts the move as finished when one more step would reach the target, so the
                // last step is not waited for.
                camMoveFinished = (camera.transform.localPosition.x + speed) >= camLimitPos.x;

                yield return null;
                findMemberCount = finMember.OfType<bool>().Count(p => p);
            }

        }
    }

    /// <summary>
    /// Disabled members keep their position. Each other member takes the y of its appear-0
    /// formation slot and the x of its off-screen start.
    /// </summary>
    void InitPos(bool Player)
    {
        var list = Player ? bm.PlayerTeam.Formation : bm.EnemyTeam.Formation;
        int phase = (Player ? mPlayerPhase : mEnemyPhase);

        for (int i = 0; i < list.Count; i++)
        {
            if (!list[i].enabled)
                continue;

            Vector3 vec = list[i].transform.position;


            vec = GetFormationPositionByIndex(i, 0, Player);
            vec = GetPhaseStartPositionByIndex(i, Player, vec);

            list[i].transform.position = vec;
        }
    }

    Vector3 GetPhaseStartPositionByIndex(int idx, bool Player, Vector3 p)
    {
        var list = Player ? bm.PlayerTeam.Formation : bm.EnemyTeam.Formation;

        if (Player)
        {
            // Starts 940 to the left and spreads a further 128 per slot. For slot 2 that is -940 -
            // 256 = -1196, and the enemy side mirrors this to +1196.
            return new Vector3(-940 + idx * -128, p.y, p.z);
        }
        else
        {
            return new Vector3(940 + idx * 128, p.y, p.z);
        }
    }

    /// <summary>
    /// The player slot is mirrored left and shifted by mEnemyPhase segments, and the enemy slot is
    /// shifted by mPlayerPhase. Slot 0 (.35, .1) with phase 0 gives (-189, 72, 0) for the player
    /// and (189, 72, 0) for the enemy.
    /// </summary>
    Vector3 GetFormationPositionByIndex(int idx, bool player)
    {
        float X = 1080 * .5f, Y = 720;


        float upX = -X * FormationKeys[idx].x;
        float downX = X * FormationKeys[idx].x;

        Vector3 vec = Vector3.zero;
        if (player)
        {
            vec = new Vector3(-X * FormationKeys[idx].x + mEnemyPhase * cameraMoveLimit, Y * FormationKeys[idx].y, 0);
        }
        else
        {
            vec = new Vector3(X * FormationKeys[idx].x + mPlayerPhase * cameraMoveLimit, Y * FormationKeys[idx].y, 0);
        }
        return vec;
    }

    /// <summary>
    /// Shifts by the side's own phase plus appear segments. Enemy slot 1 (.5, .03), phase 1, appear
    /// 0: 270 + 1280 = 1550, with y 21.6.
    /// </summary>
    public Vector3 GetFormationPositionByIndex(int idx, int appear, bool Player)
    {
        float X = 1080 * .5f, Y = 720;

        float upX = -X * FormationKeys[idx].x;
        float downX = X * FormationKeys[idx].x;

        int phase = (Player ? mPlayerPhase : mEnemyPhase);
        float campos = (phase + appear) * cameraMoveLimit;

        Vector3 vec = Vector3.zero;
        if (Player)
        {
            vec = new Vector3(-X * FormationKeys[idx].x + campos, Y * FormationKeys[idx].y, 0);
        }
        else
        {
            vec = new Vector3(X * FormationKeys[idx].x + campos, Y * FormationKeys[idx].y, 0);
        }

        return vec;
    }
    #endregion Search Character

    #region Bool and Property
    /// <summary>
    /// Always false, so a ForceEnd that is not a give-up reports Defeat and sends the end event
    /// with the win flag false.
    /// </summary>
    bool IsForceEndWin
    {
        get
        {
            return false;
        }
    }
    /// <summary>
    /// True when no enemy is alive, counting both Dead and Corpse as gone. An empty enemy formation
    /// also counts as a win.
    /// </summary>
    bool IsPlayerTeamWin
    {
        get
        {
            bool allDead = true;

            bm.EnemyTeam.Formation.ForEach(bc =>
            {
                if (!bc.sm.IsStateOf(BattleCharacterSM.State.Dead) && !bc.sm.IsStateOf(BattleCharacterSM.State.Corpse))
                {
                    allDead = false;
                }
            });

            return allDead;
        }
    }
    #endregion

    #region Prepare
    /// <summary>
    /// Rebuilds both teams from scratch each time it runs and links them as each other's opponents.
    /// It then asks the loader for every distinct hero id on both sides and waits until each load
    /// callback has removed its id.
    /// </summary>
    IEnumerator Prepare_Enter()
    {
        mUI.ShowLoading();
        if (bm.PlayerTeam != null)
            Destroy(bm.PlayerTeam.gameObject);
        if (bm.EnemyTeam != null)
            Destroy(bm.EnemyTeam.gameObject);

        var pt = new GameObject("PlayerTeam");
        pt.AddComponent<BattleTeam>();
        bm.PlayerTeam = pt.GetComponent<BattleTeam>();
        bm.PlayerTeam.transform.SetParent(this.transform);
        bm.PlayerTeam.LeftSide = true;

        var et = new GameObject("EnemyTeam");
        et.AddComponent<BattleTeam>();
        bm.EnemyTeam = et.GetComponent<BattleTeam>();
        bm.EnemyTeam.transform.SetParent(this.transform);
        bm.EnemyTeam.LeftSide = false;

        bm.EnemyTeam.Against = bm.PlayerTeam;
        bm.PlayerTeam.Against = bm.EnemyTeam;

        HashSet<int> ids = new HashSet<int>();
        mPlayerData.ForEach(phase =>
        {
            phase.ForEach(obj => ids.Add(obj.heroId));
        });
        mEnemyData.ForEach(phase =>
        {
            phase.ForEach(obj => ids.Add(obj.heroId));
        });

        // The loop runs over a copy because the callback removes ids from the set while the
        // requests are still being issued.
        var temp = new HashSet<int>(ids);
        for(int i = 0; i < temp.Count; ++i)
            bm.Loader.LoadData(this, temp.ElementAt(i), id => ids.Remove(id));


        // Waits here with no timeout, so the state only advances after every requested id has
        // reported back.
        while (ids.Count > 0)
        {
            yield return null;
        }
        ChangeState(BattleState.StartLoading);
    }
    #endregion Prepare

    #region StartLoading
    /// <summary>
    /// Creates every character of every phase up front, passing side, slot index j and phase index
    /// i. Which phase appears is decided later through SetPhase.
    /// </summary>
    void StartLoading_Enter()
    {
        bm.LoadingStartTime = Time.realtimeSinceStartup;
        for (int i = 0; i < mPlayerData.Count; i++)
        {
            for (int j = 0; j < mPlayerData[i].Count; j++)
            {
                TELRIVIO.CommonHeroInfo heroInfo = mPlayerData[i][j];

                CreateCharacter(heroInfo, bm.Loader.GetData(heroInfo.heroId),
                    true, j, i, CharacterPrefab);
            }
        }
        for (int i = 0; i < mEnemyData.Count; i++)
        {
            for (int j = 0; j < mEnemyData[i].Count; j++)
            {
                TELRIVIO.CommonHeroInfo heroInfo = mEnemyData[i][j];

                CreateCharacter(heroInfo, bm.Loader.GetData(heroInfo.heroId),
                    false, j, i, CharacterPrefab);
            }
        }
    }

    void StartLoading_Update()
    {
        // Polled every frame until both teams report loaded and the background callback has fired.
        // The enemy stays hidden until StartPhase_Enter shows it.
        if (bm.PlayerTeam.LoadFinished && bm.EnemyTeam.LoadFinished && bgLoaded)
        {
            BattleBackground.GetInstance.BackgroundOn(true);
            bm.EnemyTeam.gameObject.SetActive(false);

            bm.EnemyTeam.CastUltimateSkillAutomatically = true;

            ChangeState(BattleState.StartPhase);
        }
    }

    /// <summary>
    /// Runs when StartLoading is left. The battle clock is started here and only resumed in
    /// UnderBattle_Enter, and it is paused again when UnderBattle ends.
    /// </summary>
    void StartLoading_Finally()
    {
        btsm.StartBattleTime();
        // A limit of zero or less turns the countdown off, and UnderBattle then never ends the
        // fight on time.
        btsm.IsCountDown = LimitTime > 0.0f;
        BattlePool.GetInstance.FlushLoadingTimeStatistics();

        RenderOrderManager.GetInstance.Init();

        mUI.SetAutoBtn(true, true, false);
        mUI.InitTimer(TELRIVIO.StageBaseInfo.GetInstance.GetBattleTime(mStageID));
        mUI.DropLoading();

        if (PopupGenerator.HasInstance)
            PopupGenerator.GetInstance.DropUiLoading(0,false);

        bm.PlayerTeam.SetPhase(mPlayerPhase, mEnemyPhase, false);
        // The enemy team gets mEnemyPhase for both phase arguments, while the player team gets its
        // own phase and the enemy's.
        bm.EnemyTeam.SetPhase(mEnemyPhase, mEnemyPhase, true);

        RenderOrderManager.GetInstance.Add(bm.PlayerTeam);
        RenderOrderManager.GetInstance.Add(bm.EnemyTeam);
        if (bm.GetLoadType == BattleDataLoaderFactory.LoaderType.fromOutGame)
            GoogleAnalyticsLog.GetInstance.StartStage(mStageID);

        // StartPhase_Enter waits until this opening flag is cleared before setting the camera to
        // idle.
        CameraContainer.GetInstance.opening = true;
    }
    #endregion StartLoading

    #region StartPhase
    IEnumerator StartPhase_Enter()
    {
        mUI.InitBattleUI(bm.PlayerTeam.Formation,
            bm.EnemyTeam.Formation);

        bm.EnemyTeam.gameObject.SetActive(true);
        bm.PlayerTeam.OnBattleReady();
        bm.EnemyTeam.OnBattleReady();
        bm.StartPhaseUpdator();
        StartCoroutine(mUI.OnPhaseStart(mPlayerPhase, mEnemyPhase));
        // The enemy walk-in runs alongside, but only the player's is awaited, so the enemy may
        // still be settling when the flow moves on.
        StartCoroutine(ReArangeForAppear(false));
        yield return StartCoroutine(ReArangeForAppear(true));

        while (CameraContainer.GetInstance.opening)
            yield return null;

        CameraContainer.GetInstance.idle = true;

        // The opening banner only plays for the first enemy phase.
        if (mEnemyPhase == 0)
        {
            StartCoroutine(mUI.Opening(1.0f));
        }
        
        // Each side's entry routine runs only when its phase-changed flag is set, and the flag is
        // cleared after it, so it does not repeat until the flag is set again.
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

        ChangeState(BattleState.UnderBattle);
    }
    #endregion StartPhase

    #region UnderBattle
    void UnderBattle_Enter()
    {
        bm.PlayerTeam.OnBattleStart();
        bm.EnemyTeam.OnBattleStart();

        btsm.ResumeBattleTime();
    }

    void UnderBattle_Update()
    {
        // The timeout is checked first and returns early, so a wipe-out in the same frame as the
        // timeout ends as ForceEnd. A limit of 0 never times out.
        if (LimitTime > 0.0f && btsm.BattleElapsedTime > LimitTime)
        {
            ChangeState(BattleState.ForceEnd);
            return;
        }

        // A team that is casting an ultimate is not judged yet, which lets the skill finish before
        // the fight ends. If both sides are wiped out, both checks request EndBattle.
        if (!bm.PlayerTeam.InUsingUltimateSkill && bm.PlayerTeam.IsAllDead)
        {
            ChangeState(BattleState.EndBattle);
        }
        if (!bm.EnemyTeam.InUsingUltimateSkill && bm.EnemyTeam.IsAllDead)
        {
            ChangeState(BattleState.EndBattle);
        }
    }

    void UnderBattle_Finally()
    {
        btsm.PauseBattleTime();
    }
    #endregion UnderBattle

    #region ForceEnd
    /// <summary>
    /// Shuts down both teams and clears bullets, then plays the ending animation. Only a battle
    /// loaded from outside the game shows a result and sends the end event.
    /// </summary>
    IEnumerator ForceEnd_Enter()
    {
        CameraContainer.GetInstance.idle = false;

        bm.PlayerTeam.OnBattlePrepareEndPhase();
        bm.EnemyTeam.OnBattlePrepareEndPhase();
        //남아있는 캐릭터는 상태 종료
        bm.PlayerTeam.OnBattleEndPhase(false);
        bm.EnemyTeam.OnBattleEndPhase(false);

        bm.BroadcastClearPhaseEvent(mEnemyPhase);

        BattlePool.GetInstance.ClearBattleBullet();
        btsm.ResumeScene();

        yield return StartCoroutine(mUI.Ending(1.0f));
        if (bm.GetLoadType == BattleDataLoaderFactory.LoaderType.fromOutGame)
        {
            // A give-up is always a Defeat, and its end event goes out after the result screen
            // closes with the last flag false. A timeout sends its event before the result with
            // the last flag true.
            if(giveUp)
            {
                LitJson.JsonData data = new LitJson.JsonData();
                data["battle_result"] = (int)BattleType.Defeat;
                yield return StartCoroutine(mUI.ShowResult(data, () =>
                {
                    RenderOrderManager.GetInstance.Init();
                    BattleBackground.GetInstance.BackgroundOn(false);

                    bm.PlayerTeam.OnBattleEnd();
                    bm.EnemyTeam.OnBattleEnd();
                    bm.Loader.OnEndBattle(bm);

                    mUI.gameObject.SetActive(false);
                }));

                bm.BroadcastEndBattleEvent(mEnemyPhase, false, false);
            }
            else
            {
                LitJson.JsonData data = new LitJson.JsonData();
                data["battle_result"] = (IsForceEndWin ? (int)BattleType.Survive : (int)BattleType.Defeat);

                if (IsForceEndWin)
                    bm.BroadcastEndBattleEvent(mEnemyPhase, true, true);
                else
                    bm.BroadcastEndBattleEvent(mEnemyPhase, false, true);

                yield return StartCoroutine(mUI.ShowResult(data, () =>
                {
                    RenderOrderManager.GetInstance.Init();
                    BattleBackground.GetInstance.BackgroundOn(false);

                    bm.PlayerTeam.OnBattleEnd();
                    bm.EnemyTeam.OnBattleEnd();

                    bm.Loader.OnEndBattle(bm);
                    mUI.gameObject.SetActive(false);
                }));
            }
        }
    }
    #endregion ForceEnd

    #region EndBattle


    IEnumerator EndBattle_Enter()
    {
        CameraContainer.GetInstance.idle = false;

        bm.PlayerTeam.OnBattlePrepareEndPhase();
        bm.EnemyTeam.OnBattlePrepareEndPhase();
        //남아있는 캐릭터 상태 종료
        bm.PlayerTeam.OnBattleEndPhase(false);
        bm.EnemyTeam.OnBattleEndPhase(false);

        bm.BroadcastClearPhaseEvent(mEnemyPhase);

        BattlePool.GetInstance.ClearBattleBullet();
        btsm.ResumeScene();

        yield return StartCoroutine(mUI.Ending(1.0f));
        // The winner is read again after the ending animation, using the enemy death states as
        // they are at that point.
        if (bm.GetLoadType == BattleDataLoaderFactory.LoaderType.fromOutGame)
        {
            LitJson.JsonData data = new LitJson.JsonData();
            data["battle_result"] = (IsPlayerTeamWin ? (int)BattleType.Survive : (int)BattleType.Defeat);

            if (IsPlayerTeamWin)
                bm.BroadcastEndBattleEvent(mEnemyPhase, true, false);
            else
                bm.BroadcastEndBattleEvent(mEnemyPhase, false, false);

            yield return StartCoroutine(mUI.ShowResult(data, () =>
            {
                RenderOrderManager.GetInstance.Init();
                // Only this end path stops the phase updater inside the result callback. The
                // ForceEnd callbacks leave it running.
                bm.StopPhaseUpdator();

                BattleBackground.GetInstance.BackgroundOn(false);

                bm.PlayerTeam.OnBattleEnd();
                bm.EnemyTeam.OnBattleEnd();

                bm.Loader.OnEndBattle(bm);
                mUI.gameObject.SetActive(false);
            }));
        }
    }
    #endregion EndBattle
}
