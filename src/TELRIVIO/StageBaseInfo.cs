using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TELRIVIO
{
    public class StageBaseInfo : BaseJsonIO<StageBaseInfo>
    {
        private static Dictionary<string, int> ang;

        public StageBaseInfo()
        {
            // FILE_NAME is static readonly, so it is initialised before this instance constructor
            // runs even though it is declared further down.
            base.Load(FILE_NAME);
        }

        private static readonly string FILE_NAME = "StageBaseInfo";

        #region Field of Json's Key
        // --------------------------------------------------------------
        // --------------------------------------------------------------
        //            Json Key And Values
        // --------------------------------------------------------------
        // --------------------------------------------------------------

        private static readonly string KEY_NAME = "Name";
        private static readonly string KEY_DESC = "Desc";
        private static readonly string KEY_INDEX = "Index";
        private static readonly string KEY_STAGE_TYPE = "StageType";
        private static readonly string KEY_DECK_CONDITION = "DeckCondition";
        private static readonly string KEY_BATTLE_TIME_CONDITION = "BattleTimeCondition";
        private static readonly string KEY_ABOVE_REWARD_ICON_TYPE = "AboveRewardIconType";
        private static readonly string KEY_ABOVE_REWARD_ICON_VALUE = "AboveRewardIconValue";
        private static readonly string KEY_ABOVE_REWARD_ICON_DESC = "AboveRewardIconDesc";
        private static readonly string KEY_REWARD_ICON_LIST = "RewardIconList";
        private static readonly string KEY_REQUIRED_STAGE = "RequiredStage";
        private static readonly string KEY_REQUIRED_STAGE_LIST = "RequiredStageList";
        private static readonly string KEY_REQUIRED_ACCOUNT_LV = "RequiredAccountLevel";
        private static readonly string KEY_NEXT_STAGE = "NextStage";
        private static readonly string KEY_COMPLETE_LIMIT = "CompleteLimit";
        private static readonly string KEY_ENTERANCE_LIMIT = "EnteranceLimit";
        private static readonly string KEY_LEVEL = "Level";
        private static readonly string KEY_RUSH_POINT = "RushPoint";
        private static readonly string KEY_MONSTER_STATUS_CHANGE = "MonsterStatusChange";
        private static readonly string KEY_BACKGROUND_ASSET = "BackGroundAsset";
        private static readonly string KEY_ACCOUT_EXP = "AccountExp";
        private static readonly string KEY_STAMINA_TYPE = "StaminaType";
        private static readonly string KEY_STAMINA_COUNT = "StaminaCount";
        private static readonly string KEY_MONSTER_ICON = "MonsterIcon";
        private static readonly string KEY_SECTOR = "Sector";
        private static readonly string KEY_MONSTER = "Monster";
        private static readonly string KEY_MONSTER_EVOLUTION = "MonsterEvolution";
        private static readonly string KEY_MONSTER_PROMOTE = "MonsterPromote";
        private static readonly string KEY_GOLD = "Gold";
        private static readonly string KEY_EXP = "Exp";
        private static readonly string KEY_ABOVE_REWARD = "AboveReward";
        private static readonly string KEY_REWARD_LIST = "RewardList";
        private static readonly string KEY_STAGE_TYPE_TIME_CONDTION_ID = "StageTypeTimeConditionId";
        private static readonly string KEY_STAGE_TIME_CONDITION_ID = "StageTimeConditionId";
        private static readonly string KEY_STAGE_BATTLE_TIME_ID = "BattleTime";
        /// <summary>
        /// Holds the same JSON string as KEY_BATTLE_TIME_CONDITION; GetBattleTimeCondition reads
        /// the field through this constant.
        /// </summary>
        private static readonly string KEY_STAGE_BATTLE_TIME_CONDITION_ID = "BattleTimeCondition";
        private static readonly string KEY_STAGE_BATTLE_SURVIVOR_CONDITION_ID = "BattleSurvivorCondition";


        #endregion
        // --------------------------------------------------------------
        // --------------------------------------------------------------
        //              Get Methods
        // --------------------------------------------------------------
        // --------------------------------------------------------------

        #region Add Method For StageSelect

        #region renewal method

        public string GetName(string stageId)
        {
            // Nothing here handles an unknown stage or a missing Name, unlike the try/catch
            // getters further down, so callers need a stage ID present in the data.
            return data.GetField(stageId).GetField(KEY_NAME).ToString();
        }

        public string GetDesc(string stageId)
        {
            return data.GetField(stageId).GetField(KEY_DESC).ToString();
        }

        public int GetIndex(string stageId)
        {
            // Both an absent Index and any exception, such as a stage ID not in the data or a
            // non-integer value, end as -1.
            try
            {
                JsonData getIndex = data.GetField(stageId).GetField(KEY_INDEX);
                int ret = -1;
                if (getIndex != null)
                {   //Indexを含まないステージIDの場合はnullが返されるので、その場合は-1を返す
                    ret = (int)getIndex;
                }
                return ret;
            }
            catch (Exception e)
            {
                return -1;
            }
        }

        public string GetStageType(string stageId)
        {
            return data.GetField(stageId).GetField(KEY_STAGE_TYPE).ToString();
        }

        public string[] GetDeckCondition(string stageId)
        {
            //表示しない場合は、nullを返します。
            JsonData deckCondi = data.GetField(stageId).GetField(KEY_DECK_CONDITION);
            if (deckCondi == null)
            {
                return null;
            }
            else
            {
                // Writes the field back to JSON text and maps it onto a string[], so the caller
                // gets a new array rather than JsonData.
                return JsonMapper.ToObject<string[]>(deckCondi.ToJson());
            }
        }

        public string GetStaminaType(string stageId)
        {
            return data.GetField(stageId).GetField(KEY_STAMINA_TYPE).ToString();
        }

        public int GetStaminaCount(string stageId)
        {
            return (int)data.GetField(stageId).GetField(KEY_STAMINA_COUNT);
        }

        public int GetCompleteLimit(string stageId)
        {
            JsonData getCompleteLimit = data.GetField(stageId).GetField(KEY_COMPLETE_LIMIT);
            // A null from the lookup is read as no CompleteLimit for the stage and reported as -1.
            if (getCompleteLimit == null)
            {
                return -1;
            }
            else
            {
                return (int)getCompleteLimit;
            }
        }

        public List<JsonData> GetRewardIcon(string stageId)
        {
            JsonData iconList = data.GetField(stageId).GetField(KEY_REWARD_ICON_LIST);
            List<JsonData> returnData = new List<JsonData>();

            // Entries are added as raw JsonData, unconverted, so callers read each icon's own
            // fields; the list is a new container over the same elements.
            for (int i = 0; i < iconList.Count; i++)
            {
                returnData.Add(iconList[i]);
            }


            return returnData;
        }

        public int GetRushPoint(string stageId)
        {
            return (int)data.GetField(stageId).GetField(KEY_RUSH_POINT);
        }

        public int GetNextStageID(string stageId)
        {
            // NextStage is returned as an int, while the other getters take stage IDs as strings,
            // so callers must convert it before passing it back.
            return (int)data.GetField(stageId).GetField(KEY_NEXT_STAGE);
        }

        public List<int> GetMonsterList(string stageId)
        {
            List<int> returnData = new List<int>();

            JsonData sectorList = data.GetField(stageId).GetField(KEY_SECTOR);

            // Walks every sector's Monster array and keeps IDs in first-seen order; sectors [1,2]
            // and [2,3] give [1,2,3].
            for (int i = 0; i < sectorList.Count; i++)
            {

                JsonData monsterList = sectorList[i].GetField(KEY_MONSTER);

                for (int j = 0; j < monsterList.Count; j++)
                {

                    int monsterId = (int)monsterList[j];

                    // 重複したものはアドする必要ないので。。
                    if (!returnData.Contains(monsterId))
                    {
                        returnData.Add(monsterId);
                    }
                }
            }

            return returnData;
        }

        public bool HasAboveReward(string stageId)
        {
            try
            {
                // The stage is judged to have an above reward by the presence of
                // AboveRewardIconValue; an unknown stage throws inside the try and reads as false.
                return data.GetField(stageId).HasField(KEY_ABOVE_REWARD_ICON_VALUE);
            }
            catch
            {
                return false;
            }
        }

        public string GetAboveRewardIconType(string stageId)
        {
            try
            {
                return data.GetField(stageId).GetField(KEY_ABOVE_REWARD_ICON_TYPE).ToString();
            }
            catch
            {
                Debug.LogError("There is no aboveRewadIconType for stage " + stageId + ", Thus I'm giving you reward of Stage 10101");
                // If stage "10101" also lacks the field, this call throws out of the catch block
                // to the caller.
                return data.GetField("10101").GetField(KEY_ABOVE_REWARD_ICON_TYPE).ToString();
            }
        }

        public string GetAboveRewardIconValue(string stageId)
        {
            try
            {
                return data.GetField(stageId).GetField(KEY_ABOVE_REWARD_ICON_VALUE).ToString();
            }
            catch
            {
                Debug.LogError("There is no aboveRewadIconValue for stage " + stageId + ", Thus I'm giving you reward of Stage 10101");
                // Same fallback as the icon type: the value of stage "10101" is returned, and this
                // throws if that stage lacks it too.
                return data.GetField("10101").GetField(KEY_ABOVE_REWARD_ICON_VALUE).ToString();
            }
        }

        public bool HasRequiredAccountLv(string stageId)
        {
            try
            {
                return data.GetField(stageId).HasField(KEY_REQUIRED_ACCOUNT_LV);
            }
            catch
            {
                return false;
            }
        }

        public int GetRequiredAccountLv(string stageId)
        {
            try
            {
                return (int)data.GetField(stageId).GetField(KEY_REQUIRED_ACCOUNT_LV);
            }
            catch
            {
                Debug.LogError(stageId + " is not appropiate stageId\nDid call this func after check with \"HasRequiredAccountLv()\"");
                // A missing requirement comes back as 0 after logging, so only a prior
                // HasRequiredAccountLv check tells it apart from a stored level of 0.
                return 0;
            }
        }

        public bool HasRequiredStageList(string stageId)
        {
            try
            {
                return data.GetField(stageId).HasField(KEY_REQUIRED_STAGE_LIST);
            }
            catch
            {
                // Any lookup failure, such as an unknown stage, is logged and reported as no
                // required stage list.
                Debug.Log("Something happened");
                return false;
            }
        }

        public StageAndRank[] GetRequiredStageList(string stageId)
        {
            try
            {
                // An unknown stage and a stage without the list both yield an empty array instead
                // of null, so callers can loop over the result without a check.
                if (!data.HasField(stageId))
                {
                    return new StageAndRank[0];
                }

                if (!data.GetField(stageId).HasField(KEY_REQUIRED_STAGE_LIST))
                {
                    return new StageAndRank[0];
                }

                JsonData StageAndRankDatas = data.GetField(stageId).GetField(KEY_REQUIRED_STAGE_LIST);
                StageAndRank[] stageAndRanks = new StageAndRank[StageAndRankDatas.Count];
                for (int i = 0; i < StageAndRankDatas.Count; i++)
                {
                    StageAndRank stageAndRank;
                    // Each entry is a two-element array [stageId, clearRank]; [[10105, 3]] gives
                    // one StageAndRank with stageId 10105 and clearRank 3.
                    stageAndRank.stageId = (int)StageAndRankDatas[i][0];
                    stageAndRank.clearRank = (int)StageAndRankDatas[i][1];
                    stageAndRanks[i] = stageAndRank;
                }
                return stageAndRanks;
            }
            catch
            {
                // A failed cast or index, such as an entry that is not a pair of ints, discards
                // the partly filled array and returns an empty one.
                Debug.LogError(stageId + " is not appropiate stageId\nDid call this func after check with \"HasRequiredStageList()\"");
                return new StageAndRank[0];
            }
        }
        public bool HasStageTimeCondtionId(string stageId)
        {
            try
            {
                return data.GetField(stageId).HasField(KEY_STAGE_TIME_CONDITION_ID);
            }
            catch
            {
                Debug.LogError(stageId + " is not in field");
                return false;

            }
        }


        public string GetStageTimeConditionId(string stageId)
        {
            try
            {
                // A failure in either lookup or in the string cast lands in the catch, which logs
                // and returns string.Empty.
                return (string)data.GetField(stageId).GetField(KEY_STAGE_TIME_CONDITION_ID);
            }
            catch
            {
                Debug.LogError(string.Format("stageID:\"{0}\" has No {1}", stageId, KEY_STAGE_TIME_CONDITION_ID));

                return string.Empty;
            }

        }

        public bool HasStageTypeTimeCondtionId(string stageId)
        {
            try
            {
                return data.GetField(stageId).HasField(KEY_STAGE_TYPE_TIME_CONDTION_ID);
            }
            catch
            {
                Debug.LogError(stageId + " is not in field");
                return false;

            }
        }


        public string GetStageTypeTimeConditionId(string stageId)
        {
            try
            {
                // Handled like GetStageTimeConditionId: any failure is logged and gives
                // string.Empty.
                return (string)data.GetField(stageId).GetField(KEY_STAGE_TYPE_TIME_CONDTION_ID);
            }
            catch
            {
                Debug.LogError(string.Format("stageID:\"{0}\" has No {1}", stageId, KEY_STAGE_TYPE_TIME_CONDTION_ID));

                return string.Empty;
            }

        }

        public List<List<int>> GetEnemyList(string stageId)
        {
            // Maps each Sector entry onto SectorData by field name, then keeps only the Monster
            // lists in sector order. Sectors [1,2] and [2,3] give [[1,2],[2,3]], with duplicates
            // kept, unlike in GetMonsterList.
            List<SectorData> sectorData = JsonMapper.ToObject<List<SectorData>>(data.GetField(stageId).GetField(KEY_SECTOR).ToJson());

            List<List<int>> enemyList = new List<List<int>>();
            for (int i = 0; i < sectorData.Count; i++)
            {
                enemyList.Add(sectorData[i].Monster);
            }

            return enemyList;
        }

        public int GetEnemyLv(string stageId)
        {
            return (int)data.GetField(stageId).GetField(KEY_LEVEL);
        }

        public int GetEnemyEvol(string stageId)
        {
            // Reads the literal key "Evolution", which is a different string from
            // KEY_MONSTER_EVOLUTION's "MonsterEvolution".
            return (int)data.GetField(stageId).GetField("Evolution");
        }

        public int GetEnemyPromote(string stageId)
        {
            // Reads the literal key "Promote", not KEY_MONSTER_PROMOTE's "MonsterPromote"; an
            // absent or non-int value is not caught here.
            return (int)data.GetField(stageId).GetField("Promote");
        }

        public List<float> GetEnemyStatusChange(string stageId)
        {
            // Reads the stage-level MonsterStatusChange array; the overload below reads the one
            // inside a single sector instead.
            return JsonMapper.ToObject<List<float>>(data.GetField(stageId).GetField(KEY_MONSTER_STATUS_CHANGE).ToJson());
        }

        public List<float> GetEnemyStatusChange(string stageId, int phase)
        {
            JsonData sectorData = data.GetField(stageId).GetField(KEY_SECTOR);

            // The loop only limits phase to 0..Count-1, matching sectorData[phase] within range. A
            // negative phase, or one at or beyond the sector count, falls through to an empty
            // list.
            for (int i = 0; i < sectorData.Count; i++)
            {
                if (i == phase)
                {
                    JsonData statusChange = sectorData[i].GetField(KEY_MONSTER_STATUS_CHANGE);
                    return JsonMapper.ToObject<List<float>>(statusChange.ToJson());
                }
            }

            return new List<float>();
        }


        /// <summary>
        /// 前のステージのstageIDを返します
        /// </summary>
        /// <param name="_stageId">5桁の文字列</param>
        /// <returns>もしエラーなら""を返します</returns>
        public string GetFormerStageId(string _stageId)
        {
            // int.Parse throws on a non-numeric ID. The default path returns the number's text, so
            // an ID with leading zeros does not come back unchanged.
            int stageId = int.Parse(_stageId);
            int fstageId = stageId - 1;
            // Only the first stage of a hundred-block takes this branch: "10105" gives 10104 and
            // returns "10104" directly.
            if (fstageId % 100 == 0)
            {
                fstageId = stageId - 100;
                // The leading digit selects the offset added to the previous block's base. "10201"
                // gives 10101 + 11 = 10112, "20301" gives 20201 + 5 = 20206, and "30101" gives
                // 30001 + 7 = 30008.
                switch (_stageId.Substring(0, 1))
                {
                    case "1":
                        fstageId += 11;
                        break;
                    case "2":
                        fstageId += 5;
                        break;
                    case "3":
                        fstageId += 7;
                        break;
                    case "4":
                        fstageId += 7;
                        break;
                    default:
                        // Any other leading digit returns the same stage ID unchanged; "50201"
                        // gives "50201".
                        fstageId = stageId;
                        break;
                }

            }
            return fstageId.ToString();
        }

        #region enum

        /// <summary>
        /// Members have explicit numbers, so reordering them keeps each value stable.
        /// </summary>
        public enum StageType
        {
            Main = 0,
            Hero = 1,
            Arena = 2,
            Daily01 = 3,
            Dayil02 = 4,
            Condition01 = 5,
            Condition02 = 6,
            Condition03 = 7,
            Guild = 8,
            Raid = 9,
        }

        #endregion

        #endregion

        #region private class
        /// <summary>
        /// JsonMapper fills these fields by matching JSON key names inside each Sector entry, so
        /// renaming a field breaks GetEnemyList.
        /// </summary>
        public class SectorData
        {
            public List<int> Monster;
            public int Gold;
            public int Exp;
        }

        /// <summary>
        /// A value type: GetRequiredStageList assigns both fields of a local before copying it into
        /// the array, as C# requires before an unassigned struct local is used.
        /// </summary>
        public struct StageAndRank
        {
            public int stageId;
            public int clearRank;
        }

        #endregion

        #region bttleCondition

        public float GetBattleTime(string stageId)
        {
            try
            {
                // A missing BattleTime, an unknown stage or a value not castable to float all give
                // -1.
                return (float)data.GetField(stageId).GetField(KEY_STAGE_BATTLE_TIME_ID);

            }
            catch
            {
                return -1;

            }
        }

        public string GetBattleTimeCondition(string stageId)
        {

            try
            {
                // An absent field and an unknown stage both give string.Empty, so callers cannot
                // tell them apart.
                if (data.GetField(stageId).HasField(KEY_STAGE_BATTLE_TIME_CONDITION_ID))
                {
                    return data.GetField(stageId).GetField(KEY_STAGE_BATTLE_TIME_CONDITION_ID).ToString();
                }
                return string.Empty;
            }
            catch
            {
                return string.Empty;

            }
        }

        public int GetBattleSurvivorCondition(string stageId)
        {
            try
            {
                // Both a missing BattleSurvivorCondition and an unknown stage give 0.
                return (int)data.GetField(stageId).GetField(KEY_STAGE_BATTLE_SURVIVOR_CONDITION_ID);
            }
            catch
            {
                return 0;

            }
        }



        #endregion


        public string GetBackGroundAssetName(string stageID)
        {
            // No exception handling: an unknown stage or missing BackGroundAsset is not caught
            // here.
            return data.GetField(stageID).GetField(KEY_BACKGROUND_ASSET).ToString();
        }

        public bool IsCienematicStage(string stageID)
        {
            // Without a try/catch, an unknown stage is not caught here, and a present
            // CinematicMode must be castable to bool.
            if (data.GetField(stageID).HasField("CinematicMode"))
            {
                return (bool)(data.GetField(stageID).GetField("CinematicMode"));

            }
            else
            {
                return false;
            }
        }

        public float GetDefaultPlayerManaRate(string stageID)
        {
            try
            {
                // A stage without DefaultPlayerManaRate, or a failed lookup, gives 0f.
                if (data.GetField(stageID).HasField("DefaultPlayerManaRate"))
                {
                    return (float)(data.GetField(stageID).GetField("DefaultPlayerManaRate"));

                }
                else
                {
                    return 0f;
                }
            }
            catch
            {
                return 0f;
            }
        }

        public float GetDefaultEnemyManaRate(string stageID)
        {
            try
            {
                // Mirrors GetDefaultPlayerManaRate for the enemy side, with 0f for an absent field
                // or failed lookup.
                if (data.GetField(stageID).HasField("DefaultEnemyManaRate"))
                {
                    return (float)(data.GetField(stageID).GetField("DefaultEnemyManaRate"));

                }
                else
                {
                    return 0f;
                }
            }
            catch
            {
                return 0f;
            }
        }


        public int GetDeckMaxCount(string stageID)
        {
            try
            {
                // An absent DeckMaxCount or a failed lookup gives a deck size of 5.
                if (data.GetField(stageID).HasField("DeckMaxCount"))
                {
                    return (int)(data.GetField(stageID).GetField("DeckMaxCount"));

                }
                else
                {
                    return 5;
                }
            }
            catch
            {
                return 5;
            }
        }




        public int GetRecommandAccountLevel(string stageID)
        {
            try
            {
                // An absent RecommandAccountLevel or a failed lookup gives 0.
                if (data.GetField(stageID).HasField("RecommandAccountLevel"))
                {
                    return (int)(data.GetField(stageID).GetField("RecommandAccountLevel"));

                }
                else
                {
                    return 0;
                }
            }
            catch
            {
                return 0;
            }
        }




        #endregion
    }
}
