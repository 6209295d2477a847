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
    public void Start_runs_from_the_logo_to_home_and_the_login_reply_fills_the_account_heroes_and_materials()
    {
        Home();
        string[] got;
        lock (Server.Received) got = Server.Received.ToArray();
        Assert.Equal(new[] { "boracay", "login", "check_mailbox", "regist_aname", "check_attend" }, got);
        Assert.Equal("home", Application.loadedLevelName);
        Assert.Equal(Host.Player.Nickname, Player.UserName);
        Assert.True(Find<HomeTopUI>().existNewMail);                        // check_mailbox: the seed's unread mail
        Assert.Equal(new[] { 100000, 1000, 100, 10, 10 }, new[] { Player.Gold, Player.Carat, Player.ArenaMedal, Player.Level, Player.SkillPoint });
        Assert.Equal(new[] { 200110101, 200210101, 200310101 }, Heroes.acquiredHeroes.Select(h => h.heroId).OrderBy(i => i));
        var hero = Heroes.GetAcquiredHeroById(200110101);
        Assert.Equal(new[] { 2, 1, 10 }, new[] { hero.evolution, hero.promote, hero.level });
        Assert.Equal(new[] { true, true, false, false, false, false }, hero.equipments.Select(e => e.isEquiped));
        Assert.Equal(new[] { "10106101" }, hero.lego_bricks);
        Assert.Equal(200410101, Heroes.availableHeroes.Single().heroId);      // its soul stones are all there
        foreach (var m in Server.State["materials"].AsObject())
            Assert.Equal(Int(m.Value), Owned(int.Parse(m.Key)));
    }

    [Fact]
    public void Arena_defence_deck_is_sent_and_saved()
    {
        Home();
        var deck = ViewContainer.GetViewUI(UIView.BaseViewName.deck_setting).GetComponent<DeckSettingUI>();
        deck.OpenInArenaUI(false);
        foreach (var hero in Heroes.acquiredHeroes)
        {
            var card = Placed<DecksettingHero>();
            card.heroInfo = hero;
            Assert.True(deck.EnterDeck(card));
        }
        Send("arena_defense_deck", deck.StartBattle);
        var sent = Server.State["arena"]["defense_deck"].AsArray().Select(Int).ToArray();
        Assert.Equal(3, sent.Length);
        Assert.Equal(sent.Select(i => i.ToString()), DeckSettingUI.GetSavedDeckHeros("ArenaDeffense"));
    }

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
    public void Arena_status_then_season_reward_and_a_market_purchase()
    {
        Home(s => s["arena"]["preseason_ranking"] = new JsonObject { ["ranking"] = 3 });
        var arena = ViewContainer.GetViewUI(UIView.BaseViewName.arena).GetComponent<ArenaUI>();
        Send("arena_status", arena.GetComponent<UIView>().OpenUI);
        Assert.Equal(1000, Player.rating);
        Assert.Equal(new[] { "라이벌", "용사" }, arena.normalRankList.Select(r => r.userName));     // the ranking rows, best first
        Assert.True(Player.arenaRewad);
        int carat = Int(Account["carat"]);
        Send("arena_reward", arena.RequestAreanaReward);
        Assert.Equal(carat + 50, Player.Carat);
        Assert.Equal("Arena_Reward_ReceiveMessage", PopupKey());
        Assert.False(Player.arenaRewad);
        var goods = Placed<ArenaMarketItemBox>();
        goods.SetItemBox("ArenaMarketGoods01");
        int slates = Owned(10104001);
        Send("purchase", goods.onClick);
        Assert.Equal(new[] { 80, slates + 3 }, new[] { Player.ArenaMedal, Owned(10104001) });
        Assert.Equal("남은 수량 2", ((UILabel)Get(goods, "limitedCountLabel")).text);   // ArenaMarketInfo: 3 a day
        Assert.Equal(1, MarketManager.GetInstance.GetPurcahseRecord(MarketInfo.MarketType.arena, "ArenaMarketGoods01").count);
    }

    [Fact]
    public void Invasion_opens_with_the_rivals_and_a_search_finds_the_next_one()
    {
        JsonNode rival = null;
        Home(s =>
        {
            var slots = s["invasion"]["slot_info"].AsArray();
            slots[0]["reward_ts"] = "2026-01-01T00:00:00Z";     // beaten: the next bar may search
            rival = slots[1].DeepClone();
            slots.RemoveAt(2);
            slots.RemoveAt(1);
        });
        CloseAttendance();
        Send("open_invasion", InvasionUI.OpenUI);
        Assert.True(InvasionManager.GetInstance.invaderList.Single().isClear);
        Server.State["invasion"]["slot_info"].AsArray().Add(rival);     // the server has a rival for slot 1
        var bars = (List<IInvasionScrollBar>)Get(ViewContainer.GetViewUI(UIView.BaseViewName.invasion).GetComponent<InvasionUI>(), "wantedList");
        int gold = Int(Account["gold"]);
        Send("search_invasion_slot", ((WantedPlayer)bars[1]).onClick);
        Assert.Equal("도적 두목", InvasionManager.GetInstance.invaderList[1].aName);
        Assert.Equal(gold - StageInvasionInfo.GetInstance.BattleEnterGold, Player.Gold);
    }

    [Fact]
    public void Treasure_market_box_is_bought_for_gold()
    {
        Home();
        Find<HomeTopUI>().OpenTreasureMarket();
        var market = ViewContainer.GetViewUI(UIView.BaseViewName.market_newtreasure).GetComponent<MarketNewUI>();
        int gold = Int(Account["gold"]), stones = Owned(10102001);
        Send("purchase", ((MarketNewItemCategory)Get(market, "NormalItemBox")).onClickBuyOne);
        Assert.Equal(new[] { gold - 1000, stones + 2 }, new[] { Player.Gold, Owned(10102001) });
        Assert.Equal(1, MarketManager.GetInstance.GetPurcahseRecord(MarketInfo.MarketType.treasure, "CommonTreasure01").count);
    }

    [Fact]
    public void Cash_market_purchase_unpaid_by_the_store_grants_nothing()
    {
        Home();
        int carat = Player.Carat;
        Send("issue_payload", () => IABManager.GetInstance.BillingStart(1, "carat_100", null));
        Assert.Equal("CashShop_GoodsLimit_Fail", PopupKey());
        Assert.Equal(0, Count("verify_payload") + Count("confirm_payload"));
        Assert.Equal(new[] { carat, 1000 }, new[] { Player.Carat, Int(Account["carat"]) });
    }

    [Fact]
    public void Mission_is_opened_run_with_a_deck_and_rewarded()
    {
        Home();
        var selecter = Placed<MissionSelecter>();
        selecter.missionIndex = 1;
        selecter.SetMission();
        Send("open_mission", () => UICamera.Click(((UIButton)Get(selecter, "btnScript")).gameObject));
        var ui = PopupContainer.GetPopupUI(UIView.OverlayViewName.mission).GetComponent<missionUI>();
        var ready = ui.readyObj.GetComponent<missionReady>();
        foreach (var item in ready.HeroListGrid.GetChildList().Take(2).ToList())   // main condition: two heroes
            UICamera.Click(item.gameObject);
        Send("start_mission", ready.MissionStart);
        Assert.Equal(2, Server.State["mission_list"]["1"]["deck"].AsArray().Count);
        Assert.NotNull(Player.GetMissionData("1")["end_ts"]);              // reopening shows it running
        var going = ui.GoingObj.GetComponent<missionGoing>();
        EngineHost.Step(31 * 60f);                                          // its 30 minutes pass
        Assert.True(going.ComplateBtn.activeSelf);
        int gold = Int(Account["gold"]);
        Send("reward_mission", () => going.ReciveReward(going.ComplateBtn));
        Assert.True(Player.Gold >= gold + 1000);                            // main reward, and the sub reward if met
        Assert.False(Player.IsOpenedMission("1"));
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
    public void VIP_benefits_show_the_players_level_and_points_to_the_next()
    {
        Home(s => { s["account"]["vip_level"] = 2; s["account"]["vip_point"] = 400; });
        PopupContainer.GetPopupUI(UIView.OverlayViewName.vip_benefit).GetComponent<UIView>().OpenUI();
        var vip = PopupContainer.GetPopupUI(UIView.OverlayViewName.vip_benefit).GetComponent<VIPBenefitUI>();
        Until(() => vip.gameObject.activeSelf, "VIP benefits open");
        Assert.Equal("VIP 2", ((UILabel)Get(vip, "VipLevel")).text);
        Assert.Equal("400/600", ((UILabel)Get(vip, "CurrentVipPoint")).text);   // VIPLevelInfo: 600 for VIP 3
        Assert.Equal("VIP 3", ((UILabel)Get(vip, "rightVIPLevel")).text);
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
