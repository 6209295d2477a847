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
        Assert.Contains("[host] show simple_popup(Clone)\n[screen] popupText: 방어 덱을 먼저 정해 주세요.", Log.ToString().Replace("\r", ""));
        var arena = Server.State["arena"];
        Assert.Equal(new[] { 200110101, 200210101, 200310101 }, arena["defense_deck"].AsArray().Select(Int));
        Assert.Equal(new[] { "200110101", "200210101", "200310101" }, DeckSettingUI.GetSavedDeckHeros("ArenaDeffense"));
        Assert.Equal(1, Count("battle_result_arena"));
        Assert.Equal(1, Int(arena["win_count"]) + Int(arena["lose_count"]));
        Assert.Null(arena["preseason_ranking"]);                              // the season reward is taken once
        Assert.Equal(1, Count("arena_reward"));
        Assert.Equal(Int(Account["carat"]), Player.Carat);
        Assert.Equal(new[] { "라이벌", "용사" }, ViewContainer.GetViewUI(UIView.BaseViewName.arena).GetComponent<ArenaUI>().normalRankList.Select(r => r.userName));
        // three slates bought for 20 medals each, then the sold-out reset for 20 more
        Assert.Equal(Int(Account["medal"]), Player.ArenaMedal);
        Assert.Equal(100 + (Int(arena["win_count"]) == 1 ? 10 : 0) - 80, Player.ArenaMedal);
        Assert.Equal(5 + 9, Owned(10104001));
        Assert.Equal(1, Int(Server.State["reset_limit"]["arena:ArenaMarketGoods01"]));
        Assert.Null(Server.State["purchase_record"]["arena"]["ArenaMarketGoods01"]);
    }
    [Fact]
    public void Treasure_market_box_and_ten_box_for_gold_revealed_with_the_fixed_reward_shown()
    {
        Home();
        int[] fixedReward = { 10102001, 10102002, 10102003 };
        var before = fixedReward.Select(Owned).ToArray();
        Play("contents-treasure.play");
        Assert.Equal(2, Count("get_treasure_market_fixed_reward"));                // one a category
        // the ten box holds the fixed reward the market shows (one of each) besides its draws from the seed's pools,
        // which hold these stones two at a time
        Assert.All(fixedReward.Select((m, i) => Owned(m) - before[i]), n => Assert.Equal(1, n % 2));
        Assert.Equal(fixedReward.Select(m => Int(Server.State["materials"][m.ToString()])), fixedReward.Select(Owned));
        Assert.Equal(2, Count("purchase"));
        var record = Server.State["purchase_record"]["treasure"].AsObject();
        Assert.Equal(new[] { 1, 1 }, new[] { Int(record["CommonTreasure01"]["count"]), Int(record["CommonTreasure02"]["count"]) });
        Assert.Equal(Int(Account["gold"]), Player.Gold);
        Assert.Equal(1, MarketManager.GetInstance.GetPurcahseRecord(MarketInfo.MarketType.treasure, "CommonTreasure02").count);
        var market = ViewContainer.GetViewUI(UIView.BaseViewName.market_newtreasure);
        Assert.Equal(1, market.GetComponentInChildren<MarketFixedReward>(true).id);
        var pool = Server.State["markets"]["treasure"]["CommonTreasure01"]["pool"].AsArray();
        Assert.Contains(market.transform.Find("OneItem/Icon/count").GetComponent<UILabel>().text, pool.Select(m => m["amount"].ToString()));   // the one box's draw
    }

    [Fact]
    public void Cash_item_unpaid_by_the_store_grants_nothing_and_VIP_benefits_show_the_next_level()
    {
        Home();
        Play("contents-cash.play");
        Assert.Equal(1, Count("issue_payload"));
        Assert.Equal(0, Count("verify_payload") + Count("confirm_payload"));
        Assert.Equal(Int(Account["carat"]), Player.Carat);
        Assert.DoesNotContain(Server.State["payloads"].AsObject(), p => (bool)p.Value["verified"]);
        Assert.True(Count("check_subscriptings") > 0);
        Assert.Equal(0, Count("subscription_reward"));                          // seed: today's reward taken
        var vip = PopupContainer.GetPopupUI(UIView.OverlayViewName.vip_benefit).GetComponent<VIPBenefitUI>();
        Assert.Equal("VIP 0", ((UILabel)Get(vip, "VipLevel")).text);
        Assert.Equal("0/100", ((UILabel)Get(vip, "CurrentVipPoint")).text);     // VIPLevelInfo: 100 for VIP 1
    }
    [Fact]
    public void Invasion_search_battle_bonus_and_reset()
    {
        Home();
        Play("contents-invasion.play");
        Assert.Equal(1, Count("search_invasion_slot"));
        Assert.Equal(1, Count("result_invasion"));
        Assert.Equal(1, Count("receive_invasion_bonus"));                     // opened by the third rival beaten
        Assert.Equal(Int(Account["carat"]), Player.Carat);
        Assert.Equal(1, Int(Server.State["reset_limit"]["invasion"]));
        var slots = Server.State["invasion"]["slot_info"].AsArray();
        Assert.All(slots, s => Assert.Null(s["found"] ?? s["reward_ts"]));       // the reset hides every rival again
        Assert.Empty(InvasionManager.GetInstance.invaderList);
        Assert.Empty(Server.State["invasion"]["bonus_info"].AsArray());
    }
    [Fact]
    public void Mission_from_its_selecter_is_started_with_two_heroes_and_rewarded_after_its_time()
    {
        Home(s => s["attend"]["today"] = "mon");                               // no carats from the attendance
        Play("contents-mission.play");
        Assert.Equal(new[] { 1, 1, 1 }, new[] { Count("open_mission"), Count("start_mission"), Count("reward_mission") });
        Assert.Null(Server.State["mission_list"]["1"]["deck"]);                // rewarded: the heroes are back
        Assert.False(Player.IsOpenedMission("1"));
        Assert.Equal(Int(Account["gold"]), Player.Gold);
        Assert.Equal(Int(Account["carat"]), Player.Carat);
        Assert.Equal(1, Int(Server.State["account_play_record"]["mission"]));
        Assert.Equal(1000 + 10 + 10, Player.Carat);                            // tutorial 10102 and the sub reward: a woman was sent
    }

    [Fact]
    public void A_mission_finished_early_is_charged_its_carats_and_pays_no_sub_reward_the_heroes_miss()
    {
        Home(s =>
        {
            s["attend"]["today"] = "mon";                                            // no carats from the attendance
            s["account"]["vip_level"] = 1;                                           // the client asks VIP 1 for an early finish
            s["mission_list"]["1"]["sub_condition"] = new JsonObject { ["gender"] = new JsonObject { ["0"] = 2 } };   // two men
        });
        Play("contents-mission.play", 35);                                       // to the early finish's tap
        Assert.Equal(new[] { 1, 1 }, new[] { Count("reward_mission"), Int(Server.State["mission_direct_reward"]["count"]) });
        Assert.Null(Server.State["mission_list"]["1"]["deck"]);
        // 1000, + 10 (tutorial 10102), - 9 (StageMissionInfo: 10 x (29 of 30 minutes left / 30)^1.5); no sub reward
        Assert.Equal(new[] { 1001, 1001 }, new[] { Int(Account["carat"]), Player.Carat });
    }
}
