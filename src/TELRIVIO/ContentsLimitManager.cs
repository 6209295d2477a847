/*
 * Holds each content's unlock requirements and answers whether the player meets them. For every
 * key in ContentLevelLimitInfo.KEY_LIST, the constructor stores a minimum account level and a
 * stage id. IsAccessableContent checks these against PlayerContext.Level and the PlayRecords clear
 * count. GetAccessConditionStr turns the stage id into localized unlock text. Requirements are
 * read only once, at construction.
 */
using System.Collections.Generic;

namespace TELRIVIO
{
    public class ContentsLimitManager : Singleton<ContentsLimitManager>
    {
        private ContentLevelLimitInfo limitInfo
        {
            get { return Singleton<ContentLevelLimitInfo>.GetInstance; }
        }

        private PlayerContext playerContext
        {
            get { return MonoSingletonWithCreate<PlayerContext>.GetInstance; }
        }

        /// <summary>
        /// Each array holds the minimum account level at [0] and the id of the stage that must be
        /// cleared at [1].
        /// </summary>
        private Dictionary<string/* contentsKey */, int[]> unlockConditions;

        public ContentsLimitManager()
        {
            unlockConditions = new Dictionary<string/* contentsKey */, int[]>();
            string[] keyList = ContentLevelLimitInfo.KEY_LIST;
            for (int i = 0; i < keyList.Length; ++i)
            {
                int[] unlockCondition = new int[2];
                unlockCondition[0] = limitInfo.GetContentsLimited_LV(keyList[i]);
                unlockCondition[1] = limitInfo.GetContentsLimited_ClearedStage(keyList[i]);
                // Add throws ArgumentException if KEY_LIST contains the same key twice.
                unlockConditions.Add(keyList[i], unlockCondition);
            }
        }

        /// <summary>
        /// 컨텐츠 접근 가능 여부 확인
        /// </summary>
        /// <param name="ContentsKey">ex) Arena, Training .. TELRIVIO.ContentLevelLimitInfo.KEY_CONTENTS 참고</param>
        public bool IsAccessableContent (string ContentsKey)
        {
            // Both conditions must hold. For example, with {10, 205}: level 10 with at least one
            // clear of "205" returns true, while level 9, or no clear of that stage, returns
            // false. Unknown keys return false.
            if (unlockConditions.ContainsKey(ContentsKey))
            {
                if ((unlockConditions[ContentsKey][0] <= playerContext.Level) && (MonoSingletonWithCreate<PlayRecords>.GetInstance.GetStageClearCount(unlockConditions[ContentsKey][1].ToString()) > 0))
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// 컨텐츠 접근가능 조건 획득
        /// </summary>
        /// <param name="contentsKey">ex) Arena, Training .. TELRIVIO.ContentLevelLimitInfo.KEY_CONTENTS 참고</param>
        /// <returns>"Clear ~Name 2-5"</returns>
        public string GetAccessConditionStr (string contentsKey)
        {
            if (unlockConditions.ContainsKey(contentsKey))
            {
                // For stage id 205 this builds "Stage_Name_205". Its localized name fills {0} in
                // the Home_QuickSlot_ContentLevelLimit template.
                string stageKey = string.Format("Stage_Name_{0}", unlockConditions[contentsKey][1].ToString());
                return string.Format(Singleton<Locale>.GetInstance.GetValue("Home_QuickSlot_ContentLevelLimit"), Singleton<Locale>.GetInstance.GetValue(stageKey));
            }
            else
            {
                // Unknown keys return an empty string, not null.
                return string.Empty;
            }
        }
    }
}
