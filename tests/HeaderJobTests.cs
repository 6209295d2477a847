/*
 * Plays the jobs the header opens, each from Home: mail, attendance, hero training, the president
 * icon, options, coupons, main, daily and event quests, the inventory and direct purchases, plus a
 * relogin after a stale session. After each play the server's Server.State and the client's
 * Player, PlayerPrefs and UI objects are checked against each other. Popup fetches a popup object
 * by its overlay name, and ServerHero finds the server's hero by its base id. Some tests play only
 * part of a file by passing a step count, then drive the UI with UICamera.Click. Between clicks
 * they wait with Until, so each tap lands on a screen that has settled.
 */
using System.Linq;
using System.Text.Json.Nodes;
using TELRIVIO;
using UnityEngine;
using Xunit;

// The jobs of the screens the header opens, each played from home as `--play host/examples/header-*.play` plays it.
public class HeaderJobTests : JobTest
{
    /// <summary>
    /// The object can be inactive, which lets the tests check that a popup was closed through
    /// activeSelf.
    /// </summary>
    static GameObject Popup(UIView.OverlayViewName name) { return PopupContainer.GetPopupUI(name); }

    /// <summary>
    /// Single throws when no hero, or more than one, has that base id, so a missing or doubled hero
    /// fails the test here.
    /// </summary>
    JsonNode ServerHero(int id) { return Server.State["heroes"].AsArray().Single(h => Int(h["base"]) == id); }

    [Fact]
    public void A_second_login_makes_the_first_session_stale_and_its_next_request_relogs_in()
    {
        Home();
        // Asking the server directly changes the account's session while the client keeps its old
        // key, which the next line proves.
        Ask("login");                                                      // another device
        Assert.NotEqual((string)Account["session"], NetworkManager.GetInstance.sessionKey);
        Play("session-relogin.play");
        Assert.Contains("[screen] text: 오랫동안 접속하지 않아 다시 접속합니다.", Log.ToString());   // PopUp_Error_LongTimeReAccess
        Assert.Equal(new[] { 3, 2 }, new[] { Count("login"), Count("get_mail_list") });   // the relogin; the mail box asked again
        // After the relogin the client holds the session the server now stores.
        Assert.Equal((string)Account["session"], NetworkManager.GetInstance.sessionKey);
        Assert.Contains("[screen] title: 환영합니다", Log.ToString());              // the mail box opened
    }

    [Fact]
    public void Mail_is_read_and_its_reward_received()
    {
        Home();
        int stones = Owned(10104001);
        Play("header-mail.play");
        Assert.Equal(new[] { 1, 1 }, new[] { Count("read_mail"), Count("receive_mail") });
        // The server keeps mails 1 and 3 in order; only the received one is removed.
        Assert.Equal(new[] { 1, 3 }, Server.State["mail"].AsArray().Select(m => Int(m["mid"])));   // the second, received, is gone
        Assert.Equal(stones + 2, Owned(10104001));
        // The reward amount is read from the log line the screen wrote, not from the popup.
        Assert.Contains("[screen] scroll/grid/row(Clone)/amount: 2", Log.ToString());   // what the reward list showed
        Assert.False(Popup(UIView.OverlayViewName.mail).activeSelf);   // its close button closed it
    }

    [Fact]
    public void Mails_received_the_later_first_both_leave_the_box_when_it_closes()
    {
        Home();
        Play("header-mail.play", 15);                                     // the second mail received, the box still open
        var box = Popup(UIView.OverlayViewName.mail).GetComponent<MailUI>();
        // The window open and the player idle must both hold before the click, or the tap on
        // receive could land on a screen still opening.
        box.normalMail.OpenMail(0);                                        // then the first
        Until(() => box.transform.Find("window").gameObject.activeSelf && Host.Player.Idle(), "the first mail's window");
        UICamera.Click(box.transform.Find("window/receive").gameObject);
        // The second receive_mail request shows the first mail's reward was asked for after the
        // second's.
        Until(() => Count("receive_mail") == 2 && Host.Player.Idle(), "its reward");
        UICamera.Click(Popup(UIView.OverlayViewName.reward_list).transform.Find("confirm").gameObject);
        Until(() => Host.Player.Idle(), "the reward list closed");
        UICamera.Click(box.transform.Find("close").gameObject);
        Until(() => !box.gameObject.activeSelf, "the box closed");
        Assert.Equal(new[] { 3 }, Server.State["mail"].AsArray().Select(m => Int(m["mid"])));
        // The client's list is read by reflection through Get; it must hold only mail 3, as the
        // server does.
        Assert.Equal(new[] { 3 }, ((System.Collections.Generic.List<MailUI.MailInfo>)Get(box, "normalMailList")).Select(m => m.id));
    }

    [Fact]
    public void Attendance_on_a_sunday_takes_the_days_reward_and_spins_the_roulette_to_its_prize()
    {
        int carat = 0, gold = 0;
        // Home's callback edits the server state before the load: today becomes "sun", and the
        // carat and gold baselines are taken from that state.
        Home(s => { s["attend"]["today"] = "sun"; carat = Int(s["account"]["carat"]); gold = Int(s["account"]["gold"]); });
        // The sunday reward is added to the expected carats, so the gain left over below is the
        // roulette prize alone.
        carat += Int(Server.State["attend"]["rewards"]["sun"]["amount"]);
        Assert.NotEqual(carat, Player.Carat);                             // granted on the server, shown after the tap
        Play("header-attendance.play");
        // the prize the server draws: one entry of the roulette (gold, carat or stamina)
        var prizes = Server.State["attend"]["roulette"].AsArray().Select(p => ((string)p["type"] == "gold" ? Int(p["amount"]) : 0, (string)p["type"] == "carat" ? Int(p["amount"]) : 0));
        // Example: a gold prize of 500 is the pair (500, 0), so the player must have gained 500
        // gold and no carats beyond the day's reward.
        Assert.Contains((Player.Gold - gold, Player.Carat - carat), prizes);
        Assert.Equal(new[] { Player.Carat, Player.Gold }, new[] { Int(Account["carat"]), Int(Account["gold"]) });
        var ui = Popup(UIView.OverlayViewName.check_attend).GetComponent<AttendanceUI>();
        Assert.True(ui.rouletteGO.activeSelf && !ui.daysGO.activeSelf);
        Assert.Equal(9, ui.roulette.roulette.transform.childCount);       // three prizes repeated up to eight cards or more
        Assert.False(ui.gameObject.activeSelf);                          // closed by the second tap
    }

    [Fact]
    public void Training_a_hero_held_on_its_card_spends_tickets_for_exp()
    {
        Home();
        int tickets = Owned(10104011);
        Play("header-training.play");
        // Tickets used is the drop in the client's count, and the server must hold the same
        // remainder.
        int used = tickets - Owned(10104011);
        Assert.True(used > 0);
        Assert.Equal(tickets - used, Int(Server.State["materials"]["10104011"]));
        var hero = Heroes.GetAcquiredHeroById(200210101);
        Assert.Equal(new[] { Int(ServerHero(200210101)["level"]), Int(ServerHero(200210101)["exp"]) }, new[] { hero.level, hero.exp });
        // Range(5, level - 5) yields the levels 5 to level - 1. Example: at level 7 with exp 30,
        // the exp gained is GetHeroExp("5") + GetHeroExp("6") + 30.
        int gained = hero.exp + Enumerable.Range(5, hero.level - 5).Sum(l => ExperienceInfo.GetInstance.GetHeroExp(l.ToString()));
        Assert.Equal(50 * used, gained);                                  // from level 5, exp 0; TrainingInfo: 50 exp a ticket
        Assert.Equal(1, Count("train_hero"));                             // the tap before a ticket reached the block
        // PopupKey gives the key of the last popup, here the prompt to pick a ticket.
        Assert.Equal("Home_TrainingInfo_SelectTicket", PopupKey());
    }

    [Fact]
    public void President_icon_is_changed_to_the_hero_moved_to_the_centre()
    {
        Home();
        // The hero after the president in the acquired list wraps by modulo: a president at the
        // last index makes index 0 the next.
        int next = Heroes.acquiredHeroes[(Heroes.GetHeroIndex(Player.PresedentCharacter) + 1) % Heroes.acquiredHeroCount].heroId;
        Play("header-president-icon.play");
        // Both the client's president and the account's cbase must name that hero.
        Assert.Equal(new[] { next, next }, new[] { Player.PresedentCharacter, Int(Account["cbase"]) });
        Assert.False(Popup(UIView.OverlayViewName.iconchange).activeSelf);
    }

    [Fact]
    public void Options_keep_the_sound_off_and_a_platform_login_is_refused_by_the_sign_in()
    {
        Home();
        Play("header-options.play");
        // Mute is stored in PlayerPrefs as 1 and read back by the option controller.
        Assert.Equal(1, PlayerPrefs.GetInt("SOUND_MUTE"));
        Assert.True(OptionController.GetInstance.Sound_Mute);
        // No registration request reached the server; the refusal shows the SNS failure popup.
        Assert.Equal(0, Count("regist_platform_login"));
        Assert.Equal("Common_SNS_Fail", Find<PopupEmergency>().popupText.KEY);
    }

    [Fact]
    public void Coupon_code_gives_its_reward_and_unknown_or_empty_codes_their_message()
    {
        Home();
        int gold = Int(Account["gold"]);
        Play("header-coupon.play");
        Assert.Equal(new[] { gold + 1000, gold + 1000 }, new[] { Player.Gold, Int(Account["gold"]) });   // sent upper-cased
        // The server marks the coupon's entry as used.
        Assert.True((bool)Server.State["coupons"]["WELCOME"]["used"]);
        Assert.Equal(3, Count("use_coupon"));
        // The last popup shows the error for a wrong number.
        Assert.Equal("Coupon_Use_ErrorNumber", PopupKey());
    }

    [Fact]
    public void Completed_main_and_daily_quests_give_their_rewards()
    {
        Home();
        int gold = Int(Account["gold"]), carat = Int(Account["carat"]);
        Play("header-quests.play");
        var bought = VIPPurchaseGoldInfo.GetInstance;                      // the gold purchase that completes 20002
        // Example: gold ends at the baseline + 500 + the level-1 purchase's gold, and carats at
        // the baseline + 10 - that purchase's price.
        Assert.Equal(new[] { gold + 500 + bought.GetGold(1)[0], carat + 10 - bought.GetPrice(1) }, new[] { Player.Gold, Player.Carat });   // QuestBaseInfo 10101, QuestDailyInfo 20002
        // The JsonNode indexer yields null for a missing key, so both completed quests have been
        // removed from the server's lists.
        Assert.Null(Server.State["quest"]["quest_list"]["10101"]);
        Assert.Null(Server.State["quest"]["daily_quest_list"]["20002"]);
        // No main quest is left waiting for its reward.
        Assert.False(QuestManager.GetInstance.CheckCompleteMainQuest());
    }

    [Fact]
    public void A_fourth_hero_summoned_completes_the_collect_quest_on_both_sides()
    {
        Home();
        Play("heroes-summon.play");
        var quests = Server.State["quest"]["quest_list"];
        Assert.True((bool)quests["10301"]["completed"]);                  // QuestBaseInfo 10301: CollectCharacter 4
        Assert.False((bool)quests["10201"]["completed"]);                 // AccountLevel 12 at level 10
        Assert.True(QuestManager.GetInstance.GetQuestInfo("10301", QuestInfo.QuestType.MainQuest).completed);
        Assert.False(QuestManager.GetInstance.GetQuestInfo("10201", QuestInfo.QuestType.MainQuest).completed);
    }

    [Fact]
    public void Completed_event_quest_reward_is_received()
    {
        Home();
        int carat = Int(Account["carat"]);
        Play("header-event-quest.play");
        Assert.Equal(carat + 30, Player.Carat);                          // EventQuestBaseInfo 1/1, once
        Assert.Equal(2, Count("reward_event_quest"));                     // the second tap refused
        Assert.Contains("[Log] already rewarded", Log.ToString());
        Assert.True(Player.isEventQuestReward("1", "1"));
        Assert.True((bool)Server.State["event_quest"]["1"]["1"]["rewarded"]);
        Assert.True(Player.getSubEventQuestState("1", "1", "rewarded"));      // from the reply's event_quest
        // The sub quest 1/2 stays not completed on both sides, since no stage is cleared here.
        Assert.False((bool)Server.State["event_quest"]["1"]["2"]["completed"] || Player.getSubEventQuestState("1", "2", "completed"));
        // A sub quest the client does not know returns DateTime.MinValue.
        Assert.Equal(System.DateTime.MinValue, Player.GetExpireTime("1", "3"));   // no such sub quest: already expired
    }

    [Fact]
    public void An_event_sub_quest_of_a_stage_is_completed_by_the_stages_clear()
    {
        // A three-star clear record for stage 10104 is added before the load, so sub quest 1/2
        // counts as done.
        Home(s => s["stage_clear_records"]["10104"] = new JsonObject { ["count"] = 1, ["star"] = 3, ["highpass"] = 0 });
        int gold = Int(Account["gold"]);
        Play("header-event-quest.play");                                    // its button now takes the reward
        Assert.True((bool)Server.State["event_quest"]["1"]["2"]["rewarded"]);   // EventQuestBaseInfo 1/2: ClearStageId [10104, 1]
        Assert.True(Player.getSubEventQuestState("1", "2", "rewarded"));
        // Its reward is 3000 gold over the baseline.
        Assert.Equal(gold + 3000, Player.Gold);
    }

    [Fact]
    public void Inventory_lists_the_owned_materials_and_a_soul_stone_its_route_to_the_stages()
    {
        Home();
        Play("header-inventory.play");
        var grid = ViewContainer.GetViewUI(UIView.BaseViewName.inventory).GetComponent<InventoryUI>().grid.transform;
        // Only active cards are counted; inactive children of the grid are left out.
        var shown = Enumerable.Range(0, grid.childCount).Select(i => grid.GetChild(i)).Where(t => t.gameObject.activeSelf).ToList();
        var owned = Server.State["materials"].AsObject().Where(m => Int(m.Value) > 0).ToList();
        // Materials with a count above 0, their keys sorted as strings, must match the card names
        // in grid order.
        Assert.Equal(owned.Select(m => m.Key).OrderBy(k => k), shown.Select(t => t.name));
        foreach (var t in shown)
            Assert.Equal(Server.State["materials"][t.name].ToString(), t.Find("count").GetComponent<UILabel>().text);
        var route = Popup(UIView.OverlayViewName.material_route).GetComponent<MaterialRouteNavi>();
        Assert.True(route.gameObject.activeSelf);                        // 10100003: 200310101's evolution stone
        var tab = (MaterialRouteTab)Get(route, "routeTab");
        Assert.Equal(new[] { "Stage_Name_10103" }, ((SJLabel[])Get(tab, "stageNames")).Take(1).Select(l => l.KEY));   // MaterialNavigationInfo
        // Only the first of the three stage slots is shown, one route for this stone.
        Assert.Equal(new[] { true, false, false }, ((GameObject[])Get(tab, "stageObjs")).Select(o => o.activeSelf));
    }

    [Fact]
    public void Direct_purchase_spends_carats_for_gold_and_for_stamina()
    {
        Home();
        int gold = Int(Account["gold"]), carat = Int(Account["carat"]), stamina = Int(Account["stamina"]["amount"]);
        Play("header-purchase.play");
        var goldInfo = VIPPurchaseGoldInfo.GetInstance;
        var staminaInfo = VIPPurchaseStaminaInfo.GetInstance;
        // One gold and one stamina purchase are recorded.
        Assert.Equal(new[] { 1, 1 }, new[] { PlayRecords.GetInstance.GetGoldPurchaseRecord(), PlayRecords.GetInstance.GetStaminaPurchaseRecord() });
        Assert.Equal(carat - goldInfo.GetPrice(1) - staminaInfo.GetPrice(1), Player.Carat);
        Assert.Equal(gold + goldInfo.GetGold(1)[0], Player.Gold);
        Assert.Equal(stamina + staminaInfo.GetStamina(1), Player.Stamina);
        Assert.Equal(new[] { Player.Carat, Player.Gold }, new[] { Int(Account["carat"]), Int(Account["gold"]) });
        Assert.True(((GameObject)Get(Find<HomeTopUI>(), "inHomeUI")).activeInHierarchy);   // the arena after them restored the header
    }
}
