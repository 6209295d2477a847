/*
 * Checks game rules against small tables given as JSON text: hero stat totals, whether a stage can
 * be entered and which popup message explains a refusal, weekly dungeon opening windows on the
 * server clock, and quest progress counts. Tests fill the tables they need with Table, set the
 * player's level, play records and clock through the singletons, then call one rule and compare
 * its answer.
 */
using LitJson;
using TELRIVIO;
using UnityEngine;
using Xunit;

// Hero stats, stage entry, dungeon opening times and quest progress.
public class HomeRulesTests : EngineTest
{
    /// <summary>
    /// Every single quote becomes a double quote before LitJson parses the text, so the JSON can
    /// sit inside C# strings without escapes.
    /// </summary>
    static JsonData Json(string s) { return JsonMapper.ToObject(s.Replace('\'', '"')); }

    [Fact]
    public void Hero_stats_are_base_level_promote_times_evolution_plus_items_and_bricks()
    {
        // The hero's id 1, level 20, promotion 2 and evolution 3 pick one row from each of these
        // tables.
        Table<CharacterBasicStatInfo>("{'1':{'Attack':100,'Defence':10,'Hp':1000}}");
        Table<IOCharacterBaseInfo>("{'1':{'Stat':'B'}}");
        Table<IOCharacterStatByLevel>("{'B':{'20':{'Attack':20,'Hp':100}}}");
        Table<CharacterPromtionInfo>("{'2':{'Attack':10}}");
        Table<CharacterEvolutionInfo>("{'1':{'3':{'Attack':1.5,'Hp':2}}}");
        // Only equipment 600's stat is large, so its absence from the expected attack shows that
        // only the item built with true is counted.
        Table<EquipmentBaseInfo>("{'500':{'EquipmentStatus':{'Attack':5}},'600':{'EquipmentStatus':{'Attack':1000}}}");
        Table<LegoBaseInfo>("{'7':{'SpriteName':'s','LegoBricks':[],'LegoStatus':{'Attack':3},'Name':'n','Description':'d','Icon':'i'}}");
        var hero = new BaseHeroInfo(1, 3, 20, 0, 2, new[] { 1, 1, 1, 1 },
            new[] { new BaseEquipInfo(500, true), new BaseEquipInfo(600, false) }, new[] { "7", "7" }, 0);
        var stats = HeroStatsCalculator.CalcHeroStats(hero);
        // (100 base + 20 level + 10 promotion) × 1.5 evolution = 195, then + 5 from equipment 500
        // and + 3 for each of the two "7" bricks = 206, so the flat bonuses are added after the
        // factor.
        Assert.Equal((100 + 20 + 10) * 1.5f + 5 + 3 + 3, stats.Attack);
        // (1000 + 100) × 2 = 2200; the promotion row has no Hp, so it adds nothing here.
        Assert.Equal((1000 + 100) * 2f, stats.Hp);
        Assert.Equal(10f, stats.Defence);          // a stat the evolution step leaves out keeps factor 1
    }

    // ---- stage entry ----

    PopupUI Popup()
    {
        // Builds a popup container holding a hidden message popup under popup_ui, so a refused
        // stage has a label to write into and the test can read it back.
        new GameObject("flow").AddComponent<UIFlow>();
        var container = new GameObject("popups").AddComponent<PopupContainer>();
        EngineHost.RegisterPrefab("rules popup", () => { var p = new GameObject("popup_ui"); p.AddComponent<UIView>(); p.AddComponent<PopupUI>(); return p; });
        var popup = Object.Instantiate(EngineHost.FindPrefab("rules popup"));
        popup.SetActive(false);
        ((System.Collections.Generic.Dictionary<UIView.OverlayViewName, GameObject>)Get(container, "popupUIs"))[UIView.OverlayViewName.popup_ui] = popup;
        return popup.GetComponent<PopupUI>();
    }

    [Theory]
    [InlineData("10101", true, "")]
    [InlineData("10102", false, "Stage_Required_AccountLevel")]     // needs level 5
    [InlineData("10103", false, "Stage_Required_Stage")]            // needs 2 stars on 10101
    [InlineData("10104", true, "")]                                 // 1 star on 10101 is enough
    [InlineData("30101", false, "text")]                            // daily dungeon not unlocked
    [InlineData("40101", true, "")]                                 // condition dungeon unlocked
    [InlineData("10105", false, "Popup_Need_TimeCondition")]        // its dungeon is closed now
    public void Stage_entry_rules(string stage, bool enterable, string message)
    {
        // 10101 has no requirement, 10102 asks for account level 5 against the player's 4, 10103
        // and 10104 ask for 2 and 1 stars on 10101, which the records hold at 1, and 10105 carries
        // the time condition Daily01.
        Table<StageBaseInfo>("{'10101':{'Name':'Stage_Name_10101'},'10102':{'RequiredAccountLevel':5},'10103':{'RequiredStageList':[[10101,2]]}," +
            "'10104':{'RequiredStageList':[[10101,1]]},'30101':{},'40101':{},'10105':{'StageTypeTimeConditionId':'Daily01'}}");
        Table<ContentLevelLimitInfo>("{'DailyDungeon':[1,20101],'ConditionDungeon':[3,10101],'MonsterDungeon':[1,1],'Arena':[1,1]," +
            "'Training':[1,1],'TreasureMarket':[1,1],'SnapShot':[1,1],'Mission':[1,1]}");
        // Daily01 opens only on Monday from 10:00 for one hour, and the clock set below falls on a
        // Wednesday, so 10105 is refused.
        Table<StageTypeTimeInfo>("{'Daily01':{'TimeCondition':[{'StartTime':'Monday/10/0','DurationTime':1}]}}");
        Set(PlayerContext.GetInstance, "level", 4);
        // A single clear of 10101 with one star, which meets 10104's requirement but not 10103's.
        PlayRecords.GetInstance.UpdatePlayRecord(Json("{'10101':{'count':1,'star':1,'highpass':0}}"));
        SJTimer.GetInstance.Init("2024-01-10T11:00:00Z", 0);
        var popup = Popup();
        // On refusal the check also fills the popup label; a passing stage leaves neither a key
        // nor a text, which the assertion below reads as the empty string.
        Assert.Equal(enterable, PlayRecords.GetInstance.CheckEnterableStage(stage));
        var label = (SJLabel)Get(popup, "popupText");
        // the popup's locale key, or "text" for a message given as text
        Assert.Equal(message, label.KEY ?? (string.IsNullOrEmpty(label.text) ? "" : "text"));
    }

    [Theory]
    [InlineData("Daily01", "2024-01-10T11:00:00Z", 0, true)]    // Wednesday 10:00 + 2 h
    [InlineData("Daily01", "2024-01-10T12:00:00Z", 0, true)]    // the end is still open
    [InlineData("Daily01", "2024-01-10T12:01:00Z", 0, false)]
    [InlineData("Daily01", "2024-01-10T02:00:00Z", 540, true)]  // server time zone +9 h
    [InlineData("Daily01", "2024-01-07T23:00:00Z", 0, true)]    // Sunday 22:00 + 4 h ...
    [InlineData("Daily01", "2024-01-08T01:30:00Z", 0, true)]    // ... runs into Monday
    [InlineData("Daily01", "2024-01-06T23:00:00Z", 0, false)]   // Saturday: Sunday's slot is tomorrow
    [InlineData("Sat", "2024-01-07T01:00:00Z", 0, true)]        // Sunday: Saturday 23:00 + 3 h was yesterday
    [InlineData("Unknown", "2024-01-10T11:00:00Z", 0, true)]    // unknown keys use Daily01
    public void Dungeon_opening_times(string key, string now, int timezone, bool open)
    {
        // Daily01 has two weekly windows, Sunday 22:00 for 4 h and Wednesday 10:00 for 2 h, and
        // Sat has one that crosses midnight into Sunday.
        Table<StageTypeTimeInfo>("{'Daily01':{'TimeCondition':[{'StartTime':'Sunday/22/0','DurationTime':4},{'StartTime':'Wednesday/10/0','DurationTime':2}]}," +
            "'Sat':{'TimeCondition':[{'StartTime':'Saturday/23/0','DurationTime':3}]}}");
        // The offset is in minutes: 540 / 60 = 9 hours, so 02:00 reads as 11:00 and falls inside
        // the Wednesday window.
        SJTimer.GetInstance.Init(now, timezone);
        Assert.Equal(open, StageTypeTimeInfo.GetInstance.IsOpenedDungeon(key));
    }

    [Theory]
    [InlineData(QuestInfo.QuestCompleteCond.accountLv, 7)]          // totals ignore the start count
    [InlineData(QuestInfo.QuestCompleteCond.evolution, 5)]
    [InlineData(QuestInfo.QuestCompleteCond.clearStageID, 2)]       // 3 + 1 clears - 2 at start
    [InlineData(QuestInfo.QuestCompleteCond.clearStageType, 2)]     // 4 daily clears - 2
    [InlineData(QuestInfo.QuestCompleteCond.purchaseGold, 4)]
    public void Quest_progress(QuestInfo.QuestCompleteCond cond, int progress)
    {
        // The level itself is the accountLv progress, 7, which is not reduced by the start count.
        Set(PlayerContext.GetInstance, "level", 7);
        var records = PlayRecords.GetInstance;
        // Only stages 10101 and 10102 are in the quest, so 3 + 1 = 4 clears count and the 9 clears
        // of 10103 do not.
        records.UpdatePlayRecord(Json("{'10101':{'count':3,'star':3,'highpass':0},'10102':{'count':1,'star':1,'highpass':0},'10103':{'count':9,'star':1,'highpass':0}}"));
        // Key '3' holds the daily clears (4) that clearStageType counts; the 9 under '1' are left
        // out.
        records.UpdateStageTypeClearCount(Json("{'3':{'clear_count':4,'highpass':0},'1':{'clear_count':9,'highpass':0}}"));
        // purchase_gold 6 minus the start count 2 gives 4; evolution 5 is taken as a total.
        records.UpdateAccountPlayRecords(Json("{'purchase_gold':6,'evolution':5}"));
        var quest = new QuestInfo("1")
        {
            type = QuestInfo.QuestType.DailyQuest, compCond = cond, compCount = 4,
            stageIds = new[] { 10101, 10102 }, stageTypes = new[] { QuestInfo.StageType.daily },
        };
        // start_count 2 is subtracted from the counted progress, as the clearStageID,
        // clearStageType and purchaseGold rows show.
        quest.SetServerData(Json("{'completed':false,'start_count':2}"));
        Assert.Equal(progress, quest.progressCount);
        // The percent is progress over compCount 4 with no cap: accountLv gives 7 / 4 = 1.75.
        Assert.Equal(progress / 4f, quest.progressPercent);
    }
}
