// The battle's prefabs, as the engine stand-in is told them: battle_root (the battle's managers and, for the normal,
// arena, invasion and cinema battles, a state machine and a screen; RootContainer builds it into home), the deck screen
// that starts a battle, the dialogue window, the fighter and bullet prefabs, one BattleData prefab a fighter (its four
// scripts from Data/Battle/<id>/, as the editor packs them into bundle Battle/<id>), one model an animation bundle (the
// key bone animation and the Root/Center/Top bones), one inert effect an effect bundle and one scenery a background
// bundle. Art stays out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Host
{
    public static partial class BattlePrefabs
    {
        public static void Register()
        {
            Prefab("battle_root", BattleRoot);
            Prefab("deck_setting", DeckSetting);
            Prefab("dialogue", Dialogue);
            Prefab("BattleCharacter", Character);
            Prefab("BattleBullet", Bullet);
            foreach (string dir in Directory.GetDirectories(Path.GetDirectoryName(AssetBundleManager.GetDataLoadPath("Battle/BattleParams"))))
            {
                string id = Path.GetFileName(dir);
                Prefab(id, () => Data(id));
            }
            foreach (string name in Enum.GetNames(typeof(BattleBackground.BGAssets)))
                if (File.Exists(Path.Combine(Bundles("BG"), name + ".telrivio"))) Prefab("bg_" + name, Background);
            foreach (string file in Directory.GetFiles(Bundles("Characters/Animation"), "*.telrivio"))
            {
                string name = Path.GetFileNameWithoutExtension(file);
                Prefab(name, () => Model(name));
            }
            foreach (string file in Directory.GetFiles(Bundles("Characters/MeshEffect"), "*.telrivio")
                .Concat(Directory.GetFiles(Bundles("Characters/Fx"), "*.telrivio", SearchOption.AllDirectories)))
            {
                string name = Path.GetFileNameWithoutExtension(file);
                Prefab(name, () => Effect(name));
            }
        }

        static void Prefab(string name, Func<GameObject> make) { EngineHost.RegisterPrefab(name, make); }

        // the folder of a bundle category
        static string Bundles(string category) { return Path.GetDirectoryName(AssetBundleManager.GetAssetBundleLoadPath(category + "/_")); }

        static TextAsset Text(string name)
        {
            var text = new TextAsset(File.ReadAllText(AssetBundleManager.GetDataLoadPath(name)));
            text.name = Path.GetFileName(name);
            return text;
        }

        static GameObject Data(string id)
        {
            var go = new GameObject(id);
            var data = go.AddComponent<BattleData>();
            data.InfoScript = Text("Battle/" + id + "/Info");
            data.SkillScript = Text("Battle/" + id + "/Skill");
            data.ArtScript = Text("Battle/" + id + "/Art");
            data.DesignScript = Text("Battle/" + id + "/Design");
            return go;
        }

        // a battle's scenery (bundle BG/<name>, holding bg_<name>): its scroll script with a back and a middle layer
        static GameObject Background()
        {
            var go = new GameObject("background");
            var scroll = go.AddComponent<BGscroll>();
            scroll.backRenderer = new List<SpriteRenderer> { Tree.Make(go, "back").AddComponent<SpriteRenderer>() };
            scroll.midRenderer = new List<SpriteRenderer> { Tree.Make(go, "middle").AddComponent<SpriteRenderer>() };
            scroll.TfrontRenderer = new List<SpriteRenderer>();
            scroll.BfrontRenderer = new List<SpriteRenderer>();
            scroll.RightChecker = Tree.Make(go, "right");
            scroll.LeftChecker = Tree.Make(go, "left");
            Tree.None(scroll, "LightObj");
            return go;
        }

        // a fighter's model: the bone animation on "key" (clips come by name), the bones the battle finds
        static GameObject Model(string name)
        {
            var go = new GameObject(name);
            var key = Tree.Make(go, "key");
            key.AddComponent<SmoothMoves.BoneAnimation>();
            key.AddComponent<SkinnedMeshRenderer>();
            var root = Tree.Make(key, "Root");
            Tree.Make(root, "Center").transform.localPosition = new Vector3(0f, 100f, 0f);
            Tree.Make(root, "Top").transform.localPosition = new Vector3(0f, 200f, 0f);
            return go;
        }

        // an effect: no animation and no particles, so it ends (back to its pool) a frame after it plays
        static GameObject Effect(string name)
        {
            var go = new GameObject(name);
            Tree.None(go.AddComponent<CharacterFxInst>(), "Ani");
            return go;
        }

        // a fighter: the state machine and visual on one object, whose rigidbody owns the model's hit box
        static GameObject Character()
        {
            var go = new GameObject("BattleCharacter");
            var body = go.AddComponent<Rigidbody>();
            body.isKinematic = true;
            body.useGravity = false;
            var bc = go.AddComponent<BattleCharacter>();
            var sm = go.AddComponent<BattleCharacterSM>();
            var cv = go.AddComponent<BattleCharacterVisual>();
            bc.sm = sm;
            bc.cv = cv;
            sm.bc = bc;
            foreach (string field in new[] { "HitBox", "Top", "Center", "Root" }) Tree.None(bc, field);
            Tree.None(sm, "Bound");
            foreach (string field in new[] { "Ani", "Fx", "VisualObj", "SMR" }) Tree.None(cv, field);
            return go;
        }

        // a bullet: its parts, and a trigger box that its collider part switches on
        static GameObject Bullet()
        {
            var go = new GameObject("BattleBullet");
            go.tag = "BattleBullet";
            var body = go.AddComponent<Rigidbody>();
            body.isKinematic = true;
            body.useGravity = false;
            var box = go.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.enabled = false;
            go.AddComponent<BattleBulletLife>();
            go.AddComponent<BattleBulletCreate>();
            go.AddComponent<BattleBulletCollider>();
            Tree.None(go.AddComponent<BattleBulletHit>(), "Bullet");
            go.AddComponent<BattleBulletMove>();
            go.AddComponent<BattleBullet>();
            return go;
        }

        static GameObject BattleRoot()
        {
            var go = new GameObject("battle_root");
            var cameraObject = Tree.Make(go, "BattleCamera");
            cameraObject.tag = "MainCamera";
            var camera = cameraObject.AddComponent<Camera>();
            camera.orthographic = true;
            camera.orthographicSize = 360f;
            var character = EngineHost.FindPrefab("BattleCharacter").GetComponent<BattleCharacter>();

            var manager = go.AddComponent<BattleManager>();
            Tree.Set(manager, "CharacterPrefab", character);
            Tree.Set(manager, "BattleParamsJson", Text("Battle/BattleParams"));
            manager.battleCamera = camera;
            Tree.None(manager, "PlayerTeam");
            Tree.None(manager, "EnemyTeam");

            go.AddComponent<BattleTimeScaleManager>();
            var queries = go.AddComponent<BattleTargetQueryDB>();
            queries.DBScript = Text("Battle/BattleTargetQueryDB");
            queries.BattleCamera = camera;
            go.AddComponent<BattleBackground>().bgRoot = Tree.Make(go, "Background").transform;
            var cameras = go.AddComponent<CameraContainer>();
            cameras.mainCamera = camera;
            // the last kill's slow motion: from 0.3 of the game speed back to all of it in a second
            cameras.dyingTimeCurve = AnimationCurve.Linear(0f, 0.3f, 1f, 1f);
            go.AddComponent<BlackoutManager>();
            go.AddComponent<BattleUIManager>();
            var fonts = go.AddComponent<FontPool>();
            foreach (string font in new[] { "DamageLabel", "CriticalLabel", "ShieldLabel", "HealLabel", "BuffLabel", "RivalLabel" })
                Tree.Set(fonts, font, Font(go, font));

            var normal = Tree.Make(go, "NormalBattle").AddComponent<NormalBattleStateMachine>();
            Tree.Set(normal, "CharacterPrefab", character);
            var screen = Tree.Make(go, "NormalBattleUI");
            screen.SetActive(false);
            var ui = screen.AddComponent<NormalBattleUI>();
            Tree.Set(ui, "castSkillUIs", Prefabs.Row<Transform>(screen, "SkillCast", 10).Select(t => SkillCast(t.gameObject)).ToArray());
            var loading = Tree.Make(screen, "Loading");
            loading.SetActive(false);
            Tree.Set(ui, "loading", loading.AddComponent<BattleLoading>());
            loading.GetComponent<BattleLoading>().images = new[] { new Texture2D(2, 2) };
            Tree.Set(ui, "damageBars", new List<DamageBarUI> { Tree.Make(screen, "DamageBars/bar").AddComponent<DamageBarUI>() });
            var phases = Tree.Make(screen, "Phase");
            var phaseObjects = new GameObject[5];
            for (int i = 0; i < phaseObjects.Length; i++) phaseObjects[i] = Tree.Make(phases, "phase" + i);
            Tree.Set(ui, "phaseObjects", phaseObjects);
            foreach (string box in new[] { "normalBox", "rareBox", "highLightNoramlBox", "highLightRareBox" })
            {
                var template = Tree.Make(screen, "Boxes/" + box);
                template.SetActive(false);
                template.AddComponent<RewardBox>();
                Tree.Set(ui, box, template);
            }
            Tree.Set(ui, "resultUI", Result(screen));
            Tree.Set(ui, "goldResultUI", GoldResult(screen));
            Tree.Set(ui, "scholarResultUI", ScholarResult(screen));
            Tree.Set(ui, "thumbnails", Thumbnails(screen));
            manager.NBSM = normal;
            manager.NBUI = ui;

            // the arena's and the invasion's pairs: their state machine, and their screen with its result window
            manager.ABSM = Tree.Make(go, "ArenaBattle").AddComponent<ArenaBattleStateMachine>();
            Tree.Set(manager.ABSM, "CharacterPrefab", character);
            manager.ABUI = Screen<ArenaBattleUI, ArenaBattleResult>(go, "ArenaBattleUI");
            manager.IBSM = Tree.Make(go, "InvasionBattle").AddComponent<InvasionBattleStateMachine>();
            Tree.Set(manager.IBSM, "CharacterPrefab", character);
            manager.IBUI = Screen<InvasionBattleUI, InvasionBattleResult>(go, "InvasionBattleUI");
            var invasion = manager.IBUI.transform.Find("Result").GetComponent<InvasionBattleResult>();
            Rewards(invasion, Figures(invasion, "accountLevel", "accountExp", "acquiredGold", "loseGold", "nextWindGold01", "nextWindGold02"));
            // the cinema's pair: its scripted state machine (CinematicInfo) and its screen
            manager.CBSM = Tree.Make(go, "CinemaBattle").AddComponent<CinemaBattleStateMachine>();
            Tree.Set(manager.CBSM, "CharacterPrefab", character);
            manager.CBUI = Cinema(go);
            return go;
        }

        // the dialogue window (bundle UI/dialogue, saved closed): one panel, and a tap on it turns the page
        static GameObject Dialogue()
        {
            var go = new GameObject("dialogue");
            go.SetActive(false);
            go.AddComponent<UIPanel>();
            var ui = go.AddComponent<DialogueUI>();
            Tree.Button(go, ui, "GoToNext");
            return go;
        }

        // the result window of a stage battle: stars, the account's gains, the deck's heroes with their exp, and the
        // rewards on its victory side, the hint on its fail side
        static NormalBattleResult Result(GameObject screen)
        {
            var resultWindow = Tree.Make(screen, "Result");
            resultWindow.SetActive(false);
            var result = resultWindow.AddComponent<NormalBattleResult>();
            var victory = Figures(result, "accountLevel", "accountExp", "acquiredGold", "Helpmessage");
            Rewards(result, victory);
            Tree.Set(result, "heroes", Prefabs.Row<Transform>(victory, "hero", 5).Select(t => t.gameObject).ToArray());
            Tree.Set(result, "heroIconBox", Prefabs.Row<HeroIconBox>(victory, "heroIcon", 5));
            Tree.Set(result, "heroExpLabels", Prefabs.Row<IncreaseNumber>(victory, "heroExp", 5));
            Tree.Set(result, "HeroExpProgresses", Prefabs.Row<ExpUpAni>(victory, "heroExpBar", 5));
            return result;
        }

        // a result window's two sides, of which the code shows one (victoryWin, failWin), and the named fields, each its
        // own object of the field's type: the loss's (the hint, the invasion's lost gold) under the fail side, the rest
        // under the victory side, which is returned
        static GameObject Figures(Component result, params string[] fields)
        {
            var victory = Tree.Make(result.gameObject, "victory");
            var fail = Tree.Make(result.gameObject, "fail");
            Tree.Set(result, "victoryWin", victory);
            Tree.Set(result, "failWin", fail);
            foreach (string name in fields)
            {
                var type = result.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).FieldType;
                bool lost = name == "Helpmessage" || name == "loseGold" || name.StartsWith("nextWindGold");
                var go = Tree.Make(lost ? fail : victory, name);
                Tree.Set(result, name, type == typeof(GameObject) ? (object)go : go.AddComponent(type));
            }
            return victory;
        }

        // a result window's three stars and its ten reward rows (icon, count, animation, the target item's mark)
        static void Rewards(Component result, GameObject window)
        {
            Tree.Set(result, "rewardStar", Prefabs.Row<Transform>(window, "star", 3).Select(t => t.gameObject).ToArray());
            Tree.Set(result, "rewards", Prefabs.Row<Transform>(window, "reward", 10).Select(t => t.gameObject).ToArray());
            Tree.Set(result, "rewadsIcon", Prefabs.Row<UITexture>(window, "rewardIcon", 10));
            Tree.Set(result, "rewardsLables", Prefabs.Row<UILabel>(window, "rewardCount", 10));
            Tree.Set(result, "rewardsAni", Prefabs.Row<ScaleAnimation>(window, "rewardAni", 10));
            Tree.Set(result, "targetRewardNoties", Prefabs.Row<Transform>(window, "rewardTarget", 10).Select(t => t.gameObject).ToArray());
        }

        // a dungeon's result window, hidden until its battle ends: its figures (on the two sides), its three stars and
        // its effect panel
        static T DungeonResult<T>(GameObject screen, string name, params string[] figures) where T : Component
        {
            var window = Tree.Make(screen, name);
            window.SetActive(false);
            var result = window.AddComponent<T>();
            var victory = Figures(result, figures);
            Tree.Set(result, "rewardStar", Prefabs.Row<Transform>(victory, "star", 3).Select(t => t.gameObject).ToArray());
            var fx = Tree.Make(window, "fx");
            fx.AddComponent<UIPanel>();
            Tree.Set(result, "fxPanel", fx.AddComponent<FxPanel>());
            Tree.Set(result, "fxController", fx.AddComponent<UIFxController>());
            return result;
        }

        // the result window of a gold dungeon battle (301xx): stars, the lord's gold and its bonus
        static GoldBattleResult GoldResult(GameObject screen)
        {
            var result = DungeonResult<GoldBattleResult>(screen, "GoldResult", "Helpmessage", "leftGoldAmount", "rightGoldAmount",
                "totalGoldAmount", "leftGold", "rightGold", "leftGoldAni", "rightGoldAni", "smileLord", "angryLord", "bonusRequireCarat",
                "bonusBtn", "diableBonus");
            Tree.Set(result, "BonusAnis1", new RotateAnimation[0]);
            Tree.Set(result, "BonusAnis2", new MoveAnimation[0]);
            return result;
        }

        // the result window of the other dungeons' battles: stars, the account's gains and a row a reward
        static ScholarBattleResult ScholarResult(GameObject screen)
        {
            var result = DungeonResult<ScholarBattleResult>(screen, "ScholarResult", "accountLevel", "accountExp", "acquiredGold", "Helpmessage");
            var window = result.gameObject;
            var scroll = Tree.Add<UIScrollView>(Tree.Make(result.victoryWin, "rewards"));
            Tree.Add<UIPanel>(scroll.gameObject);
            Tree.Set(result, "scrollView", scroll);
            Tree.Set(result, "listGrid", Tree.Add<UIGrid>(Tree.Make(scroll.gameObject, "grid")));
            var row = Tree.Make(window, "row");
            row.SetActive(false);
            row.AddComponent<ScholarBattleResultBaseList>();
            Tree.Set(result, "baseList", row);
            return result;
        }

        // the deck's heroes on the battle screen, in formation order: a tap casts the hero's ultimate
        static CharacterInfoUI[] Thumbnails(GameObject screen)
        {
            var thumbnails = Prefabs.Row<CharacterInfoUI>(screen, "Heroes/hero", 5);
            foreach (var thumbnail in thumbnails)
            {
                var go = thumbnail.gameObject;
                go.SetActive(false);
                Tree.Set(thumbnail, "HeroIcon", Tree.Make(go, "icon").AddComponent<HeroIconBox>());
                Tree.Set(thumbnail, "HeroHp", Tree.Add<UIProgressBar>(Tree.Make(go, "hp")));
                Tree.Set(thumbnail, "UltimateGauge", Tree.Add<UIProgressBar>(Tree.Make(go, "ultimate")));
                Tree.Set(thumbnail, "UltimateOnGO", Tree.Make(go, "ready"));
                Tree.None(thumbnail, "bc");             // the battle hands each its fighter
            }
            return thumbnails;
        }

        // the deck screen: a view saved inactive (the view flow shows it), its five slots and the scroll of the
        // heroes that may join (each a card the scroll makes from the template)
        public static GameObject DeckSetting()
        {
            var go = new GameObject("deck_setting");
            go.SetActive(false);
            Prefabs.View(go, UIView.ViewType.BaseView).baseViewName = UIView.BaseViewName.deck_setting;
            var deck = go.AddComponent<DeckSettingUI>();
            for (int i = 0; i < deck.members.Length; i++)
            {
                deck.membersBG[i] = Tree.Make(go, "Members/bg" + i);
                deck.members[i] = Tree.Make(go, "Members/member" + i).AddComponent<DeckMember>();
            }
            var view = Tree.Make(go, "Scroll");
            view.AddComponent<UIPanel>();
            var grid = Tree.Make(view, "Grid").AddComponent<UIGrid>();
            grid.cellWidth = grid.cellHeight = 100f;
            var heroes = view.AddComponent<DecksettingHeros>();
            var scroll = view.AddComponent<CustomScrollView>();
            scroll.uiScrollView = heroes.scrollview = view.AddComponent<UIScrollView>();
            scroll.uiGrid = grid;
            scroll.baseCustomScrollItem = heroes;
            scroll.fullCashedItem = true;
            scroll.autoDragArea = false;
            Tree.None(scroll, "uiScrollBar");
            heroes.customScrollView = scroll;
            var card = Tree.Make(go, "HeroCard");
            card.SetActive(false);
            card.AddComponent<UIDragScrollView>();
            Tree.Button(card, card.AddComponent<DecksettingHero>(), "onClick");
            Tree.Button(Tree.Make(go, "Start"), deck, "StartBattle");
            Tree.Set(heroes, "scrollItem", card);
            deck.scrollHeros = heroes;
            return go;
        }

        // a battle screen (hidden until its battle) with a damage bar to copy, ten skill names and its result window
        static TUI Screen<TUI, TResult>(GameObject root, string name) where TUI : BattleUIInterface where TResult : Component
        {
            var screen = Tree.Make(root, name);
            screen.SetActive(false);
            var ui = screen.AddComponent<TUI>();
            Tree.Set(ui, "damageBars", new List<DamageBarUI> { Tree.Make(screen, "DamageBars/bar").AddComponent<DamageBarUI>() });
            Tree.Set(ui, "castSkillUIs", Prefabs.Row<Transform>(screen, "SkillCast", 10).Select(t => SkillCast(t.gameObject)).ToArray());
            var window = Tree.Make(screen, "Result");
            window.SetActive(false);
            Tree.Set(ui, "resultUI", window.AddComponent<TResult>());
            return ui;
        }

        // the cinema's screen (hidden until its battle): the loading picture, the wave bar (nodes and the lines
        // between them, each row on its grid), a damage bar to copy, ten skill names and the normal result window
        static CinemaBattleUI Cinema(GameObject root)
        {
            var screen = Tree.Make(root, "CinemaBattleUI");
            screen.SetActive(false);
            var ui = screen.AddComponent<CinemaBattleUI>();
            var loading = Tree.Make(screen, "Loading");
            loading.SetActive(false);
            Tree.Set(ui, "loading", loading.AddComponent<BattleLoading>());
            loading.GetComponent<BattleLoading>().images = new[] { new Texture2D(2, 2) };
            var phases = Tree.Make(screen, "Phase");
            Tree.Set(ui, "phaseGrid", Tree.Add<UIGrid>(phases));
            Tree.Set(ui, "phaseObjects", Prefabs.Row<Transform>(phases, "phase", 5).Select(t => t.gameObject).ToArray());
            var lines = Tree.Make(screen, "PhaseLine");
            Tree.Set(ui, "phaseLineGrid", Tree.Add<UIGrid>(lines));
            Tree.Set(ui, "phaseLines", Prefabs.Row<Transform>(lines, "line", 4).Select(t => t.gameObject).ToArray());
            Tree.Set(ui, "damageBars", new List<DamageBarUI> { Tree.Make(screen, "DamageBars/bar").AddComponent<DamageBarUI>() });
            Tree.Set(ui, "castSkillUIs", Prefabs.Row<Transform>(screen, "SkillCast", 10).Select(t => SkillCast(t.gameObject)).ToArray());
            Tree.Set(ui, "resultUI", Result(screen));
            Tree.Set(ui, "thumbnails", Thumbnails(screen));
            return ui;
        }

        // the name of a cast skill shown over its caster: hidden until a cast
        static GameObject SkillCast(GameObject go)
        {
            go.SetActive(false);
            Tree.Add<UILabel>(Tree.Make(go, "Label"));
            Tree.Add<UISprite>(Tree.Make(go, "Sprite"));
            return go;
        }

        // a floating number: its label and sprite, moved, scaled and faded
        static GameObject Font(GameObject root, string name)
        {
            var font = Tree.Make(root, "Fonts/" + name);
            font.SetActive(false);
            Tree.Add<UILabel>(Tree.Make(font, "Label"));
            Tree.Add<UISprite>(Tree.Make(font, "Sprite"));
            font.AddComponent<MoveAnimation>();
            font.AddComponent<ScaleAnimation>();
            font.AddComponent<AlphaAnimation>();
            return font;
        }
    }
}
