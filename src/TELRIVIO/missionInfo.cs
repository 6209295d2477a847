using System.Collections.Generic;

using LitJson;
using UnityEngine;

using TELRIVIO;

namespace TELRIVIO
{
    /// <summary>
    /// Stage mission rule table. These getters have no try/catch, so missing keys throw.
    /// </summary>
    public class missionInfo : BaseJsonIO<missionInfo>
    {
        private static readonly string FILE_NAME = "StageMissionInfo";

        private static readonly string KEY_STAGE_MISSION_OPEN = "StageMissionOpen";
        private static readonly string KEY_STAGE_MISSIONCATATBUY1 = "CaratBuyModulus1";
        private static readonly string KEY_STAGE_MISSIONCATATBUY2 = "CaratBuyModulus2";
        private static readonly string KEY_CARAT_BUYCHANGE_MODULUS = "CaratBuyChangeModulus";
        private static readonly string KEY_STAGECARAT_BUY_COST = "CaratBuyCost";

        private static readonly string KEY_MISSION_RESET_COST = "MissionResetCost";

        public missionInfo()
        {
            Load(FILE_NAME);
        }

        /// <summary>
        /// 인덱스 별 스테이지 미션 오픈 리스트를 반환한다.
        /// </summary>
        public List<int[]> GetStageMissionOpen()
        {
            // Converts through a JSON round trip to get a typed List<int[]>, so each call builds a
            // new list.
            return JsonMapper.ToObject<List<int[]>>(data[KEY_STAGE_MISSION_OPEN].ToJson());
        }

        /// <summary>
        /// 캐럿의 computing에 사용하는 두개의 변수중 하나를 반환한다.
        /// </summary>
        public float GetStageMissionCaratBuy1()
        {
            // The cast to float requires the stored value to be numeric.
            return (float)data[KEY_STAGE_MISSIONCATATBUY1];
        }

        /// <summary>
        /// 캐럿의 computing에 사용하는 두개의 변수중 하나를 반환한다.
        /// </summary>
        public float GetStageMissionCaratBuy2()
        {
            return (float)data[KEY_STAGE_MISSIONCATATBUY2];
        }


        public float GetCaratBuyChangeModulus()
        {
            return (float)data[KEY_CARAT_BUYCHANGE_MODULUS];
        }

        /// <summary>
        /// 미션 구매에 사용하는 비용의 리스트를 반환한다.
        /// </summary>
        public int[] GetStageMissionCaratCost()
        {
            // Each call returns a new array, so callers may modify it without touching the table.
            return JsonMapper.ToObject<int[]>(data[KEY_STAGECARAT_BUY_COST].ToJson());
        }

        /// <summary>
        /// 미션 리셋 비용을 반환 한다.
        /// </summary>
        public string GetMissionResetCost()
        {
            // Returns the cost as text, not as a number.
            return data[KEY_MISSION_RESET_COST].ToString();
        }

    }
}
