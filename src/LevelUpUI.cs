/*
 * Fills a level-up notice each time it is shown. It displays the max stamina at the previous and
 * the current level and the new level, and reports the level to Tapjoy and ToastAnalyticsManager.
 * CloseUI hides the object, so the next time it is shown it refreshes again.
 */
using UnityEngine;
using LitJson;
using TapjoyUnity;

public class LevelUpUI : MonoBehaviour
{
    [SerializeField]
    UILabel lvLabel;
    [SerializeField]
    UILabel preStamina;
    [SerializeField]
    UILabel postStamina;

    void OnEnable()
    {
        this.preStamina.text = TELRIVIO.StaminaInfo.GetInstance.GetMaxStamina(PlayerContext.GetInstance.PreLevel).ToString();
        this.postStamina.text = TELRIVIO.StaminaInfo.GetInstance.GetMaxStamina(PlayerContext.GetInstance.Level).ToString();
        this.lvLabel.text = PlayerContext.GetInstance.Level.ToString();
        Tapjoy.SetUserLevel(PlayerContext.GetInstance.Level);

        ToastAnalyticsManager.SetUserLevel(PlayerContext.GetInstance.Level);
    }

    public void CloseUI()
    {
        this.gameObject.SetActive(false);
    }
}
