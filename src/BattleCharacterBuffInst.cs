/*
 * Models one buff or debuff placed on a battle character by a bullet hit. The constructor resolves
 * damage data, spawns attached effects and computes the Affiliation bitmask. The owner then drives
 * it through OnAdd or OnStacked, per-frame Update, and the OnAttack and OnDefence hooks, and
 * finally OnRemove. Lifetime comes from up to three counters (time, attacks, defences) plus a
 * shield pool, all refilled by Reset and checked together by IsExpired. Each stack adds one set of
 * stat modifiers up to Desc.MaxStack and scales periodic damage, and OnRemove strips every stacked
 * set and destroys the effects collected in FxInsts.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class BattleCharacterBuffInst
{
    /// <summary>
    /// Bit flags: a buff can carry several at once in Affiliation, and Overlap tests them with a
    /// bitwise AND, so each value must stay a distinct power of two.
    /// </summary>
    public enum BattleCharacterBuffAffiliation
    {
        CrowdControl = 1,
        Dot = 2,
        StatBuff = 4,
        StatDebuff = 8,
        Shield = 16,
    }

    /// <summary>
    /// Blocks parameterless construction; every instance has to come from the public constructor,
    /// which needs a descriptor and a hit.
    /// </summary>
    private BattleCharacterBuffInst() { }

    /// <summary>
    /// Descriptor read by every method; sections such as Life, Stats, Absorb, ForceMove and
    /// onAttack may be null and are checked before use.
    /// </summary>
    BattleBulletHitBuffData Desc;
    /// <summary>
    /// Periodic damage, created only when Desc.DamageKey is set; BuffUpdate applies it scaled by
    /// Stack.
    /// </summary>
    BattleBulletHitDamageData Damage;
    BattleCharacter Caster;

    public float RemainTime;
    int RemainAttackCount;
    int RemainDefenceCount;
    int Stack;
    /// <summary>
    /// Countdown to the next periodic tick when TimeBased.Interval is positive; Reset sets it to 0,
    /// so the first Update after a reset ticks at once.
    /// </summary>
    float NextCheck;
    /// <summary>
    /// World position of the hit, captured at creation only when ForceMove is set; it is the push
    /// origin when ForceMove.Origin is Hit.
    /// </summary>
    Vector3 HitTransform;

    /// <summary>
    /// For Absolute shields the remaining points; for Ratio shields the fraction of each matching
    /// hit that is absorbed, which OnGUI shows as a percentage.
    /// </summary>
    public float RemainAbsorb;
    BattleCharacterSkillInst Skill;

    /// <summary>
    /// Set by MakeExpired to force IsExpired to true whatever the counters say; only Reset clears
    /// it.
    /// </summary>
    bool Expired;

    /// <summary>
    /// Effect instances owned by this buff, destroyed and dropped in OnRemove.
    /// </summary>
    List<CharacterFxInst> FxInsts = new List<CharacterFxInst>();

    /// <summary>
    /// Reset runs before Stack is zeroed, so counters and shield are filled but no modifiers are
    /// applied yet; the first OnAdd applies them. Affiliation is computed last from the descriptor.
    /// </summary>
    public BattleCharacterBuffInst(BattleCharacter master, BattleCharacter caster, BattleBulletHitBuffData desc, BattleBulletHit hit)
    {
        Caster = caster;
        Desc = desc;
        Skill = hit.Skill;

        if (!string.IsNullOrEmpty(Desc.DamageKey))
            Damage = caster.CreateDamage(Desc.DamageKey, hit.Skill);

        Reset(master);
        Stack = 0;
        if (Desc.ForceMove != null)
        {
            HitTransform = hit.transform.position;
        }

        BattleBulletArtBuffDef bulletArtBuffDef = MonoSingleton<BattlePool>.GetInstance.GetBulletArtBuffDef(caster.Id, desc.Name);
        if (bulletArtBuffDef != null)
        {
            CharacterFxInst fxInst = MonoSingleton<BattlePool>.GetInstance.GetCharacterFx(bulletArtBuffDef.Prefab, master);
            if (fxInst != null)
            {
                fxInst.Play(master.cv, CharacterFxControlListenOption.None, true, bulletArtBuffDef.AutoDestroy);

                // The effect is placed at the pivot bone plus offset, then reparented under Root
                // keeping its world position. Its scale is the art Scale divided by the key
                // child's local scale: Scale 1 against a key scale of 2 gives a local scale of
                // 0.5.
                Transform case_parent = master.cv.transform.FindChildRecursively("Root");

                string pivot = "Root";
                Vector3 offset = Vector3.zero;
                float scale = bulletArtBuffDef.Scale;

                if (bulletArtBuffDef.Create != null)
                {
                    pivot = bulletArtBuffDef.Create.BoneName;
                    offset = bulletArtBuffDef.Create.Offset;
                }

                Transform sfx_parent = master.cv.transform.FindChildRecursively(pivot);
                if (sfx_parent != null)
                {
                    Transform scf = master.cv.transform.FindChildRecursively("key");
                    fxInst.transform.position = sfx_parent.TransformPoint(offset);
                    fxInst.transform.SetParent(case_parent, true);
                    fxInst.transform.localScale = new Vector3(scale / scf.localScale.x, scale / scf.localScale.y, scale / scf.localScale.z);
                    FxInsts.Add(fxInst);
                }
                else
                    Debug.LogErrorFormat("invalid bone name {0}", pivot);

            }
        }

		// The on-attack damage is built once here and reused by every OnAttack roll.
		if (Desc.onAttack != null && !string.IsNullOrEmpty(desc.onAttack.DamageKey))
            onAttackDamage = caster.CreateDamage(desc.onAttack.DamageKey, hit.Skill);

        // Blind and Paralyze each get their own preset effect, at Head and Root respectively.
        if (Desc.StatusFlag != null)
        {
            if (Desc.StatusFlag.Blind)
            {
                CreateDebuffFx(master, "Blind", "Head");
            }
            if (Desc.StatusFlag.Paralyze)
            {
                CreateDebuffFx(master, "Paralyze", "Root");
            }
        }

        Affiliation = CalcAffiliation(Desc);
    }

    /// <summary>
    /// Status flags or forced movement give CrowdControl, an Absorb section gives Shield, and a
    /// DamageKey gives Dot. Because affiliation starts at 0 and each of these adds a different bit,
    /// the additions act like ORs.
    /// </summary>
    int CalcAffiliation(BattleBulletHitBuffData desc)
    {
        int affiliation = 0;

        if (desc.StatusFlag != null || desc.ForceMove != null)
            ++affiliation;

        if (desc.Absorb != null)
            affiliation += (int)BattleCharacterBuffAffiliation.Shield;

        if (!string.IsNullOrEmpty(desc.DamageKey))
            affiliation += (int)BattleCharacterBuffAffiliation.Dot;

        // Each stat sets its bit. Two entries of the same kind leave that bit set once and do not
        // touch any other bit.
        if (desc.Stats != null && desc.Stats.Count > 0)
        {
            desc.Stats.ForEach(s =>
            {
                // StiffTime and AttackDelay are handled inversely: a positive value sets
                // StatDebuff and a negative one StatBuff, while every other stat works the other
                // way round. A value of exactly 0 sets neither bit.
                if (s.Value > 0f)
                {
                    if ((s.StatName == "StiffTime") || (s.StatName == "AttackDelay"))
                        affiliation |= (int)BattleCharacterBuffAffiliation.StatDebuff;
                    else
                        affiliation |= (int)BattleCharacterBuffAffiliation.StatBuff;
                }
                else if (s.Value < 0f)
                {
                    if ((s.StatName == "StiffTime") || (s.StatName == "AttackDelay"))
                        affiliation |= (int)BattleCharacterBuffAffiliation.StatBuff;
                    else
                        affiliation |= (int)BattleCharacterBuffAffiliation.StatDebuff;
                }
            });
        }

        return affiliation;
    }

    /// <summary>
    /// Spawns the preset effect for a status debuff and pins it under the given bone. Its scale is
    /// the view's Scale divided by the key child's local scale. A missing preset only logs.
    /// </summary>
    void CreateDebuffFx(BattleCharacter master, string debuff, string pivot)
    {
        string preset = MonoSingleton<BattlePool>.GetInstance.GetDebuffFxPreset(debuff);
        if (!string.IsNullOrEmpty(preset))
        {
            CharacterFxInst inst = MonoSingleton<BattlePool>.GetInstance.GetCharacterFx(preset, master);
            if (inst != null)
            {
                inst.Play(master.cv, CharacterFxControlListenOption.None, true, false);

                Transform tmBone = master.cv.transform.FindChildRecursively(pivot);
                if (tmBone != null)
                {
                    inst.transform.position = tmBone.TransformPoint(Vector3.zero);
                    inst.transform.SetParent(tmBone, true);

                    Transform tmKey = master.cv.transform.FindChildRecursively("key");
                    inst.transform.localScale = new Vector3(master.cv.Scale.x / tmKey.localScale.x,
                                                            master.cv.Scale.y / tmKey.localScale.y,
                                                            master.cv.Scale.z / tmKey.localScale.z);
                    FxInsts.Add(inst);
                }
                else
                    Debug.LogErrorFormat("invalid bone name {0}", pivot);
            }
        }
        else
            Debug.Log("No Fx Preset for Blind");
    }

    public string Name { get { return Desc.Name; } }

    /// <summary>
    /// Plays a hit effect at Center or at the art-defined bone and offset; unlike the buff effects
    /// it is not reparented or added to FxInsts.
    /// </summary>
    void AddHitEffect(BattleCharacter master)
    {
        BattleBulletArtHitDef bulletArtHitDef = MonoSingleton<BattlePool>.GetInstance.GetBulletArtHitDef(Caster.Id, Desc.Name);
        if (bulletArtHitDef != null)
        {
            CharacterFxInst fxInst = MonoSingleton<BattlePool>.GetInstance.GetCharacterFx(bulletArtHitDef.Prefab, master);
            if (fxInst != null)
            {
                fxInst.Play(master.cv, CharacterFxControlListenOption.None, true, true);

                fxInst.transform.localScale = master.cv.transform.localScale;

                string pivot = "Center";
                Vector3 offset = Vector3.zero;

                if (bulletArtHitDef.Create != null)
                {
                    pivot = bulletArtHitDef.Create.BoneName;
                    offset = bulletArtHitDef.Create.Offset;
                }

                Transform parent = master.cv.transform.FindChildRecursively(pivot);
                if (parent != null)
                    fxInst.transform.position = parent.TransformPoint(offset);
                else
                    Debug.LogErrorFormat("invalid bone name {0}", pivot);
            }
        }
    }

    /// <summary>
    /// Refills each configured life counter and the shield pool, clears a forced expiry, and asks
    /// the stat block to refresh every stat the buff touches. Counters whose section is missing
    /// keep their old values, which IsExpired then ignores.
    /// </summary>
    public void Reset(BattleCharacter master)
    {
        if (Desc.Life != null)
        {
            if (Desc.Life.TimeBased != null)
            {
                RemainTime = Desc.Life.TimeBased.Duration;
                NextCheck = 0f;
            }

            if (Desc.Life.AttackBased != null)
                RemainAttackCount = Desc.Life.AttackBased.Count;

            if (Desc.Life.DefenceBased != null)
                RemainDefenceCount = Desc.Life.DefenceBased.Count;
        }
        RemainAbsorb = GetAbsorbAmount();

        if ((Desc.Stats != null) && (Desc.Stats.Count > 0))
        {
            for (int i = 0; i < Desc.Stats.Count; ++i)
                master.Stat.Refresh(Desc.Stats[i].StatName);
        }

        Expired = false;
    }

    /// <summary>
    /// The local expired holds true while the buff may stay; each configured condition ANDs in its
    /// own test and the method returns the negation, so any one exhausted counter ends the buff.
    /// Example: with 2 s left but RemainAttackCount 0, the attack test fails and the method returns
    /// true. With RemoveWhenCasterDies, a Dead or Corpse caster ends it too; an Infinite time life
    /// is not tested.
    /// </summary>
    public bool IsExpired()
    {
        bool expired = true;

        if (Expired)
            return true;

        if (Desc.Life != null)
        {
            if (Desc.Life.RemoveWhenCasterDies)
            {
                if (Caster.sm.IsStateOf(BattleCharacterSM.State.Dead) || Caster.sm.IsStateOf(BattleCharacterSM.State.Corpse))
                    expired = false;
            }

            if ((Desc.Life.TimeBased != null) && !Desc.Life.TimeBased.Infinite)
                expired &= (RemainTime > 0f);

            if (Desc.Life.AttackBased != null)
                expired &= (RemainAttackCount > 0);

            if (Desc.Life.DefenceBased != null)
                expired &= (RemainDefenceCount > 0);
        }

        if (Desc.Absorb != null)
            expired &= (RemainAbsorb > 0f);

        return !expired;
    }
    public void MakeExpired()
    {
        Expired = true;
    }

    /// <summary>
    /// Stat modifiers are added only while below MaxStack. Example with MaxStack 3: the fourth call
    /// adds none and Stack stays 3, but the hit effect, indicators and buff icon still run on every
    /// call.
    /// </summary>
    public void OnAdd(BattleCharacter master)
    {

        if (Stack < Desc.MaxStack)
        {
            if (Desc.Stats != null && Desc.Stats.Count > 0)
            {
                Desc.Stats.ForEach(data =>
                {
                    master.Stat.AddModifier(data);
                });
            }
        }

        Stack = Mathf.Min(Desc.MaxStack, Stack + 1);

        AddHitEffect(master);

        Desc.Indicators.ForEach(desc => { MonoSingletonBreakable<BattleManager>.GetInstance.SelectedUI.OnBuff(master, desc); });

        MonoSingletonBreakable<BattleManager>.GetInstance.SelectedUI.AddBuffIcon(master, Caster, Skill.Data.SkillType);
    }

    /// <summary>
    /// Removes the buff icon and strips Stack copies of each stat modifier to mirror OnAdd. It then
    /// destroys all owned effects and starts an empty list.
    /// </summary>
    public void OnRemove(BattleCharacter master)
    {
        MonoSingletonBreakable<BattleManager>.GetInstance.SelectedUI.RemoveBuffIcon(master, Caster, Skill.Data.SkillType);

        if (Desc.Stats != null && Desc.Stats.Count > 0)
        {
            // Every stacked copy of the modifiers is removed at once, and Stack drops to zero.
            for (int i = 0; i < Stack; ++i)
            {
                Desc.Stats.ForEach(data =>
                {
                    master.Stat.RemoveModifier(data);
                });
            }
        }

        Stack = 0;
        if (Stack == 0)
        {
            FxInsts.ForEach(fx => { MonoSingleton<BattlePool>.GetInstance.DestroyCharacterFx(fx); });
            FxInsts = new List<CharacterFxInst>();
        }
    }

    /// <summary>
    /// True while another OnStacked call would still add modifiers.
    /// </summary>
    public bool IsStackable()
    {
        return Stack < Desc.MaxStack;
    }

    /// <summary>
    /// With ResetWhenStacked the counters and shield refill before the new stack is added;
    /// otherwise the existing lifetime continues.
    /// </summary>
    public void OnStacked(BattleCharacter master)
    {
        if (Desc.ResetWhenStacked)
            Reset(master);

        OnAdd(master);
    }

    /// <summary>
    /// UnityEngine.Random.Range with floats includes both ends, so a chance of 1 or more always
    /// passes and a chance below 0 never does.
    /// </summary>
    public static bool RollDice(float chance)
    {
        float dice = UnityEngine.Random.Range(0f, 1f);

        return dice <= chance;
    }

    /// <summary>
    /// Applies the buff's effects once: stacked periodic damage, forced movement, and re-applying
    /// immunity and status flags. Update calls it either once per interval or every frame.
    /// </summary>
    void BuffUpdate(BattleCharacter master, float deltaTime)
    {
        if (Damage != null)
        {
            // The damage data is combined with Stack through its * operator, so the tick follows
            // the current stack count.
            master.Damage(Caster, Damage * Stack, false, false, master.transform.position, Skill, false, true);
        }

        if (Desc.ForceMove != null)
        {
            Vector3 normalized = Vector3.right;
            switch (Desc.ForceMove.Origin)
            {
                case BattleBulletHitBuffForceMoveData.ForceMoveOrigin.Caster:
                    // Only the x axis counts: the push points from the caster, or the captured hit
                    // point, toward the master, driving it away, and Inverse flips it toward the
                    // origin. At equal x the normalized zero vector leaves the target still.
                    Vector3 casterToMaster = new Vector3(Caster.transform.position.x, 0f, 0f) - new Vector3(master.transform.position.x, 0f, 0f);
                    normalized = (-casterToMaster).normalized;
                    break;
                case BattleBulletHitBuffForceMoveData.ForceMoveOrigin.Hit:
                    Vector3 hitToMaster = new Vector3(HitTransform.x, 0f, 0f) - new Vector3(master.transform.position.x, 0f, 0f);
                    normalized = (-hitToMaster).normalized;
                    break;
                default:
                    Debug.Break();
                    break;
            }

            if (Desc.ForceMove.Dir == BattleBulletHitBuffForceMoveData.ForceMoveDir.Inverse)
                normalized = -normalized;

            // Moving Force / Duration per second spreads the full Force over the time life; this
            // needs Life.TimeBased, which Update checks before calling here. Example: Force 6 and
            // Duration 2 with a 0.5 s tick move 1.5.
            master.transform.position += normalized * Desc.ForceMove.Force / Desc.Life.TimeBased.Duration * deltaTime;

            float fScreenPos = UnityEngine.Camera.main.transform.position.x;
            // Clamps x to within 45% of the screen width in pixels on either side of the camera's
            // x. Example: a camera at 0 and a 1000-pixel screen allow -450 to 450.
            float fMargin = UnityEngine.Screen.width * 0.45f;

            float fXPos = Mathf.Clamp(master.transform.position.x, fScreenPos - fMargin, fScreenPos + fMargin);
            master.transform.position = new Vector3(fXPos, master.transform.position.y, master.transform.position.z);
        }

        if (Desc.StatusFlagImmune != null)
        {
            master.StatusFlagImmune.Apply(Desc.StatusFlagImmune);
        }

        if (Desc.StatusFlag != null)
        {
            master.StatusFlag.Apply(Desc.StatusFlag);
        }
    }

    /// <summary>
    /// With a positive Interval, effects fire once per interval while the buff is not expired, and
    /// RemainTime drops a whole interval per tick. Example: Duration 3 and Interval 1 tick at the
    /// first Update and then about every second, and after the third tick RemainTime is 0 and the
    /// buff expires. Without an interval, the counter and effects advance every frame by deltaTime.
    /// </summary>
    public void Update(BattleCharacter master, float deltaTime)
    {
        if (Desc.Life != null && Desc.Life.TimeBased != null)
        {
            if (Desc.Life.TimeBased.Interval > 0f)
            {
                if (!IsExpired())
                {
                    NextCheck -= deltaTime;
                    if (NextCheck <= 0f)
                    {
                        // The knockback step inside uses the full interval, since a tick covers it.
                        BuffUpdate(master, Desc.Life.TimeBased.Interval);
                        NextCheck = Desc.Life.TimeBased.Interval;

                        if (!Desc.Life.TimeBased.Infinite)
                            RemainTime -= Desc.Life.TimeBased.Interval;
                    }
                }	
            }
            else
            {
                if (!Desc.Life.TimeBased.Infinite)
                    RemainTime -= deltaTime;

                BuffUpdate(master, deltaTime);
            }
        }

        // The visual change is reapplied on every call, whatever the life type.
        if (Desc.VisualChange != null)
        {
            master.cv.VisualChange.Apply(Desc.VisualChange);
        }
    }

    /// <summary>
    /// Counts an attack only while the owner is in the Attack state. The on-attack effect then
    /// rolls Desc.Chance and, when onAttack.StatusFlag is given, requires the defender's flags to
    /// overlap it. It hits the owner itself unless Target is Defender.
    /// </summary>
    public void OnAttack(BattleCharacter master, BattleCharacter defender, ref BattleDamageResult result)
    {
        if (master.sm.IsStateOf(BattleCharacterSM.State.Attack))
        {
            if (Desc.Life != null && Desc.Life.AttackBased != null)
                --RemainAttackCount;
        }

        if (Desc.onAttack != null && RollDice(Desc.Chance))
        {
            if ((Desc.onAttack.StatusFlag == null) || defender.StatusFlag.Overlap(Desc.onAttack.StatusFlag))
            {
                if (onAttackDamage != null)
                {
                    BattleCharacter target = master;
                    if (Desc.onAttack.Target == BattleBulletHitBuffScopeData.DamageTarget.Defender)
                        target = defender;

                    target.Damage(master, onAttackDamage, false, true, target.transform.position, null, false, false);
                }
            }
        }
    }

    /// <summary>
    /// Defence-based lives count every hit, or only critical hits when WithCritical is set. An
    /// Evaded action wipes the damage and returns before any shield runs.
    /// </summary>
    public void OnDefence(BattleCharacter master, BattleCharacter attacker, ref BattleDamageResult result)
    {
        if (Desc.Life != null && Desc.Life.DefenceBased != null)
        {
            if (!Desc.Life.DefenceBased.WithCritical ||
                (Desc.Life.DefenceBased.WithCritical && result.IsCritical))
            {
                --RemainDefenceCount;

                if (Desc.Life.DefenceBased.Action.Evaded)
                {
                    result.Damage = 0f;
                    result.IsCritical = false;
                    result.IsEvaded = true;
                    return;
                }
            }
        }

        if (Desc.Absorb != null)
        {
            // Kind and HitType are compared as bit masks, so a shield catches any hit type that
            // shares a bit with its Kind.
            if (((int)Desc.Absorb.Kind & (int)result.HitType) > 0)
            {
                result.IsAbsorb = true;
                if (Desc.Absorb.Type == BattleBulletHitBuffAbsorbDataDef.AbsorbType.Absolute)
                {
                    // An Absolute shield takes at most its remaining pool. For example, 30 left
                    // against a 50 hit absorbs 30 and lets 20 through, and the pool reaches 0,
                    // which expires the buff.
                    result.Absorb = Mathf.Min(RemainAbsorb, result.Damage);
                    RemainAbsorb -= result.Absorb;
                    result.TotalAbsorb = master.Buffs.GetTotalAbsorbAmount();
                }
                else if (Desc.Absorb.Type == BattleBulletHitBuffAbsorbDataDef.AbsorbType.Ratio)
                {
                    // RemainAbsorb is not reduced here; as a fraction, 0.25 against a 40 hit
                    // absorbs 10 and lets 30 through.
                    result.Absorb = result.Damage * RemainAbsorb;
                }

                result.Damage -= result.Absorb;
            }
        }
    }

    BattleBulletHitDamageData onAttackDamage;

    /// <summary>
    /// Bitmask of BattleCharacterBuffAffiliation values, set by the constructor.
    /// </summary>
    public int Affiliation;

    public void OnGUI()
    {
        GUIStyle label = GUI.skin.GetStyle("Label");

        StringBuilder sb = new StringBuilder();
        sb.AppendFormat("{0}", Desc.Name);
        if (Desc.Absorb != null)
        {
            if (Desc.Absorb.Type == BattleBulletHitBuffAbsorbDataDef.AbsorbType.Absolute)
                sb.AppendFormat(" {0}", RemainAbsorb);
            else if (Desc.Absorb.Type == BattleBulletHitBuffAbsorbDataDef.AbsorbType.Ratio)
                sb.AppendFormat(" {0}%", RemainAbsorb * 100f);
        }

        GUILayout.Label(sb.ToString(), label);
    }

    /// <summary>
    /// Shield pool computed by the Absorb section against the caster, or 0 for buffs without one.
    /// </summary>
    public float GetAbsorbAmount()
    {
        if(Desc.Absorb != null)
            return Desc.Absorb.GetAbsorbAmount(Caster);

        return 0f;
    }

    /// <summary>
    /// Matches when the condition names this buff or shares any affiliation bit. Example:
    /// WithAffiliation Dot|Shield (18) against a Shield-only buff (16) gives 16, which is a match.
    /// </summary>
    public bool Overlap(BattleCharacterSkillTriggerConditionBuff condition)
    {
        return (condition.WithName == Name) || ((Affiliation & (int)condition.WithAffiliation) > 0);
    }
}
