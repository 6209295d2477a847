// The battle's sceneries (bundles BG/<name>, one for each BattleBackground.BGAssets name shipped): each a BGscroll with
// one back and one mid strip and its two edge checkers. BattleBackground keeps the scenery between battles of one
// battle root and, for the same scenery again, re-lays it through its BGscroll (the simulator's second battle).
using System;
using System.IO;
using UnityEngine;

namespace Host
{
    public static partial class BattlePrefabs
    {
        static void Backgrounds()
        {
            foreach (string file in Directory.GetFiles(Bundles("BG"), "*.telrivio"))
            {
                string name = Path.GetFileNameWithoutExtension(file);
                if (Enum.IsDefined(typeof(BattleBackground.BGAssets), name)) Prefab(name, () => Background(name));
            }
        }

        static GameObject Background(string name)
        {
            var go = new GameObject(name);
            var scroll = go.AddComponent<BGscroll>();
            scroll.backRenderer = new System.Collections.Generic.List<SpriteRenderer> { Tree.Add<SpriteRenderer>(Tree.Make(go, "back0")) };
            scroll.midRenderer = new System.Collections.Generic.List<SpriteRenderer> { Tree.Add<SpriteRenderer>(Tree.Make(go, "mid0")) };
            scroll.RightChecker = Tree.Make(go, "RightChecker");
            scroll.LeftChecker = Tree.Make(go, "LeftChecker");
            Tree.None(scroll, "LightObj");
            return go;
        }
    }
}
