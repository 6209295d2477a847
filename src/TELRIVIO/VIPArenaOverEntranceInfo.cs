/*
 * For a given count, returns the VIP level and the price stored under the count's decimal text,
 * e.g. count 2 reads entry "2".
 */
using UnityEngine;

using LitJson;


namespace TELRIVIO
{
    public class VIPArenaOverEntranceInfo : BaseJsonIO<VIPArenaOverEntranceInfo>
    {
        private readonly string FILE_NAME = "VIPArenaMarketResetInfo";

        private readonly string KEY_VIP_LV = "VIPLevel";

        private readonly string KEY_PRICE = "Price";

        public VIPArenaOverEntranceInfo()
        {
            Load(FILE_NAME);
        }

        public int GetVipLevel(int count)
        {
            try
            {
                // A lookup that throws, whether for a missing count or a missing field, is logged
                // and yields -1, as in GetPrice below.
                return (int)data.GetField(count.ToString()).GetField(KEY_VIP_LV);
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
                return (int)data.GetField(count.ToString()).GetField(KEY_PRICE);
            }
            catch
            {
                Debug.LogError(string.Format("{0} has No info about price", count));
                return -1;
            }
        }
    }
}
