// Stand-in for the game's server. The real server is not rebuilt: this is a plain HTTP server on 127.0.0.1 that
// answers each protocol the client posts (`POST {url}{protocol}`, form field `text` holding the request's JSON) with
// `status` and the reply fields the client reads. Its answers come from one player's state, kept in memory and seeded
// from seed.json, and from the request: what a request spends is taken, what it grants is added, and the changed
// balances go back in `current`. It adds no game rules of its own; costs it cannot read from the request come from the
// game's own data tables (the shipped Data folder), where it is given one. It also serves the asset host's files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServerStandIn
{
    public partial class GameServer : IDisposable
    {
        HttpListener listener;
        Thread thread;
        readonly object gate = new object();
        readonly Dictionary<string, Func<JsonObject, JsonObject>> handlers;

        /// <summary>The player's state: the seed file as it is changed by the requests.</summary>
        public JsonObject State { get; private set; }
        public int Port { get; private set; }
        public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }
        /// <summary>Folder served under {Url}assets/ (the asset host's version lists and files); may be empty.</summary>
        public string AssetRoot { get; set; }
        /// <summary>The game's data tables (Data/*.json), read for costs the request does not carry.</summary>
        public string DataRoot { get; set; }
        /// <summary>Protocols received, in order.</summary>
        public readonly List<string> Received = new List<string>();

        /// <summary>
        /// The store behind purchases answers unpaid. Only a test's own call may set this to let a payload verify.
        /// </summary>
        public bool StorePaid { get; set; }

        public GameServer(string seedPath = null)
        {
            if (seedPath == null)
                seedPath = Path.Combine(AppContext.BaseDirectory, "seed.json");
            State = JsonNode.Parse(File.ReadAllText(seedPath)).AsObject();
            handlers = MakeHandlers();
        }

        public void Start(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            listener = new HttpListener();
            listener.Prefixes.Add(Url);
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true, Name = "GameServer" };
            thread.Start();
        }

        public void Dispose()
        {
            if (listener != null)
            {
                listener.Close();
                listener = null;
            }
        }

        void Serve()
        {
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                try { Answer(ctx); }
                catch (Exception e) { Console.Error.WriteLine("[server] " + e); }
                finally { ctx.Response.Close(); }
            }
        }

        void Answer(HttpListenerContext ctx)
        {
            string path = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath.TrimStart('/'));
            byte[] body;
            if (path.StartsWith("assets/"))
            {
                body = Asset(path.Substring("assets/".Length));
                if (body == null)
                {
                    ctx.Response.StatusCode = 404;
                    return;
                }
            }
            else
            {
                string text;
                using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                    text = FormField(reader.ReadToEnd(), ctx.Request.ContentType, "text");
                body = Encoding.UTF8.GetBytes(Handle(path, text).ToJsonString());
                ctx.Response.ContentType = "application/json";
            }
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
        }

        byte[] Asset(string relative)
        {
            string root = AssetRoot == null ? null : Path.GetFullPath(AssetRoot);
            string file = root == null ? null : Path.GetFullPath(Path.Combine(root, relative));
            if (file != null && file.StartsWith(root) && File.Exists(file))
                return File.ReadAllBytes(file);
            // The version lists of a category the asset host does not hold are empty: nothing to download.
            return relative.EndsWith("version.telrivio") || relative.EndsWith("version_compressed.telrivio") ? new byte[0] : null;
        }

        /// <summary>The value of one form field of a urlencoded or multipart body.</summary>
        static string FormField(string body, string contentType, string name)
        {
            if (contentType != null && contentType.StartsWith("multipart/form-data"))
            {
                string boundary = "--" + contentType.Substring(contentType.IndexOf("boundary=") + 9).Trim('"');
                foreach (string part in body.Split(new[] { boundary }, StringSplitOptions.None))
                {
                    int head = part.IndexOf("\r\n\r\n");
                    if (head < 0 || !part.Substring(0, head).Contains("name=\"" + name + "\""))
                        continue;
                    string value = part.Substring(head + 4);
                    return value.EndsWith("\r\n") ? value.Substring(0, value.Length - 2) : value;
                }
                return null;
            }
            foreach (string pair in body.Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0 && WebUtility.UrlDecode(pair.Substring(0, eq)) == name)
                    return WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
            return null;
        }

        /// <summary>Answers one protocol: the reply object with its status.</summary>
        public JsonObject Handle(string protocol, string text)
        {
            JsonObject request;
            try
            {
                request = JsonNode.Parse(text ?? "").AsObject();
            }
            catch (Exception)
            {
                return new JsonObject { ["status"] = "error", ["msg"] = "invalid request" };
            }
            lock (gate)
            {
                Received.Add(protocol);
                Func<JsonObject, JsonObject> handler;
                if (!handlers.TryGetValue(protocol, out handler))
                    return new JsonObject { ["status"] = "error", ["msg"] = "unknown protocol " + protocol };
                changed = new Changes();
                JsonObject reply;
                try
                {
                    reply = handler(request) ?? new JsonObject();
                }
                catch (Refusal refusal)
                {
                    return new JsonObject { ["status"] = "failed", ["msg"] = refusal.Message };
                }
                if (!reply.ContainsKey("status"))
                    reply["status"] = "succeeded";
                if (protocol != "login" && protocol != "boracay")
                    reply["current"] = Current(reply["current"] as JsonObject);
                if (protocol == "login")
                    reply["session"] = Account["session"].GetValue<string>();
                return reply;
            }
        }

        /// <summary>A request the player's state does not allow: answered `failed` with the message.</summary>
        public class Refusal : Exception
        {
            public Refusal(string msg) : base(msg) { }
        }

        JsonObject Account { get { return State["account"].AsObject(); } }
        JsonArray Heroes { get { return State["heroes"].AsArray(); } }
        JsonObject Materials { get { return State["materials"].AsObject(); } }

        static string Now() { return DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"); }
        static long NowMs() { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }
        static int Int(JsonNode node, int fallback = 0)
        {
            if (node == null) return fallback;
            var value = node.AsValue();
            int i;
            if (value.TryGetValue(out i)) return i;
            double d;
            if (value.TryGetValue(out d)) return (int)d;
            string s;
            if (value.TryGetValue(out s) && int.TryParse(s, out i)) return i;
            return fallback;
        }
        static JsonNode Copy(JsonNode node) { return node == null ? null : JsonNode.Parse(node.ToJsonString()); }

        // ---------------------------------------------------------------- state keeping

        /// <summary>What one request changed, reported back in `current`.</summary>
        class Changes
        {
            public readonly List<JsonObject> NewHeroes = new List<JsonObject>();
            public readonly HashSet<string> Materials = new HashSet<string>();
            public readonly HashSet<string> Balances = new HashSet<string>();
        }
        Changes changed = new Changes();

        static readonly string[] BalanceKeys = { "gold", "carat", "medal", "vip_point", "vip_level", "gcoin", "guild_coin" };

        JsonObject Current(JsonObject extra)
        {
            var current = extra ?? new JsonObject();
            if (changed.NewHeroes.Count > 0)
                current["heroes"] = new JsonArray(changed.NewHeroes.Select(h => Copy(h)).ToArray());
            if (changed.Materials.Count > 0)
                current["materials"] = new JsonArray(changed.Materials.Select(id => (JsonNode)MaterialEntry(id)).ToArray());
            foreach (string key in changed.Balances)
                current[key] = Copy(Account[key]);
            return current;
        }

        JsonObject MaterialEntry(string id)
        {
            return new JsonObject { ["base"] = int.Parse(id), ["amount"] = Int(Materials[id]) };
        }

        int Balance(string key) { return Int(Account[key]); }

        void AddBalance(string key, int amount)
        {
            if (amount == 0) return;
            if (key == "stamina" || key == "skill_point")
            {
                var block = Account[key].AsObject();
                int value = Int(block["amount"]) + amount;
                if (value < 0) throw new Refusal("not enough " + key);
                block["amount"] = value;
                block["last_updated"] = Now();
                changed.Balances.Add(key);
                return;
            }
            int now = Balance(key) + amount;
            if (now < 0) throw new Refusal("not enough " + key);
            Account[key] = now;
            changed.Balances.Add(key);
        }

        void AddMaterial(string id, int amount)
        {
            if (amount == 0) return;
            int now = Int(Materials[id]) + amount;
            if (now < 0) throw new Refusal("not enough material " + id);
            Materials[id] = now;
            changed.Materials.Add(id);
        }

        JsonObject Hero(int cbase)
        {
            foreach (var hero in Heroes)
                if (Int(hero["base"]) == cbase) return hero.AsObject();
            return null;
        }

        JsonObject OwnedHero(JsonObject request)
        {
            var hero = Hero(Int(request["cbase"]));
            if (hero == null) throw new Refusal("not owned hero");
            return hero;
        }

        JsonObject NewHero(int cbase, int grade)
        {
            var hero = new JsonObject
            {
                ["base"] = cbase, ["grade"] = grade, ["level"] = 1, ["exp"] = 0, ["promote"] = 0,
                ["skills"] = new JsonArray(1, 1, 1, 1),
                ["equipments"] = new JsonArray(false, false, false, false, false, false),
                ["equiped_legoes"] = new JsonArray(), ["power"] = 0,
            };
            Heroes.Add(hero);
            changed.NewHeroes.Add(hero);
            return hero;
        }

        /// <summary>Adds a reward object to the state: {heroes, materials[{base|mbase, amount|count}], gold, ...}.</summary>
        JsonObject Grant(JsonObject reward)
        {
            if (reward == null) return null;
            foreach (var pair in reward)
            {
                switch (pair.Key)
                {
                    case "heroes":
                        foreach (var id in pair.Value.AsArray())
                            if (Hero(Int(id)) == null) NewHero(Int(id), 1);
                        break;
                    case "materials":
                        foreach (var m in pair.Value.AsArray())
                            AddMaterial((m["base"] ?? m["mbase"]).ToString(), Int(m["amount"] ?? m["count"]));
                        break;
                    case "account_exp":
                        Account["exp"] = Balance("exp") + Int(pair.Value);
                        break;
                    case "stamina":
                        AddBalance("stamina", Int(pair.Value));
                        break;
                    default:
                        if (BalanceKeys.Contains(pair.Key)) AddBalance(pair.Key, Int(pair.Value));
                        break;
                }
            }
            return reward;
        }

        /// <summary>Takes a cost object {gold, carat, medal, materials{id: count}} from the state.</summary>
        void Spend(JsonObject cost)
        {
            if (cost == null) return;
            foreach (var pair in cost)
            {
                if (pair.Key == "materials")
                {
                    foreach (var m in pair.Value.AsObject())
                        AddMaterial(m.Key, -Int(m.Value));
                }
                else AddBalance(pair.Key, -Int(pair.Value));
            }
        }

        /// <summary>One row of a shipped data table (Data/{table}.json), found by the value of its id field.</summary>
        JsonObject Row(string table, string idField, string id)
        {
            if (DataRoot == null) return null;
            string file = Path.Combine(DataRoot, table + ".json");
            if (!File.Exists(file)) return null;
            JsonNode root = JsonNode.Parse(File.ReadAllText(file));
            IEnumerable<JsonNode> rows = root is JsonArray
                ? root.AsArray()
                : root.AsObject().Select(p => p.Value).SelectMany(v => v is JsonArray ? v.AsArray().ToArray() : new[] { v });
            foreach (var row in rows)
                if (row is JsonObject && row[idField] != null && row[idField].ToString() == id)
                    return row.AsObject();
            return null;
        }
    }
}
