/*
 * Abstract base for battle state machines: subclasses build the teams from nested hero lists,
 * report the stage id and battle progress, and handle giving up, using shared shortcuts to the
 * BattleManager and BattleTimeScaleManager singletons.
 */
using UnityEngine;
using MonsterLove.StateMachine;
using System.Collections.Generic;
using LitJson;
using TELRIVIO;

public abstract class BattleStateInterface : StateBehaviour {

	public List<List<CommonHeroInfo>> mPlayerData;
	public List<List<CommonHeroInfo>> mEnemyData;

	public int mPlayerPhase;
	public int mEnemyPhase;

	public abstract void Initialize (string stageID, List<List<CommonHeroInfo>> playerData, List<List<CommonHeroInfo>> enemyData, BattleUIInterface ui, JsonData extraData);
	public abstract void GiveUp ();

	public abstract string GetStageId ();

	public abstract bool UnderBattle ();

	public abstract bool BattleFinished ();

	protected BattleManager bm {
		get {
			return MonoSingletonBreakable<BattleManager>.GetInstance;
		}
	}

	protected BattleTimeScaleManager btsm {
		get {
			return MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance;
		}
	}

	/// <summary>
	/// Clones the prefab, names it by side, phase and index (player, phase 2, index 0 becomes
	/// "Player2_0"), and adds its BattleCharacterSM to the matching team for that phase.
	/// </summary>
	protected void CreateCharacter(CommonHeroInfo heroInfo, BattleData data, bool isPlayer, int idx, int phase, BattleCharacter prefab) {
		var obj = Instantiate (prefab.gameObject);
		string objName = isPlayer ? "Player{0}_{1}" : "Enemy{0}_{1}";
		var team = isPlayer ? bm.PlayerTeam : bm.EnemyTeam;
		obj.name = string.Format (objName, phase, idx);
		team.AddCharacter (obj.GetComponent<BattleCharacterSM> (), data, heroInfo, phase);
	}

}
