// The prefabs of arena, invasion, markets, missions.
using System;
using UnityEngine;

namespace Host
{
    public static partial class Prefabs
    {
        /// <summary>
        /// Registers each prefab name with the method that builds its object. The arena reward and
        /// invasion rule views are bare overlay views built inline, with only their overlay name
        /// and a close button.
        /// </summary>
        static void Contents()
        {
            Prefab("arena", Arena);
            Prefab("arena_reward", () =>
            {
                var go = new GameObject("arena_reward");
                // View gives the object its UIView as an overlay; the overlay name set here
                // identifies this view among the other overlays.
                View(go, UIView.ViewType.OverlayView).overlayViewName = UIView.OverlayViewName.arena_reward;
                // Closed reads the UIView that View just added, so View has to run first.
                return Closed(go);
            });
            Prefab("market_arena", ArenaMarket);
            Prefab("reward_popup", RewardPopup);
            Prefab("market_newtreasure", TreasureMarket);
            // the treasure reveal's circle (bundle Characters/Fx/ui_item_get_00): a UI effect whose sprite animation
            // runs its clip once and tells its end
            Prefab("ui_item_get_00", () =>
            {
                var go = new GameObject("ui_item_get_00");
                // The Animator sits on the "SpriteAnimation" child, not on the root; the
                // CharacterFxInst is on the root.
                Tree.Make(go, "SpriteAnimation").AddComponent<Animator>();
                go.AddComponent<CharacterFxInst>();
                return go;
            });
            Prefab("market_cash", CashMarket);
            Prefab("vip_benefit", VipBenefit);
            Prefab("invasion", Invasion);
            Prefab("mission", Mission);
            Prefab("invasion_rule", () =>
            {
                var go = new GameObject("invasion_rule");
                View(go, UIView.ViewType.OverlayView).overlayViewName = UIView.OverlayViewName.invasion_rule;
                return Closed(go);
            });
        }

        // a view saved closed, with its close button (UIView.CloseUI pops the top of the view flow)
        static GameObject Closed(GameObject go)
        {
            // Children added after this line stay under the inactive object, so builders call
            // Closed first and keep adding parts.
            go.SetActive(false);
            // Passes null as the button's target if go has no UIView, so every caller gives it a
            // view made by View or BaseView.
            Tree.Button(Tree.Make(go, "close"), go.GetComponent<UIView>(), "CloseUI");
            return go;
        }

        /// <summary>
        /// Makes the child at path under parent and adds a T to it. Despite the name, it serves
        /// textures, sprites, grids, bars and icon boxes as well as labels.
        /// </summary>
        static T Label<T>(GameObject parent, string path) where T : Component { return Tree.Add<T>(Tree.Make(parent, path)); }

        // the arena: its record, tickets and standby timer, the defence deck's five icons, the ranking list (one
        // ArenaRankerItem row a ranker) and the buttons to the defence deck, the battle, the season reward and the market
        static GameObject Arena()
        {
            // The view is closed and gets its close button before its own parts are added.
            var go = Closed(BaseView<ArenaUI>(UIView.BaseViewName.arena).gameObject);
            var arena = go.GetComponent<ArenaUI>();
            var record = Tree.Make(go, "record").AddComponent<ArenaRatingInfoUI>();
            foreach (string label in new[] { "ratingLabel", "rankLabel", "battlePowerLabel", "winLabel", "rowWinLabel" })
                Tree.Set(record, label, Label<UILabel>(record.gameObject, label.Replace("Label", "")));
            Tree.Set(arena, "ratingInfo", record);
            var ticket = Tree.Make(go, "ticket").AddComponent<ArenaTicketUI>();
            Tree.Set(ticket, "countLabel", Label<UILabel>(ticket.gameObject, "count"));
            Tree.Set(arena, "ticket", ticket);
            // The timer is made under "ticket", so it sits beside the ticket's count label.
            var timer = Tree.Make(go, "ticket/timer").AddComponent<ArenaTicketTimerUI>();
            Tree.Set(timer, "timerObj", Tree.Make(timer.gameObject, "time"));
            Tree.Set(timer, "timeLabel", Label<UILabel>(timer.gameObject, "time/label"));
            // The field name tichetTimer is used as it stands, because the name string has to
            // match the field on ArenaUI.
            Tree.Set(arena, "tichetTimer", timer);
            var decks = new HeroIconBox[5];
            // Five icon boxes, from "defence/hero0" to "defence/hero4", in deck order.
            for (int i = 0; i < decks.Length; i++) decks[i] = Label<HeroIconBox>(go, "defence/hero" + i);
            Tree.Set(arena, "defenceDecks", decks);

            // The ranking is a CustomScrollView over an NGUI UIScrollView at "ranking/view", with
            // a UIPanel on the same object and a UIGrid at "ranking/view/grid".
            var list = Tree.Make(go, "ranking").AddComponent<CustomScrollView>();
            list.uiScrollView = Tree.Add<UIScrollView>(Tree.Make(list.gameObject, "view"));
            Tree.Add<UIPanel>(list.uiScrollView.gameObject);
            list.uiGrid = Tree.Add<UIGrid>(Tree.Make(list.uiScrollView.gameObject, "grid"));
            // ArenaRankingItems sits on the list's object and holds links back to the arena, the
            // NGUI scroll view and the custom list.
            var rows = list.gameObject.AddComponent<ArenaRankingItems>();
            rows.arenaUI = arena;
            rows.scrollview = list.uiScrollView;
            rows.customScrollView = list;
            var row = Tree.Make(list.gameObject, "row");
            // The row is saved inactive because it is the template handed to rows as scrollItem
            // below.
            row.SetActive(false);
            // UIDragScrollView lets a drag that starts on a row scroll the list.
            row.AddComponent<UIDragScrollView>();
            var ranker = row.AddComponent<ArenaRankerItem>();
            foreach (string label in new[] { "rankLabel", "nameLabel", "guildLabel", "ratingLabel", "battlePowerLabel" })
                Tree.Set(ranker, label, Label<UILabel>(row, label.Replace("Label", "")));
            Tree.Set(ranker, "heroIcon", Label<HeroIconBox>(row, "icon"));
            Tree.Set(rows, "scrollItem", row);
            // The list and its row builder point at each other: the list's baseCustomScrollItem is
            // rows, and rows.customScrollView is the list.
            list.baseCustomScrollItem = rows;
            Tree.Set(arena, "scrollView", list);

            foreach (var b in new[] { "DefenseDeck:DefenseDeck", "Battle:OnReadytoArena", "Reward:RequestAreanaReward",
                                      "RewardInfo:OnShowArenaReward", "Shop:ArenaShop" })
                Tree.Button(Tree.Make(go, "buttons/" + b.Split(':')[0]), arena, b.Split(':')[1]);
            return go;
        }

        // the arena market: the goods box template (saved hidden; the market copies one a goods id, named by it), whose
        // buy and sold-out buttons both call its onClick (a purchase, or the reset when sold out)
        static GameObject ArenaMarket()
        {
            // The market's own parts beyond the close button are just the goods box template.
            var go = Closed(BaseView<ArenaMarketUI>(UIView.BaseViewName.market_arena).gameObject);
            var box = Tree.Make(go, "goods/box").AddComponent<ArenaMarketItemBox>();
            Tree.Set(box, "titleLabel", Label<UILabel>(box.gameObject, "title"));
            Tree.Set(box, "itemImage", Label<UITexture>(box.gameObject, "image"));
            Tree.Set(box, "priceLabel", Label<UILabel>(box.gameObject, "price"));
            Tree.Set(box, "limitedCountLabel", Label<UILabel>(box.gameObject, "remain"));
            // The buy and sold-out buttons are separate children, so the box can show either one
            // while both reach the same handler.
            Tree.Set(box, "OnBtn", Tree.Button(Tree.Make(box.gameObject, "buy"), box, "onClick").gameObject);
            Tree.Set(box, "OffBtn", Tree.Button(Tree.Make(box.gameObject, "soldout"), box, "onClick").gameObject);
            // The template is handed to ArenaMarketUI as goodsBox; it is the only part this method
            // wires into the market view.
            Tree.Set(go.GetComponent<ArenaMarketUI>(), "goodsBox", box);
            return go;
        }

        // the reward popup: one reward's slot, or ten slots for more; its back panel is wired by the code
        static GameObject RewardPopup()
        {
            // Unlike the other views in this file, the popup is not passed through Closed, so it
            // has no close button; it is deactivated directly instead.
            var go = View<RewardPopup>("reward_popup", UIView.OverlayViewName.reward_popup);
            go.SetActive(false);
            var popup = go.GetComponent<RewardPopup>();
            var single = Tree.Make(go, "single");
            Tree.Set(popup, "singleReward", single);
            // The single slot's object, icon, sprite, fade and count all lie under
            // "single/reward".
            Tree.Set(popup, "rewardsGO_s", Tree.Make(single, "reward"));
            Tree.Set(popup, "rewardTex_s", Label<UITexture>(single, "reward/icon"));
            Tree.Set(popup, "rewardSpr_s", Label<UISprite>(single, "reward/sprite"));
            // The single slot's AlphaAnimation goes on "single/reward" itself, the path of
            // rewardsGO_s.
            Tree.Set(popup, "rewardAni_s", Label<AlphaAnimation>(single, "reward"));
            Tree.Set(popup, "rewardLabel_s", Label<UILabel>(single, "reward/count"));
            var multi = Tree.Make(go, "multi");
            Tree.Set(popup, "multiReward", multi);
            var slots = new GameObject[10];
            var tex = new UITexture[10];
            var spr = new UISprite[10];
            var ani = new AlphaAnimation[10];
            var labels = new UILabel[10];
            for (int i = 0; i < slots.Length; i++)
            {
                // Slots run from "multi/reward0" to "multi/reward9". The five arrays share one
                // index, so entry i of each belongs to the same slot.
                slots[i] = Tree.Make(multi, "reward" + i);
                tex[i] = Label<UITexture>(slots[i], "icon");
                spr[i] = Label<UISprite>(slots[i], "sprite");
                // Here the AlphaAnimation is added to the slot object itself, not to a child.
                ani[i] = Tree.Add<AlphaAnimation>(slots[i]);
                labels[i] = Label<UILabel>(slots[i], "count");
            }
            Tree.Set(popup, "rewardsGO_m", slots);
            Tree.Set(popup, "rewardTex_m", tex);
            Tree.Set(popup, "rewardSpr_m", spr);
            Tree.Set(popup, "rewardAni_m", ani);
            Tree.Set(popup, "rewardLabel_m", labels);
            // The back panel is a plain UIButton with no click wired here; the popup's own code
            // gives it its action.
            Tree.Set(popup, "backPanel", Tree.Add<UIButton>(Tree.Make(go, "back")));
            return go;
        }
        // the treasure market: the normal and rare categories (each its free, one and ten box goods of
        // TreasureMarketInfo, and its fixed reward), the doors and back panels of the reveal, the one box and the ten
        // boxes (each as MarketNewItemBox finds its parts), and the acquire button
        static GameObject TreasureMarket()
        {
            var go = Closed(BaseView<MarketNewUI>(UIView.BaseViewName.market_newtreasure).gameObject);
            var market = go.GetComponent<MarketNewUI>();
            // The two categories differ only by the kind string, which names both their child
            // object and their goods names.
            Tree.Set(market, "NormalItemBox", Treasure(market, "Common"));
            Tree.Set(market, "RareItemBox", Treasure(market, "Rare"));
            Tree.Set(market, "CenterDoorAni", Label<MoveAnimation>(go, "door"));
            // Two open halves and two close halves under "door", each a MoveAnimation, in
            // left-then-right order.
            Tree.Set(market, "CenterDoorsOpen", new[] { Label<MoveAnimation>(go, "door/openLeft"), Label<MoveAnimation>(go, "door/openRight") });
            Tree.Set(market, "CenterDoorsClose", new[] { Label<MoveAnimation>(go, "door/closeLeft"), Label<MoveAnimation>(go, "door/closeRight") });
            Tree.Set(market, "BackPanelOpen", Tree.Make(go, "backOpen"));
            Tree.Set(market, "BackPanelOpenEffect", Label<AlphaAnimation>(go, "backOpen/effect"));
            Tree.Set(market, "BackPanelClose", Tree.Make(go, "backClose"));
            Tree.Set(market, "BackPanelCloseEffect", Label<AlphaAnimation>(go, "backClose/effect"));
            // The "fx" child gets a UIPanel, an FxPanel and a UIFxController, all made through the
            // same "fx" path.
            Tree.Add<UIPanel>(Tree.Make(go, "fx"));
            Tree.Set(market, "FxPanel", Label<FxPanel>(go, "fx"));
            Tree.Set(market, "controller", Label<UIFxController>(go, "fx"));
            // The one-box reveal is a single RevealBox, kept inactive until a reveal shows it.
            var one = RevealBox(Tree.Make(go, "OneItem"));
            one.SetActive(false);
            Tree.Set(market, "OneItem", one);
            var ten = Tree.Make(go, "TenItem");
            ten.SetActive(false);
            // The ten-box group has its own Animator on "TenItem", separate from the Animators of
            // any one box.
            ten.AddComponent<Animator>();
            var boxes = new MarketNewItemBox[10];
            // Boxes run from "TenItem/box0" to "TenItem/box9". Each is built by RevealBox, and the
            // MarketNewItemBox that RevealBox added is taken from it.
            for (int i = 0; i < boxes.Length; i++) boxes[i] = RevealBox(Tree.Make(ten, "box" + i)).GetComponent<MarketNewItemBox>();
            Tree.Set(market, "TenItem", ten);
            Tree.Set(market, "TenItemBoxes", boxes);
            var acquire = Tree.Make(go, "acquire");
            // The acquire button calls onOpen on the market itself, not on a category.
            Tree.Button(acquire, market, "onOpen");
            Tree.Set(market, "AcquireButtonLabel", Label<UISprite>(acquire, "label"));
            Tree.Set(market, "WaitTime", 0.5f);
            // Both wait values are stored on the market as floats.
            Tree.Set(market, "TenBoxWaitTime", 0.2f);
            return go;
        }

        /// <summary>
        /// Builds one category under market's object, named by kind, and returns its
        /// MarketNewItemCategory for the market to store.
        /// </summary>
        static MarketNewItemCategory Treasure(MarketNewUI market, string kind)
        {
            var box = Tree.Make(market.gameObject, kind).AddComponent<MarketNewItemCategory>();
            // Goods names join the kind and a suffix: for "Common" they are CommonTreasure03
            // (free), CommonTreasure01 (one) and CommonTreasure02 (ten).
            box.itemNameAcquire = kind + "Treasure03";
            box.itemName1x = kind + "Treasure01";
            box.itemName10x = kind + "Treasure02";
            box.Master = market;
            // The free button is kept as acquireButtonOn beside the "freeWait" object, so the
            // category can switch between an available free pull and a waiting one.
            box.acquireButtonOn = Tree.Button(Tree.Make(box.gameObject, "free"), box, "onClickAcquire").gameObject;
            box.acquireButtonOff = Tree.Make(box.gameObject, "freeWait");
            box.acquireDesc = Label<UILabel>(box.gameObject, "freeDesc");
            // The buy-one and buy-ten buttons are not kept as fields; only their currency sprites
            // and price labels are.
            Tree.Button(Tree.Make(box.gameObject, "buy1"), box, "onClickBuyOne");
            box.currencyType1x = Label<UISprite>(box.gameObject, "buy1/currency");
            box.currencyAmount1x = Label<UILabel>(box.gameObject, "buy1/price");
            Tree.Button(Tree.Make(box.gameObject, "buy10"), box, "onClickBuyTen");
            box.currencyType10x = Label<UISprite>(box.gameObject, "buy10/currency");
            box.currencyAmount10x = Label<UILabel>(box.gameObject, "buy10/price");
            var fixedReward = Tree.Make(box.gameObject, "fixed").AddComponent<MarketFixedReward>();
            // The fixed reward has three slots, from "fixed/reward0" to "fixed/reward2". The three
            // arrays share an index.
            var slots = new GameObject[3];
            var icons = new UITexture[3];
            var counts = new UILabel[3];
            for (int i = 0; i < slots.Length; i++)
            {
                slots[i] = Tree.Make(fixedReward.gameObject, "reward" + i);
                icons[i] = Label<UITexture>(slots[i], "icon");
                counts[i] = Label<UILabel>(slots[i], "count");
            }
            Tree.Set(fixedReward, "iconGos", slots);
            Tree.Set(fixedReward, "icons", icons);
            Tree.Set(fixedReward, "counts", counts);
            Tree.Set(fixedReward, "remainTime", Label<UILabel>(fixedReward.gameObject, "remain"));
            // The fixed reward is linked both ways into the category: the category's Fixed field
            // holds it, and it sits as a child of the category's object.
            box.Fixed = fixedReward;
            return box;
        }

        // a box of the reveal, with the parts MarketNewItemBox finds by name; a tap opens it
        static GameObject RevealBox(GameObject go)
        {
            var box = go.AddComponent<MarketNewItemBox>();
            // An NGUI EventDelegate bound by target and method name, so a tap on the box's own
            // object calls its onClick.
            Tree.Add<UIButton>(go).onClick.Add(new EventDelegate(box, "onClick"));
            // The children from here on get no fields set; MarketNewItemBox has to find them by
            // these exact paths, so renaming any of them breaks that lookup.
            Label<UITexture>(go, "Icon/Texture");
            Label<UILabel>(go, "Icon/count");
            Tree.Make(go, "Box/Sprite_Box01");
            Tree.Make(go, "Box/Sprite_Box02");
            Tree.Make(go, "Sprite_Effect");
            Tree.Make(go, "BgEffect/Sprite_BgEffect01");
            Tree.Make(go, "BgEffect/Sprite_BgEffect02");
            return go;
        }

        // the cash market: its three card templates (carat, package, subscription; each card's buy button calls
        // OnPurchaseClick), the grid and scroll they go in, four tabs, the VIP record with its benefits button and the
        // subscription's daily reward button
        static GameObject CashMarket()
        {
            // Each card template is saved inactive under "templates", one per card type.
            var go = Closed(BaseView<CashMarketUI>(UIView.BaseViewName.market_cash).gameObject);
            var market = go.GetComponent<CashMarketUI>();
            Tree.Set(market, "CaratBox", CashCard<CashMarketItemCarat>(go, "Carat"));
            Tree.Set(market, "PackageBox", CashCard<CashMarketItemPackage>(go, "Package"));
            Tree.Set(market, "SubscriptBox", CashCard<CashMarketItemSubscript>(go, "Subscript"));
            var scroll = Tree.Make(go, "scroll");
            Tree.Add<UIPanel>(scroll);
            // The field name scoll is used as it stands, as it has to match CashMarketUI.
            Tree.Set(market, "scoll", Tree.Add<UIScrollView>(scroll));
            Tree.Set(market, "itemGrid", Label<UIGrid>(scroll, "grid"));
            var tabs = Tree.Make(go, "tabs").AddComponent<TabControllerUI>();
            tabs.tabUIs = new TabUI[4];
            int t = 0;
            // Each entry is "child:method". For example, "package:OnPcakgeTabSelect" makes
            // "tabs/package", whose click calls OnPcakgeTabSelect on the market. The method names
            // are kept exactly as the market spells them.
            foreach (var b in new[] { "recommend:OnRecommendTabSelect", "package:OnPcakgeTabSelect", "carat:OnCaratTabSelect", "premium:OnPreminumTabSelect" })
            {
                var tab = Tree.Make(tabs.gameObject, b.Split(':')[0]).AddComponent<TabUI>();
                // Each tab has "on" and "off" children, which the tab shows according to whether
                // it is selected.
                tab.selectedObj = Tree.Make(tab.gameObject, "on");
                tab.unselectedObj = Tree.Make(tab.gameObject, "off");
                tab.onClick.Add(new EventDelegate(market, b.Split(':')[1]));
                // The counter t fills tabUIs in the order of the entries, so the array holds
                // recommend, package, carat and premium at indices 0 to 3.
                tabs.tabUIs[t++] = tab;
            }
            // The first tab, recommend, is the tab selected at the start.
            tabs.initTab = tabs.tabUIs[0];
            Tree.Set(market, "tabUI", tabs);
            var vip = Tree.Make(go, "vip");
            Tree.Set(market, "VipLevel", Label<UILabel>(vip, "level"));
            Tree.Set(market, "RequireVipPoint", Label<UILabel>(vip, "require"));
            Tree.Set(market, "CurrentVipPoint", Label<UILabel>(vip, "point"));
            Tree.Set(market, "vipPoint", Label<UIProgressBar>(vip, "bar"));
            Tree.Button(Tree.Make(vip, "benefits"), market, "OpenVIPBenfit");
            var subscription = Tree.Make(go, "subscription").AddComponent<SubscriptingUI>();
            // The subscription's button is on its own object rather than on a child, so a tap
            // anywhere on it calls SubscriptingClick.
            Tree.Button(subscription.gameObject, subscription, "SubscriptingClick");
            return go;
        }

        /// <summary>
        /// T decides which card component is added; the return type is the shared base, which is
        /// what the market's fields take.
        /// </summary>
        static CashMarketItemBox CashCard<T>(GameObject market, string name) where T : CashMarketItemBox
        {
            var card = Tree.Make(market, "templates/" + name).AddComponent<T>();
            card.gameObject.SetActive(false);
            // Every card type gets the same "buy" child calling OnPurchaseClick, so each card
            // class has to provide that method.
            Tree.Button(Tree.Make(card.gameObject, "buy"), card, "OnPurchaseClick");
            return card;
        }

        // the VIP benefits: the player's level and points to the next, a page per level with its previous and next
        static GameObject VipBenefit()
        {
            var go = Closed(View<VIPBenefitUI>("vip_benefit", UIView.OverlayViewName.vip_benefit));
            var vip = go.GetComponent<VIPBenefitUI>();
            // Each label's child has the same name as its field, for example
            // "vip_benefit/leftVIPLevel".
            foreach (string label in new[] { "VipLevel", "RequireVipPoint", "CurrentVipPoint", "leftVIPLevel", "leftLabel", "rightVIPLevel", "rightLabel" })
                Tree.Set(vip, label, Label<UILabel>(go, label));
            Tree.Set(vip, "vipPoint", Label<UIProgressBar>(go, "vipPoint"));
            // The previous and next buttons are kept as objects, so the view can hide them at the
            // first or the last page.
            Tree.Set(vip, "preBtn", Tree.Button(Tree.Make(go, "pre"), vip, "ViewPrePage").gameObject);
            Tree.Set(vip, "nextBtn", Tree.Button(Tree.Make(go, "next"), vip, "ViewNextPage").gameObject);
            return go;
        }
        // the invasion: the rival bar and the bonus bar templates (InvasionUI copies nine and three into the grid), the
        // player's gold, and the reset and rule buttons. A rival bar's search button sits on its unknown mark (shown
        // while no rival is found), its enter button beside; both call WantedPlayer.onClick, as a tap on a bonus bar
        // calls InvasionBonus.onClick
        static GameObject Invasion()
        {
            var go = Closed(BaseView<InvasionUI>(UIView.BaseViewName.invasion).gameObject);
            var ui = go.GetComponent<InvasionUI>();
            var scroll = Tree.Make(go, "scroll");
            Tree.Add<UIPanel>(scroll);
            Tree.Set(ui, "scrollView", Tree.Add<UIScrollView>(scroll));
            // The bars grid is stored only by its Transform, under scrollbarParent.
            Tree.Set(ui, "scrollbarParent", Label<UIGrid>(scroll, "bars").transform);
            Tree.Set(ui, "userGold", Label<UILabel>(go, "gold"));
            Tree.Button(Tree.Make(go, "reset"), ui, "ResetInvasion");
            Tree.Button(Tree.Make(go, "rule"), ui, "ShowRule");

            var wanted = Tree.Make(go, "wanted").AddComponent<WantedPlayer>();
            var bar = wanted.gameObject;
            Tree.Set(wanted, "subject", Label<UILabel>(bar, "subject"));
            // The bar has three separate marks — locked, unknown and clear — for the view to
            // switch between.
            Tree.Set(wanted, "lockedMark", Tree.Make(bar, "locked"));
            var unknown = Tree.Make(bar, "unknown");
            Tree.Set(wanted, "unknownMark", unknown);
            Tree.Set(wanted, "accountHeroIcon", Label<UITexture>(bar, "icon"));
            Tree.Set(wanted, "accountLevelUI", Label<UILabel>(bar, "level"));
            Tree.Set(wanted, "accountNameUI", Label<UILabel>(bar, "name"));
            Tree.Set(wanted, "clearMark", Tree.Make(bar, "clear"));
            Tree.Set(wanted, "totalBattlePower", Label<UILabel>(bar, "power"));
            // Four reward boxes, each stored under a field named as its child: reward01, reward02,
            // reward03 and recoverGold.
            foreach (string reward in new[] { "reward01", "reward02", "reward03", "recoverGold" })
            {
                var r = Tree.Make(bar, reward).AddComponent<InvasionReward>();
                // Each reward box has its own unknown mark, apart from the bar's.
                Tree.Set(r, "unknownMark", Tree.Make(r.gameObject, "unknown"));
                Tree.Set(r, "uiSprite", Label<UISprite>(r.gameObject, "sprite"));
                Tree.Set(r, "uiTexture", Label<UITexture>(r.gameObject, "icon"));
                Tree.Set(r, "amountLabel", Label<UILabel>(r.gameObject, "amount"));
                Tree.Set(wanted, reward, r);
            }
            var heroes = new WantedPlayerHero[5];
            for (int i = 0; i < heroes.Length; i++)
            {
                var hero = Tree.Make(bar, "hero" + i);
                var remain = hero.AddComponent<HeroRemaininfoUI>();
                Tree.Set(remain, "hpBar", Label<UIProgressBar>(hero, "hp"));
                Tree.Set(remain, "mpBar", Label<UIProgressBar>(hero, "mp"));
                Tree.Set(remain, "dieMark", Tree.Make(hero, "die"));
                heroes[i] = hero.AddComponent<WantedPlayerHero>();
                Tree.Set(heroes[i], "remainInfoUI", remain);
                Tree.Set(heroes[i], "lvUI", Label<UILabel>(hero, "level"));
                Tree.Set(heroes[i], "gradeUI", Label<UIGrid>(hero, "grade"));
            }
            Tree.Set(wanted, "heros", heroes);
            Tree.Set(wanted, "battleCharge", Label<UILabel>(bar, "charge"));
            Tree.Set(wanted, "searchBtn", Tree.Button(Tree.Make(unknown, "search"), wanted, "onClick").gameObject);
            Tree.Set(wanted, "enterBtn", Tree.Button(Tree.Make(bar, "enter"), wanted, "onClick").gameObject);
            // The invasion view keeps the bar as a GameObject, not as its WantedPlayer.
            Tree.Set(ui, "wanted", bar);

            var bonus = Tree.Make(go, "bonus").AddComponent<InvasionBonus>();
            // The tap is on the bonus bar's own object, like the subscription button of the cash
            // market.
            Tree.Button(bonus.gameObject, bonus, "onClick");
            Tree.Set(bonus, "locked", Tree.Make(bonus.gameObject, "locked"));
            Tree.Set(bonus, "received", Tree.Make(bonus.gameObject, "received"));
            Tree.Set(bonus, "subject", Label<UILabel>(bonus.gameObject, "subject"));
            Tree.Set(bonus, "story", Label<UILabel>(bonus.gameObject, "story"));
            // The bonus bar, like the wanted bar, is handed over as its GameObject.
            Tree.Set(ui, "bonus", bonus.gameObject);
            return go;
        }
        // the mission selecters of the stage screen, one a StageMissionOpen entry in its order: a button (its click set by
        // the selecter) with the new-mission mark, the done mark and the running mission's timer
        public static void MissionSelecters(GameObject parent)
        {
            var missions = Tree.Make(parent, "missions");
            // The count is read from the mission info singleton on each pass, so the number of
            // selecters matches the entries at build time; with no entries, only an empty
            // "missions" is made.
            for (int i = 0; i < Singleton<TELRIVIO.missionInfo>.GetInstance.GetStageMissionOpen().Count; i++)
            {
                // Selecters are named from "mission0" upward, in the same order as the entries.
                var go = Tree.Make(missions, "mission" + i);
                var selecter = go.AddComponent<MissionSelecter>();
                var button = Tree.Make(go, "button");
                // Only the UIButton is set up here; its click is left unset.
                Tree.Set(selecter, "btnScript", Tree.Add<UIButton>(button));
                Tree.Set(selecter, "ExclamationObj", Tree.Make(button, "new"));
                Tree.Set(selecter, "CheckObj", Tree.Make(button, "done"));
                var timer = Tree.Make(button, "timer");
                Tree.Set(selecter, "timerObj", timer);
                Tree.Set(selecter, "MissionTimeLabel", Label<UILabel>(timer, "time"));
            }
        }

        // the mission popup: its ready page (the hero list and its item template, the deck's five slots, the main and
        // two sub rewards, the start button) and its running page (the deck, the rewards, the reward and the carat
        // complete buttons)
        static GameObject Mission()
        {
            // The mission popup holds both pages at once, under "ready" and "going".
            var go = Closed(View<missionUI>("mission", UIView.OverlayViewName.mission));
            var ui = go.GetComponent<missionUI>();
            var ready = Tree.Make(go, "ready").AddComponent<missionReady>();
            var going = Tree.Make(go, "going").AddComponent<missionGoing>();
            // The popup and the ready page both keep the two page objects, so either of them can
            // switch from one page to the other.
            ui.readyObj = ready.gameObject;
            ui.GoingObj = going.gameObject;
            ready.readyGo = ready.gameObject;
            ready.onGoingGo = going.gameObject;
            var item = Tree.Make(ready.gameObject, "heroItem");
            // The hero item is saved inactive, with its button and list item, as the template for
            // the hero list in "heroes".
            item.SetActive(false);
            item.AddComponent<UIButton>();
            item.AddComponent<missionHeroListItem>();
            ready.HeroListItem = item;
            ready.HeroListGrid = Label<UIGrid>(ready.gameObject, "heroes");
            ready.titleLabel = Label<UILabel>(ready.gameObject, "title");
            ready.desciptionLabel = Label<UILabel>(ready.gameObject, "description");
            ready.mainRewardCount = Label<UILabel>(ready.gameObject, "mainReward");
            ready.timeLabel = Label<UILabel>(ready.gameObject, "time");
            ready.mainConditionLabel = Label<UILabel>(ready.gameObject, "mainCondition");
            ready.subConditionLabel = Label<UILabel>(ready.gameObject, "subCondition");
            ready.heroDeckGo = new HeroIconBox[5];
            for (int i = 0; i < 5; i++) ready.heroDeckGo[i] = Label<HeroIconBox>(ready.gameObject, "deck/hero" + i);
            // Three difficulty marks, named "difficulty/1" to "difficulty/3", in order.
            ready.diffObjs = new[] { Tree.Make(ready.gameObject, "difficulty/1"), Tree.Make(ready.gameObject, "difficulty/2"), Tree.Make(ready.gameObject, "difficulty/3") };
            ready.subRewardCounts = new UILabel[2];
            ready.subRewardTex = new UITexture[2];
            ready.subRewardSprite = new UISprite[2];
            // Two sub rewards, from "ready/subReward0" to "ready/subReward1". The three arrays
            // share an index.
            for (int i = 0; i < 2; i++)
            {
                ready.subRewardCounts[i] = Label<UILabel>(ready.gameObject, "subReward" + i + "/count");
                ready.subRewardTex[i] = Label<UITexture>(ready.gameObject, "subReward" + i + "/icon");
                ready.subRewardSprite[i] = Label<UISprite>(ready.gameObject, "subReward" + i + "/sprite");
            }
            // The start button is not kept as a field; it only calls MissionStart on the ready
            // page.
            Tree.Button(Tree.Make(ready.gameObject, "start"), ready, "MissionStart");

            // The running page gets the popup's missionUI.
            going.missionUIscript = ui;
            going.titleLabel = Label<UILabel>(going.gameObject, "title");
            going.desciriptionLabel = Label<UILabel>(going.gameObject, "description");
            going.timeLabel = Label<UILabel>(going.gameObject, "time");
            // The carat label lies under "Btn", the same path as the carat complete button.
            going.CaratLabel = Label<UILabel>(going.gameObject, "Btn/carat");
            going.HeroDeckObjs = new HeroIconBox[5];
            for (int i = 0; i < 5; i++) going.HeroDeckObjs[i] = Label<HeroIconBox>(going.gameObject, "deck/hero" + i);
            going.diffObjs = new[] { Tree.Make(going.gameObject, "difficulty/1"), Tree.Make(going.gameObject, "difficulty/2"), Tree.Make(going.gameObject, "difficulty/3") };
            going.rewardObjs = new GameObject[2];
            going.rewardTexture = new UITexture[2];
            going.rewardsprite = new UISprite[2];
            going.RewardCountLabel = new UILabel[2];
            for (int i = 0; i < 2; i++)
            {
                // Two reward slots, from "going/reward0" to "going/reward1", each with an icon, a
                // sprite and a count.
                going.rewardObjs[i] = Tree.Make(going.gameObject, "reward" + i);
                going.rewardTexture[i] = Label<UITexture>(going.rewardObjs[i], "icon");
                going.rewardsprite[i] = Label<UISprite>(going.rewardObjs[i], "sprite");
                going.RewardCountLabel[i] = Label<UILabel>(going.rewardObjs[i], "count");
            }
            // the reward button, and the carat complete button whose name "Btn" ReciveReward reads as the direct reward
            foreach (string name in new[] { "complete", "Btn" })
            {
                var button = Tree.Make(going.gameObject, name);
                var click = new EventDelegate(going, "ReciveReward");
                // Binds the delegate's first parameter to the button object itself (the field name
                // is null), so ReciveReward receives the button that was pressed.
                click.parameters[0] = new EventDelegate.Parameter(button, null);
                Tree.Add<UIButton>(button).onClick.Add(click);
            }
            // Both buttons are stored through the same paths the loop built them on, "complete"
            // and "Btn".
            going.ComplateBtn = Tree.Make(going.gameObject, "complete");
            going.rapidComplateBtn = Tree.Make(going.gameObject, "Btn");
            return go;
        }
    }
}
