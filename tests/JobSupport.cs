using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using GameServerStandIn;
using TELRIVIO;
using UnityEngine;
using Xunit;

// Scaffolding for the job tests: a fresh engine, the game-server stand-in on a free port, and the start the host
// describes (its scenes, prefabs and taps) run from the logo to home; then frames until a reply is applied.
public abstract class JobTest : EngineTest
{
    protected readonly GameServer Server;
    protected readonly StringWriter Log = new StringWriter();
    readonly TextWriter console = Console.Out;
    readonly Host.Player player = new Host.Player();

    protected JobTest()
    {
        Console.SetOut(Log);
        Server = new GameServer(Path.Combine(Repo, "stubs", "GameServer", "seed.json")) { DataRoot = Path.Combine(Repo, "src", "Data") };
    }

    public override void Dispose()
    {
        Server.Dispose();
        bool thrown = Log.ToString().Contains("[Exception]");
        Console.SetOut(console);
        base.Dispose();
        Assert.False(thrown, "an [Exception] in the log:\n" + Log);
    }

    // the player's actions of a play file under host/examples/, as `--play FILE` runs them, to their end
    protected void Play(string file)
    {
        player.Play(File.ReadAllLines(Path.Combine(Repo, "host", "examples", file)));
        for (int frame = 0; !player.Done; frame++)
        {
            Assert.True(frame < 200000, "the play never ended\n" + Tail());
            EngineHost.Step(Host.Program.FrameTime);
            player.Act();
            if (!Host.Player.Idle()) Thread.Sleep(1);
        }
        Assert.False(player.Failed, Tail());
    }

    // the player's state on the server (seed changes it first), then the start to home with the player's taps
    protected void Home(Action<JsonObject> seed = null)
    {
        if (seed != null) seed(Server.State);
        Server.Start();
        Host.Prefabs.Register();
        Host.Scenes.Register();
        Views();
        NetworkManager.GetInstance.ServerUrl = Server.Url;
        Application.LoadLevel(Host.Scenes.First);
        Until(() => Application.loadedLevelName == "home" && Count("check_attend") > 0 && Idle(), "home", true);
    }

    // a component as a prefab holds it: wired by `wire`, the rest of its serialized references blank placeholders
    protected static T Placed<T>(Action<T> wire = null) where T : Component
    {
        string name = "job " + typeof(T).Name;
        EngineHost.RegisterPrefab(name, () =>
        {
            var c = new GameObject(typeof(T).Name).AddComponent<T>();
            if (wire != null) wire(c);
            return c.gameObject;
        });
        return ((GameObject)UnityEngine.Object.Instantiate(EngineHost.FindPrefab(name))).GetComponent<T>();
    }

    // n children of `owner` carrying a T each, for the arrays of a prefab
    protected static T[] Children<T>(Component owner, int n) where T : Component
    {
        var list = new T[n];
        for (int i = 0; i < n; i++) list[i] = Host.Tree.Add<T>(Host.Tree.Make(owner.gameObject, typeof(T).Name + i));
        return list;
    }

    protected static object Get(object target, string field)
    {
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            if (f != null) return f.GetValue(target);
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }

    // the locale key the message popup shows
    protected static string PopupKey()
    {
        return PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().popupText.KEY;
    }

    protected static int Int(JsonNode node) { return node.GetValue<int>(); }

    // no request in flight (NetworkManager's per-protocol lock) and no reply waiting for the main thread
    static bool Idle()
    {
        var block = (List<string>)typeof(NetworkManager).GetField("ProtocolBlock", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(NetworkManager.GetInstance);
        return block.Count == 0 && EngineHost.MainThreadQueue.IsEmpty;
    }

    // frames (with the player's taps while starting) until done holds, then a few more for what follows the reply
    protected void Until(Func<bool> done, string what, bool tapping = false)
    {
        for (int frame = 0; frame < 3000; frame++)
        {
            if (done())
            {
                for (int i = 0; i < 3; i++) EngineHost.Step(Host.Program.FrameTime);
                return;
            }
            EngineHost.Step(Host.Program.FrameTime);
            if (tapping) player.Act();
            if (!EngineHost.MainThreadQueue.IsEmpty || !Idle()) Thread.Sleep(1);
        }
        Assert.Fail("never reached: " + what + "\n" + Tail());
    }

    // the end of the log, for a failure
    protected string Tail()
    {
        var lines = Log.ToString().Split('\n');
        return string.Join("\n", lines.Skip(Math.Max(0, lines.Length - 40)));
    }

    // the player taps the attendance popup until it is gone (the day's reward, then the close)
    protected void CloseAttendance()
    {
        var attend = PopupContainer.GetPopupUI(UIView.OverlayViewName.check_attend);
        int frame = 0;
        Until(() =>
        {
            if (frame++ % 30 == 0 && attend.activeSelf) UICamera.Click(attend);
            return !attend.activeSelf && !UIFlow.GetInstance.FlowChanging;
        }, "attendance closed");
    }

    // game time passing, a second a frame
    protected static void Run(double seconds)
    {
        for (double t = 0; t < seconds; t++) EngineHost.Step(1f);
    }

    // calls a job's entry, then runs frames until the server answered `protocol` and the client applied the reply
    protected void Send(string protocol, Action call)
    {
        int before = Count(protocol);
        call();
        Until(() => Count(protocol) > before && Idle(), protocol);
    }

    protected int Count(string protocol) { lock (Server.Received) return Server.Received.Count(p => p == protocol); }

    protected static PlayerContext Player { get { return PlayerContext.GetInstance; } }
    protected static HeroManager Heroes { get { return HeroManager.GetInstance; } }
    protected static MaterialManager Materials { get { return MaterialManager.GetInstance; } }
    protected JsonObject Account { get { return Server.State["account"].AsObject(); } }
    protected static int Owned(int id) { return Materials.GetOwningMaterialCount(id); }
    protected static T Find<T>() where T : Component { return UnityEngine.Object.FindObjectOfType<T>(); }

    // the views that the jobs' replies open and the host does not need for the start: each its root component
    static void Views()
    {
        Overlay<SummonHero>(UIView.OverlayViewName.summon_hero);
        Overlay<UpgradeHero>(UIView.OverlayViewName.upgrade_hero);
        Overlay<RewardPopup>(UIView.OverlayViewName.reward_popup);
        Overlay<MailUI>(UIView.OverlayViewName.mail);
        BaseView<TrainingUI>(UIView.BaseViewName.training_reform, t => t.ticketAmountAni = Children<DecreaseNumber>(t, 4));
        BaseView<ArenaUI>(UIView.BaseViewName.arena, a => Host.Tree.Set(a, "scrollView", RankingList(a.gameObject)));
        Overlay<AttendanceUI>(UIView.OverlayViewName.check_attend, Attendance);
        BaseView<InvasionUI>(UIView.BaseViewName.invasion, Invasion);
        BaseView<MarketNewUI>(UIView.BaseViewName.market_newtreasure, m =>
        {
            Host.Tree.Set(m, "NormalItemBox", Treasure(m, "Common"));
            Host.Tree.Set(m, "RareItemBox", Treasure(m, "Rare"));
        });
        Overlay<PurchaseDirect>(UIView.OverlayViewName.buy_popup_gold, p => p.preventClick = Host.Tree.Add<BoxCollider>(Host.Tree.Make(p.gameObject, "preventClick")).gameObject);
        Overlay<missionUI>(UIView.OverlayViewName.mission, Mission);
        BaseView<LegoView>(UIView.BaseViewName.lego_view, Lego);
        Overlay<couponUI>(UIView.OverlayViewName.coupon_popup);
        Overlay<OptionUI>(UIView.OverlayViewName.option_ui);
        Overlay<VIPBenefitUI>(UIView.OverlayViewName.vip_benefit);
        BaseView<DetailHeroInfo>(UIView.BaseViewName.detail_hero_view, d => Host.Tree.None(d, "loadedCV"));   // no hero shown yet
        Overlay<AccountInfoUI>(UIView.OverlayViewName.account_info);
        Overlay<IconChange>(UIView.OverlayViewName.iconchange, IconCards);
        BaseView<UIGrid>(UIView.BaseViewName.inventory);
        Overlay<LegoRewardPopup>(UIView.OverlayViewName.lego_rewardpop);
        Overlay<MaterialRouteNavi>(UIView.OverlayViewName.material_route, n => Host.Tree.Set(n, "routeTab", RouteTab(n)));
    }

    // the attendance popup with its week of cards and the Sunday roulette
    static void Attendance(AttendanceUI ui)
    {
        var cards = new List<BaseAttendCard>();
        for (int d = 1; d <= 6; d++) cards.Add(Host.Tree.Make(ui.gameObject, "day" + d).AddComponent<AttendCard>());
        var sunday = Host.Tree.Make(ui.gameObject, "day0").AddComponent<AttendCardSunday>();
        sunday.chestBox = new[] { Host.Tree.Make(sunday.gameObject, "c0"), Host.Tree.Make(sunday.gameObject, "c1"), Host.Tree.Make(sunday.gameObject, "c2") };
        sunday.chestBoxAni = Children<AlphaAnimation>(sunday, 3);
        cards.Add(sunday);
        for (int i = 0; i < cards.Count; i++) cards[i].day = (DayOfWeek)((i + 1) % 7);
        ui.attendCards = cards.ToArray();
        ui.roulette = Host.Tree.Make(ui.gameObject, "roulette").AddComponent<AttendaceRoulette>();
        ui.roulette.speed = 3000f;
        ui.roulette.maxSpinCount = 1;
        ui.roulette.baseItem = Host.Tree.Make(ui.roulette.gameObject, "item");
        ui.roulette.baseItem.AddComponent<RouletteCard>();
    }

    // the president icon carousel: five hero cards, each moved and scaled by its own tweens
    static void IconCards(IconChange icons)
    {
        var cards = Children<IconCard>(icons, 5);
        foreach (var card in cards)
        {
            card.moveAni = card.gameObject.AddComponent<MoveAnimation>();
            card.scaleAni = card.gameObject.AddComponent<ScaleAnimation>();
        }
        Host.Tree.Set(icons, "Cards", cards.ToList());
    }

    // the route tab of the material_route popup: three stage rows
    static MaterialRouteTab RouteTab(MaterialRouteNavi navi)
    {
        var tab = Host.Tree.Make(navi.gameObject, "route").AddComponent<MaterialRouteTab>();
        Host.Tree.Set(tab, "stageObjs", Enumerable.Range(0, 3).Select(i => Host.Tree.Make(tab.gameObject, "stage" + i)).ToArray());
        Host.Tree.Set(tab, "openSprites", Enumerable.Range(0, 3).Select(i => Host.Tree.Make(tab.gameObject, "open" + i)).ToArray());
        Host.Tree.Set(tab, "stageColors", Children<UISprite>(tab, 3));
        Host.Tree.Set(tab, "stageNames", Children<SJLabel>(tab, 3));
        Host.Tree.Set(tab, "stageBtns", Children<UIButton>(tab, 3));
        Host.Tree.Set(tab, "btnSpriteOns", Children<BtnSpriteOn>(tab, 3));
        return tab;
    }

    // the invasion screen's bar prefabs: a rival (with its five heroes) and a bonus
    static void Invasion(InvasionUI ui)
    {
        var wanted = Host.Tree.Make(ui.gameObject, "wanted").AddComponent<WantedPlayer>();
        var heroes = Children<WantedPlayerHero>(wanted, 5);
        foreach (var hero in heroes) hero.gameObject.AddComponent<HeroRemaininfoUI>();
        Host.Tree.Set(wanted, "heros", heroes);
        Host.Tree.Set(ui, "scrollbarParent", Host.Tree.Add<UIGrid>(Host.Tree.Make(ui.gameObject, "bars")).transform);
        Host.Tree.Set(ui, "wanted", wanted.gameObject);
        Host.Tree.Set(ui, "bonus", Host.Tree.Make(ui.gameObject, "bonus").AddComponent<InvasionBonus>().gameObject);
    }

    // a treasure category: the free, one and ten box goods of TreasureMarketInfo
    static MarketNewItemCategory Treasure(MarketNewUI market, string kind)
    {
        var box = Host.Tree.Make(market.gameObject, kind).AddComponent<MarketNewItemCategory>();
        box.itemNameAcquire = kind + "Treasure03";
        box.itemName1x = kind + "Treasure01";
        box.itemName10x = kind + "Treasure02";
        box.Master = market;
        return box;
    }

    // the mission popup: its ready page (hero list items, deck slots, reward slots) and its running page
    static void Mission(missionUI ui)
    {
        var ready = Host.Tree.Make(ui.gameObject, "ready").AddComponent<missionReady>();
        var going = Host.Tree.Make(ui.gameObject, "going").AddComponent<missionGoing>();
        ui.readyObj = ready.gameObject;
        ui.GoingObj = going.gameObject;
        ready.onGoingGo = going.gameObject;
        going.missionUIscript = ui;
        ready.HeroListItem = Host.Tree.Make(ready.gameObject, "heroItem");
        ready.HeroListItem.AddComponent<UIButton>();
        ready.HeroListItem.AddComponent<missionHeroListItem>();
        ready.heroDeckGo = Children<HeroIconBox>(ready, 5);
        ready.subRewardSprite = Children<UISprite>(ready, 2);
        ready.subRewardTex = Children<UITexture>(ready, 2);
        ready.subRewardCounts = Children<UILabel>(ready, 2);
        going.HeroDeckObjs = Children<HeroIconBox>(going, 5);
        going.rewardObjs = new[] { Host.Tree.Make(going.gameObject, "r0"), Host.Tree.Make(going.gameObject, "r1") };
        going.rewardTexture = Children<UITexture>(going, 2);
        going.rewardsprite = Children<UISprite>(going, 2);
        going.RewardCountLabel = Children<UILabel>(going, 2);
    }

    // the brick view: its list of owned bricks, the board tab, the promote tab and the fusion tab
    static void Lego(LegoView view)
    {
        view.brickList = Host.Tree.Make(view.gameObject, "bricks").AddComponent<LegoBrickList>();
        Host.Tree.Set(view.brickList, "legoView", view);
        Host.Tree.Set(view.brickList, "tabButtonsOn", Enumerable.Range(0, 5).Select(i => Host.Tree.Make(view.brickList.gameObject, "on" + i)).ToArray());
        Host.Tree.Set(view.brickList, "tabButtonsOff", Enumerable.Range(0, 5).Select(i => Host.Tree.Make(view.brickList.gameObject, "off" + i)).ToArray());
        Host.Tree.Set(view.brickList, "brickContainer", Host.Tree.Make(view.brickList.gameObject, "brick").AddComponent<LegoBrickContainer>().gameObject);
        view.boardTab = Host.Tree.Make(view.gameObject, "board").AddComponent<LegoBoard>();
        Host.Tree.Set(view.boardTab, "cellRoot", Host.Tree.Make(view.boardTab.gameObject, "cells").transform);
        Host.Tree.Set(view.boardTab, "baseCell", Host.Tree.Make(view.boardTab.gameObject, "cell").AddComponent<LegoCell>().gameObject);
        view.promoteTab = Host.Tree.Make(view.gameObject, "promote").AddComponent<LegoEnhance>();
        Host.Tree.Set(view.promoteTab, "brickList", view.brickList);
        Host.Tree.Set(view.promoteTab, "materialIcons", Children<LegoEnhanceMat>(view.promoteTab, 6));
        view.fusionTab = Host.Tree.Make(view.gameObject, "fusion").AddComponent<LegoFusion>();
        Host.Tree.Set(view.fusionTab, "brickList", view.brickList);
    }

    // the arena's ranking list: ArenaRankingItems hands one ArenaRankerItem row per ranker to the scroll view
    static CustomScrollView RankingList(GameObject view)
    {
        var list = Host.Tree.Make(view, "ranking").AddComponent<CustomScrollView>();
        list.uiScrollView = Host.Tree.Add<UIScrollView>(Host.Tree.Make(list.gameObject, "view"));
        Host.Tree.Add<UIPanel>(list.uiScrollView.gameObject);
        list.uiGrid = Host.Tree.Add<UIGrid>(Host.Tree.Make(list.uiScrollView.gameObject, "grid"));
        var rows = list.gameObject.AddComponent<ArenaRankingItems>();
        rows.arenaUI = view.GetComponent<ArenaUI>();
        rows.scrollview = list.uiScrollView;
        var row = Host.Tree.Make(list.gameObject, "row");
        row.AddComponent<ArenaRankerItem>();
        row.SetActive(false);
        Host.Tree.Set(rows, "scrollItem", row);
        list.baseCustomScrollItem = rows;
        return list;
    }

    static void Overlay<T>(UIView.OverlayViewName name, Action<T> wire = null) where T : Component
    {
        EngineHost.RegisterPrefab(name.ToString(), () =>
        {
            var go = Host.Prefabs.View<T>(name.ToString(), name);
            if (wire != null) wire(go.GetComponent<T>());
            go.SetActive(false);        // saved closed: the view flow opens it
            return go;
        });
    }

    static void BaseView<T>(UIView.BaseViewName name, Action<T> wire = null) where T : Component
    {
        EngineHost.RegisterPrefab(name.ToString(), () =>
        {
            var go = new GameObject(name.ToString());
            Host.Prefabs.View(go, UIView.ViewType.BaseView).baseViewName = name;
            var c = go.AddComponent<T>();
            if (wire != null) wire(c);
            go.SetActive(false);
            return go;
        });
    }
}
