/*
 * Plays recorded input files through the home screen against a test server, then compares three
 * things: the server's state, the client's PlayRecords and Player, and the lines logged from the
 * screen. Most tests start from Home(), note a balance before playing, and check it afterwards on
 * both the client and the server account so that both sides agree. The gold bonus test skips the
 * screens and sends requests straight to the server, checking each reply's status and reward.
 */
using System.Linq;
using System.Text.Json.Nodes;
using TELRIVIO;
using UnityEngine;
using Xunit;

// The stage jobs from the header, each its play file under host/examples/ on the shipped seed: the stage tiles and
// their star chest, the sweep and reset, the dungeons, the tutorials.
public class StageJobTests : JobTest
{
    [Fact]
    public void Stage_select_shows_a_locked_tiles_message_opens_a_stage_and_the_star_chest_gives_its_reward()
    {
        Home();
        // Gold is noted before the play so the check below can add exactly the win and the chest.
        int gold = Int(Account["gold"]);
        Play("stages-select.play");
        string log = Log.ToString();
        Assert.Contains("[screen] popupText: 이끼 낀 오솔길에서 별 1개가 필요합니다.", log);   // 10103 needs a star on 10102
        Assert.Contains("[screen] dig/stars: 3/6", log);                                          // the seed's 10101
        Assert.Contains("[screen] stars: 6/6", log);                                              // and 10106 won
        // The server's clear record of 10106 is checked for one clear and three stars.
        Assert.Equal(new[] { 1, 3 }, new[] { Int(Server.State["stage_clear_records"]["10106"]["count"]), Int(Server.State["stage_clear_records"]["10106"]["star"]) });
        Assert.Equal(1, Count("stage_dig_reward"));
        Assert.True(PlayRecords.GetInstance.IsClearDigStage("Forest01_1", 0));
        // The client's gold must equal the server account's, so the chest reward reached both
        // sides.
        Assert.Equal(Int(Account["gold"]), Player.Gold);
        Assert.Equal(gold + 100 + 1000, Player.Gold);                                             // the win's gold, StageDigInfo's first chest
        Assert.DoesNotContain("[screen] scroll/grid/row(Clone)/name: 캐럿", log);                 // its carats are 0: no row
    }

    [Fact]
    public void Sweep_of_a_cleared_stage_and_reset_of_a_used_up_boss_stage()
    {
        Home();
        // Highpass stones and carats are noted before the sweep, so the spending can be checked.
        int stones = Owned(10104001), carat = Int(Account["carat"]);
        Play("stages-sweep.play");
        // Three sweeps were sent; each costs one stone, as the next line checks.
        Assert.Equal(3, Count("highpass"));
        Assert.Equal(stones - 3, Owned(10104001));                                                // a highpass stone a run
        Assert.Equal(new[] { 1, 1 }, new[] { Int(Server.State["stage_clear_records"]["10101"]["highpass"]), 1 });
        Assert.Equal(2, Int(Server.State["stage_clear_records"]["20101"]["highpass"]));
        Assert.Contains("[screen] remain/count: 0/3", Log.ToString());                            // Boss01: three a day, used up
        Assert.Equal(1, Count("reset_hero_stage"));
        // The reset brings the day's consumption of 20101 back to 0 and counts one reset.
        Assert.Equal(0, PlayRecords.GetInstance.GetStageCompleteConsume("20101"));
        Assert.Equal(1, PlayRecords.GetInstance.GetResetCount("20101"));
        Assert.Equal(new[] { carat - 50, carat - 50 }, new[] { Player.Carat, Int(Account["carat"]) });   // VIPHeroStageResetInfo 1
        // The boss tile's label shows the count after the reset, three runs of three left.
        Assert.Equal("고블린 족장 [3/3]", GameObject.Find("homeUI(Clone)/CellView/Tiles/tiles/5/name").GetComponent<UILabel>().text);
    }

    [Fact]
    public void Gold_monster_and_scholar_dungeons_each_reach_their_result_screen()
    {
        Home();
        int gold = Int(Account["gold"]), carat = Int(Account["carat"]);
        Play("stages-dungeons.play");
        Assert.Equal(4, Count("battle_result"));
        var records = Server.State["stage_clear_records"];
        // Each of the three won dungeon stages has exactly one clear on the server.
        Assert.Equal(new[] { 1, 1, 1 }, new[] { "30101", "40501", "40101" }.Select(s => Int(records[s]["count"])));
        Assert.Null(records["40102"]);                                                           // lost: its window shows the hint alone
        Assert.Contains("[host] show NormalBattleUI/ScholarResult\n[screen] fail/Helpmessage: ", Log.ToString().Replace("\r", ""));   // no gains above it
        var played = PlayRecords.GetInstance;
        Assert.Equal(new[] { 1, 1, 2 }, new[] { played.GetStageCompleteConsume("Daily01"), played.GetStageEnteranceConsume("Monster01"), played.GetStageEnteranceConsume("Condition01") });   // 40101, 40102
        Assert.Contains("[host] show scholarDungeons(Clone)/difficulty/title\n[screen] .: 2", Log.ToString().Replace("\r", ""));
        // Only lines of the scholar result grid with an equipAmount of 1 are counted.
        Assert.Equal(3, Log.ToString().Split('\n').Count(l => l.StartsWith("[screen] grid/row(Clone)[") && l.Contains("]/equipAmount: 1")));   // 40101's drops, each a row of ScholarEquipmentInfo
        Assert.Equal(Int(Account["gold"]), Player.Gold);
        Assert.Equal(gold + 600 + 300 + 200 + 600, Player.Gold);                                 // StageBaseInfo: the sectors' gold of 30101, 40501, 40101; 30101's bonus
        Assert.Equal(new[] { carat - 1, carat - 1 }, new[] { Player.Carat, Int(Account["carat"]) });   // 600 gold / 2000, rounded up
    }

    [Fact]
    public void An_entrance_limit_resets_at_its_expiry_when_an_earlier_expiry_was_moved_later()
    {
        Home();
        // The current time is taken in milliseconds since the Unix epoch from the game's own
        // timer, so the expiry stamps below are relative to the game clock.
        long now = (long)(SJTimer.GetInstance.currentTime - PlayRecords.UnixEpoch).TotalMilliseconds;
        var records = PlayRecords.GetInstance;
        // The first update gives 10101 and 10102 one use each, expiring after 10 s and 20 s.
        records.UpdateEntaranceLimit(LitJson.JsonMapper.ToObject("{\"10101\":{\"count\":1,\"expire_ts\":" + (now + 10000) + "},\"10102\":{\"count\":1,\"expire_ts\":" + (now + 20000) + "}}"));
        records.UpdateEntaranceLimit(LitJson.JsonMapper.ToObject("{\"10101\":{\"count\":2,\"expire_ts\":" + (now + 100000) + "}}"));   // leaves the 10 s one empty
        // The assertion needs Run(25) to pass 10102's 20 s expiry but not 10101's moved 100 s one.
        Run(25);
        Assert.Equal(new[] { 2, 0 }, new[] { records.GetStageEnteranceConsume("10101"), records.GetStageEnteranceConsume("10102") });
    }

    [Fact]
    public void Gold_dungeon_bonus_follows_a_won_gold_battle_once()
    {
        int carat = Int(Account["carat"]);
        // Before any won gold battle the bonus is refused.
        Assert.Equal("failed", Ask("get_bonus_gold_daily_stage", "{\"stage\": 30103}")["status"].ToString());
        Ask("start_battle", "{\"stage\": 30103, \"deck\": []}");
        Ask("battle_result", "{\"stage\": 30103, \"battle_result\": 1, \"clear_rank\": 3}");
        int gold = Int(Account["gold"]);
        // After winning 30103, asking for another stage, 30102, is still refused.
        Assert.Equal("failed", Ask("get_bonus_gold_daily_stage", "{\"stage\": 30102}")["status"].ToString());
        Assert.Equal(1800, Int(Ask("get_bonus_gold_daily_stage", "{\"stage\": 30103}")["reward"]["gold"]));
        // The bonus adds its 1800 gold and costs one carat on the account.
        Assert.Equal(new[] { gold + 1800, carat - 1 }, new[] { Int(Account["gold"]), Int(Account["carat"]) });
        // A second claim for the same win is refused, so the bonus is paid once.
        Assert.Equal("failed", Ask("get_bonus_gold_daily_stage", "{\"stage\": 30103}")["status"].ToString());
    }

    [Fact]
    public void Tutorials_after_the_nickname_and_after_a_first_clear_run_to_their_end()
    {
        // The seed is changed before the game starts, and the play file is named here.
        Home(s => s["attend"]["today"] = "mon", "stages-tutorials.play");      // a day whose attendance pays no carats
        int carat = Int(Account["carat"]);
        Play();
        Assert.Contains("[screen] popupText: 쓸 수 없는 이름입니다.", Log.ToString());               // the listed word refused
        // After the refusal, the accepted nickname is stored on the client and on the account
        // alike.
        Assert.Equal(new[] { "모험가", "모험가" }, new[] { Player.UserName, (string)Account["nickname"] });
        Assert.Equal(2, Count("start_tutorial"));
        Assert.Contains("[screen] textLabel01: 환영합니다! 시나리오 버튼으로 첫 스테이지에 도전해 봅시다.", Log.ToString());
        Assert.Equal(1, Count("end_tutorial"));                                                   // only the one with carats reports its end
        // The server records only tutorial 10102 as finished.
        Assert.Equal(new[] { 10102 }, Server.State["tutorials"].AsArray().Select(Int));
        Assert.Equal(new[] { carat + 10, carat + 10 }, new[] { Player.Carat, Int(Account["carat"]) });   // TutorialInfo 10102
        Assert.Equal(1, PlayRecords.GetInstance.GetStageClearCount("10102"));
        // No tutorial is still running at the end.
        Assert.False(TutorialManager.GetInstance.UnderTutorial);
    }
}
