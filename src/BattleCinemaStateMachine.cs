/*
 * Declares a StateBehaviour subclass that adds no members or behaviour.
 */
using UnityEngine;
using MonsterLove.StateMachine;
using TELRIVIO;

public class BattleCinemaStateMachine : StateBehaviour {
}
