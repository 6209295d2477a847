using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using GameServerStandIn;
using TELRIVIO;
using UnityEngine;
using Xunit;

// Scaffolding for the job tests: a fresh engine, the game-server stand-in on a free port, and the start the host
// describes (its scenes, prefabs and taps) run from the logo to home; then frames until a reply is applied.
public abstract class JobTest : EngineTest
{
    protected readonly GameServer Server;
    protected readonly StringWriter Log = new StringWriter();
    readonly TextWriter console = Console.Out;
    readonly Host.Player player = new Host.Player();

    protected JobTest()
    {
        Console.SetOut(Log);
        Server = new GameServer(Path.Combine(Repo, "stubs", "GameServer", "seed.json")) { DataRoot = Path.Combine(Repo, "src", "Data") };
    }

    public override void Dispose()
    {
        Server.Dispose();
        bool thrown = Log.ToString().Contains("[Exception]"), unknownKey = Log.ToString().Contains("No Value exist for this key");
        Console.SetOut(console);
        base.Dispose();
        Assert.False(thrown, "an [Exception] in the log:\n" + Log);
        Assert.False(unknownKey, "a locale key the tables lack (shown as NULL):\n" + Log);
    }

    // the player's actions of a play file under host/examples/, as `--play FILE` runs them, to their end (or its first
    // lines, then the actions given; none: the file Home was given)
    protected void Play(string file = null, int lines = int.MaxValue, params string[] then)
    {
        if (file != null) player.Play(File.ReadAllLines(Path.Combine(Repo, "host", "examples", file)).Take(lines).Concat(then));
        for (int frame = 0; !player.Done; frame++)
        {
            Assert.True(frame < 200000, "the play never ended\n" + Tail());
            EngineHost.Step(Host.Program.FrameTime);
            player.Act();
            if (!Host.Player.Idle()) Thread.Sleep(1);
        }
        Assert.False(player.Failed, Tail());
    }

    // the player's state on the server (seed changes it first), then the start to home with the player's taps; a play
    // file given here is the player's from the start, as `--play FILE` (its first action may type the nickname)
    protected void Home(Action<JsonObject> seed = null, string play = null)
    {
        if (seed != null) seed(Server.State);
        if (play != null) player.Play(File.ReadAllLines(Path.Combine(Repo, "host", "examples", play)));
        var started = DateTime.UtcNow;
        Server.Clock = () => started.AddSeconds(Time.realtimeSinceStartup);   // as the host sets it
        Server.Start();
        Host.Prefabs.Register();
        Host.Scenes.Register();
        NetworkManager.GetInstance.ServerUrl = Server.Url;
        Application.LoadLevel(Host.Scenes.First);
        Until(() => Application.loadedLevelName == "home" && (play != null || Count("check_attend") > 0) && Host.Player.Idle(), "home", true);
    }

    // a developer tool's scene as the first scene (host --scene NAME): the play file's actions start there
    protected void Tool(string scene)
    {
        Host.Prefabs.Register();
        Host.Scenes.Register();
        player.Scene = scene;
        Application.LoadLevel(scene);
        Until(() => Application.loadedLevelName == scene, scene);
    }

    protected static object Get(object target, string field)
    {
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            if (f != null) return f.GetValue(target);
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }

    // the locale key the message popup shows
    protected static string PopupKey()
    {
        return PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().popupText.KEY;
    }

    protected static int Int(JsonNode node) { return node.GetValue<int>(); }

    // frames (with the player's taps while starting) until done holds, then a few more for what follows the reply
    protected void Until(Func<bool> done, string what, bool tapping = false)
    {
        for (int frame = 0; frame < 3000; frame++)
        {
            if (done())
            {
                for (int i = 0; i < 3; i++) EngineHost.Step(Host.Program.FrameTime);
                return;
            }
            EngineHost.Step(Host.Program.FrameTime);
            if (tapping) player.Act();
            if (!EngineHost.MainThreadQueue.IsEmpty || !Host.Player.Idle()) Thread.Sleep(1);
        }
        Assert.Fail("never reached: " + what + "\n" + Tail());
    }

    // the end of the log, for a failure
    protected string Tail()
    {
        var lines = Log.ToString().Split('\n');
        return string.Join("\n", lines.Skip(Math.Max(0, lines.Length - 40)));
    }

    // game time passing, a second a frame
    protected static void Run(double seconds)
    {
        for (double t = 0; t < seconds; t++) EngineHost.Step(1f);
    }

    // one request straight to the game-server stand-in, as the logged-in client would post it (with the session)
    protected JsonObject Ask(string protocol, string text = "{}")
    {
        if (string.IsNullOrEmpty((string)Account["session"])) Server.Handle("login", "{}");
        var request = JsonNode.Parse(text).AsObject();
        request["session"] = (string)Account["session"];
        return Server.Handle(protocol, request.ToJsonString());
    }

    protected int Count(string protocol) { lock (Server.Received) return Server.Received.Count(p => p == protocol); }

    protected static PlayerContext Player { get { return PlayerContext.GetInstance; } }
    protected static HeroManager Heroes { get { return HeroManager.GetInstance; } }
    protected static MaterialManager Materials { get { return MaterialManager.GetInstance; } }
    protected JsonObject Account { get { return Server.State["account"].AsObject(); } }
    protected static int Owned(int id) { return Materials.GetOwningMaterialCount(id); }
    protected static T Find<T>() where T : Component { return UnityEngine.Object.FindObjectOfType<T>(); }
}
