// The player: after each frame, taps what a player would tap on the way to home (the download OK button, the two
// terms pages, "touch to start" after login) and types a nickname when home asks for one, unless the play file's first
// action is on the nickname popup. A tap is UICamera.Click. From home on, it carries out the actions of a play file (tap,
// type, hold, wait, show), each once its object is on screen and the game is idle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TELRIVIO;
using UnityEngine;

namespace Host
{
    public class Player
    {
        public const string Nickname = "Tester";

        readonly HashSet<string> tapped = new HashSet<string>();
        float nextTap;
        bool boracayShown, loginShown, nicknameTyped;

        public void Act()
        {
            if (!boracayShown && !string.IsNullOrEmpty(Boracay.GetInstance.HostAddress))
            {
                boracayShown = true;
                Console.WriteLine(string.Format("[host] boracay read: asset host {0}, game server {1}, chat {2}, level {3}, asset version {4}",
                    Boracay.GetInstance.HostAddress, NetworkManager.GetInstance.ServerUrl, NetworkManager.GetInstance.ChatServerUrl,
                    Boracay.GetInstance.Level, Boracay.GetInstance.AssetVersion));
            }
            if (!loginShown && PlayerContext.HasInstance && PlayerContext.GetInstance.AID > 0)
            {
                loginShown = true;
                Console.WriteLine("[host] logged in: " + Summary());
            }
            if (started) { PlayStep(); return; }
            PlayStep();
            if (Time.realtimeSinceStartup < nextTap) return;

            var ok = GameObject.Find("UI Root/DownloadingProcUI/Popup/Btn/Sprite");
            if (ok != null && ok.GetComponent<UIButton>().onClick.Count > 0 && Tap(ok)) return;
            if (TapOnce("UI Root/TermPopup/PersonalInfo/Btn") || TapOnce("UI Root/TermPopup/UserTerm/Btn")) return;

            var label = GameObject.Find("Opening_BG/Opening_Panel/touchLabel");
            if (label != null && loginShown && label.GetComponent<UILabel>().text == Locale.GetInstance.GetValue("Start_Touch_PressToStart"))
            {
                Tap(GameObject.Find("Opening_BG"));
                return;
            }

            var nickname = GameObject.Find("UIRoot/NGUI UI Root/Camera/UI/nickname(Clone)/Label");
            if (nickname != null && !nicknameTyped && !playNames)
            {
                nicknameTyped = true;
                Console.WriteLine("[host] types the nickname " + Nickname);
                var input = nickname.GetComponent<UIInput>();
                input.value = Nickname;
                input.Submit();
                nextTap = Time.realtimeSinceStartup + 1f;
            }
        }

        // each page of the terms is closed by its button once (it slides away, still there)
        bool TapOnce(string path)
        {
            if (tapped.Contains(path)) return false;
            var go = GameObject.Find(path);
            if (go == null) return false;
            tapped.Add(path);
            return Tap(go);
        }

        bool Tap(GameObject go)
        {
            if (go == null) return false;
            Console.WriteLine("[host] tap " + Path(go.transform));
            UICamera.Click(go);
            // a second apart, as a hand would
            nextTap = Time.realtimeSinceStartup + 1f;
            return true;
        }

        static string Path(Transform t) { return t.parent == null ? t.name : Path(t.parent) + "/" + t.name; }

        public static string Summary()
        {
            var player = PlayerContext.GetInstance;
            return string.Format("aid {0}, nickname '{1}', level {2}, gold {3}, carat {4}, stamina {5}, heroes {6}",
                player.AID, player.UserName, player.Level, player.Gold, player.Carat, player.Stamina,
                HeroManager.GetInstance.acquiredHeroes.Count);
        }

        public void PrintSummary()
        {
            if (!PlayerContext.HasInstance) return;
            Console.WriteLine("[host] player: " + Summary());
            if (Application.loadedLevelName != "home") return;
            // what home shows from the shipped tables: the hero list (names from the locale), the world map's stages
            var heroes = HeroManager.GetInstance;
            Console.WriteLine("[host] hero list: owned " + Names(heroes.acquiredHeroes) + "; to summon " + Names(heroes.availableHeroes)
                + "; locked " + Names(heroes.unacquiredHeroes));
            var map = UnityEngine.Object.FindObjectOfType<WorldmapStage>();
            if (map != null)
                Console.WriteLine("[host] world map stages: " + string.Join(", ", Array.ConvertAll(map.getStages(), go => go.name))
                    + "; the furthest open: " + map.LastStageObjName);
        }

        static string Names(List<CommonHeroInfo> list)
        {
            return list.Count == 0 ? "none" : string.Join(", ", list.ConvertAll(h => string.Format("{0} ({1}, grade {2}, level {3})",
                Locale.GetInstance.GetValue(h.name), h.baseHeroInfo.heroId, h.baseHeroInfo.evolution, h.baseHeroInfo.level)));
        }

        // ---- the player's actions after the start (--play FILE) ----

        readonly Queue<string> actions = new Queue<string>();
        string acting;          // the action being carried out, or null
        float since, until;     // when it began waiting; when a hold or wait ends
        GameObject holding;
        bool playing, started, playNames;    // playNames: the play's first action is on the nickname popup, which it types

        // true once every action ran and 2 s more passed; Failed if an object never came
        public bool Done { get; private set; }
        public bool Failed { get; private set; }

        // the actions of a play file: one a line; blank lines and '#' comments skipped
        public void Play(IEnumerable<string> lines)
        {
            foreach (string line in lines)
                if (line.Trim().Length > 0 && !line.TrimStart().StartsWith("#")) actions.Enqueue(line.Trim());
            playing = true;
            playNames = actions.Count > 0 && actions.Peek().Contains("nickname(Clone)");
        }

        // no request in flight, no reply waiting for the main thread, no view flow changing
        public static bool Idle()
        {
            var block = (List<string>)typeof(NetworkManager).GetField("ProtocolBlock", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(NetworkManager.GetInstance);
            lock (block) if (block.Count > 0) return false;
            return EngineHost.MainThreadQueue.IsEmpty && (!UIFlow.HasInstance || !UIFlow.GetInstance.FlowChanging);
        }

        // the scene the actions start in: home, or the tool scene the run started with (--scene)
        public string Scene = "home";

        // home loaded and the start's own taps done (the nickname typed where home asked for one, unless the play types
        // it), or the tool scene loaded
        bool Started()
        {
            if (started) return true;
            // a second of game time with nothing going on, the nickname given or left to the play
            if (Application.loadedLevelName != Scene || !Idle() || Scene == "home" && (!PlayerContext.HasInstance
                || !playNames && (string.IsNullOrEmpty(PlayerContext.GetInstance.UserName) || GameObject.Find("nickname(Clone)/Label") != null)))
                since = Time.realtimeSinceStartup;
            else if (Time.realtimeSinceStartup - since >= 1f)
            {
                started = true;
                since = Time.realtimeSinceStartup;
                Console.WriteLine("[host] " + Scene + " is ready: playing " + actions.Count + " actions");
            }
            return started;
        }

        void PlayStep()
        {
            if (!playing || Done || !Started()) return;
            float now = Time.realtimeSinceStartup;
            if (acting == null)
            {
                if (actions.Count == 0)
                {
                    if (until == 0) until = now + 2f;
                    if (now >= until) Done = true;
                    return;
                }
                acting = actions.Dequeue();
                since = now;
                until = -1;
            }
            string[] words = acting.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            string verb = words[0], path = words.Length > 1 ? words[1] : "";
            if (verb == "wait")
            {
                if (until < 0) { until = now + Seconds(path); Console.WriteLine("[host] wait " + path + " s"); }
                if (now >= until) Next();
                return;
            }
            if (holding != null)
            {
                if (now < until) return;
                UICamera.Press(holding, false);
                Console.WriteLine("[host] release " + path);
                Next();
                return;
            }
            var go = Find(path);
            if (go == null || !Idle())
            {
                if (now - since < 30f) return;
                Console.WriteLine("[host] not on screen: " + path);
                Failed = Done = true;
                return;
            }
            switch (verb)
            {
                case "tap":
                    Console.WriteLine("[host] tap " + path);
                    UICamera.Click(Cover.Front(go));
                    break;
                case "type":
                    string text = words.Length > 2 ? words[2] : "";
                    Console.WriteLine("[host] type '" + text + "' into " + path);
                    var input = go.GetComponent<UIInput>();
                    if (input != null) { input.value = text; input.Submit(); }
                    else go.GetComponent<UILabel>().text = text;
                    break;
                case "hold":
                    Console.WriteLine("[host] hold " + path + " for " + words[2] + " s");
                    holding = Cover.Front(go);
                    UICamera.Press(holding, true);
                    until = now + Seconds(words[2]);
                    return;
                case "show":
                    Console.WriteLine("[host] show " + path);
                    Show(go.transform, "");
                    break;
                default:
                    Console.WriteLine("[host] unknown action: " + acting);
                    Failed = Done = true;
                    return;
            }
            Next();
        }

        // a path as GameObject.Find takes it, where a name may end in [N]: the Nth (from 1) of the active children of
        // one parent that bear that name
        static GameObject Find(string path)
        {
            if (path.IndexOf('[') < 0) return GameObject.Find(path);
            var names = path.TrimStart('/').Split('/');
            foreach (var first in UnityEngine.Object.FindObjectsOfType<Transform>())
            {
                var t = Is(first, names[0]) ? first : null;
                for (int i = 1; t != null && i < names.Length; i++)
                {
                    Transform next = null;
                    for (int c = 0; c < t.childCount && next == null; c++) if (Is(t.GetChild(c), names[i])) next = t.GetChild(c);
                    t = next;
                }
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        static bool Is(Transform t, string name)
        {
            int at = name.LastIndexOf('[');
            if (at < 0 || !name.EndsWith("]")) return t.name == name;
            return t.name == name.Substring(0, at) && Index(t) == int.Parse(name.Substring(at + 1, name.Length - at - 2));
        }

        // 1 + the active siblings before it that bear its name
        static int Index(Transform t)
        {
            if (t.parent == null) return 1;
            int n = 1;
            for (int i = 0; i < t.parent.childCount && t.parent.GetChild(i) != t; i++)
                if (t.parent.GetChild(i).name == t.name && t.parent.GetChild(i).gameObject.activeSelf) n++;
            return n;
        }

        void Next()
        {
            acting = null;
            holding = null;
            until = 0;
        }

        static float Seconds(string s) { return float.Parse(s, System.Globalization.CultureInfo.InvariantCulture); }

        // one [screen] line for each active object below that carries a label or that a tap reaches
        static void Show(Transform t, string below)
        {
            if (!t.gameObject.activeInHierarchy) return;
            var label = t.GetComponent<UILabel>();
            bool button = Tappable(t.gameObject);
            if (label != null || button)
                Console.WriteLine("[screen] " + (below == "" ? "." : below) + (button ? " [button]" : "") + (label != null ? ": " + label.text : ""));
            for (int i = 0; i < t.childCount; i++)
            {
                var child = t.GetChild(i);
                // a name that repeats among the active children takes its index, as a path gives it
                string name = child.name;
                for (int j = 0; j < t.childCount; j++)
                    if (j != i && t.GetChild(j).name == name && t.GetChild(j).gameObject.activeSelf) { name += "[" + Index(child) + "]"; break; }
                Show(child, below == "" ? name : below + "/" + name);
            }
        }

        // a button with something to call, or a game script that takes the tap's OnClick/OnPress message itself
        static bool Tappable(GameObject go)
        {
            var button = go.GetComponent<UIButton>();
            if (button != null && button.onClick.Count > 0) return true;
            foreach (var c in go.GetComponents<MonoBehaviour>())
                if (c != null && c.GetType().Assembly == typeof(HomeTopUI).Assembly
                    && c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Any(m => m.Name == "OnClick" || m.Name == "OnPress"))
                    return true;
            return false;
        }
    }
}
