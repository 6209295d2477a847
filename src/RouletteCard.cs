/*
 * Shows one roulette reward: gold, carat and stamina each get a built-in sprite, a fixed size and
 * a localized label, while any other type is treated as a material whose icon is loaded into the
 * texture.
 */
using UnityEngine;

public class RouletteCard : MonoBehaviour
{
    public UITexture rewardTex;
    public UISprite rewardSprite;
    public SJLabel rewardLabel;
    public SJLabel rewardCountLabel;

    public string type;
    public int amount;

    public void SetRewardIcon(string _type, int _amount)
    {
        type = _type;
        amount = _amount;

        switch (_type)
        {
            // Each known currency hides the texture and uses its own sprite size, e.g. 75×75 for
            // gold and 50×79 for carat.
            case "gold":
                rewardTex.gameObject.SetActive(false);
                rewardSprite.spriteName = "Gold";
                rewardSprite.width = 75;
                rewardSprite.height = 75;
                rewardLabel.SetTextByKey("Common_Goods_Gold");
                rewardCountLabel.SetText(amount.ToString());
                break;
            case "carat":
                rewardTex.gameObject.SetActive(false);
                rewardSprite.spriteName = "Carat";
                rewardSprite.width = 50;
                rewardSprite.height = 79;
                rewardLabel.SetTextByKey("Common_Goods_Carat");
                rewardCountLabel.SetText(amount.ToString());
                break;
            case "stamina":
                rewardTex.gameObject.SetActive(false);
                rewardSprite.spriteName = "Stamina";
                rewardSprite.width = 43;
                rewardSprite.height = 81;
                rewardLabel.SetTextByKey("Common_Goods_MainStamina");
                rewardCountLabel.SetText(amount.ToString());
                break;
            default:
                // Any other type is a material ID: the texture is shown over a hero box sprite,
                // and the material's icon, localized name and formatted count are filled in.
                rewardTex.gameObject.SetActive(true);
                rewardSprite.spriteName = "HeroBox1";
                rewardSprite.width = 90;
                rewardSprite.height = 90;
                IconLoader.GetInstance.LoadIcon(IconLoader.ICON.MATERIAL, TELRIVIO.MaterialBaseInfo.GetInstance.GetIcon(_type), rewardTex);
                rewardLabel.SetText(TELRIVIO.Locale.GetInstance.GetValue(TELRIVIO.MaterialBaseInfo.GetInstance.GetName(type)));
                rewardCountLabel.SetTextByKey("Home_AttendanceCheck_Material", amount.ToString());
                break;
        }
    }
}
