using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Whether a skill can be cast now.
/// </summary>
public enum IsSkillCastableResult
{
    Enable,
    Disable,
}

/// <summary>
/// The skills of one character and their triggers. The onTimer of a skill is its charge: a ticking
/// timer fills with battle time, the others with mana (damage results with GenMana, given or taken)
/// and with cooldown actions. A charged timer-only skill casts itself; a skill with Self, Ally or
/// Enemy conditions casts when such an event happens while it is charged. The ultimate never fires
/// from events: once charged it waits for the player's tap, or casts itself when the team casts
/// ultimates automatically. onEnter skills fire once per wave entrance.
/// </summary>
public class BattleCharacterSkillCollection
{
    BattleCharacter Owner;

    public List<BattleCharacterSkillInst> Items = new List<BattleCharacterSkillInst>();

    /// <summary>
    /// Between OnEnter and OnLeave: the wave entrance, before the battle starts.
    /// </summary>
    bool Entering;

    /// <summary>
    /// Mana one damage result with GenMana gives to a timer that does not tick by itself.
    /// </summary>
    const float ManaPerHit = 1f;

    public BattleCharacterSkillCollection(BattleCharacter owner)
    {
        Owner = owner;
    }

    public void Add(BattleCharacterSkillInst inst)
    {
        Items.Add(inst);
    }

    static BattleCharacterSkillTriggerConditionOnTimer TimerOf(BattleCharacterSkillInst skill)
    {
        var cond = skill.Data.Trigger != null ? skill.Data.Trigger.Condition : null;
        return cond != null ? cond.onTimer : null;
    }

    static bool IsCharged(BattleCharacterSkillInst skill)
    {
        var timer = TimerOf(skill);
        return timer == null || skill.TimerTick >= timer.Length;
    }

    static bool IsUltimate(BattleCharacterSkillInst skill)
    {
        return skill.Data.SkillType == BattleCharacterSM.State.UltimateSkill;
    }

    public IsSkillCastableResult IsSkillCastable(BattleCharacterSkillInst skill)
    {
        if (skill == null || skill.Data == null || skill.Data.Trigger == null || skill.Data.Trigger.Action == null || Owner.sm == null)
        {
            return IsSkillCastableResult.Disable;
        }

        if (Owner.sm.IsStateOf(BattleCharacterSM.State.Dead) || Owner.sm.IsStateOf(BattleCharacterSM.State.Corpse))
        {
            return IsSkillCastableResult.Disable;
        }

        if (!Owner.BattleStarted && !Entering)
        {
            return IsSkillCastableResult.Disable;
        }

        var flag = Owner.StatusFlag;
        if (flag.Stun || flag.Freeze || flag.Paralyze || flag.Silence
            || Owner.sm.IsStateOf(BattleCharacterSM.State.Stun) || Owner.sm.IsStateOf(BattleCharacterSM.State.Stiff))
        {
            return IsSkillCastableResult.Disable;
        }

        // A skill that plays a state of its own does not cut into another skill's state.
        if (skill.Data.Trigger.Action.StateChange != null
            && (Owner.sm.IsStateOf(BattleCharacterSM.State.UltimateSkill)
                || Owner.sm.IsStateOf(BattleCharacterSM.State.AutoSkill1)
                || Owner.sm.IsStateOf(BattleCharacterSM.State.AutoSkill2)
                || Owner.sm.IsStateOf(BattleCharacterSM.State.AutoSkill3)))
        {
            return IsSkillCastableResult.Disable;
        }

        if (!skill.CheckUsableCount())
        {
            return IsSkillCastableResult.Disable;
        }

        if (!IsCharged(skill))
        {
            return IsSkillCastableResult.Disable;
        }

        return IsSkillCastableResult.Enable;
    }

    /// <summary>
    /// Casts at once, without the checks (the ultimate button checks IsSkillCastable first): one use
    /// is spent and the charge starts again.
    /// </summary>
    public void Cast(BattleCharacterSkillInst skill)
    {
        if (skill == null)
        {
            return;
        }

        skill.UseCount();

        if (TimerOf(skill) != null)
        {
            skill.ResetTimer();
        }

        Owner.CastSkill(skill);
    }

    /// <summary>
    /// An event trigger: fires when castable and the Chance roll passes.
    /// </summary>
    void Trigger(BattleCharacterSkillInst skill)
    {
        if (IsUltimate(skill))
        {
            return;
        }

        if (IsSkillCastable(skill) != IsSkillCastableResult.Enable)
        {
            return;
        }

        if (skill.RollDice())
        {
            Cast(skill);
        }
    }

    /// <summary>
    /// Ticking timers advance with the character's time; then charged ultimates (when automatic)
    /// and charged timer-only skills cast. A timer-only skill whose Chance roll fails loses its
    /// charge. A frozen character (no time) neither charges nor casts.
    /// </summary>
    public void Update(float delta)
    {
        if (delta <= 0f)
        {
            return;
        }

        for (int i = 0; i < Items.Count; ++i)
        {
            var timer = TimerOf(Items[i]);
            if (timer != null && timer.Tick)
            {
                Items[i].AdvanceTimer(delta, false);
            }
        }

        if (!Owner.BattleStarted)
        {
            return;
        }

        for (int i = 0; i < Items.Count; ++i)
        {
            var skill = Items[i];
            var timer = TimerOf(skill);
            if (timer == null || !IsCharged(skill))
            {
                continue;
            }

            if (IsUltimate(skill))
            {
                if (Owner.Team != null && Owner.Team.CastUltimateSkillAutomatically
                    && IsSkillCastable(skill) == IsSkillCastableResult.Enable)
                {
                    Cast(skill);
                }
            }
            else if (skill.Data.Trigger.Condition.OnlyTimer)
            {
                if (IsSkillCastable(skill) == IsSkillCastableResult.Enable)
                {
                    if (skill.RollDice())
                    {
                        Cast(skill);
                    }
                    else
                    {
                        skill.ResetTimer();
                    }
                }
            }
        }
    }

    /// <summary>
    /// The wave entrance: onEnter skills get their uses back and fire, each waiting for the state
    /// it plays to end.
    /// </summary>
    public IEnumerator OnEnter()
    {
        Entering = true;

        for (int i = 0; i < Items.Count; ++i)
        {
            if (Items[i].Data.Trigger != null && Items[i].Data.Trigger.Condition != null)
            {
                Items[i].ResetCount();
            }
        }

        for (int i = 0; i < Items.Count; ++i)
        {
            var skill = Items[i];
            var cond = skill.Data.Trigger != null ? skill.Data.Trigger.Condition : null;
            if (cond == null || !cond.onEnter || IsUltimate(skill))
            {
                continue;
            }

            if (IsSkillCastable(skill) != IsSkillCastableResult.Enable || !skill.RollDice())
            {
                continue;
            }

            Cast(skill);

            var stateChange = skill.Data.Trigger.Action.StateChange;
            if (stateChange != null)
            {
                while (Entering && Owner.sm.IsStateOf(stateChange.To))
                {
                    yield return null;
                }
            }
        }
    }

    public void OnLeave()
    {
        Entering = false;
    }

    /// <summary>
    /// The scope of the conditions that an event about the given character concerns.
    /// </summary>
    BattleCharacterSkillTriggerScope ScopeOf(BattleCharacterSkillInst skill, BattleCharacter subject)
    {
        var cond = skill.Data.Trigger != null ? skill.Data.Trigger.Condition : null;
        if (cond == null || subject == null)
        {
            return null;
        }

        if (subject == Owner)
        {
            return cond.Self;
        }

        if (subject.Team == Owner.Team)
        {
            return cond.Ally;
        }

        return cond.Enemy;
    }

    static bool HitMatches(BattleCharacterSkillTriggerConditionHit hit, BattleDamageResult result)
    {
        if (result.IsMissed || result.IsEvaded)
        {
            return false;
        }

        return result.IsCritical ? hit.WithCritical : hit.WithNormal;
    }

    /// <summary>
    /// Mana for the timers that do not tick by themselves.
    /// </summary>
    void GainMana()
    {
        for (int i = 0; i < Items.Count; ++i)
        {
            var timer = TimerOf(Items[i]);
            if (timer != null && !timer.Tick)
            {
                Items[i].AdvanceTimer(ManaPerHit, false);
            }
        }
    }

    public void OnAttack(BattleCharacter attacker, BattleDamageResult result)
    {
        if (attacker == Owner && result.GenMana)
        {
            GainMana();
        }

        for (int i = 0; i < Items.Count; ++i)
        {
            var scope = ScopeOf(Items[i], attacker);
            if (scope != null && scope.onAttack != null && HitMatches(scope.onAttack, result))
            {
                Trigger(Items[i]);
            }
        }
    }

    public void OnDefence(BattleCharacter defender, BattleDamageResult result)
    {
        if (defender == Owner && result.GenMana)
        {
            GainMana();
        }

        for (int i = 0; i < Items.Count; ++i)
        {
            var scope = ScopeOf(Items[i], defender);
            if (scope != null && scope.onHit != null && HitMatches(scope.onHit, result))
            {
                Trigger(Items[i]);
            }
        }
    }

    public void OnBuff(BattleCharacter target, BattleCharacterBuffInst buff)
    {
        for (int i = 0; i < Items.Count; ++i)
        {
            var scope = ScopeOf(Items[i], target);
            if (scope != null && scope.onBuff != null && buff.Overlap(scope.onBuff))
            {
                Trigger(Items[i]);
            }
        }
    }

    public void OnUltimate(BattleCharacter caster)
    {
        for (int i = 0; i < Items.Count; ++i)
        {
            var scope = ScopeOf(Items[i], caster);
            if (scope != null && scope.onUltimate)
            {
                Trigger(Items[i]);
            }
        }
    }

    public void OnDead(BattleCharacter dead)
    {
        for (int i = 0; i < Items.Count; ++i)
        {
            var scope = ScopeOf(Items[i], dead);
            if (scope != null && scope.onDie)
            {
                Trigger(Items[i]);
            }
        }
    }

    /// <summary>
    /// Fires the onHP conditions while the character's HP ratio is under their limit.
    /// </summary>
    public void OnHpChange(BattleCharacter target)
    {
        if (target == null || target.Stat == null)
        {
            return;
        }

        float ratio = target.Stat.Hp.Value() / target.Stat.MaxHp.Value();
        for (int i = 0; i < Items.Count; ++i)
        {
            var scope = ScopeOf(Items[i], target);
            if (scope != null && scope.onHP != null && ratio < scope.onHP.Under)
            {
                Trigger(Items[i]);
            }
        }
    }

    /// <summary>
    /// Told each step the owner approaches or attacks its target: fires the onRange conditions
    /// (of the owner's own scope or the enemy's) while the distance is under their limit.
    /// </summary>
    public void OnRange(BattleCharacter target, float distance)
    {
        for (int i = 0; i < Items.Count; ++i)
        {
            var cond = Items[i].Data.Trigger != null ? Items[i].Data.Trigger.Condition : null;
            if (cond == null)
            {
                continue;
            }

            var range = cond.Self != null ? cond.Self.onRange : null;
            if (range == null && cond.Enemy != null)
            {
                range = cond.Enemy.onRange;
            }

            if (range != null && distance < range.Under)
            {
                Trigger(Items[i]);
            }
        }
    }

    /// <summary>
    /// The trigger data has no kill condition: a kill reaches the triggers as a death, through
    /// OnDead when the defender falls.
    /// </summary>
    public void OnKill(BattleCharacter defender)
    {
    }

    /// <summary>
    /// Moves the charge of the targeted skills: Ratio by a share of the timer length, Tick by an
    /// amount; a positive value fills, a negative one drains (not below empty). The change is
    /// shown over the character.
    /// </summary>
    public void ApplyCooldownData(BattleCharacterSkillTriggerActionSkillCooldown cooldown)
    {
        if (cooldown == null || cooldown.Target == null)
        {
            return;
        }

        bool applied = false;
        for (int i = 0; i < Items.Count; ++i)
        {
            var skill = Items[i];
            if (TimerOf(skill) == null || !cooldown.Target.Contains(skill.Data.SkillType))
            {
                continue;
            }

            switch (cooldown.Type)
            {
            case BattleCharacterSkillTriggerActionSkillCooldownDef.CooldownType.Ratio:
                skill.AdvanceTimerRate(cooldown.Value, false);
                break;
            case BattleCharacterSkillTriggerActionSkillCooldownDef.CooldownType.Tick:
                skill.AdvanceTimer(cooldown.Value, false);
                break;
            }

            skill.TimerTick = Mathf.Max(0f, skill.TimerTick);
            applied = true;
        }

        if (applied && cooldown.Description != BattleIndicatorDescription.Empty
            && BattleManager.HasInstance && BattleManager.GetInstance.SelectedUI != null)
        {
            BattleManager.GetInstance.SelectedUI.OnBuff(Owner, cooldown.Description);
        }
    }
}
