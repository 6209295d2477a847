/*
 * Reads the VIPSystemInfo table, one object of VIP thresholds read by fixed field names. Unlike
 * the other VIP tables these getters have no catch, so a missing field or bad cast propagates to
 * the caller.
 */
using LitJson;
using UnityEngine;
   
using TELRIVIO;

namespace TELRIVIO
{
    public class VIPSystemInfo : BaseJsonIO<VIPSystemInfo>
    {
        private static readonly string FILE_NAME = "VIPSystemInfo";

        private static readonly string KEY_UNLOCK_OVER_HIGHPASS = "UnlockOverHighPass";
        private static readonly string KEY_UNLOCK_DAILY_HIGHPASS = "UnlockDailyHighPass";
        private static readonly string KEY_UNLOCK_CONDITION_HIGHPASS = "UnlockConditionHighPass";

        private static readonly string KEY_UNLOCK_SKILL_POINT_RESET = "UnlockSkillPointReset";
        private static readonly string KEY_UNLOCK_SKILL_POINT_MAX = "UnlockSkillPointMaxCount";

        public VIPSystemInfo()
        {
            Load(FILE_NAME);
        }

        public int GetSkillPointResetLv()
        {
            return (int)data.GetField(KEY_UNLOCK_SKILL_POINT_RESET);
        }

        /// <summary>
        /// UnlockSkillPointMaxCount is a two-element array. This reads element 0, and
        /// GetSkillPointMax reads element 1 of the same array.
        /// </summary>
        public int GetSkillPointRequireLV()
        {
            return (int)data.GetField(KEY_UNLOCK_SKILL_POINT_MAX)[0];
        }

        public int GetSkillPointMax()
        {
            return (int)data.GetField(KEY_UNLOCK_SKILL_POINT_MAX)[1];
        }

        public int GetUnlockOverhighPass()
        {
            return (int)data.GetField(KEY_UNLOCK_OVER_HIGHPASS);
        }

        public int GetUnlockDailyHighPass()
        {
            return (int)data.GetField(KEY_UNLOCK_DAILY_HIGHPASS);
        }

        public int GetUnlockConditionHighPass()
        {
            return (int)data.GetField(KEY_UNLOCK_CONDITION_HIGHPASS);
        }
    }
}
