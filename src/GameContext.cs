/*
 * Keeps game-wide state in a self-creating MonoBehaviour singleton. Awake runs Init through
 * InitializeSingleton, and every scene load releases unused resources and forces a garbage
 * collection.
 */
using UnityEngine;

public class GameContext : MonoSingletonWithCreate<GameContext> {
    /// <summary>
    /// LoginReward is a struct, so reading it into another variable gives a copy; changes must be
    /// made on this field directly.
    /// </summary>
    public LoginReward loginReward = new LoginReward();

    public void Init() {
        string store = string.Empty;
        if(IABHelper.GetStoreType() == IABHelper.StoreType.GOOGLE) {
            store += "g";
        } else {
            store += "x";
        }
    }
    
    void Awake() {
        this.InitializeSingleton(() => {
            this.Init();
        });
    }

    void OnLevelWasLoaded(int level) {
        // Runs after each scene load so assets left over from the previous scene can be released.
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    public struct LoginReward {
        public bool rewarded;
        public string type;
        public int count;
        public bool premium_reward;
        public int premium_count;
    }
}
