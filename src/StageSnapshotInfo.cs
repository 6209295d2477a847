/*
 * Reads the snapshot-stage table once in the constructor. Its getters pull typed values out of the
 * inherited data tree: an initialization time, the matching stage id strings, the open levels and
 * a per-level character experience reward.
 */
using UnityEngine;

using LitJson;

public class StageSnapshotInfo : BaseJsonIO<StageSnapshotInfo>
{
    private readonly string KEY_INIT_TIME = "InitializationTime";
    private readonly string KEY_STAGEIDS = "StageId";

    private readonly string KEY_OPEN = "StageSnapShotOpen";

    private readonly string KEY_REWARD = "Reward";

    private readonly string KEY_REWARD_CHAREXP = "CharacterExp";

    public StageSnapshotInfo()
    {
        Load("StageSnapShotInfo");
    }

    public int GetInitializeTime()
    {
        return (int)data[KEY_INIT_TIME];
    }

    public string[] GetMatchingStages()
    {
        return JsonMapper.ToObject<string[]>(data[KEY_STAGEIDS].ToJson());
    }

    /// <summary>
    /// The level is matched as text, not as a numeric range, so level 12 reads
    /// Reward["12"]["CharacterExp"].
    /// </summary>
    public int Exp(int pvpPlayerLevel)
    {
        JsonData json = data[KEY_REWARD];
        json = json[pvpPlayerLevel.ToString()];
        return (int)json[KEY_REWARD_CHAREXP];
    }

    public int[] Openlevel()
    {
        JsonData json = data[KEY_OPEN];
        return JsonMapper.ToObject<int[]>(json.ToJson());
    }
    public struct TotalReward
    {
        public int reward_id;
        public int number;
        public TotalReward(int id, int num)
        {
            this.reward_id = id;
            this.number = num;
        }
    }
}
