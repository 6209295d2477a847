/*
 * Reads the VIPInvasionResetInfo table. GetViplevel returns the VIPLevel of the row keyed by reset
 * count, or -1 without logging when any step of the lookup throws.
 */
using LitJson;
using UnityEngine;

using TELRIVIO;

namespace TELRIVIO
{
    public class VIPInvasionResetInfo : BaseJsonIO<VIPInvasionResetInfo>
    {
        private static readonly string FILE_NAME = "VIPInvasionResetInfo";

        public VIPInvasionResetInfo()
        {
            Load(FILE_NAME);
        }

        public int GetViplevel(int resetCount){


            try
            {
                return (int)data[resetCount.ToString()]["VIPLevel"];
            }
            catch
            {
                return -1;
            }

        }
    }
}
