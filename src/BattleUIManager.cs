/*
 * Registers the battle UI singleton when the object wakes.
 */
using UnityEngine;

public class BattleUIManager : MonoSingletonBreakable<BattleUIManager>
{
    void Awake() {
        InitializeSingleton();
    }
}
