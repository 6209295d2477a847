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
    public void Start_runs_from_the_logo_to_home_and_checks_mail_and_attendance()
    {
        Home();
        string[] got;
        lock (Server.Received) got = Server.Received.ToArray();
        Assert.Equal(new[] { "boracay", "login", "check_mailbox", "regist_aname", "check_attend" }, got);
        Assert.Equal("home", Application.loadedLevelName);
        Assert.Equal(Host.Player.Nickname, Player.UserName);
        Assert.True(Find<HomeTopUI>().existNewMail);                        // check_mailbox: the seed's unread mail
    }

    [Fact]
    public void Login_reply_fills_the_account_heroes_and_materials()
    {
        Home();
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
    public void Hero_summon_moves_the_hero_to_the_acquired_list()
    {
        Home();
        var hero = Heroes.availableHeroes[0];
        int stones = Owned(10100004);
        Send("summon_hero", () => Heroes.SummonHero(hero, null));
        Assert.Same(hero, Heroes.acquiredHeroes.Single(h => h.baseHeroInfo.heroId == 200410101));
        Assert.Equal(CommonHeroInfo.HeroStatus.acquired, hero.heroStatus);
        Assert.Empty(Heroes.availableHeroes);
        Assert.True(Owned(10100004) < stones);
    }

    [Fact]
    public void Hero_evolution_raises_the_grade_for_soul_stones_and_gold()
    {
        Home();
        var hero = Heroes.GetAcquiredHeroById(200210101);
        int stones = Owned(10100002), gold = Int(Account["gold"]);
        Send("evolution_hero", () => Heroes.EvolutionHero(hero));
        Assert.Equal(2, hero.evolution);
        Assert.True(Owned(10100002) < stones && Player.Gold < gold);
    }

    [Fact]
    public void Hero_promotion_with_every_slot_worn_clears_the_slots_and_teaches_a_passive()
    {
        Home();
        var hero = Heroes.GetAcquiredHeroById(200310101);
        int gold = Int(Account["gold"]);
        var tab = Placed<HeroPromoteTab>(t => Host.Tree.Set(t, "promoteStatLabels", Children<UILabel>(t, 6)));
        Send("promote_hero", () => tab.PromoteHero(hero));
        Until(() => hero.promote == 1, "promote animation");
        Assert.All(hero.equipments, e => Assert.False(e.isEquiped));
        Assert.Equal(1, hero.baseHeroInfo.skill[1]);
        Assert.True(Player.Gold < gold);
    }

    [Fact]
    public void Equipment_crafted_from_materials_is_worn()
    {
        Home();
        var hero = Heroes.GetAcquiredHeroById(200210101);
        int cloth = Owned(10102002), gold = Int(Account["gold"]);
        Send("craft_equipment", () => Assert.True(Materials.CraftEquip(10101221, null)));
        Assert.Equal(new[] { 1, cloth - 2, gold - 200 }, new[] { Owned(10101221), Owned(10102002), Player.Gold });
        Send("wear_equipment", () => Heroes.WearEquipment(hero, 1));
        Assert.True(hero.equipments[1].isEquiped);
        Assert.Equal(0, Owned(10101221));
    }

    [Fact]
    public void Skill_levelup_spends_a_skill_point_and_gold()
    {
        Home();
        var hero = Heroes.GetAcquiredHeroById(200110101);
        int gold = Int(Account["gold"]);
        Send("skill_levelup", () => Heroes.LevelUpSkill(hero, 0));
        Assert.Equal(4, hero.baseHeroInfo.skill[0]);
        Assert.Equal(new[] { 9, gold - 600 }, new[] { Player.SkillPoint, Player.Gold });    // SkillLevelGoldInfo: level 3 → 4
    }

    [Fact]
    public void Mail_is_listed_read_and_its_reward_received()
    {
        Home();
        Send("get_mail_list", Find<HomeTopUI>().OpenMailBox);
        var mail = PopupContainer.GetPopupUI(UIView.OverlayViewName.mail).GetComponent<MailUI>();
        Assert.Equal(3, mail.ReceivedMailCount());
        var window = Placed<ReceivedMailWindow>(w => w.attachedItems = Children<MailAttachedItem>(w, 4));
        window.mailUI = mail;
        var item = Placed<MailItem>(i => { i.mailUI = mail; i.mailwindow = window.gameObject; });
        item.SetMailItem(0, m => { });
        Send("read_mail", item.OnClick);
        Assert.False(mail.GetMailInfo(0).newMail);
        Assert.NotNull(Server.State["mail"][0]["read_time"]);
        int gold = Int(Account["gold"]);
        Send("receive_mail", window.ClickReceiveBtn);
        Assert.Equal(gold + 1000, Player.Gold);
        Assert.False(mail.GetMailInfo(0).ExistReceiveReward());              // received, dropped when the box closes
        Assert.Equal(2, Server.State["mail"].AsArray().Count);
    }

    [Fact]
    public void Attendance_reward_of_the_day_is_applied_when_the_player_taps()
    {
        Home();
        var attend = PopupContainer.GetPopupUI(UIView.OverlayViewName.check_attend);
        var day = Server.State["attend"]["days"].AsArray().Last().GetValue<string>();
        string type = Server.State["attend"]["rewards"][day]["type"].GetValue<string>();
        System.Func<bool> shown = () => type == "gold" ? Player.Gold == Int(Account["gold"])
            : type == "carat" ? Player.Carat == Int(Account["carat"]) : Player.Stamina == Int(Account["stamina"]["amount"]);
        Assert.True(attend.activeSelf);
        Assert.Equal(day, Get(attend.GetComponent<AttendanceUI>(), "today").ToString().Substring(0, 3).ToLower());   // today's card
        Assert.False(shown());                                              // granted on the server, shown after the tap
        UICamera.Click(attend);
        Until(shown, "attendance reward");
    }

    [Fact]
    public void Training_a_hero_with_one_ticket_adds_its_exp()
    {
        Home();
        Find<HomeTopUI>().OpenTraining();
        var training = ViewContainer.GetViewUI(UIView.BaseViewName.training_reform).GetComponent<TrainingUI>();
        var card = Placed<TrainingCardUI>(c => { c.trainingUI = training; c.duration = 0.5f; });
        card.SetInfo(Heroes.GetAcquiredHeroById(200210101));
        int tickets = Owned(10104011);
        card.SendMessage("OnPress", true);
        EngineHost.Step(Host.Program.FrameTime);
        Send("train_hero", () => card.SendMessage("OnPress", false));
        Assert.Equal(new[] { 5, 50 }, new[] { card.heroInfo.level, card.heroInfo.exp });     // TrainingInfo: 50 exp a ticket
        Assert.Equal(tickets - 1, Owned(10104011));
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
    public void Direct_gold_purchase_spends_carats_for_gold()
    {
        Home();
        Find<HomeTopUI>().OpenDirectGoldPurchase();
        var buy = PopupContainer.GetPopupUI(UIView.OverlayViewName.buy_popup_gold).GetComponent<PurchaseDirect>();
        int gold = Int(Account["gold"]), carat = Int(Account["carat"]);
        Send("purchase_direct", buy.PurchaseOnClick);
        Assert.Equal(1, PlayRecords.GetInstance.GetGoldPurchaseRecord());
        Assert.Equal(carat - VIPPurchaseGoldInfo.GetInstance.GetPrice(1), Player.Carat);
        Assert.Equal(gold + VIPPurchaseGoldInfo.GetInstance.GetGold(1)[0], Player.Gold);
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
    public void Completed_main_quest_reward_is_received()
    {
        Home();
        var card = Placed<QuestCard>();
        card.SetQuest(QuestManager.GetInstance.GetQuestInfo("10101", QuestInfo.QuestType.MainQuest));
        Assert.True(card.rewardButton.gameObject.activeSelf);
        int gold = Int(Account["gold"]);
        Send("quest_reward", card.receiveReward);
        Assert.Equal(gold + 500, Player.Gold);                            // QuestBaseInfo 10101
        Assert.False(QuestManager.GetInstance.CheckCompleteMainQuest());
    }

    [Fact]
    public void Completed_event_quest_reward_is_received()
    {
        Home();
        var item = Placed<SubEventQuestItem>();
        item.SetSubEvent("", "1", "1");
        int carat = Int(Account["carat"]);
        Send("reward_event_quest", item.ComplateEvent);
        Assert.Equal(carat + 30, Player.Carat);                            // EventQuestBaseInfo 1/1
        Assert.True(Player.isEventQuestReward("1", "1"));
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
    public void Brick_view_opens_the_shipped_board_then_promotes_and_changes_bricks()
    {
        Home();
        var tab = Placed<HeroLegoTab>();
        tab.SetLegoTab(Heroes.GetAcquiredHeroById(200110101));
        tab.OpenLegoView();
        var lego = ViewContainer.GetViewUI(UIView.BaseViewName.lego_view).GetComponent<LegoView>();
        var board = LegoBoardInfo.GetInstance.inst;
        Assert.Equal(board.BoardWidth * board.BoardHeight, ((Transform)Get(lego.boardTab, "cellRoot")).childCount);
        lego.OpenPromoteTab();
        var bricks = LegoBaseInfo.GetInstance;
        Assert.True(lego.promoteTab.SetMainItem(bricks.GetBrickInst("10106101")));
        Assert.True(lego.promoteTab.SetMaterial(bricks.GetBrickInst("10106101")));   // LegoSystemInfo: 10 points each
        int gold = Int(Account["gold"]);
        Send("promote_lego", lego.promoteTab.RequestPromote);
        Assert.Equal(new[] { 0, 2, 2, gold - 100 }, new[] { Owned(10106101), Owned(10106111), lego.brickList.GetCount("10106111"), Player.Gold });
        var popup = Placed<LegoPopup>();
        popup.SetInfo(bricks.GetBrickInst("10106211"));
        Send("change_lego", popup.ChangeLego);
        Assert.Equal(new[] { 0, 0, 1, gold - 600 }, new[] { Owned(10106211), lego.brickList.GetCount("10106211"), Owned(10106311), Player.Gold });
    }

    [Fact]
    public void President_icon_is_changed_to_the_hero_moved_to_the_centre()
    {
        Home();
        Find<HomeTopUI>().OpenAccountInfo();
        PopupContainer.GetPopupUI(UIView.OverlayViewName.account_info).GetComponent<AccountInfoUI>().OpenIconChange();
        var icons = PopupContainer.GetPopupUI(UIView.OverlayViewName.iconchange).GetComponent<IconChange>();
        Until(() => icons.gameObject.activeSelf, "icon change open");
        int next = Heroes.acquiredHeroes[(Heroes.GetHeroIndex(Player.PresedentCharacter) + 1) % Heroes.acquiredHeroCount].heroId;
        icons.MoveLeft();                                                   // the next hero slides to the centre
        Until(() => !(bool)Get(icons, "moving"), "cards moved");
        Send("change_user_character", icons.SelectIcon);
        Assert.Equal(new[] { next, next }, new[] { Player.PresedentCharacter, Int(Account["cbase"]) });
        Assert.False(icons.gameObject.activeSelf);
    }

    [Fact]
    public void Inventory_shows_owned_counts_and_a_soul_stone_its_route_to_the_stages()
    {
        Home();
        Find<HomeTopUI>().OpenInventory();
        Until(() => ViewContainer.GetViewUI(UIView.BaseViewName.inventory).activeSelf, "inventory open");
        var stone = Placed<InventoryItem>();
        var none = Placed<InventoryItem>();
        stone.SetItem("10100003");
        none.SetItem("10100099");
        stone.gameObject.SetActive(true);                                   // hidden while empty, drawn when shown again
        none.gameObject.SetActive(true);
        Assert.Equal(Server.State["materials"]["10100003"].ToString(), ((UILabel)Get(stone, "count")).text);
        Assert.False(none.gameObject.activeSelf);                           // nothing owned: hidden
        UICamera.Click(stone.gameObject);                                   // 200310101's evolution stone
        var route = PopupContainer.GetPopupUI(UIView.OverlayViewName.material_route).GetComponent<MaterialRouteNavi>();
        Until(() => route.gameObject.activeSelf, "material route open");
        var tab = (MaterialRouteTab)Get(route, "routeTab");
        Assert.Equal(new[] { "Stage_Name_10104", "Stage_Name_20101" }, ((SJLabel[])Get(tab, "stageNames")).Take(2).Select(l => l.KEY));   // MaterialNavigationInfo
        Assert.Equal(new[] { true, true, false }, ((GameObject[])Get(tab, "stageObjs")).Select(o => o.activeSelf));
    }

    [Fact]
    public void Brick_fusion_takes_two_bricks_for_one_of_the_next_tier()
    {
        Home();
        var tab = Placed<HeroLegoTab>();
        tab.SetLegoTab(Heroes.GetAcquiredHeroById(200110101));
        tab.OpenLegoView();
        var lego = ViewContainer.GetViewUI(UIView.BaseViewName.lego_view).GetComponent<LegoView>();
        lego.OpenFusionTab();
        var bricks = LegoBaseInfo.GetInstance;
        Assert.True(lego.fusionTab.SetMaterial(bricks.GetBrickInst("10106111")));   // LegoSystemInfo: tier 1 fuses at promote 1
        Assert.True(lego.fusionTab.SetMaterial(bricks.GetBrickInst("10106211")));
        int gold = Int(Account["gold"]);
        lego.fusionTab.RequestFusion();
        var confirm = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().currentButton;
        Send("fusion_lego", () => UICamera.Click(confirm.gameObject));
        Until(() => PopupContainer.GetPopupUI(UIView.OverlayViewName.lego_rewardpop).activeSelf, "fusion animation");
        Assert.Equal(new[] { 0, 0, 1, gold - 1000 }, new[] { Owned(10106111), Owned(10106211), Owned(10206101), Player.Gold });   // LegoFusionInfo: 1000 gold
        var shown = PopupContainer.GetPopupUI(UIView.OverlayViewName.lego_rewardpop).GetComponent<LegoRewardPopup>();
        Assert.Equal(LegoBaseInfo.GetInstance.GetBrickInst("10206101").Name, ((SJLabel)Get(shown, "legoName")).KEY);
    }

    [Fact]
    public void Sound_mute_from_the_options_is_kept_in_player_prefs()
    {
        Home();
        Find<HomeTopUI>().OpenOptionUI();
        var options = PopupContainer.GetPopupUI(UIView.OverlayViewName.option_ui).GetComponent<OptionUI>();
        Until(() => options.gameObject.activeSelf, "options open");
        Assert.True(options.SoundToggle.value);
        options.SoundToggle.value = false;
        options.SoundSetting();
        Assert.Equal(1, PlayerPrefs.GetInt("SOUND_MUTE"));
        Assert.True(OptionController.GetInstance.Sound_Mute);
    }

    [Fact]
    public void Coupon_code_gives_its_reward_and_an_unknown_code_its_message()
    {
        Home();
        Find<HomeTopUI>().OpenCouponUI();
        var coupon = PopupContainer.GetPopupUI(UIView.OverlayViewName.coupon_popup).GetComponent<couponUI>();
        var code = new GameObject("code").AddComponent<UILabel>();
        int gold = Int(Account["gold"]);
        code.text = "welcome";                                              // sent upper-cased
        Send("use_coupon", () => coupon.SendCouponCode(code));
        Assert.Equal(gold + 1000, Player.Gold);
        Assert.False(coupon.gameObject.activeSelf);                         // closed for the reward list
        code.text = "NOPE";
        Send("use_coupon", () => coupon.SendCouponCode(code));
        Assert.Equal("Coupon_Use_ErrorNumber", PopupKey());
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

    [Fact]
    public void Chat_opened_from_home_shows_the_socket_chat_and_sends_the_typed_line()
    {
        Home();
        Find<HomeTopUI>().OpenChatUI();
        var chat = TopViewContainer.GetTopViewUI(UIView.TopViewName.chatting).GetComponent<ChattingManager>();
        var line = new JSONObject();
        line.AddField("speaker", "Rival");
        line.AddField("message", "hello");
        ChattingNetwork.GetInstance.OnChat(new SocketIO.SocketIOEvent("chat", line));
        Assert.Equal("[8893FFFF]Rival[-] : hello", chat.PushLabel.text);
        var input = chat.currentChatLabel;
        input.label = Host.Tree.Add<UILabel>(input.gameObject);             // as the chat prefab wires its input
        input.value = "what a bad word";
        chat.SendChatMessage(input.label);                                  // masked by ValidateChatting; the socket is inert here
        Assert.Equal("", input.value);
    }
}
