// The prefabs of arena, invasion, markets, missions.
using System;
using UnityEngine;

namespace Host
{
    public static partial class Prefabs
    {
        static void Contents()
        {
            Prefab("arena", Arena);
            Prefab("arena_reward", () =>
            {
                var go = new GameObject("arena_reward");
                View(go, UIView.ViewType.OverlayView).overlayViewName = UIView.OverlayViewName.arena_reward;
                return Closed(go);
            });
            Prefab("market_arena", ArenaMarket);
            Prefab("reward_popup", RewardPopup);
        }

        // a base view saved inactive (the view flow opens it), with its root script
        static GameObject Base<T>(string name, UIView.BaseViewName view) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            View(go, UIView.ViewType.BaseView).baseViewName = view;
            go.AddComponent<T>();
            return go;
        }

        // a view saved closed, with its close button (UIView.CloseUI pops the top of the view flow)
        static GameObject Closed(GameObject go)
        {
            go.SetActive(false);
            Tree.Button(Tree.Make(go, "close"), go.GetComponent<UIView>(), "CloseUI");
            return go;
        }

        static T Label<T>(GameObject parent, string path) where T : Component { return Tree.Add<T>(Tree.Make(parent, path)); }

        // the arena: its record, tickets and standby timer, the defence deck's five icons, the ranking list (one
        // ArenaRankerItem row a ranker) and the buttons to the defence deck, the battle, the season reward and the market
        static GameObject Arena()
        {
            var go = Closed(Base<ArenaUI>("arena", UIView.BaseViewName.arena));
            var arena = go.GetComponent<ArenaUI>();
            var record = Tree.Make(go, "record").AddComponent<ArenaRatingInfoUI>();
            foreach (string label in new[] { "ratingLabel", "rankLabel", "battlePowerLabel", "winLabel", "rowWinLabel" })
                Tree.Set(record, label, Label<UILabel>(record.gameObject, label.Replace("Label", "")));
            Tree.Set(arena, "ratingInfo", record);
            var ticket = Tree.Make(go, "ticket").AddComponent<ArenaTicketUI>();
            Tree.Set(ticket, "countLabel", Label<UILabel>(ticket.gameObject, "count"));
            Tree.Set(arena, "ticket", ticket);
            var timer = Tree.Make(go, "ticket/timer").AddComponent<ArenaTicketTimerUI>();
            Tree.Set(timer, "timerObj", Tree.Make(timer.gameObject, "time"));
            Tree.Set(timer, "timeLabel", Label<UILabel>(timer.gameObject, "time/label"));
            Tree.Set(arena, "tichetTimer", timer);
            var decks = new HeroIconBox[5];
            for (int i = 0; i < decks.Length; i++) decks[i] = Label<HeroIconBox>(go, "defence/hero" + i);
            Tree.Set(arena, "defenceDecks", decks);

            var list = Tree.Make(go, "ranking").AddComponent<CustomScrollView>();
            list.uiScrollView = Tree.Add<UIScrollView>(Tree.Make(list.gameObject, "view"));
            Tree.Add<UIPanel>(list.uiScrollView.gameObject);
            list.uiGrid = Tree.Add<UIGrid>(Tree.Make(list.uiScrollView.gameObject, "grid"));
            var rows = list.gameObject.AddComponent<ArenaRankingItems>();
            rows.arenaUI = arena;
            rows.scrollview = list.uiScrollView;
            rows.customScrollView = list;
            var row = Tree.Make(list.gameObject, "row");
            row.SetActive(false);
            row.AddComponent<UIDragScrollView>();
            var ranker = row.AddComponent<ArenaRankerItem>();
            foreach (string label in new[] { "rankLabel", "nameLabel", "guildLabel", "ratingLabel", "battlePowerLabel" })
                Tree.Set(ranker, label, Label<UILabel>(row, label.Replace("Label", "")));
            Tree.Set(ranker, "heroIcon", Label<HeroIconBox>(row, "icon"));
            Tree.Set(rows, "scrollItem", row);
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
            var go = Closed(Base<ArenaMarketUI>("market_arena", UIView.BaseViewName.market_arena));
            var box = Tree.Make(go, "goods/box").AddComponent<ArenaMarketItemBox>();
            Tree.Set(box, "titleLabel", Label<UILabel>(box.gameObject, "title"));
            Tree.Set(box, "itemImage", Label<UITexture>(box.gameObject, "image"));
            Tree.Set(box, "priceLabel", Label<UILabel>(box.gameObject, "price"));
            Tree.Set(box, "limitedCountLabel", Label<UILabel>(box.gameObject, "remain"));
            Tree.Set(box, "OnBtn", Tree.Button(Tree.Make(box.gameObject, "buy"), box, "onClick").gameObject);
            Tree.Set(box, "OffBtn", Tree.Button(Tree.Make(box.gameObject, "soldout"), box, "onClick").gameObject);
            Tree.Set(go.GetComponent<ArenaMarketUI>(), "goodsBox", box);
            return go;
        }

        // the reward popup: one reward's slot, or ten slots for more; its back panel is wired by the code
        static GameObject RewardPopup()
        {
            var go = View<RewardPopup>("reward_popup", UIView.OverlayViewName.reward_popup);
            go.SetActive(false);
            var popup = go.GetComponent<RewardPopup>();
            var single = Tree.Make(go, "single");
            Tree.Set(popup, "singleReward", single);
            Tree.Set(popup, "rewardsGO_s", Tree.Make(single, "reward"));
            Tree.Set(popup, "rewardTex_s", Label<UITexture>(single, "reward/icon"));
            Tree.Set(popup, "rewardSpr_s", Label<UISprite>(single, "reward/sprite"));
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
                slots[i] = Tree.Make(multi, "reward" + i);
                tex[i] = Label<UITexture>(slots[i], "icon");
                spr[i] = Label<UISprite>(slots[i], "sprite");
                ani[i] = Tree.Add<AlphaAnimation>(slots[i]);
                labels[i] = Label<UILabel>(slots[i], "count");
            }
            Tree.Set(popup, "rewardsGO_m", slots);
            Tree.Set(popup, "rewardTex_m", tex);
            Tree.Set(popup, "rewardSpr_m", spr);
            Tree.Set(popup, "rewardAni_m", ani);
            Tree.Set(popup, "rewardLabel_m", labels);
            Tree.Set(popup, "backPanel", Tree.Add<UIButton>(Tree.Make(go, "back")));
            return go;
        }
    }
}
