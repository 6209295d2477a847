/*
 * Looks up a VIP level requirement and a price for a given count. The count is used as a text key,
 * so count 3 reads the entry "3".
 */
using UnityEngine;

using LitJson;


namespace TELRIVIO
{
    public class VIPArenaMarketResetInfo : BaseJsonIO<VIPArenaOverEntranceInfo>
    {
        private readonly string FILE_NAME = "VIPArenaMarketResetInfo";

        private readonly string KEY_VIP_LV = "VIPLevel";

        private readonly string KEY_PRICE = "Price";

        public VIPArenaMarketResetInfo()
        {
            Load(FILE_NAME);
        }

        public int GetVipLevel(int count)
        {
            // Any throw in the lookup, whether the count entry or the field is missing, is logged
            // and turned into -1; GetPrice below does the same.
            try
            {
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
