/*
 * Loads the stage list table and serves the stage ids it holds. Its top level groups entries by
 * stage type, such as Main, Daily, Condition and Monster, and each entry under a type holds a Name
 * and a List of stage ids. The constructor loads the data and then builds keylist, a reverse index
 * from every second-level key to its type, which the one-argument GetStageListInfo depends on.
 * Most getters walk type, then entry, then List, and copy the ids into int arrays.
 * GetStageAreaIndex also asks PlayRecords how often an area's last stage was cleared.
 */
using UnityEngine;
using System.Collections.Generic;

using LitJson;

namespace TELRIVIO
{   
    public class StageListInfo : BaseJsonIO<StageListInfo>
    {
        /******************** name of json file ********************/
        public static readonly string FILE_NAME = "StageListInfo";

        /******************** keys which indicate stage area of main stage ********************/
        public static readonly string MAIN_STAGE = "Main";
        public static readonly string KEY_SKY = "Sky";
        public static readonly string KEY_FOREST = "Forest";
        public static readonly string KEY_VOLCANO = "Volcano";
        public static readonly string KEY_GHOST = "Ghost";
        public static readonly string KEY_ANCIENT = "Ancient";
        public static readonly string KEY_SEA = "Sea";
        public static readonly string KEY_MECHANIC = "Mechanic";
        public static readonly string KEY_SPACE = "Space";

        /******************** keys which indicate which stage belong to gold stage ********************/
        public static readonly string DAILY_STAGE = "Daily";
        public static readonly string KEY_DAILY01 = "Daily01";
        public static readonly string KEY_DAILY02 = "Daily02";

        /******************** keys which indicate which stage belong to expStage ********************/
        public static readonly string CONDITION_STAGE = "Condition";
        public static readonly string KEY_CONDITION01 = "Condition01";
        public static readonly string KEY_CONDITION02 = "Condition02";
        public static readonly string KEY_CONDITION03 = "Condition03";
        public static readonly string KEY_CONDITION04 = "Condition04";

        /******************** keys which indicate which stage belong to expStage ********************/
        public static readonly string MONSTER_STAGE = "Monster";
        public static readonly string KEY_MONSTER01 = "Monster01";
        public static readonly string KEY_MONSTER02 = "Monster02";
        public static readonly string KEY_MONSTER03 = "Monster03";
        public static readonly string KEY_MONSTER04 = "Monster04";
        public static readonly string KEY_MONSTER05 = "Monster05";
        public static readonly string KEY_MONSTER06 = "Monster06";
        public static readonly string KEY_MONSTER07 = "Monster07";



        //******************** these keys are just type key which are in depth 0 ********************/
        public static readonly string ARENA_STAGE = "Arena";
        public static readonly string RAID_STAGE = "Raid";




        /******************** other keys ********************/
        // string key for each stage
        public static readonly string STAGE_NAME = "Name";
        // string key for get stageID list
        public static readonly string STAGE_ID_LIST = "List";

        // other processing key
        private Dictionary<string, string> keylist = new Dictionary<string, string>();

        /// <summary>
        /// Adds one keylist entry per second-level key, mapping it to the top-level type it sits
        /// under, e.g. "Daily01" maps to "Daily". Dictionary.Add throws on a repeated key, so every
        /// second-level key must be unique across all types or construction fails.
        /// </summary>
        private void MatchingTwodepthKeyToOnedepthKey()
        {
            // get stage type
            foreach (string stageType in data.Keys)
            {
                // set string to key
                
                string[] key = new string[data[stageType].Keys.Count];

                // copy storeage to keys
                data[stageType].Keys.CopyTo(key, 0);

                // add data
                for (int j = 0; j < key.Length; j++)
                {
                    keylist.Add(key[j], stageType);
                }
            }
        }

        public StageListInfo()
        {
            // The order matters: the matching step reads data, so it has to run after Load.
            Load(FILE_NAME);
            MatchingTwodepthKeyToOnedepthKey();
        }


        // all these structure must be straight like one dimensional array
        // get stage area keys
        public List<string> GetMainStageAreaList()
        {
            // Copies the area keys under the main-stage type into a new list, in the order the key
            // collection yields them.
            JsonData mainStage = data.GetField(MAIN_STAGE);
            List<string> result = new List<string>();
            foreach (string areaList in mainStage.Keys)
            {
                result.Add(areaList);
            }

            return result;
        }
        // get list
        public int[] GetMainStageIDList(string keyArea)
        {
            JsonData stageList = null;

            // Any throw in the Main, keyArea, List walk is caught. The error is logged and the
            // list of the entry named KEY_FOREST plus "01" is used instead, so the method returns
            // ids rather than throwing.
            try
            {
                stageList = data.GetField(MAIN_STAGE).GetField(keyArea).GetField(STAGE_ID_LIST);
            }
            catch
            {
                Debug.LogError(string.Format("{0} is not appropriate Area Key", keyArea) + "\n Thus i'm giving you ID list of Forest");
                stageList = data.GetField(MAIN_STAGE).GetField(KEY_FOREST + "01").GetField(STAGE_ID_LIST);
            }

            // Each JSON element is cast to int, so the List must hold integers; an empty List
            // gives an empty array.
            int[] result = new int[stageList.Count];

            for (int i = 0; i < stageList.Count; i++)
            {
                result[i] = (int)stageList[i];
            }

            return result;
        }
        // get main stage name
        // ** not recommanded just for testing **
        public string GetMainStageName(string keyArea)
        {
            try
            {
                // Returns the Name field as text. On any throw it logs and returns the Name of the
                // entry keyed by KEY_FOREST alone.
                return data.GetField(MAIN_STAGE).GetField(keyArea).GetField(STAGE_NAME).ToString();
            }
            catch
            {
                Debug.LogError(string.Format("{0} is not appropriate Area Key", keyArea) + "\n Thus i'm giving you ID list of Forest");
                return data.GetField(MAIN_STAGE).GetField(KEY_FOREST).GetField(STAGE_NAME).ToString();
            }

        
        }

        // get main stage list of each area
        public int[] GetFirstMainStageID()
        {
            JsonData mainStage = data.GetField(MAIN_STAGE);
            int[] firstList = new int[mainStage.Count];
            
            for (int i = 0; i < firstList.Length; i++)
            {

            }


            return firstList;

        }
        public int[] GetDailyStageList(string KEY)
        {
            JsonData stageList;

            // Walks Daily, KEY, List; a failed walk is logged and replaced by the Daily01 list
            // before the ids are copied.
            try
            {
                stageList = data.GetField(DAILY_STAGE).GetField(KEY).GetField(STAGE_ID_LIST);

            }
            catch
            {
                Debug.LogError(string.Format("{0} is not appropriate DailyStage Key", KEY) + "\n Thus i'm giving you ID list of Daily01");
                stageList = data.GetField(DAILY_STAGE).GetField(KEY_DAILY01).GetField(STAGE_ID_LIST);
            }

            int[] result = new int[stageList.Count];

            for(int i=0;i < stageList.Count; i++)
            {
                result[i] = (int)stageList[i];
            }

            return result;
        }

        public int[] GetConditionStageList(string KEY)
        {
            JsonData stageList;
            // Same shape for the condition type, with Condition01 as the fallback entry.
            try
            {
                stageList = data.GetField(CONDITION_STAGE).GetField(KEY).GetField(STAGE_ID_LIST);

            }
            catch
            {
                Debug.LogError(string.Format("{0} is not appropriate DailyStage Key", KEY) + "\n Thus i'm giving you ID list of Condition01");
                stageList = data.GetField(CONDITION_STAGE).GetField(KEY_CONDITION01).GetField(STAGE_ID_LIST);
            }

            int[] result = new int[stageList.Count];

            for (int i = 0; i < stageList.Count; i++)
            {
                result[i] = (int)stageList[i];
            }

            return result;
        }

        public int[] GetMonsterStageList(string KEY)
        {
            JsonData stageList;
            // Walks Monster, KEY, List and copies the ids into an int array.
            try
            {
                stageList = data.GetField(MONSTER_STAGE).GetField(KEY).GetField(STAGE_ID_LIST);

            }
            catch
            {
                Debug.LogError(string.Format("{0} is not appropriate DailyStage Key", KEY) + "\n Thus i'm giving you ID list of Condition01");
                stageList = data.GetField(CONDITION_STAGE).GetField(KEY_CONDITION01).GetField(STAGE_ID_LIST);
            }

            int[] result = new int[stageList.Count];

            for (int i = 0; i < stageList.Count; i++)
            {
                result[i] = (int)stageList[i];
            }

            return result;
        }

        /// <summary>
        /// Finds the position of the first counted main area whose last stage was never cleared.
        /// Only keys with a '_' count, and only when the last character before the first '_' parses
        /// to 3 or less; a non-digit there throws. Example with counted keys A1_x, A2_y, A3_z: if
        /// A2_y's last stage is uncleared the result is 1.
        /// </summary>
        public int GetStageAreaIndex()
        {
            JsonData mainStages = data.GetField(MAIN_STAGE);

            int index = 0;

            int temp = 0;
                        
            foreach (string areaKey in mainStages.Keys)
            {

                if (!areaKey.Contains("_"))
                    continue;

                string[] sepordKey = areaKey.Split('_');

                if (System.Convert.ToInt32(sepordKey[0][sepordKey[0].Length - 1].ToString()) <= 3)
                {
                    // 해당 stage가 clear되어있지 않을 시
                    System.Collections.Generic.List<JsonData> mainStage = mainStages[areaKey][STAGE_ID_LIST].GetList();
                    // The last id in the area's List stands for the whole area, so an area counts
                    // as cleared once that stage has a nonzero clear count.
                    string falseKey = mainStage[mainStage.Count - 1].ToString();

                    if (MonoSingletonWithCreate<PlayRecords>.GetInstance.GetStageClearCount(falseKey) == 0)
                        return temp;

                    // index trails temp by one step. After the loop it holds the position of the
                    // last counted, cleared area, or 0 if no key was counted.
                    index = temp;
                    temp++;
                }
            }

            // infinite correctionMechanism
            if (index == mainStages.Keys.Count - 1)
                index++;

            // If all three keys in the example are counted and cleared, index ends at 2, which
            // equals Keys.Count - 1. It was raised to 3 just above, pointing one past the last
            // area.
            return index;

        }

        /// <summary>
        /// Returns the first id of each main area as text, reading the areas by position; an area
        /// whose List is empty throws at stageList[0].
        /// </summary>
        public string[] GetFirstStages()
        {
            JsonData stageAreas = data.GetField(MAIN_STAGE);
            string[] result = new string[stageAreas.Keys.Count];

            // 각 지역의 첫번째 stage
            for (int i = 0; i < stageAreas.Keys.Count; i++)
            {
                System.Collections.Generic.List<JsonData> stageList = stageAreas[i][STAGE_ID_LIST].GetList();

                result[i] = stageList[0].ToString();
            }

            return result;
        }

        /// <summary>
        /// 주어진 키 하위에 속한 id중 가장 마지막 요소를 가져온다.
        /// </summary>
        /// <param name="key">지역 key</param>
        /// <returns></returns>
        public int GetLastStageInStageArea(string key)
        {
            // Returns the last id of the area's List as an int, e.g. [101, 102, 103] gives 103; an
            // empty List throws.
            JsonData stageAreas = data.GetField(MAIN_STAGE);
            var list = stageAreas[key][STAGE_ID_LIST].GetList();
            return (int)list[list.Count - 1];
        }

        // struct
        public struct ListInfo
        {
            /// <summary>
            /// These field names must match the entry's Name and List keys, because JsonMapper
            /// fills fields by name.
            /// </summary>
            public string Name;
            public int[] List;
        }

        // statge list get structure
        public ListInfo GetStageListInfo(string stageType, int number)
        {
            // Builds the entry key from the type and a two-digit number, e.g. ("Daily", 1) gives
            // "Daily01" and ("Monster", 12) gives "Monster12".
            JsonData stageList = data.GetField(stageType);

            string key = string.Format("{0}{1:00}", stageType, number);
            return JsonMapper.ToObject<ListInfo>(stageList[key].ToJson());
        }

        // overloaded function
        // twoDepthKey can be [Area01, Daily04, Exp03, Arena]
        public ListInfo GetStageListInfo(string twoDepthKey)
        {
            // Resolves the type through keylist, so only keys indexed at construction work; an
            // unknown key throws KeyNotFoundException.
            string stageType = keylist[twoDepthKey];
            JsonData stageList = data.GetField(stageType);

            return JsonMapper.ToObject<ListInfo>(stageList[twoDepthKey].ToJson());
        }
    }
}
