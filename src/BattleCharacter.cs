/*
 * Runs one battle unit in a Unity scene: each frame it fires the animation-frame events of its
 * current state, refreshes buffs and status flags, and drives stats and skills. Hits come in
 * through trigger collisions with bullets and go through OnHit, then Damage, then OnDamageResult,
 * which the attacker and defender both receive and tell apart by comparing themselves with the two
 * arguments. Damage, buff and cooldown data are built from DesignData at the level of the casting
 * skill and cached by name until RenewBattleData clears them. The battle manager is expected to
 * call the lifecycle hooks (ready, enter, start, end, end phase) in order, and UpdateCharacter
 * does its full work only once BattleStarted is set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using DarkTonic.MasterAudio;
using MonsterLove.StateMachine;
using TELRIVIO;

/// <summary>
/// A battle unit component. Init must run before any update or hit, because nearly every method
/// dereferences Stat, Buffs, Skills, Team, cv or sm.
/// </summary>
public class BattleCharacter : MonoBehaviour
{
    /// <summary>
    /// State machine that all state changes go through via ChangeStateFromBC. Its Dead and Corpse
    /// states block hits, buffs and round recovery.
    /// </summary>
    public BattleCharacterSM sm;
    public BattleCharacterVisual cv;

    // Use for state only
    public BattleCharacterState CurrentState;

    /// <summary>
    /// Runtime stats. Named stats such as "Stiff", "AttackRange", "RoundRecovery" and
    /// "RoundRecoveryMp" are read through GetStatByName.
    /// </summary>
    public BattleCharacterStatInst Stat;

    /// <summary>
    /// Until this is true, UpdateCharacter only updates visuals unless it is called with force.
    /// </summary>
    public bool BattleStarted;

    public BattleCharacterBuffCollection Buffs;

    public BoxCollider HitBox;

    public int Id;

    /// <summary>
    /// Text form of Id, kept for the illustration skill lookup in CastSkill.
    /// </summary>
    public string IdStr;

    /// <summary>
    /// Source of the named damage, buff and cooldown definitions used by CreateDamage, CreateBuff
    /// and CreateCooldown.
    /// </summary>
    public BattleBulletDesignDefCollection DesignData;

    public BattleCharacterSkillCollection Skills;

    public Transform Top;

    public Transform Center;

    public Transform Root;

    public CommonHeroInfo heroInfo;

    /// <summary>
    /// Set by CastSkill when the skill changes state. Frame events in UpdateCharacter pass it to
    /// the bullets they create, so those bullets carry that skill's level.
    /// </summary>
    public BattleCharacterSkillInst UsingSkill;

    /// <summary>
    /// Built on the first end phase with a nonzero RoundRecovery stat and reused after that, so its
    /// amount stays tied to the MaxHp and stat values at that moment.
    /// </summary>
    private BattleBulletHitDamageData RoundRecovery;

    /// <summary>
    /// Built once, like RoundRecovery, from the first nonzero RoundRecoveryMp stat, and reused on
    /// every later end phase.
    /// </summary>
    private BattleCharacterSkillTriggerActionSkillCooldown RoundRecoveryMp;

    /// <summary>
    /// Cleared at the start of each update's status pass and refilled that tick. UpdateStatusFlag
    /// reads it afterwards.
    /// </summary>
    public BattleCharacterStatusFlagData StatusFlag = new BattleCharacterStatusFlagData();

    /// <summary>
    /// Copy of the previous tick's flags. It lets UpdateStatusFlag detect Freeze or Paralyze
    /// ending.
    /// </summary>
    public BattleCharacterStatusFlagData PrevStatusFlag = new BattleCharacterStatusFlagData();

    public BattleCharacterStatusFlagData StatusFlagImmune = new BattleCharacterStatusFlagData();

    // Use for anim event frame check
    public int LastFrame = -1;

    /// <summary>
    /// Sound variations started by frame events. StopPlayingSounds fades them without removing
    /// them, so the list keeps growing until ClearPlayingSounds is called.
    /// </summary>
    private List<SoundGroupVariation> PlayingSounds = new List<SoundGroupVariation>();


    public BattleTeam Team
    {
        get;
        set;
    }

    /// <summary>
    /// Builds Stat from the hero info, then initialises the visual. After that, Top, Center and
    /// Root are found by name under cv's transform.
    /// </summary>
    public void Init(BattleData data, CommonHeroInfo _heroInfo, SmoothMoves.BoneAnimation ani, CharacterFx fx, BoxCollider box, BattleBulletDesignDefCollection design, BattleTeam ally, BattleCharacterSkillCollection skills)
    {
        heroInfo = _heroInfo;

        Id = data.Info.Id;
        IdStr = Id.ToString();

        DesignData = design;

        Stat = new BattleCharacterStatInst(this, new BattleCharacterStat(heroInfo));

        cv.InitVisual(this, ani, fx);

        Top = cv.transform.FindChildRecursively("Top");
        Center = cv.transform.FindChildRecursively("Center");
        Root = cv.transform.FindChildRecursively("Root");

        Buffs = new BattleCharacterBuffCollection(this);

        HitBox = box;

        Team = ally;

        Skills = skills;
    }

    /// <summary>
    /// Visuals advance every call, and the gate comes after them. Then frame events fire, and flags
    /// and visual changes are reset before Buffs.Update so that UpdateStatusFlag and
    /// UpdateVisualChange see only what this tick produced.
    /// </summary>
    public void UpdateCharacter(float delta, bool force)
    {
        cv.UpdateVisual(delta);

        if (!BattleStarted && !force)
        {
            return;
        }

        if (CurrentState != null)
        {
            if (cv.CurrentAnimationInfo != null)
            {
                // Frame events fire for frames in the half-open window (LastFrame, curFrame]. For
                // example, LastFrame 10 and curFrame 12 fire events on frames 11 and 12.
                int curFrame = cv.CurrentAnimationInfo.frameInt;

                // When LastFrame is -1 (start, or after a reset), nothing fires on this call; the
                // frame is only recorded.
                if (LastFrame != -1 && curFrame != LastFrame && CurrentState.Events != null)
                {
                    // The frame went backwards, so the animation restarted. Widening the window to
                    // (-1, curFrame] catches frames from 0. For example, LastFrame 20 and curFrame
                    // 3 fire frames 0 to 3.
                    if (LastFrame > curFrame)
                    {
                        LastFrame = -1;
                    }

                    List<BattleCharacterEventData> actions = CurrentState.Events.FindAll(e =>
                    {
                        for (int i = 0; i < e.Frame.Count; i++)
                        {
                            if (LastFrame < e.Frame[i] && e.Frame[i] <= curFrame)
                            {
                                return true;
                            }
                        }
                        return false;
                    });

                    for (int i = 0; i < actions.Count; i++)
                    {
                        // Every matching event creates a bullet, tagged with the current
                        // UsingSkill and frame, before its optional time stop, camera plan and
                        // sounds.
                        BattlePool.GetInstance.CreateBattleBullet(this, actions[i], UsingSkill, curFrame);

                        if (actions[i].TimeStop != null)
                        {
                            BattleTimeScaleManager.GetInstance.StopScene(this, actions[i].TimeStop);
                        }

                        if (actions[i].CameraPlans != null)
                        {
                            CameraContainer.GetInstance.StartAction(this, actions[i].CameraPlans);
                        }

                        if (actions[i].Sounds != null)
                        {
                            actions[i].Sounds.ForEach(s =>
                            {
                                // Only sounds that actually played are tracked for fading later. A
                                // failed play is logged and skipped.
                                PlaySoundResult ret = MasterAudio.PlaySound(s);

                                if (ret != null && ret.SoundPlayed)
                                {
                                    PlayingSounds.Add(ret.ActingVariation);
                                }
                                else
                                {
                                    Debug.LogWarningFormat("no sound {0}", s);
                                }
                            });
                        }
                    }
                }

                // Updated on every frame, even when no events fired, so the next window starts
                // here.
                LastFrame = curFrame;
            }
        }

        StatusFlag.Reset();

        StatusFlagImmune.Reset();

        cv.VisualChange.Reset();

        Buffs.Update(delta);

        UpdateStatusFlag();

        cv.UpdateVisualChange(delta);

        Stat.Update(delta);

        Skills.Update(delta);
    }

    /// <summary>
    /// Starts a 0.25 second fade on every tracked variation. The list is kept, so clearing it is a
    /// separate call.
    /// </summary>
    public void StopPlayingSounds()
    {
        PlayingSounds.ForEach(s =>
        {
            s.FadeOutNow(0.25f);
        });
    }

    public void ClearPlayingSounds()
    {
        PlayingSounds.Clear();
    }

    /// <summary>
    /// Turns status flags into state changes. Stun forces the Stun state unless the unit is already
    /// stunned, dead or a corpse. A "Stiff" stat at or below zero forces the Stiff state under the
    /// same guards.
    /// </summary>
    private void UpdateStatusFlag()
    {
        if (StatusFlag.Stun)
        {
            if ((BattleCharacterSM.State)sm.GetState() != BattleCharacterSM.State.Stun && !sm.IsStateOf(BattleCharacterSM.State.Dead) && !sm.IsStateOf(BattleCharacterSM.State.Corpse))
            {
                sm.ChangeStateFromBC(BattleCharacterSM.State.Stun, StateTransition.Overwrite);
            }
        }

        if (Stat.GetStatByName("Stiff") <= 0 && !sm.IsStateOf(BattleCharacterSM.State.Stiff) && !sm.IsStateOf(BattleCharacterSM.State.Dead) && !sm.IsStateOf(BattleCharacterSM.State.Corpse))
        {
            sm.ChangeStateFromBC(BattleCharacterSM.State.Stiff, StateTransition.Overwrite);
        }

        // Freeze or Paralyze stop the visual with a rigid factor of zero.
        if (StatusFlag.Freeze || StatusFlag.Paralyze)
        {
            cv.RigidFactor = 0.0f;
        }

        // Restores the rigid factor to 1 only on the tick where a flag turns off, so it is not
        // reset every frame while no flag is set.
        if ((PrevStatusFlag.Freeze && !StatusFlag.Freeze) || (PrevStatusFlag.Paralyze && !StatusFlag.Paralyze))
        {
            cv.RigidFactor = 1.0f;
        }

        // Reset and then Apply, so that after the call PrevStatusFlag mirrors this tick's flags
        // for the next comparison.
        PrevStatusFlag.Reset();
        PrevStatusFlag.Apply(StatusFlag);
    }

    public bool TargetInAttackRange(BattleTargetQueryResult target)
    {
        // Straight-line distance from this transform to the target position, compared with the
        // "AttackRange" stat; equal counts as in range.
        return Distance(target) <= Stat.GetStatByName("AttackRange");
    }

    public float Distance(Vector3 pos)
    {
        return Vector3.Distance(pos, transform.position);
    }

    public float Distance(BattleCharacter target)
    {
        return Distance(target.transform.position);
    }

    /// <summary>
    /// Only the x axis matters. An equal x returns left.
    /// </summary>
    public Vector3 Dir(BattleCharacter target)
    {
        if (target.transform.position.x > transform.position.x)
        {
            return Vector3.right;
        }
        else
        {
            return Vector3.left;
        }
    }

    public float Distance(BattleTargetQueryResult target)
    {
        return Distance(target.GetPosition());
    }

    public Vector3 Dir(BattleTargetQueryResult target)
    {
        if (target.GetPosition().x > transform.position.x)
        {
            return Vector3.right;
        }
        else
        {
            return Vector3.left;
        }
    }

    /// <summary>
    /// Only colliders tagged "BattleBullet" count, and dead or corpse units ignore them. The hit
    /// component must exist and be enabled. Hit.Check decides whether this bullet affects this
    /// unit, and the contact point is the spot on the bullet's bounds nearest to this unit.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("BattleBullet"))
        {
            if (sm.IsStateOf(BattleCharacterSM.State.Dead) || sm.IsStateOf(BattleCharacterSM.State.Corpse))
            {
                return;
            }

            var bullet = other.GetComponent<BattleBullet>();

            var hit = other.GetComponent<BattleBulletHit>();

            if (hit != null && hit.enabled)
            {
                var source = bullet.Caster;

                if (hit.Check(this, source))
                {
                    hit.OnHit(this, other.ClosestPointOnBounds(transform.position));
                }
            }
        }
    }

    public void InvokeSpeedEvent()
    {
        // Sets the animation speed from the stat speed for the current state's animation.
        // CurrentState must be set.
        cv.Speed = Stat.GetSpeedFromState(CurrentState.AnimationName);
    }

    /// <summary>
    /// Steps run in a fixed order: damage, attacker buffs, defender buffs, cooldown, then buff
    /// removal. Ether makes the unit ignore the hit entirely. A blind attacker in the Attack state
    /// only produces a missed result, reported on this defender, with no damage or buffs.
    /// </summary>
    public void OnHit(BattleCharacter attacker, BattleBulletHit hit, Vector3 contactPoint)
    {
        if (sm.IsStateOf(BattleCharacterSM.State.Dead) || sm.IsStateOf(BattleCharacterSM.State.Corpse))
        {
            return;
        }

        if (StatusFlag.Ether)
        {
            return;
        }

        if (attacker.StatusFlag.Blind && attacker.sm.IsStateOf(BattleCharacterSM.State.Attack))
        {
            var result = new BattleDamageResult();
            result.IsMissed = true;
            OnDamageResult(attacker, this, result, contactPoint, hit.Skill);
            return;
        }

        var hitdata = hit.GetHitData(this);

        if (!String.IsNullOrEmpty(hitdata.DamageKey))
        {
            var damage = attacker.CreateDamage(hitdata.DamageKey, hit.Skill);

            // A miss is allowed only when the damage factor is positive. Zero or negative factors
            // always land.
            bool allowMiss = damage.DamageFactor > 0;

            Damage(attacker, damage, true, allowMiss, contactPoint, hit.Skill, true, false);
        }

        if (hitdata.AttackerBuffs != null)
        {
            // Buffs named by the hit data are built by the attacker, at the hit skill's level, for
            // both sides.
            attacker.AddBuff(attacker, attacker.CreateBuff(hitdata.AttackerBuffs, hit.Skill), hit);
        }

        if (hitdata.DefenderBuffs != null)
        {
            AddBuff(attacker, attacker.CreateBuff(hitdata.DefenderBuffs, hit.Skill), hit);
        }

        if (!String.IsNullOrEmpty(hitdata.SkillCooldown))
        {
            var cooldown = attacker.CreateCooldown(hitdata.SkillCooldown, hit.Skill);

            if (cooldown != null)
            {
                // The cooldown is built from the attacker's data but applied to this defender's
                // skills.
                Skills.ApplyCooldownData(cooldown);
            }
        }

        if (hitdata.RemoveBuffs != null)
        {
            hitdata.RemoveBuffs.ForEach(rb =>
            {
                Buffs.RemoveBuffWithCondition(rb);
            });
        }
    }

    /// <summary>
    /// When propagate is set, the attacker's OnAttack and then this unit's OnDefence can modify the
    /// result by ref before ApplyDamage uses it. Both teams are told about the HP change. Then
    /// OnDamageResult runs on the defender and on the attacker; for self-inflicted recovery these
    /// are the same object, so it runs twice.
    /// </summary>
    public void Damage(BattleCharacter attacker, BattleBulletHitDamageData data, bool allowCrit, bool allowMiss, Vector3 contactPoint, BattleCharacterSkillInst skill, bool propagete, bool fromBuff)
    {
        var result = Stat.CreateDamageResult(attacker.Stat, data, allowCrit, allowMiss, skill);

        if (propagete)
        {
            attacker.OnAttack(this, ref result);

            OnDefence(attacker, ref result);
        }

        if (Stat != null)
        {
            Stat.ApplyDamage(ref result, data, fromBuff);
        }
        else
        {
            Debug.LogError("Damage: Stat == null");
        }

        if (Team != null)
        {
            Team.OnMemberHpChange(this);

            Team.Against.OnMemberHpChange(this);
        }
        else
        {
            Debug.LogError("Damage: Team == null");
        }

        OnDamageResult(attacker, this, result, contactPoint, skill);

        if (attacker != null)
        {
            attacker.OnDamageResult(attacker, this, result, contactPoint, skill);
        }
        else
        {
            Debug.LogError("Damage: attacker == null");
        }

        if (cv != null)
        {
            cv.OnDamageResult(result);
        }
        else
        {
            Debug.LogError("Damage: cv == null");
        }
    }

    /// <summary>
    /// Called once on each side, so every branch checks whether this unit is the attacker or the
    /// defender. Kill credit, death, hit reaction and the player-team broadcast come first.
    /// Everything after the defender check runs only on the defender.
    /// </summary>
    public void OnDamageResult(BattleCharacter attacker, BattleCharacter defender, BattleDamageResult result, Vector3 contactPoint, BattleCharacterSkillInst skill)
    {
        if (attacker == null || defender == null)
        {
            Debug.LogError("OnDamageResult: attacker == null || defender == null");
            return;
        }

        if (attacker == this && result.IsDead)
        {
            Skills.OnKill(defender);
        }

        if (result.IsDead && defender == this)
        {
            sm.ChangeStateFromBC(BattleCharacterSM.State.Dead, StateTransition.Overwrite);
        }

        if (result.Hit && defender == this)
        {
            // A hit reaction interrupts only the Idle, AttackCooldown and Run states. Attacks,
            // skills and other states continue.
            if (sm.IsStateOf(BattleCharacterSM.State.Idle) || sm.IsStateOf(BattleCharacterSM.State.AttackCooldown) || sm.IsStateOf(BattleCharacterSM.State.Run))
            {
                sm.ChangeStateFromBC(BattleCharacterSM.State.Hit, StateTransition.Overwrite);
            }
        }

        //should watch my battle only
        if (attacker == this && attacker.Team == BattleManager.GetInstance.PlayerTeam)
        {
            BattleManager.GetInstance.BroadcastDamageEvent(attacker, result, skill);
        }

        if (defender != this)
        {
            return;
        }

        BattleManager.GetInstance.SelectedUI.OnDamage(defender, result);

        // The hit effect is chosen in order: the bullet's normal art for a non-critical hit, or
        // its critical art for a critical hit, and otherwise the attacker's element preset if any
        // damage was dealt. The default attach point is the "Center" bone with no offset.
        string prefab = String.Empty;

        string attachBone = "Center";

        Vector3 offset = Vector3.zero;

        if (!String.IsNullOrEmpty(result.BulletName) && !result.IsCritical)
        {
            var design = BattlePool.GetInstance.GetBulletArtHitDef(attacker.Id, result.BulletName);

            if (design != null)
            {
                prefab = design.Prefab;

                if (design.Create != null)
                {
                    attachBone = design.Create.BoneName;

                    offset = design.Create.Offset;
                }
            }
        }

        if (!String.IsNullOrEmpty(result.BulletName) && result.IsCritical)
        {
            var design = BattlePool.GetInstance.GetBulletArtCriticalDef(attacker.Id, result.BulletName);

            if (design != null)
            {
                prefab = design.Prefab;

                if (design.Create != null)
                {
                    attachBone = design.Create.BoneName;

                    offset = design.Create.Offset;
                }
            }
        }

        if (result.Damage > 0 && attacker != null && string.IsNullOrEmpty(prefab))
        {
            prefab = BattlePool.GetInstance.GetElementFxPreset(attacker.Stat.Element, result.IsCritical);
        }

        if (!String.IsNullOrEmpty(prefab))
        {
            var fx = BattlePool.GetInstance.GetCharacterFx(prefab, this);

            if (fx != null)
            {
                fx.Play(cv, CharacterFxControlListenOption.None, true, true);

                // Copies the visual's scale, which keeps the effect mirrored with the character,
                // and then places it at the offset in the bone's local space.
                fx.transform.localScale = cv.transform.localScale;

                var bone = cv.transform.FindChildRecursively(attachBone);

                if (bone != null)
                {
                    fx.transform.position = bone.TransformPoint(offset);
                }
                else
                {
                    Debug.LogErrorFormat("invalid bone name {0}", attachBone);
                }
            }

            // The hit sound plays whenever a prefab name was chosen, even if no effect instance
            // could be taken from the pool.
            MasterAudio.PlaySound("Sound_Attacked_Hit01");
        }
    }

    /// <summary>
    /// Dead or corpse units accept no buffs. Each buff is added with the same caster and hit.
    /// </summary>
    public void AddBuff(BattleCharacter caster, List<BattleBulletHitBuffData> buffs, BattleBulletHit hit)
    {
        if (sm.IsStateOf(BattleCharacterSM.State.Dead) || sm.IsStateOf(BattleCharacterSM.State.Corpse))
        {
            return;
        }

        for (int i = 0; i < buffs.Count; i++)
        {
            Buffs.AddBuff(caster, buffs[i], hit);
        }
    }

    /// <summary>
    /// Runs attacker-side buff hooks first, since they can change the result by ref. Then the team
    /// and visual hooks receive the result.
    /// </summary>
    void OnAttack(BattleCharacter defender, ref BattleDamageResult result)
    {
        Buffs.OnAttack(defender, ref result);

        Team.OnAttack(this, result);

        cv.OnAttack();
    }

    void OnDefence(BattleCharacter attacker, ref BattleDamageResult result)
    {
        Buffs.OnDefence(attacker, ref result);

        Team.OnDefence(this, result);

        cv.OnDefence();
    }

    Dictionary<string, BattleBulletHitDamageData> DamageCache = new Dictionary<string, BattleBulletHitDamageData>();

    /// <summary>
    /// Cached by name only, so the first skill level used for a name is the level returned until
    /// RenewBattleData clears the cache. A null skill means level 1. An unknown name is logged and
    /// returns null, which OnHit does not check.
    /// </summary>
    public BattleBulletHitDamageData CreateDamage(string name, BattleCharacterSkillInst skill)
    {
        if (DesignData.Damages == null)
        {
            Debug.LogError("No damage definition");

            return null;
        }

        BattleBulletHitDamageData cache = null;

        if (DamageCache.TryGetValue(name, out cache))
        {
            return cache;
        }

        BattleBulletHitDamageDataDef def = null;

        if (DesignData.Damages.TryGetValue(name, out def))
        {
            int level = skill != null ? skill.Level : 1;

            cache = def.Create(name, level);

            DamageCache.Add(name, cache);

            return cache;
        }
        else
        {
            Debug.LogErrorFormat("No damage definition {0}", name);
        }

        return null;
    }

    Dictionary<string, BattleBulletHitBuffData> BuffCache = new Dictionary<string, BattleBulletHitBuffData>();

    /// <summary>
    /// Builds one entry per known name, using the same name-only cache and level rule as
    /// CreateDamage. Unknown names are logged and skipped, so the list can be shorter than names,
    /// and an empty input gives an empty list.
    /// </summary>
    public List<BattleBulletHitBuffData> CreateBuff(List<string> names, BattleCharacterSkillInst skill)
    {
        List<BattleBulletHitBuffData> ret = new List<BattleBulletHitBuffData>();

        for (int i = 0; i < names.Count; i++)
        {
            BattleBulletHitBuffData cache = null;

            if (BuffCache.TryGetValue(names[i], out cache))
            {
                ret.Add(cache);
            }
            else
            {
                BattleBulletHitBuffDataDef def = null;

                if (DesignData.Buffs.TryGetValue(names[i], out def))
                {
                    int level = skill != null ? skill.Level : 1;

                    var data = def.Create(level);

                    BuffCache.Add(names[i], data);

                    ret.Add(data);
                }
                else
                {
                    Debug.LogErrorFormat("No buff definition {0}", names[i]);
                }
            }
        }

        return ret;
    }

    Dictionary<string, BattleCharacterSkillTriggerActionSkillCooldown> CooldownCache = new Dictionary<string, BattleCharacterSkillTriggerActionSkillCooldown>();

    /// <summary>
    /// Same caching and level rule as CreateDamage. Null is returned when the table is missing or
    /// the name is unknown, and OnHit checks for that.
    /// </summary>
    public BattleCharacterSkillTriggerActionSkillCooldown CreateCooldown(string name, BattleCharacterSkillInst skill)
    {
        if (DesignData.SkillCooldowns == null)
        {
            Debug.LogError("No cooldown definition");

            return null;
        }

        BattleCharacterSkillTriggerActionSkillCooldown cache = null;

        if (CooldownCache.TryGetValue(name, out cache))
        {
            return cache;
        }

        BattleCharacterSkillTriggerActionSkillCooldownDef def = null;

        if (DesignData.SkillCooldowns.TryGetValue(name, out def))
        {
            int level = skill != null ? skill.Level : 1;

            cache = def.Create(level);

            CooldownCache.Add(name, cache);

            return cache;
        }
        else
        {
            Debug.LogErrorFormat("No cooldown definition {0}", name);
        }

        return null;
    }

    /// <summary>
    /// Stamps AppealTime, then runs the skill's trigger action: an optional state change (which
    /// also sets UsingSkill), bullets created at frame 0, and a cooldown. It then broadcasts
    /// ultimate or auto skill casts and shows the skill illustration UI if one is defined for this
    /// character.
    /// </summary>
    public void CastSkill(BattleCharacterSkillInst inst)
    {
        Appeal();

        if (inst.Data.Trigger.Action.StateChange != null)
        {
            UsingSkill = inst;

            sm.ChangeStateFromBC(inst.Data.Trigger.Action.StateChange.To, StateTransition.Overwrite);
        }

        if (inst.Data.Trigger.Action.CreateBullet != null)
        {
            inst.Data.Trigger.Action.CreateBullet.ForEach(b =>
            {
                BattlePool.GetInstance.CreateBattleBullet(this, b, inst, 0);
            });
        }

        if (inst.Data.Trigger.Action.SkillCooldown != null)
        {
            Skills.ApplyCooldownData(inst.Data.Trigger.Action.SkillCooldown);
        }

        if (inst.Data.SkillType == BattleCharacterSM.State.UltimateSkill) //궁극기
        {
            BattleManager.GetInstance.BroadcastCastUltimateSkillEvent(this, inst);
        }
        else if (inst.Data.SkillType == BattleCharacterSM.State.AutoSkill1 || inst.Data.SkillType == BattleCharacterSM.State.AutoSkill2 || inst.Data.SkillType == BattleCharacterSM.State.AutoSkill3) //아바타 스킬(프로10레벨)
        {
            BattleManager.GetInstance.BroadcastCastAutoSkillEvent(this, inst);
        }

        IOSkillInfo.SkillType illust_skill_type = inst.Data.ConvertToIOSkillType();

        if (illust_skill_type != IOSkillInfo.SkillType.Invalid)
        {
            var info = Singleton<IOSkillInfo>.GetInstance.GetSkill(IdStr, illust_skill_type);

            if (info != null)
            {
                BattleManager.GetInstance.SelectedUI.CastSkill(this, info);
            }
        }
    }

    public void OnBattleReady()
    {
        sm.OnBattleReady();
    }

    /// <summary>
    /// Coroutine that finishes only after the skills' enter routine has finished.
    /// </summary>
    public IEnumerator OnBattleEnter()
    {
        sm.OnBattleEnter();

        yield return StartCoroutine(Skills.OnEnter());
    }

    /// <summary>
    /// The state machine starts before the skills' leave hook runs.
    /// </summary>
    public void OnBattleStart()
    {
        sm.OnBattleStart();

        Skills.OnLeave();
    }

    /// <summary>
    /// Expires every buff, then runs one zero-delta tick so the expired buffs are handled. That
    /// tick goes beyond visuals only if BattleStarted is still true. The state machine is told the
    /// battle ended afterwards.
    /// </summary>
    public void OnBattleEnd()
    {
        Buffs.Buffs.ForEach(b =>
        {
            b.MakeExpired();
        });

        UpdateCharacter(0, false);

        sm.OnBattleEnd();
    }

    /// <summary>
    /// Recovery is skipped for dead units and when roundRecovery is false. The HP part uses a
    /// negative factor of MaxHp times the stat; for example, MaxHp 1000 and RoundRecovery 0.1 give
    /// -100. It is sent through Damage with crit, miss and propagation off.
    /// </summary>
    public void OnBattleEndPhase(bool roundRecovery)
    {
        if (!sm || Stat == null)
        {
            Debug.LogError("OnBattleEndPhase: sm || Stat == null");
            return;
        }

        sm.OnBattleEndPhase();

        if (roundRecovery && !sm.IsStateOf(BattleCharacterSM.State.Dead) && !sm.IsStateOf(BattleCharacterSM.State.Corpse))
        {
            var value = Stat.GetStatByName("RoundRecovery");

            if (value != 0 && RoundRecovery == null)
            {
                RoundRecovery = new BattleBulletHitDamageData
                {
                    ArtKey = String.Empty,
                    DamageKind = BattleBulletHitDamageDataDef.DamageType.Number,
                    HitKind = BattleBulletHitDamageDataDef.HitType.RefCharacter,
                    DamageFactor = -Stat.MaxHp.Value() * value,
                    PiercingRate = 0.0f,
                    Piercing = 0.0f,
                    GenMana = false // round recovery hp does not give mana
                };
            }

            if (RoundRecovery != null)
            {
                Damage(this, RoundRecovery, false, false, transform.position, null, false, false);
            }

            var mp = Stat.GetStatByName("RoundRecoveryMp");

            if (mp != 0 && RoundRecoveryMp == null)
            {
                // Advances the ultimate skill by a tick of the "RoundRecoveryMp" value.
                // CreateDescription is called once, right after the object is built.
                RoundRecoveryMp = new BattleCharacterSkillTriggerActionSkillCooldown
                {
                    Target = new List<BattleCharacterSM.State>()
                    {
						BattleCharacterSM.State.UltimateSkill
                    },
                    Type = BattleCharacterSkillTriggerActionSkillCooldownDef.CooldownType.Tick,
                    Value = mp,
                };

                RoundRecoveryMp.CreateDescription();
            }

            if (RoundRecoveryMp != null)
            {
                if (Skills != null)
                {
                    Skills.ApplyCooldownData(RoundRecoveryMp);
                }
                else
                {
                    Debug.LogError("OnBattleEndPhase: Skills == null");
                }
            }
        }
    }

    /// <summary>
    /// Unlike OnBattleEndPhase, this builds fresh recovery data on every call from the current
    /// MaxHp and the invasion rates, so stat changes are reflected each time.
    /// </summary>
    public void OnInvasionBattleEndPhase()
    {
        if (!sm || Stat == null)
        {
            Debug.LogError("OnBattleEndPhase: sm || Stat == null");
            return;
        }

        sm.OnBattleEndPhase();

        if (!sm.IsStateOf(BattleCharacterSM.State.Dead) && !sm.IsStateOf(BattleCharacterSM.State.Corpse))
        {
            var info = StageInvasionInfo.GetInstance;
            var invasion_value = Stat.MaxHp.Value() * info.RecoveryHP_Rate();

            BattleBulletHitDamageData RoundRecoveryInvasion = new BattleBulletHitDamageData
            {
                ArtKey = String.Empty,
                DamageKind = BattleBulletHitDamageDataDef.DamageType.Number,
                HitKind = BattleBulletHitDamageDataDef.HitType.RefCharacter,
                DamageFactor = -invasion_value,
                PiercingRate = 0.0f,
                Piercing = 0.0f,
                GenMana = false // round recovery hp does not give mana
            };

            if (RoundRecoveryInvasion != null)
            {
                Damage(this, RoundRecoveryInvasion, false, false, transform.position, null, false, false);
            }

            //필살기 쿨다운
            var cooldown_has_skill = new BattleCharacterSkillTriggerActionSkillCooldown
            {
                Target = new List<BattleCharacterSM.State>()
                {
                    BattleCharacterSM.State.UltimateSkill
                }
            };

            // Value and Type are left unset here. Value is set below only when an ultimate skill
            // exists.
            cooldown_has_skill.CreateDescription();

            if (Skills != null)
            {
                var skill = Skills.Items.Find(s => s.Data.SkillType == BattleCharacterSM.State.UltimateSkill);

                if (skill != null)
                {
                    // Turns the timer's progress into a fraction of its length, then adds the
                    // invasion MP rate. The sum is capped at 1; for example, 0.9 plus 0.2 becomes
                    // 1.
                    float tic = skill.TimerTick / skill.Data.Trigger.Condition.onTimer.Length;

                    float tic_val = tic + info.RecoveryMP_Rate();

                    if (tic_val > 1.0f) tic_val = 1.0f;

                    cooldown_has_skill.Value = tic_val;

                    Skills.ApplyCooldownData(cooldown_has_skill);
                }
            }

        }
    }

    public float AppealTime
    {
        get;
        set;
    }

    /// <summary>
    /// Records real time, unaffected by time scale, as the moment of the last skill cast.
    /// </summary>
    public void Appeal()
    {
        AppealTime = Time.realtimeSinceStartup;
    }

    public bool AiEnabled = true;

    /// <summary>
    /// Flips the flag and passes the new value to the state machine, so the two stay in step.
    /// </summary>
    public void ToggleAI()
    {
        AiEnabled = !AiEnabled;

        sm.SetEnable(AiEnabled);
    }

    /// <summary>
    /// Empties the three definition caches so the next Create call rebuilds entries from DesignData
    /// at the current skill level.
    /// </summary>
    public void RenewBattleData()
    {
        DamageCache.Clear();

        BuffCache.Clear();

        CooldownCache.Clear();
    }

    public void GetSkillMana(BattleCharacterSM.State state, float ratio)
    {
        //스킬 조작으로 황혼 : 자동 회복
        if (Skills == null || Skills.Items.Count == 0) return;

        // Only the first skill of the given type is advanced, by the given ratio. Nothing happens
        // when no skill of that type exists.
        var skill = Skills.Items.Find(i => i.Data.SkillType == state);
        if (skill == null) return;

        skill.AdvanceTimerRate(ratio, false);
    }
}
