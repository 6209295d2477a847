/*
 * Turns skill definitions into per-level runtime data. CreateInst picks the hero's level for the
 * skill's type, then each Def's Create(level) evaluates its DesignFactorItem lists for that level
 * and copies the rest. Optional parts such as the trigger condition, the cooldown action and the
 * timer are null-checked and stay null when absent. The result is a BattleCharacterSkillInst
 * holding the level, the data and the owner, with its tick at zero and its usable count copied
 * from the data.
 */
using System;
using System.Collections.Generic;

public class BattleCharacterSkillDefs
{
    public List<BattleCharacterSkillDef> Skills { get; set; }
}

public class BattleCharacterSkillDef
{
    public string Name { get; set; }
    public BattleCharacterSM.State SkillType { get; set; }
    /// <summary>
    /// Per-level values; Eval(level) turns them into the number used at that level.
    /// </summary>
    public List<DesignFactorItem> UsableCount { get; set; }
    public BattleCharacterSkillTriggerDef Trigger { get; set; }

    /// <summary>
    /// Maps the skill type to a slot in the hero's skill levels: UltimateSkill uses slot 0 and
    /// AutoSkill1 to AutoSkill3 use slots 1 to 3; any other type logs an error and gets level 1.
    /// </summary>
    public int GetLevelFromSelection(TELRIVIO.CommonHeroInfo heroInfo)
    {
        switch (SkillType)
        {
            case BattleCharacterSM.State.UltimateSkill:
                return heroInfo.baseHeroInfo.skill[0];
            case BattleCharacterSM.State.AutoSkill1:
                return heroInfo.baseHeroInfo.skill[1];
            case BattleCharacterSM.State.AutoSkill2:
                return heroInfo.baseHeroInfo.skill[2];
            case BattleCharacterSM.State.AutoSkill3:
                return heroInfo.baseHeroInfo.skill[3];
            default:
                UnityEngine.Debug.LogErrorFormat("Invalid Skill Type {0} {1}", Name, SkillType);
                return 1;
        }
    }
    
    public BattleCharacterSkillInst CreateInst(BattleCharacter owner, TELRIVIO.CommonHeroInfo heroInfo)
    {
        int level = GetLevelFromSelection(heroInfo);
        // UsableCount is floored, e.g. an evaluated 2.7 gives 2 uses.
        var data = new BattleCharacterSkillData()
        {
            Name = Name,
            SkillType = SkillType,
            UsableCount = UnityEngine.Mathf.FloorToInt(UsableCount.Eval(level)),
            Trigger = Trigger.Create(level),
        };
        // A new data object is built on each call, and the instance holds it through its Data
        // reference.
        return data.CreateInst(owner, level);
    }
}

public class BattleCharacterSkillData
{
    public string Name { get; set; }
    public BattleCharacterSM.State SkillType { get; set; }
    public int UsableCount { get; set; }
    public BattleCharacterSkillTrigger Trigger { get; set; }

    /// <summary>
    /// Each new instance starts with a zeroed timer and the data's full usable count.
    /// </summary>
    public BattleCharacterSkillInst CreateInst(BattleCharacter owner, int level)
    {
        var ret = new BattleCharacterSkillInst()
        {
            Level = level,
            Data = this,
            Owner = owner,
            TimerTick = 0f,
            UsableCount = UsableCount,
        };
        return ret;
    }
    
    /// <summary>
    /// States other than the four skill types map to Invalid.
    /// </summary>
    public IOSkillInfo.SkillType ConvertToIOSkillType()
    {
        switch (SkillType)
        {
            case BattleCharacterSM.State.AutoSkill1:
                return IOSkillInfo.SkillType.Auto_Skill1;
            case BattleCharacterSM.State.AutoSkill2:
                return IOSkillInfo.SkillType.Auto_Skill2;
            case BattleCharacterSM.State.AutoSkill3:
                return IOSkillInfo.SkillType.Auto_Skill3;
            case BattleCharacterSM.State.UltimateSkill:
                return IOSkillInfo.SkillType.Ultimate_Skill;
            default:
                break;
        }
        return IOSkillInfo.SkillType.Invalid;
    }
}

public class BattleCharacterSkillTriggerDef
{
    public BattleCharacterSkillTriggerActionDef Action { get; set; }
    public BattleCharacterSkillTriggerConditionDef Condition { get; set; }

    /// <summary>
    /// Action is required and Condition optional; a null Condition makes AutoTrigger false.
    /// </summary>
    public BattleCharacterSkillTrigger Create(int level)
    {
        return new BattleCharacterSkillTrigger()
        {
            Action = Action.Create(level),
            Condition = Condition != null ? Condition.Create(level) : null,
        };
    }
}

public class BattleCharacterSkillTrigger
{
    public BattleCharacterSkillTriggerAction Action { get; set; }
    public BattleCharacterSkillTriggerCondition Condition { get; set; }

    /// <summary>
    /// True exactly when a Condition was defined.
    /// </summary>
    public bool AutoTrigger { get { return Condition != null; } }
}

public class BattleCharacterSkillTriggerActionDef
{
    public BattleCharacterSkillTriggerActionStateChange StateChange { get; set; }
    public List<BattleCharacterEventData> CreateBullet { get; set; }
    public BattleCharacterSkillTriggerActionSkillCooldownDef SkillCooldown { get; set; }

    /// <summary>
    /// StateChange and CreateBullet are handed over as the same objects, not copies; only
    /// SkillCooldown is rebuilt for the level.
    /// </summary>
    public BattleCharacterSkillTriggerAction Create(int level)
    {
        return new BattleCharacterSkillTriggerAction()
        {
            StateChange = StateChange,
            CreateBullet = CreateBullet,
            SkillCooldown = SkillCooldown != null ? SkillCooldown.Create(level) : null, 
        };
    }
}

public class BattleCharacterSkillTriggerAction
{
    public BattleCharacterSkillTriggerActionStateChange StateChange { get; set; }
    public List<BattleCharacterEventData> CreateBullet { get; set; }
    public BattleCharacterSkillTriggerActionSkillCooldown SkillCooldown { get; set; }
}

public class BattleCharacterSkillTriggerActionStateChange
{
    public BattleCharacterSM.State To { get; set; }
}

public class BattleCharacterSkillTriggerActionSkillCooldown
{
    public List<BattleCharacterSM.State> Target { get; set; }
    public BattleCharacterSkillTriggerActionSkillCooldownDef.CooldownType Type;
    public float Value { get; set; }
    public BattleIndicatorDescription Description;

    /// <summary>
    /// Picks an indicator text key by the sign of Value: positive and negative values get different
    /// keys, and zero leaves Description unset.
    /// </summary>
    public void CreateDescription()
    {
        if (Value > 0f)
        {
            Description = new BattleIndicatorDescription()
            {
                Desc = "Battle_Buff_Cooltime_Decrease",
            };
        }
        else if (Value < 0f)
        {
            Description = new BattleIndicatorDescription()
            {
                Desc = "Battle_Buff_Cooltime_Increase",
            };
        }
    }
}

public class BattleCharacterSkillTriggerActionSkillCooldownDef
{
    public enum CooldownType
    {
        Ratio,
        Tick,
    }

    public List<BattleCharacterSM.State> Target { get; set; }
    public CooldownType Type;
    /// <summary>
    /// Evaluated to a single float per level in Create.
    /// </summary>
    public List<DesignFactorItem> Value { get; set; }

    public BattleCharacterSkillTriggerActionSkillCooldown Create(int level)
    {
        var ret = new BattleCharacterSkillTriggerActionSkillCooldown()
        {
            Target = Target,
            Type = Type,
            Value = Value.Eval(level),
        };
        // Called after Value is evaluated, since the description depends on its sign.
        ret.CreateDescription();
        return ret;
    }
}

public class BattleCharacterSkillTriggerConditionDef
{
    public List<DesignFactorItem> Chance { get; set; }
    public BattleCharacterSkillTriggerConditionOnTimerDef onTimer { get; set; }
    public BattleCharacterSkillTriggerScope Self { get; set; }
    public BattleCharacterSkillTriggerScope Ally { get; set; }
    public BattleCharacterSkillTriggerScope Enemy { get; set; }
    public bool onEnter { get; set; }

    /// <summary>
    /// Chance is evaluated for the level; the scopes and onEnter are copied as they are.
    /// </summary>
    public BattleCharacterSkillTriggerCondition Create(int level)
    {
        return new BattleCharacterSkillTriggerCondition()
        {
            Chance = Chance.Eval(level),
            onTimer = onTimer != null ? onTimer.Create(level) : null,
            Self = Self,
            Ally = Ally,
            Enemy = Enemy,
            onEnter = onEnter,
        };
    }
}

public class BattleCharacterSkillTriggerCondition
{
    public float Chance { get; set; }
    public BattleCharacterSkillTriggerConditionOnTimer onTimer { get; set; }
    public BattleCharacterSkillTriggerScope Self { get; set; }
    public BattleCharacterSkillTriggerScope Ally { get; set; }
    public BattleCharacterSkillTriggerScope Enemy { get; set; }
    public bool onEnter { get; set; }
    /// <summary>
    /// True when no Self, Ally or Enemy scope is set and onEnter is false, leaving onTimer and
    /// Chance as the only condition data.
    /// </summary>
    public bool OnlyTimer
    {
        get
        {
            return Self == null && Ally == null && Enemy == null && !onEnter;
        }
    }
}
