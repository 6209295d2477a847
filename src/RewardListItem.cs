/*
 * Fills one reward row, showing either a fixed sprite with hand-set pixel size or an icon texture
 * loaded by item id. It then sets the localized name and the amount text. RewardActive keeps
 * exactly one of the two visuals shown at a time.
 */
using UnityEngine;

public class RewardListItem : MonoBehaviour
{
    [SerializeField]
    private UITexture rewardTex;
    [SerializeField]
    private UISprite rewardSpr;
    [SerializeField]
    private SJLabel rewardName;
    [SerializeField]
    private UILabel rewardAmount;

    /// <summary>
    /// Gold, stamina, exp, carat and vipPoint use a named sprite, while material and hero load a
    /// texture by rewardId. If either of those two has no id, it logs and returns early, so the
    /// name and amount labels keep their previous text. An enum value with no case leaves the
    /// visuals as they were but still updates both labels.
    /// </summary>
    public void SetReward(RewardList.RewardType rewardType, string rewardNameKey, int amount, string rewardId = "")
    {
        switch (rewardType)
        {
            case RewardList.RewardType.gold:
                RewardActive(false);
                rewardSpr.spriteName = "Gold";
                rewardSpr.width = 60;
                rewardSpr.height = 60;
                break;
            case RewardList.RewardType.stamina:
                RewardActive(false);
                rewardSpr.spriteName = "Stamina";
                rewardSpr.width = 34;
                rewardSpr.height = 64;
                break;
            case RewardList.RewardType.exp:
                RewardActive(false);
                rewardSpr.spriteName = "Exp";
                rewardSpr.width = 60;
                rewardSpr.height = 57;
                break;
            case RewardList.RewardType.carat:
                RewardActive(false);
                rewardSpr.spriteName = "Carat";
                rewardSpr.width = 31;
                rewardSpr.height = 49;
                break;
            case RewardList.RewardType.materaial:
                RewardActive(true);
                if (string.IsNullOrEmpty(rewardId))
                {
                    Debug.LogError("Material should have id To Set Icon");
                    return;
                }
                // An id whose ContainerUtil contents code is "01" is looked up in the equipment
                // table and loaded as an equipment icon. Any other id is looked up and loaded as a
                // material.
                if (ContainerUtil.GetContentsFromItemId(rewardId) == "01")
                {
                    MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.EQUIPMENT, Singleton<TELRIVIO.EquipmentBaseInfo>.GetInstance.GetIcon(rewardId), rewardTex);
                }
                else
                {
                    MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.MATERIAL, Singleton<TELRIVIO.MaterialBaseInfo>.GetInstance.GetIcon(rewardId), rewardTex);
                }
                break;
            case RewardList.RewardType.hero:
                RewardActive(true);
                if (string.IsNullOrEmpty(rewardId))
                {
                    Debug.LogError("Material should have id To Set Icon");
                    return;
                }
                MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.CHARACTER, Singleton<IOCharacterBaseInfo>.GetInstance.GetIcon(rewardId), rewardTex);
                break;
            case RewardList.RewardType.vipPoint:
                RewardActive(false);
                rewardSpr.spriteName = "VipPoint";
                rewardSpr.width = 53;
                rewardSpr.height = 60;
                break;
        }
        // The name is set through a localization key rather than raw text. The amount is shown as
        // a plain integer with no formatting.
        rewardName.SetTextByKey(rewardNameKey);
        rewardAmount.text = amount.ToString();
    }

    /// <summary>
    /// Sets the texture and sprite objects to opposite states, so passing true shows only rewardTex
    /// and false shows only rewardSpr.
    /// </summary>
    private void RewardActive(bool isTexture)
    {
        rewardTex.gameObject.SetActive(isTexture);
        rewardSpr.gameObject.SetActive(!isTexture);
    }
}
