/*
 * Holds the signed-in player's account state in one scene singleton: level, experience,
 * currencies, stamina, skill points, VIP, missions, login platforms and event quests. Most
 * property setters store the value and then invoke an optional change callback that UI code
 * assigns. Stamina and skill points regenerate through SJTimer. Setting a base time registers a
 * repeating timer aligned to it, each tick adds one point through the setter, and the setter stops
 * the timer once the cap is reached. Mission and event quest data arrive as LitJson objects and
 * are kept in dictionaries keyed by string ids.
 */
using LitJson;
using TELRIVIO;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

// 현재 플레이 하고있는 플레이어의 계정 정보 관련 시스템

public struct PurchaseRecord
{
    public int purchaseGold;
    public int purchaseStamina;
    public TimeSpan ttl;

    /// <summary>
    /// _ttl is a count of seconds; for example, 3600 gives a one-hour TimeSpan.
    /// </summary>
    public PurchaseRecord(int _purchaseGold, int _purchaseStamina, int _ttl)
    {
        purchaseGold = _purchaseGold;
        purchaseStamina = _purchaseStamina;
        ttl = TimeSpan.FromSeconds(_ttl);
    }
}


public class PlayerContext : MonoSingletonWithCreate<PlayerContext>
{
    public OnChangeEventQuest onChangeEventQuest;
    public event OnLoginPlatform OnAddLoginPlatform;
    public delegate void OnChangeEventQuest(bool Active);
    public delegate void OnCurrentChange();
    public delegate void OnLoginPlatform();

    public bool firstLogin;

    private bool m_bIsGamePlaying;
    /// <summary>
    /// Setting true also calls OptionController.ApplyNeverSleepMode(0); setting false only stores
    /// the flag.
    /// </summary>
    public bool IsGamePlaying
    {
        set
        {
            m_bIsGamePlaying = value;
            if (value)
                MonoSingleton<OptionController>.GetInstance.ApplyNeverSleepMode(0);
        }

        get
        {
            return m_bIsGamePlaying;
        }
    }

    #region 계정레벨

    int level;
    int prelevel = -1;
    /// <summary>
    /// Stays -1 until Level first changes; after that it holds the level from before the last
    /// change.
    /// </summary>
    public int PreLevel { get { return prelevel; } }
    public int Level
    {
        get
        {
            return level;
        }
        set
        {
            // Only a real change moves the old level into prelevel and fires the callback. Because
            // level starts at 0, the first load (say to 12) leaves prelevel at 0 and shows no
            // level-up popup. A later change to 13 has prelevel 12 and shows it.
            if (level != value)
            {
                prelevel = level;
                level = value;
                if (onAccountLvChange != null)
                    onAccountLvChange();

                //-1일경우는 초반 로드때문에 체크해줘야함
                if (prelevel > 0)
                    MonoSingleton<PopupGenerator>.GetInstance.ShowLvUp();
            }
            //본대 게임 시작지점은 여기임
            LoadingManager lm = MonoSingletonWithCreate<LoadingManager>.GetInstance;
            // LoadingManager.Build runs on every assignment, including one that repeats the
            // current level.
            lm.Build();
        }
    }
    public OnCurrentChange onAccountLvChange;
    #endregion


    #region 유저 경험치
    int exp; // 유저 경험치
    /// <summary>
    /// There is no equality check: each assignment, even of the same value, fires
    /// onAccoutExpChange.
    /// </summary>
    public int Exp
    {
        get { return exp; }
        set
        {
            exp = value;
            if (onAccoutExpChange != null)
                onAccoutExpChange();
        }
    }
    public OnCurrentChange onAccoutExpChange;
    #endregion

    #region 유저 계정명
    string userName;
    public string UserName
    {
        get
        {
            return userName;
        }
        set
        {
            userName = value;
            if (OnUserNameChange != null)
                OnUserNameChange();
        }
    }
    public System.Action OnUserNameChange;
    #endregion

    #region 대통령캐릭터ID
    public int PresedentCharacter;
    #endregion

    #region VIP

    // 현재 Viper Point 기준으로 얻어지는 사항 
    // 1.VIP레벨
    // * limitBattleGiveup : 전투포기 제한 레벨
    // 2.아레나 준비시간 감소타이머
    // 3.일일전투 횟수증가
    // 4.아레나, 일일전투 횟수 구매
    // 5.스킬포인트 관련(최대치, 초당 회수증가 시간, 장터이용)
    // 6.데이미션

    public int VIPPoint;
    public OnCurrentChange onVIPLevelChange;
    public int _VIPLevel;
    /// <summary>
    /// Fires onVIPLevelChange on every assignment. SkillPoint reads this level to choose its cap.
    /// </summary>
    public int VIPLevel
    {
        get
        {
            return _VIPLevel;
        }
        set
        {
            _VIPLevel = value;
            if (onVIPLevelChange != null)
                onVIPLevelChange();
        }
    }
    #endregion

    #region 길드
    public int GuildID;
    public int AID;
    #endregion

    #region 골드
    public OnCurrentChange onGoldChange;
    private int gold;
    public int Gold
    {
        get
        {
            return gold;
        }
        set
        {
            gold = value;
            if (onGoldChange != null)
                onGoldChange();
        }
    }
    #endregion

    #region 체력
    public OnCurrentChange onStaminaChange;
    private DateTime _staminaBaseTime = new DateTime();
    public DateTime staminaBaseTime
    {
        get
        {
            return _staminaBaseTime;
        }
        // Runs only when the base time changes. It stops the running stamina timer and registers a
        // new one whose first tick falls on the next whole period counted from the base time, then
        // repeats every period. Example: with a 300 s period and a base 1000 s ago, tic = 1000 %
        // 300 = 100, so the first point arrives in 200 s and then every 300 s.
        set
        {
            if (_staminaBaseTime != value)
            {
                _staminaBaseTime = value;
                GeneralInfo gi = Singleton<GeneralInfo>.GetInstance;
                SJTimer t = MonoSingletonWithCreate<SJTimer>.GetInstance;

                t.StopTimer(SJTimer.Timers.stamina);

                double tic = ((t.currentTime - _staminaBaseTime).TotalSeconds) % gi.GetMainStaminaDuration();
                t.ResgisterTimer(
                        TimeSpan.FromSeconds(gi.GetMainStaminaDuration() - tic),
                        TimeSpan.FromSeconds(gi.GetMainStaminaDuration()),
                        AddStamina,
                        SJTimer.Timers.stamina);
            }
        }
    }

    /// <summary>
    /// Timer callback. It goes through the Stamina setter so that the cap check and onStaminaChange
    /// both run.
    /// </summary>
    public void AddStamina()
    {
        Stamina++;
    }

    private int stamina;
    public int Stamina
    {
        get
        {
            return stamina;
        }
        set
        {
            stamina = value;
            SJTimer t = MonoSingletonWithCreate<SJTimer>.GetInstance;

            int max = Singleton<StaminaInfo>.GetInstance.GetMaxStamina(Level);
            // The cap depends on the current Level. Reaching it stops the stamina timer; dropping
            // below it again does not restart the timer here, since only a new staminaBaseTime
            // does that.
            if (stamina >= max)
            {
                t.StopTimer(SJTimer.Timers.stamina);
            }
            if (onStaminaChange != null)
                onStaminaChange();
        }
    }
    #endregion

    #region 케럿
    public OnCurrentChange onCaratChange;
    private int carat;
    public int Carat
    {
        get
        {
            return carat;
        }
        set
        {
            carat = value;
            if (onCaratChange != null)
                onCaratChange();
        }
    }
    #endregion

    #region 아레나 메달
    public OnCurrentChange onArenaMedalChange;
    private int arenaMedal;
    public int ArenaMedal
    {
        get
        {
            return arenaMedal;
        }
        set
        {
            arenaMedal = value;
            if (onArenaMedalChange != null)
                onArenaMedalChange();
        }
    }
    #endregion

    #region 길드코인
    public OnCurrentChange onGuildCoinChange;
    private int guildCoin;
    public int GuildCoin
    {
        get
        {
            return guildCoin;
        }
        set
        {
            guildCoin = value;
            if (onGuildCoinChange != null)
                onGuildCoinChange();
        }
    }
    #endregion

    #region 나눠갖기 코인
    public OnCurrentChange onGuildCoinBoxChange;
    private int guildCoinBox;
    public int GuildCoinBox
    {
        get
        {
            return guildCoinBox;
        }
        set
        {
            guildCoinBox = value;
            if (onGuildCoinBoxChange != null)
                onGuildCoinBoxChange();
        }
    }
    #endregion

    #region 현재 구매처리 상태

    // 이 값에 대한 이니셜값을 none으로 두면 다른 모든 유저가 9일까지는 조건을 만족하기 때문에.
    // 1이나 2의 default 값은 server response 전까지 cash market 및 숏컷에서 버튼을 비활성화하기 위해서이다.

    public enum SubScriptState
    {
        none = 0,       // 구매내역 없음.     
        available = 1,  // 구매내역 있고 구매가능 상태 
        unavailable = 2,// 구매내역 있고 수급중#
    };

    SubScriptState _subscripting = SubScriptState.unavailable;
    public SubScriptState subscriptings
    {
        get
        {
            return _subscripting;
        }

        // Every assignment asks HighLightManager to recheck the subscription highlight, even when
        // the state is unchanged.
        set
        {
            _subscripting = value;
            Singleton<HighLightManager>.GetInstance.CheckSubscripting();
        }
    }
    #endregion

    #region 스킬포인트
    public OnCurrentChange onSkillPointChange;
    private DateTime _skillPointBaseTime = new DateTime();
    public DateTime skillPointBaseTime
    {
        get
        {
            return _skillPointBaseTime;
        }
        // Same scheme as staminaBaseTime, using the skill point period and timer slot, with
        // AddSkillPoint as the tick.
        set
        {
            if (_skillPointBaseTime != value)
            {
                _skillPointBaseTime = value;
                var gi = Singleton<GeneralInfo>.GetInstance;
                var t = MonoSingletonWithCreate<SJTimer>.GetInstance;

                t.StopTimer(SJTimer.Timers.skillPoint);

                double tic = ((t.currentTime - _skillPointBaseTime).TotalSeconds) % gi.GetSkillPointDuration();
                t.ResgisterTimer(
                        TimeSpan.FromSeconds(gi.GetSkillPointDuration() - tic),
                        TimeSpan.FromSeconds(gi.GetSkillPointDuration()),
                        AddSkillPoint,
                        SJTimer.Timers.skillPoint);
            }
        }
    }

    public void AddSkillPoint()
    {
        SkillPoint++;
    }

    private int skillPoint;
    public int SkillPoint
    {
        get
        {
            return skillPoint;
        }
        set
        {
            skillPoint = value;
            var gi = Singleton<GeneralInfo>.GetInstance;
            var t = MonoSingletonWithCreate<SJTimer>.GetInstance;

            // The cap is the default limit unless VIPLevel has reached the VIP requirement level,
            // in which case the VIP maximum applies. Example: with a default of 20 and a VIP max
            // of 30 from level 5, the timer stops at 20 points at VIP 4 and at 30 points at VIP 5.
            // As with stamina, falling below the cap does not restart the timer.
            int maxSkillPoint = gi.GetDefaultSkillPointLimit();

            if (VIPLevel >= Singleton<VIPSystemInfo>.GetInstance.GetSkillPointRequireLV())
                maxSkillPoint = Singleton<VIPSystemInfo>.GetInstance.GetSkillPointMax(); // max값 다시 설정해주기

            if (skillPoint >= maxSkillPoint)
                t.StopTimer(SJTimer.Timers.skillPoint);

            if (onSkillPointChange != null)
                onSkillPointChange();
        }
    }
    #endregion


    #region PVE
    private static bool isExceptionHandlingSetup = false;
    private void Awake()
    {
        InitializeSingleton();
    }

    // 현재 씬이 로드된 직후에 호출된다.
    private void OnLevelWasLoaded(int level)
    {
        SetupExceptionHandling();
    }


    // 최초 호출은 AndroidUserSelector에서 수행 
    public static void SetupExceptionHandling()
    {
    }

    static void HandleException(string condition, string stackTrace, LogType type)
    {
        Debug.Log("Handle Exception");

        if (type == LogType.Exception)
        {
            // PopUp_Error_Client : 버전 업데이트가 필요합니다. [393]
            PlatformNative.GetPlatformNative().RestartAppNotice(Locale.GetInstance.GetValue("PopUp_Error_Client"));
        }
    }
    #endregion

    /// <summary>
    /// Resets the login and game-play flags and drops most change callbacks, so listeners must
    /// subscribe again afterwards. onArenaMedalChange, onChangeEventQuest and OnAddLoginPlatform
    /// are left as they are, and currency and level values are not touched. m_bIsGamePlaying is
    /// written directly, so the never-sleep call is skipped, while arenaRewad goes through its
    /// setter and triggers the highlight check.
    /// </summary>
    public void Init()
    {
        firstLogin = false;
        m_bIsGamePlaying = false;
        arenaRewad = false;

        onAccountLvChange = null;
        onAccoutExpChange = null;
        onGoldChange = null;
        onStaminaChange = null;
        onCaratChange = null;
        onGuildCoinBoxChange = null;
        onGuildCoinChange = null;
        onSkillPointChange = null;
        OnUserNameChange = null;
        onVIPLevelChange = null;
    }

    public void InitPlayer(string stageName)
    {
        // Goes through the IsGamePlaying setter, so the never-sleep mode is applied.
        IsGamePlaying = true;
    }

    //현재 재화 체크
    public bool IsEnoughCurrency(string currencyType, int price)
    {
        if (currencyType == "Gold")
        {
            if (gold >= price)
                return true;
        }
        else if (currencyType == "Carat")
        {
            if (carat >= price)
                return true;
        }
        else if (currencyType == "ArenaMedal")
        {
            if (ArenaMedal >= price)
                return true;
        }
        return false;
    }

    public int rating
    {
        get;
        set;
    }

    public int preseasonRank = -1;

    #region 미션관련
    Dictionary<string, LitJson.JsonData> missionData = new Dictionary<string, JsonData>();
    /// <summary>
    /// Replaces the table with an empty one. This is needed before SetMission reloads, since Add
    /// throws on a key that is already present.
    /// </summary>
    public void InitMissionData()
    {
        missionData = new Dictionary<string, LitJson.JsonData>();
    }
    public void SetMission(LitJson.JsonData data)
    {
        // Each top-level key of data becomes a mission entry; a key already stored makes
        // Dictionary.Add throw ArgumentException.
        foreach (string mid in data.Keys)
        {
            JsonData tmpData = data[mid];
            missionData.Add(mid, tmpData);
        }
    }

    //아레나 미션
    public int _MissionDirectReward;
    public int MissionDirectReward
    {
        get
        {
            return _MissionDirectReward;
        }
        set
        {
            _MissionDirectReward = value;
        }
    }
    public void AddMission(string mIndex, LitJson.JsonData data)
    {
        // Throws ArgumentException if mIndex is already present; TransMission is the variant that
        // replaces.
        missionData.Add(mIndex, data);
    }
    public void DeletaMission(string mIndex)
    {
        // Removing an unknown index does nothing.
        missionData.Remove(mIndex);
    }
    public bool IsOpenedMission(string mIndex)
    {
        if (missionData.ContainsKey(mIndex))
        {
            return true;
        }

        return false;
    }

    public LitJson.JsonData GetMissionData(string mIndex)
    {
        JsonData data;
        // Leaves data null when mIndex is not stored, so callers get null.
        missionData.TryGetValue(mIndex, out data);

        return data;
    }
    public bool isSetInanotherMission(int HeroID)
    {
        // Scans every stored mission's deck array and returns true at the first entry equal to
        // HeroID. Missions with no deck are skipped, and an empty table returns false.
        foreach (string key in missionData.Keys)
        {
            JsonData m_missionInfo;
            missionData.TryGetValue(key, out m_missionInfo);

            if (m_missionInfo != null)
            {
                JsonData h_id = m_missionInfo["deck"];
                if (h_id == null)
                {
                    continue;
                }
                else
                {
                    for (int i = 0; i < h_id.Count; i++)
                    {
                        if ((int)h_id[i] == HeroID)
                        {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }


    public void TransMission(LitJson.JsonData data, string mIndex)
    {
        // Remove followed by Add either inserts or replaces, so this works whether or not mIndex
        // was present.
        missionData.Remove(mIndex);
        missionData.Add(mIndex, data);
    }

    private bool _arenaReward;
    public bool arenaRewad
    {
        get
        {
            return _arenaReward;
        }
        set
        {
            // Each assignment makes HighLightManager recheck the arena reward highlight.
            _arenaReward = value;
            Singleton<HighLightManager>.GetInstance.CheckAreanReward();

        }
    }

    #endregion

    #region Login
    public LoginPlatforms LoginPlatforms = new LoginPlatforms();
    public bool LoginActive(string target)
    {
        return LoginPlatforms.LoginActive(target);
    }
    public void SetPlatforms(LitJson.JsonData platforms)
    {
        LoginPlatforms.Load(platforms);
    }
    public void AddPlatform(string platform)
    {
        // The platform is added only if absent, but OnAddLoginPlatform fires either way.
        LoginPlatforms.AddPlatform(platform);
        if (OnAddLoginPlatform != null)
        {
            OnAddLoginPlatform();
        }
    }
    #endregion

    #region 이벤트 퀘스트

    // 보상리스트 ( 아이템 습득처리 해줄 때 보상 체크처리해줌  )
    private Dictionary<string, List<string>> rewardList = new Dictionary<string, List<string>>();
    /// <summary>
    /// Records that sub-quest sid of quest qid has had its reward taken; a sid already listed for
    /// the quest is not added again.
    /// </summary>
    public void AddrewardList(string qid, string sid)
    {
        if (rewardList.ContainsKey(qid))
        {
            List<string> list;
            rewardList.TryGetValue(qid, out list);

            if (!list.Contains(sid))
                list.Add(sid);

            rewardList.Remove(qid);
            rewardList.Add(qid, list);

        }
        else
        {
            List<string> newList = new List<string>();
            newList.Add(sid);
            rewardList.Add(qid, newList);
        }
    }
    public bool isEventQuestReward(string qid, string sid)
    {
        // True only when qid has a list and that list contains sid.
        if (rewardList.ContainsKey(qid))
        {
            List<string> list;
            rewardList.TryGetValue(qid, out list);

            if (list.Contains(sid))
                return true;
            else
                return false;
        }
        else
        {
            return false;
        }
    }

    //하이라이트
    public bool isEventHighLight { get; set; }

    // EventQuestData { qid, { sid, data } } 
    private Dictionary<string, Dictionary<string, JsonData>> EventQuest = new Dictionary<string, Dictionary<string, JsonData>>();

    public void SetEventQuest(JsonData data)
    {
        // Rebuilds EventQuest from JSON shaped { qid: { sid: data } }. A sub-quest that is
        // completed and rewarded goes into rewardList; one completed but not rewarded makes active
        // true. rewardList is not cleared, so its entries carry over between calls. Example: a
        // single sub-quest with completed true and rewarded false ends with
        // onChangeEventQuest(true).
        EventQuest.Clear();
        bool active = false;

        foreach (string qid in data.Keys)
        {
            JsonData QuestData = data[qid];
            Dictionary<string, JsonData> questDict = new Dictionary<string, JsonData>();

            foreach (string sid in QuestData.Keys)
            {
                questDict.Add(sid, QuestData[sid]);

                if ((bool)QuestData[sid].GetField("completed"))
                {
                    if ((bool)QuestData[sid].GetField("rewarded"))
                    {
                        AddrewardList(qid, sid);
                    }
                    else
                    {
                        active = true;
                    }
                }
            }

            EventQuest.Add(qid, questDict);
        }

        if (onChangeEventQuest != null)
            onChangeEventQuest(active);
    }

    // mEventID == qid
    // sEventID == sid
    public bool getSubEventQuestState(string mEventID, string sEventID, string stateKey)
    {
        Dictionary<string, JsonData> subEventDict;
        bool active = false;
        // Returns false for an unknown qid or sid, and otherwise the bool stored under stateKey.
        if (EventQuest.ContainsKey(mEventID))
        {
            EventQuest.TryGetValue(mEventID, out subEventDict);
            JsonData data;
            subEventDict.TryGetValue(sEventID, out data);
            active = data == null ? false : (bool)data[stateKey];
        }

        return active;
    }

    // 이벤트 주석 참조 true면 보상이 있다는 것 
    public bool getMainEventQuestState()
    {
        // Walks the quest and sub-quest ids from EventQuestBaseInfo rather than from the received
        // data, and returns true at the first pair that is completed but not rewarded. Ids missing
        // from EventQuest read as false for both states and are passed over.
        List<string> eventMidList = Singleton<TELRIVIO.EventQuestBaseInfo>.GetInstance.EventQuestMIDs();
        for (int i = 0; i < eventMidList.Count; i++)
        {
            List<string> eventSubList = Singleton<EventQuestBaseInfo>.GetInstance.GetSubEventQuestKey(eventMidList[i]);
            for (int j = 0; j < eventSubList.Count; j++)
            {
                bool completed = getSubEventQuestState(eventMidList[i], eventSubList[j], "completed");
                bool rewarded = getSubEventQuestState(eventMidList[i], eventSubList[j], "rewarded");

                if (completed && !rewarded)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public DateTime GetExpireTime(string mEventID, string sEventID)
    {
        Dictionary<string, JsonData> subEventDict;
        string expireTime = string.Empty;
        if (EventQuest.ContainsKey(mEventID))
        {
            EventQuest.TryGetValue(mEventID, out subEventDict);
            JsonData data;
            subEventDict.TryGetValue(sEventID, out data);
            // An unknown quest or sub-quest id leaves the string empty, which reads as already
            // expired.
            expireTime = data == null ? string.Empty : data["expire_time"].ToString();
        }
        return string.IsNullOrEmpty(expireTime) ? DateTime.MinValue : SJTimer.ParseDateTime(expireTime);
    }

    public bool isOpenEventQuest()
    {
        // True once SetEventQuest has stored at least one quest; clearEventQuest makes it false
        // again.
        return EventQuest.Count > 0 ? true : false;
    }

    public void clearEventQuest()
    {
        EventQuest.Clear();
    }

    #endregion


}

/// <summary>
/// Ordered list of the login platform names linked to the account.
/// </summary>
public class LoginPlatforms
{

    private List<string> _Platforms = new List<string>();

    public List<string> Platforms
    {  
        // Returns the stored list itself, so changes made through it change this object.
        get { return _Platforms;  }   
    }

    public LoginPlatforms( ){
    }

    public void  Load( JsonData platforms  ){
        // Replaces the list with a new one mapped from a JSON array of strings, then logs the
        // names separated by spaces.
        _Platforms = JsonMapper.ToObject<List<String>>( platforms.ToJson() );

        var sb = new System.Text.StringBuilder();
        _Platforms.ForEach( (s) => {
            sb.AppendFormat( "{0} ", s );
        });
        Debug.LogFormat( "mapping platforms {0}", sb.ToString());
    }

    public Boolean LoginActive(string target)
    {
        // Exact, case-sensitive lookup of target in the list.
        return (-1 == Platforms.IndexOf(target)) ? false : true ;
    }

    public void AddPlatform(string platform)
    {
        if (!LoginActive(platform))
        {
            Platforms.Add(platform);
        }
    }

    public int ActiveCount()
    {
        return Platforms.Count;
    }

}
