/*
 * Answers whether a stage type's timed window is open, and whether and how much its completions
 * and entrances are limited. The table is keyed by type or entry. GetTimeOfDungeon turns each
 * TimeCondition entry into a weekday, a start time and an hour count. IsOpenedDungeon checks those
 * windows one by one against SJTimer's current time plus its timezone minutes. Failed limit
 * lookups are logged and answered with false or 0. Public key constants for the daily, condition
 * and monster entries sit at the end of the class.
 */
using UnityEngine;
using System;

using LitJson;



namespace TELRIVIO
{
    public class StageTypeTimeInfo : BaseJsonIO<StageTypeTimeInfo>
    {
        private static readonly string FILE_NAME = "StageTypeTimeInfo";
        private static readonly string KEY_COMPLETE_LIMIT = "CompleteLimit";
        private static readonly string KEY_ENTERANCE_LIMIT = "EnteranceLimit";
        private static readonly string KEY_TIME_CONDITION = "TimeCondition";
        private static readonly string KEY_START_TIME = "StartTime";
        private static readonly string KEY_DURATION_TIME = "DurationTime";

        public StageTypeTimeInfo()
        {
            Load(FILE_NAME);
        }

        // 여기서 STAGE_TYPE는 Daily, Condition, Monster가 됨.
        public bool IsCompleteLimited(string stageType)
        {
            try
            {
                // Only tests whether CompleteLimit exists under the type. A throw is logged
                // through Debug.Log, not as an error, and read as no limit.
                return data.GetField(stageType).HasField(KEY_COMPLETE_LIMIT);
            }
            catch
            {
                Debug.Log(string.Format("{0} is not in field", stageType));
                return false;
            }
        }

        public int GetCompleteLimit(string stageType)
        {
            try
            {
                // Returns 0 when the lookup throws, so call IsCompleteLimited first to tell an
                // absent limit from a zero one.
                return (int)data.GetField(stageType).GetField(KEY_COMPLETE_LIMIT);
            }
            catch
            {
                Debug.LogError(string.Format("StageType: \"{0}\" has no complete limit", stageType));
                return 0;
            }
        }

        public bool IsEnteranceLimited(string stageType)
        {
            try
            {
                // Presence test for the entrance limit key under the type, logged the same way on
                // a throw.
                return data.GetField(stageType).HasField(KEY_ENTERANCE_LIMIT);
            }
            catch
            {
                Debug.Log(string.Format("{0} is not in field", stageType));
                return false;
            }
        }

        public int GetEnteranceLimit(string stageType)
        {
            try
            {
                // Returns 0 after logging when the lookup throws; check IsEnteranceLimited first
                // to tell absence from zero.
                return (int)data.GetField(stageType).GetField(KEY_ENTERANCE_LIMIT);
            }
            catch
            {
                Debug.LogError(string.Format("StageType: \"{0}\" has no complete limit", stageType));
                return 0;
            }
        }

        // 시간 리턴 TimeCondition 배열 형태(array)로 반환
        public TimeCondition[] GetTimeOfDungeon(string KEY)
        {
            JsonData timeCondition;

            // Any throw while reading KEY's TimeCondition is logged and the Daily01 entry's list
            // is used instead, so an unknown key yields Daily01's windows.
            try
            {
                timeCondition = data.GetField(KEY).GetField(KEY_TIME_CONDITION);
            }
            catch
            {
                Debug.LogError(string.Format("{0} is not appropriate Daily Key", KEY) + "\n Thus i'm giving you Time list of Daily01");
                timeCondition = data.GetField(KEY_DAILY01).GetField(KEY_TIME_CONDITION);
            }
            
            TimeCondition[] timeArr = new TimeCondition[timeCondition.Count];
            for (int i = 0; i < timeCondition.Count; i++)
            {
                // Each StartTime has the form "Day/hour/minute", e.g. "Saturday/9/0" becomes
                // Saturday at 09:00:00. A missing part or a non-numeric hour or minute throws,
                // since this parsing is outside the try.
                string[] condition =  timeCondition[i].GetField(KEY_START_TIME).ToString().Split('/');
                timeArr[i] = new TimeCondition(
                    StringToDayOfWeek(condition[0]),
                    new TimeSpan(int.Parse(condition[1]), int.Parse(condition[2]), 0),
                    (int)timeCondition[i].GetField(KEY_DURATION_TIME));
            }

            return timeArr;
        }

        // 던젼이 열려있는지 확인
        public bool IsOpenedDungeon(string KEY)
        {
            // Returns true as soon as one window holds the current time; with no windows the
            // result is false.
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
                // Sunday is 0 and Saturday is 6. On Sunday, a Saturday window is placed on the
                // previous day, and a window on day d is placed d days ahead, e.g. Thursday gives
                // +4.
                if (timeCondition.dayOfWeek == DayOfWeek.Saturday)
                    addDateValue = -1;
                else
                    addDateValue = (int)timeCondition.dayOfWeek;
            }
            // saturday는 -1로해서 오늘로가면 안되고 다음주 sunday로 가줘서 +1을 해준다.
            else if (currentTime.DayOfWeek == DayOfWeek.Saturday)
            {
                // On Saturday, a Sunday window is placed on the next day and the others at day
                // minus 6, so a Monday window falls 5 days back.
                if (timeCondition.dayOfWeek == DayOfWeek.Sunday)
                    addDateValue = 1;
                else
                    addDateValue = (int)timeCondition.dayOfWeek - (int)currentTime.DayOfWeek;
            }
            else
            {
                // From Monday to Friday the offset is the plain difference: on Friday (5), a
                // Tuesday (2) window is 3 days back and a Sunday window 5 days back.
                addDateValue = (int)timeCondition.dayOfWeek - (int)currentTime.DayOfWeek;
            }

            // Example: on Thursday at 08:00, a "Thursday/6/0" window of 3 hours starts today at
            // 06:00 and ends at 09:00, so it is open. It is still open at exactly 09:00 and closed
            // at 09:01.
            startDate = startDate.AddDays(addDateValue);

            // duration을 시간으로 더한다.
            DateTime endDate = startDate.AddHours(timeCondition.duration);

            // start보다 커야하고, end보다 작아야한다 (둘과 같을경우를 오픈상태로)
            if (startDate <= currentTime && currentTime <= endDate) return true;

            return false;
        }

        /// <summary>
        /// Accepts only exact, case-sensitive English day names; anything else is logged and
        /// becomes Sunday, so a misspelled day places the window on Sunday.
        /// </summary>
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

        
        #region dailyStage
        /// <summary>
        /// Entry keys for the daily type; Daily01 also serves as the fallback entry in
        /// GetTimeOfDungeon.
        /// </summary>
        public static readonly string KEY_DAILY01 = "Daily01";
        public static readonly string KEY_DAILY02 = "Daily02";
       
        #endregion

        #region conditionStage
        public static readonly string KEY_CONDITION01 = "Condition01";
        public static readonly string KEY_CONDITION02 = "Condition02";
        public static readonly string KEY_CONDITION03 = "Condition03";
        public static readonly string KEY_CONDITION04 = "Condition04";
        #endregion

        #region monsterStage
        public static readonly string KEY_MONSTER01 = "Monster01";
        public static readonly string KEY_MONSTER02 = "Monster02";
        public static readonly string KEY_MONSTER03 = "Monster03";
        public static readonly string KEY_MONSTER04 = "Monster04";
        public static readonly string KEY_MONSTER05 = "Monster05";
        public static readonly string KEY_MONSTER06 = "Monster06";
        public static readonly string KEY_MONSTER07 = "Monster07";
        #endregion
    }
}
