/*
 * Gives the tests their shared base. EngineTest points the engine host at the shipped assets and
 * at a fresh temporary persistent folder, and clears every game singleton before and after each
 * test through Statics.ResetAll, which nulls their static fields by reflection. Parallel runs are
 * turned off because the engine host and the singletons are static and shared by all tests.
 * BattleTest builds on this: it wires a BattleManager to two opposing teams and a recording
 * TestUI, and Fighter adds characters whose TestSM state machine does nothing on entering a state,
 * so a test sets states by hand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using LitJson;
using MonsterLove.StateMachine;
using TELRIVIO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Test scaffolding for the rule tests: engine and singleton resets, in-memory tables, small fighters.
public abstract class EngineTest : IDisposable
{
    /// <summary>
    /// A unique folder for each test instance, so no two tests share persistent files.
    /// </summary>
    protected readonly string Temp = Path.Combine(Path.GetTempPath(), "rules-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// The persistent path is captured before the constructor replaces it, so Dispose can put it
    /// back.
    /// </summary>
    readonly string persistent = EngineHost.PersistentDataPath;

    // <repo>, from this file's place in it
    public static readonly string Repo = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Here()), ".."));
    static string Here([CallerFilePath] string path = "") { return path; }

    protected EngineTest()
    {
        // the shipped data (src/Data through src/Client/TELRIVIOOption.txt) and Resources
        EngineHost.DataPath = Path.Combine(Repo, "src", "Client", "Assets").Replace('\\', '/');
        // Singletons left by an earlier test are cleared before this test's paths are set.
        Statics.ResetAll();
        Directory.CreateDirectory(Temp);
        EngineHost.PersistentDataPath = Temp;
    }

    public virtual void Dispose()
    {
        Statics.ResetAll();
        EngineHost.PersistentDataPath = persistent;
        // Deleting the folder is best effort; an IOException, such as a file still in use, is
        // ignored.
        try { Directory.Delete(Temp, true); } catch (IOException) { }
    }

    // A table singleton holding the given JSON (the class's own Patch), whatever its file held.
    protected static T Table<T>(string json) where T : BaseJsonIO<T>
    {
        // The singleton is fetched or created first, then its contents are replaced. Single quotes
        // become double quotes so tests can write JSON in C# strings without escaping; any
        // apostrophe inside a value is turned too.
        var t = global::Singleton<T>.GetInstance;
        t.Patch(json.Replace('\'', '"'));
        return t;
    }

    protected static object Call(Type type, object target, string method, params object[] args)
    {
        // Public and private, instance and static methods are all searched; an unknown name leaves
        // m null, and the Invoke call then throws.
        var m = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        try { return m.Invoke(target, args); }
        catch (TargetInvocationException e) { throw e.InnerException; }
    }

    protected static object Get(object target, string field)
    {
        // Only fields of the runtime type are searched; a private field declared only on a base
        // class isn't found this way.
        return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
    }

    protected static void Set(object target, string field, object value)
    {
        var f = target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        // When no field matches, a public property of that name is used instead.
        if (f != null) f.SetValue(target, value);
        else target.GetType().GetProperty(field).SetValue(target, value);
    }
}

public static class Statics
{
    /// <summary>
    /// The open generic singleton bases; their closed forms, such as Singleton&lt;PlayRecords&gt;,
    /// hold the static instance fields.
    /// </summary>
    static readonly Type[] Bases = { typeof(Singleton<>), typeof(MonoSingleton<>), typeof(MonoSingletonBreakable<>), typeof(MonoSingletonWithCreate<>) };

    // Destroys every object, then forgets every singleton of the game (and its quitting flag).
    public static void ResetAll()
    {
        // Engine objects are destroyed first, before the static references to them are dropped.
        EngineHost.Reset();
        foreach (var t in typeof(PlayRecords).Assembly.GetTypes())
        {
            // Open generic types are skipped because their base chains are not closed types with
            // settable statics.
            if (t.IsGenericTypeDefinition) continue;
            // Walks each type's base chain. For every closed base made from one of the four
            // singleton definitions, every static field that is neither readonly nor const is set
            // to null; a base shared by several types is simply cleared again each time.
            for (var b = t.BaseType; b != null; b = b.BaseType)
                if (b.IsGenericType && !b.ContainsGenericParameters && Bases.Contains(b.GetGenericTypeDefinition()))
                    foreach (var f in b.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
                        if (!f.IsInitOnly && !f.IsLiteral) f.SetValue(null, null);
        }
    }
}

// The per-character state machine with its state handlers silenced, so a test sets the state itself.
public class TestSM : BattleCharacterSM
{
    bool ready;
    public void Set(State s)
    {
        // Initialize runs once, on the first Set, so that later calls only change the state.
        if (!ready) { Initialize<State>(); ready = true; }
        // Overwrite makes the change at once, without waiting for the current state to finish.
        ChangeStateFromBC(s, StateTransition.Overwrite);
    }
    /// <summary>
    /// The state machine finds handlers by their State_Enter and State_Finally names on this type;
    /// these empty ones make entering any state do nothing.
    /// </summary>
    void Begin_Enter() { } void Idle_Enter() { } void NextPhase_Enter() { } void End_Enter() { } void Dead_Enter() { }
    void Corpse_Enter() { } void Run_Enter() { } void Attack_Enter() { } void AttackCooldown_Enter() { } void Stun_Enter() { }
    void Stiff_Enter() { } void Stiff_Finally() { } void Hit_Enter() { } void UltimateSkill_Enter() { } void UltimateSkill_Finally() { }
    void AutoSkill1_Enter() { } void AutoSkill1_Finally() { } void AutoSkill2_Enter() { } void AutoSkill2_Finally() { }
    void AutoSkill3_Enter() { } void AutoSkill3_Finally() { }
}

public class TestUI : BattleUIInterface
{
    /// <summary>
    /// Each buff description shown is added in order, so tests can check which buff texts appeared.
    /// </summary>
    public List<string> Buffs = new List<string>();
    public override void ShowLoading() { }
    public override void DropLoading() { }
    public override void InitTimer(float initSec) { }
    public override void UpdateTimer(float totalSec, bool countDown) { }
    /// <summary>
    /// Each coroutine ends at once, so openings, endings and results take no time.
    /// </summary>
    public override System.Collections.IEnumerator Opening(float speed) { yield break; }
    public override void InitBattleUI(List<BattleCharacter> player, List<BattleCharacter> enemy) { }
    public override System.Collections.IEnumerator OnPhaseEndWithWin(int p) { yield break; }
    public override System.Collections.IEnumerator OnPhaseEndWithLose(int p) { yield break; }
    public override System.Collections.IEnumerator Ending(float speed = 1f) { yield break; }
    public override System.Collections.IEnumerator ShowResult(JsonData data, Action onFinish) { yield break; }
    public override void OnDamage(BattleCharacter defender, BattleDamageResult result) { }
    public override void OnBuff(BattleCharacter defender, BattleIndicatorDescription desc) { Buffs.Add(desc.Desc); }
    public override void AddBuffIcon(BattleCharacter d, BattleCharacter c, BattleCharacterSM.State s) { }
    public override void RemoveBuffIcon(BattleCharacter d, BattleCharacter c, BattleCharacterSM.State s) { }
    public override void CastSkill(BattleCharacter bc, IOSkillInfo.Skill skill) { }
}

// A small battle: two teams, a manager with neutral defence factors, and fighters built from stats.
public abstract class BattleTest : EngineTest
{
    protected readonly BattleTeam Players, Enemies;
    protected readonly TestUI UI;

    protected BattleTest()
    {
        // An object with the MainCamera tag, for code that looks the camera up by that tag.
        new GameObject("camera").tag = "MainCamera";
        var mgr = BattleManager.GetInstance;
        mgr.Params = new BattleParams();
        UI = new GameObject("ui").AddComponent<TestUI>();
        // The manager's UI calls all go to the recording TestUI.
        mgr.SelectedUI = UI;
        new GameObject("pool").AddComponent<BattlePool>();
        Players = new GameObject("players").AddComponent<BattleTeam>();
        Enemies = new GameObject("enemies").AddComponent<BattleTeam>();
        // Only the player team is on the left, and each team's Against points at the other.
        Players.LeftSide = true;
        Players.Against = Enemies;
        Enemies.Against = Players;
        mgr.PlayerTeam = Players;
        mgr.EnemyTeam = Enemies;
    }

    // A fighter at x with the given stats (the rest neutral: accuracy 1, no evasion, no crit).
    protected BattleCharacter Fighter(BattleTeam team, float x, string stats = "", int id = 100000001,
        CommonHeroInfo.StatType type = CommonHeroInfo.StatType.B, int level = 1)
    {
        // Defaults come first and the extra stats text is appended, so it must start with a comma,
        // e.g. ",'Attack':50".
        var cs = new CommonStats(JsonMapper.ToObject(("{'Accuracy':1,'Hp':1000,'StiffMax':100,'AttackSpeed':1" + stats + "}").Replace('\'', '"')), 0f);
        // The constructor is skipped, so only the fields set here hold values.
        var hero = (CommonHeroInfo)RuntimeHelpers.GetUninitializedObject(typeof(CommonHeroInfo));
        hero.heroStats = cs;
        hero.heroType = type;
        hero.attackType = BattleCharacterStat.CharacterAttackType.Physical;
        // baseHeroInfo is set through reflection on its property.
        typeof(CommonHeroInfo).GetProperty("baseHeroInfo").SetValue(hero,
            new BaseHeroInfo(id, 1, level, 0, 0, new[] { 1, 1, 1, 1 }, new BaseEquipInfo[0], null, 0));

        // Names follow the team's member count, e.g. bc0, then bc1.
        var go = new GameObject("bc" + team.Members.Count);
        go.transform.position = new Vector3(x, 0, 0);
        var bc = go.AddComponent<BattleCharacter>();
        var sm = go.AddComponent<TestSM>();
        bc.cv = go.AddComponent<BattleCharacterVisual>();
        bc.sm = sm;
        sm.bc = bc;
        // Only the Idle state has animation data, since the state is set to Idle below.
        sm.States = new Dictionary<string, BattleCharacterState> { { "Idle", new BattleCharacterState { AnimationName = "Idle" } } };
        bc.heroInfo = hero;
        bc.Id = id;
        bc.IdStr = id.ToString();
        bc.Team = team;
        bc.Stat = new BattleCharacterStatInst(bc, new BattleCharacterStat(hero));
        bc.Buffs = new BattleCharacterBuffCollection(bc);
        bc.Skills = new BattleCharacterSkillCollection(bc);
        bc.DesignData = new BattleBulletDesignDefCollection();
        // The character is put in Idle before joining the team.
        sm.Set(BattleCharacterSM.State.Idle);
        team.Members.Add(bc);
        return bc;
    }

    protected static BattleBulletHitDamageData Flat(float amount, bool mana = false)
    {
        // A Number damage kind takes the factor itself as the amount of damage.
        return new BattleBulletHitDamageData { DamageKind = BattleBulletHitDamageDataDef.DamageType.Number, DamageFactor = amount, GenMana = mana };
    }

    // a hit as bullets land it: crit and miss off, the buff and team hooks on
    protected static void Strike(BattleCharacter attacker, BattleCharacter target, BattleBulletHitDamageData data)
    {
        target.Damage(attacker, data, false, false, Vector3.zero, null, true, false);
    }

    /// <summary>
    /// Parses JSON into T after the same quote swap as Table, so definitions can be written with
    /// single quotes.
    /// </summary>
    protected static T Def<T>(string json) { return JsonMapper.ToObject<T>(json.Replace('\'', '"')); }
}
