/*
 * Reads the VIPPurchaseGoldInfo table, with rows keyed by purchase count "1", "2" and so on. Each
 * row holds a VIP level, a price and a gold list. Getters log and return -1, or an empty list, on
 * failure. GetMaxPurchaseCount turns a VIP level into how many purchases it allows.
 */
using System.Collections.Generic;

using LitJson;
using UnityEngine;

using TELRIVIO;

namespace TELRIVIO
{
    public class VIPPurchaseGoldInfo : BaseJsonIO<VIPPurchaseGoldInfo>
    {
        private static readonly string FILE_NAME = "VIPPurchaseGoldInfo";

        private static readonly string KEY_VIP_LV = "VIPLevel";
        private static readonly string KEY_PRICE = "Price";
        private static readonly string KEY_GOLD = "Gold";

        public VIPPurchaseGoldInfo()
        {
            Load(FILE_NAME);
        }

        public int GetVipLevel(int count)
        {
            try
            {
                JsonData countInfo = data.GetField(count.ToString());
                return (int)countInfo.GetField(KEY_VIP_LV);
            }
            catch
            {
                Debug.LogError(string.Format("{0} has No info about vipLevel", count));
                return -1;
            }
        }

        public int GetPrice(int count)
        {
            try
            {
                JsonData countInfo = data.GetField(count.ToString());
                return (int)countInfo.GetField(KEY_PRICE);
            }
            catch
            {
                Debug.LogError(string.Format("{0} has No info about price", count));
                return -1;
            }
        }

        /// <summary>
        /// Takes element 0 of each entry in Gold. For example, [[500, x], [800, y]] gives [500,
        /// 800]. Any failure gives an empty list.
        /// </summary>
        public List<int> GetGold(int count)
        {
            try
            {
                List<int> rtnList = new List<int>();
                JsonData countInfo = data.GetField(count.ToString());
                countInfo.GetField(KEY_GOLD).GetList().ForEach(s => rtnList.Add((int)s[0]));
                return rtnList;
            }
            catch
            {
                Debug.LogError(string.Format("{0} has No info about gold", count));
                return new List<int>();
            }
        }


        /// <summary>
        /// Scans rows "1" to N in order and returns the number of rows before the first one whose
        /// VIPLevel exceeds the given level. With levels 0, 0, 2, 5 and vipLevel 1, row 3 stops the
        /// scan and 2 is returned; with vipLevel 5, N is returned. There is no catch here, so the
        /// keys "1" to N are expected to exist.
        /// </summary>
        public int GetMaxPurchaseCount(int vipLevel)
        {
            for (int i = 1; i <= data.Keys.Count; ++i)
            {
                if ((int)data.GetField(i.ToString()).GetField(KEY_VIP_LV) > vipLevel)
                {
                    return i - 1;
                }
            }
            return data.Keys.Count;
        }
    }
}
