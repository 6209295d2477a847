/*
 * Stat modifiers and the damage result are checked on fighters whose stats come from a JSON
 * fragment passed to Fighter. Modifier tests read GetStatByName or Value after each add and
 * remove. Damage tests build a BattleBulletHitDamageData and read CreateDamageResult on the
 * defender's stat with the attacker's stat. The expected numbers fit raw damage / (1 + defence /
 * base defence), rounded up.
 */
using TELRIVIO;
using Xunit;

// Stat modifiers and the damage formula (BattleCharacterStatInst).
public class BattleStatTests : BattleTest
{
    static BattleCharacterStatModifier Mod(string stat, BattleCharacterStatModifierDef.OperatorType op, float value)
    {
        return new BattleCharacterStatModifier { StatName = stat, OpType = op, Value = value };
    }

    /// <summary>
    /// Mult modifiers are summed before they apply, not chained: (100 + 20) x (1 + 0.1 + 0.2) =
    /// 156, while chaining would give 158.4. Assign overrides everything else to 7. With assign and
    /// add removed, 100 x 1.3 = 130.
    /// </summary>
    [Fact]
    public void Modifiers_add_then_multiply_and_assign_overrides()
    {
        var bc = Fighter(Players, 0, ",'Attack':100");
        var add = Mod("Attack", BattleCharacterStatModifierDef.OperatorType.Add, 20);
        var assign = Mod("Attack", BattleCharacterStatModifierDef.OperatorType.Assign, 7);
        bc.Stat.AddModifier(add);
        bc.Stat.AddModifier(Mod("Attack", BattleCharacterStatModifierDef.OperatorType.Mult, 0.1f));
        bc.Stat.AddModifier(Mod("Attack", BattleCharacterStatModifierDef.OperatorType.Mult, 0.2f));
        Assert.Equal(156f, bc.Stat.GetStatByName("Attack"), 3);
        bc.Stat.AddModifier(assign);
        Assert.Equal(7f, bc.Stat.GetStatByName("Attack"));
        bc.Stat.RemoveModifier(assign);
        bc.Stat.RemoveModifier(add);
        Assert.Equal(130f, bc.Stat.GetStatByName("Attack"), 3);
    }

    /// <summary>
    /// Starting from 700 of 1000, +200 MaxHp raises both values by 200, to 1200 and 900. Taking it
    /// away lowers only the max, to 1000, and hp stays at 900. Hp is cut back only when it stands
    /// above the new max: 1200 drops to 1000.
    /// </summary>
    [Fact]
    public void MaxHp_gain_heals_by_the_gain_and_its_loss_keeps_hp()
    {
        var bc = Fighter(Players, 0);
        bc.Stat.Hp.Change(-300f);
        var mod = Mod("MaxHp", BattleCharacterStatModifierDef.OperatorType.Add, 200);
        bc.Stat.AddModifier(mod);
        Assert.Equal(1200f, bc.Stat.MaxHp.Value());
        Assert.Equal(900f, bc.Stat.Hp.Value());
        bc.Stat.RemoveModifier(mod);
        Assert.Equal(1000f, bc.Stat.MaxHp.Value());
        Assert.Equal(900f, bc.Stat.Hp.Value());
        // full at the raised max, the loss brings hp down to the lowered max
        bc.Stat.AddModifier(mod);
        bc.Stat.Hp.Change(100f);
        bc.Stat.RemoveModifier(mod);
        Assert.Equal(1000f, bc.Stat.Hp.Value());
    }

    // Attacker: Attack 200, Defence 50, MaxHp 1000; defender: Defence 50. Same hero type B: defence 50
    // against base defence 50 halves the damage, rounded up.
    [Theory]
    [InlineData("Number", 37f, "", "", "B", 0f, 37f)]                             // flat, no defence
    [InlineData("HpRatio", 0.1f, "", "", "B", 0f, 50f)]                           // attacker MaxHp x factor
    [InlineData("DefenceRatio", 2f, "", "", "B", 0f, 50f)]                        // attacker Defence x factor
    [InlineData("DefenceRatio", 2f, ",'CriticalRate':1", "", "B", 0f, 75f)]       // critical x1.5
    [InlineData("DefenceRatio", 2f, "", "", "T", 0f, 59f)]                        // B on T: defence x0.7
    [InlineData("DefenceRatio", 2f, "", "", "M", 0f, 67f)]                        // B on M: penetration +0.5
    [InlineData("DefenceRatio", 2f, ",'PenetrationStatic':10,'PenetrationRatio':0.5", "", "B", 0f, 72f)]
    [InlineData("DefenceRatio", 2f, "", "", "B", 0.8f, 84f)]                      // piercing 80 %
    [InlineData("DefenceRatio", 2f, "", ",'Defence':-80", "B", 0f, 100f)]         // defence never adds damage
    public void Damage_formula(string kind, float factor, string attackerStats, string defenderStats, string defenderType, float piercing, float expected)
    {
        // In each case the raw damage is 2 x Defence 50 = 100, or 0.1 x MaxHp 1000 = 100, against
        // defence 50. Against type T the defence is 35, so 100 / 1.7 = 58.8, rounded up to 59.
        // With penetration 10 and 0.5, the defence is (50 - 10) x 0.5 = 20, so 100 / 1.4 = 71.4,
        // rounded up to 72. Piercing 80 % leaves a defence of 10, so 100 / 1.2 = 83.3, rounded up
        // to 84.
        var attacker = Fighter(Players, 0, ",'Attack':200,'Defence':50" + attackerStats);
        var defender = Fighter(Enemies, 100, (defenderStats == "" ? ",'Defence':50" : defenderStats), type: (CommonHeroInfo.StatType)System.Enum.Parse(typeof(CommonHeroInfo.StatType), defenderType));
        var data = new BattleBulletHitDamageData
        {
            DamageKind = (BattleBulletHitDamageDataDef.DamageType)System.Enum.Parse(typeof(BattleBulletHitDamageDataDef.DamageType), kind),
            DamageFactor = factor,
            PiercingRate = piercing,
        };
        var result = defender.Stat.CreateDamageResult(attacker.Stat, data, true, true, null);
        Assert.Equal(expected, result.Damage);
        Assert.Equal(attackerStats.Contains("Critical"), result.IsCritical);
    }

    [Fact]
    public void Base_defence_follows_level_difference_and_monster_ids()
    {
        // With a factor of 10, the attacker's level 6 raises the base defence to 100. The monster
        // id adds 50 more: 100 / (1 + 50 / 150) = 75.
        BattleManager.GetInstance.Params.BaseDefenceLevelFactor = 10;
        var attacker = Fighter(Players, 0, ",'Defence':50", level: 6);
        var defender = Fighter(Enemies, 100, ",'Defence':50");
        var monster = Fighter(Enemies, 100, ",'Defence':50", id: 900000001);
        var data = new BattleBulletHitDamageData { DamageKind = BattleBulletHitDamageDataDef.DamageType.DefenceRatio, DamageFactor = 2 };
        // 50 + 5 levels x 10 = 100: 100 / (1 + 50 / 100); a monster id adds 50 more.
        Assert.Equal(67f, defender.Stat.CreateDamageResult(attacker.Stat, data, false, false, null).Damage);
        Assert.Equal(75f, monster.Stat.CreateDamageResult(attacker.Stat, data, false, false, null).Damage);
    }

    /// <summary>
    /// Evasion 1 always evades and Accuracy 0 always misses. Either way the result carries no
    /// damage and generates no mana.
    /// </summary>
    [Theory]
    [InlineData(",'Evasion':1", "", true, false)]
    [InlineData("", ",'Accuracy':0", false, true)]
    public void Evaded_or_missed_hits_do_nothing(string defenderStats, string attackerStats, bool evaded, bool missed)
    {
        var attacker = Fighter(Players, 0, ",'Attack':200" + attackerStats);
        var defender = Fighter(Enemies, 100, defenderStats);
        var data = Flat(10, true);
        var result = defender.Stat.CreateDamageResult(attacker.Stat, data, true, true, null);
        Assert.Equal(evaded, result.IsEvaded);
        Assert.Equal(missed, result.IsMissed);
        Assert.Equal(0f, result.Damage);
        Assert.False(result.GenMana);
        // A hit that may not miss lands.
        Assert.Equal(10f, defender.Stat.CreateDamageResult(attacker.Stat, data, true, false, null).Damage);
    }

    /// <summary>
    /// The first hit of 400 leaves 600 and puts the defender in Hit. The second hit of 5000
    /// overkills, yet hp stops at 0 and the state becomes Dead.
    /// </summary>
    [Fact]
    public void Lethal_hit_empties_hp_staggers_and_kills()
    {
        // ApplyDamage reads AttackStiff from the defender's own stats; both carry it here.
        var attacker = Fighter(Players, 0, ",'AttackStiff':30");
        var defender = Fighter(Enemies, 100, ",'AttackStiff':30");
        Strike(attacker, defender, Flat(400));
        Assert.Equal(600f, defender.Stat.Hp.Value());
        Assert.Equal(70f, defender.Stat.Stiff.Value());
        Assert.True(defender.sm.IsStateOf(BattleCharacterSM.State.Hit));
        Strike(attacker, defender, Flat(5000));
        Assert.Equal(0f, defender.Stat.Hp.Value());
        Assert.True(defender.sm.IsStateOf(BattleCharacterSM.State.Dead));
    }
}
