/*
 * Reads event quest definitions from EventQuestBaseInfo, where each event ID maps to an entry with
 * a name, a description, an image name and a SubEvents object. SubEvents holds sub-event entries
 * keyed by ID, and each sub-event carries its own image name, completion condition and reward
 * info. The getters walk the path event, then SubEvents, then sub-event. Most return an empty
 * string, an empty collection or null when the event is missing. GetRewardReward converts a
 * sub-event's reward object into a flat list of display records.
 */
using System.Collections.Generic;
using LitJson;
using System;

namespace TELRIVIO
{
    public class EventQuestBaseInfo : BaseJsonIO<EventQuestBaseInfo> 
    {
        public EventQuestBaseInfo()
        {
            Load(FILE_NAME);
        }


        public static readonly string FILE_NAME = "EventQuestBaseInfo";

        public static readonly string EVENT_QUEST_NAME = "Name";
        public static readonly string EVENT_QUEST_DESC = "Desc";
        public static readonly string EVENT_SUB_QUEST = "SubEvents";

        public static readonly string EVENT_END_TS = "EndTs";

        public static readonly string EVENT_IMAGE_NAME = "ImageName";

        public static readonly string EVENT_IMAGE_TYPE = "ImageType";

        public static readonly string EVENT_COMPLETE_CONDITION = "CompleteCondition";
        public static readonly string EVENT_REAWRD_INFO = "RewardInfo";


        
        /// <summary>
        /// Returns every top-level key of the file as the list of event IDs.
        /// </summary>
        public List<string> EventQuestMIDs()
        {
            List<string> questKeys = new List<string>();

            foreach (string key in data.Keys)
            {
                questKeys.Add(key);
            }
           
            return questKeys;
        }

       
        /// <summary>
        /// Returns an empty string for an unknown event. The Name field itself is not checked for
        /// presence.
        /// </summary>
        public string MEventName(string eventID)
        {
            JsonData jeventQuest = data[eventID];
            if(jeventQuest!=null)
            {
                return jeventQuest[EVENT_QUEST_NAME].ToString();
            }

            return string.Empty;
        }

        public string MEventDesc(string eventID)
        {
            JsonData jeventQuest = data[eventID];
            if (jeventQuest != null)
            {
                return jeventQuest[EVENT_QUEST_DESC].ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Copies each sub-event entry into a new dictionary keyed by sub-event ID. An unknown
        /// event yields an empty dictionary, and a known event must contain SubEvents.
        /// </summary>
        public Dictionary<string, JsonData> GetSubEvenQuestData(string EventID)
        {
            JsonData jeventQuest = data[EventID];
            Dictionary<string, JsonData> lstReturnDatas = new Dictionary<string, JsonData>();
            if (jeventQuest != null)
            {
                JsonData jSubQuests = jeventQuest[EVENT_SUB_QUEST];

                foreach (string subMID in jSubQuests.Keys)
                {
                    lstReturnDatas.Add(subMID, jSubQuests[subMID]);
                }
            }

            return lstReturnDatas;
        }

        public string GetQIDImageName(string EventID)
        {
            JsonData jeventQuest = data[EventID];
            if (jeventQuest != null)
            {
                return jeventQuest[EVENT_IMAGE_NAME].ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns an empty string when either the event or the sub-event is missing; otherwise it
        /// returns the sub-event's ImageName.
        /// </summary>
        public string getSIDImageName(string qEventID, string sEventID)
        {
            JsonData jeventQuest = data[qEventID];
            string return_string = string.Empty;
            if (jeventQuest != null)
            {
                JsonData jSubQuests = jeventQuest[EVENT_SUB_QUEST];
                JsonData jSubQuest = jSubQuests[sEventID];

                return_string = (jSubQuest != null) ? jSubQuest[EVENT_IMAGE_NAME].ToString() : string.Empty;
            }
            return return_string;
        }
        

       /// <summary>
       /// Same walk as GetSubEvenQuestData, but it returns only the sub-event IDs.
       /// </summary>
       public List<string> GetSubEventQuestKey(string EventID)
        {
            List<string> SubkeyList = new List<string>();
            JsonData jeventQuest = data[EventID];
            if (jeventQuest != null)
            {
                JsonData jSubQuests = jeventQuest[EVENT_SUB_QUEST];

                foreach (string subMID in jSubQuests.Keys)
                {
                    SubkeyList.Add(subMID);
                }
            }

            return SubkeyList;
        }

        public JsonData GetCompleteCondition(string qEventID, string sEventID)
        {
            // Returns null when the event is missing. A missing sub-event instead yields a
            // JsonData holding an empty string, through the implicit string conversion, so callers
            // see two different empty forms.
            JsonData return_data = null;

            JsonData jeventQuest = data[qEventID];
            if (jeventQuest != null)
            {
                JsonData jSubQuests = jeventQuest[EVENT_SUB_QUEST];
                JsonData jSubQuest = jSubQuests[sEventID];
                return_data = jSubQuest!=null? jSubQuest[EVENT_COMPLETE_CONDITION] : string.Empty;
            }

            return return_data;
        }

        public bool isAllImageType(string EventID)
        {
            // Checks the event entry for an ImageType field through ExJsonData.HasField.
            return ExJsonData.HasField(data[EventID], EVENT_IMAGE_TYPE);
        }

        /// <summary>
        /// Builds reward records from the sub-event's RewardInfo object, choosing a branch for each
        /// reward key by substring match. Any exception during the walk, including a missing event
        /// or sub-event, logs an error and returns null.
        /// </summary>
        public List<EventQuestReward> GetRewardReward(string qEventID, string sEventID)
        {
            try {
                List<EventQuestReward> returnResult = new List<EventQuestReward>();

                JsonData jeventQuest = data[qEventID];

                JsonData jSubQuests = jeventQuest[EVENT_SUB_QUEST];
                JsonData jSubQuest = jSubQuests[sEventID];
              
                JsonData jReward = jSubQuest[EVENT_REAWRD_INFO];

                foreach (string rewardType in jReward.Keys)
                {
                    // Checked before MaterialId, so a key containing both words takes this branch.
                    // Each listed ID becomes a hero-icon texture with count 1, so [7,8] gives two
                    // records.
                    if (rewardType.Contains("Heroes"))
                    {
                        JsonData ja = jReward[rewardType];
                        for (int i = 0; i < ja.Count; i++)
                        {
                            var item = new EventQuestReward();
                            item.isTextureType = true;
                            item.isHeroIcon = true;
                            item.SpriteKey = ja[i].ToString();
                            item.itemCount = 1;
                            returnResult.Add(item);
                        }
                    }
                    else if (rewardType.Contains("MaterialId"))
                    {
                        // Entries here are [id, count] pairs, so [[10,3]] gives SpriteKey "10"
                        // with count 3, drawn as a non-hero texture.
                        JsonData LRT = jReward[rewardType];

                        for (int i = 0; i < LRT.Count; i++)
                        {
                            var item = new EventQuestReward();
                            item.isTextureType = true;
                            item.isHeroIcon = false;
                            item.SpriteKey = LRT[i][0].ToString();
                            item.itemCount = (int)LRT[i][1];
                            returnResult.Add(item);
                        }

                    }
                    else
                    {
                        // Any other key is itself the sprite key and its value is the count. For
                        // example, {"Gold":500} gives SpriteKey "Gold", count 500 and
                        // isTextureType false.
                        var item = new EventQuestReward();
                        item.isTextureType = false;
                        item.SpriteKey = rewardType;
                        item.itemCount = (int)jReward[rewardType];
                        returnResult.Add(item);
                    }
                }

                return returnResult;
            }
            catch
            {
                UnityEngine.Debug.LogError("Event Quest Reward Data Load fail");
                return null;
            }
        }
    }


    /// <summary>
    /// Display record filled by GetRewardReward. isHeroIcon is set explicitly only on the two
    /// texture branches and otherwise keeps its default.
    /// </summary>
    [Serializable]
    public class EventQuestReward
    {
        public bool isTextureType;
        public bool isHeroIcon;
        public string SpriteKey = string.Empty;
        public int itemCount;
    }
   
}
