/*
 * Reads the VIPLevelInfo table as a list of experience values indexed by VIP level.
 */
using LitJson;
using UnityEngine;

using TELRIVIO;

namespace TELRIVIO
{
    public class VIPLevelInfo : BaseJsonIO<VIPLevelInfo>
    {
        private static readonly string FILE_NAME = "VIPLevelInfo";

        public VIPLevelInfo()
        {
            Load(FILE_NAME);
        }

        public int GetExp(int vipLevel)
        {
            try
            {
                // Level 2 returns element 2. An out-of-range index or a bad cast is logged and
                // gives -1.
                return (int)data[vipLevel];
            }
            catch
            {
                Debug.LogError("No more VIP exp info exist");
                return -1;
            }
        }

        public int GetMaxVIPLevel()
        {
            // A list of 11 entries covers levels 0 to 10, so this returns 10.
            return data.Count - 1;
        }
    }
}
