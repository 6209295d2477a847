/*
 * Reads a two-level JSON map of area name to stage ID to position and answers area and stage
 * queries over it. GetStageID stores the chosen area in currentAreaData, so GetStagePos only finds
 * stages of the area picked by the last GetStageID call. prevAreaIsOpen finds the area just before
 * the given one in data.Keys and asks PlayRecords whether any of its stages can be entered.
 */
using LitJson;
using System.Collections.Generic;
using UnityEngine;

namespace TELRIVIO
{
   public class StageLinkInfo : BaseJsonIO<StageLinkInfo>
    { 
        public StageLinkInfo()
        {
            base.Load(FILE_NAME);
        }

        private static readonly string FILE_NAME = "StageLinkInfo";
        private JsonData currentAreaData;
        private List<string> StageIDList = new List<string>();
        public List<string> GetStageID(string AreaName){

            var areaData = data[AreaName];
            if (areaData == null)
            {
            return null;
            }
            currentAreaData = areaData;
            // The same StageIDList instance is cleared and refilled on every call, so a list
            // returned earlier changes under its holder.
            StageIDList.Clear();
            
            foreach (string key in areaData.Keys)
            {
                StageIDList.Add(key);
            }
            return StageIDList;
        }

        public Vector2 GetStagePos(string StageID){
            if(currentAreaData == null)
            {
                return Vector2.zero;
            }
            JsonData getPosData = currentAreaData[StageID];
            if (getPosData == null)
            {
                return Vector2.zero;
            }
            // The position is a two-element array; [120, -40] gives Vector2(120, -40).
            return new Vector2((float)getPosData[0],(float)getPosData[1]);

        }

        /// <summary>
        /// 全てのステージのIDを取り出して、ListにしてReturnする
        /// </summary>
        /// <returns></returns>
        public List<string> GetStageIDs()
        {
            List<string> ret = new List<string>();

            // 最初ループ
            foreach (string nam in data.Keys)
            {
                JsonData getFirstDataByName = data[nam];
                // 2番目ループ       
                foreach (string StageID in getFirstDataByName.Keys)
                {
                    ret.Add(StageID); 
                }

            }

            return ret;
        }

        public bool prevAreaIsOpen(string areaName)
        {
            bool ret = false;
            string prevAreaName = string.Empty;
            foreach (string nam in data.Keys)
            {

                if (nam == areaName)
                {
                    break;
                }
                prevAreaName = nam;
            }
            // The first area has no predecessor, so the result is false. An areaName not found
            // leaves the last area in data.Keys as the predecessor.
            if (prevAreaName.Length != 0)
            {
                JsonData getFirstDataByName = data[prevAreaName];
                foreach (string StageID in getFirstDataByName.Keys)
                {

                    // The loop stops at the first enterable stage, so one open stage makes the
                    // previous area count as open.
                    ret = PlayRecords.GetInstance.IsEnterableStage(StageID);
                    if (ret)
                    {
                        break;
                    }

                }
            }
            return ret;
        }

        List<string> AreaList=new List<string>();
        public List<string> GetAreaList()
        {
            // The cached list is filled on the first call and the same instance is returned
            // afterwards. If data has no keys it stays empty, and each call rescans.
            if (AreaList.Count != 0)
            {
                return AreaList;
            }
            foreach (string nam in data.Keys)
            {
                AreaList.Add(nam);
            }
            return AreaList;
        }
    }
}
