/*
 * Pairs one raw JSON reward entry with the reward kind that tells RewardPopup how to read it.
 */
using LitJson;

public class RewardData
{
    public JsonData rewardData;
    public RewardPopup.RewardType rewardType;

    public RewardData(JsonData _rewardData, RewardPopup.RewardType _rewardType)
    {
        rewardData = _rewardData;
        rewardType = _rewardType;
    }
}
