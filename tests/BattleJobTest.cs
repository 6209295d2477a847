using TELRIVIO;
using UnityEngine;
using Xunit;

// J16: from home the scenario button, a tile, its stage info and the deck (the owned heroes tapped in) start stage
// 10101; the heroes' thumbnails cast by hand, then AutoBtn; the battle reports its result, the result screen applies
// the reply and its next button returns home (host/examples/stages-battle.play).
public class BattleJobTest : JobTest
{
    [Fact]
    public void A_normal_stage_battle_reaches_its_result()
    {
        Home(s => s["stage_clear_records"]["10101"]["star"] = 1);
        int gold = Int(Account["gold"]), clears = Int(Server.State["stage_clear_records"]["10101"]["count"]);
        Play("stages-battle.play");

        // a win: the reply's clear record, then the result screen's hero exp and the gold of `current`
        Assert.Equal(1, Count("battle_result"));
        Assert.Equal(clears + 1, PlayRecords.GetInstance.GetStageClearCount("10101"));
        Assert.Equal(3, PlayRecords.GetInstance.GetStageStarCount("10101"));    // no one down, within the time: three stars
        Assert.Equal(3, Int(Server.State["stage_clear_records"]["10101"]["star"]));
        foreach (var hero in Server.State["heroes"].AsArray())
            Assert.Equal(new[] { Int(hero["level"]), Int(hero["exp"]) }, new[] { Heroes.GetAcquiredHeroById(Int(hero["base"])).level, Heroes.GetAcquiredHeroById(Int(hero["base"])).exp });
        Assert.True(Heroes.GetAcquiredHeroById(200210101).exp > 0);
        Assert.Equal(Int(Account["gold"]), Player.Gold);
        Assert.True(Player.Gold > gold);
        Assert.Contains("[host] tap NormalBattleUI/Result/nextBtn", Log.ToString());
        Assert.Null(GameObject.Find("battle_root(Clone)"));
        Assert.NotNull(GameObject.Find("UIRoot/NGUI UI Root"));
    }

    [Fact]
    public void A_level_gained_in_battle_shows_in_the_header_and_its_popup()
    {
        Home(s => s["account"]["exp"] = 995);
        // the fight, then the level-up popup that stands before the result screen, closed; next returns home
        Play("stages-battle.play", 26, "show LevelUp(Clone)", "tap LevelUp(Clone)/close", "tap NormalBattleUI/Result/nextBtn", "show topUI(Clone)/default/account");

        // the stage's AccountExp (10) fills level 10's bar (1000)
        Assert.Equal(new[] { 11, 11 }, new[] { Int(Account["level"]), Player.Level });
        Assert.Contains("[screen] level: 11", Log.ToString());      // the popup
        Assert.Equal("11", GameObject.Find("topUI(Clone)/default/account/level").GetComponent<UILabel>().text);
    }
}
