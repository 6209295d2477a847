/*
 * Tests the battle buff and skill-trigger code through small scenarios built from JSON
 * definitions. Each test makes fighters on the Players or Enemies team, attaches buffs with
 * AddBuff or skills with the Skill helper, and advances time with Update. It then checks stats,
 * HP, the buff list, UI.Buffs, state-machine states or timer charge. Skill tests read bc.sm and
 * use TestSM.Set to put a character back into a state between steps. The F helper and the Life1s
 * and Auto1 fragments are spliced into definition strings, so a skill's JSON is complete only once
 * the caller closes its braces.
 */
using System.Collections.Generic;
using Xunit;

// Buffs (BattleCharacterBuffCollection / BuffInst) and skill triggers (BattleCharacterSkillCollection).
public class BattleBuffSkillTests : BattleTest
{
    /// <summary>
    /// Wraps one expression in the one-entry list form, lower bound 1, that every numeric field in
    /// these definitions takes; F("10*lv") gives [{'lowerBound':1,'expression':'10*lv'}].
    /// </summary>
    static string F(string e) { return "[{'lowerBound':1,'expression':'" + e + "'}]"; }

    /// <summary>
    /// Puts a new BattleBulletHit on its own GameObject, carrying a skill owned by caster with
    /// chance 1, UsableCount -1 and an empty action; tests pass it as the last argument of AddBuff,
    /// so each call yields a fresh hit.
    /// </summary>
    BattleBulletHit Hit(BattleCharacter caster)
    {
        var hit = new UnityEngine.GameObject("hit").AddComponent<BattleBulletHit>();
        hit.Skill = Def<BattleCharacterSkillDef>("{'Name':'s','SkillType':'AutoSkill1','UsableCount':" + F("-1") +
            ",'Trigger':{'Action':{},'Condition':{'Chance':" + F("1") + "}}}").CreateInst(caster, caster.heroInfo);
        return hit;
    }

    /// <summary>
    /// Adds the new instance to owner.Skills so Update and hit events reach it, and returns it so a
    /// test can preset or read TimerTick and UsableCount.
    /// </summary>
    static BattleCharacterSkillInst Skill(BattleCharacter owner, string json)
    {
        var inst = Def<BattleCharacterSkillDef>(json).CreateInst(owner, owner.heroInfo);
        owner.Skills.Add(inst);
        return inst;
    }

    static BattleBulletHitBuffData Buff(string json) { return Def<BattleBulletHitBuffDataDef>(json).Create(1); }

    /// <summary>
    /// A time-based life of one second; the tests below step past it with Update calls of 0.6 and
    /// 0.5 seconds.
    /// </summary>
    const string Life1s = "'Life':{'TimeBased':{'Duration':[{'lowerBound':1,'expression':'1'}]}}";

    [Fact]
    public void Buff_stacks_up_to_MaxStack_and_expiry_removes_every_stack()
    {
        var bc = Fighter(Players, 0, ",'Attack':100");
        var buff = Buff("{'Name':'atk','MaxStack':2,'Chance':" + F("1") + "," + Life1s + ",'Stats':[{'StatName':'Attack','OpType':'Add','Value':" + F("10*lv") + "}]}");
        // Three adds against MaxStack 2 are expected to leave one buff entry, not three.
        for (int i = 0; i < 3; i++) bc.Buffs.AddBuff(bc, buff, Hit(bc));
        Assert.Single(bc.Buffs.Buffs);
        // 120 is the base Attack of 100 plus 10 for each of the two stacks the cap allows, so the
        // third add is expected not to raise the stat.
        Assert.Equal(120f, bc.Stat.GetStatByName("Attack"));
        // The UI still gets one increase message per add, the capped third one included.
        Assert.Equal(new[] { "Battle_Buff_Attack_Increase", "Battle_Buff_Attack_Increase", "Battle_Buff_Attack_Increase" }, UI.Buffs);
        bc.Buffs.Update(0.6f);
        Assert.Equal(120f, bc.Stat.GetStatByName("Attack"));
        // 0.6 + 0.5 = 1.1 s passes the one-second life, and every stack is expected to go at once,
        // bringing Attack back to 100.
        bc.Buffs.Update(0.5f);
        Assert.Empty(bc.Buffs.Buffs);
        Assert.Equal(100f, bc.Stat.GetStatByName("Attack"));
    }

    [Theory]
    [InlineData(true, 1)]
    [InlineData(false, 0)]
    public void Stacking_refreshes_life_only_with_ResetWhenStacked(bool reset, int left)
    {
        var bc = Fighter(Players, 0);
        // bool.ToString gives True or False, so it is lower-cased to form a JSON literal.
        var buff = Buff("{'Name':'b','MaxStack':3,'ResetWhenStacked':" + reset.ToString().ToLower() + ",'Chance':" + F("1") + "," + Life1s + "}");
        bc.Buffs.AddBuff(bc, buff, Hit(bc));
        bc.Buffs.Update(0.6f);
        // With ResetWhenStacked this add restarts the life, so after 0.6 s more only 0.6 of its
        // second has passed and the buff stays (1); without it the total 1.2 s passes the life
        // (0).
        bc.Buffs.AddBuff(bc, buff, Hit(bc));
        bc.Buffs.Update(0.6f);
        Assert.Equal(left, bc.Buffs.Buffs.Count);
    }

    [Fact]
    public void Damage_over_time_ticks_per_interval_times_stacks()
    {
        var caster = Fighter(Players, 0);
        caster.DesignData.Damages = new Dictionary<string, BattleBulletHitDamageDataDef> { { "burn", Def<BattleBulletHitDamageDataDef>("{'DamageKind':'Number','DamageFactor':" + F("10") + "}") } };
        var bc = Fighter(Enemies, 100);
        var buff = Buff("{'Name':'burn','MaxStack':2,'DamageKey':'burn','Chance':" + F("1") + ",'Life':{'TimeBased':{'Duration':" + F("1") + ",'Interval':" + F("0.5") + "}}}");
        bc.Buffs.AddBuff(caster, buff, Hit(caster));
        bc.Buffs.AddBuff(caster, buff, Hit(caster));
        bc.Buffs.Update(0.1f);           // first tick at once
        // Each tick is expected to take 20, two stacks of the 10-factor damage: 980 here and 960
        // after the second tick.
        Assert.Equal(980f, bc.Stat.Hp.Value());
        bc.Buffs.Update(0.1f);
        Assert.Equal(980f, bc.Stat.Hp.Value());
        bc.Buffs.Update(0.5f);           // second tick spends the last of the duration
        Assert.Equal(960f, bc.Stat.Hp.Value());
        // Only 0.7 s of the one-second duration have passed, yet the buff is expected to be gone
        // once its second tick has fired.
        Assert.Empty(bc.Buffs.Buffs);
    }

    [Theory]
    [InlineData("Absolute", 30f, 50f, 980f, true)]    // takes at most its pool, then ends
    [InlineData("Ratio", 0.25f, 80f, 940f, false)]     // takes a share of every hit, never used up
    public void Shield_absorbs_hits(string type, float amount, float hit, float hpLeft, bool used)
    {
        var attacker = Fighter(Players, 0);
        var bc = Fighter(Enemies, 100);
        // The invariant culture keeps the dot in 0.25 inside the expression on any machine.
        var buff = Buff("{'Name':'shield','MaxStack':1,'Chance':" + F("1") + ",'Life':{'TimeBased':{'Infinite':true}},'Absorb':{'Type':'" + type + "','Kind':'Any','Op':'Assign','Factor2':" + F(amount.ToString(System.Globalization.CultureInfo.InvariantCulture)) + "}}");
        bc.Buffs.AddBuff(bc, buff, Hit(bc));
        Strike(attacker, bc, Flat(hit));
        // Both rows start from the same fighter, and the expected HP fits 1000 less what gets
        // through: 50 - 30 = 20 leaves 980, and 80 × (1 - 0.25) = 60 leaves 940.
        Assert.Equal(hpLeft, bc.Stat.Hp.Value());
        // A used-up shield is expected to leave the list on the next Update, not during the
        // strike.
        bc.Buffs.Update(0.1f);
        Assert.Equal(used, bc.Buffs.Buffs.Count == 0);
    }

    [Fact]
    public void Shield_without_a_life_lasts_until_used_up()
    {
        var attacker = Fighter(Players, 0);
        var bc = Fighter(Enemies, 100);
        bc.Buffs.AddBuff(bc, Buff("{'Name':'shield','MaxStack':1,'Chance':" + F("1") + ",'Absorb':{'Type':'Absolute','Kind':'Any','Op':'Assign','Factor2':" + F("30") + "}}"), Hit(bc));
        // This Update comes before the strike, so a shield with no Life is expected to outlast
        // time passing and end only once its 30-point pool is spent.
        bc.Buffs.Update(0.1f);
        Strike(attacker, bc, Flat(50f));
        Assert.Equal(980f, bc.Stat.Hp.Value());
        bc.Buffs.Update(0.1f);
        Assert.Empty(bc.Buffs.Buffs);
    }

    [Theory]
    [InlineData("1", false, false, true)]
    [InlineData("0", false, false, false)]   // chance 0
    [InlineData("1", true, false, false)]    // immune to stun
    [InlineData("1", false, true, false)]    // resists stun
    public void Stun_buff_lands_unless_refused(string chance, bool immune, bool resist, bool lands)
    {
        var bc = Fighter(Players, 0);
        // Immunity is cleared again before Update, so the test expects the refusal to be decided
        // when the buff is added.
        bc.StatusFlagImmune.Stun = immune;
        if (resist) bc.Stat.AddModifier(new BattleCharacterStatModifier { StatName = "ResistStun", OpType = BattleCharacterStatModifierDef.OperatorType.Add, Value = 1 });
        bc.Buffs.AddBuff(bc, Buff("{'Name':'stun','MaxStack':1,'Chance':" + F(chance) + "," + Life1s + ",'StatusFlag':{'Stun':true}}"), Hit(bc));
        bc.StatusFlagImmune.Reset();
        bc.Buffs.Update(0.1f);
        Assert.Equal(lands, bc.StatusFlag.Stun);
    }

    [Fact]
    public void Buff_removal_by_condition_takes_effect_on_next_update()
    {
        var bc = Fighter(Players, 0);
        bc.Buffs.AddBuff(bc, Buff("{'Name':'a','MaxStack':1,'Chance':" + F("1") + "," + Life1s + "}"), Hit(bc));
        bc.Buffs.AddBuff(bc, Buff("{'Name':'b','MaxStack':1,'Chance':" + F("1") + "," + Life1s + "}"), Hit(bc));
        // Removal by name is deferred: both buffs are expected to remain until the next Update
        // drops 'a'.
        bc.Buffs.RemoveBuffWithCondition(new BattleCharacterSkillTriggerConditionBuff { WithName = "a" });
        Assert.Equal(2, bc.Buffs.Buffs.Count);
        bc.Buffs.Update(0.1f);
        Assert.Equal("b", Assert.Single(bc.Buffs.Buffs).Name);
    }

    // ---- skills ----

    const string Auto1 = "{'Name':'s1','SkillType':'AutoSkill1','UsableCount':" + "[{'lowerBound':1,'expression':'2'}]" +
        ",'Trigger':{'Action':{'StateChange':{'To':'AutoSkill1'}},'Condition':{'Chance':[{'lowerBound':1,'expression':'1'}]";

    BattleCharacter Caster()
    {
        // Registers a skill-info table and marks the battle as started; the "waiting" row of
        // Skill_castability expects no cast without BattleStarted.
        Table<IOSkillInfo>("{'100000001':{}}");
        var bc = Fighter(Players, 0);
        bc.BattleStarted = true;
        return bc;
    }

    [Fact]
    public void Timer_skill_casts_when_charged_until_its_uses_run_out()
    {
        var bc = Caster();
        var skill = Skill(bc, Auto1 + ",'onTimer':{'Tick':true,'Length':" + F("2") + "}}}}");
        for (int cast = 0; cast < 3; cast++)
        {
            // Each round, 1.5 s leaves the charge short of 2 and the character idle; 1 s more
            // reaches 2.5 and casts while uses remain, so rounds 0 and 1 cast and round 2 does
            // not. Set then returns the character to Idle so the next round is not blocked.
            bc.Skills.Update(1.5f);
            Assert.True(bc.sm.IsStateOf(BattleCharacterSM.State.Idle));
            bc.Skills.Update(1f);
            Assert.Equal(cast < 2, bc.sm.IsStateOf(BattleCharacterSM.State.AutoSkill1));
            ((TestSM)bc.sm).Set(BattleCharacterSM.State.Idle);
        }
        // With no uses left the charge is expected to stop at the length, 2, rather than run on to
        // 2.5.
        Assert.Equal(0, skill.UsableCount);
        Assert.Equal(2f, skill.TimerTick);
    }

    [Theory]
    [InlineData("dead", false)]
    [InlineData("waiting", false)]
    [InlineData("silenced", false)]
    [InlineData("busy", false)]
    [InlineData("used", false)]
    [InlineData("charging", false)]
    [InlineData("ready", true)]
    public void Skill_castability(string situation, bool castable)
    {
        var bc = Caster();
        var skill = Skill(bc, Auto1 + ",'onTimer':{'Tick':true,'Length':" + F("2") + "}}}}");
        // A charge equal to the length of 2 counts as charged and 1 as charging; each other
        // situation changes one thing from that ready base.
        skill.TimerTick = situation == "charging" ? 1f : 2f;
        var sm = (TestSM)bc.sm;
        switch (situation)
        {
            case "dead": sm.Set(BattleCharacterSM.State.Dead); break;
            case "waiting": bc.BattleStarted = false; break;
            case "silenced": bc.StatusFlag.Silence = true; break;
            case "busy": sm.Set(BattleCharacterSM.State.UltimateSkill); break;
            case "used": skill.UsableCount = 0; break;
        }
        Assert.Equal(castable, bc.Skills.IsSkillCastable(skill) == IsSkillCastableResult.Enable);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Charged_ultimate_waits_for_the_tap_unless_the_team_casts_automatically(bool auto)
    {
        var bc = Caster();
        Players.CastUltimateSkillAutomatically = auto;
        var ult = Skill(bc, "{'Name':'u','SkillType':'UltimateSkill','UsableCount':" + F("-1") +
            ",'Trigger':{'Action':{'StateChange':{'To':'UltimateSkill'}},'Condition':{'Chance':" + F("1") + ",'onTimer':{'Tick':true,'Length':" + F("1") + "}}}}");
        // One second fully charges a length-1 ultimate; with automatic casting it is cast and its
        // charge is expected to drop to 0, otherwise it stays at 1 awaiting a tap.
        bc.Skills.Update(1f);
        Assert.Equal(auto, bc.sm.IsStateOf(BattleCharacterSM.State.UltimateSkill));
        Assert.Equal(auto ? 0f : 1f, ult.TimerTick);
    }

    // A character's attacks reach the skills of its own team (onAttack); hits it takes reach the
    // skills of its own team too (onHit). The scope tells whose event it is.
    [Theory]
    [InlineData("Self", "onAttack", "owner", "WithNormal", true)]
    [InlineData("Self", "onAttack", "ally", "WithNormal", false)]
    [InlineData("Ally", "onAttack", "ally", "WithNormal", true)]
    [InlineData("Ally", "onAttack", "owner", "WithNormal", false)]
    [InlineData("Self", "onHit", "owner", "WithNormal", true)]
    [InlineData("Ally", "onHit", "ally", "WithNormal", true)]
    [InlineData("Self", "onAttack", "owner", "WithCritical", false)]
    public void Hit_events_fire_the_skill_of_the_matching_scope(string scope, string evt, string who, string with, bool fires)
    {
        var bc = Caster();
        // Auto1 ends open, so this adds a block such as 'Self':{'onAttack':{'WithNormal':true}}
        // and closes the JSON.
        Skill(bc, Auto1 + ",'" + scope + "':{'" + evt + "':{'" + with + "':true}}}}}");
        var ally = Fighter(Players, 10);
        var enemy = Fighter(Enemies, 100);
        // ally is on the owner's team; onAttack rows have actor strike the enemy, onHit rows have
        // the enemy strike actor.
        var actor = who == "owner" ? bc : ally;
        if (evt == "onAttack") Strike(actor, enemy, Flat(1));
        else Strike(enemy, actor, Flat(1));
        Assert.Equal(fires, bc.sm.IsStateOf(BattleCharacterSM.State.AutoSkill1));
    }

    [Fact]
    public void Non_ticking_timer_fills_only_with_mana_hits()
    {
        var bc = Caster();
        var skill = Skill(bc, Auto1 + ",'onTimer':{'Tick':false,'Length':" + F("2") + "}}}}");
        // Five seconds of Update leave a non-ticking timer at 0; each strike made with Flat(1,
        // true) is expected to add 1, so two reach the length 2 and the next Update casts.
        bc.Skills.Update(5f);
        Assert.Equal(0f, skill.TimerTick);
        var enemy = Fighter(Enemies, 100);
        Strike(bc, enemy, Flat(1, true));
        Strike(bc, enemy, Flat(1, true));
        Assert.Equal(2f, skill.TimerTick);
        bc.Skills.Update(0.1f);
        Assert.True(bc.sm.IsStateOf(BattleCharacterSM.State.AutoSkill1));
    }

    [Fact]
    public void Cooldown_actions_move_the_charge_of_targeted_skills_only()
    {
        var bc = Caster();
        var ult = Skill(bc, "{'Name':'u','SkillType':'UltimateSkill','UsableCount':" + F("-1") +
            ",'Trigger':{'Action':{},'Condition':{'Chance':" + F("1") + ",'onTimer':{'Tick':false,'Length':" + F("4") + "}}}}");
        var auto = Skill(bc, Auto1 + ",'onTimer':{'Tick':false,'Length':" + F("4") + "}}}}");
        var fill = Def<BattleCharacterSkillTriggerActionSkillCooldownDef>("{'Target':['UltimateSkill'],'Type':'Ratio','Value':" + F("0.5") + "}").Create(1);
        // Ratio 0.5 is expected to fill half of the ultimate's length 4, giving 2, and to leave
        // the AutoSkill1 skill, which is not in Target, at 0.
        bc.Skills.ApplyCooldownData(fill);
        Assert.Equal(2f, ult.TimerTick);
        Assert.Equal(0f, auto.TimerTick);
        Assert.Equal("Battle_Buff_Cooltime_Decrease", Assert.Single(UI.Buffs));
        var drain = Def<BattleCharacterSkillTriggerActionSkillCooldownDef>("{'Target':['UltimateSkill'],'Type':'Tick','Value':" + F("-10") + "}").Create(1);
        // Tick -10 from 2 would give -8; the charge is expected to stop at 0.
        bc.Skills.ApplyCooldownData(drain);
        Assert.Equal(0f, ult.TimerTick);
    }

    [Fact]
    public void Entrance_skill_gets_its_uses_back_and_fires_before_the_battle_starts()
    {
        var bc = Caster();
        bc.BattleStarted = false;
        var skill = Skill(bc, Auto1 + ",'onEnter':true}}}");
        skill.UsableCount = 0;
        Assert.Equal(IsSkillCastableResult.Disable, bc.Skills.IsSkillCastable(skill));
        // The assertions right after expect OnEnter to grant one use and cast before
        // StartCoroutine returns, even though the battle has not started.
        bc.StartCoroutine(bc.Skills.OnEnter());
        Assert.True(bc.sm.IsStateOf(BattleCharacterSM.State.AutoSkill1));
        Assert.Equal(1, skill.UsableCount);
        bc.Skills.OnLeave();
        Assert.Equal(IsSkillCastableResult.Disable, bc.Skills.IsSkillCastable(skill));
    }

    // An effect item fires when the clip's time reaches its frame at the effect frame rate.
    [Fact]
    public void Effect_items_fire_on_their_frame()
    {
        var go = new UnityEngine.GameObject("key");
        go.SetActive(false);
        go.AddComponent<UnityEngine.Animation>();
        var fx = go.AddComponent<CharacterFx>();
        fx.Anim = go.AddComponent<SmoothMoves.BoneAnimation>();
        go.SetActive(true);
        fx.Data = new CharacterFxData();
        fx.Data.GetState("Attack").Items.Add(new CharacterFxSpriteAnimation { Frame = 12 });
        var frames = new FxFrames();
        fx.Play(frames, "Attack");
        // The clip time is set by hand and Update is called by name in place of a running frame;
        // the item at Frame 12 is expected to be reported once.
        fx.Anim.mAnimation["Attack"].time = 0.5f;
        Call(typeof(CharacterFx), fx, "Update");
        Assert.Equal(new[] { 12 }, frames.Frames);
    }

    /// <summary>
    /// Records the Frame of each item handed to OnFrame; its other members return fixed values or
    /// keep no handlers, so only the frame callback is observed.
    /// </summary>
    class FxFrames : CharacterFxController
    {
        public List<int> Frames = new List<int>();
        public event OnChangeFxSpeed OnChangeFxSpeedEvent { add { } remove { } }
        public event OnChangeFxScale OnChangeFxScaleEvent { add { } remove { } }
        public event OnChangeFxColor OnChangeFxColorEvent { add { } remove { } }
        public UnityEngine.Vector3 Scale { get { return UnityEngine.Vector3.one; } }
        public float Speed { get { return 1f; } }
        public float GetLastDelta(bool ignoreDeltaModifier) { return 0f; }
        public void OnFrame(List<CharacterFxDataItem> items) { items.ForEach(i => Frames.Add(i.Frame)); }
        public void OnFrameReset() { }
    }
}
