/*
 * Declares an empty battle state machine class deriving from StateBehaviour.
 */
using UnityEngine;
using MonsterLove.StateMachine;

public class BattleStateMachine : StateBehaviour {

}
