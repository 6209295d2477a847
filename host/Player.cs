// The player: after each frame, taps what a player would tap on the way to home (the download OK button, the two
// terms pages, "touch to start" after login) and types a nickname when home asks for one. A tap is UICamera.Click.
using System;
using System.Collections.Generic;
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
            if (nickname != null && !nicknameTyped)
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
    }
}
