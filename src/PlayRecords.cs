/*
 * Keeps the player's stage clear records, stage entry and completion limits, purchase counts,
 * reset counts, account statistics and dig rewards, each filled from server JSON by an Update
 * method. Each limit dictionary has a companion index from expiry time to stage IDs. A coroutine
 * walks that index in time order and drops limits as they expire, and every change to the index
 * restarts that coroutine. A daily coroutine clears reset counts at 6:00, and a purchase timer
 * zeroes purchase counts after a server-given delay. InitLastPlayStage must run before
 * UpdateLastStage or LastPlayStage, because it fills the stage list they index.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using LitJson;
using TELRIVIO;

/// <summary>
/// 유저의 플레이 기록을 가지고 있는 struct
/// </summary>
public struct StageClearRecord
{

    /// <summary>
    /// 클리어 횟수
    /// </summary>
    public int count;

    /// <summary>
    /// 별 최대 획득 수
    /// </summary>
    public int star;

    /// <summary>
    /// 최고 스테이지 도달 횟수
    /// </summary>
    public int highpass;

    /// <summary>
    /// Copies the three server values as given, with no range checks, so a later update replaces
    /// the whole record rather than merging fields.
    /// </summary>
    public StageClearRecord(int _count, int _star, int _highpass)
    {
        count = _count;
        star = _star;
        highpass = _highpass;
    }
}

/// <summary>
/// 쿨타임 정보를 가지고 있는 struct
/// </summary>
public struct StageLimit
{
    
    /// <summary>
    /// 잔여 소모 횟수
    /// </summary>
    public int count;
    
    /// <summary>
    /// Stage Limit 초기화 시간
    /// </summary>
    public DateTime expire_ts;

    /// <summary>
    /// The server's expiry is milliseconds since the epoch. For example, 86400000 becomes
    /// 1970-01-02 00:00. The result is compared later with SJTimer's current time, so both must use
    /// the same clock basis.
    /// </summary>
    public StageLimit(int _count, long _expire_ts)
    {
        count = _count;
        // Uses the shared UnixEpoch, so every limit's expiry comes from the same base and can
        // serve as a dictionary key that groups stages expiring at the same instant.
        expire_ts = PlayRecords.UnixEpoch.AddMilliseconds(_expire_ts);
    }
}

/// <summary>
/// Holds every record as a single scene-level instance. Public reads go through the Get and Is
/// methods, while writes come only from server JSON passed to the Update methods or from the timers
/// and reset responses.
/// </summary>
public class PlayRecords : MonoSingletonWithCreate<PlayRecords>
{
    public const string KEY_SKILL_POINT = "skill_point";

    //아레나 상점 아이템 구매 키
    public const string KEY_ARENA_MARKET = "arena:ArenaMarketGoods01";

    public const string KEY_INVASION_RESETCOUNT = "invasion";

    /// <summary>
    /// Field name of the stage ID in the reset_hero_stage request body.
    /// </summary>
    private static readonly string KEY_STAGE = "stage";
    /// <summary>
    /// Field names read from each stage's clear or limit object. A missing field or one of the
    /// wrong type makes the cast throw, which the per-stage update methods catch and log.
    /// </summary>
    private static readonly string KEY_COUNT = "count";
    private static readonly string KEY_STAR = "star";
    private static readonly string KEY_HIGHPASS = "highpass";
    private static readonly string KEY_EXPIRE_TS = "expire_ts";
    private static readonly string KEY_STAGE_DIG = "stage_dig_reward";

    //Timer
    public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0);
    
    //Play_Record Dictionaries
    private Dictionary<String, StageClearRecord> stageClearRecords;
    /// <summary>
    /// Per stage, the entries already used and when that count expires. A stage with no entry here
    /// counts as 0 used.
    /// </summary>
    private Dictionary<String, StageLimit> stageEnteraceLimit;
    /// <summary>
    /// Same layout as the entry limits, but for completions. ResponseReset also clears a stage from
    /// here after a paid stage reset.
    /// </summary>
    private Dictionary<String, StageLimit> stageCompleteLimit;
    //key: reset limit 키, value: limit resetcount
    private Dictionary<String, int> resetLimit;
    //key: data의 expire_ts, value: list의 stageId
    private Dictionary<DateTime, List<string>> enteranceTimeList;
    /// <summary>
    /// Reverse index of stageCompleteLimit from expiry to stage IDs. It is kept in step by
    /// UpdateSingleCompleteLimit and ResetCompleteLimit so the timer can find which stages to clear
    /// at each instant.
    /// </summary>
    private Dictionary<DateTime, List<string>> completeTimeList;
    /// <summary>
    /// Per area name, the dig reward IDs already claimed, kept free of duplicates by
    /// UpdateDigReward.
    /// </summary>
    private Dictionary<string, List<int>> stageDigRewardList;

    /// <summary>
    /// Account-wide counters, overwritten field by field by UpdateAccountPlayRecords.
    /// </summary>
    public AccountPlayRecords accountPlayRecord;
    private Dictionary<string, StageTypeClearReocrd> stageTypeClearRecords;
    private PurchaseRecord purchaseRecord;

    /// <summary>
    /// Index into stageList of the furthest stage in order that has stars. -1 means none, and
    /// LastPlayStage reports that as "0".
    /// </summary>
    private int lastPlayStageIndex = -1;
    /// <summary>
    /// Stage whose reset request is in flight. -1 means the pending reset is a skill-point reset,
    /// and ResponseReset relies on that to choose its branch.
    /// </summary>
    private int tmpStageId = -1;

    //OnRecordChange Event
    public delegate void OnRecordChange();
    /// <summary>
    /// Raised once after a whole batch of clear records is applied, and also by LoseBattle, so
    /// listeners refresh even when no record changed.
    /// </summary>
    public OnRecordChange onClearRecordChange;
    /// <summary>
    /// Raised after a batch of entry or completion limits is applied, and after each single limit
    /// is cleared by a timer or a reset.
    /// </summary>
    public OnRecordChange onLimitRecordChange;

    public delegate void OnRecordDicChange();
    /// <summary>
    /// Raised after dig rewards are merged.
    /// </summary>
    public OnRecordDicChange onUpdateDicRecord;

    public Action StageEnteranceResetCallBack;
    /// <summary>
    /// Raised by PurchaseTimer after it zeroes the purchase counts.
    /// </summary>
    public Action OnPurchaseRecordChange;

    #region Public Interface
    /// <summary>
    /// The setup passed to InitializeSingleton builds every collection and starts the daily
    /// reset-count timer.
    /// </summary>
    void Awake()
	{
        InitializeSingleton(() =>
        {
            stageClearRecords = new Dictionary<string, StageClearRecord>();
            stageEnteraceLimit = new Dictionary<string, StageLimit>();
            stageCompleteLimit = new Dictionary<string, StageLimit>();
            enteranceTimeList = new Dictionary<DateTime, List<string>>();
            completeTimeList = new Dictionary<DateTime, List<string>>();
            stageTypeClearRecords = new Dictionary<string, StageTypeClearReocrd>();
            accountPlayRecord = new AccountPlayRecords();
            purchaseRecord = new PurchaseRecord(0, 0, 0);
            resetLimit = new Dictionary<string, int>();
            stageDigRewardList = new Dictionary<string, List<int>>();
            // The coroutine is started by name because StopCoroutine with a string can only stop
            // coroutines started with a string, and Init relies on stopping it.
            StartCoroutine("ResetLimitTimer");
        });
        
	}

    /// <summary>
    /// Returns the records to an empty state, for example before a new account's data loads.
    /// </summary>
    public void Init()
    {
        // Stops the entry, completion, purchase and daily timers first, so none of them touches
        // collections that are about to be replaced.
        StopAllCoroutines();
        InitializeSingleton(() =>
        {
            stageClearRecords = new Dictionary<string, StageClearRecord>();
            stageEnteraceLimit = new Dictionary<string, StageLimit>();
            stageCompleteLimit = new Dictionary<string, StageLimit>();
            enteranceTimeList = new Dictionary<DateTime, List<string>>();
            completeTimeList = new Dictionary<DateTime, List<string>>();
            stageTypeClearRecords = new Dictionary<string, StageTypeClearReocrd>();
            accountPlayRecord = new AccountPlayRecords();
            purchaseRecord = new PurchaseRecord(0, 0, 0);
            resetLimit = new Dictionary<string, int>();
            stageDigRewardList = new Dictionary<string, List<int>>();

            // Listener lists are dropped, so any subscriber must register again after Init.
            onUpdateDicRecord = null;
            onLimitRecordChange = null;
            onClearRecordChange = null;
            OnPurchaseRecordChange = null;

            StartCoroutine("ResetLimitTimer");
        });
        
    }

    List<string> stageList;
    /// <summary>
    /// Scans stages in StageLinkInfo's order and stops at the first stage with zero stars. The
    /// index becomes the stage before it: zero stars on the first stage gives -1. If every stage
    /// has stars, the loop never breaks and the index keeps its earlier value.
    /// </summary>
    public void InitLastPlayStage()
    {
        stageList = StageLinkInfo.GetInstance.GetStageIDs();
        for (int i = 0; i < stageList.Count; i++)
        {
            if (GetStageStarCount(stageList[i]) == 0)
            {
                lastPlayStageIndex = i - 1;
                break;
            }
        }
    }

    /// <summary>
    /// Moves the index forward by one, but only when the given stage is exactly the next one in
    /// order and now has stars. Clearing a stage out of order leaves it unchanged. For example,
    /// with index 2, clearing stageList[3] sets it to 3.
    /// </summary>
    public void UpdateLastStage(string stageid)
    {
        // The first test keeps lastPlayStageIndex + 1 inside the list before the list is indexed.
        if (stageList.Count - 1 > lastPlayStageIndex && GetStageStarCount(stageid) > 0 && stageList[lastPlayStageIndex + 1] == stageid)
        {
            lastPlayStageIndex++;
        }
    }

    /// <summary>
    /// Returns "0" when no stage in order has stars. An index past the end is clamped to the last
    /// stage ID.
    /// </summary>
    public string LastPlayStage()
    {
        if (lastPlayStageIndex == -1)
            return "0";
        else if (stageList.Count <= lastPlayStageIndex)
            return stageList[stageList.Count - 1];
        else
            return stageList[lastPlayStageIndex];
    }

    /// <summary>
    /// A null payload changes nothing and raises no event. Otherwise each stage key replaces its
    /// record, and listeners are notified once at the end rather than per stage.
    /// </summary>
    public void UpdatePlayRecord(JsonData stage_clear_record)
    {
        if (stage_clear_record == null)
        {
            return;
        }
                                           
        foreach (string stageId in stage_clear_record.Keys)
        {
            UpdateSinglePlayRecord(stageId, ExJsonData.GetField(stage_clear_record, stageId));
        }

        if (onClearRecordChange != null)
        {
            onClearRecordChange();
        }
    }

    public void LoseBattle()
    {
        if (onClearRecordChange != null)
        {
            onClearRecordChange();
        }
    }

    /// <summary>
    /// Builds the record before touching the dictionary, so a malformed entry throws first, is only
    /// logged, and leaves that stage's old record in place.
    /// </summary>
    private void UpdateSinglePlayRecord(string stageId, JsonData data)
    {
        try
        {
            StageClearRecord stageClearRecord = new StageClearRecord((int)ExJsonData.GetField(data, KEY_COUNT), (int)ExJsonData.GetField(data, KEY_STAR), (int)ExJsonData.GetField(data, KEY_HIGHPASS));

            if (stageClearRecords.ContainsKey(stageId))
            {
                stageClearRecords[stageId] = stageClearRecord;
            }
            else
            {
                stageClearRecords.Add(stageId, stageClearRecord);
            }
        }
        catch
        {
            UnityEngine.Debug.LogError(String.Format("stageId: {0} or JsonData: {1} is not appropriate Value for playRecord", stageId, data.ToJson()));
        }
    }

    /// <summary>
    /// 해당 스테이지 clear 횟수 반환
    /// </summary>
    /// <param name="stageId"> 5자리 string으로 계산 </param>
    public int GetStageClearCount(string stageId)
    {
        // Unknown stages read as 0 here and in the two getters below, so callers cannot tell a
        // never-played stage from a recorded zero.
        if (!stageClearRecords.ContainsKey(stageId))
        {
            return 0;
        }

        return stageClearRecords[stageId].count;
    }

    /// <summary>
    /// 해당 스테이지 star 최대 획득 수 반환
    /// </summary>
    public int GetStageStarCount(string stageId)
    {
        if (!stageClearRecords.ContainsKey(stageId))
        {
            return 0;
        }

        return stageClearRecords[stageId].star;

    }

    /// <summary>
    /// 해당 스테이지 최고 도달 기록 반환
    /// </summary>
    public int GetStageHighpassCount(string stageId)
    {
        if (!stageClearRecords.ContainsKey(stageId))
        {
            return 0;
        }

        return stageClearRecords[stageId].highpass;
    }

    /// <summary>
    /// 요구조건을 만족하는가 반환(창조 불가능 / 진입 가능 초과 창조 전부)
    /// </summary>
    public bool IsAccesableStage(string stageId)
    {
        var stageBase = StageBaseInfo.GetInstance;

        if (stageBase.HasRequiredAccountLv(stageId))
        {
            int requiredLv = stageBase.GetRequiredAccountLv(stageId);

            if (PlayerContext.GetInstance.Level < requiredLv)
            {
                return false;
            }
        }

        if (stageBase.HasRequiredStageList(stageId))
        {
            StageBaseInfo.StageAndRank[] stageAndRank = stageBase.GetRequiredStageList(stageId);
            for (int i = 0; i < stageAndRank.Length; i++)
            {
                // Required stage IDs are numbers, turned into strings to match the keys in
                // stageClearRecords.
                if (GetStageStarCount(stageAndRank[i].stageId.ToString()) < stageAndRank[i].clearRank)
                {
                    return false;
                }
            }
        }

        // An empty stage ID makes Substring throw here, so callers must pass a non-empty ID.
        if (stageId.Substring(0, 1) == "3" && !ContentsLimitManager.GetInstance.IsAccessableContent("DailyDungeon"))
        {
            return false;
        }

        if (stageId.Substring(0, 1) == "4" && !ContentsLimitManager.GetInstance.IsAccessableContent("ConditionDungeon"))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// 해당 스테이지 요구조건을 만족하고 입장이 가능한가 반환(창조 가능 / 진입 불가능)
    /// </summary>
    public bool IsEnterableStage(string stageId)
    {
        var stageBase = StageBaseInfo.GetInstance;

        if (stageBase.HasRequiredAccountLv(stageId))
        {
            int requiredLv = stageBase.GetRequiredAccountLv(stageId);

            if (PlayerContext.GetInstance.Level < requiredLv)
            {
                return false;
            }
        }

        if (stageBase.HasRequiredStageList(stageId))
        {
            StageBaseInfo.StageAndRank[] stageAndRank = stageBase.GetRequiredStageList(stageId);

            for (int i = 0; i < stageAndRank.Length; i++)
            {
                if (GetStageStarCount(stageAndRank[i].stageId.ToString()) < stageAndRank[i].clearRank)
                {
                    return false;
                }
            }
        }

        if (stageId.Substring(0, 1) == "3" && !ContentsLimitManager.GetInstance.IsAccessableContent("DailyDungeon"))
        {
            return false;
        }

        if (stageId.Substring(0, 1) == "4" && !ContentsLimitManager.GetInstance.IsAccessableContent("ConditionDungeon"))
        {
            return false;
        }

        if (stageBase.HasStageTypeTimeCondtionId(stageId))
        {
            if (StageTypeTimeInfo.GetInstance.IsOpenedDungeon(StageBaseInfo.GetInstance.GetStageTypeTimeConditionId(stageId)))
                return true;
            else
                return false;
        }
        
        return true;
    }

    /// <summary>
    /// 요구조건을 만족하고 입장이 가능한가 반환(창조 가능 / 진입 불가능)
    /// </summary>
    public bool CheckEnterableStage(string stageId)
    {
        var stageBase = StageBaseInfo.GetInstance;

        if (stageBase.HasRequiredAccountLv(stageId))
        {
            int requiredLv = stageBase.GetRequiredAccountLv(stageId);

			if (PlayerContext.GetInstance.Level < requiredLv)
			{
				PopupUI popupUi = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>();
				popupUi.SetPopup("Stage_Required_AccountLevel", new string[] { requiredLv.ToString() }, "Common_Button_Confirm");
                return false;
            }
        }

        if (stageId.Substring(0, 1) == "3" && !ContentsLimitManager.GetInstance.IsAccessableContent("DailyDungeon"))
        {
            PopupUI popupUi = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>();
            popupUi.SetPopupByRawstring(ContentsLimitManager.GetInstance.GetAccessConditionStr("DailyDungeon"), "Common_Button_Confirm");
            return false;
        }

        if (stageId.Substring(0, 1) == "4" && !ContentsLimitManager.GetInstance.IsAccessableContent("ConditionDungeon"))
        {
			PopupUI popupUi = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>();
            popupUi.SetPopupByRawstring(ContentsLimitManager.GetInstance.GetAccessConditionStr("ConditionDungeon"), "Common_Button_Confirm");
            return false;
        }

        if (stageBase.HasStageTypeTimeCondtionId(stageId))
        {
            if (!StageTypeTimeInfo.GetInstance.IsOpenedDungeon(StageBaseInfo.GetInstance.GetStageTypeTimeConditionId(stageId)))
            {
                PopupUI popupUi = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>();
                popupUi.SetPopup("Popup_Need_TimeCondition", "Common_Button_Confirm");
                return false;
            }
        }

        if (stageBase.HasRequiredStageList(stageId))
        {
            StageBaseInfo.StageAndRank[] stageAndRank = stageBase.GetRequiredStageList(stageId);
            for (int i = 0; i < stageAndRank.Length; i++)
            {
                if (GetStageStarCount(stageAndRank[i].stageId.ToString()) < stageAndRank[i].clearRank)
                {
					// The popup lists every required stage, not only the failing one, as
					// alternating localized name and required rank. Two required stages give four
					// parameters: name1, rank1, name2, rank2.
					string[] sceneParams = new string[stageAndRank.Length * 2];

					for (int j = 0; j < stageAndRank.Length; j++)
					{
						sceneParams[j * 2] = TELRIVIO.Locale.GetInstance.GetValue(StageBaseInfo.GetInstance.GetName(stageAndRank[j].stageId.ToString()));
						sceneParams[j * 2 + 1] = stageAndRank[j].clearRank.ToString();
					}

                    PopupUI popupUi = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>();
					popupUi.SetPopup("Stage_Required_Stage", sceneParams, "Common_Button_Confirm");
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// A null payload is logged and skipped. Otherwise each stage's limit is applied, one event is
    /// raised, and the dungeon highlight checks run so badges match the new limits.
    /// </summary>
    public void UpdateEntaranceLimit(JsonData stage_limit)
    {
        if(stage_limit == null)
        {
            Debug.Log("No stage entrance Limit");
            return;
        }

        foreach (string stageId in stage_limit.Keys)
        {
            UpdateSingleEntranceLimit(stageId, ExJsonData.GetField(stage_limit, stageId));
        }

        if (onLimitRecordChange != null)
        {
            onLimitRecordChange();
        }

        HighLightManager.GetInstance.CheckGoldDungeon();
        HighLightManager.GetInstance.CheckExpDungeon();
		HighLightManager.GetInstance.CheckConditionDungeon();
    }


    /// <summary>
    /// Replaces a stage's entry limit and moves the stage ID from its old expiry bucket to the new
    /// one. Any change restarts the expiry timer so it schedules from the updated buckets.
    /// </summary>
    private void UpdateSingleEntranceLimit(string stageId, JsonData data)
    {
        try
        {
            // Parsed first so that a malformed entry throws before either dictionary is modified.
            StageLimit stageLimit = new StageLimit((int)ExJsonData.GetField(data, KEY_COUNT), (long)ExJsonData.GetField(data, KEY_EXPIRE_TS));

            if (stageEnteraceLimit.ContainsKey(stageId))
            {
                try
                {
                    // If the old expiry's bucket is already gone, the KeyNotFoundException is
                    // caught and only logged. Updating the limit then proceeds as normal.
                    enteranceTimeList[(stageEnteraceLimit[stageId].expire_ts)].Remove(stageId);
                }
                catch
                {
                    Debug.Log("First stage entrance settting");
                }

                stageEnteraceLimit[stageId] = stageLimit;
            }
            else
            {
                stageEnteraceLimit.Add(stageId, stageLimit);
            }

            //process enteranceTimeList
            if (enteranceTimeList.ContainsKey(stageLimit.expire_ts))
            {
                enteranceTimeList[(stageLimit.expire_ts)].Add(stageId);
            }
            else
            {
                List<string> newEnteranceTime = new List<string>();
                newEnteranceTime.Add(stageId);
                enteranceTimeList.Add(stageLimit.expire_ts, newEnteranceTime);
            }

            // Stop-then-start by name makes sure only one timer instance runs and that it sees the
            // bucket just added.
            this.StopCoroutine("StageEnteranceLimitTImer");
            this.StartCoroutine("StageEnteranceLimitTImer");
        }
        catch (Exception)
        {
            Debug.LogError(String.Format("stageId: {0} or JsonData: {1} is not appropriate Value for playRecord", stageId, data.ToJson()));
        }
    }

    /// <summary>
    /// Takes one time snapshot, turns each expiry bucket into a remaining time, and sorts them so
    /// the earliest is handled first. Because all spans share one snapshot, distinct expiry times
    /// give distinct span keys in timeToStage.
    /// </summary>
    IEnumerator StageEnteranceLimitTImer()
    {
        List<TimeSpan> expireTimeList = new List<TimeSpan>();
        
        //Time, stageId
        Dictionary<TimeSpan, List<string>> timeToStage = new Dictionary<TimeSpan, List<string>>();

        DateTime currentTime = SJTimer.GetInstance.currentTime;

        foreach (DateTime time in enteranceTimeList.Keys)
        {
            TimeSpan remainTime = time - currentTime;
            expireTimeList.Add(remainTime);
            timeToStage.Add(remainTime, enteranceTimeList[time]);
        }

        expireTimeList.Sort();

        for (int timeCount = 0; timeCount < expireTimeList.Count ; timeCount ++)
        {
            // Each remaining span is measured from the coroutine's start time, so only the part
            // not yet elapsed is waited. An expiry already in the past yields a negative wait,
            // which returns on the next frame.
            yield return new WaitForSeconds((float)(expireTimeList[timeCount] - (SJTimer.GetInstance.currentTime - currentTime)).TotalSeconds);

            // Looks up the stages by the same span value that was sorted, since each span maps
            // back to exactly one bucket.
            var stagesToReset = timeToStage[expireTimeList[timeCount]];

            for(int stageIndex = 0 ; stageIndex < stagesToReset.Count ; stageIndex ++)
            {
                // Each reset also restarts this timer by name, so the remaining schedule is
                // rebuilt from the buckets left after the reset.
                ResetEnteranceLimit(stagesToReset[stageIndex]);
            }
        }
    }

    /// <summary>
    /// Removes the stage's entry limit, so GetStageEnteranceConsume reads 0 again. It also takes
    /// the stage out of every expiry bucket and raises the limit event.
    /// </summary>
    private void ResetEnteranceLimit(string stageId)
    {
        stageEnteraceLimit.Remove(stageId);

        // Tick 0 marks "stage not found in any bucket", so the empty-bucket cleanup below is
        // skipped.
        DateTime copied_time = new DateTime(0);

        foreach (DateTime time in enteranceTimeList.Keys)
        {
            if (enteranceTimeList[time].Contains(stageId))
            {
                enteranceTimeList[time].Remove(stageId);
                copied_time = time;
            }
        }
        // Only the last bucket that held the stage is checked for emptiness and removed. If it
        // still holds other stages, it stays.
        if (copied_time != new DateTime(0))
        {
            if (enteranceTimeList[copied_time].Count == 0)
            {
                enteranceTimeList.Remove(copied_time);
            }
        }
        if (onLimitRecordChange != null)
        {
            onLimitRecordChange();
        }

        // Restarted so the timer no longer waits on a bucket that may have just been deleted.
        this.StopCoroutine("StageEnteranceLimitTImer");
        this.StartCoroutine("StageEnteranceLimitTImer");
        
    }

    /// <summary>
    /// 해당 스테이지에 입장 소모한 회수 반환
    /// </summary>
    /// <param name="stageId"> 스테이지 id 5자리 기준 </param>
    public int GetStageEnteranceConsume(string stageId)
    {
        if (stageEnteraceLimit.ContainsKey(stageId))
        {
            return stageEnteraceLimit[stageId].count;
        }

        return 0;
    }

    /// <summary>
    /// Same flow as UpdateEntaranceLimit, applied to completion limits and their expiry index.
    /// </summary>
    public void UpdateCompleteLimit(JsonData stage_limit)
    {
        if (stage_limit == null)
        {
            Debug.Log("No stage entrance Limit");
            return;
        }

        foreach (string stageId in stage_limit.Keys)
        {
            UpdateSingleCompleteLimit(stageId, ExJsonData.GetField(stage_limit, stageId));
        }

        if (onLimitRecordChange != null)
        {
            onLimitRecordChange();
        }

        HighLightManager.GetInstance.CheckGoldDungeon();
        HighLightManager.GetInstance.CheckExpDungeon();
		HighLightManager.GetInstance.CheckConditionDungeon();
    }

    /// <summary>
    /// Mirrors UpdateSingleEntranceLimit for completion limits: parse, move the stage between
    /// expiry buckets in completeTimeList, then restart StageCompleteLimitTImer.
    /// </summary>
    private void UpdateSingleCompleteLimit(string stageId, JsonData data)
    {
        try
        {
            StageLimit stageLimit = new StageLimit((int)ExJsonData.GetField(data, KEY_COUNT), (long)ExJsonData.GetField(data, KEY_EXPIRE_TS));

            if (stageCompleteLimit.ContainsKey(stageId))
            {
                try
                {
                    completeTimeList[(stageCompleteLimit[stageId].expire_ts)].Remove(stageId);
                }
                catch
                {
                    Debug.Log("First stage entrance settting");
                }

                stageCompleteLimit[stageId] = stageLimit; 
            }
            else
            {
                stageCompleteLimit.Add(stageId, stageLimit);
            }

            //process completeTimeList
            if (completeTimeList.ContainsKey(stageLimit.expire_ts))
            {
                completeTimeList[(stageLimit.expire_ts)].Add(stageId);
            }
            else
            {
                List<string> newCompleteTime = new List<string>();
                newCompleteTime.Add(stageId);
                completeTimeList.Add(stageLimit.expire_ts, newCompleteTime);
            }


            this.StopCoroutine("StageCompleteLimitTImer");
            this.StartCoroutine("StageCompleteLimitTImer");
        }
        catch
        {
            Debug.LogError(String.Format("\"stageId: {0}\" or \"JsonData: {1}\" is not appropriate Value for playRecord", stageId, data.ToJson()));
        }
    }

    /// <summary>
    /// Same scheduling as the entry timer. Each wait is the bucket's span minus the time already
    /// elapsed since the snapshot, and an expiry already past waits only until the next frame.
    /// </summary>
    IEnumerator StageCompleteLimitTImer()
    {
        List<TimeSpan> expireTimeList = new List<TimeSpan>();

        //Time, stageId
        Dictionary<TimeSpan, List<string>> timeToStage = new Dictionary<TimeSpan, List<string>>();

        DateTime currentTime = SJTimer.GetInstance.currentTime;

        foreach (DateTime time in completeTimeList.Keys)
        {
            TimeSpan remainTime = time - currentTime;
            expireTimeList.Add(remainTime);
            timeToStage.Add(remainTime, completeTimeList[time]);
        }

        expireTimeList.Sort();

        for (int timeCount = 0; timeCount < expireTimeList.Count; timeCount++)
        {
            yield return new WaitForSeconds((float)(expireTimeList[timeCount] - (SJTimer.GetInstance.currentTime - currentTime)).TotalSeconds);

            var stagesToReset = timeToStage[expireTimeList[timeCount]];

            for (int stageIndex = 0; stageIndex < stagesToReset.Count; stageIndex++)
            {
                ResetCompleteLimit(stagesToReset[stageIndex]);
            }
            // Highlights are rechecked after each expiry group, so dungeon badges update once the
            // completion counts are cleared.
            HighLightManager.GetInstance.CheckGoldDungeon();
            HighLightManager.GetInstance.CheckExpDungeon();
			HighLightManager.GetInstance.CheckConditionDungeon();
        }
    }

    /// <summary>
    /// Removes the completion limit, cleans the expiry index as ResetEnteranceLimit does, raises
    /// the limit event and restarts the completion timer. ResponseReset also calls it directly
    /// after a paid stage reset.
    /// </summary>
    private void ResetCompleteLimit(string stageId)
    {
        stageCompleteLimit.Remove(stageId);

        DateTime copied_time = new DateTime(0);

        foreach (DateTime time in completeTimeList.Keys)
        {
            if (completeTimeList[time].Contains(stageId))
            {
                completeTimeList[time].Remove(stageId);
                copied_time = time;
            }
        }
        if (copied_time != new DateTime(0))
        {
            if (completeTimeList[copied_time].Count == 0)
            {
                completeTimeList.Remove(copied_time);
            }
        }
        if (onLimitRecordChange != null)
        {
            onLimitRecordChange();
        }

        this.StopCoroutine("StageCompleteLimitTImer");
        this.StartCoroutine("StageCompleteLimitTImer");
        
    }

    /// <summary>
    /// 해당 스테이지에 체력을 소모한 회수 반환
    /// </summary>
    public int GetStageCompleteConsume(string stageId)
    {

        if (stageCompleteLimit.ContainsKey(stageId))
        {
            return stageCompleteLimit[stageId].count;
        }

        return 0;
    }

    /// <summary>
    /// Each stage type's JSON is re-serialized and mapped onto StageTypeClearReocrd by LitJson,
    /// replacing any earlier record for that type.
    /// </summary>
    public void UpdateStageTypeClearCount(JsonData data)
    {
        foreach (string type in data.Keys)
        {
            StageTypeClearReocrd typeClearRecord = JsonMapper.ToObject<StageTypeClearReocrd>(ExJsonData.GetField(data, type).ToJson());

            if (stageTypeClearRecords.ContainsKey(type))
            {
                stageTypeClearRecords[type] = typeClearRecord;
            }
            else
            {
                stageTypeClearRecords.Add(type, typeClearRecord);
            }
        }
    }

    /// <summary>
    /// A missing type throws KeyNotFoundException, which is caught and read as 0. The next getter
    /// does the same.
    /// </summary>
    public int GetStageTypeClearCount(string type)
    {
        try
        {
            StageTypeClearReocrd result = stageTypeClearRecords[type];

            return result.clear_count;
        }
        catch (Exception)
        {
            return 0;
        }
    }

    public int GetStageTypeHighpassCount(string type)
    {
        try
        {
            StageTypeClearReocrd result = stageTypeClearRecords[type];

            return result.highpass;
        }
        catch (Exception)
        {
            return 0;
        }
    }

    /// <summary>
    /// 구매 기록 업데이트, 시간 대기중일 때도 업데이트
    /// </summary>
    public void UpdatePurchaseRecord(JsonData data)
    {
        if (ExJsonData.HasField(data, "PurchaseGold"))
        {
            purchaseRecord.purchaseGold = (int)ExJsonData.GetField(data, "PurchaseGold");
        }

        if (ExJsonData.HasField(data, "PurchaseStamina"))
        {
            purchaseRecord.purchaseStamina = (int)ExJsonData.GetField(data, "PurchaseStamina");
        }

        if (ExJsonData.HasField(data, "ttl"))
        {
            // The delay arrives in whole seconds. For example, 3600 gives a one-hour countdown.
            TimeSpan _ttl = TimeSpan.FromSeconds((int)ExJsonData.GetField(data, "ttl"));

            if (purchaseRecord.ttl != _ttl)
            {
                //새롭게 정보가 담겨왔을 때
                purchaseRecord.ttl = _ttl;
                StopCoroutine("PurchaseTimer");
                StartCoroutine("PurchaseTimer");
            }
        }
    }

    public int GetGoldPurchaseRecord()
    {
        return purchaseRecord.purchaseGold;
    }

    public int GetStaminaPurchaseRecord()
    {
        return purchaseRecord.purchaseStamina;
    }

    /// <summary>
    /// After the stored delay, both purchase counts drop to 0 and listeners are notified.
    /// WaitForSeconds runs on scaled game time, so changing Time.timeScale stretches or shrinks
    /// this delay.
    /// </summary>
    private IEnumerator PurchaseTimer()
    {
        yield return new WaitForSeconds((float)purchaseRecord.ttl.TotalSeconds);
        purchaseRecord.purchaseGold = 0;
        purchaseRecord.purchaseStamina = 0;
        if(OnPurchaseRecordChange != null)
            OnPurchaseRecordChange();

        yield break;
    }

    /// <summary>
    /// Account-wide counters. aid is not set by UpdateAccountPlayRecords.
    /// </summary>
    public struct AccountPlayRecords
    {
        public int aid;
        public int summoned;
        public int promoted;
        public int evolution;
        public int crafted;
        public int skill_levelup;
        public int purchase_gold;
        public int purchase_stamina;
        public int purchase_market;
        public int highpass;
        public int train;
        public int equip;
        public int defeat_monster;
        public int defeat_hero;
        public int mission;
        public int snapshot_pvp;
    }

    /// <summary>
    /// Only recognised keys are copied and others are ignored. The server key
    /// purchase_treasure_market is stored in purchase_market. A non-integer value makes the cast
    /// throw, and nothing here catches it.
    /// </summary>
    public void UpdateAccountPlayRecords(JsonData data)
    {
        foreach (string attr in data.Keys)
        {
            switch (attr)
            {
                case "summoned":
                    accountPlayRecord.summoned = (int)ExJsonData.GetField(data, attr);
                    break;
                case "promoted":
                    accountPlayRecord.promoted = (int)ExJsonData.GetField(data, attr);
                    break;
                case "evolution":
                    accountPlayRecord.evolution = (int)ExJsonData.GetField(data, attr);
                    break;
                case "crafted":
                    accountPlayRecord.crafted = (int)ExJsonData.GetField(data, attr);
                    break;
                case "skill_levelup":
                    accountPlayRecord.skill_levelup = (int)ExJsonData.GetField(data, attr);
                    break;
                case "purchase_gold":
                    accountPlayRecord.purchase_gold = (int)ExJsonData.GetField(data, attr);
                    break;
                case "purchase_stamina":
                    accountPlayRecord.purchase_stamina = (int)ExJsonData.GetField(data, attr);
                    break;
                case "purchase_treasure_market":
                    accountPlayRecord.purchase_market = (int)ExJsonData.GetField(data, attr);
                    break;
                case "highpass":
                    accountPlayRecord.highpass = (int)ExJsonData.GetField(data, attr);
                    break;
                case "train":
                    accountPlayRecord.train = (int)ExJsonData.GetField(data, attr);
                    break;
                case "equip" :
                    accountPlayRecord.equip = (int)ExJsonData.GetField(data, attr);
                    break;
                case "defeat_monster" :
                    accountPlayRecord.defeat_monster = (int)ExJsonData.GetField(data, attr);
                    break;
                case "defeat_hero" :
                    accountPlayRecord.defeat_hero = (int)ExJsonData.GetField(data, attr);
                    break;
                case "mission":
                        accountPlayRecord.mission = (int)ExJsonData.GetField(data, attr);
                    break;
                case "snapshot_pvp":
                    accountPlayRecord.snapshot_pvp = (int)ExJsonData.GetField(data, attr);
                    break;
            }
        }
    }

    /// <summary>
    /// Each key's integer count overwrites or adds its entry. Keys absent from the payload keep
    /// their earlier counts until the daily reset clears everything.
    /// </summary>
    public void UpdateResetLimit(JsonData data)
    {
        foreach (string key in data.Keys)
        {
            UpdateSingleResetLimit(key, ExJsonData.GetField(data, key));
        }
    }

    private void UpdateSingleResetLimit(string key, JsonData data)
    {
        if(resetLimit.ContainsKey(key))
        {
            resetLimit[key] = (int)data;
        }
        else
        {
            resetLimit.Add(key, (int)data);
        }
    }

    /// <summary>
    /// Replaces the dictionary rather than clearing it, so every key reads 0 through GetResetCount
    /// afterwards.
    /// </summary>
    private void ResetAllLimit()
    {
        resetLimit = new Dictionary<string, int>();
    }

    public int GetResetCount(string key)
    {
        if (resetLimit.ContainsKey(key))
        {
            return resetLimit[key];
        }

        return 0;
    }

    /// <summary>
    /// Waits until the next 6:00 by SJTimer's clock, clears reset counts, then repeats every 24
    /// hours. For example, at 14:30 the target moves to 06:00 the next day, giving a first wait of
    /// 15 h 30 m. At exactly 6:00 the wait is zero.
    /// </summary>
    IEnumerator ResetLimitTimer()
    {
        DateTime currentTime = SJTimer.GetInstance.currentTime;

		//refresh 시간은 6:00
        DateTime diffTime = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, 6, 0, 0);

        // The strict comparison keeps a time of exactly 6:00 on today's target.
        if (currentTime > diffTime)
            diffTime = diffTime + TimeSpan.FromDays(1);

        TimeSpan ttl = diffTime - currentTime;

        yield return new WaitForSeconds((float)ttl.TotalSeconds);

        ResetAllLimit();

        while (true)
        {
            yield return new WaitForSeconds((float)TimeSpan.FromDays(1).TotalSeconds);
            ResetAllLimit();
        }
    }

    /// <summary>
    /// Records the carat balance before the request so ResponseReset can log how much was spent.
    /// tmpStageId stays -1, which tells the response handler that this was a skill-point reset.
    /// </summary>
    public void RequestResetSkillPoint()
    {
        NetworkManager nm = NetworkManager.GetInstance;
        JsonData reqData = new JsonData();

        request_carat = PlayerContext.GetInstance.Carat;
        nm.RequestProtocol2("reset_skill_point", reqData, ResponseReset, OnFailedReset, true, true);
    }

    int request_carat;
    /// <summary>
    /// Stores the stage ID and the carat balance before sending, because the response handler needs
    /// both.
    /// </summary>
    public void RequestResetHeroStage(int stageId)
    {
        NetworkManager nm = NetworkManager.GetInstance;
        JsonData reqData = new JsonData();

        reqData[KEY_STAGE] = stageId;

        this.tmpStageId = stageId;
        request_carat = PlayerContext.GetInstance.Carat;
        nm.RequestProtocol2("reset_hero_stage", reqData, ResponseReset, OnFailedReset, true, true);
    }

    /// <summary>
    /// Applies the new reset counts first. For a stage reset it then clears that stage's completion
    /// limit, clears the pending ID, and logs the carats spent as before minus after, for example
    /// 500 − 450 = 50.
    /// </summary>
    private void ResponseReset(JsonData data)
    {
        UpdateResetLimit(ExJsonData.GetField(data, "reset_limit"));

        if(tmpStageId != -1)
        {
            ResetCompleteLimit(tmpStageId.ToString());
            tmpStageId = -1;

            GoogleAnalyticsLog.GetInstance.ResetStage(request_carat - PlayerContext.GetInstance.Carat);
        }
        else
        {
            GoogleAnalyticsLog.GetInstance.ResetSkillLevelup(request_carat - PlayerContext.GetInstance.Carat);
        }
    }

    /// <summary>
    /// Clears the pending stage so a later skill-point response is not mistaken for a stage reset.
    /// </summary>
    private void OnFailedReset(String msg)
    {
        tmpStageId = -1;
        Debug.Log(msg);
    }

    /// <summary>
    /// Merges each area's incoming IDs into its stored list without duplicates. For example, stored
    /// [1, 2] plus incoming [2, 3] gives [1, 2, 3]. The list is removed and re-added under the same
    /// key.
    /// </summary>
    public void UpdateDigReward(JsonData data)
    {
        foreach(string AreaName in data.Keys)
        {
            JsonData digList = data[AreaName];
            List<int> _digList;
            if (stageDigRewardList.ContainsKey(AreaName))
            {
                stageDigRewardList.TryGetValue(AreaName, out _digList);
                stageDigRewardList.Remove(AreaName);
            }
            else
                _digList = new List<int>();

            for (int _i = 0; _i < digList.Count; _i++ )
            {
                if (_digList.Contains((int)digList[_i]) == false)
                    _digList.Add((int)digList[_i]);
            }
            stageDigRewardList.Add(AreaName, _digList);
        }

        if (onUpdateDicRecord != null)
            onUpdateDicRecord();
    }

    /// <summary>
    /// True only when the area is known and its list contains the ID. Unknown areas read as not
    /// cleared.
    /// </summary>
    public bool IsClearDigStage(string AreaName, int checkID)
    {
        bool _isClear = false;

        if (stageDigRewardList.ContainsKey(AreaName))
        {
            List<int> _tmpList;
            stageDigRewardList.TryGetValue(AreaName, out _tmpList);
            if (_tmpList.Contains(checkID))
                _isClear = true;
        }

        return _isClear;
    }

    /// <summary>
    /// An area counts as fully cleared when its number of claimed IDs equals the count from
    /// GeneralInfo's dig list, for example 5 of 5. Which IDs they are is not compared.
    /// </summary>
    public bool IsDigRewardAllClear(string AreaName)
    {
        if(stageDigRewardList.ContainsKey(AreaName))
        {
            List<int> _tmpList;
            stageDigRewardList.TryGetValue(AreaName, out _tmpList);
            if (_tmpList.Count == GeneralInfo.GetInstance.GetStageDigCount().Count)
                return true;
            else
                return false;
        }
        else
            return false;
    }

    #endregion
}
