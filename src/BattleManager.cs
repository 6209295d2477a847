/*
 * Singleton that holds battle data, both teams and the battle state machines, and relays battle
 * events to listeners. Awake builds the data loader for the serialized load type and parses the
 * battle parameters from JSON. Each Start method initializes one of four state machine and UI
 * pairs and records it as selected. StageId and the broadcast methods read that selection, so a
 * Start call must come first. During a battle a coroutine updates both teams every frame, and at
 * the end the loader releases resources.
 */
using UnityEngine;
using SmoothMoves;
using TELRIVIO;
using MonsterLove.StateMachine;
using LitJson;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 입력된 전투 데이터를 관리한다.
/// 배틀페이즈(배틀씬이 시작될 때부터 완료될 때까지)를 관장한다.
/// </summary>
public class BattleManager : MonoSingletonBreakable<BattleManager> {
  /// <summary>
  /// 배틀 진영
  /// </summary>
  public BattleTeam PlayerTeam;
  public BattleTeam EnemyTeam;
  [SerializeField] private BattleCharacter CharacterPrefab;

  [SerializeField] private BattleDataLoaderFactory.LoaderType loadType;
  public BattleDataLoaderFactory.LoaderType GetLoadType {
    get {
      return loadType;
    }
  }
  [SerializeField] private TextAsset BattleParamsJson;
  public BattleParams Params;

  public List<BattleData> Datas = new List<BattleData>();
  public BaseBattleDataLoader Loader;
  public float LoadingStartTime;

  public Camera battleCamera;

  public BattleStateInterface NBSM;
  public BattleUIInterface NBUI;
  public BattleStateInterface ABSM;
  public BattleUIInterface ABUI;
  public BattleStateInterface CBSM;
  public BattleUIInterface CBUI;
  public BattleStateInterface IBSM;
  public BattleUIInterface IBUI;

  public BattleStateInterface SelectedSM;
  public BattleUIInterface SelectedUI;

  public string StageId {
    get {
      return SelectedSM.GetStageId();
    }
  }

  Coroutine TeamUpdator;

  private List<BattleEventListener> EventListeners = new List<BattleEventListener>();

  void Awake() {
    InitializeSingleton(() => {
            Loader = BattleDataLoaderFactory.Create(loadType);
            // Params is parsed from the serialized JSON asset, so that asset must be assigned.
            Params = JsonMapper.ToObject<BattleParams>(BattleParamsJson.text);
      }
    );
  }

  public BattleTeam GetOppositeTeam(BattleTeam mine) {
    // Any team other than PlayerTeam, including null, maps to PlayerTeam.
    return mine == PlayerTeam ? EnemyTeam : PlayerTeam;
  }

  /// <summary>
  /// BattleCharacter 데이터를 생성
  /// </summary>
  /// <param name="idx"> 위치. 0,1,2는 위, 4는 본체(중간 에너미에서는 인덱스가 3이다.)</param>
  /// <param name="heroInfo">캐릭터 정보</param>
  public void CreateCharacter(BattleTeam team, int idx, CommonHeroInfo heroInfo, BattleData data, int phase) {
    GameObject go = GameObject.Instantiate(CharacterPrefab.gameObject);
    // Names the object by side, phase and position. For example, phase 1 and index 2 on the enemy
    // side give Enemy1_2.
    string _name = team == PlayerTeam ? "Player{0}_{1}" : "Enemy{0}_{1}";
    go.name = string.Format(_name, phase, idx);

    // The character setup is handed to the team through the prefab's BattleCharacterSM component.
    team.AddCharacter(go.GetComponent<BattleCharacterSM>(), data, heroInfo, phase);
  }

  public void StartNormalBattle(string stageId, List<List<CommonHeroInfo>> playerData, List<List<CommonHeroInfo>> enemyData, JsonData extraData) {
    // Each Start method initializes its own machine with the data and UI first, then makes that
    // machine and UI the selected pair.
    NBSM.Initialize(stageId, playerData, enemyData, NBUI, extraData);
    SelectedSM = NBSM;
    SelectedUI = NBUI;
  }

  public void StartArenaBattle(string stageId, List<List<CommonHeroInfo>> playerData, List<List<CommonHeroInfo>> enemyData, JsonData extraData) {
    ABSM.Initialize(stageId, playerData, enemyData, ABUI, extraData);
    SelectedSM = ABSM;
    SelectedUI = ABUI;
  }

  public void StartInvasionBattle(string stageId, List<List<CommonHeroInfo>> playerData, List<List<CommonHeroInfo>> enemyData, JsonData extraData) {
    IBSM.Initialize(stageId, playerData, enemyData, IBUI, extraData);
    SelectedSM = IBSM;
    SelectedUI = IBUI;
  }
  public void StartCinemaBattle(string stageId, List<List<CommonHeroInfo>> playerData, List<List<CommonHeroInfo>> enemyData, JsonData extraData) {
    CBSM.Initialize(stageId, playerData, enemyData, CBUI, extraData);
    SelectedSM = CBSM;
    SelectedUI = CBUI;
  }

  public void ReleaseResources() {
    // Returns the visual object of every character in every phase of both teams to the pool. The
    // phase lists themselves are not emptied here.
    PlayerTeam.Phases.ForEach(phase => {
      phase.ForEach(bc => {
        MonoSingleton<BattlePool>.GetInstance.DestroyAssetFromPool(bc.cv.VisualObj);
      });
    });
    EnemyTeam.Phases.ForEach(phase => {
      phase.ForEach(bc => {
        MonoSingleton<BattlePool>.GetInstance.DestroyAssetFromPool(bc.cv.VisualObj);
      });
    });
  }
  #region battle event
  public void RegisterEventListener(BattleEventListener listener) {
    // A listener already in the list is not added again, so each broadcast reaches it once.
    if (EventListeners.FindIndex((l) => l == listener) == -1) {
      EventListeners.Add(listener);
    }
  }

  public void UnregisterEventListener(BattleEventListener listener) {
    // Removing a listener that was never registered does nothing.
    EventListeners.Remove(listener);
  }

  public void BroadcastStartLoadingEvent(BattleReferee referee) {
    EventListeners.ForEach(l => {
      // Passes the selected machine's player and enemy data to each listener.
      l.StartLoading(referee, SelectedSM.mPlayerData, SelectedSM.mEnemyData);
    });
  }

  public void BroadcastCastAutoSkillEvent(BattleCharacter bc, BattleCharacterSkillInst inst) {
    EventListeners.ForEach(l => {
      // Listeners receive the current enemy phase and the time scale manager along with the caster
      // and skill.
      l.CastAutoSkill(SelectedSM.mEnemyPhase, bc, inst, MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance);
    });
  }

  public void BroadcastCastUltimateSkillEvent(BattleCharacter bc, BattleCharacterSkillInst inst) {
    EventListeners.ForEach(l => {
      l.CastUltimateSkill(SelectedSM.mEnemyPhase, bc, inst, MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance);
    });
  }

  public void BroadcastCharacterDeadEvent(BattleCharacter bc) {
    EventListeners.ForEach(l => {
      l.CharacterDead(SelectedSM.mEnemyPhase, bc, MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance);
    });
  }

  public void BroadcastClearPhaseEvent(int phase) {
    EventListeners.ForEach(l => {
      l.ClearPhase(phase, MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance);
    });
  }

  public void BroadcastDamageEvent(BattleCharacter attacker, BattleDamageResult damage, BattleCharacterSkillInst skill) {
    EventListeners.ForEach(l => {
      l.Damage(attacker, damage, skill);
    });
  }

  public void BroadcastEndBattleEvent(int phase, bool win, bool timeout = false) {
    EventListeners.ForEach(l => {
      // The timeout flag defaults to false, which marks an ordinary win or loss.
      l.EndBattle(phase, win, timeout, MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance);
    });
  }
  #endregion

  public void LoaderOnEndBattle() {
    Loader.OnEndBattle(this);
  }

  public void StartPhaseUpdator() {
    // Stops any running updater first, so at most one PhaseUpdator runs.
    StopPhaseUpdator();
    TeamUpdator = StartCoroutine(PhaseUpdator());
  }

  public void StopPhaseUpdator() {
    if (TeamUpdator != null) {
      StopCoroutine(TeamUpdator);
      TeamUpdator = null;
    }
  }

  /// <summary>
  /// Updates the player team and then the enemy team once per frame until stopped.
  /// </summary>
  IEnumerator PhaseUpdator() {
    while (true) {
      PlayerTeam.UpdateTeam(false); // 스탯 편집에 영향을 받지 않도록
      EnemyTeam.UpdateTeam(false);
      yield return null;
    }
  }
}
