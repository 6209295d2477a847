/*
 * Listens for battle events and reports only one of them to Google Analytics: a battle lost on
 * timeout. Every other event handler is empty.
 */
using UnityEngine;
using System.Collections.Generic;
using TELRIVIO;

public class GACollectBattleLog : MonoBehaviour, BattleEventListener
{
    void Start()
    {
        BattleManager battleManager = MonoSingletonBreakable<BattleManager>.GetInstance;
        // Registration happens in Start, so events raised before this component starts are not
        // seen.
        battleManager.RegisterEventListener(this);
    }

    public void StartLoading(BattleReferee referee, List<List<CommonHeroInfo>> pt, List<List<CommonHeroInfo>> et) { }

    public void CastAutoSkill(int phase, BattleCharacter bc, BattleCharacterSkillInst inst, BattleTimeScaleManager btsm) { }

    public void CastUltimateSkill(int phase, BattleCharacter bc, BattleCharacterSkillInst inst, BattleTimeScaleManager btsm) { }

    public void CharacterDead(int phase, BattleCharacter bc, BattleTimeScaleManager btsm) { }

    public void ClearPhase(int phase, BattleTimeScaleManager btsm) { }

    public void Damage(BattleCharacter attacker, BattleDamageResult damage, BattleCharacterSkillInst skill) { }

    public void EndBattle(int phase, bool win, bool timeout, BattleTimeScaleManager btsm)
    {
        // Only a loss by timeout is sent, along with its phase; a win, or a loss before time runs
        // out, logs nothing.
        if (!win && timeout)
        {
            Singleton<GoogleAnalyticsLog>.GetInstance.TimeoverBattle(phase);
        }
    }
}
