/*
 * Runs the screen overlay for a cinematic battle: opening and closing panel slides, a pause window
 * that freezes game speed, a timer, a phase progress gauge, a gold counter, reward boxes dropped
 * by defeated enemies, a stage-name banner, a fade panel, letterbox bars and submission of the
 * battle result to the server. Initialize wires the buttons, lays out the phase markers and builds
 * an empty drop plan. InitNormalBattle can then rebuild that plan from reward materials.
 * InitReward spreads material IDs over enemy phases and random enemy slots in matDic, and OnDie
 * reads that plan to spawn box animations. ShowResult posts the result and polls the waitResponse
 * flag until ResponseBattleResult or OnFailed clears it, then opens the result window.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Linq;
using System.Collections.Generic;
using LitJson;
using TELRIVIO;

/// <summary>
/// Builds on BattleUIInterface: it calls the base Initialize, OnPhaseStart and OnDie, and empties
/// the inherited bcToDamageBar map in Ending.
/// </summary>
public class CinemaBattleUI : BattleUIInterface
{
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
    private BattleLoading loading;

    [SerializeField]
    private UIButton optionBtn;
    [SerializeField]
    private UIButton continueBtn;
    [SerializeField]
    private UIButton exitBtn;
    [SerializeField]
    private GameObject pauseWindow;

    [SerializeField]
    private Transform boxParent;
    [SerializeField]
    private GameObject normalBox;
    [SerializeField]
    private GameObject rareBox;
    [SerializeField]
    private GameObject highLightNoramlBox;
    [SerializeField]
    private GameObject highLightRareBox;
    [SerializeField]
    private GameObject highlightreward;
    [SerializeField]
    private UILabel rewardLabel;
    [SerializeField]
    private UILabel goldLabel;


    [SerializeField]
    private UILabel timerLabel;

    [SerializeField]
    private GameObject[] phaseObjects;
    [SerializeField]
    private GameObject[] phaseLines;
    [SerializeField]
    private UIGrid phaseGrid;
    [SerializeField]
    private UIGrid phaseLineGrid;
    [SerializeField]
    private Transform phaseIcon;
    [SerializeField]
    private UISprite phaseGage;

    [SerializeField]
    private SJLabel StageNameLabel;
    [SerializeField]
    private GameObject StageName;
    [SerializeField]
    private UIPanel FadePanel;

    [SerializeField]
    private GameObject CinematicBarUp;
    [SerializeField]
    private GameObject CinematicBarLow;
    [SerializeField]
    private Vector3 CinematicBarOffPos;
    [SerializeField]
    private Vector3 CinematicBarOnPos;

    [SerializeField]
    private NormalBattleResult resultUI;

    /// <summary>
    /// Used as a key into stage base data and parsed with int.Parse in ShowResult, so it must hold
    /// an integer string there or the parse throws.
    /// </summary>
    public string mStageID;
    /// <summary>
    /// Fetched from the battle state's GameObject in Initialize. It is the target of the exit
    /// button, decides how speed resumes after a pause and supplies the current enemy phase when
    /// looking up drops.
    /// </summary>
    private CinemaBattleStateMachine CBSM;

    /// <summary>
    /// These three fields pass the server reply to ShowResult. ShowResult sets waitResponse before
    /// sending, and either callback clears it. requestSucced tells which callback ran, and
    /// responseData keeps the reply for the win screen.
    /// </summary>
    private bool waitResponse = false;
    private bool requestSucced = false;
    private JsonData responseData = null;

    /// <summary>
    /// Game speed saved when the pause window opens, so SetPauseWindow can restore it when the
    /// window closes.
    /// </summary>
    private float defaultGameSpeed;

    /// <summary>
    /// Base time for the timer display, set by InitTimer. UpdateTimer adds elapsed seconds to it or
    /// subtracts them from it.
    /// </summary>
    private TimeSpan intiTime;

    /// <summary>
    /// Counted in real time through Time.unscaledDeltaTime in PhaseAni, so Time.timeScale does not
    /// slow the icon move.
    /// </summary>
    [SerializeField]
    private float PhaseMoveDuration = 1f;

    /// <summary>
    /// JsonData is set to false at startup. InitNormalBattle reads this field, and Initialize
    /// assigns it from the extra data.
    /// </summary>
    private JsonData mExtraData = false;

    /// <summary>
    /// Drop plan rebuilt by every InitReward call. Keys run from 0 to sector count minus 1. Each
    /// string in an inner list becomes one box when the enemy in that formation slot dies during
    /// that phase.
    /// </summary>
    private Dictionary<
        int /* phase */, 
        Dictionary
        < 
            int /* formationIndex */, 
            List<string> /* matIDs */
        >
    > matDic = null;


    /// <summary>
    /// Boxes still animating for each dying enemy. A list's count gives each new box its slot
    /// index, and an entry is removed once its list empties.
    /// </summary>
    private Dictionary<BattleCharacter, List<GameObject>> boxDic;
    /// <summary>
    /// Kept as a float so small per-frame gauge increments add up before the width is cut to an
    /// int.
    /// </summary>
    private float gageSize;

    /// <summary>
    /// Clears the response flags before the base setup, then binds the buttons. Option pauses,
    /// continue resumes, and exit resumes, gives up, then forces the ForceEnd state. NGUI runs an
    /// onClick list in list order, so the speed is restored before the state machine is told to
    /// end. The phase markers are sized by enemy wave count, and an empty drop plan is built so
    /// matDic exists before the first death.
    /// </summary>
    public override void Initialize(string stageID, List<List<CommonHeroInfo>> playerData, List<List<CommonHeroInfo>> enemyData, BattleStateInterface battleState, JsonData extraData)
    {
        waitResponse = false;
        requestSucced = false;

        base.Initialize(stageID, playerData, enemyData, battleState, extraData);

        mStageID = stageID;
        mExtraData = extraData;
        CBSM = battleState.GetComponent<CinemaBattleStateMachine>();

        // NGUI's EventDelegate finds the method by name through reflection, so renaming
        // SetPauseWindow would leave this delegate unbound.
        EventDelegate showOption = new EventDelegate(this, "SetPauseWindow");
        // Binds the bool argument of SetPauseWindow; the continue button below gets the same
        // method with false.
        showOption.parameters[0].value = true;
        optionBtn.onClick = new List<EventDelegate> { showOption };

        EventDelegate hideOption = new EventDelegate(this, "SetPauseWindow");
        hideOption.parameters[0].value = false;
        continueBtn.onClick = new List<EventDelegate> { hideOption };

        // ChangeStateFromBM takes the target state and the transition mode as its two parameters,
        // bound here as ForceEnd with Overwrite.
        EventDelegate exitCBSM = new EventDelegate(CBSM, "ChangeStateFromBM");
        exitCBSM.parameters[0].value = CinemaBattleStateMachine.BattleState.ForceEnd;
        exitCBSM.parameters[1].value = MonsterLove.StateMachine.StateTransition.Overwrite;

        EventDelegate surrendered = new EventDelegate(battleState, "GiveUp");
        exitBtn.onClick = new List<EventDelegate> { hideOption, surrendered, exitCBSM };

        InitPhaseObject(enemyData.Count);
        // An empty list still shows the box and gold counters and resets them to zero. Every phase
        // receives floor(share × 0) = 0 boxes, so no enemy drops anything until InitNormalBattle
        // replaces the plan.
        InitReward(new List<string>());
    }

    /// <summary>
    /// Must run after Initialize, because it reads mExtraData and rebuilds the plan using mStageID.
    /// Without reward.materials it keeps an empty plan. Otherwise each entry is expanded into count
    /// copies of its mbase ID: entries A with count 2 and B with count 1 give [A, A, B]. That list
    /// is then shuffled.
    /// </summary>
    public void InitNormalBattle()
    {
        if (mExtraData == null)
        {
            InitReward(new List<string>());
        }
        else if (!mExtraData.HasField("reward"))
        {
            InitReward(new List<string>());
        }
        else if (!mExtraData.GetField("reward").HasField("materials"))
        {
            InitReward(new List<string>());
        }
        else
        {
            JsonData materials = mExtraData.GetField("reward").GetField("materials");
            List<string> matArray = new List<string>();
            for(int i=0; i<materials.Count; ++i)
            {
                for(int j=0; j<(Int32)materials[i].GetField("count"); ++j)
                {
                    matArray.Add(materials[i].GetField("mbase").ToString());
                }
            }


            System.Random rnd = new System.Random();
            // Sorting by a random key per item shuffles the list. InitReward hands IDs to phases
            // in list order, so the shuffle decides which phase gets which material.
            matArray = matArray.OrderBy(item => rnd.Next()).ToList();
            InitReward(matArray);
        }
    }

    /// <summary>
    /// Opening saves the current speed and sets it to 0. On closing, a saved speed of 0 during
    /// UnderBattle means the window was opened while the game was already frozen. In that case
    /// CurrentGameSpeed is restored so the battle does not stay stopped; otherwise the saved speed
    /// comes back.
    /// </summary>
    private void SetPauseWindow(bool on)
    {
        if (on)
        {
            defaultGameSpeed = BattleTimeScaleManager.GetInstance.GameSpeed;
            BattleTimeScaleManager.GetInstance.GameSpeed = 0f;
        }
        else
        {
            if (defaultGameSpeed == 0f && CBSM.IsStateOf(CinemaBattleStateMachine.BattleState.UnderBattle))
            {
                BattleTimeScaleManager.GetInstance.GameSpeed = BattleTimeScaleManager.GetInstance.CurrentGameSpeed;
            }
            else
            {
                BattleTimeScaleManager.GetInstance.GameSpeed = defaultGameSpeed;
            }
        }
        pauseWindow.SetActive(on);
    }

    public override void ShowLoading()
    {
        loading.gameObject.SetActive(true);
    }

    public override void DropLoading()
    {
        loading.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows only the Minutes and Seconds parts, with seconds padded to two digits. 95 s shows
    /// "1:35", and 3700 s shows "1:40" because the hour part is dropped.
    /// </summary>
    public override void InitTimer(float initSec)
    {
        intiTime = TimeSpan.FromSeconds(initSec);
        timerLabel.text = string.Format("{0}:{1}", intiTime.Minutes.ToString(), intiTime.Seconds.ToString("00"));
    }

    /// <summary>
    /// totalSec is the elapsed battle time. With an initial 90 s and 30.5 s elapsed, counting down
    /// shows 59.5 s as "0:59", and counting up shows 120.5 s as "2:00".
    /// </summary>
    public override void UpdateTimer(float totalSec, bool countDown)
    {
        if(countDown)
        {
            TimeSpan now = intiTime - TimeSpan.FromSeconds(totalSec);
            timerLabel.text = string.Format("{0}:{1}", now.Minutes.ToString(), now.Seconds.ToString("00"));
        }
        else
        {
            TimeSpan now = intiTime + TimeSpan.FromSeconds(totalSec);
            timerLabel.text = string.Format("{0}:{1}", now.Minutes.ToString(), now.Seconds.ToString("00"));            
        }
    }

    /// <summary>
    /// The stage-name banner finishes first, taking up to two seconds. The lower slide then starts
    /// without being awaited, so the coroutine ends when the upper slide ends.
    /// </summary>
    public override IEnumerator Opening(float speed)
    {
        yield return StartCoroutine(ShowStageName());

        upperUI.SetActive(true);
        lowerUI.SetActive(true);
        StartCoroutine(lowerOpenAni.Animation());
        yield return StartCoroutine(upperOpenAni.Animation());
    }

    public override void InitBattleUI(List<BattleCharacter> player, List<BattleCharacter> enemy)
    {
        //Do Nothing.
    }

    /// <summary>
    /// Refreshes each thumbnail by formation index, and passes null to slots beyond the player
    /// formation so they are cleared. The gauge animation runs beside the base phase start instead
    /// of delaying it.
    /// </summary>
    public override IEnumerator OnPhaseStart(int playerPhase, int enemyPhase)
    {
        for(int fi=0; fi<thumbnails.Length; ++fi)
        {
            if (fi < BattleManager.GetInstance.PlayerTeam.Formation.Count)
            {
                thumbnails[fi].InitCharacterUI(BattleManager.GetInstance.PlayerTeam.Formation[fi]);
            }
            else
            {
                thumbnails[fi].InitCharacterUI(null);
            }
        }

        StartCoroutine(PhaseAni(enemyPhase));

        yield return StartCoroutine(base.OnPhaseStart(playerPhase, enemyPhase));
    }

    public override IEnumerator OnPhaseEndWithWin(int currentEnemyPhase)
    {
        // Starts the gold count-up for the enemy phase just cleared, using that sector's Gold
        // value.
        GoldAcquired(currentEnemyPhase);
        yield return null;
    }

    public override IEnumerator OnPhaseEndWithLose(int currentPlayerPhase)
    {
        yield return null;
    }

    /// <summary>
    /// Resets the damage bars' buffs and phase state and clears the map before the panels slide
    /// away. Only the upper slide is awaited before both panels are hidden.
    /// </summary>
    public override IEnumerator Ending(float speed)
    {
        foreach (KeyValuePair<BattleCharacter, DamageBarUI> db in bcToDamageBar)
        {
            db.Value.ResetBuffs();
            db.Value.OnPhaseEnd();
        }

        bcToDamageBar.Clear();

        StartCoroutine(lowerCloseAni.Animation());
        yield return StartCoroutine(upperCloseAni.Animation());
        upperUI.SetActive(false);
        lowerUI.SetActive(false);
    }

    /// <summary>
    /// Only enemy deaths drop boxes. After the base death handling and the delay in battle time,
    /// the plan is read at matDic[current enemy phase][formation slot]. Each planned material
    /// starts its own box animation without waiting. A material equal to the current target item
    /// gets the highlight style, and isNormalBox picks normal or rare.
    /// </summary>
    public override IEnumerator OnDie(BattleCharacter defender, float delay)
    {
        yield return StartCoroutine(base.OnDie(defender, delay));
        yield return StartCoroutine(BattleTimeScaleManager.GetInstance.WaitForSeconds(delay));

        //Check box drop event trigger
        if ((BattleManager.HasInstance) && 
            (defender.Team == BattleManager.GetInstance.EnemyTeam))
        {
            // IndexOf returns -1 for a defender not in the formation, and -1 matches no planned
            // slot.
            int formationIndex = defender.Team.Formation.IndexOf(defender);

            List<string> matList = null;
            Dictionary<int, List<string>> matPerPhase;
            // A phase or slot with no planned drops leaves matList null, so nothing spawns.
            if (matDic.TryGetValue(CBSM.mEnemyPhase, out matPerPhase))
            {
                matPerPhase.TryGetValue(formationIndex, out matList);
            }
            
            if (matList != null)
            {
                for(int i=0; i<matList.Count; ++i)
                {
                    if (TargetItemHolder.GetInstance.TargetItem != null
                        && TargetItemHolder.GetInstance.TargetItem == matList[i])
                    {
                        //타겟아이템은 box highlight이미지로 달아준다.
                        if (isNormalBox(matList[i]))
                        {
                            StartCoroutine(BoxAnimation(defender, BoxType.highlightNormal));
                        }
                        else
                        {
                            StartCoroutine(BoxAnimation(defender, BoxType.highlightRare));
                        }
                    }
                    else
                    {
                        if (isNormalBox(matList[i]))
                        {
                            StartCoroutine(BoxAnimation(defender, BoxType.normal));
                        }
                        else
                        {
                            StartCoroutine(BoxAnimation(defender, BoxType.rare));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets waitResponse before sending so the wait loop cannot pass before a callback runs.
    /// Experience and level are read before the request because ResponseBattleResult overwrites
    /// them in PlayerContext. The win screen receives these earlier values with the reply.
    /// </summary>
    public override IEnumerator ShowResult(JsonData data, Action onFinish)
    {
        waitResponse = true;
        JsonData request = new JsonData();

        request["stage"] = int.Parse(mStageID);
        request["battle_result"] = data["battle_result"];
        if (data.HasField("clear_rank"))
        {
            request["clear_rank"] = data["clear_rank"];
        }
        else
        {
            // A caller that gives no clear rank is sent as rank 0.
            request["clear_rank"] = 0;
        }
        // The server also receives how many player characters died.
        request["dead_count"] = BattleManager.GetInstance.PlayerTeam.GetDeadCount;
        
        int preExp = PlayerContext.GetInstance.Exp;
        int preLevel = PlayerContext.GetInstance.Level;

        //전투결과데이터 수집
        resultUI.BeforeResultProtocoll(this.mStageID);

        // ResponseBattleResult is the success callback and OnFailed the failure callback; each
        // clears waitResponse.
        NetworkManager.GetInstance.RequestProtocol2("battle_result", request,
            ResponseBattleResult, OnFailed, true, true);

        // Polls once per frame until one of the two callbacks clears the flag.
        while (waitResponse)
        {
            yield return null;
        }
        // Without a server response there is no result to show, so the caller is told to finish.
        if (!requestSucced)
        {
            if (onFinish != null)
            {
                onFinish();
            }
            yield break;
        }
        // Holds the result window back while a level-up popup is still on screen.
        while(PopupGenerator.GetInstance.showingLvUp)
        {
            yield return null;
        }

        resultUI.gameObject.SetActive(true);

        resultUI.gameObject.SetActive(true);
        // battle_result 1 means a win.
        if ((int)data["battle_result"] == 1)
        {
            resultUI.OnWin(this.mStageID, responseData, preExp, preLevel, onFinish);
        }
        else
        {
            resultUI.OnLose(this.mStageID, onFinish);
        }
    }

    /// <summary>
    /// Keeps the reply for the win screen and marks success. It then applies each entrance and
    /// complete limit under stage_limit and stage_type_limit where present, and overwrites account
    /// level and experience. It also logs the reward gold and records this stage as the last one
    /// played.
    /// </summary>
    private void ResponseBattleResult(JsonData data)
    {
        responseData = data;

        requestSucced = true;
        waitResponse = false;

        if (data.HasField("stage_limit"))
        {
            if (data.GetField("stage_limit").HasField("entrance"))
            {
                PlayRecords.GetInstance.UpdateEntaranceLimit(data.GetField("stage_limit").GetField("entrance"));
            }
            if (data.GetField("stage_limit").HasField("complete"))
            {
                PlayRecords.GetInstance.UpdateCompleteLimit(data.GetField("stage_limit").GetField("complete"));
            }
        }
        if (data.HasField("stage_type_limit"))
        {
            if (data.GetField("stage_type_limit").HasField("entrance"))
            {
                PlayRecords.GetInstance.UpdateEntaranceLimit(data.GetField("stage_type_limit").GetField("entrance"));
            }
            if (data.GetField("stage_type_limit").HasField("complete"))
            {
                PlayRecords.GetInstance.UpdateCompleteLimit(data.GetField("stage_type_limit").GetField("complete"));
            }
        }
        
        if (data.HasField("account_lv"))
        {
            PlayerContext.GetInstance.Level = (int)data.GetField("account_lv");
        }
        if (data.HasField("account_exp"))
        {
            PlayerContext.GetInstance.Exp = (int)data.GetField("account_exp");
        }

        // Reports gold only when the reply has a reward.gold value, cast to int.
        if (data.HasField("reward") && data["reward"].HasField("gold"))
        {
            JsonData goldObj = data["reward"]["gold"];
            if (goldObj != null)
            {
                GoogleAnalyticsLog.GetInstance.EarnGoldInStage(this.mStageID, (int)goldObj);
            }
        }

        PlayRecords.GetInstance.UpdateLastStage(mStageID);
    }

    /// <summary>
    /// A failed request ends the wait with requestSucced false, so ShowResult calls onFinish and
    /// shows nothing.
    /// </summary>
    private void OnFailed(string msg)
    {
        requestSucced = false;
        waitResponse = false;
        Debug.Log(msg);
    }

    /// <summary>
    /// Reads Sector[enemyPhase].Gold from the stage base data. Any exception in that lookup or in
    /// the int cast is swallowed, and no gold animation starts.
    /// </summary>
    public void GoldAcquired(int enemyPhase)
    {
        try
        {
            int amount = (int)StageBaseInfo.GetInstance.GetJsonData().GetField(mStageID).GetField("Sector")[enemyPhase].GetField("Gold");
            StartCoroutine(GoldUpAni(amount));
        }
        catch
        {
        }
    }

    /// <summary>
    /// Counts up from the label's current number over about one second of scaled Time.deltaTime.
    /// Starting at 100 and adding 50, the label reads 125 halfway through, and the last line sets
    /// the exact total of 150. The label must hold an integer for int.Parse; InitReward sets it to
    /// "0".
    /// </summary>
    private IEnumerator GoldUpAni(int amount)
    {
        int startAmount = int.Parse(goldLabel.text);
        float elapse = 0;

        while (elapse < 1)
        {
            elapse += Time.deltaTime;
            goldLabel.text = (startAmount + Mathf.FloorToInt(amount * elapse)).ToString();
            yield return null;
        }
        goldLabel.text = (startAmount + amount).ToString();
    }

    /// <summary>
    /// Replaces both dictionaries and gives each stage sector an empty phase entry. Boxes are
    /// shared among phases in proportion to the first enemy status change of each phase, and the
    /// last phase takes whatever is left. Each box is then given to a random monster slot of its
    /// phase, using material IDs in list order.
    /// </summary>
    private void InitReward(List<string> matIds)
    {
        boxDic = new Dictionary<BattleCharacter, List<GameObject>>();
        matDic = new Dictionary<int, Dictionary<int, List<string>>>();
        int totalPhase = StageBaseInfo.GetInstance.GetJsonData().GetField(mStageID).GetField("Sector").Count;

        for (int i = 0; i < totalPhase; i++)
        {
            matDic.Add(i, new Dictionary<int, List<string>>());
        }

        // Even on this path matDic holds an empty entry for every phase, so OnDie lookups find no
        // drops.
        if (matIds == null)
        {
            //여러가지 문제로 인해 아이템 드랍이 무시됨.
            //박스내에 아이템이 나오면 안됨 (코드상으로)
            boxParent.gameObject.SetActive(false);
            goldLabel.transform.parent.gameObject.SetActive(false);
            return;
        }

        // Shows the box and gold counters and resets them, hiding the target-item marker until a
        // highlighted box lands.
        boxParent.gameObject.SetActive(true);
        goldLabel.transform.parent.gameObject.SetActive(true);
        highlightreward.SetActive(false);
        rewardLabel.text = "0";
        goldLabel.text = "0";

        List<int> boxPerPhase = new List<int>();
        List<float> statusChanges = new List<float>();
        for (int i = 0; i < totalPhase; i++)
        {
            //hp.status.change로 나온 숫자만큼 box를 비율대로 각 웨이브에 분배해주면 됨.
            statusChanges.Add(StageBaseInfo.GetInstance.GetEnemyStatusChange(mStageID, i)[0]);
        }

        float statusChangesSum = 0;
        statusChanges.ForEach(s => statusChangesSum += s);

        int totalWaveBox = 0;
        // With status changes 1, 2 and 3 (sum 6) and 10 materials, phase 0 gets floor(10/6) = 1
        // and phase 1 gets floor(20/6) = 3. The last phase then takes 10 − 4 = 6, so the total
        // always matches the material count.
        for (int i = 0; i < totalPhase - 1; i++)
        {
            //소숫점 반올림 방식에 의해 몇개를 놓치는 경우가 있어서 그 부분을 조정해줌.
            boxPerPhase.Add(Mathf.FloorToInt(statusChanges[i] / statusChangesSum * matIds.Count));
            totalWaveBox += boxPerPhase[i];
        }
        boxPerPhase.Add(matIds.Count - totalWaveBox);

        int prev = 0;
        for (int wi = 0; wi < totalPhase; wi++)
        {
            // The monster count of the sector sets the range of formation slots that can hold
            // drops.
            int monsterCount = StageBaseInfo.GetInstance.GetJsonData().GetField(mStageID).GetField("Sector")[wi].GetField("Monster").Count;

            for (int bi = 0; bi < boxPerPhase[wi]; bi++)
            {
                // Unity's integer Random.Range excludes the upper bound, so the slot falls in 0 to
                // monsterCount − 1, matching the formation indexes used in OnDie.
                int boxPerMonster = UnityEngine.Random.Range(0, monsterCount);

                if (matDic[wi].ContainsKey(boxPerMonster) == false)
                {
                    matDic[wi].Add(boxPerMonster, new List<string>());
                }

                // prev walks through matIds once across all phases, taking the next ID for each
                // box.
                matDic[wi][boxPerMonster].Add(matIds[prev]);
                prev += 1;
            }
        
        }
    }

    /// <summary>
    /// Registers the box under its defender before animating it. The defender's active box count
    /// minus one is its slot index, passed with the normal box transform to
    /// RewardBox.StartAnimation. Once the animation ends, a highlighted box shows the target-item
    /// marker. The box is then removed from the registry, the reward counter goes up by one and the
    /// object is destroyed.
    /// </summary>
    private IEnumerator BoxAnimation(BattleCharacter defender, BoxType boxType)
    {
        GameObject go = IntantiateReward(defender, boxType);
        if (boxDic.ContainsKey(defender) == false)
        {
            boxDic.Add(defender, new List<GameObject>());
        }

        boxDic[defender].Add(go);

        go.SetActive(true);
        yield return StartCoroutine(go.GetComponent<RewardBox>().StartAnimation(defender, boxDic[defender].Count - 1, normalBox.transform));
        if (boxType == BoxType.highlightNormal || boxType == BoxType.highlightRare)
        {
            highlightreward.SetActive(true);
        }
        boxDic[defender].Remove(go);
        if (boxDic[defender].Count == 0)
        {
            boxDic.Remove(defender);
        }
        go.SetActive(false);
        rewardLabel.text = (int.Parse(rewardLabel.text) + 1).ToString();

        Destroy(go);
    }

    /// <summary>
    /// Reads fixed character positions of the ID. Characters 3–4 equal to "03" give true. With
    /// "01", the digit at position 5 chooses a threshold: 3 for values 1–3 and 5 for values 4–6.
    /// The digit at position 2 must not exceed it. For example, '4' at position 2, "01" at
    /// positions 3–4 and '2' at position 5 gives false. Any other code gives false, which OnDie
    /// treats as rare.
    /// </summary>
    private bool isNormalBox(string id)
    {
        string bosstype = id.Substring(3, 2);
        if (bosstype.Equals("03"))
        {
            return true;
        }
        else if (bosstype.Equals("01"))
        {
            int world = int.Parse(id.Substring(5, 1));
            int normal = int.Parse(id.Substring(2, 1));

            switch(world)
            {
                case 1:
                    if(normal <= 3)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                case 2:
                    if (normal <= 3)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                case 3:
                    if (normal <= 3)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                case 4:
                    if (normal <= 5)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                case 5:
                    if (normal <= 5)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                case 6:
                    if (normal <= 5)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
            }
        }

        return false;
    }

    /// <summary>
    /// Instantiates the prefab matching the box type at the origin and parents it under boxParent.
    /// Transform.SetParent keeps world scale by default, so the local scale is reset to one
    /// afterwards.
    /// </summary>
    private GameObject IntantiateReward(BattleCharacter bc, BoxType boxType)
    {
        GameObject result = null;

        switch (boxType)
        {
            case BoxType.normal:
                result = Instantiate(normalBox, Vector3.zero, Quaternion.identity) as GameObject;
                break;
            case BoxType.rare:
                result = Instantiate(rareBox, Vector3.zero, Quaternion.identity) as GameObject;
                break;
            case BoxType.highlightNormal:
                {
                    result = Instantiate(highLightNoramlBox, Vector3.zero, Quaternion.identity) as GameObject;
                    break;
                }

            case BoxType.highlightRare:
                result = Instantiate(highLightRareBox, Vector3.zero, Quaternion.identity) as GameObject;
                break;
        }

        result.transform.SetParent(boxParent);
        result.transform.localScale = Vector3.one;

        return result;
    }

    private void InitPhaseObject(int totalPhase)
    {
        for (int i = 0; i < phaseObjects.Length; i++)
        {
            phaseObjects[i].SetActive(i < totalPhase);
        }
        phaseGrid.repositionNow = true;
        phaseGrid.onReposition += OnReposition;

        for (int i = 0; i < phaseLines.Length; i++)
        {
            phaseLines[i].SetActive(i < totalPhase - 1);
        }
        phaseLineGrid.repositionNow = true;
    }

    /// <summary>
    /// Puts the gauge one unit above the first marker with zero width and moves the icon there. It
    /// then unsubscribes, so later grid layouts do not wipe the progress.
    /// </summary>
    private void OnReposition()
    {
        gageSize = 0;
        phaseGage.transform.localPosition = phaseObjects[0].transform.localPosition + new Vector3(0, 1);
        phaseGage.width = 0;
        phaseIcon.localPosition = phaseObjects[0].transform.localPosition;
        phaseGrid.onReposition -= OnReposition;
    }

    /// <summary>
    /// Moves the icon straight from its current position to marker currentPhase. The gauge grows
    /// each frame by the change in horizontal progress, so it stretches as far as the icon moves.
    /// With the icon at x = 0, a target at x = 200 and duration 1, the icon reaches x = 50 at 0.25
    /// s and the gauge grows by 50. At the end the width is set to the full distance from the first
    /// marker.
    /// </summary>
    private IEnumerator PhaseAni(int currentPhase)
    {
        float time = 0;
        Vector3 startPos = phaseIcon.localPosition;
        Vector3 targetPos = phaseObjects[currentPhase].transform.localPosition;

        Vector3 totalAmount = targetPos - phaseObjects[0].transform.localPosition;
        Vector3 stepAmount = targetPos - phaseIcon.localPosition;
        float prev = 0;
        while (true)
        {
            time += Time.unscaledDeltaTime;
            if (time >= PhaseMoveDuration)
            {
                phaseIcon.localPosition = targetPos;
                gageSize = totalAmount.x;
                phaseGage.width = (int)gageSize;
                yield break;
            }

            phaseIcon.localPosition = startPos + (stepAmount * time / PhaseMoveDuration);
            gageSize += (stepAmount.x * time / PhaseMoveDuration - prev);
            phaseGage.width = (int)gageSize;
            prev = stepAmount.x * time / PhaseMoveDuration;
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Runs only when a label is assigned. The localisation key comes from StageBaseInfo.GetName,
    /// and the banner stays up for two seconds of battle time.
    /// </summary>
    private IEnumerator ShowStageName()
    {
        if (StageNameLabel != null)
        {
            string SID = BattleManager.GetInstance.StageId;
            
            if (SID.Substring(0, 1) == "1" || SID.Substring(0, 1) == "2") //Only Normal & Event Stages
            { 
                StageNameLabel.SetTextByKey(StageBaseInfo.GetInstance.GetName(SID));
                StageName.SetActive(true);

                yield return StartCoroutine(BattleTimeScaleManager.GetInstance.WaitForSeconds(2f));

                StageName.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Activates the panel and raises alpha from 0 to 1 using BattleTimeScaleManager's deltaTime.
    /// Any overshoot on the last frame is set back to exactly 1.
    /// </summary>
    public IEnumerator FadeIn(float duration)
    {
        FadePanel.gameObject.SetActive(true);
        BattleTimeScaleManager BTSM = BattleTimeScaleManager.GetInstance;
        float time = 0;
        while (true)
        {
            time += BTSM.deltaTime;           
            FadePanel.alpha = time / duration;
            if(time >= duration)
            {
                FadePanel.alpha = 1;
                yield break;
            }
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Lowers alpha to 0 over the duration but leaves the panel active, unlike ImmediateFadeOut,
    /// which also deactivates it.
    /// </summary>
    public IEnumerator FadeOut(float duration)
    {
        BattleTimeScaleManager BTSM = BattleTimeScaleManager.GetInstance;
        float time = 0;
        while (true)
        {
            time += BTSM.deltaTime;
            FadePanel.alpha = 1f - time / duration;
            if (time >= duration)
            {
                FadePanel.alpha = 0f;
                yield break;
            }
            yield return new WaitForEndOfFrame();
        }
    }

    public void ImmediateFadeIn()
    {
        FadePanel.gameObject.SetActive(true);
        FadePanel.alpha = 1f;
    }

    public void ImmediateFadeOut()
    {
        FadePanel.alpha = 0f;
        FadePanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Slides the upper bar in a straight line from its off position to its on position. The lower
    /// bar mirrors it by negating the whole local position. The last step can pass the on position
    /// because elapse may exceed duration, so both bars are set to their exact final positions
    /// afterwards.
    /// </summary>
    public IEnumerator OpenCinematicBar(float duration)
    {
        CinematicBarUp.SetActive(true);
        CinematicBarLow.SetActive(true);

        float elapse = 0;
        Vector3 movePerSec = (CinematicBarOnPos - CinematicBarOffPos) / duration;
        while(elapse < duration)
        {
            elapse += BattleTimeScaleManager.GetInstance.deltaTime;
            CinematicBarUp.transform.localPosition = CinematicBarOffPos + movePerSec * elapse;
            CinematicBarLow.transform.localPosition = -CinematicBarUp.transform.localPosition;
            yield return null;
        }

        CinematicBarUp.transform.localPosition = CinematicBarOnPos;
        CinematicBarLow.transform.localPosition = -CinematicBarOnPos;
    }

    /// <summary>
    /// Reverses OpenCinematicBar from on to off, sets the exact off positions, then hides both
    /// bars.
    /// </summary>
    public IEnumerator CloseCinematicBar(float duration)
    {
        float elapse = 0;
        Vector3 movePerSec = (CinematicBarOffPos - CinematicBarOnPos) / duration;
        while(elapse < duration)
        {
            elapse += BattleTimeScaleManager.GetInstance.deltaTime;
            CinematicBarUp.transform.localPosition = CinematicBarOnPos + movePerSec * elapse;
            CinematicBarLow.transform.localPosition = -CinematicBarUp.transform.localPosition;
            yield return null;
        }

        CinematicBarUp.transform.localPosition = CinematicBarOffPos;
        CinematicBarLow.transform.localPosition = -CinematicBarOffPos;

        CinematicBarUp.SetActive(false);
        CinematicBarLow.SetActive(false);
    }

    //normalbox = 일반템
    //rarebox =  보석
    //highlightNormalBox = 타겟아이템인 일반템
    //highlightRareBox = 타겟아이템인 보석
    public enum BoxType
    {
        normal = 0,
        rare = 1,
        highlightNormal = 2,
        highlightRare = 3,
    }
    

}
