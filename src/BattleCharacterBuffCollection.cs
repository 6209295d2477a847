using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The buffs on one character. A buff of a name the character already carries stacks onto it;
/// otherwise a new instance starts. Buffs are updated every tick and removed (their stat modifiers
/// with them) once expired.
/// </summary>
public class BattleCharacterBuffCollection
{
    BattleCharacter Master;

    public List<BattleCharacterBuffInst> Buffs = new List<BattleCharacterBuffInst>();

    public BattleCharacterBuffCollection(BattleCharacter master)
    {
        Master = master;
    }

    /// <summary>
    /// The buff lands with its Chance. A status buff is refused while the character is immune to
    /// one of its flags, and each flag can be resisted with the matching Resist stat as chance.
    /// Both teams hear of the buff for their onBuff triggers.
    /// </summary>
    public void AddBuff(BattleCharacter caster, BattleBulletHitBuffData desc, BattleBulletHit hit)
    {
        if (!BattleCharacterBuffInst.RollDice(desc.Chance))
        {
            return;
        }

        if (desc.StatusFlag != null)
        {
            if (Master.StatusFlagImmune.Overlap(desc.StatusFlag))
            {
                return;
            }

            List<string> resists = desc.StatusFlag.GetResistStats();
            for (int i = 0; i < resists.Count; ++i)
            {
                float resist = Master.Stat.GetStatByName(resists[i]);
                if (resist > 0f && BattleCharacterBuffInst.RollDice(resist))
                {
                    return;
                }
            }
        }

        BattleCharacterBuffInst inst = Buffs.Find(b => b.Name == desc.Name && !b.IsExpired());
        if (inst != null)
        {
            // At MaxStack the stack only refreshes the buff, without stronger stats.
            inst.OnStacked(Master);
        }
        else
        {
            inst = new BattleCharacterBuffInst(Master, caster, desc, hit);
            Buffs.Add(inst);
            inst.OnAdd(Master);
        }

        if (Master.Team != null)
        {
            Master.Team.OnBuff(Master, inst);

            if (Master.Team.Against != null)
            {
                Master.Team.Against.OnBuff(Master, inst);
            }
        }
    }

    public void Update(float deltaTime)
    {
        List<BattleCharacterBuffInst> buffs = new List<BattleCharacterBuffInst>(Buffs);
        for (int i = 0; i < buffs.Count; ++i)
        {
            BattleCharacterBuffInst buff = buffs[i];

            if (!buff.IsExpired())
            {
                buff.Update(Master, deltaTime);
            }

            if (buff.IsExpired())
            {
                Buffs.Remove(buff);
                buff.OnRemove(Master);
            }
        }
    }

    public void OnAttack(BattleCharacter defender, ref BattleDamageResult result)
    {
        List<BattleCharacterBuffInst> buffs = new List<BattleCharacterBuffInst>(Buffs);
        for (int i = 0; i < buffs.Count; ++i)
        {
            buffs[i].OnAttack(Master, defender, ref result);
        }
    }

    public void OnDefence(BattleCharacter attacker, ref BattleDamageResult result)
    {
        List<BattleCharacterBuffInst> buffs = new List<BattleCharacterBuffInst>(Buffs);
        for (int i = 0; i < buffs.Count; ++i)
        {
            buffs[i].OnDefence(Master, attacker, ref result);
        }
    }

    /// <summary>
    /// The matching buffs expire; the next Update removes them.
    /// </summary>
    public void RemoveBuffWithCondition(BattleCharacterSkillTriggerConditionBuff condition)
    {
        Buffs.ForEach(b =>
        {
            if (b.Overlap(condition))
            {
                b.MakeExpired();
            }
        });
    }

    public bool OverlapAnyOf(BattleCharacterSkillTriggerConditionBuff condition)
    {
        return Buffs.Exists(b => b.Overlap(condition));
    }

    /// <summary>
    /// The shield left over all buffs, as the damage bar sums it.
    /// </summary>
    public float GetTotalAbsorbAmount()
    {
        float total = 0f;
        for (int i = 0; i < Buffs.Count; ++i)
        {
            total += Buffs[i].RemainAbsorb;
        }
        return total;
    }
}
