// The prefabs of the stage tiles, stage info, deck, battle screens and results, highpass, dungeons.
using System;
using System.Linq;
using UnityEngine;

namespace Host
{
    public static partial class Prefabs
    {
        /// <summary>
        /// Stages is called from Register among the group calls; each Prefab line only hands
        /// EngineHost.RegisterPrefab a name and a builder delegate, so nothing here is built until
        /// that name is asked for. HomeUI, built in this file, is registered by Register itself
        /// under "homeUI".
        /// </summary>
        static void Stages()
        {
            // The registered name matches the name View gives the root in StageInfo, and the
            // overlay name it sets there.
            Prefab("stage_info_from_home", StageInfo);
            Prefab("highpass", Highpass);
            Prefab("difficulty", Difficulty);
            Prefab("treasure_gold_dungeon", TreasureGoldDungeon);
            Prefab("scholarDungeons", ScholarDungeons);
            Prefab("contents_open_popup", ContentsOpen);
        }

        // the stage screen: saved inactive too, as its Awake finds the view flow, which home activates last. The tiles
        // of an area sit at CellView/Tiles (StageInfoUI finds them there): six tiles named by their index (the code
        // reads the index from the name), each a button to StartBattle; the star chest (dig) bar and its button; back.
        static GameObject HomeUI()
        {
            var go = new GameObject("homeUI");
            // Set inactive before any component is added, so none of the Awake calls of the
            // components below run while the tree is only half built.
            go.SetActive(false);
            // An empty child with no component; only its path is made here.
            Tree.Make(go, "interruptTouch");
            var cell = Tree.Make(go, "CellView/Tiles");
            var tiles = cell.AddComponent<StageTileController>();
            // The tiles go under this "tiles" child, not directly under CellView/Tiles.
            tiles.tiles = Tree.Make(cell, "tiles");
            // Range(0, 6) yields names "0" to "5"; for example, i = 4 makes a tile at
            // CellView/Tiles/tiles/4, whose name the tile code reads as index 4.
            tiles.StageObjs = Enumerable.Range(0, 6).Select(i => Tile(tiles.tiles, i.ToString())).ToArray();
            tiles.StarCountText = Tree.Add<UILabel>(Tree.Make(cell, "dig/stars"));
            tiles.digPointBar = Tree.Add<UISlider>(Tree.Make(cell, "dig/bar"));
            tiles.digItemIcon = Tree.Add<UITexture>(Tree.Make(cell, "dig/item/icon"));
            tiles.digItemCount = Tree.Add<UILabel>(Tree.Make(cell, "dig/item/count"));
            tiles.digRewardItem = Tree.Make(cell, "dig/item");
            tiles.digRewardComplete = Tree.Make(cell, "dig/complete");
            tiles.digDoingObj = Tree.Make(cell, "dig/doing");
            tiles.CanReciveDigReward = Tree.Make(cell, "dig/ready");
            // The open chest is a button calling ReciveDigItem on the controller, while its closed
            // twin at dig/chestClosed gets no button, so a tap on it does nothing.
            tiles.digButtonOn = Tree.Button(Tree.Make(cell, "dig/chest"), tiles, "ReciveDigItem").gameObject;
            tiles.digButtonOff = Tree.Make(cell, "dig/chestClosed");
            Tree.Button(Tree.Make(cell, "back"), tiles, "GoWorldmap");
            MissionSelecters(go);
            return go;
        }

        // a stage tile: its name and index labels, three stars, the state objects and the panel of its select effect
        static StageTileObject Tile(GameObject parent, string name)
        {
            var go = Tree.Make(parent, name);
            var tile = go.AddComponent<StageTileObject>();
            // The tile root itself is the button, and its click goes to StartBattle on this tile's
            // own StageTileObject.
            Tree.Button(go, tile, "StartBattle");
            var label = Tree.Make(go, "name");
            label.AddComponent<SJLabel>();
            // The name and index fields are arrays, here of one label each.
            tile.stageName = new[] { Tree.Add<UILabel>(label) };
            tile.stageIndex = new[] { Tree.Add<UILabel>(Tree.Make(go, "index")) };
            // Both fields get the same array instance, so the three objects stars/star0 to
            // stars/star2 serve both, and a change through one field's array shows in the other.
            tile.starObj = tile.iconStarObj = Enumerable.Range(0, 3).Select(i => Tree.Make(go, "stars/star" + i)).ToArray();
            tile.clearAni = Tree.Make(go, "clearAni");
            tile.avaliableAni = Tree.Make(go, "available");
            tile.clearIcon = Tree.Make(go, "clear");
            tile.close = Tree.Make(go, "locked");
            var fx = Tree.Make(go, "fx");
            // UIPanel, FxPanel and UIFxController all sit on the one fx object.
            fx.AddComponent<UIPanel>();
            tile.panel = fx.AddComponent<FxPanel>();
            tile.controller = fx.AddComponent<UIFxController>();
            return tile;
        }

        // the stage info popup: name and description, the entries left, the search buttons (the code wires them to
        // OpenDeckSetting) with their stamina, the reset button and the quick search (sweep) with its four buttons
        static GameObject StageInfo()
        {
            var go = View<StageInfoUI>("stage_info_from_home", UIView.OverlayViewName.stage_info_from_home);
            go.SetActive(false);
            var info = go.GetComponent<StageInfoUI>();
            var view = go.GetComponent<UIView>();
            // Every Tree.Set names its member as a string, so a rename in StageInfoUI is not
            // caught at compile time; spellings such as reamainCountObj must match as they stand.
            Tree.Set(info, "stageNameLabel", StageLabel(go, "name"));
            Tree.Set(info, "stageDescLabel", StageLabel(go, "desc"));
            Tree.Set(info, "reamainCountObj", Tree.Make(go, "remain"));
            Tree.Set(info, "remainCountLabel", Tree.Add<UILabel>(Tree.Make(go, "remain/count")));
            // These slot fields get empty arrays rather than null, so the popup has zero monster
            // and reward slots.
            foreach (string field in new[] { "monstersObjs", "rewardsObjs" }) Tree.Set(info, field, new GameObject[0]);
            Tree.Set(info, "monstersIconBoxs", new HeroIconBox[0]);
            Tree.Set(info, "rewardsIcons", new UITexture[0]);
            var first = Tree.Make(go, "First");
            var notFirst = Tree.Make(go, "NotFirst");
            Tree.Set(info, "FirstSearchBtns", first);
            Tree.Set(info, "FirstSearchBtn", Tree.Make(first, "search"));
            Tree.Set(info, "NotFirstSearchBtns", notFirst);
            Tree.Set(info, "NotFirstSearchBtn", Tree.Make(notFirst, "search"));
            // Index 0 of searchBtns belongs to First and index 1 to NotFirst, and staminaLabels
            // below keeps the same order.
            Tree.Set(info, "searchBtns", new[] { Tree.Add<UIButton>(Tree.Make(first, "search")), Tree.Add<UIButton>(Tree.Make(notFirst, "search")) });
            Tree.Set(info, "staminaLabels", new[] { Tree.Add<UILabel>(Tree.Make(first, "search/stamina")), Tree.Add<UILabel>(Tree.Make(notFirst, "search/stamina")) });
            // ResetBtn (the object) and resetBtn (its UIButton) differ only in case; both point at
            // NotFirst/reset.
            Tree.Set(info, "ResetBtn", Tree.Make(notFirst, "reset"));
            Tree.Set(info, "resetBtn", Tree.Add<UIButton>(Tree.Make(notFirst, "reset")));
            Tree.Set(info, "quickSearchBtnOn", Tree.Add<UIButton>(Tree.Make(notFirst, "quick")));
            Tree.Set(info, "QuickBlock", Tree.Make(notFirst, "quickBlocked"));
            var quick = Tree.Make(go, "quickSearch");
            // Hidden on its own, so activating the root does not show the quick search panel until
            // the code activates it.
            quick.SetActive(false);
            Tree.Set(info, "quickSearchObj", quick);
            Tree.Set(info, "quickSearchBtnOff", Tree.Add<UIButton>(Tree.Make(quick, "close")));
            Tree.Set(info, "quickSearchSingleBtn", Tree.Add<UIButton>(Tree.Make(quick, "once")));
            Tree.Set(info, "quickSearchContinuosBtn", Tree.Add<UIButton>(Tree.Make(quick, "all")));
            Tree.Set(info, "maxHighPassLabel", Tree.Add<UILabel>(Tree.Make(quick, "all/count")));
            Tree.Set(info, "highPassItemCountLabel", Tree.Add<UILabel>(Tree.Make(quick, "items")));
            // Close goes to UIView.CloseUI, not to StageInfoUI.
            Tree.Button(Tree.Make(go, "close"), view, "CloseUI");
            return go;
        }

        // the popup a first clear opens for the content it unlocks (ContentOpenInfo): its text, the content's icon among
        // its siblings (by the content's name), a tap on it closes it
        static GameObject ContentsOpen()
        {
            var go = View<ContentsOpenPopup>("contents_open_popup", UIView.OverlayViewName.contents_open_popup);
            go.SetActive(false);
            var popup = go.GetComponent<ContentsOpenPopup>();
            Tree.Set(popup, "Description", StageLabel(go, "desc"));
            Tree.Set(popup, "ContentIcon", Tree.Add<UISprite>(Tree.Make(go, "icons/icon")));
            // Seven icon children start inactive, each named by its content; the shown ContentIcon
            // sprite is the separate icons/icon child.
            foreach (string content in new[] { "DailyDungeon", "ConditionDungeon", "MonsterDungeon", "Arena", "Training", "TreasureMarket", "Mission" })
                Tree.Make(go, "icons/" + content).SetActive(false);
            // The whole root is the button, so a tap anywhere on it calls RequestClose.
            Tree.Button(go, popup, "RequestClose");
            return go;
        }

        /// <summary>
        /// Makes the child at path, adds a UILabel and then an SJLabel to the same object, and
        /// returns the SJLabel. Many fields in this file take labels made this way.
        /// </summary>
        static SJLabel StageLabel(GameObject parent, string path)
        {
            var go = Tree.Make(parent, path);
            Tree.Add<UILabel>(go);
            return Tree.Add<SJLabel>(go);
        }

        // the sweep's result: the account's gains, a count button a run (ten at most) and the rewards of the one shown
        static GameObject Highpass()
        {
            var go = View<HighpassUI>("highpass", UIView.OverlayViewName.highpass);
            go.SetActive(false);
            var ui = go.GetComponent<HighpassUI>();
            // HighpassUI fields are public and assigned directly, with no Tree.Set name strings.
            ui.accountLv = Tree.Add<UILabel>(Tree.Make(go, "level"));
            ui.accountExp = Tree.Add<UILabel>(Tree.Make(go, "exp"));
            ui.goldAcquired = Tree.Add<UILabel>(Tree.Make(go, "gold"));
            ui.rewards = Enumerable.Range(0, 5).Select(i => Tree.Make(go, "rewards/reward" + i)).ToArray();
            foreach (var reward in ui.rewards) { reward.AddComponent<ScaleAnimation>(); reward.SetActive(false); }
            // These three arrays are built from ui.rewards in order, so index i of rewardTextures,
            // highlights and rewardCounts belongs to reward slot i.
            ui.rewardTextures = ui.rewards.Select(r => Tree.Add<UITexture>(Tree.Make(r, "icon"))).ToArray();
            ui.highlights = ui.rewards.Select(r => Tree.Make(r, "highlight")).ToArray();
            ui.rewardCounts = ui.rewards.Select(r => Tree.Add<UILabel>(Tree.Make(r, "count"))).ToArray();
            // There are ten buttons, runs/run0 to runs/run9; buttonSelected[i] is the "selected"
            // child of countButton[i].
            ui.countButton = Enumerable.Range(0, 10).Select(i => Tree.Add<UIButton>(Tree.Make(go, "runs/run" + i))).ToArray();
            ui.buttonSelected = ui.countButton.Select(b => Tree.Make(b.gameObject, "selected")).ToArray();
            // Neither button is wired here with Tree.Button.
            ui.mainButton = Tree.Add<UIButton>(Tree.Make(go, "confirm"));
            ui.backButton = Tree.Add<UIButton>(Tree.Make(go, "back"));
            return go;
        }

        // the monster dungeon's menu: three difficulties (the code wires them) with their locks
        static GameObject Difficulty()
        {
            var go = View<DifficultyUI>("difficulty", UIView.OverlayViewName.difficulty);
            go.SetActive(false);
            var ui = go.GetComponent<DifficultyUI>();
            ui.difficulties = Enumerable.Range(0, 3).Select(i => Tree.Add<UIButton>(Tree.Make(go, "difficulty" + i))).ToArray();
            // blocks[i] is the locked child of difficulty button i, so the two arrays line up by
            // index.
            ui.blocks = Enumerable.Range(0, 3).Select(i => Tree.Make(go, "difficulty" + i + "/locked")).ToArray();
            ui.titleLabel = Tree.Add<UILabel>(Tree.Make(go, "title"));
            ui.descLabel = Tree.Add<UILabel>(Tree.Make(go, "desc"));
            Tree.Button(Tree.Make(go, "close"), go.GetComponent<UIView>(), "CloseUI");
            return go;
        }

        // the gold and exp dungeons' view: the gold menu (Daily01) and the exp menu (Daily02), three difficulties each; close
        static GameObject TreasureGoldDungeon()
        {
            // The root is built by hand as a base view, with only UIView on it; the gold and exp
            // menus are its child scripts.
            var go = new GameObject("treasure_gold_dungeon");
            go.SetActive(false);
            View(go, UIView.ViewType.BaseView).baseViewName = UIView.BaseViewName.treasure_gold_dungeon;
            // GoldDifficultyUI is filled through Tree.Set name strings, while ExpDungeonUI below
            // mostly takes direct assignments.
            var gold = Tree.Make(go, "gold").AddComponent<GoldDifficultyUI>();
            Tree.Set(gold, "difficulties", Enumerable.Range(0, 3).Select(i => Tree.Add<UIButton>(Tree.Make(gold.gameObject, "difficulty" + i))).ToArray());
            Tree.Set(gold, "stageNames", Enumerable.Range(0, 3).Select(i => StageLabel(gold.gameObject, "difficulty" + i + "/gold")).ToArray());
            Tree.Set(gold, "requiredLevels", Enumerable.Range(0, 3).Select(i => Tree.Add<UILabel>(Tree.Make(gold.gameObject, "difficulty" + i + "/level"))).ToArray());
            Tree.Set(gold, "recommendLevels", Enumerable.Range(0, 3).Select(i => StageLabel(gold.gameObject, "difficulty" + i + "/recommend")).ToArray());
            Tree.Set(gold, "locks", Enumerable.Range(0, 3).Select(i => Tree.Make(gold.gameObject, "difficulty" + i + "/locked")).ToArray());
            Tree.Set(gold, "remainDesc", Tree.Add<UILabel>(Tree.Make(gold.gameObject, "remain")));
            Tree.Set(gold, "dayLabel", StageLabel(gold.gameObject, "days"));
            Tree.Set(gold, "dialogue", Tree.Make(gold.gameObject, "dialogue"));
            // In both menus AccesableDay is bound to the closedToday child.
            Tree.Set(gold, "AccesableDay", Tree.Make(gold.gameObject, "closedToday"));
            var exp = Tree.Make(go, "exp").AddComponent<ExpDungeonUI>();
            exp.difficulties = Enumerable.Range(0, 3).Select(i => Tree.Add<UIButton>(Tree.Make(exp.gameObject, "difficulty" + i))).ToArray();
            exp.blocks = Enumerable.Range(0, 3).Select(i => Tree.Make(exp.gameObject, "difficulty" + i + "/locked")).ToArray();
            // These level labels live under each locked child, so showing or hiding a lock shows
            // or hides its label with it.
            exp.bloackLevels = Enumerable.Range(0, 3).Select(i => Tree.Add<UILabel>(Tree.Make(exp.gameObject, "difficulty" + i + "/locked/level"))).ToArray();
            exp.titleLabel = Tree.Add<UILabel>(Tree.Make(exp.gameObject, "remain"));
            exp.dayLabel = StageLabel(exp.gameObject, "days");
            Tree.Set(exp, "AccesableDay", Tree.Make(exp.gameObject, "closedToday"));
            // The one close button is on the root and closes the whole base view through UIView.
            Tree.Button(Tree.Make(go, "close"), go.GetComponent<UIView>(), "CloseUI");
            return go;
        }

        // the scholar dungeons' view: four selectors (the code wires their buttons) sliding away for the difficulty menu,
        // whose back button pops the view flow (its action brings them again), as the close button does
        static GameObject ScholarDungeons()
        {
            var go = new GameObject("scholarDungeons");
            go.SetActive(false);
            View(go, UIView.ViewType.BaseView).baseViewName = UIView.BaseViewName.scholarDungeons;
            var ui = go.AddComponent<ScholarDungeonUI>();
            // Close calls CloseUI on ScholarDungeonUI, not on UIView; the menu's back button
            // targets the same method.
            ui.closeBtn = Tree.Button(Tree.Make(go, "close"), ui, "CloseUI").gameObject;
            // There are four selectors, selector0 to selector3, each built by Selector with its
            // index.
            ui.Selectors = Enumerable.Range(0, 4).Select(i => Selector(go, i)).ToArray();
            var menu = Tree.Make(go, "difficulty");
            // The difficulty menu starts hidden inside the view.
            menu.SetActive(false);
            // The menu script is kept both in a local and in ui.difficulty, so the menu fields set
            // below are the ones ScholarDungeonUI holds.
            var difficulty = ui.difficulty = menu.AddComponent<ScholarDifficultyUI>();
            difficulty.difficulties = Enumerable.Range(0, 3).Select(i => Tree.Add<UIButton>(Tree.Make(menu, "difficulty" + i))).ToArray();
            difficulty.locks = Enumerable.Range(0, 3).Select(i => Tree.Make(menu, "difficulty" + i + "/locked")).ToArray();
            difficulty.unlocks = Enumerable.Range(0, 3).Select(i => Tree.Make(menu, "difficulty" + i + "/open")).ToArray();
            difficulty.stageNames = Enumerable.Range(0, 3).Select(i => StageLabel(menu, "difficulty" + i + "/name")).ToArray();
            // Required stage and level labels both sit under the locked child of each difficulty.
            difficulty.requiredStages = Enumerable.Range(0, 3).Select(i => StageLabel(menu, "difficulty" + i + "/locked/stage")).ToArray();
            difficulty.requiredLevels = Enumerable.Range(0, 3).Select(i => StageLabel(menu, "difficulty" + i + "/locked/level")).ToArray();
            difficulty.titleLabel = Tree.Add<UILabel>(Tree.Make(menu, "title"));
            difficulty.descLabel = Tree.Add<UILabel>(Tree.Make(menu, "desc"));
            // Although it sits on the menu, back goes to ScholarDungeonUI.CloseUI.
            Tree.Button(Tree.Make(menu, "back"), ui, "CloseUI");
            return go;
        }

        // a scholar dungeon's selector: open or closed today, its days, the heroes of its scholarship (icons made from
        // the template) and the moves that take the others away and back
        static ScholarSelector Selector(GameObject parent, int index)
        {
            var go = Tree.Make(parent, "selector" + index);
            var selector = go.AddComponent<ScholarSelector>();
            // The key is the enum name at index + 2: selector 0 takes the member whose value is 2,
            // and selector 3 the one valued 5. If no member has that value, ToString gives the
            // number as text.
            selector.scholarKey = ((BattleCharacterStat.CharacterScholarship)(index + 2)).ToString();
            selector.On = Tree.Make(go, "open");
            selector.Off = Tree.Make(go, "closed");
            // The selector root itself is the button.
            selector.Btn = Tree.Add<UIButton>(go);
            selector.DayLabel = StageLabel(go, "days");
            selector.scrollView = Tree.Add<UIScrollView>(Tree.Make(go, "heroes"));
            // The hero scroll view gets its own UIPanel on the same object.
            Tree.Add<UIPanel>(selector.scrollView.gameObject);
            selector.grid = Tree.Add<UIGrid>(Tree.Make(go, "heroes/grid"));
            var icon = Tree.Make(go, "heroIcon");
            // The template starts inactive, so only icons made from it show.
            icon.SetActive(false);
            icon.AddComponent<ScholarHeroIcon>();
            selector.baseHeroIcon = icon;
            selector.notSelectAni = Tree.Make(go, "away").AddComponent<MoveAnimation>();
            selector.notSelectBack = Tree.Make(go, "back").AddComponent<MoveAnimation>();
            // One curve instance is shared by both moves; it rises linearly from 0 at time 0 to 1
            // at time 0.3, giving 0.5 at 0.15.
            selector.notSelectAni.curve = selector.notSelectBack.curve = AnimationCurve.Linear(0f, 0f, 0.3f, 1f);
            foreach (string field in new[] { "selectAni1", "selectAni2", "selectBackAni1", "selectBackAni2" }) Tree.None(selector, field);
            return selector;
        }
    }
}
