/*
 * Declares the battle callbacks a listener implements: loading with both sides' hero lists, auto
 * and ultimate skill casts, deaths, phase clears, damage and the battle's end, most of them
 * carrying the phase number and the time-scale manager.
 */
using System.Collections.Generic;
using TELRIVIO;

/// <summary>
/// Receives the battle events that BattleManager broadcasts to its registered listeners.
/// </summary>
public interface BattleEventListener
{
	void StartLoading(BattleReferee referee, List<List<CommonHeroInfo>> pt, List<List<CommonHeroInfo>> et);

	void CastAutoSkill(int phase, BattleCharacter bc, BattleCharacterSkillInst inst, BattleTimeScaleManager btsm);

	void CastUltimateSkill(int phase, BattleCharacter bc, BattleCharacterSkillInst inst, BattleTimeScaleManager btsm);

	void CharacterDead(int phase, BattleCharacter bc, BattleTimeScaleManager btsm);

	void ClearPhase(int phase, BattleTimeScaleManager btsm);

	void Damage(BattleCharacter attacker, BattleDamageResult damage, BattleCharacterSkillInst skill);

	/// <summary>
	/// Both win and timeout are passed, so a listener can tell a battle that ran out of time from
	/// one that did not.
	/// </summary>
	void EndBattle(int phase, bool win, bool timeout, BattleTimeScaleManager btsm);
}
