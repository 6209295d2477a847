/*
 * Shows the maximum stamina for the player's account level in a label. It sets the label on Awake
 * and again whenever the account level change event fires.
 */
using UnityEngine;
using TELRIVIO;

public class MainStaminMaxUI : MonoBehaviour {

    [SerializeField]
    UILabel maxLabel;
    
    void Awake() {
        SetUI();
        playerContext.onAccountLvChange += SetUI;
    }

    void OnDestroy() {
        playerContext.onAccountLvChange -= SetUI;
    }

    void SetUI() {        
        maxLabel.text = Singleton<StaminaInfo>.GetInstance.GetMaxStamina(playerContext.Level).ToString();
    }

    PlayerContext playerContext {
        get {
            return MonoSingletonWithCreate<PlayerContext>.GetInstance;
        }
    }
}
