using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using TELRIVIO;
using UnityEngine;
using Xunit;

// One test a job, through the game's classes as the host joins them, from home on the game-server stand-in.
public class JobTests : JobTest
{
    [Fact]
    public void Stage_tiles_of_an_area_open_by_records_and_its_stars_give_the_chest()
    {
        Home(s => s["stage_clear_records"]["10102"] = new JsonObject { ["count"] = 1, ["star"] = 3, ["highpass"] = 0 });
        var tiles = UIFlow.GetInstance.stageUI.GetComponentInChildren<StageTileController>(true);
        tiles.StageObjs = Enumerable.Range(0, 6).Select(i => Placed<StageTileObject>(t => { t.name = i.ToString(); t.starObj = new[] { new GameObject(), new GameObject(), new GameObject() }; t.iconStarObj = t.starObj; })).ToArray();
        UIFlow.GetInstance.StageMode("Forest01_1");
        tiles.StageObjs[3].StartBattle();                    // 10104 needs 10103 cleared
        Assert.Equal("Stage_Required_Stage", PopupKey());
        Assert.False(PopupContainer.GetPopupUI(UIView.OverlayViewName.stage_info_from_home).activeSelf);
        tiles.StageObjs[2].StartBattle();                    // 10103 needs 10102 cleared
        Assert.True(PopupContainer.GetPopupUI(UIView.OverlayViewName.stage_info_from_home).activeSelf);
        int gold = Int(Account["gold"]);
        Send("stage_dig_reward", tiles.ReciveDigItem);       // 6 stars: the first chest of StageDigInfo
        Assert.Equal(gold + 1000, Player.Gold);
        Assert.True(PlayRecords.GetInstance.IsClearDigStage("Forest01_1", 0));
    }

    [Fact]
    public void Monster_dungeon_menu_opens_the_stage_info_of_the_open_dungeons_stage()
    {
        Home();
        Find<HomeTopUI>().OpenMonsterDungeon();                             // StageTypeTimeInfo: Monster01 opens every day
        var menu = PopupContainer.GetPopupUI(UIView.OverlayViewName.difficulty).GetComponent<DifficultyUI>();
        Until(() => menu.gameObject.activeSelf, "difficulty open");
        Assert.False(menu.blocks[0].activeSelf);
        UICamera.Click(menu.difficulties[0].gameObject);
        var info = PopupContainer.GetPopupUI(UIView.OverlayViewName.stage_info_from_home).GetComponent<StageInfoUI>();
        Until(() => info.gameObject.activeSelf, "stage info open");
        Assert.Equal(40501, Get(info, "stageId"));                          // StageListInfo: Monster01's first stage
        Assert.Equal("Stage_Name_40501", ((SJLabel)Get(info, "stageNameLabel")).KEY);
    }

    [Fact]
    public void Tutorial_with_a_carat_reward_runs_its_steps_and_is_rewarded_at_its_end()
    {
        Home();
        var tutorial = TutorialManager.GetInstance;
        int carat = Int(Account["carat"]);
        Send("end_tutorial", () => tutorial.BeginTutorial("10101", false));  // TutorialInfo: one step, no target to tap
        Assert.Equal(1, Count("start_tutorial"));
        Assert.Equal(carat + 10, Player.Carat);
        Assert.True(PopupContainer.GetPopupUI(UIView.OverlayViewName.reward_list).activeSelf);   // the first completion
        Assert.False(tutorial.UnderTutorial);
    }

    [Fact]
    public void Stamina_and_skill_points_regenerate_on_the_server_clock()
    {
        string before = System.DateTime.UtcNow.AddSeconds(-200).ToString("yyyy-MM-ddTHH:mm:ssZ");
        Home(s =>
        {
            var account = s["account"];
            account["stamina"]["amount"] = 68;                              // StaminaInfo: at most 70 at level 10
            account["skill_point"]["amount"] = 5;
            account["stamina"]["last_updated"] = before;
            account["skill_point"]["last_updated"] = before;
        });
        int skill = Player.SkillPoint;
        Run(110);                                   // GeneralInfo: stamina each 300 s, skill points each 600 s, from last_updated
        Assert.Equal(new[] { 69, skill }, new[] { Player.Stamina, Player.SkillPoint });
        Run(300);
        Assert.Equal(new[] { 70, skill + 1 }, new[] { Player.Stamina, Player.SkillPoint });
        Run(300);
        Assert.Equal(70, Player.Stamina);
    }
}
