using UnityEngine;

/// <summary>
/// Footprint guard of a fighter (the "Bound" child: a trigger box with a kinematic rigidbody). The
/// character's state machine turns the check on when the battle starts and off when it ends or the
/// fighter dies; what the check does beyond that is not in the scripts.
/// </summary>
public class BattleCharacterBound : MonoBehaviour
{
    BattleCharacter Character;
    bool Checking;

    public void Init(BattleCharacter character)
    {
        Character = character;
        Checking = false;
    }

    public void StartBoundCheck()
    {
        Checking = true;
    }

    public void StopBoundCheck()
    {
        Checking = false;
    }
}
