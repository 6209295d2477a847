/*
 * Reads content unlock limits from ContentLevelLimitInfo. Each content key maps to an array: index
 * 0 is read as the level limit and index 1 as the cleared-stage limit.
 */
using UnityEngine;
using LitJson;

namespace TELRIVIO
{
    public class ContentLevelLimitInfo : BaseJsonIO<ContentLevelLimitInfo>
    {

        static readonly string FILE_NAME = "ContentLevelLimitInfo";

        public static readonly string KEY_DAILY = "DailyDungeon";
        public static readonly string KEY_CONDITION = "ConditionDungeon";
        public static readonly string KEY_MONSTER = "MonsterDungeon";
        public static readonly string KEY_ARENA = "Arena";
        public static readonly string KEY_TRANING = "Training";
		public static readonly string KEY_TREASUREMARKET = "TreasureMarket";
        public static readonly string KEY_SNAPSHOT = "SnapShot";
        public static readonly string KEY_MISSION = "Mission";

        /// <summary>
        /// Collects all eight content keys so callers can iterate over them. A new key must be
        /// appended here to be included in that iteration.
        /// </summary>
        public static readonly string[] KEY_LIST = new string[] { KEY_DAILY, KEY_CONDITION, KEY_MONSTER, KEY_ARENA, KEY_TRANING, KEY_TREASUREMARKET , KEY_SNAPSHOT , KEY_MISSION };


        public ContentLevelLimitInfo()
        {
            Load(FILE_NAME);
        }

        /// <summary>
        /// eq. TELRIVIO.ContentLevelLimitInfo.KEY_DAILY
        /// </summary>
        public int GetContentsLimited_LV(string CONTENTS_KEY)
        {
            // Any failure, such as a missing key or a non-integer value, logs an error and returns
            // 0.
            try
            {
                return (int)data.GetField(CONTENTS_KEY)[0];
            }
            catch
            {
                Debug.LogError(string.Format("{0} has no limit account level", CONTENTS_KEY));
                return 0;
            }
        }

        /// <summary>
        /// eq. TELRIVIO.ContentLevelLimitInfo.KEY_DAILY
        /// </summary>
        public int GetContentsLimited_ClearedStage(string CONTENTS_KEY)
        {
            // Reads index 1 with no try/catch, so a missing key or a one-element array raises an
            // error in the caller.
            return (int)data.GetField(CONTENTS_KEY)[1];
        }
    }
}
