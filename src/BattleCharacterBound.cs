using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Footprint guard of a fighter (the "Bound" child: a trigger box with a kinematic rigidbody). While
/// the check is on, fighters of the same team whose footprints overlap step apart along x, at most
/// their move speed in the fighter's own time, so allies do not stack on one spot.
/// </summary>
public class BattleCharacterBound : MonoBehaviour
{
    public const string BoundTag = "BattleCharacterBound";

    BattleCharacter Character;
    BoxCollider Box;
    bool Checking;
    List<BattleCharacterBound> Overlaps = new List<BattleCharacterBound>();

    public void Init(BattleCharacter character)
    {
        Character = character;
        Box = GetComponent<BoxCollider>();
        Checking = false;
        Overlaps.Clear();
    }

    public void StartBoundCheck()
    {
        Checking = true;
    }

    public void StopBoundCheck()
    {
        Checking = false;
    }

    public bool IsChecking
    {
        get { return Checking; }
    }

    void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag(BoundTag))
            return;

        var bound = other.GetComponent<BattleCharacterBound>();
        if (bound != null && bound != this && !Overlaps.Contains(bound))
            Overlaps.Add(bound);
    }

    void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag(BoundTag))
            return;

        Overlaps.Remove(other.GetComponent<BattleCharacterBound>());
    }

    void OnDisable()
    {
        Overlaps.Clear();
    }

    bool IsActive(BattleCharacter bc)
    {
        return bc != null && bc.sm != null && bc.Stat != null
            && !bc.sm.IsStateOf(BattleCharacterSM.State.Dead) && !bc.sm.IsStateOf(BattleCharacterSM.State.Corpse);
    }

    void LateUpdate()
    {
        Overlaps.RemoveAll(b => b == null);

        if (!Checking || Box == null || !IsActive(Character))
            return;

        float delta = Character.cv.GetLastDelta(false);
        if (delta <= 0f)
            return;

        float width = Box.size.x * transform.lossyScale.x;
        float push = 0f;
        for (int i = 0; i < Overlaps.Count; ++i)
        {
            var other = Overlaps[i];
            if (!other.Checking || !IsActive(other.Character) || other.Character.Team != Character.Team)
                continue;

            float dx = Character.transform.position.x - other.Character.transform.position.x;
            float overlap = width - Mathf.Abs(dx);
            if (overlap <= 0f)
                continue;

            // Each of the two steps half of the overlap; on the same x the later formation slot
            // yields toward its own side.
            float dir = dx > 0f ? 1f : dx < 0f ? -1f : (Character.Team.LeftSide ? -1f : 1f);
            if (dx == 0f && Character.Team.GetFormationIndex(Character) < Character.Team.GetFormationIndex(other.Character))
                dir = -dir;
            push += dir * overlap * 0.5f;
        }

        if (push == 0f)
            return;

        float maxStep = Character.Stat.GetStatByName("MoveSpeed") * delta;
        push = Mathf.Clamp(push, -maxStep, maxStep);
        Character.transform.position += new Vector3(push, 0f, 0f);
    }
}
