/*
 * Reads the table named VIPHeroStageResetInfo through the base Load. Rows are keyed by reset count
 * as a string, and each row gives the VIP level required and the price. Any lookup or cast failure
 * is logged and returned as -1.
 */
using LitJson;
using UnityEngine;

using TELRIVIO;

namespace TELRIVIO
{
    public class VIPHeroStageResetInfo : BaseJsonIO<VIPHeroStageResetInfo>
    {
        private static readonly string FILE_NAME = "VIPHeroStageResetInfo";

        private static readonly string KEY_VIP_LV = "VIPLevel";
        private static readonly string KEY_PRICE = "Price";

        public VIPHeroStageResetInfo()
        {
            Load(FILE_NAME);
        }

        /// <summary>
        /// Count 3 reads row "3" and returns its VIPLevel. A missing row or field, or a non-integer
        /// value, gives -1.
        /// </summary>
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

        /// <summary>
        /// Same row lookup as GetVipLevel, returning Price, with -1 on failure.
        /// </summary>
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
    }
}
