// The prefabs the scripts load from asset bundles by name (the shipped bundle files under src/AssetBundles list
// them), as the engine stand-in is told them: each is its root component and the few children the scripts find by
// path; art stays out, and a prefab not registered here loads as a blank placeholder.
using System;
using UnityEngine;

namespace Host
{
    public static partial class Prefabs
    {
        public static void Register()
        {
            Prefab("simplespinner", () => new GameObject("simplespinner"));
            Prefab("quest_complete", () => new GameObject("quest_complete").AddComponent<CompletedQuestUI>().gameObject);
            // the level-up popup: the new level, the max stamina before and after, and its close button; saved closed
            Prefab("LevelUp", () =>
            {
                var go = new GameObject("LevelUp");
                var ui = go.AddComponent<LevelUpUI>();
                Tree.Set(ui, "lvLabel", Label(go, "level"));
                Tree.Set(ui, "preStamina", Label(go, "preStamina"));
                Tree.Set(ui, "postStamina", Label(go, "postStamina"));
                Tree.Button(Tree.Make(go, "close"), ui, "CloseUI");
                go.SetActive(false);
                return go;
            });
            Prefab("popup_emergency", Emergency);
            BattlePrefabs.Register();
            Prefab("topUI", TopUI);
            Prefab("homeUI", HomeUI);
            Prefab("world", World);
            Prefab("nickname", Nickname);
            Prefab("popup_ui", () =>
            {
                var go = View<PopupUI>("popup_ui", UIView.OverlayViewName.popup_ui);
                var popup = go.GetComponent<PopupUI>();     // each button's object, the one the popup shows or hides
                popup.commonButtonGO = Tree.Make(go, "commonButton");
                popup.commonButton = Tree.Add<UIButton>(popup.commonButtonGO);
                popup.commonButtonText = SJ(popup.commonButtonGO, "label");
                popup.currentButtonGO = Tree.Make(go, "currentButton");
                popup.currentButton = Tree.Add<UIButton>(popup.currentButtonGO);
                popup.currentButtonText = Label(popup.currentButtonGO, "label");
                popup.currentSprite = Tree.Add<UISprite>(Tree.Make(popup.currentButtonGO, "icon"));
                go.SetActive(false);        // saved closed: its first OpenUI registers it with the view flow
                return go;
            });
            Prefab("reward_list", RewardList);
            // a short message, shown for two seconds (its duration), then closed by its own Update
            Prefab("simple_popup", () => { var go = View<SimplePopupUI>("simple_popup", UIView.OverlayViewName.simple_popup); go.GetComponent<SimplePopupUI>().duration = 2f; return go; });
            // the screens of each job group (Prefabs.<Group>.cs)
            Header();
            Heroes();
            Stages();
            Contents();
            Guild();
            Prefab("chatting", Chatting);
        }

        // the chat: the full window (push) with its lines and the input whose submit sends its label's text, the quick
        // line (normal), the notice bar (center, shown by the code)
        static GameObject Chatting()
        {
            var go = new GameObject("chatting");
            View(go, UIView.ViewType.TopView).topViewName = UIView.TopViewName.chatting;
            var chat = go.AddComponent<ChattingManager>();
            chat.ChattingPushGo = Tree.Make(go, "push");
            chat.chatMainPanel = Tree.Add<UIPanel>(Tree.Make(go, "push/panel"));
            chat.PushLabel = Tree.Add<UILabel>(Tree.Make(go, "push/panel/lines"));
            var input = Tree.Add<UIInput>(Tree.Make(go, "push/input"));
            input.label = Tree.Add<UILabel>(Tree.Make(input.gameObject, "Label"));
            var submit = new EventDelegate(chat, "SendChatMessage");
            submit.parameters[0].obj = input.label;
            input.onSubmit.Add(submit);
            chat.currentChatLabel = input;
            chat.ChattingNomalGo = Tree.Make(go, "normal");
            chat.NomalLabel = Tree.Add<UILabel>(Tree.Make(go, "normal/line"));
            chat.CenterBar = Tree.Make(go, "center");
            chat.CenterBar.SetActive(false);
            chat.CenterBarImg = Tree.Add<UISprite>(Tree.Make(go, "center/bar"));
            chat.CenterText = Tree.Add<UILabel>(Tree.Make(go, "center/text"));
            return go;
        }

        // the reward list many jobs end in: a row per reward in its grid (the row template saved inactive), the confirm
        // button the code wires itself
        static GameObject RewardList()
        {
            var go = View<RewardList>("reward_list", UIView.OverlayViewName.reward_list);
            go.SetActive(false);
            var list = go.GetComponent<RewardList>();
            var scroll = Tree.Add<UIScrollView>(Tree.Make(go, "scroll"));
            Tree.Add<UIPanel>(scroll.gameObject);
            Tree.Set(list, "scrollView", scroll);
            Tree.Set(list, "grid", Tree.Add<UIGrid>(Tree.Make(scroll.gameObject, "grid")));
            Tree.Set(list, "confirmBtn", Tree.Add<UIButton>(Tree.Make(go, "confirm")));
            Tree.Set(list, "digTitle", Tree.Make(go, "digTitle"));
            var row = Tree.Make(go, "row");
            row.SetActive(false);
            var item = row.AddComponent<RewardListItem>();
            Tree.Set(item, "rewardTex", Tree.Add<UITexture>(Tree.Make(row, "icon")));
            Tree.Set(item, "rewardSpr", Tree.Add<UISprite>(Tree.Make(row, "sprite")));
            Tree.Set(item, "rewardName", Tree.Add<SJLabel>(Tree.Make(row, "name")));
            Tree.Set(item, "rewardAmount", Tree.Add<UILabel>(Tree.Make(row, "amount")));
            Tree.Set(list, "baseItem", row);
            return go;
        }

        static void Prefab(string name, Func<GameObject> make) { EngineHost.RegisterPrefab(name, make); }

        public static GameObject View<T>(string name, UIView.OverlayViewName overlay) where T : Component
        {
            var go = new GameObject(name);
            View(go, UIView.ViewType.OverlayView).overlayViewName = overlay;
            go.AddComponent<T>();
            return go;
        }

        // an overlay or a base view saved closed, its root script added while inactive (its Awake runs when the view
        // flow opens it)
        public static T Overlay<T>(UIView.OverlayViewName name) where T : Component
        {
            var go = new GameObject(name.ToString());
            go.SetActive(false);
            View(go, UIView.ViewType.OverlayView).overlayViewName = name;
            return go.AddComponent<T>();
        }

        public static T BaseView<T>(UIView.BaseViewName name) where T : Component
        {
            var go = new GameObject(name.ToString());
            go.SetActive(false);
            View(go, UIView.ViewType.BaseView).baseViewName = name;
            return go.AddComponent<T>();
        }

        // n objects path0..path(n-1)/sub under parent, each with a T
        public static T[] Row<T>(GameObject parent, string path, int n, string sub = null) where T : Component
        {
            var list = new T[n];
            for (int i = 0; i < n; i++) list[i] = Tree.Add<T>(Tree.Make(parent, path + i + (sub == null ? "" : "/" + sub)));
            return list;
        }

        // n objects path0..path(n-1)/sub under parent
        public static GameObject[] Objs(GameObject parent, string path, int n, string sub = null, bool active = true)
        {
            var list = new GameObject[n];
            for (int i = 0; i < n; i++) { list[i] = Tree.Make(parent, path + i + (sub == null ? "" : "/" + sub)); list[i].SetActive(active); }
            return list;
        }

        // a view and its one panel (the view flow gives each panel of a view its depth)
        public static UIView View(GameObject go, UIView.ViewType type)
        {
            var view = go.AddComponent<UIView>();
            view.viewType = type;
            var panel = go.GetComponent<NewUIPanel>();
            panel.pivotView = view;
            view.childPanels.Add(panel);
            return view;
        }

        // the header: saved inactive, as its Awake finds its own path once it sits under the UI root. Its buttons, each
        // wired to the HomeTopUI opener it names: the account row, the resources with their "+", the left menu and the
        // content buttons with their disabled twins.
        static GameObject TopUI()
        {
            var go = new GameObject("topUI");
            go.SetActive(false);
            var top = go.AddComponent<HomeTopUI>();
            var account = Tree.Make(go, "default/account");
            Tree.Set(top, "inHomeUI", account);
            Tree.Button(account, top, "OpenAccountInfo");
            Tree.Set(top, "lv_ui", Tree.Add<UILabel>(Tree.Make(account, "level")));
            Tree.Set(top, "nickname", Tree.Add<UILabel>(Tree.Make(account, "nickname")));
            Tree.Set(top, "heroIcon", Tree.Add<UITexture>(Tree.Make(account, "icon")));
            Tree.Set(top, "expBar", Tree.Add<UIProgressBar>(Tree.Make(account, "exp")));
            Tree.Set(top, "expLabel", Tree.Add<UILabel>(Tree.Make(account, "exp/label")));
            Tree.Set(top, "vipLevel", Tree.Add<UILabel>(Tree.Make(account, "vip")));

            var resources = Tree.Make(go, "default/resources");
            Tree.Set(top, "resources", resources);
            Resource(resources, "stamina", CurrentLabelUI.CurrentType.Stamina, top, "OpenDirectStaminaPurchase");
            Resource(resources, "gold", CurrentLabelUI.CurrentType.Gold, top, "OpenDirectGoldPurchase");
            Resource(resources, "carat", CurrentLabelUI.CurrentType.Carat, top, "OpenDirectCaratPurchse");
            Resource(resources, "arenaMedal", CurrentLabelUI.CurrentType.ArenaMedal, null, null);

            var menu = Tree.Make(go, "default/LeftMenu");
            foreach (var b in new[] { "mail:OpenMailBox", "heroes:OpenHeroManage", "quest:OpenMainQuest", "dailyquest:OpenDailyQuest",
                                      "eventquest:OpenEventQuest", "inventory:OpenInventory", "coupon:OpenCouponUI",
                                      "option:OpenOptionUI", "chat:OpenChatUI", "scenario:ClickScenarioButton" })
                Tree.Button(Tree.Make(menu, b.Split(':')[0]), top, b.Split(':')[1]);
            Tree.Set(top, "EventHighLight", Tree.Make(menu, "eventquest/highlight"));

            var contents = Tree.Make(go, "default/LeftAndRight");
            Tree.Set(top, "LeftAndRight", contents);
            Tree.Set(top, "BtnCashMarket", Tree.Button(Tree.Make(contents, "BtnCashMarket"), top, "OpenCashCaratMarket").gameObject);
            foreach (var b in new[] { "BtnTreasureMarket:OpenTreasureMarket", "BtnTraining:OpenTraining", "BtnArena:OpenArena",
                                      "BtnDailyDungeon:OpenDailyDungeon", "BtnConditionDungeon:OpenConditionDungeon",
                                      "BtnMonsterDungeon:OpenMonsterDungeon", "BtnInvaion:OpenInvasion" })
            {
                string name = b.Split(':')[0];
                Tree.Set(top, name, Tree.Button(Tree.Make(contents, name), top, b.Split(':')[1]).gameObject);
                var disabled = Tree.Make(contents, name + "Disabled");
                var click = new EventDelegate(top, "OnClickContentDisabledButton");
                click.parameters[0] = new EventDelegate.Parameter(disabled, null);
                Tree.Add<UIButton>(disabled).onClick.Add(click);
                Tree.Set(top, name + "Disabled", disabled);
            }
            Tree.Make(contents, "BtnMonsterDungeonDisabled").SetActive(false);   // the code leaves the monster pair as saved
            return go;
        }

        // a resource of the header: its label kept by CurrentLabelUI, and its "+" button where it has one
        static void Resource(GameObject resources, string name, CurrentLabelUI.CurrentType type, HomeTopUI top, string plus)
        {
            var res = Tree.Make(resources, name);
            var current = res.AddComponent<CurrentLabelUI>();
            current.currentType = type;
            current.targetLabel = Tree.Add<UILabel>(Tree.Make(res, "count"));
            current.staminaTimerObj = current.skillPointTimerObj = Tree.Make(res, "timer");
            current.staminaTimerObj.SetActive(false);
            current.staminaTimer = current.skillPointTimer = Tree.Add<SkillPointTimer>(current.staminaTimerObj);
            current.staminaTimer.timerLabel = Tree.Add<UILabel>(current.staminaTimerObj);
            current.skillPointObj = current.targetLabel.gameObject;
            if (plus != null) Tree.Button(Tree.Make(res, "plus"), top, plus);
        }

        // the world map: a ground marking and a stage node per main area of the stage list, and the dungeon objects
        static GameObject World()
        {
            var go = new GameObject("World");
            var map = go.AddComponent<WorldMapCameraController>();
            var world = Tree.Make(go, "world_object");
            map.worldObject = world;
            map.worldmap = Tree.Make(world, "map");
            map.worldmapCollider = Tree.Add<BoxCollider>(map.worldmap);
            Tree.None(map, "hitedCollider");
            var ground = Tree.Make(world, "ground").AddComponent<WorldMapGround>();
            var stages = Tree.Make(world, "dungeons/stages").AddComponent<WorldmapStage>();
            map.worldmapGround = ground;
            map.worldMapStage = stages;
            stages.naviPos = Tree.Make(world, "dungeons/naviPos").transform;
            var areas = new System.Collections.Generic.List<WorldMapAreaObject>();
            foreach (string area in TELRIVIO.StageListInfo.GetInstance.GetMainStageAreaList())
            {
                var marking = Tree.Make(ground.gameObject, area).AddComponent<WorldMapAreaObject>();
                marking.PrevAreaObject = areas.Count > 0 ? areas[areas.Count - 1].gameObject : null;
                if (marking.PrevAreaObject == null) Tree.None(marking, "PrevAreaObject");
                marking.ObjTexture = Tree.Add<UISprite>(Tree.Make(marking.gameObject, "marker"));
                areas.Add(marking);
                Tree.Make(stages.gameObject, area).AddComponent<WorldStage>();
            }
            ground.AreaMarking = areas.ToArray();
            foreach (var name in new[] { "generalObject/CashMarket", "generalObject/Treasurebox", "generalObject/TrannigRoom",
                                         "special/Arena", "special/Treasure", "special/Scholar", "special/Monster" })
                Tree.Make(world, "dungeons/" + name);
            return go;
        }

        static GameObject Nickname()
        {
            var go = new GameObject("nickname");
            var manager = go.AddComponent<NicknameManager>();
            var label = Tree.Make(go, "Label");
            Tree.Add<UILabel>(label);
            var input = Tree.Add<UIInput>(label);
            var submit = new EventDelegate(manager, "SubmitNickName");
            submit.parameters[0] = new EventDelegate.Parameter(input, "value");
            input.onSubmit.Add(submit);
            return go;
        }
    }
}
