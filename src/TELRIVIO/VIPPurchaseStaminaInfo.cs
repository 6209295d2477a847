/*
 * Reads the VIPPurchaseStaminaInfo table, with rows keyed by purchase count. Each row gives the
 * VIP level needed, the price and the MainStamina amount. The getters log and return -1 on any
 * lookup or cast failure.
 */
using LitJson;
using UnityEngine;

using TELRIVIO;

namespace TELRIVIO
{
    public class VIPPurchaseStaminaInfo : BaseJsonIO<VIPPurchaseStaminaInfo>
    {
        private static readonly string FILE_NAME = "VIPPurchaseStaminaInfo";

        private static readonly string KEY_VIP_LV = "VIPLevel";
        private static readonly string KEY_PRICE = "Price";
        private static readonly string KEY_STAMINA = "MainStamina";

        public VIPPurchaseStaminaInfo()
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
        /// Count 2 reads row "2" and returns its MainStamina value, or -1 on failure.
        /// </summary>
        public int GetStamina(int count)
        {
            try
            {
                JsonData countInfo = data.GetField(count.ToString());
                return (int)countInfo.GetField(KEY_STAMINA);
            }
            catch
            {
                Debug.LogError(string.Format("{0} has No info about stamina", count));
                return -1;
            }
        }

        /// <summary>
        /// Returns the number of rows before the first row whose VIPLevel exceeds the given level,
        /// or the row count if none does. With levels 0, 1, 3 and vipLevel 1, this gives 2. Without
        /// a catch, keys "1" to N must exist.
        /// </summary>
        public int GetMaxPurchaseCount(int vipLevel)
        {
            for(int i = 1; i <= data.Keys.Count; ++i)
            {
                if((int)data.GetField(i.ToString()).GetField(KEY_VIP_LV) > vipLevel)
                {
                    return i-1;
                }
            }
            return data.Keys.Count;
        }
    }
}
