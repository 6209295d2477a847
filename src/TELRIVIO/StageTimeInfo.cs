/*
 * Decides whether a timed dungeon entry is open and reports its completion and entrance limits.
 * GetTimeOfDungeon parses each TimeCondition entry's StartTime text and its DurationTime hours
 * into TimeCondition values. IsOpenedDungeon then tests each one against SJTimer's current time
 * shifted by its timezone minutes. The limit getters log and return false or -1 when a lookup
 * throws.
 */
using UnityEngine;
using System;

using LitJson;

namespace TELRIVIO
{
    public class StageTimeInfo : BaseJsonIO<StageTimeInfo>
    {
        private static readonly string FILE_NAME = "StageTimeInfo";
        private static readonly string KEY_COMPLETE_LIMIT = "CompleteLimit";
        private static readonly string KEY_ENTERANCE_LIMIT = "EntranceLimit";
        private static readonly string KEY_TIME_CONDITION = "TimeCondition";
        private static readonly string KEY_START_TIME = "StartTime";
        private static readonly string KEY_DURATION = "DurationTime";

        public StageTimeInfo()
        {
            Load(FILE_NAME);
        }

        // 시간 리턴 TimeCondition 배열 형태(array)로 반환
        public TimeCondition[] GetTimeOfDungeon(string KEY)
        {
            JsonData timeCondition;

            // A failed lookup of KEY is logged and replaced by the Arena01 entry's conditions. The
            // parsing below sits outside the try, so a malformed StartTime still throws.
            try
            {
                timeCondition = data.GetField(KEY).GetField(KEY_TIME_CONDITION);
            }
            catch
            {
                Debug.LogError(string.Format("{0} is not appropriate Daily Key", KEY) + "\n Thus i'm giving you Time list of Arena01");
                timeCondition = data.GetField("Arena01").GetField(KEY_TIME_CONDITION);
            }
            
            TimeCondition[] timeArr = new TimeCondition[timeCondition.Count];
            for (int i = 0; i < timeCondition.Count; i++)
            {
                // The text splits into day name, hour and minute, e.g. "Monday/22/30" gives Monday
                // at 22:30:00; int.Parse throws on a non-numeric part.
                string[] condition =  timeCondition[i].GetField(KEY_START_TIME).ToString().Split('/');
                timeArr[i] = new TimeCondition(
                    StringToDayOfWeek(condition[0]),
                    new TimeSpan(int.Parse(condition[1]), int.Parse(condition[2]), 0),
                    (int)timeCondition[i].GetField(KEY_DURATION));
            }

            return timeArr;
        }

        // 던젼이 열려있는지 확인
        public bool IsOpenedDungeon(string KEY)
        {
            // Windows are checked in order and the first match wins; an empty TimeCondition list
            // is never open.
            TimeCondition[] timeArr = GetTimeOfDungeon(KEY);

            // 현재시간
            DateTime currentTime = MonoSingletonWithCreate<SJTimer>.GetInstance.currentTime;
            // GMT time
            currentTime = currentTime.AddMinutes(MonoSingletonWithCreate<SJTimer>.GetInstance.timezone);

            for (int i = 0; i < timeArr.Length; i++)
            {
                if (checkTime(timeArr[i]))
                {
                    return true;
                }
            }

            return false;
        }

        // 가장 최근 시각을 찾아 비교
        private bool checkTime(TimeCondition timeCondition)
        {
            // 현재시간
            DateTime currentTime = MonoSingletonWithCreate<SJTimer>.GetInstance.currentTime;
            // GMT time
            currentTime = currentTime.AddMinutes(MonoSingletonWithCreate<SJTimer>.GetInstance.timezone);
            // 현재 년월일 시간에 day_of_week와 start_time을 조합해 Date형식으로 만든다.
            DateTime startDate = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, timeCondition.startTime.Hours, timeCondition.startTime.Minutes, 0);

            // 동일하게 하기위한 연산값(월, 화, 수 기준)
            int addDateValue = 0;
            // 같은주의 월, 화, 수의 경우
            if (currentTime.DayOfWeek == DayOfWeek.Sunday)
            {
                // Weekdays run from Sunday 0 to Saturday 6. On Sunday, a Saturday window is placed
                // on the previous day, and a window on day d is placed d days ahead, e.g. Monday
                // is tomorrow.
                if (timeCondition.dayOfWeek == DayOfWeek.Saturday)
                    addDateValue = -1;
                else
                    addDateValue = (int)timeCondition.dayOfWeek;
            }
            // saturday는 -1로해서 오늘로가면 안되고 다음주 sunday로 가줘서 +1을 해준다.
            else if (currentTime.DayOfWeek == DayOfWeek.Saturday)
            {
                // On Saturday, a Sunday window is placed on the next day and the others at day
                // minus 6, e.g. Friday gives -1 and Saturday gives 0.
                if (timeCondition.dayOfWeek == DayOfWeek.Sunday)
                    addDateValue = 1;
                else
                    addDateValue = (int)timeCondition.dayOfWeek - (int)currentTime.DayOfWeek;
            }
            else
            {
                // Other days use the plain difference, which can be negative: on Wednesday (3), a
                // Monday window is 2 days back and a Sunday window 3 days back.
                addDateValue = (int)timeCondition.dayOfWeek - (int)currentTime.DayOfWeek;
            }

            // Example: on Tuesday at 10:00, a "Monday/22/0" window lasting 24 hours moves back one
            // day. It runs from Monday 22:00 to Tuesday 22:00, so it is open, and both end points
            // count as open.
            startDate = startDate.AddDays(addDateValue);

            // duration을 시간으로 더한다.
            DateTime endDate = startDate.AddHours(timeCondition.duration);

            // start보다 커야하고, end보다 작아야한다 (둘과 같을경우를 오픈상태로)
            if (startDate <= currentTime && currentTime <= endDate) return true;

            return false;
        }

        //CompleteLimit

        public bool IsCompleteLimited(string timeConditionId)
        {
            try
            {
                // Reports only whether the CompleteLimit key is present under the entry; a lookup
                // that throws is logged and read as no limit.
                return data.GetField(timeConditionId).HasField(KEY_COMPLETE_LIMIT);
            }
            catch
            {
                Debug.LogError(string.Format("{0} is not in the field", timeConditionId));
                return false;
            }
        }

        public int GetCompleteLimit(string timeConditionId)
        {
            try
            {
                // Returns -1 after logging when the entry or key lookup throws, so -1 means no
                // value rather than a limit of zero.
                return (int)data.GetField(timeConditionId).GetField(KEY_COMPLETE_LIMIT);
            }
            catch
            {
                Debug.LogError(string.Format("{0} is not in the field", timeConditionId));
                return -1;
            }
        }

        //EnteranceLimit

        public bool IsEnteranceLimited(string timeConditionId)
        {
            try
            {
                // Same presence test for the EntranceLimit key.
                return data.GetField(timeConditionId).HasField(KEY_ENTERANCE_LIMIT);
            }
            catch
            {
                Debug.LogError(string.Format("{0} is not in the field", timeConditionId));
                return false;
            }
        }

        public int GetEnteranceLimit(string timeConditionId)
        {
            try
            {
                // Returns -1 after logging on a failed lookup, like GetCompleteLimit.
                return (int)data.GetField(timeConditionId).GetField(KEY_ENTERANCE_LIMIT);
            }
            catch
            {
                Debug.LogError(string.Format("{0} is not in the field", timeConditionId));
                return -1;
            }
        }
        
        private DayOfWeek StringToDayOfWeek(string dayOfWeek)
        {
            #region case list
            const string MONDAY = "Monday";
            const string TUESDAY = "Tuesday";
            const string WEDNESDAY = "Wednesday";
            const string THURSDAY = "Thursday";
            const string FRIDAY = "Friday";
            const string SATURDAY = "Saturday";
            const string SUNDAY = "Sunday";
            #endregion

            // Matches only exact, case-sensitive English day names; anything else is logged and
            // mapped to Sunday.
            switch (dayOfWeek)
            {
                case MONDAY:
                    return DayOfWeek.Monday;
                case TUESDAY:
                    return DayOfWeek.Tuesday;
                case WEDNESDAY:
                    return DayOfWeek.Wednesday;
                case THURSDAY:
                    return DayOfWeek.Thursday;
                case FRIDAY:
                    return DayOfWeek.Friday;
                case SATURDAY:
                    return DayOfWeek.Saturday;
                case SUNDAY:
                    return DayOfWeek.Sunday;
            }

            Debug.LogError(string.Format("{0} is not kind of dayOfWeek", dayOfWeek));
            return DayOfWeek.Sunday;
        }
        
        
    }

    /// <summary>
    /// A weekly opening window made of a start weekday, a start time of day and a length in whole
    /// hours.
    /// </summary>
    public struct TimeCondition
    {
        public DayOfWeek dayOfWeek;
        public TimeSpan startTime;
        public int duration;

        public TimeCondition(DayOfWeek _dayOfWeek, TimeSpan _startTime, int _duration)
        {
            dayOfWeek = _dayOfWeek;
            startTime = _startTime;
            duration = _duration;
        }
    }
}
