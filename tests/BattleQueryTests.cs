/*
 * Target queries and end-of-battle rules are checked against one fixed field: me at x 0 and mate
 * at -50 on the player side, and the enemies near, mid and far at 100, 200 and 300 with set hp,
 * element, stun and attack range. Run turns a JSON query def, and an optional parameter, into the
 * picked characters' names joined by commas, so each case compares one string. Db builds a query
 * database with named entries and a camera for the lookup, fallback, position and count-query
 * tests. AlivePlayers fills the player side to four and lays some out as corpses for BattleReferee
 * and NormalBattleStateMachine.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Target queries (BattleTargetQueryDef/Character, BattleTargetQueryDB, BattleTargetQueryResults) and
// the end-of-battle rules (BattleReferee, NormalBattleStateMachine win and clear rank).
public class BattleQueryTests : BattleTest
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test starts from the state the
    /// constructor sets.
    /// </summary>
    readonly BattleCharacter me, mate, near, mid, far;

    public BattleQueryTests()
    {
        me = Fighter(Players, 0);
        mate = Fighter(Players, -50);
        far = Fighter(Enemies, 300, ",'AttackRange':60");
        near = Fighter(Enemies, 100, ",'AttackRange':50");
        // mid's hp is 2000 so that its hp ratio and current hp come out as separate numbers: 400
        // left of 2000 is 20 %, near has 500 of 1000, 50 %, and far keeps its full 1000.
        mid = Fighter(Enemies, 200, ",'Hp':2000,'AttackRange':10");
        near.Stat.Hp.Change(-500f);      // 50 %
        mid.Stat.Hp.Change(-1600f);      // 20 %, 400 left
        // near is the only fire and the only stunned character, which is why the element and
        // status-flag filters keep just near.
        near.Stat.Element = BattleCharacterStat.CharacterElement.Fire;
        near.StatusFlag.Stun = true;
        // These names are what Run joins, so the expected strings are written in them.
        me.name = "me"; mate.name = "mate"; near.name = "near"; mid.name = "mid"; far.name = "far";
    }

    /// <summary>
    /// With no who the query runs from me; a null param passes no QueryParamData at all.
    /// </summary>
    string Run(string def, string param = null, BattleCharacter who = null)
    {
        var q = Def<BattleTargetQueryDef>(def);
        var p = param == null ? null : Def<QueryParamData>(param);
        return string.Join(",", q.Query(who ?? me, p).Select(r => r.name));
    }

    /// <summary>
    /// The sort names read inverted: "Decending" puts the smallest value first, near, mid, far by
    /// distance 100, 200, 300, and mid, near, far by hp ratio 20, 50, 100 %. "Ascending" puts the
    /// largest first, far 1000, near 500, mid 400 by current hp. A Max of 2 keeps only the first
    /// two after sorting; 0 keeps them all.
    /// </summary>
    [Theory]
    [InlineData("Distance", "Decending", 0, "near,mid,far")]
    [InlineData("Distance", "Ascending", 0, "far,mid,near")]
    [InlineData("Distance", "Decending", 2, "near,mid")]
    [InlineData("Hp", "Decending", 0, "mid,near,far")]       // by hp ratio
    [InlineData("CurrentHp", "Ascending", 0, "far,near,mid")]
    public void Query_sorts_and_keeps_Max(string property, string sort, int max, string expected)
    {
        Assert.Equal(expected, Run("{'Character':{'Team':'Enemy','Alive':true,'Property':'" + property + "','Sort':'" + sort + "','Max':" + max + "}}"));
    }

    /// <summary>
    /// Enemy normally picks the other side. When me is charmed it picks its own side without
    /// itself, so only mate. Chaos makes Ally pick the enemies, and an unflagged Ally includes me
    /// itself.
    /// </summary>
    [Theory]
    [InlineData("Enemy", "", "near,mid,far")]
    [InlineData("Enemy", "Charmed", "mate")]          // a charmed character attacks its own side, not itself
    [InlineData("Ally", "Chaos", "near,mid,far")]
    [InlineData("Ally", "", "me,mate")]
    [InlineData("Self", "", "me")]
    public void Query_team_swaps_when_charmed(string team, string flag, string expected)
    {
        if (flag == "Charmed") me.StatusFlag.Charmed = true;
        if (flag == "Chaos") me.StatusFlag.Chaos = true;
        Assert.Equal(expected, Run("{'Character':{'Team':'" + team + "','Alive':true,'Property':'Distance','Sort':'Decending'}}"));
    }

    /// <summary>
    /// Ether hides mid from an Enemy query, but Any still returns it. With Alive false the query
    /// returns only the dead, so far alone. Without a Property the result follows member order.
    /// </summary>
    [Fact]
    public void Ether_is_untargetable_except_by_Any_and_dead_are_picked_only_when_asked()
    {
        mid.StatusFlag.Ether = true;
        ((TestSM)far.sm).Set(BattleCharacterSM.State.Corpse);
        Assert.Equal("near", Run("{'Character':{'Team':'Enemy','Alive':true}}"));
        Assert.Equal("far", Run("{'Character':{'Team':'Enemy','Alive':false}}"));
        Assert.Equal("me,mate,near,mid", Run("{'Character':{'Team':'Any','Alive':true}}"));
    }

    /// <summary>
    /// Range is measured from me at x 0. MinRange 100 to MaxRange 200 keeps near at 100 but drops
    /// mid at 200. Attack range 10 to 50 keeps mid at 10 and near at 50 and drops far at 60.
    /// </summary>
    [Theory]
    [InlineData("Range", "{'Range':{'MinRange':100,'MaxRange':200}}", "near")]   // upper bound excluded
    [InlineData("AttackRange", "{'AttackRange':{'MinRange':10,'MaxRange':50}}", "near,mid")]   // both bounds included
    [InlineData("Element", "{'Element':'Fire'}", "near")]
    [InlineData("StatusFlag", "{'StatusFlag':{'Stun':true}}", "near")]
    [InlineData("Distance", "{}", "")]             // a parameter without a filter for the property keeps nothing
    public void Query_filters_by_parameter(string property, string param, string expected)
    {
        // Max 5 is above the three enemies, so only the parameter's filter limits the result.
        Assert.Equal(expected, Run("{'Character':{'Team':'Enemy','Alive':true,'Max':5,'Property':'" + property + "','Sort':'Decending'}}", param));
    }

    // BattleTargetQuery.cs Filter: Max 0 is no limit, so a first candidate that fails the filter does
    // not end the query.
    [Fact]
    public void Unlimited_query_keeps_every_match_of_its_filter()
    {
        Assert.Equal("near", Run("{'Character':{'Team':'Enemy','Alive':true,'Max':0,'Property':'Element'}}", "{'Element':'Fire'}"));
    }

    /// <summary>
    /// The GameObject stays inactive while DBScript and BattleCamera are set, so the component's
    /// Awake and OnEnable run on SetActive(true) with both already in place. The single quotes are
    /// swapped to double quotes to make valid JSON.
    /// </summary>
    BattleTargetQueryDB Db()
    {
        var go = new GameObject("db");
        go.SetActive(false);
        var db = go.AddComponent<BattleTargetQueryDB>();
        db.DBScript = new TextAsset(("{'nearest_enemy':{'Character':{'Team':'Enemy','Alive':true,'Max':2,'Property':'Distance','Sort':'Decending'}}," +
            "'dead_enemy':{'Character':{'Team':'Enemy','Alive':false}}," +
            "'nearest_spot':{'Character':{'Team':'Enemy','Alive':true,'Max':1,'Property':'Distance','Sort':'Decending'},'ConvertCharacterToPosition':true,'TargetTeam':'Enemy'}," +
            "'enemy_middle':{'PredefinedPosition':['middle_of_enemy_side'],'TargetTeam':'Enemy'}}").Replace('\'', '"'));
        // The camera stands at x 50; the enemy_middle position below is measured from it.
        var cam = new GameObject("battle camera");
        cam.transform.position = new Vector3(50, 0, 0);
        db.BattleCamera = cam.AddComponent<Camera>();
        go.SetActive(true);
        return db;
    }

    /// <summary>
    /// dead_enemy finds nothing while every enemy lives, so the query follows Next to unknown. That
    /// name is not in the database, so it follows that entry's own Next to nearest_enemy, whose
    /// first pick is near.
    /// </summary>
    [Fact]
    public void Database_falls_back_along_Next()
    {
        var db = Db();
        var found = db.Query(me, "dead_enemy", Def<QueryParamData>("{'Next':{'Query':'unknown','QueryParam':{'Next':{'Query':'nearest_enemy'}}}}"));
        Assert.Same(near, found.First.Character);
        Assert.Equal(0, db.Count(me, "unknown", null));
        // nearest_enemy has Max 2, so it counts two of the three living enemies.
        Assert.Equal(2, db.Count(me, "nearest_enemy", null));
    }

    /// <summary>
    /// nearest_spot turns its one pick, near, into a fixed position at x 100. Because its
    /// TargetTeam is Enemy, Check accepts any enemy, even far, and refuses mate until mate is
    /// charmed. enemy_middle is a predefined spot a quarter of the screen width right of the
    /// camera's x 50.
    /// </summary>
    [Fact]
    public void Position_results_hit_anyone_of_their_team()
    {
        var db = Db();
        var spot = db.Query(me, "nearest_spot").First;
        Assert.True(spot.HasFixedPosition);
        Assert.Equal(100f, spot.GetPosition().x);
        Assert.True(spot.Check(null, far));
        Assert.False(spot.Check(null, mate));
        mate.StatusFlag.Charmed = true;
        Assert.True(spot.Check(null, mate));
        var middle = db.Query(me, "enemy_middle").First;
        Assert.Equal(50f + Screen.width * 0.25f, middle.GetPosition().x);
        Assert.Same(Enemies, middle.GetTeam());
    }

    // BattleCharacterStat.cs BattleCharacterStatValue.Value: the count of a modifier's count query
    // scales that modifier only; each modifier starts again from a rate of 1.
    [Fact]
    public void Count_query_scales_only_its_own_modifier()
    {
        // The database is built first so that the nearest_spot name used by the count query
        // exists.
        Db();
        me.Stat.AddModifier(new BattleCharacterStatModifier { StatName = "Defence", OpType = BattleCharacterStatModifierDef.OperatorType.Add, Value = 10, CountQuery = "nearest_spot" });
        me.Stat.AddModifier(new BattleCharacterStatModifier { StatName = "Defence", OpType = BattleCharacterStatModifierDef.OperatorType.Add, Value = 5 });
        // nearest_spot keeps at most one enemy, so the count is 1: 10 x 1 + 5 = 15.
        Assert.Equal(15f, me.Stat.GetStatByName("Defence"));
        Enemies.Members.Clear();
        // Refresh recomputes Defence after the enemies are removed; the count is now 0, which
        // leaves 0 + 5.
        me.Stat.Refresh("Defence");
        Assert.Equal(5f, me.Stat.GetStatByName("Defence"));    // no enemy: the first adds nothing
    }

    // ---- end of battle ----

    void AlivePlayers(int alive)
    {
        // Adds two players at -200 and -300 to make four, then marks members from index alive to 3
        // as corpses. For example, alive 2 leaves me and mate standing.
        for (int i = 2; i < 4; i++) Fighter(Players, -100 * i);
        for (int i = alive; i < 4; i++) ((TestSM)Players.Members[i].sm).Set(BattleCharacterSM.State.Corpse);
    }

    /// <summary>
    /// Defeat with a 60 s limit forces an end only after 61 s, and the result is a loss. Limit 0
    /// never times out. Three survivors needed with two alive forces an end at once. Survive ends
    /// with a forced win when time runs out with enough survivors, and a forced loss when too few
    /// are left.
    /// </summary>
    [Theory]
    // type, limit, survivors needed, alive (of 4), elapsed: force end, force-end win, win once the enemy waves are gone
    [InlineData("Defeat", 60, 0, 4, 30f, false, false, true)]
    [InlineData("Defeat", 60, 0, 4, 61f, true, false, true)]
    [InlineData("Defeat", 0, 0, 4, 999f, false, false, true)]      // no time limit
    [InlineData("Defeat", 60, 3, 2, 10f, true, false, false)]
    [InlineData("Survive", 60, 2, 1, 10f, true, false, false)]
    [InlineData("Survive", 60, 2, 2, 61f, true, true, true)]
    public void Referee_rules(string type, int limit, int need, int alive, float elapsed, bool forceEnd, bool forceWin, bool win)
    {
        AlivePlayers(alive);
        BattleTimeScaleManager.GetInstance.BattleElapsedTime = elapsed;
        var referee = new BattleReferee(new BattleUIStageSetting { StageId = "10101", BattleTime = limit, BattleTimeCondition = type, BattleSurvivorCondition = need });
        Assert.Equal(forceEnd, referee.NeedForceEnd(Players));
        Assert.Equal(forceWin, referee.IsForceEndWin(Players));
        // Null members stands for no enemy wave left, so the win then depends only on the survivor
        // count.
        Enemies.Members = null;
        Assert.Equal(win, referee.IsPlayerTeamWin(Players, Enemies));
    }

    /// <summary>
    /// The battle type, survivor count and time limit are written into the machine's fields by
    /// reflection through Set.
    /// </summary>
    NormalBattleStateMachine Machine(string type, int need, float limit)
    {
        var nbsm = new GameObject("nbsm").AddComponent<NormalBattleStateMachine>();
        Set(nbsm, "battleType", System.Enum.Parse(typeof(NormalBattleStateMachine.BattleType), type));
        Set(nbsm, "requireSurvivor", need);
        Set(nbsm, "LimitTime", limit);
        return nbsm;
    }

    [Theory]
    [InlineData("Defeat", 0, 4, false, true)]
    [InlineData("Defeat", 0, 4, true, false)]     // an enemy still stands
    [InlineData("Defeat", 3, 2, false, false)]    // too few survivors
    [InlineData("Survive", 2, 2, true, true)]
    public void Battle_is_won(string type, int need, int alive, bool enemyStands, bool win)
    {
        // Every enemy is dead in the Formation copy, and enemyStands brings near back to Idle.
        AlivePlayers(alive);
        Enemies.Formation = new List<BattleCharacter>(Enemies.Members);
        foreach (var e in Enemies.Members) ((TestSM)e.sm).Set(BattleCharacterSM.State.Dead);
        if (enemyStands) ((TestSM)near.sm).Set(BattleCharacterSM.State.Idle);
        Assert.Equal(win, Machine(type, need, 60).IsPlayerTeamWin);
    }

    /// <summary>
    /// With StageRankConditionTime 0.5 and a 60 s limit, the time star needs at most 30 s; 31 s
    /// loses it. Losing one of the four heroes loses another star. With limit 0 the threshold is 0
    /// x 0.5 = 0, so 0.1 s already misses the time star.
    /// </summary>
    [Theory]
    [InlineData(4, 30f, 60f, 3)]
    [InlineData(4, 31f, 60f, 2)]      // slower than half the limit
    [InlineData(3, 30f, 60f, 2)]      // one hero lost
    [InlineData(3, 31f, 60f, 1)]
    [InlineData(4, 0.1f, 0f, 2)]      // no limit: the time star needs no time at all
    public void Clear_rank(int alive, float elapsed, float limit, int rank)
    {
        Table<TELRIVIO.GeneralInfo>("{'StageRankConditionTime':0.5}");
        AlivePlayers(alive);
        BattleTimeScaleManager.GetInstance.BattleElapsedTime = elapsed;
        // GetClearRank is invoked through Call by reflection rather than directly.
        Assert.Equal(rank, Call(typeof(NormalBattleStateMachine), Machine("Defeat", 0, limit), "GetClearRank"));
    }
}
