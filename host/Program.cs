// The start: a console program that plays the Unity engine's part for the game's scripts. It starts the game-server
// stand-in (or takes --server URL), points NetworkManager at it, tells the engine stand-in what each scene and prefab
// holds (Scenes.cs, Prefabs.cs), loads the first scene and runs frames, tapping where a player would (Player.cs).
// With --play FILE the player's actions from home on come from that file, and the run ends after them. --scene NAME
// starts in a developer tool's scene instead of the logo (simulator, tiles; the actions start there); --bot CONFIG
// starts the simulator's battle bot with that configuration, and the run ends when the bot does.
// Usage: Host [--server URL] [--root DIR] [--persistent DIR] [--frames N | --seconds S] [--realtime] [--play FILE]
//             [--scene simulator|tiles] [--bot CONFIG]
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using GameServerStandIn;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public const float FrameTime = 1f / 30f;

        public static int Main(string[] args)
        {
            string serverUrl = null, root = null, persistent = null, play = null, scene = null, botConfig = null;
            int frames = -1;
            float seconds = 150f;
            bool realtime = false;
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--server": serverUrl = value; i++; break;
                    case "--root": root = value; i++; break;
                    case "--persistent": persistent = value; i++; break;
                    case "--frames": frames = int.Parse(value); i++; break;
                    case "--seconds": seconds = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture); i++; break;
                    case "--realtime": realtime = true; break;
                    case "--play": play = value; i++; frames = int.MaxValue; break;
                    case "--scene": scene = value; i++; break;
                    case "--bot": botConfig = value; i++; scene = scene ?? "simulator"; break;
                    default:
                        Console.Error.WriteLine("usage: Host [--server URL] [--root DIR] [--persistent DIR] [--frames N | --seconds S] [--realtime] [--play FILE] [--scene simulator|tiles] [--bot CONFIG]");
                        return 2;
                }
            }
            if (frames < 0) frames = (int)Math.Ceiling(seconds / FrameTime);
            if (scene != null && Array.IndexOf(Scenes.Tools, scene) < 0 || botConfig != null && scene != "simulator")
            {
                Console.Error.WriteLine("--scene is one of: " + string.Join(", ", Scenes.Tools) + "; --bot runs in the simulator");
                return 2;
            }

            root = Path.GetFullPath(root ?? FindRoot());
            EngineHost.DataPath = Path.Combine(root, "src", "Client", "Assets").Replace('\\', '/');
            EngineHost.PersistentDataPath = Path.GetFullPath(persistent ?? Path.Combine(Path.GetTempPath(), "game-host-" + Environment.ProcessId)).Replace('\\', '/');
            Console.WriteLine("[host] dataPath " + Application.dataPath);
            Console.WriteLine("[host] persistentDataPath " + Application.persistentDataPath);

            GameServer server = null;
            if (serverUrl == null)
            {
                server = new GameServer(Path.Combine(root, "stubs", "GameServer", "seed.json")) { DataRoot = Path.Combine(root, "src", "Data") };
                // the server's clock goes with the game's, however fast the frames run
                var started = DateTime.UtcNow;
                server.Clock = () => started.AddSeconds(Time.realtimeSinceStartup);
                server.Start();
                serverUrl = server.Url;
                Console.WriteLine("[host] game-server stand-in on " + serverUrl);
            }

            Prefabs.Register();
            Scenes.Register();

            // Before the first scene, as the build's setting would: boracay goes to this server.
            NetworkManager.GetInstance.ServerUrl = serverUrl;

            Application.LoadLevel(scene ?? Scenes.First);
            var player = new Player { Scene = scene ?? "home" };
            BattleBot bot = null;
            if (play != null) player.Play(File.ReadAllLines(play));
            int seen = 0;
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (int frame = 0; frame < frames && !EngineHost.QuitRequested && !player.Done && (bot == null || bot.playing); frame++)
            {
                EngineHost.Step(FrameTime);
                player.Act();
                if (botConfig != null && bot == null && Application.loadedLevelName == scene) bot = Scenes.StartBot(botConfig, root);
                if (server != null)
                {
                    string[] got;
                    lock (server.Received) got = server.Received.ToArray();
                    for (; seen < got.Length; seen++)
                        Console.WriteLine("[host] server answered " + got[seen]);
                }
                if (realtime)
                {
                    int ahead = (int)((frame + 1) * FrameTime * 1000 - clock.ElapsedMilliseconds);
                    if (ahead > 0) Thread.Sleep(ahead);
                }
                else Thread.Sleep(1);
            }
            Console.WriteLine(string.Format("[host] stopped after {0:0.0} s of game time in scene '{1}'", Time.realtimeSinceStartup, Application.loadedLevelName));
            player.PrintSummary();

            if (server != null) server.Dispose();
            return player.Failed ? 1 : 0;
        }

        // the repository: the folder above this program holding src/Game.csproj
        static string FindRoot()
        {
            for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, "src", "Game.csproj"))) return d.FullName;
            for (var d = new DirectoryInfo(Directory.GetCurrentDirectory()); d != null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, "src", "Game.csproj"))) return d.FullName;
            throw new DirectoryNotFoundException("repository root not found; give --root DIR");
        }
    }
}
