// The developer tools' scenes (--scene simulator, --scene tiles), as the engine stand-in is told them: each the few
// objects and components its scripts find. The simulator: a battle root whose BattleManager loads the shipped
// characters from data files, BattleSimulator with its two team editors, the character list, the stage list and a
// BattleBot; --bot CONFIG hands the bot its configuration and starts it, as the bot's editor window does. The tiles:
// the stage-tile exporter (TileGenerator on "Tiles", CellDataManager with its lists and buttons).
using System;
using System.IO;
using System.Linq;
using LitJson;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        public static readonly string[] Tools = { "simulator", "tiles" };

        static void RegisterTools()
        {
            Scene("simulator", Simulator);
            Scene("tiles", Tiles);
        }

        // the battle simulator: the battle's singletons (as the logo scene places them), the battle root, the simulator
        // (the stage's settings typed, applied or loaded back, its time condition toggled by a tap; start; reset)
        static void Simulator()
        {
            new GameObject("BattlePool").AddComponent<BattlePool>().BulletPrefab = EngineHost.FindPrefab("BattleBullet").GetComponent<BattleBullet>();
            new GameObject("RenderOrderManager").AddComponent<RenderOrderManager>();
            new GameObject("BGMLoader").AddComponent<BGMLoader>();

            // the battle root, its BattleManager loading from data files: the characters listed before its Awake
            var root = UnityEngine.Object.Instantiate(EngineHost.FindPrefab("battle_root"));
            var manager = root.GetComponent<BattleManager>();
            Tree.Set(manager, "loadType", BattleDataLoaderFactory.LoaderType.fromDataFile);
            foreach (string dir in Directory.GetDirectories(Path.GetDirectoryName(AssetBundleManager.GetDataLoadPath("Battle/BattleParams"))).OrderBy(d => d))
                manager.Datas.Add(EngineHost.FindPrefab(Path.GetFileName(dir)).GetComponent<BattleData>());

            var ui = new GameObject("Simulator");
            var simulator = ui.AddComponent<BattleSimulator>();
            simulator.simulateUI = ui;
            simulator.bm = manager;
            simulator.LabelStageId = Tree.Add<UILabel>(Tree.Make(ui, "Stage/id"));
            simulator.LabelBattleTime = Tree.Add<UILabel>(Tree.Make(ui, "Stage/time"));
            simulator.LabelBattleTimeCondition = Tree.Add<UILabel>(Tree.Make(ui, "Stage/timeCondition"));
            simulator.LabelBattleSurvivorCondition = Tree.Add<UILabel>(Tree.Make(ui, "Stage/survivors"));
            Tree.Button(simulator.LabelBattleTimeCondition.gameObject, simulator, "ToggleTimeCondition");
            Tree.Button(Tree.Make(ui, "Stage/Apply"), simulator, "ApplyStageSetting");
            Tree.Button(Tree.Make(ui, "Stage/Load"), simulator, "LoadStageSetting");
            Tree.Button(Tree.Make(ui, "Start"), simulator, "StartBattle");
            Tree.Button(Tree.Make(ui, "Reset"), simulator, "ResetData");
            simulator.pt = Team(ui, "PlayerTeam", "BattleSimulatorPlayerTeam");
            simulator.et = Team(ui, "EnemyTeam", "BattleSimulatorEnemyTeam");
            Tree.Button(Tree.Make(simulator.et.gameObject, "Import"), simulator.et, "OpenStageImport");

            // where a card puts its character: a sector, then a position (hidden until a card opens it)
            var picker = Tree.Make(ui, "DeckPos");
            picker.SetActive(false);
            var pos = picker.AddComponent<SelectDeckPos>();
            pos.sectorButtons = Enumerable.Range(0, 3).Select(i => Tree.Add<UIButton>(Tree.Make(picker, "sector" + i))).ToArray();
            pos.sectorSprites = pos.sectorButtons.Select(b => Tree.Add<UISprite>(b.gameObject)).ToArray();
            pos.posButtons = Enumerable.Range(0, 5).Select(i => Tree.Add<UIButton>(Tree.Make(picker, "pos" + i))).ToArray();
            Tree.Button(Tree.Make(picker, "Close"), pos, "CloseUI");

            // the character list: a card per character, made from the template (saved inactive)
            var list = Tree.Make(ui, "Characters").AddComponent<BattleCharacterListUI>();
            list.battleManager = manager;
            list.playerTeam = simulator.pt;
            list.enemyTeam = simulator.et;
            list.itemList = Tree.Make(list.gameObject, "Grid").AddComponent<UIGrid>();
            var card = Tree.Make(list.gameObject, "card");
            card.SetActive(false);
            var cardUI = card.AddComponent<BattleCharacterCardUI>();
            cardUI.playerTeamUI = simulator.pt;
            cardUI.enemyTeamUI = simulator.et;
            cardUI.heroIcon = Tree.Add<UITexture>(Tree.Make(card, "icon"));
            cardUI.heroIdLabel = Tree.Add<UILabel>(Tree.Make(card, "id"));
            cardUI.animationNameLabel = Tree.Add<UILabel>(Tree.Make(card, "animation"));
            cardUI.addToPlayerTeam = Tree.Add<UIButton>(Tree.Make(card, "player"));
            cardUI.addToEnemyTeam = Tree.Add<UIButton>(Tree.Make(card, "enemy"));
            cardUI.DeckPosSetter = pos;
            cardUI.unknownGO = Tree.Make(card, "unknown");
            list.baseItem = card;

            // the stage list (hidden until the enemy team's import opens it): an item per stage from the template, the
            // filters (all, main, daily, condition stages) and close
            var stages = Tree.Make(ui, "StageList");
            stages.SetActive(false);
            var stageList = stages.AddComponent<BattleStageListUI>();
            stageList.itemView = stages.AddComponent<UIScrollView>();
            stageList.itemGrid = Tree.Make(stages, "Grid").AddComponent<UIGrid>();
            var item = Tree.Make(stages, "item");
            item.SetActive(false);
            Tree.Add<UILabel>(Tree.Make(item, "Label"));
            Tree.Add<UIButton>(item);
            stageList.BaseItem = item;
            foreach (var b in new[] { "All:ViewAllStageList", "Main:ViewMainStageList", "Daily:ViewDailyStageList", "Condition:ViewCondStageList", "Close:CloseUI" })
                Tree.Button(Tree.Make(stages, b.Split(':')[0]), stageList, b.Split(':')[1]);
            simulator.stageList = stageList;

            new GameObject("BattleBot").AddComponent<BattleBot>();
        }

        // a team editor, inactive until the character list gives it the characters: tabs for five positions and three
        // sectors, the selected character's info (the levels typed in, then applied; remove) and its six equipment
        // toggles, clear
        static TeamUI Team(GameObject ui, string name, string prefKey)
        {
            var go = Tree.Make(ui, name);
            go.SetActive(false);
            var team = go.AddComponent<TeamUI>();
            team.selectionPrefKey = prefKey;
            team.characterTab = Enumerable.Range(0, 5).Select(i => Tree.Add<UIButton>(Tree.Make(go, "pos" + i))).ToArray();
            team.characterTabSprite = team.characterTab.Select(b => Tree.Add<UISprite>(b.gameObject)).ToArray();
            team.sectorTab = Enumerable.Range(0, 3).Select(i => Tree.Add<UIButton>(Tree.Make(go, "sector" + i))).ToArray();
            team.sectorTabSprite = team.sectorTab.Select(b => Tree.Add<UISprite>(b.gameObject)).ToArray();
            team.infoTab = Tree.Make(go, "info");
            foreach (string label in new[] { "characterName", "idLabel", "aniName", "level", "promote", "evol", "ultimateSkill", "autoSkill1", "autoSkill2", "autoSkill3" })
                Tree.Set(team, label, Tree.Add<UILabel>(Tree.Make(team.infoTab, label)));
            team.equipBtns = Enumerable.Range(0, 6).Select(i => Tree.Add<UIButton>(Tree.Make(team.infoTab, "equip" + i))).ToArray();
            team.equipTrues = Enumerable.Range(0, 6).Select(i => Tree.Make(team.infoTab, "equip" + i + "/empty")).ToArray();
            team.equipFlases = Enumerable.Range(0, 6).Select(i => Tree.Make(team.infoTab, "equip" + i + "/worn")).ToArray();
            Tree.Button(Tree.Make(team.infoTab, "Apply"), team, "ApplyPrefData");
            Tree.Button(Tree.Make(team.infoTab, "Remove"), team, "RemovePrefData");
            Tree.Button(Tree.Make(go, "Clear"), team, "RemoveAllData");
            return team;
        }

        // --bot CONFIG: the bot's editor window: the configuration (a BattleBotConfiguration; relative paths from the
        // repository) handed to the simulator scene's bot, then the bot started
        public static BattleBot StartBot(string file, string root)
        {
            var bot = UnityEngine.Object.FindObjectOfType<BattleBot>();
            var config = JsonMapper.ToObject<BattleBotConfiguration>(File.ReadAllText(file));
            config.PresetDirectoryPath = Path.Combine(root, config.PresetDirectoryPath ?? "");
            if (!string.IsNullOrEmpty(config.LogPath)) config.LogPath = Path.Combine(root, config.LogPath);
            bot.SetConfiguration(config);
            bot.StartBot();
            Console.WriteLine(string.Format("[host] bot started: {0} presets ({1}), {2} plays at speed {3}, log to {4} {5}",
                bot.presetDatas.Count, string.Join(", ", bot.presetDatas.Keys), config.PlayCount, config.GameSpeed, config.PushResultTo, config.LogPath));
            return bot;
        }

        // the stage-tile exporter: "Tiles" makes a tile per map cell from its base tile (a tap marks it), and
        // CellDataManager lists the main areas, their stages and reward stages, and exports or clears
        static void Tiles()
        {
            var data = new GameObject("CellDataManager");
            var cells = data.AddComponent<CellDataManager>();
            cells.StageListGrid = Tree.Make(data, "Areas").AddComponent<UIGrid>();
            cells.grid = Tree.Make(data, "Stages").AddComponent<UIGrid>();
            cells.rewardGrid = Tree.Make(data, "Rewards").AddComponent<UIGrid>();
            Tree.Make(data, "Templates").SetActive(false);     // the items' templates: copies go into the lists
            cells.AreaListItem = Item(data, "Templates/area", cells, "SetStage");
            cells.StageID = Item(data, "Templates/stage", cells, "SetStageID");
            cells.rewardStageObj = Item(data, "Templates/reward", cells, "SetRewardStageID");
            Tree.Button(Tree.Make(data, "Export"), cells, "ExportJson");
            Tree.Button(Tree.Make(data, "Clear"), cells, "Clear");

            var tiles = new GameObject("Tiles");
            var generator = tiles.AddComponent<TileGenerator>();
            Tree.Set(generator, "parent", tiles.transform);
            Tree.Set(generator, "CellSize", new Vector2(100f, 100f));
            var tile = Tree.Make(tiles, "BaseTile");
            var baseTile = tile.AddComponent<BaseTile>();
            baseTile.TileSprite = Tree.Add<UISprite>(tile);
            baseTile.LineObj = Tree.Make(tile, "line");
            baseTile.LineObj.SetActive(false);
            baseTile.LineTexture = Tree.Add<UISprite>(baseTile.LineObj);
            Tree.Add<UILabel>(Tree.Make(tile, "Label"));
            var click = new EventDelegate(cells, "ClickTile");
            click.parameters[0] = new EventDelegate.Parameter(tile, null);
            Tree.Add<UIButton>(tile).onClick.Add(click);
            Tree.Set(generator, "baseTile", tile);
        }

        // a list item: its label, and a tap that hands the item itself to the manager
        static GameObject Item(GameObject parent, string path, MonoBehaviour target, string method)
        {
            var go = Tree.Make(parent, path);
            Tree.Add<UILabel>(Tree.Make(go, "Label"));
            var click = new EventDelegate(target, method);
            click.parameters[0] = new EventDelegate.Parameter(go, null);
            Tree.Add<UIButton>(go).onClick.Add(click);
            return go;
        }
    }
}
