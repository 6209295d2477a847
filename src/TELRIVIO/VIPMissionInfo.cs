/*
 * Reads the VIPMissionQuickCompleteInfo table. GetClearCount returns the VIPLevel of the row named
 * by the given string, or -1 when that row lookup yields null.
 */
using LitJson;
using UnityEngine;
using TELRIVIO;

namespace TELRIVIO
{
    public class VIPMissionInfo : BaseJsonIO<VIPMissionInfo>
    {
        private static readonly string FILE_NAME = "VIPMissionQuickCompleteInfo";

        public VIPMissionInfo()
        {
            Load(FILE_NAME);
        }

        public int GetClearCount(string ClearCount)
        {
            JsonData info = data[ClearCount];

            if (info == null)
            {
                return -1;
            }
            return (int)data[ClearCount]["VIPLevel"];
        }
    }
}
