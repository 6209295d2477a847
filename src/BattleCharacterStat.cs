/*
 * Builds and runs a battle character's stats: a base snapshot copied from hero info, per-stat
 * values that fold in modifiers, and a per-character instance that tracks Hp and stiffness and
 * computes damage. BattleCharacterStat copies the raw numbers into a string-keyed dictionary.
 * BattleCharacterStatInst wraps each number in a BattleCharacterStatValue, whose cached value is
 * recomputed whenever a modifier is added or removed or the base changes. A hit first goes through
 * CreateDamageResult, which rolls evasion, accuracy and critical hits and reduces damage by
 * defence scaled by the hero type matchup and the gap in level and gear. ApplyDamage then lowers
 * Hp and stiffness. Modifier defs are evaluated at a level into concrete modifiers, which also
 * yield a localization key for their indicator.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BattleCharacterStat
{
    public enum CharacterAttackType
    {
        Invalid,
        Physical,
        Magical
    }
    public enum CharacterElement
    {
        Invalid,
        Void,
        Water,
        Fire,
        Wind,
        Earth,
        Light,
        Magic
    }
    public enum CharacterScholarship
    {
        Invalid,
        None,
        Kingdom,
        AntiKingdom,
        Theologist,
        AntiTheologist
    }
    /// <summary>
    /// Keys set here become the stat names used by every lookup. The resist entries start at 0
    /// rather than coming from hero info.
    /// </summary>
    public Dictionary<string, float> Stats = new Dictionary<string, float>();
    public BattleCharacterStat.CharacterAttackType AttackType
    {
        get;
        set;
    }
    public BattleCharacterStat.CharacterElement Element
    {
        get;
        set;
    }
    public BattleCharacterStat.CharacterScholarship Scholarship
    {
        get;
        set;
    }

    /// <summary>
    /// Stores the hero's Hp under the key MaxHp, so the instance can later create a separate
    /// current Hp that starts at that value.
    /// </summary>
    public BattleCharacterStat(TELRIVIO.CommonHeroInfo heroInfo)
    {
        Stats["Attack"] = heroInfo.heroStats.Attack;
        Stats["AttackStiff"] = heroInfo.heroStats.AttackStiff;
        Stats["Defence"] = heroInfo.heroStats.Defence;
        Stats["MaxHp"] = heroInfo.heroStats.Hp;
        Stats["AttackRange"] = heroInfo.heroStats.AttackRange;
        Stats["AttackDelay"] = heroInfo.heroStats.AttackDelay;
        Stats["AttackSpeed"] = heroInfo.heroStats.AttackSpeed;
        Stats["MoveSpeed"] = heroInfo.heroStats.MoveSpeed;
        Stats["CriticalRate"] = heroInfo.heroStats.CriticalRate;
        Stats["ExtraCriticalDamage"] = heroInfo.heroStats.ExtraCriticalDamage;
        Stats["RoundRecovery"] = heroInfo.heroStats.RoundRecovery;
        Stats["RoundRecoveryMp"] = heroInfo.heroStats.RoundRecoveryMp;
        Stats["StiffMax"] = heroInfo.heroStats.StiffMax;
        Stats["StiffRecovery"] = heroInfo.heroStats.StiffRecovery;
        Stats["StiffReduce"] = heroInfo.heroStats.StiffReduce;
        Stats["StiffTime"] = heroInfo.heroStats.StiffTime;
        Stats["Accuracy"] = heroInfo.heroStats.Accuracy;
        Stats["Evasion"] = heroInfo.heroStats.Evasion;
        Stats["PenetrationRatio"] = heroInfo.heroStats.PenetrationRatio;
        Stats["PenetrationStatic"] = heroInfo.heroStats.PenetrationStatic;
        Stats["ResistKnockback"] = 0f;
        Stats["ResistSilence"] = 0f;
        Stats["ResistBlind"] = 0f;
        Stats["ResistChaos"] = 0f;
        Stats["ResistStun"] = 0f;
        Stats["ResistFreeze"] = 0f;
        Stats["ResistCharmed"] = 0f;
        Stats["ResistEther"] = 0f;
        Stats["ResistParalyze"] = 0f;
        AttackType = heroInfo.attackType;
        Element = heroInfo.element;
        Scholarship = heroInfo.scholarship;
    }
    /// <summary>
    /// Reads a base stat by name. Dictionary indexing throws KeyNotFoundException for a name the
    /// constructor did not set.
    /// </summary>
    public float this[string n]
    {
        get { return Stats[n]; }
    }
}

/// <summary>
/// A single stat whose base is InitValue and whose effective value is cached in AppliedValue. Every
/// mutator clears the cache and recomputes at once, so repeated Value() calls are cheap.
/// </summary>
public class BattleCharacterStatValue
{
    float InitValue;
    float? AppliedValue;
    BattleCharacter Master;
    List<BattleCharacterStatModifier> Modifiers = new List<BattleCharacterStatModifier>();

    public BattleCharacterStatValue(BattleCharacter master, float initValue)
    {
        Master = master;
        InitValue = initValue;
    }

    public float Value()
    {
        if (!AppliedValue.HasValue)
        {
            float valueAdd = 0f;
            float valueMul = 0f;
            float mulRate = 1f;
            for (int i = 0; i < Modifiers.Count; ++i)
            {
                mulRate = 1f;
                // A modifier with a count query is scaled by the number the query returns for the
                // master, so +5 with a count of 3 adds 15.
                if (!string.IsNullOrEmpty(Modifiers[i].CountQuery))
                {
                    mulRate = MonoSingletonBreakable<BattleTargetQueryDB>.GetInstance.Count(Master, Modifiers[i].CountQuery, Modifiers[i].CountQueryParam);
                }
                switch (Modifiers[i].OpType)
                {
                    case BattleCharacterStatModifierDef.OperatorType.Add:
                        valueAdd += Modifiers[i].Value * mulRate;
                        break;
                    case BattleCharacterStatModifierDef.OperatorType.Mult:
                        valueMul += Modifiers[i].Value * mulRate;
                        break;
                    default: break;
                }
            }
            // Adds are summed first, then all Mult values are summed into one rate: a base of 100
            // with Add 20 and Mults of 0.1 and 0.2 gives 120 * 1.3 = 156.
            AppliedValue = (InitValue + valueAdd) * (1f + valueMul);
            // Assign overrides the computed result after the add and multiply pass. With several
            // Assign modifiers, the last one in list order wins, and its count query is not
            // applied.
            for (int i = 0; i < Modifiers.Count; ++i)
            {
                if (Modifiers[i].OpType == BattleCharacterStatModifierDef.OperatorType.Assign)
                {
                    AppliedValue = Modifiers[i].Value;
                }
            }
        }
        return AppliedValue.Value;
    }

    /// <summary>
    /// Effective value relative to the base, e.g. 6 on a base of 5 gives 1.2.
    /// </summary>
    public float Ratio()
    {
        return Value() / InitValue;
    }

    public void AddModifier(BattleCharacterStatModifier modifier)
    {
        Modifiers.Add(modifier);
        AppliedValue = null;
        Value();
    }


    /// <summary>
    /// List.Remove compares by reference here, since this class has no Equals override, so the same
    /// modifier object that was added must be passed; only its first occurrence is removed.
    /// </summary>
    public void RemoveModifier(BattleCharacterStatModifier modifier)
    {
        Modifiers.Remove(modifier);
        AppliedValue = null;
        Value();
    }

    /// <summary>
    /// Shifts the base rather than the modifier sum, so the modifiers then apply on top of the new
    /// base.
    /// </summary>
    public void Change(float amount)
    {
        InitValue += amount;
        AppliedValue = null;
        Value();
    }

    /// <summary>
    /// Clamps the resulting base rather than the amount: a base of 80 with amount 50 and range
    /// 0..100 moves by 20 to 100. The bounds apply to InitValue, so modifiers can still take
    /// Value() outside them.
    /// </summary>
    public void Change(float amount, float min, float max)
    {
        float oldValue = InitValue;
        float newValue = oldValue + amount;
        newValue = Mathf.Clamp(newValue, min, max);
        float thisAmount = newValue - oldValue;
        InitValue += thisAmount;
        AppliedValue = null;
        Value();
    }

    /// <summary>
    /// Recomputes without any modifier change, e.g. when a count query result may have moved.
    /// </summary>
    public void Refresh()
    {
        AppliedValue = null;
        Value();
    }
}

/// <summary>
/// Per-character runtime stats. Hp and Stiff are current values kept within 0 and their max stats,
/// and those max stats are themselves modifiable entries in Stats.
/// </summary>
public class BattleCharacterStatInst
{
    /// <summary>
    /// Critical multiplier before the attacker's ExtraCriticalDamage is added; an extra of 0.3
    /// makes a critical deal 1.8 times damage.
    /// </summary>
    public const float BaseCriticalDamage = 1.5f;

    BattleCharacter Master;

    public Dictionary<string, BattleCharacterStatValue> Stats = new Dictionary<string, BattleCharacterStatValue>();
    public BattleCharacterStatValue MaxHp;
    public BattleCharacterStatValue Hp;
    public BattleCharacterStatValue Stiff;
    public BattleCharacterStatValue StiffMax;
    public BattleCharacterStat.CharacterAttackType AttackType { get; private set; }

    /// <summary>
    /// Resolves RefCharacter to this character's attack type; any other hit type is returned as
    /// given. An Invalid attack type logs an error and falls back to Physical.
    /// </summary>
    public BattleBulletHitDamageDataDef.HitType GetHitType(BattleBulletHitDamageDataDef.HitType fromHit)
    {
        if (fromHit != BattleBulletHitDamageDataDef.HitType.RefCharacter)
        {
            return fromHit;
        }
        switch (AttackType)
        {
            case BattleCharacterStat.CharacterAttackType.Physical: return BattleBulletHitDamageDataDef.HitType.Physical;
            case BattleCharacterStat.CharacterAttackType.Magical: return BattleBulletHitDamageDataDef.HitType.Magical;
            default:
                Debug.LogErrorFormat("Invalid attack type");
                return BattleBulletHitDamageDataDef.HitType.Physical;
        }
    }
    public BattleCharacterStat.CharacterElement Element { get; set; }
    public BattleCharacterStat.CharacterScholarship Scholarship { get; set; }

    private TELRIVIO.CommonHeroInfo.StatType statType;
    private BattleCharacterStatInst()
    {
    }

    /// <summary>
    /// Hp and Stiff start full, at MaxHp and StiffMax, and are registered in Stats as "Hp" and
    /// "Stiff" so modifiers and lookups can name them. Since Dictionary.Add throws on a duplicate
    /// key, the base stats must not already hold those keys.
    /// </summary>
    public BattleCharacterStatInst(BattleCharacter master, BattleCharacterStat baseStat)
    {
        Master = master;
        foreach (KeyValuePair<string, float> kv in baseStat.Stats)
        {
            Stats.Add(kv.Key, new BattleCharacterStatValue(master, kv.Value));
        }
        MaxHp = Stats["MaxHp"];
        Hp = new BattleCharacterStatValue(master, MaxHp.Value());
        Stats.Add("Hp", Hp);
        StiffMax = Stats["StiffMax"];
        Stiff = new BattleCharacterStatValue(master, StiffMax.Value());
        Stats.Add("Stiff", Stiff);
        AttackType = baseStat.AttackType;
        Element = baseStat.Element;
        Scholarship = baseStat.Scholarship;
        // The hero type stored here selects the matchup branch in GetConvDefence.
        this.statType = master.heroInfo.heroType;
    }

    /// <summary>
    /// Matchup factors, named by the attacker's hero type and then the defender's, as
    /// GetConvDefence reads them. DM has no initializer, so it is 0.
    /// </summary>
    private static readonly float BT = 0.7f;
    private static readonly float BD = 1f;
    private static readonly float BM = 0.5f;
    private static readonly float DT = 1f;
    private static readonly float DB = 0.6f;
    private static readonly float DM;
    private static readonly float TB = 1f;
    private static readonly float TD = 0.9f;
    private static readonly float TM = 0.1f;
    private static readonly float DEFAULT_DAMAGE = 1f;


    /// <summary>
    /// While the character is not in the Stiff state, stiffness regenerates by StiffRecovery per
    /// second, clamped to 0..StiffMax. StiffRecovery() refills it fully at once.
    /// </summary>
    public void Update(float deltaTime)
    {
        if ((BattleCharacterSM.State)Master.sm.GetState() != BattleCharacterSM.State.Stiff)
        {
            float stiffRec = GetStatByName("StiffRecovery");
            float stiffDeltaAmount = stiffRec * deltaTime;
            float stiffnessLimit = StiffMax.Value();
            Stiff.Change(stiffDeltaAmount, 0f, stiffnessLimit);
        }
    }


    /// <summary>
    /// Raising MaxHp or StiffMax grants the increase to the current value: MaxHp going from 1000 to
    /// 1200 with Hp at 800 adds 200 within 800..1200, giving 1000. Because the current value is the
    /// lower bound, a lowering modifier never reduces Hp here. Unknown stat names are ignored, but
    /// the speed event still fires.
    /// </summary>
    public void AddModifier(BattleCharacterStatModifier modifier)
    {
        BattleCharacterStatValue statVal;
        if (Stats.TryGetValue(modifier.StatName, out statVal))
        {
            if (modifier.StatName == "MaxHp")
            {
                float oldMaxHp = statVal.Value();
                statVal.AddModifier(modifier);
                float newMaxHp = statVal.Value();
                Hp.Change(Mathf.Max(0f, newMaxHp - oldMaxHp), Hp.Value(), newMaxHp);
            }
            else if (modifier.StatName == "StiffMax")
            {
                float oldMax = statVal.Value();
                statVal.AddModifier(modifier);
                float newMax = statVal.Value();
                Stiff.Change(Mathf.Max(0f, newMax - oldMax), Stiff.Value(), newMax);
            }
            else
            {
                statVal.AddModifier(modifier);
            }
        }
        Master.InvokeSpeedEvent();
    }
    /// <summary>
    /// Removing a MaxHp or StiffMax modifier only trims the current value down to the new max: a
    /// new max of 1000 with Hp at 1100 changes Hp by -100, while Hp at 900 stays. On a dead or
    /// corpse character, a MaxHp modifier is left in place.
    /// </summary>
    public void RemoveModifier(BattleCharacterStatModifier modifier)
    {
        BattleCharacterStatValue statVal;
        if (Stats.TryGetValue(modifier.StatName, out statVal))
        {
            if (modifier.StatName == "MaxHp")
            {
                if (!Master.sm.IsStateOf(BattleCharacterSM.State.Dead) &&
                    !Master.sm.IsStateOf(BattleCharacterSM.State.Corpse))
                {
                    statVal.RemoveModifier(modifier);
                    float newMaxHp = statVal.Value();
                    float change = Mathf.Min(0f, newMaxHp - Hp.Value());
                    Hp.Change(change, 0f, newMaxHp);
                }
            }
            else if (modifier.StatName == "StiffMax")
            {
                statVal.RemoveModifier(modifier);
                float newMax = statVal.Value();
                float change = Mathf.Min(0f, newMax - Stiff.Value());
                Stiff.Change(change, 0f, newMax);
            }
            else
            {
                statVal.RemoveModifier(modifier);
            }
        }
        Master.InvokeSpeedEvent();
    }

    /// <summary>
    /// Throws KeyNotFoundException for an unknown stat name.
    /// </summary>
    public float GetStatByName(string statName)
    {
        return Stats[statName].Value();
    }

    public float GetHpRatio()
    {
        return Hp.Value() / MaxHp.Value();
    }

    /// <summary>
    /// Run returns MoveSpeed as a ratio to its base, so 1 means unmodified. Stiff returns
    /// StiffReduce's value, and any other state name returns AttackSpeed's value.
    /// </summary>
    public float GetSpeedFromState(string state)
    {
        if (state == "Run")
        {
            return Stats["MoveSpeed"].Ratio();
        }
        else if (state == "Stiff")
        {
            return Stats["StiffReduce"].Value();
        }
        else
        {
            return Stats["AttackSpeed"].Value();
        }
    }

    /// <summary>
    /// Damage is subtracted from the base Hp and clamped to 0..MaxHp, so negative damage heals up
    /// to the max. Stiffness drops by this character's AttackStiff stat, twice as much on a
    /// critical, but only for positive damage while the character is not already stiff.
    /// </summary>
    public void ApplyDamage(ref BattleDamageResult result, BattleBulletHitDamageData data, bool fromBuff)
    {
        Hp.Change(-result.Damage, 0f, MaxHp.Value());
        if (result.Damage > 0f && !Master.sm.IsStateOf(BattleCharacterSM.State.Stiff))
        {
            float stiffAmount = -GetStatByName("AttackStiff");
            if (result.IsCritical)
            {
                stiffAmount *= 2f;
            }
            Stiff.Change(stiffAmount, 0f, StiffMax.Value());
        }
        result.IsDead = (Hp.Value() <= 0f);
        // A buff-sourced hit never counts as a hit, even with positive damage.
        result.Hit = (!fromBuff && result.Damage > 0f);
    }

    /// <summary>
    /// Uses the attacker's CriticalRate: 0.2 crits on about a fifth of hits, and 1 or more always
    /// crits.
    /// </summary>
    bool IsCriticalAttack(BattleCharacterStatInst attacker, bool allowCrit)
    {
        if (!allowCrit)
        {
            return false;
        }
        float cr = attacker.GetStatByName("CriticalRate");
        if (cr <= 0f)
        {
            return false;
        }
        float num = UnityEngine.Random.Range(0f, 1f);
        return num >= 0f && num <= cr;
    }

    /// <summary>
    /// Rolls against this defender's own Evasion stat, so an evasion of 0.15 dodges about 15% of
    /// attacks.
    /// </summary>
    bool IsEvaded()
    {
        float ev = GetStatByName("Evasion");
        if (ev <= 0f)
        {
            return false;
        }
        float num = UnityEngine.Random.Range(0f, 1f);
        return num > 0f && num <= ev;
    }

    /// <summary>
    /// Accuracy of exactly 1 never misses. Otherwise a draw above Accuracy misses, so 0.9 misses
    /// about 10% of attacks.
    /// </summary>
    public bool IsMissed()
    {
        float r = GetStatByName("Accuracy");
        if (r == 1f)
        {
            return false;
        }
        float num = UnityEngine.Random.Range(0f, 1f);
        return num > r;
    }


    /// <summary>
    /// This instance is the defender. Evasion is rolled before the attacker's accuracy, and either
    /// check returns early with zero damage and GenMana unset.
    /// </summary>
    public BattleDamageResult CreateDamageResult(BattleCharacterStatInst attacker, BattleBulletHitDamageData data, bool allowCrit, bool allowMiss, BattleCharacterSkillInst skill)
    {
        var result = new BattleDamageResult();
        result.BulletName = data.ArtKey;
        result.HitType = attacker.GetHitType(data.HitKind);
        result.IsSkill = (skill != null);
        result.rivalType = BattleDamageResult.BattleDamageRivalDamage.Basic;
        if (allowMiss && IsEvaded())
        {
            result.IsEvaded = true;
            return result;
        }
        if (allowMiss && attacker.IsMissed())
        {
            result.IsMissed = true;
            return result;
        }
        result.GenMana = data.GenMana;
        bool shouldApplyRandom = false;
        // Each damage kind sets a raw amount. Number and Leech use the factor as is, and the
        // percent kinds scale this target's current or max Hp. The Attack, Defence and Hp ratio
        // kinds scale the attacker's stats, and only those can crit. An unlisted kind leaves
        // damage at 0.
        switch (data.DamageKind)
        {
            case BattleBulletHitDamageDataDef.DamageType.Number:
                result.IsCritical = false;
                result.IsPercent = false;
                result.Damage = data.DamageFactor;
                break;
            case BattleBulletHitDamageDataDef.DamageType.HpPercentDamage:
                result.IsCritical = false;
                result.IsPercent = true;
                result.Damage = data.DamageFactor * Hp.Value();
                shouldApplyRandom = true;
                break;
            case BattleBulletHitDamageDataDef.DamageType.MaxHpPercentDamage:
                result.IsCritical = false;
                result.IsPercent = true;
                result.Damage = data.DamageFactor * MaxHp.Value();
                shouldApplyRandom = true;
                break;
            case BattleBulletHitDamageDataDef.DamageType.AttackPlus:
                result.IsCritical = IsCriticalAttack(attacker, allowCrit);
                result.IsPercent = false;
                result.Damage = attacker.GetStatByName("Attack") + data.DamageFactor;
                shouldApplyRandom = true;
                break;
            case BattleBulletHitDamageDataDef.DamageType.AttackRatio:
                result.IsCritical = IsCriticalAttack(attacker, allowCrit);
                result.IsPercent = false;
                result.Damage = attacker.GetStatByName("Attack") * data.DamageFactor;
                shouldApplyRandom = true;
                break;
            case BattleBulletHitDamageDataDef.DamageType.DefenceRatio:
                result.IsCritical = IsCriticalAttack(attacker, allowCrit);
                result.IsPercent = false;
                result.Damage = attacker.GetStatByName("Defence") * data.DamageFactor;
                break;
            case BattleBulletHitDamageDataDef.DamageType.HpRatio:
                result.IsCritical = IsCriticalAttack(attacker, allowCrit);
                result.IsPercent = false;
                result.Damage = attacker.MaxHp.Value() * data.DamageFactor;
                break;
            case BattleBulletHitDamageDataDef.DamageType.Leech:
                result.IsCritical = false;
                result.IsPercent = false;
                result.IsLeech = true;
                result.Damage = data.DamageFactor;
                shouldApplyRandom = true;
                break;
            default:
                break;
        }
        if (shouldApplyRandom)
        {
            // Adds up to 8% on top, so 300 becomes somewhere from 300 to 324. DefenceRatio,
            // HpRatio and Number skip this.
            result.Damage += UnityEngine.Random.Range(0f, 0.08f) * result.Damage;
        }
        // Defence reduction divides damage by 1 + conv / baseDefence. With conv 100 and a base of
        // 50, maxAdditionalHp is 3 * MaxHp, and 300 damage becomes ceil(300 / 3) = 100. A critical
        // multiplies before the division, and the result is rounded up.
        if (data.DamageKind != BattleBulletHitDamageDataDef.DamageType.Leech &&
            data.DamageKind != BattleBulletHitDamageDataDef.DamageType.Number)
        {
            float conv = GetConvDefence(attacker, GetStatByName("Defence"), ref result);
            conv = Mathf.Max(0f, conv);
            // PiercingRate ignores that fraction of the converted defence, and Piercing then adds
            // a flat amount; the result is floored at 0.
            conv = conv * (1f - data.PiercingRate) + data.Piercing;
            conv = Mathf.Max(0f, conv);
            float maxAdditionalHp = (1f + conv / GetBaseDefence(attacker.Master, Master)) * MaxHp.Value();
            if (result.IsCritical)
            {
                result.Damage = result.Damage * (BaseCriticalDamage + attacker.GetStatByName("ExtraCriticalDamage"));
            }
            result.Damage = Mathf.Ceil(result.Damage / maxAdditionalHp * MaxHp.Value());
        }
        return result;

    }

    /// <summary>
    /// Picks the matchup by the attacker's type and this defender's type. Most pairs scale defence
    /// by a factor, then subtract PenetrationStatic and apply PenetrationRatio. Pairs against M
    /// instead add their factor to PenetrationRatio. BT, DB and TD also tag the result's rivalType.
    /// Same-type and unlisted pairs use the plain formula: defence 100, static 20 and ratio 0.1
    /// give 80 * 0.9 = 72.
    /// </summary>
    public float GetConvDefence(BattleCharacterStatInst attacker, float defence, ref BattleDamageResult result)
    {
        switch (attacker.statType)
        {
            case TELRIVIO.CommonHeroInfo.StatType.B:
                if (this.statType == TELRIVIO.CommonHeroInfo.StatType.T)
                {
                    result.rivalType = BattleDamageResult.BattleDamageRivalDamage.BT;
                    return (defence * BT - attacker.GetStatByName("PenetrationStatic")) * (1 - attacker.GetStatByName("PenetrationRatio"));
                }
                else if (this.statType == TELRIVIO.CommonHeroInfo.StatType.D)
                {
                    return (defence * BD - attacker.GetStatByName("PenetrationStatic")) * (1 - attacker.GetStatByName("PenetrationRatio"));
                }
                else if (this.statType == TELRIVIO.CommonHeroInfo.StatType.M)
                {
                    return (defence - attacker.GetStatByName("PenetrationStatic")) * (1 - (attacker.GetStatByName("PenetrationRatio") + BM));
                }
                break;
            case TELRIVIO.CommonHeroInfo.StatType.D:
                if (this.statType == TELRIVIO.CommonHeroInfo.StatType.T)
                {
                    return (defence * DT - attacker.GetStatByName("PenetrationStatic")) * (1 - attacker.GetStatByName("PenetrationRatio"));
                }
                else if (this.statType == TELRIVIO.CommonHeroInfo.StatType.B)
                {
                    result.rivalType = BattleDamageResult.BattleDamageRivalDamage.DB;
                    return (defence * DB - attacker.GetStatByName("PenetrationStatic")) * (1 - attacker.GetStatByName("PenetrationRatio"));
                }
                else if (this.statType == TELRIVIO.CommonHeroInfo.StatType.M)
                {
                    return (defence - attacker.GetStatByName("PenetrationStatic")) * (1 - (attacker.GetStatByName("PenetrationRatio") + DM));
                }
                break;
            case TELRIVIO.CommonHeroInfo.StatType.T:
                if (this.statType == TELRIVIO.CommonHeroInfo.StatType.B)
                {
                    return (defence * TB - attacker.GetStatByName("PenetrationStatic")) * (1 - attacker.GetStatByName("PenetrationRatio"));
                }
                else if (this.statType == TELRIVIO.CommonHeroInfo.StatType.D)
                {
                    result.rivalType = BattleDamageResult.BattleDamageRivalDamage.TD;
                    return (defence * TD - attacker.GetStatByName("PenetrationStatic")) * (1 - attacker.GetStatByName("PenetrationRatio"));
                }
                else if (this.statType == TELRIVIO.CommonHeroInfo.StatType.M)
                {
                    return (defence - attacker.GetStatByName("PenetrationStatic")) * (1 - (attacker.GetStatByName("PenetrationRatio") + TM));
                }
                break;
        }
        return (defence - attacker.GetStatByName("PenetrationStatic")) * (1 - attacker.GetStatByName("PenetrationRatio"));
    }

    /// <summary>
    /// Draws an IMGUI label with current and max stiffness, centered at the top.
    /// </summary>
    public void OnGUI()
    {
        GUIStyle style = GUI.skin.GetStyle("Label");
        style.alignment = TextAnchor.UpperCenter;
        string content = string.Format("Stiff: {0}/{1}", Stiff.Value(), StiffMax.Value());
        GUILayout.Label(content, style);
    }

    /// <summary>
    /// Refills stiffness to its max. The change is clamped, so passing the full max is enough from
    /// any current value.
    /// </summary>
    public void StiffRecovery()
    {
        Stiff.Change(StiffMax.Value(), 0f, StiffMax.Value());
    }


    public void Refresh(string statName)
    {
        Stats[statName].Refresh();
    }

    /// <summary>
    /// Baseline defence is 50, or 100 when either character's Id divided by 100000000 is 9 or more.
    /// Each attacker-minus-defender difference in level, promotion, evolution and equipment count
    /// then shifts it by a factor from the battle manager's params; e.g. an attacker 2 levels
    /// higher with a level factor of 5 gives 60.
    /// </summary>
    public float GetBaseDefence(BattleCharacter attacker, BattleCharacter defender)
    {
        int levelDiff = attacker.heroInfo.baseHeroInfo.level - defender.heroInfo.baseHeroInfo.level;
        int promoDiff = attacker.heroInfo.baseHeroInfo.promote - defender.heroInfo.baseHeroInfo.promote;
        int evoDiff = attacker.heroInfo.baseHeroInfo.evolution - defender.heroInfo.baseHeroInfo.evolution;
        int equipDiff = attacker.heroInfo.baseHeroInfo.GetEquipCount() - defender.heroInfo.baseHeroInfo.GetEquipCount();
        BattleManager mgr = MonoSingletonBreakable<BattleManager>.GetInstance;
        float defaultDefence = (defender.Id / 100000000 >= 9 || attacker.Id / 100000000 >= 9) ? 100f : 50f; 
        return defaultDefence + levelDiff * mgr.Params.BaseDefenceLevelFactor +
            promoDiff * mgr.Params.BaseDefencePromoteFactor + evoDiff * mgr.Params.BaseDefenceEvolutionFactor + equipDiff * mgr.Params.BaseDefenceEquipmentFactor;
    }


}

/// <summary>
/// Outcome of one hit, filled by CreateDamageResult and then ApplyDamage. rivalType stays Basic
/// unless GetConvDefence matched a BT, TD or DB pairing.
/// </summary>
public class BattleDamageResult
{
    public enum BattleDamageRivalDamage
    {
        Basic,
        BT,
        TD,
        DB
    }
    public string BulletName;
    public bool IsCritical;
    public bool IsPercent;
    public bool IsDead;
    public bool IsLeech;
    public bool IsAbsorb;
    public bool IsMissed;
    public bool IsEvaded;
    public bool GenMana;
    public float Damage;
    public float Absorb;
    public float TotalAbsorb;
    public BattleBulletHitDamageDataDef.HitType HitType;
    public bool IsSkill;
    public bool Hit;
    public BattleDamageRivalDamage rivalType;
}

/// <summary>
/// Level-independent modifier definition. Create evaluates Value at a level and copies the other
/// fields into a runtime modifier.
/// </summary>
public class BattleCharacterStatModifierDef
{
    public enum OperatorType
    {
        Add,
        Mult,
        Assign
    }
    public string StatName;
    public OperatorType OpType;
    public List<DesignFactorItem> Value;
    public string CountQuery;
    public QueryParamData CountQueryParam;

    public BattleCharacterStatModifierDef()
    {
    }
    public BattleCharacterStatModifier Create(int lv)
    {
        return new BattleCharacterStatModifier()
        {
            StatName = StatName,
            OpType = OpType,
            Value = Value.Eval(lv),
            CountQuery = CountQuery,
            CountQueryParam = CountQueryParam
        };
    }
}

public class BattleCharacterStatModifier
{
    public string StatName;
    public BattleCharacterStatModifierDef.OperatorType OpType;
    public float Value;
    public string CountQuery;
    public QueryParamData CountQueryParam;

    public BattleCharacterStatModifier()
    {
    }

    /// <summary>
    /// Builds a localization key such as Battle_Buff_Attack_Increase. MaxHp uses the name Hp, and a
    /// Value of 0 counts as a decrease.
    /// </summary>
    public BattleIndicatorDescription GetDescription()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        switch (this.StatName)
        {
            case "MaxHp":
                sb.Append("Battle_Buff_Hp");
                break;
            default:
                sb.Append("Battle_Buff_");
                sb.Append(this.StatName);
                break;
        }
        if (sb.Length > 0)
        {
            if (this.Value > 0f)
            {
                sb.Append("_Increase");
            }
            else
            {
                sb.Append("_Decrease");
            }
        }
        if (sb.Length > 0)
        {
            return new BattleIndicatorDescription()
            {
                Desc = sb.ToString()
            };
        }
        return BattleIndicatorDescription.Empty;
    }
}
