// The scenes, as the engine stand-in is told them: in Unity each is a scene file; here each is the few objects and
// components the scripts find (serialized references that the scripts read, paths given to GameObject.Find, tags).
// Everything else a scene would hold is art and stays out; the engine fills the rest of the serialized fields with
// blank placeholders.
using System;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        public const string First = "logo";

        public static void Register()
        {
            Scene(First, Logo);
            Scene("download", Download);
            Scene("StartGame", () => new GameObject("LoginMode").AddComponent<LoginMode>());
            Scene("opening", Opening);
            Scene("openning_guillotine", () => Tree.Add<UILabel>(Tree.Make(null, "Opening_BG/Opening_Panel/touchLabel")));
            Scene("home", Home);
            RegisterTools();
        }

        static void Scene(string name, Action build)
        {
            EngineHost.RegisterScene(name, () =>
            {
                Console.WriteLine(string.Format("[host] scene '{0}' loaded{1} at {2:0.00} s", name,
                    Application.loadedLevelName == name ? "" : " (additive)", Time.realtimeSinceStartup));
                build();
            });
        }

        // the first scene: the logo and the singletons placed once for the whole run (DontDestroyOnLoad)
        static void Logo()
        {
            var logo = new GameObject("OriginLogo").AddComponent<OriginLogo>();
            Tree.Set(logo, "Textures", new[] { Tree.Add<UITexture>(Tree.Make(logo.gameObject, "Logo")) });

            var popups = new GameObject("PopupGenerator");
            var camera = Tree.Make(popups, "Camera");
            Tree.Add<UICamera>(camera);
            var generator = popups.AddComponent<PopupGenerator>();
            generator._camera = Tree.Add<Camera>(camera);
            generator._anchorCenter = Tree.Add<UIAnchor>(Tree.Make(camera, "Center"));

            new GameObject("IABManager").AddComponent<IABManager>();
            new GameObject("BattlePool").AddComponent<BattlePool>().BulletPrefab = EngineHost.FindPrefab("BattleBullet").GetComponent<BattleBullet>();
            new GameObject("RenderOrderManager").AddComponent<RenderOrderManager>();
            new GameObject("OperatingNotice").AddComponent<OperatingNotice>();
            new GameObject("OptionController").AddComponent<OptionController>();
            new GameObject("BGMLoader").AddComponent<BGMLoader>();
            new GameObject("TapjoyManager").AddComponent<TapjoyManager>();
            new GameObject("HelpshiftManager").AddComponent<HelpshiftManager>();
            new GameObject("ToastAnalyticsManager").AddComponent<ToastAnalyticsManager>();
            new GameObject("ToastLogNCrashManager").AddComponent<ToastLogNCrashManager>();
            new GameObject("ShowNotice").AddComponent<ShowNotice>();
            new GameObject("FPSDisplay").AddComponent<FPSDisplay>();
        }

        // additive over the logo when the asset version changed: the check and download screen
        static void Download()
        {
            var proc = Tree.Make(null, "UI Root/DownloadingProcUI");
            var bar = proc.AddComponent<ProgressBarUI>();
            bar.labelUI = Tree.Add<UILabel>(Tree.Make(proc, "Texture/ProgressLabel"));
            bar.ProgressBar = Tree.Add<UIProgressBar>(Tree.Make(proc, "ProgressBar"));
            bar.PercentLabel = Tree.Add<UILabel>(Tree.Make(proc, "ProgressBar/PercentLabel"));
            var cinema = Tree.Make(proc, "Cinema");
            cinema.SetActive(false);
            bar.cinema = cinema.AddComponent<DownloadSceneCinema>();
            bar.cinema.animators = new[] { Tree.Add<Animator>(Tree.Make(cinema, "Page1")) };
            Tree.Add<UILabel>(Tree.Make(proc, "Popup/Label"));
            Tree.Add<UIButton>(Tree.Make(proc, "Popup/Btn/Sprite"));
            proc.AddComponent<DownloadAssets>();
            new GameObject("AssetDownloaderController").AddComponent<AssetDownloaderController>().uiObject = bar;
        }

        // the title: Opening and the terms popup (two pages, each closed by its button)
        static void Opening()
        {
            var root = Tree.Make(null, "UI Root");
            var terms = Tree.Make(root, "TermPopup");
            var popup = terms.AddComponent<termPopup>();
            popup.personalInfoTermGo = Tree.Make(terms, "PersonalInfo");
            popup.userTermGo = Tree.Make(terms, "UserTerm");
            popup.personalInfoLabel = Tree.Add<UILabel>(Tree.Make(popup.personalInfoTermGo, "Label"));
            popup.userTermLabel = Tree.Add<UILabel>(Tree.Make(popup.userTermGo, "Label"));
            popup.BackPanel = Tree.Make(terms, "BackPanel");
            Tree.Button(Tree.Make(popup.personalInfoTermGo, "Btn"), popup, "ClosePersonalInfo");
            Tree.Button(Tree.Make(popup.userTermGo, "Btn"), popup, "CloseUser");

            var opening = Tree.Make(root, "Opening").AddComponent<Opening>();
            opening.termPopupScript = popup;
            opening.Revision = Tree.Add<UILabel>(Tree.Make(opening.gameObject, "Revision"));
            popup.Opening = opening;
        }

        // home: the UI root with its containers, the world root, the view flow, the tutorial and the chat socket
        static void Home()
        {
            var uiRoot = new GameObject("UIRoot");
            var ngui = Tree.Make(uiRoot, "NGUI UI Root");
            var camera = Tree.Make(ngui, "Camera");
            camera.tag = "MainCamera";
            Tree.Add<Camera>(camera);
            Tree.Add<UICamera>(camera);
            var ui = Tree.Make(camera, "UI");
            var world = Tree.Make(uiRoot, "World Root");

            // the view flow sits under the NGUI root (the brick list reads the UIRoot above it)
            Tree.Add<UIRoot>(ngui);
            var flow = Tree.Make(ngui, "NewUIFlow");
            flow.tag = "UIFlow";
            flow.SetActive(false);
            Tree.None(flow.AddComponent<UIFlow>(), "topUI");

            var container = uiRoot.AddComponent<RootContainer>();
            Tree.Set(container, "UIRoot", ngui);

            var views = Tree.Make(ui, "ViewContainer");
            views.AddComponent<ViewContainer>();
            var popups = Tree.Make(ui, "PopupContainer");
            popups.AddComponent<PopupContainer>();
            var tops = Tree.Make(ui, "TopViewContainer");
            tops.AddComponent<TopViewContainer>();
            Prefabs.PlaceGuildStart(ui);

            var tutorial = new GameObject("TutorialManager");
            var tutorialCamera = Tree.Make(tutorial, "TutorialCamera");
            tutorialCamera.SetActive(false);
            var manager = tutorial.AddComponent<TutorialManager>();
            manager.TutorialCamera = Tree.Add<Camera>(tutorialCamera);
            manager.UICamera = camera.GetComponent<Camera>();

            // the chat socket, at the chat address boracay handed out (the scene's own would be the live server's); the
            // chat's handlers go on it before it connects (its Start), so the server's require_auth is answered with
            // check_session before the player's first line
            new GameObject("SocketIO").AddComponent<SocketIO.SocketIOComponent>().url = NetworkManager.GetInstance.ChatServerUrl;
            _ = ChattingNetwork.GetInstance;

            var load = new GameObject("HomeUILoadManager").AddComponent<HomeUILoadManager>();
            load.UIRoot = ui.transform;
            load.ViewRoot = views.transform;
            load.PopupRoot = popups.transform;
            load.WorldRoot = world.transform;
            load.uiFlow = flow;
        }
    }
}
