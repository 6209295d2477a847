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
        Assert.Equal(new[] { 20, 20 }, new[] { (int)players["0"]["0"]["CharacterLevel"], (int)players["0"]["1"]["CharacterLevel"] });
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

    [Fact]
    public void The_bot_plays_its_presets_and_writes_its_log_file()
    {
        Tool("simulator");
        string log = Path.Combine(Temp, "bot-log.json"), config = Path.Combine(Temp, "config.json");
        var example = JsonMapper.ToObject(File.ReadAllText(Path.Combine(Repo, "host", "examples", "bot", "config.json")));
        example["LogPath"] = log;
        example["GameSpeed"] = 30;
        File.WriteAllText(config, example.ToJson());
        var bot = Host.Scenes.StartBot(config, Repo);
        Until(() => !bot.playing, "the bot's plays");

        Assert.Equal(2, bot.playLoopCount);
        Assert.Equal(2, Log.ToString().Split('\n').Count(l => l.StartsWith("[Log] Clear Play")));
        Assert.Equal("[[],[]]", File.ReadAllText(log));   // a list a battle; the bot's listeners collect nothing
        Assert.Equal(30f, BattleTimeScaleManager.GetInstance.GameSpeed);
        Assert.Equal("10101", BattleManager.GetInstance.StageId);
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
}
