/*
 * Looks up per-level stamina values in the MainStamina array, whose elements hold a level-up bonus
 * and a max value. Levels are 1-based, so level 1 reads element 0.
 */
using UnityEngine;
using System;

using LitJson;


namespace TELRIVIO
{
    public class StaminaInfo : BaseJsonIO<StaminaInfo>
    {
        private static readonly string FILE_NAME = "StaminaInfo";
        private static readonly string KEY_MAIN_STAMINA = "MainStamina";
        private static readonly string KEY_LEVEL_UP_BONUS = "LevelUpBonus";
        private static readonly string KEY_MAX_VALUE = "MaxValue";
        

        public StaminaInfo()
        {
            Load(FILE_NAME);
        }

        public int GetLevelUpBonus(int playerLevel)
        {
            // A level above the array length is logged and gives 0. For example, with 50 elements,
            // level 50 reads the last element and level 51 returns 0.
            if (playerLevel > data.GetField(KEY_MAIN_STAMINA).Count)
            {
                Debug.LogError("PlayerLevel is larger than we expected");
                return 0;
            }
            return (int)data.GetField(KEY_MAIN_STAMINA)[playerLevel-1].GetField(KEY_LEVEL_UP_BONUS);
       }

        public int GetMaxStamina(int playerLevel)
        {
            if (playerLevel > data.GetField(KEY_MAIN_STAMINA).Count)
            {
                Debug.LogError("PlayerLevel is larger than we expected");
                return 0;
            }
            return (int)data.GetField(KEY_MAIN_STAMINA)[playerLevel-1].GetField(KEY_MAX_VALUE);
        }
    }
}
