using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;
using TELRIVIO;
using UnityEngine;
using Xunit;

// The developer tools from their own scenes (host --scene simulator / tiles, --bot CONFIG): the simulator's battles
// between the teams the player picks, the bot's preset battles and its log file, the stage-tile export.
public class ToolJobTests : JobTest
{
    // what the battles broadcast: who fell, which enemy waves were cleared
    class Watch : BattleEventListener
    {
        public readonly List<string> Dead = new List<string>();
        public readonly List<int> Cleared = new List<int>();
        public void StartLoading(BattleReferee referee, List<List<CommonHeroInfo>> pt, List<List<CommonHeroInfo>> et) { }
        public void CastAutoSkill(int phase, BattleCharacter bc, BattleCharacterSkillInst inst, BattleTimeScaleManager btsm) { }
        public void CastUltimateSkill(int phase, BattleCharacter bc, BattleCharacterSkillInst inst, BattleTimeScaleManager btsm) { }
        public void CharacterDead(int phase, BattleCharacter bc, BattleTimeScaleManager btsm) { Dead.Add(bc.name + " " + bc.heroInfo.heroId); }
        public void ClearPhase(int phase, BattleTimeScaleManager btsm) { Cleared.Add(phase); }
        public void Damage(BattleCharacter attacker, BattleDamageResult damage, BattleCharacterSkillInst skill) { }
        public void EndBattle(int phase, bool win, bool timeout, BattleTimeScaleManager btsm) { }
    }

    [Fact]
    public void The_simulator_runs_the_picked_teams_to_the_end_shows_again_and_runs_a_stage()
    {
        Tool("simulator");
        var watch = new Watch();
        BattleManager.GetInstance.RegisterEventListener(watch);
        Play("tools-simulator.play");

        // the player team as picked; the enemy team as the stage 10101 imported it
        var players = JsonMapper.ToObject(PlayerPrefs.GetString("BattleSimulatorPlayerTeam"));
        Assert.Equal(new[] { "200110101", "200110101" }, new[] { players["0"]["0"]["Id"].ToString(), players["0"]["1"]["Id"].ToString() });
        Assert.Equal(new[] { 50, 50 }, new[] { (int)players["0"]["0"]["CharacterLevel"], (int)players["0"]["1"]["CharacterLevel"] });
        Assert.False(players["0"].Keys.Contains("2"));                        // the third knight removed
        Assert.Contains("[Error] Enemy Team is Empty", Log.ToString());       // before: the enemy team cleared, then both reset
        Assert.Contains("[Error] Player Team is Empty", Log.ToString());
        var setting = BattleSimulator.GetInstance.StageSetting;              // toggled, 120 applied, 5 typed and loaded over
        Assert.Equal(new object[] { "10101", 120, "Survive" }, new object[] { setting.StageId, setting.BattleTime, setting.BattleTimeCondition });
        Assert.Equal("120", BattleSimulator.GetInstance.LabelBattleTime.text);
        var enemies = JsonMapper.ToObject(PlayerPrefs.GetString("BattleSimulatorEnemyTeam"));
        Assert.Equal("300210101", enemies["1"]["0"]["Id"].ToString());
        // the first battle: the enemy knight fell; the second: both waves of the stage's monsters, each cleared
        Assert.Equal(new[] { "Enemy0_0 200110101", "Enemy0_0 300110101", "Enemy0_1 300110101", "Enemy1_0 300210101" }, watch.Dead.Take(1).Concat(watch.Dead.Skip(1).OrderBy(d => d)).ToArray());
        Assert.Equal(new[] { 0, 0, 1 }, watch.Cleared.ToArray());
        Assert.Equal("10101", BattleManager.GetInstance.StageId);
        Assert.True(BattleSimulator.GetInstance.gameObject.activeSelf);
        Assert.False(BattleManager.GetInstance.PlayerTeam.gameObject.activeSelf);
    }

    // the example bot configuration with the given changes, run to its end: the bot
    BattleBot Bot(Action<JsonData> change)
    {
        Tool("simulator");
        string config = Path.Combine(Temp, "config.json");
        var example = JsonMapper.ToObject(File.ReadAllText(Path.Combine(Repo, "host", "examples", "bot", "config.json")));
        change(example);
        File.WriteAllText(config, example.ToJson());
        var bot = Host.Scenes.StartBot(config, Repo);
        Until(() => !bot.playing && BestHTTP.HTTPRequest.Pending == 0, "the bot's plays");
        return bot;
    }

    // a battle's log as the bot wrote it: each entry in order, with its common part of this battle on stage 10101
    static void AssertBattle(JsonData battle, string clientId)
    {
        var entries = Enumerable.Range(0, battle.Count).Select(i => battle[i]).ToList();
        Assert.All(entries, e => Assert.Equal(new[] { entries[0]["common"]["battleId"].ToString(), clientId, "10101" },
            new[] { e["common"]["battleId"].ToString(), e["common"]["clientId"].ToString(), e["common"]["stageId"].ToString() }));
        var enter = entries.First();
        Assert.Equal("Enter", enter["tag"].ToString());
        Assert.Equal(new[] { "200110101 10", "200310101 10" }, Enumerable.Range(0, 2).Select(i => enter["player"][i]["id"] + " " + enter["player"][i]["level"]).ToArray());
        var enemies = Enumerable.Range(0, enter["enemy"].Count).Select(i => (int)enter["enemy"][i]["id"]).ToArray();
        Assert.Equal(new[] { 300110101, 300110101, 300210101 }, enemies);
        // the player's team casts, every enemy falls, both waves are cleared, then the fight's end: won in time
        Assert.Contains(entries, e => e["tag"].ToString() == "CastSkill" && (int)e["id"] == 200110101);
        Assert.Equal(enemies, entries.Where(e => e["tag"].ToString() == "CharacterDead").Select(e => (int)e["id"]).OrderBy(id => id).ToArray());
        Assert.Equal(new[] { 0, 1 }, entries.Where(e => e["tag"].ToString() == "ClearPhase").Select(e => (int)e["phase"]).ToArray());
        var leave = entries.Last();
        Assert.Equal("Leave True False 1", string.Join(" ", leave["tag"], leave["win"], leave["timeout"], leave["phase"]));
        // the damage the player's characters dealt: at least the enemies' hit points, each hit counted once
        var stats = JsonMapper.ToObject(File.ReadAllText(Path.Combine(Repo, "src", "Data", "CharacterBasicStatInfo.json")));
        int hp = enemies.Sum(id => (int)stats[id.ToString()]["Hp"]);
        var damage = leave["damage"];
        Assert.Equal(new[] { "200110101", "200310101" }, damage.Keys.OrderBy(k => k).ToArray());
        double dealt = damage.Keys.Sum(k => new[] { "attack", "auto1", "auto2", "auto3", "ultimate" }.Sum(f => (double)damage[k][f]));
        Assert.InRange(dealt, hp, 2 * hp - 1);
    }

    [Fact]
    public void The_bot_plays_its_presets_and_writes_its_log_file()
    {
        string log = Path.Combine(Temp, "bot-log.json");
        var bot = Bot(config => config["LogPath"] = log);

        Assert.Equal(2, bot.playLoopCount);
        Assert.Equal(2, Log.ToString().Split('\n').Count(l => l.StartsWith("[Log] Clear Play")));
        var logs = JsonMapper.ToObject(File.ReadAllText(log));   // a list a battle
        Assert.Equal(2, logs.Count);
        string clientId = logs[0][0]["common"]["clientId"].ToString();
        AssertBattle(logs[0], clientId);
        AssertBattle(logs[1], clientId);
        Assert.NotEqual(logs[0][0]["common"]["battleId"].ToString(), logs[1][0]["common"]["battleId"].ToString());
        Assert.Equal(10f, BattleTimeScaleManager.GetInstance.GameSpeed);
        Assert.Equal("10101", BattleManager.GetInstance.StageId);
    }

    [Fact]
    public void The_bot_posts_each_battles_log_to_the_server_which_keeps_it()
    {
        Server.DataRoot = Temp;
        Server.Start();
        Bot(config =>
        {
            config["PushResultTo"] = 1;
            config["DataBaseUrl"] = Server.Url;
            config["ProtocolName"] = "battle_log";
        });

        Assert.Equal(new[] { "battle_log", "battle_log" }, Server.Received.ToArray());
        string file = Path.Combine(Temp, "battle_log.log");
        Assert.Equal(2, Log.ToString().Split('\n').Count(l => l.StartsWith("[server] battle_log: a log of") && l.TrimEnd().EndsWith(file)));
        var lines = File.ReadAllLines(file);
        Assert.Equal(2, lines.Length);
        var first = JsonMapper.ToObject(lines[0]);
        AssertBattle(first, first[0]["common"]["clientId"].ToString());
        AssertBattle(JsonMapper.ToObject(lines[1]), first[0]["common"]["clientId"].ToString());
    }

    [Fact]
    public void The_tile_tool_exports_the_marked_tiles_of_an_area()
    {
        string file = Path.Combine(Application.dataPath, "StageData2.json");
        try
        {
            Tool("tiles");
            Play("tools-tiles.play");
            var data = JsonMapper.ToObject(File.ReadAllText(file));
            Assert.Equal(new[] { "0", "3", "4" }, data["Forest01_1"].Keys.ToArray());
            Assert.Equal("10101", data["Forest01_1"]["3"]["StageID"].ToString());
            Assert.Equal("10102", data["Forest01_1"]["4"]["StageID"].ToString());
            Assert.Equal("Stage", data["Forest01_1"]["4"]["Type"].ToString());
        }
        finally { File.Delete(file); }
    }

    [Fact]
    public void The_tile_tool_exports_the_area_still_being_laid_out()
    {
        string file = Path.Combine(Application.dataPath, "StageData2.json");
        try
        {
            Tool("tiles");
            Play("tools-tiles.play", 13);                                         // to the mark on tile 4, the area not chosen again
            Find<CellDataManager>().ExportJson();
            var data = JsonMapper.ToObject(File.ReadAllText(file));
            Assert.Equal(new[] { "0", "3", "4" }, data["Forest01_1"].Keys.ToArray());
        }
        finally { File.Delete(file); }
    }
}
