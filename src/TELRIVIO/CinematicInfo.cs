/*
 * Maps a stage's CinematicInfo entry onto a typed CinematicData object.
 */
using UnityEngine;
using LitJson;

namespace TELRIVIO
{
    public class CinematicInfo : BaseJsonIO<CinematicInfo>
    {
        static readonly string FILE_NAME = "CinematicInfo";

        public CinematicInfo()
        {
            this.Load(FILE_NAME);
        }

        public CinematicData GetData(string stageId)
        {
            // Serializes the entry back to JSON text so that JsonMapper can fill the typed object.
            return LitJson.JsonMapper.ToObject<CinematicData>(data.GetField(stageId).ToJson());
        }
    }
}
