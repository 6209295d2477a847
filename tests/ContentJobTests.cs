/*
 * Arena, treasure, cash, invasion and mission jobs are tested two ways. Tests that call Home and
 * Play run a play file from home and compare the server's state with the client's copies of gold,
 * carats and medals. Tests built only from Ask call the server's endpoints directly to check its
 * rules on their own: standby resets, subscriptions and invasion bonuses.
 */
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
        // The defence deck is kept both on the server and in the client's saved deck list under
        // "ArenaDeffense".
        Assert.Equal(new[] { 200110101, 200210101, 200310101 }, arena["defense_deck"].AsArray().Select(Int));
        Assert.Equal(new[] { "200110101", "200210101", "200310101" }, DeckSettingUI.GetSavedDeckHeros("ArenaDeffense"));
        Assert.Equal(2, Count("battle_result_arena"));
        // Each of the two arena battles counts as either a win or a loss.
        Assert.Equal(2, Int(arena["win_count"]) + Int(arena["lose_count"]));
        Assert.NotNull(arena["standby_time"]);                                // the second paid its wait off: 10 carats
        Assert.Contains("[screen] currentButton/label: 10", Log.ToString());
        Assert.Null(arena["preseason_ranking"]);                              // the season reward is taken once
        Assert.Equal(1, Count("arena_reward"));
        Assert.Equal(Int(Account["carat"]), Player.Carat);
        Assert.Equal(new[] { "라이벌", "용사" }, ViewContainer.GetViewUI(UIView.BaseViewName.arena).GetComponent<ArenaUI>().normalRankList.Select(r => r.userName));
        // three slates bought for 20 medals each, then the sold-out reset for 20 more
        Assert.Equal(Int(Account["medal"]), Player.ArenaMedal);
        // Medals start at 100 and gain 10 for each win. They then lose 80: three slates at 20 each
        // plus the 20 reset.
        Assert.Equal(100 + Int(arena["win_count"]) * 10 - 80, Player.ArenaMedal);
        Assert.Equal(5 + 9, Owned(10104001));
        // The paid reset is counted in reset_limit and clears the goods' purchase record.
        Assert.Equal(1, Int(Server.State["reset_limit"]["arena:ArenaMarketGoods01"]));
        Assert.Null(Server.State["purchase_record"]["arena"]["ArenaMarketGoods01"]);
    }
    [Fact]
    public void Arena_status_counts_only_the_saved_defence_heroes_still_owned()
    {
        Home();
        // The saved list holds one owned hero, one hero not owned and a trailing comma. The shown
        // battle power equals the owned hero's alone.
        PlayerPrefs.SetString(Player.AID + "_ArenaDeffense", "200110101,200410101,");   // 200410101: not owned
        Play("contents-arena.play", 8);
        // ratingInfo and its label are private, so Get reads them by reflection.
        var record = Get(ViewContainer.GetViewUI(UIView.BaseViewName.arena).GetComponent<ArenaUI>(), "ratingInfo");
        Assert.Equal(Heroes.GetAcquiredHeroById(200110101).baseHeroInfo.battlePower.ToString(), ((UILabel)Get(record, "battlePowerLabel")).text);
    }
    /// <summary>
    /// No Home here: the test calls the server alone. The first entry has no standby wait, so its
    /// reset flag costs nothing. After a battle, an entry without the reset fails, and one with it
    /// succeeds for 10 carats.
    /// </summary>
    [Fact]
    public void Arena_entry_during_the_standby_time_needs_its_paid_reset_and_the_rival_is_a_seeded_matcher()
    {
        int carat = Int(Account["carat"]);
        var names = Server.State["arena_matchers"].AsArray().Select(m => (string)m["aname"]).ToList();
        Assert.Contains((string)Ask("start_battle_arena", "{\"reset_standby_time\": 1}")["matcher"]["aname"], names);   // no wait: free
        Ask("battle_result_arena", "{\"battle_result\": 1}");
        Assert.Equal("failed", Ask("start_battle_arena")["status"].ToString());
        Assert.Equal("succeeded", Ask("start_battle_arena", "{\"reset_standby_time\": 1}")["status"].ToString());
        Assert.Equal(carat - 10, Int(Account["carat"]));                     // ArenaBaseInfo.EntranceStandbyTimeReset
        Ask("battle_result_arena", "{\"battle_result\": 0}");
        // Moving standby_time into the past ends the wait, so the third entry succeeds without
        // paying.
        Server.State["arena"]["standby_time"] = System.DateTime.UtcNow.AddSeconds(-1).ToString("o");
        Assert.Equal("succeeded", Ask("start_battle_arena")["status"].ToString());
        Assert.Equal(new[] { 3, carat - 10 }, new[] { Int(Server.State["arena"]["entrance_count"]), Int(Account["carat"]) });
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
        // The one box's shown amount must be one of CommonTreasure01's pool amounts.
        Assert.Contains(market.transform.Find("OneItem/Icon/count").GetComponent<UILabel>().text, pool.Select(m => m["amount"].ToString()));   // the one box's draw
    }

    [Fact]
    public void Cash_item_unpaid_by_the_store_grants_nothing_and_VIP_benefits_show_the_next_level()
    {
        Home();
        Play("contents-cash.play");
        Assert.Equal(1, Count("issue_payload"));
        // A payload was issued but never verified or confirmed, so the carats stay unchanged.
        Assert.Equal(0, Count("verify_payload") + Count("confirm_payload"));
        Assert.Equal(Int(Account["carat"]), Player.Carat);
        Assert.DoesNotContain(Server.State["payloads"].AsObject(), p => (bool)p.Value["verified"]);
        Assert.True(Count("check_subscriptings") > 0);
        Assert.Equal(0, Count("subscription_reward"));                          // seed: no subscriber
        Assert.Equal(PlayerContext.SubScriptState.none, Player.subscriptings);
        Assert.Contains("[screen] popupText: 구독", Log.ToString());             // its button offers the premium tab
        var vip = PopupContainer.GetPopupUI(UIView.OverlayViewName.vip_benefit).GetComponent<VIPBenefitUI>();
        Assert.Equal("VIP 0", ((UILabel)Get(vip, "VipLevel")).text);
        Assert.Equal("0/100", ((UILabel)Get(vip, "CurrentVipPoint")).text);     // VIPLevelInfo: 100 for VIP 1
    }
    [Fact]
    public void Subscription_key_and_reward_only_for_a_subscriber_once_a_day()
    {
        // The seed has no subscriber: both check and login carry no key, and the reward is
        // refused.
        Assert.Null(Ask("check_subscriptings")["subscriptings"]);
        Assert.Null(Ask("login")["subscriptings"]);
        Assert.Equal("failed", Ask("subscription_reward")["status"].ToString());
        Account["subscriptings"] = true;                                      // a subscriber, today's reward there
        Assert.True((bool)Ask("check_subscriptings")["subscriptings"]);
        int carat = Int(Account["carat"]);
        Assert.Equal(30, Int(Ask("subscription_reward")["reward"]["carat"]));
        // Once today's 30 carats are taken, the check turns false and a second claim fails.
        Assert.False((bool)Ask("check_subscriptings")["subscriptings"]);
        Assert.Equal("failed", Ask("subscription_reward")["status"].ToString());
        Assert.Equal(carat + 30, Int(Account["carat"]));
    }
    [Fact]
    public void Invasion_search_battle_bonus_the_fourth_rival_lost_on_its_own_stage_then_reset()
    {
        Home();
        int gold = Int(Account["gold"]);
        Play("contents-invasion.play");
        // The search costs 500 gold each time. result_invasion is reported once for the win and
        // once for the loss.
        Assert.Equal(3, Count("search_invasion_slot"));                      // the third, the fourth, the first again
        Assert.Equal(2, Count("result_invasion"));
        Assert.Equal(1, Count("receive_invasion_bonus"));                     // opened by the third rival beaten
        Assert.Equal(Int(Account["carat"]), Player.Carat);
        Assert.Equal(1, Int(Server.State["reset_limit"]["invasion"]));
        var slots = Server.State["invasion"]["slot_info"].AsArray();
        // Every slot except slot 0 has neither found nor reward_ts after the reset.
        Assert.All(slots.Where(s => Int(s["slot"]) != 0), s => Assert.Null(s["found"] ?? s["reward_ts"]));   // hidden by the reset
        Assert.Single(InvasionManager.GetInstance.invaderList);
        Assert.Empty(Server.State["invasion"]["bonus_info"].AsArray());
        // three searches for 500, a win of 1000, a loss of 500 * LosePillagedGoldRate 0.5
        Assert.Equal(new[] { gold - 1500 + 1000 - 250, gold - 750 }, new[] { Player.Gold, Int(Account["gold"]) });
        Assert.Contains("[screen] fail/loseGold: 250", Log.ToString());
        Assert.Equal("60104", MonoSingletonBreakable<BattleManager>.GetInstance.StageId);   // the fourth bar's stage
        Assert.DoesNotContain("slot index out of range", Log.ToString());
    }
    /// <summary>
    /// The seed counts two rivals beaten, so bonus 0 is refused until the third win. Each loss
    /// takes 250 gold and the win returns 1000 plus those 500. The net is -500 for the search and
    /// +1000 for the win.
    /// </summary>
    [Fact]
    public void Invasion_bonus_opens_with_three_wins_once_and_a_win_pays_back_what_losses_took()
    {
        var invasion = Server.State["invasion"];
        int gold = Int(Account["gold"]), carat = Int(Account["carat"]);
        Assert.Equal("failed", Ask("receive_invasion_bonus", "{\"bonus_index\": 0}")["status"].ToString());   // two rivals beaten
        Ask("search_invasion_slot", "{\"slot\": 2}");
        Ask("result_invasion", "{\"slot\": 2, \"battle_result\": 0}");
        Ask("result_invasion", "{\"slot\": 2, \"battle_result\": 2}");
        Assert.Equal(gold - 500 - 2 * 250, Int(Account["gold"]));
        var won = Ask("result_invasion", "{\"slot\": 2, \"battle_result\": 1}");
        Assert.Equal(1000 + 2 * 250, Int(won["reward"]["gold"]));
        Assert.Equal(gold - 500 + 1000, Int(Account["gold"]));               // the losses won back
        Assert.Equal("succeeded", Ask("receive_invasion_bonus", "{\"bonus_index\": 0}")["status"].ToString());
        Assert.Equal("failed", Ask("receive_invasion_bonus", "{\"bonus_index\": 0}")["status"].ToString());
        // Bonus 1 needs rivals four to six, so it stays closed; bonus 0's 20 carats are paid only
        // once.
        Assert.Equal("failed", Ask("receive_invasion_bonus", "{\"bonus_index\": 1}")["status"].ToString());   // rivals 4-6 not beaten
        Assert.Equal(carat + 20, Int(Account["carat"]));
        Assert.Single(invasion["bonus_info"].AsArray());
    }
    [Fact]
    public void Mission_from_its_selecter_is_started_with_two_heroes_and_rewarded_after_its_time()
    {
        Home(s => s["attend"]["today"] = "mon");                               // no carats from the attendance
        Play("contents-mission.play");
        Assert.Equal(new[] { 1, 1, 1 }, new[] { Count("open_mission"), Count("start_mission"), Count("reward_mission") });
        // A rewarded mission has no deck left, and it no longer counts as opened for the player.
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
            s["mission_list"]["1"]["sub_condition"]["attack_type"] = new JsonObject { ["0"] = 2 };                       // and two physical: met
        });
        // The play stops at step 35, the early finish's tap, so the later steps do not run.
        Play("contents-mission.play", 35);                                       // to the early finish's tap
        // one condition met of two: the ready screen promised no sub reward either
        Assert.False(PopupContainer.GetPopupUI(UIView.OverlayViewName.mission).GetComponent<missionUI>().readyObj.GetComponent<missionReady>().subCheck.activeSelf);
        Assert.Equal(new[] { 1, 1 }, new[] { Count("reward_mission"), Int(Server.State["mission_direct_reward"]["count"]) });
        Assert.Null(Server.State["mission_list"]["1"]["deck"]);
        // 1000, + 10 (tutorial 10102), - 9 (StageMissionInfo: 10 x (29 of 30 minutes left / 30)^1.5); no sub reward
        Assert.Equal(new[] { 1001, 1001 }, new[] { Int(Account["carat"]), Player.Carat });
    }
}
