using System.Linq;
using System.Text.Json.Nodes;
using TELRIVIO;
using UnityEngine;
using Xunit;

// The jobs of arena, invasion, markets and missions: each plays its file from home, as `--play` runs it.
public class ContentJobTests : JobTest
{
    [Fact]
    public void Arena_defence_deck_battle_season_reward_and_market_with_its_reset()
    {
        Home();
        Play("contents-arena.play");
        var arena = Server.State["arena"];
        Assert.Equal(new[] { 200110101, 200210101, 200310101 }, arena["defense_deck"].AsArray().Select(Int));
        Assert.Equal(new[] { "200110101", "200210101", "200310101" }, DeckSettingUI.GetSavedDeckHeros("ArenaDeffense"));
        Assert.Equal(1, Count("battle_result_arena"));
        Assert.Equal(1, Int(arena["win_count"]) + Int(arena["lose_count"]));
        Assert.Null(arena["preseason_ranking"]);                              // the season reward is taken once
        Assert.Equal(1050, Player.Carat);                                     // its 50 carats
        Assert.Equal(new[] { "라이벌", "용사" }, Find<ArenaUI>().normalRankList.Select(r => r.userName));
        // three slates bought for 20 medals each, then the sold-out reset for 20 more
        Assert.Equal(Int(Account["medal"]), Player.ArenaMedal);
        Assert.Equal(100 + (Int(arena["win_count"]) == 1 ? 10 : 0) - 80, Player.ArenaMedal);
        Assert.Equal(5 + 9, Owned(10104001));
        Assert.Equal(1, Int(Server.State["reset_limit"]["arena:ArenaMarketGoods01"]));
        Assert.Null(MarketManager.GetInstance.GetPurcahseRecord(MarketInfo.MarketType.arena, "ArenaMarketGoods01"));
    }
}
