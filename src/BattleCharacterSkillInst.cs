/*
 * Holds skill trigger condition data and the per-battle state of one skill: its level, definition,
 * owner, a timer and a remaining-use count. Timer triggers read their length from the skill data's
 * onTimer condition, which the Def class builds by evaluating a level-scaled length. Callers
 * advance or reset the timer, check and consume uses, and roll the trigger chance against the
 * data's Chance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BattleCharacterSkillTriggerScope
{
    public BattleCharacterSkillTriggerConditionHit onAttack
    {
        get;
        set;
    }

    public BattleCharacterSkillTriggerConditionHit onHit
    {
        get;
        set;
    }

    public bool onUltimate
    {
        get;
        set;
    }

    public bool onDie
    {
        get;
        set;
    }

    public BattleCharacterSkillTriggerConditionOnHP onHP
    {
        get;
        set;
    }

    public BattleCharacterSkillTriggerConditionOnRange onRange
    {
        get;
        set;
    }

    public BattleCharacterSkillTriggerConditionBuff onBuff
    {
        get;
        set;
    }
}

public class BattleCharacterSkillTriggerConditionBuff
{
    public BattleCharacterBuffInst.BattleCharacterBuffAffiliation WithAffiliation
    {
        get;
        set;
    }

    public string WithName
    {
        get;
        set;
    }
}

public class BattleCharacterSkillTriggerConditionHit
{
    public bool WithCritical
    {
        get;
        set;
    }

    public bool WithNormal
    {
        get;
        set;
    }
}

public class BattleCharacterSkillTriggerConditionOnTimerDef
{
    public bool Tick
    {
        get;
        set;
    }

    public List<DesignFactorItem> Length
    {
        get;
        set;
    }

    /// <summary>
    /// Evaluates the level-scaled Length list at the given level, so the resulting condition holds
    /// a single float length.
    /// </summary>
    public BattleCharacterSkillTriggerConditionOnTimer Create(int level)
    {
        return new BattleCharacterSkillTriggerConditionOnTimer
        {
            Tick = Tick,
            Length = Length.Eval(level)
        };
    }
}

public class BattleCharacterSkillTriggerConditionOnTimer
{
    public bool Tick
    {
        get;
        set;
    }

    public float Length
    {
        get;
        set;
    }
}

public class BattleCharacterSkillTriggerConditionOnHP
{
    public float Under
    {
        get;
        set;
    }
}

public class BattleCharacterSkillTriggerConditionOnRange
{
    public float Under
    {
        get;
        set;
    }
}

public class BattleCharacterSkillInst
{
    public int Level
    {
        get;
        set;
    }
    public BattleCharacterSkillData Data
    {
        get;
        set;
    }
    public BattleCharacter Owner
    {
        get;
        set;
    }

    public float TimerTick
    {
        get;
        set;
    }

    public int UsableCount
    {
        get;
        set;
    }

    public void ResetTimer()
    {
        TimerTick = 0f;
    }

    /// <summary>
    /// Adds a raw amount of time. Unless allowOver is set, the timer is capped at the onTimer
    /// length, so a tick of 9 plus an advance of 3 on a length of 10 leaves 10.
    /// </summary>
    public void AdvanceTimer(float adv, bool allowOver)
    {
        BattleCharacterSkillTriggerConditionOnTimer onTimer = Data.Trigger.Condition.onTimer;
        TimerTick += adv;
        if (!allowOver)
        {
            TimerTick = Mathf.Min(TimerTick, onTimer.Length);
        }
    }

    /// <summary>
    /// Advances by a fraction of the timer length: a rate of 0.25 on a length of 8 adds 2, with the
    /// same cap as AdvanceTimer.
    /// </summary>
    public void AdvanceTimerRate(float advRate, bool allowOver)
    {
        BattleCharacterSkillTriggerConditionOnTimer onTimer = Data.Trigger.Condition.onTimer;
        TimerTick += advRate * onTimer.Length;
        if (!allowOver)
        {
            TimerTick = Mathf.Min(TimerTick, onTimer.Length);
        }
    }

    /// <summary>
    /// Refills uses from the skill data only when a trigger exists and its condition has onEnter
    /// set; otherwise the count is left unchanged.
    /// </summary>
    public void ResetCount()
    {
        if (Data.Trigger != null && Data.Trigger.Condition.onEnter)
        {
            UsableCount = Data.UsableCount;
        }
    }

    /// <summary>
    /// A count of -1 is treated as always usable, and UseCount never decrements it.
    /// </summary>
    public bool CheckUsableCount()
    {
        return UsableCount == -1 || UsableCount > 0;
    }

    /// <summary>
    /// A non-positive Chance never fires. Otherwise a uniform draw in 0..1 succeeds when it is at
    /// most Chance, so 0.3 succeeds about 30% of the time.
    /// </summary>
    public bool RollDice()
    {
        float chance = Data.Trigger.Condition.Chance;
        if (chance <= 0f)
        {
            return false;
        }
        float num = UnityEngine.Random.Range(0f, 1f);
        return num >= 0f && num <= chance;
    }

    /// <summary>
    /// Finite counts stop at 0 instead of going negative.
    /// </summary>
    public void UseCount()
    {
        if (UsableCount == -1)
        {
            return;
        }
        UsableCount = Mathf.Max(0, UsableCount - 1);
    }
}
