/*
 * Drives one battle character through combat as a MonsterLove state machine whose per-state Enter
 * coroutines hand control to one another. Init must run first: it links bc back to this object,
 * loads the state-record table, then enters Begin. Every transition goes through the ChangeState
 * overrides, which first swap bc.CurrentState to the matching record so its animation name and
 * state time are ready when the Enter method runs. The combat cycle is Idle, Attack (or Run when
 * out of range), AttackCooldown, then Idle again, while the OnBattle* hooks force Begin, Idle,
 * NextPhase or End on characters that are not Dead or Corpse. Timed waits count the visual
 * component's delta rather than Unity's clock.
 */
using System;
using UnityEngine;
using SmoothMoves;
using System.Collections;
using System.Collections.Generic;
using MonsterLove.StateMachine;

public class BattleCharacterSM : StateBehaviour
{
    public enum State
    {
        Begin,
        NextPhase,
        End,
        Idle,
        Run,
        Attack,
        AttackCooldown,
        UltimateSkill, AutoSkill1, AutoSkill2, AutoSkill3,
        Stun,
        Stiff,
        Dead,
        Corpse, Hit,
    }

    public BattleCharacter bc;
    /// <summary>
    /// State records keyed by the strings from StateToString; filled from data in Init and read on
    /// every transition.
    /// </summary>
    public Dictionary<string, BattleCharacterState> States;
    public BattleCharacterBound Bound;
    public BattleTargetQueryResult AttackTarget;
    /// <summary>
    /// Where NextPhase walks the character; stays at the origin until SetFormationPosition is
    /// called.
    /// </summary>
    private Vector3 FormationPosition = Vector3.zero;
    /// <summary>
    /// Speed multiplier for the NextPhase walk; also passed to the UI's OnDie for the team's final
    /// death.
    /// </summary>
    private const float NextPhaseSpeedRatio = 1.2f;

    public void Init(BattleData data,
                     TELRIVIO.CommonHeroInfo heroInfo,
                     SmoothMoves.BoneAnimation ani,
                     CharacterFx fx,
                     BoxCollider box,
                     BattleCharacterBound bound,
                     BattleBulletDesignDefCollection design,
                     BattleTeam ally,
                     BattleCharacterSkillCollection skills)
    {
        bc.sm = this;
        States = data.Info.States;
        bc.Init(data, heroInfo, ani, fx, box, design, ally, skills);
        Bound = bound;
        // Initialize and the first ChangeState come last because the ChangeState override reads
        // States and writes bc.CurrentState, both set above.
        Initialize<State>();
        ChangeState(State.Begin);
    }

    public void ChangeStateFromBC(Enum newState)
    {
        ChangeState(newState);
    }

    public void ChangeStateFromBC(Enum newState, StateTransition transition)
    {
        ChangeState(newState, transition);
    }

    public bool IsStateOf(State s)
    {
        // Casts the base machine's current Enum back to State, so it is only valid after
        // Initialize<State> has run in Init.
        return (State)GetState() == s;
    }

    /// <summary>
    /// Looks up the record before base.ChangeState so the Enter method sees the new
    /// bc.CurrentState. Corpse skips the lookup and keeps the Dead record. A state with no record
    /// falls back to the Idle record through the caught KeyNotFoundException, e.g. Stun without a
    /// "Stun" entry uses "Idle".
    /// </summary>
    protected override void ChangeState(Enum newState, StateTransition transition)
    {
        if ((State)newState != State.Corpse)
        {
            try
            {
                bc.CurrentState = States[StateToString((State)newState)];
            }
            catch
            {
                bc.CurrentState = States["Idle"];
            }
        }
        base.ChangeState(newState, transition);
    }

    /// <summary>
    /// Same lookup as the overload above, for transitions without an explicit StateTransition.
    /// </summary>
    protected override void ChangeState(Enum newState)
    {
        if ((State)newState != State.Corpse)
        {
            try
            {
                bc.CurrentState = States[StateToString((State)newState)];
            }
            catch
            {
                bc.CurrentState = States["Idle"];
            }
        }
        base.ChangeState(newState);
    }

    /// <summary>
    /// Unlike ChangeState, this returns null instead of falling back to the Idle record when no
    /// entry exists.
    /// </summary>
    public BattleCharacterState GetState(Enum state)
    {
        BattleCharacterState ret;
        if (States.TryGetValue(StateToString((State)state), out ret))
        {
            return ret;
        }
        return null;
    }

    /// <summary>
    /// Begin shares the Idle record and End uses the Emotion record; all others use the enum name,
    /// e.g. AutoSkill2 maps to "AutoSkill2".
    /// </summary>
    public string StateToString(State newState)
    {
        switch (newState)
        {
            case State.Begin: return "Idle";
            case State.End: return "Emotion";
            default: return newState.ToString();
        }
    }

    public void OnBattleReady()
    {
        // Each lifecycle hook leaves Dead and Corpse characters in their state instead of forcing
        // them back into a living state.
        if (!IsStateOf(State.Dead) && !IsStateOf(State.Corpse))
        {
            ChangeState(State.Begin, StateTransition.Overwrite);
        }
        // Clearing the target makes Idle query a fresh nearest enemy once the battle starts.
        AttackTarget = null;
    }

    public void OnBattleEnter()
    {
        if (!IsStateOf(State.Dead) && !IsStateOf(State.Corpse))
        {
            ChangeState(State.Idle, StateTransition.Overwrite);
        }
    }

    public void OnBattleStart()
    {
        // Set before entering Idle, because Idle_Enter waits on this flag before searching for a
        // target.
        bc.BattleStarted = true;
        if (!IsStateOf(State.Dead) && !IsStateOf(State.Corpse))
        {
            ChangeState(State.Idle, StateTransition.Overwrite);
        }
        AttackTarget = null;
        Bound.StartBoundCheck();
    }

    public void OnBattlePrepareEndPhase()
    {
        if (IsStateOf(State.Dead) || IsStateOf(State.Corpse))
        {
            bc.cv.MakeThisInvisible(bc.gameObject);
        }
    }

    public void OnBattleEndPhase()
    {
        bc.BattleStarted = false;
        if (!IsStateOf(State.Dead) && !IsStateOf(State.Corpse))
        {
            ChangeState(State.Begin, StateTransition.Overwrite);
        }
        AttackTarget = null;
        Bound.StopBoundCheck();
    }

    public void OnBattleNextPhase()
    {
        if (!IsStateOf(State.Dead) && !IsStateOf(State.Corpse))
        {
            ChangeState(State.NextPhase, StateTransition.Overwrite);
            // Unlike the other hooks, this one keeps the target of a Dead or Corpse character.
            AttackTarget = null;
        }
    }

    public void OnBattleEnd()
    {
        if (!IsStateOf(State.Dead) && !IsStateOf(State.Corpse))
        {
            ChangeState(State.End, StateTransition.Overwrite);
        }
        AttackTarget = null;
    }

    void Begin_Enter()
    {
        ChangeAnimation("Begin", "Idle", true);
    }

    IEnumerator Idle_Enter()
    {
        ChangeAnimation("Idle", "Idle", false);

        // Until the battle starts, Idle only plays its animation; after that it polls for a target
        // each frame.
        while (!bc.BattleStarted)
        {
            yield return null;
        }

        while (AttackTarget == null)
        {
            UpdateAttackTarget();
            // Another ChangeState call may have left Idle while this coroutine waits; it then
            // stops without acting.
            if (!IsStateOf(State.Idle))
            {
                yield break;
            }
            yield return null;
        }

        // A target was found; Attack checks range itself and switches to Run when the target is
        // too far.
        if (IsStateOf(State.Idle))
        {
            ChangeState(State.Attack, StateTransition.Overwrite);
        }
    }

    IEnumerator NextPhase_Enter()
    {
        ChangeAnimation("NextPhase", "Run", true);
        Vector3 startPosition = transform.position;
        Vector3 diff = FormationPosition - startPosition;
        Vector3 dir = diff.normalized;
        // Equals diff.magnitude; curDist starts at 0, so the loop is skipped when already at the goal.
        float goalDist = (FormationPosition - transform.position).magnitude;
        float curDist = (transform.position - startPosition).magnitude;

        while (curDist < goalDist)
        {
            // E.g. MoveSpeed 2 and a 0.02 s delta move 2 * 1.2 * 0.02 = 0.048 units per frame.
            transform.position += dir * bc.Stat.GetStatByName("MoveSpeed") * NextPhaseSpeedRatio * LastDelta;
            ChangeVisualByDir(dir);
            yield return null;
            // Distance is measured from the start, so the loop ends once the walk reaches or
            // passes the goal; the snap below removes any overshoot.
            curDist = (transform.position - startPosition).magnitude;
        }

        transform.position = FormationPosition;
        // Once in place, face the enemy side: left-side teams face +x, the others -x.
        if (bc.Team.LeftSide)
        {
            ChangeVisualByDir(Vector3.right);
        }
        else
        {
            ChangeVisualByDir(-Vector3.right);
        }
        // Begin rather than Idle, so no target search starts from here.
        ChangeState(State.Begin, StateTransition.Overwrite);
    }

    IEnumerator End_Enter()
    {
        ChangeAnimation("End", "Idle", true);
        if (bc.Team.LeftSide)
        {
            ChangeVisualByDir(Vector3.right);
        }
        else
        {
            ChangeVisualByDir(-Vector3.right);
        }
        // End has no outgoing transition; after the one-second wait it stays in End until a hook
        // changes state.
        yield return StartCoroutine(WaitForElapsedTime(1.0f));
    }

    IEnumerator Dead_Enter()
    {
        // Bound checking and the hit box are switched off before any death handling, so nothing
        // collides with the dying character.
        Bound.StopBoundCheck();
        bc.HitBox.enabled = false;

        MonoSingletonBreakable<BattleManager>.GetInstance.BroadcastCharacterDeadEvent(bc);

        // Last
        if (bc.Team.IsLastPhase())
        {
            // Starts true and is ANDed over every member, so it stays true only if all teammates
            // are Dead or Corpse; with no members it stays true.
            bool isLast = true;
            for (int i = 0; i < bc.Team.Members.Count; ++i)
            {
                isLast &= bc.Team.Members[i].sm.IsStateOf(State.Corpse) || bc.Team.Members[i].sm.IsStateOf(State.Dead);
            }

            // Final death of the last phase: the camera plays its last-death action, and the UI's
            // OnDie gets the NextPhase speed ratio as an extra argument.
            if (isLast)
            {
                var cc = MonoSingletonBreakable<CameraContainer>.GetInstance;
                cc.LastDeadAction(bc, cc.lastDeadPlan);
                StartCoroutine(MonoSingletonBreakable<BattleManager>.GetInstance.SelectedUI.OnDie(bc, NextPhaseSpeedRatio));
            }
            else
            {
                StartCoroutine(MonoSingletonBreakable<BattleManager>.GetInstance.SelectedUI.OnDie(bc));
            }
        }
        else
        {
            StartCoroutine(MonoSingletonBreakable<BattleManager>.GetInstance.SelectedUI.OnDie(bc));
        }

        // Clean up
        bc.Buffs.Buffs.ForEach(b => {
            b.MakeExpired();
        });
        // Runs with a zero time step after the buffs are marked expired; moving it before the loop
        // would run it while they are still active.
        bc.UpdateCharacter(0f, false);
        bc.cv.OnDead();
        ChangeAnimation("Dead", "Dead", true);

        // Read after ChangeAnimation has switched to the Dead clip, so the corpse transition waits
        // for the length that CurrentAnimationInfo reports for that clip.
        float wait = bc.cv.CurrentAnimationInfo.length;
        yield return StartCoroutine(WaitForElapsedTime(wait));
        // Corpse keeps the Dead record as bc.CurrentState, because the ChangeState override skips
        // the lookup for it.
        ChangeState(State.Corpse, StateTransition.Overwrite);
    }

    void Corpse_Enter()
    {
        // Both the character's own team and the opposing team are told of the death only after the
        // Dead animation wait.
        bc.Team.OnDead(bc);
        bc.Team.Against.OnDead(bc);
    }

    IEnumerator Run_Enter()
    {
        // Re-queried on entry so Run chases the current nearest enemy.
        UpdateAttackTarget();
        if (AttackTarget == null)
        {
            ChangeState(State.Idle);
            yield break;
        }
        ChangeAnimation("Run", "Run", false);

        // Each frame: step toward the target, face it, report the distance to the skills, then
        // re-query the nearest enemy. The loop ends when the target is in range, when no target is
        // left, or when the state has changed.
        while (AttackTarget != null && !bc.TargetInAttackRange(AttackTarget))
        {
            Vector3 dir = bc.Dir(AttackTarget);
            // Freeze or Paralyze zeroes the step but keeps the loop running, and a zero x leaves
            // the facing as it was.
            if (bc.StatusFlag.Freeze || bc.StatusFlag.Paralyze)
            {
                dir = Vector3.zero;
            }
            transform.position += dir * bc.Stat.GetStatByName("MoveSpeed") * LastDelta;
            ChangeVisualByDir(dir);
            bc.Skills.OnRange(AttackTarget.Character, bc.Distance(AttackTarget));
            UpdateAttackTarget();
            if (AttackTarget == null)
            {
                ChangeState(State.Idle);
                yield break;
            }
            if (!IsStateOf(State.Run))
            {
                yield break;
            }
            yield return null;
        }
        // In range: Idle, finding AttackTarget still set and the battle started, goes straight to
        // Attack.
        if (IsStateOf(State.Run))
        {
            ChangeState(State.Idle, StateTransition.Overwrite);
        }
    }

    void UpdateAttackTarget()
    {
        BattleTargetQueryDB bqd = MonoSingletonBreakable<BattleTargetQueryDB>.GetInstance;
        BattleTargetQueryResults results = bqd.Query(bc, "nearest_enemy");
        // Callers treat a null result as no enemy left and fall back to Idle.
        AttackTarget = results.First;
    }

    IEnumerator Attack_Enter()
    {
        UpdateAttackTarget();
        if (AttackTarget == null)
        {
            ChangeState(State.Idle);
            yield break;
        }

        // Out of range: Run moves closer and comes back through Idle.
        if (!bc.TargetInAttackRange(AttackTarget))
        {
            if (IsStateOf(State.Attack))
            {
                ChangeState(State.Run, StateTransition.Overwrite);
            }
            yield break;
        }

        Vector3 dir = bc.Dir(AttackTarget);
        ChangeVisualByDir(dir);
        bc.Skills.OnRange(AttackTarget.Character, bc.Distance(AttackTarget));

        // The clip comes from the Attack record that the ChangeState override stored in
        // bc.CurrentState.
        ChangeAnimation("Attack", bc.CurrentState.AnimationName);

        bc.Appeal();

        // A positive StateTime overrides the clip length, e.g. StateTime 0.5 ends Attack after 0.5
        // s even if the clip runs 1.2 s; zero or less uses the clip length. The skill states below
        // use the same rule.
        float wait = 0f;
        if (bc.CurrentState.StateTime > 0)
        {
            wait = bc.CurrentState.StateTime;
        }
        else
        {
            wait = bc.cv.CurrentAnimationInfo.length;
        }
        yield return StartCoroutine(WaitForElapsedTime(wait));
        if (IsStateOf(State.Attack))
        {
            ChangeState(State.AttackCooldown, StateTransition.Overwrite);
        }
    }
    
    /// <summary>
    /// Adds LastDelta each frame until more than time has passed or exitCondition returns true; the
    /// break skips the final yield. Because the test is &lt;=, a time of 0 still waits one frame,
    /// and 1.0 s at 0.25 s per frame waits five frames, ending at 1.25.
    /// </summary>
    public IEnumerator WaitForElapsedTime(float time, Func<bool> exitCondition = null)
    {
        float delayElapsed = 0f;
        while (delayElapsed <= time)
        {
            delayElapsed += LastDelta;

            if (exitCondition != null &&
                exitCondition())
            {
                break;
            }

            yield return null;
        }
    }

    IEnumerator AttackCooldown_Enter()
    {
        ChangeAnimation("AttackCooldown", "Attack_cooldown");
        // An AttackDelay of zero or less skips the wait and returns to Idle in the same frame.
        float attackDelay = bc.Stat.GetStatByName("AttackDelay");
        if (attackDelay > 0f)
        {
            yield return StartCoroutine(WaitForElapsedTime(attackDelay));
        }
        if (IsStateOf(State.AttackCooldown))
        {
            ChangeState(State.Idle, StateTransition.Overwrite);
        }
    }

    IEnumerator Stun_Enter()
    {
        ChangeAnimation("Stun", "Groggy", true);
        // Stays until bc.StatusFlag.Stun is cleared.
        while (bc.StatusFlag.Stun)
        {
            yield return null;
        }
        if (IsStateOf(State.Stun))
        {
            ChangeState(State.Idle, StateTransition.Overwrite);
        }
    }

    IEnumerator Stiff_Enter()
    {
        ChangeAnimation("Stiff", "Stiff", true);
        // Duration shrinks as StiffReduce grows, e.g. StiffTime 2 and StiffReduce 2 give 1 s.
        float time = bc.Stat.GetStatByName("StiffTime") / bc.Stat.GetStatByName("StiffReduce");
        float amount = bc.Stat.StiffMax.Value();
        float elapsed = 0f;
        while (elapsed <= time)
        {
            elapsed += LastDelta;
            // Each frame's recovery spreads StiffMax over the duration: StiffMax 100 over 1 s adds
            // 100 * delta per frame, about 100 in total; the bounds passed to Change are 0 and
            // StiffMax.
            float recovery = amount / time * LastDelta;
            bc.Stat.Stiff.Change(recovery, 0f, bc.Stat.StiffMax.Value());
            yield return null;
        }
        if (IsStateOf(State.Stiff))
        {
            ChangeState(State.Idle, StateTransition.Overwrite);
        }
    }

    /// <summary>
    /// Runs whenever Stiff is left, including when another state interrupts the recovery loop.
    /// </summary>
    void Stiff_Finally()
    {
        bc.Stat.StiffRecovery();
    }

    IEnumerator Hit_Enter()
    {
        // The empty state name is what GetSpeedFromState gets for the speed, while the Stiff clip
        // plays for a fixed 0.3 s.
        ChangeAnimation(string.Empty, "Stiff");
        float elapsed = 0f;
        while (elapsed <= 0.3f)
        {
            elapsed += LastDelta;
            yield return null;
        }

        if (IsStateOf(State.Hit))
        {
            ChangeState(State.Idle, StateTransition.Overwrite);
        }
    }

    IEnumerator UltimateSkill_Enter()
    {
        var timeScaleManager = MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance;
        // Registers bc with the time-scale manager on entry, then tells both teams that an
        // ultimate has started.
        timeScaleManager.AddRequester(bc);
        bc.Team.OnUltimateSkill(bc);
        bc.Team.Against.OnUltimateSkill(bc);

        ChangeAnimation("UltimateSkill", bc.CurrentState.AnimationName, true);

        float wait = 0f;
        if (bc.CurrentState.StateTime > 0)
        {
            wait = bc.CurrentState.StateTime;
        }
        else
        {
            wait = bc.cv.CurrentAnimationInfo.length;
        }
        yield return StartCoroutine(WaitForElapsedTime(wait));

        if (IsStateOf(State.UltimateSkill))
        {
            ChangeState(State.Idle, StateTransition.Overwrite);
        }
    }

    /// <summary>
    /// Clears UsingSkill only when it has this state's skill type, so leaving the state does not
    /// clear a skill of another type; the AutoSkill Finally methods below keep the same rule for
    /// their own types.
    /// </summary>
    void UltimateSkill_Finally()
    {
        if (bc.UsingSkill != null &&
            bc.UsingSkill.Data.SkillType == State.UltimateSkill)
        {
            bc.UsingSkill = null;
        }
    }

    /// <summary>
    /// Same wait as Attack but without range checks: StateTime if positive, else the clip length,
    /// then back to Idle if still in this state.
    /// </summary>
    IEnumerator AutoSkill1_Enter()
    {
        ChangeAnimation("AutoSkill1", bc.CurrentState.AnimationName, true);

        float wait = 0f;
        if (bc.CurrentState.StateTime > 0)
        {
            wait = bc.CurrentState.StateTime;
        }
        else
        {
            wait = bc.cv.CurrentAnimationInfo.length;
        }
        yield return StartCoroutine(WaitForElapsedTime(wait));

        if (IsStateOf(State.AutoSkill1))
        {
            ChangeState(State.Idle, StateTransition.Overwrite);
        }
    }

    void AutoSkill1_Finally()
    {
        if (bc.UsingSkill != null &&
            bc.UsingSkill.Data.SkillType == State.AutoSkill1)
        {
            bc.UsingSkill = null;
        }
    }

    IEnumerator AutoSkill2_Enter()
    {
        ChangeAnimation("AutoSkill2", bc.CurrentState.AnimationName, true);

        float wait = 0f;
        if (bc.CurrentState.StateTime > 0)
        {
            wait = bc.CurrentState.StateTime;
        }
        else
        {
            wait = bc.cv.CurrentAnimationInfo.length;
        }
        yield return StartCoroutine(WaitForElapsedTime(wait));

        if (IsStateOf(State.AutoSkill2))
        {
            ChangeState(State.Idle, StateTransition.Overwrite);
        }
    }

    void AutoSkill2_Finally()
    {
        if (bc.UsingSkill != null &&
            bc.UsingSkill.Data.SkillType == State.AutoSkill2)
        {
            bc.UsingSkill = null;
        }
    }

    IEnumerator AutoSkill3_Enter()
    {
        ChangeAnimation("AutoSkill3", bc.CurrentState.AnimationName, true);

        float wait = 0f;
        if (bc.CurrentState.StateTime > 0)
        {
            wait = bc.CurrentState.StateTime;
        }
        else
        {
            wait = bc.cv.CurrentAnimationInfo.length;
        }
        yield return StartCoroutine(WaitForElapsedTime(wait));

        if (IsStateOf(State.AutoSkill3))
        {
            ChangeState(State.Idle, StateTransition.Overwrite);
        }
    }

    void AutoSkill3_Finally()
    {
        if (bc.UsingSkill != null &&
            bc.UsingSkill.Data.SkillType == State.AutoSkill3)
        {
            bc.UsingSkill = null;
        }
    }

    public void SetFormationPosition(Vector3 targetPos)
    {
        FormationPosition = targetPos;
    }

    /// <summary>
    /// Flips the visual by rotating it 180 degrees about Y for negative x; an x of exactly 0 keeps
    /// the current facing.
    /// </summary>
    void ChangeVisualByDir(Vector3 dir)
    {
        if (dir.x > 0f)
        {
            bc.cv.VisualObj.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
        }
        else if (dir.x < 0f)
        {
            bc.cv.VisualObj.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
        }
    }

    /// <summary>
    /// state selects the playback speed through GetSpeedFromState and animationName selects the
    /// clip, so Begin plays the Idle clip at Begin's speed.
    /// </summary>
    void ChangeAnimation(string state, string animationName, bool interrupted = false)
    {
        bc.cv.ChangeAnimation(animationName, interrupted);
        bc.cv.Speed = bc.Stat.GetSpeedFromState(state);
    }

    /// <summary>
    /// Disabling parks the character in Begin, which runs no target search; enabling re-enters
    /// Idle.
    /// </summary>
    public void SetEnable(bool enable)
    {
        if (enable)
        {
            ChangeState(State.Idle, StateTransition.Overwrite);
        }
        else
        {
            ChangeState(State.Begin, StateTransition.Overwrite);
        }
    }

    /// <summary>
    /// Frame delta from the visual component, used by every movement and timer here instead of
    /// Time.deltaTime.
    /// </summary>
    protected float LastDelta
    {
        get
        {
            return bc.cv.GetLastDelta();
        }
    }
}
