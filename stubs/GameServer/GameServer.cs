// Stand-in for the game's server. The real server is not rebuilt: this is a plain HTTP server on 127.0.0.1 that
// answers each protocol the client posts (`POST {url}{protocol}`, form field `text` holding the request's JSON) with
// `status` and the reply fields the client reads. Its answers come from one player's state, kept in memory and seeded
// from seed.json, and from the request: what a request spends is taken, what it grants is added, and the changed
// balances go back in `current`. It adds no game rules of its own; the costs and rewards the request does not carry
// come from the game's own data tables (src/Data, or the folder it is given). It also serves the asset host's files.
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
        /// <summary>The game's data tables (Data/*.json), read for costs and rewards the request does not carry.</summary>
        public string DataRoot { get; set; }
        /// <summary>Protocols received, in order.</summary>
        public readonly List<string> Received = new List<string>();

        public GameServer(string seedPath = null)
        {
            if (seedPath == null)
                seedPath = Path.Combine(AppContext.BaseDirectory, "seed.json");
            State = JsonNode.Parse(File.ReadAllText(seedPath)).AsObject();
            DataRoot = ShippedData();
            handlers = MakeHandlers();
        }

        /// <summary>
        /// The game's shipped tables, &lt;repo&gt;/src/Data, when the program or the working directory is inside the
        /// repository; else null.
        /// </summary>
        static string ShippedData()
        {
            foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
                for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                    if (File.Exists(Path.Combine(d.FullName, "src", "Game.csproj")))
                        return Path.Combine(d.FullName, "src", "Data");
            return null;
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
                if (ctx.Request.IsWebSocketRequest) { _ = Chat(ctx); continue; }      // the chat (Chat.cs)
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
                // a list, not a request: the battle bot's log, posted to the protocol name its configuration gives
                body = Encoding.UTF8.GetBytes((text != null && text.StartsWith("[") ? KeepLog(path, text) : Handle(path, text)).ToJsonString());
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
            // The version lists of a category the asset host does not hold list nothing: one empty line, as the client
            // reads an empty reply as a failed check (and checks again forever).
            return relative.EndsWith("version.telrivio") || relative.EndsWith("version_compressed.telrivio") ? new byte[] { (byte)'\n' } : null;
        }

        /// <summary>Keeps a battle log the bot posts: one line a post in &lt;data folder&gt;/&lt;protocol&gt;.log.</summary>
        JsonObject KeepLog(string protocol, string text)
        {
            JsonArray entries;
            try
            {
                entries = JsonNode.Parse(text).AsArray();
            }
            catch (Exception)
            {
                return new JsonObject { ["status"] = "error", ["msg"] = "invalid request" };
            }
            string file = Path.Combine(DataRoot ?? ".", Path.GetFileName(protocol) + ".log");
            lock (gate)
            {
                Received.Add(protocol);
                File.AppendAllText(file, entries.ToJsonString() + "\n");
            }
            Console.WriteLine(string.Format("[server] {0}: a log of {1} entries kept in {2}", protocol, entries.Count, file));
            return new JsonObject { ["status"] = "succeeded" };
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
                // a request of the account carries the session of the last login: another login (another device) makes
                // an earlier one stale, and the client answers this error with its relogin (NetworkManager.HandleErrorMsg)
                string session = (string)request["session"];
                if (!SessionFree.Contains(protocol) && (string.IsNullOrEmpty(session) || session != (string)Account["session"]))
                    return new JsonObject { ["status"] = "error", ["msg"] = "session" };
                changed = new Changes();
                Completions();
                JsonObject reply;
                // a refusal takes nothing: the state goes back to what it was before the handler
                var before = Copy(State).AsObject();
                try
                {
                    reply = handler(request) ?? new JsonObject();
                }
                catch (Refusal refusal)
                {
                    Restore(State, before);
                    return new JsonObject { ["status"] = "failed", ["msg"] = refusal.Message };
                }
                if (!reply.ContainsKey("status"))
                    reply["status"] = "succeeded";
                if (protocol != "login" && protocol != "boracay")
                    reply["current"] = Current(reply["current"] as JsonObject);
                if (changed.Played)
                    reply["account_play_record"] = Copy(State["account_play_record"]);
                if (Completions())
                {
                    // a quest or event sub quest this request completed: the client's cards follow
                    reply["quest"] = Copy(State["quest"]);
                    reply["event_quest"] = Copy(State["event_quest"]);
                }
                if (protocol == "login")
                    reply["session"] = Account["session"].GetValue<string>();
                return reply;
            }
        }

        /// <summary>What the client asks before it has a session (the loading scene's checks and the login).</summary>
        static readonly string[] SessionFree = { "boracay", "login", "check_server_maintenance", "get_word_filtering_info" };

        /// <summary>A request the player's state does not allow: answered `failed` with the message.</summary>
        public class Refusal : Exception
        {
            public Refusal(string msg) : base(msg) { }
        }

        JsonObject Account { get { return State["account"].AsObject(); } }
        JsonArray Heroes { get { return State["heroes"].AsArray(); } }
        JsonObject Materials { get { return State["materials"].AsObject(); } }

        /// <summary>
        /// The server's clock: the wall clock, or the game's where a host runs frames faster than real time (the client
        /// counts from login's curr_server_time by game time).
        /// </summary>
        public Func<DateTime> Clock { get; set; } = () => DateTime.UtcNow;
        string Now() { return Clock().ToString("yyyy-MM-ddTHH:mm:ssZ"); }
        long NowMs() { return new DateTimeOffset(Clock()).ToUnixTimeMilliseconds(); }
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

        /// <summary>Puts an object or array back to a saved copy, keeping the objects and arrays both hold (held elsewhere too).</summary>
        static void Restore(JsonNode node, JsonNode saved)
        {
            Func<JsonNode, JsonNode, bool> same = (a, b) => a != null && b != null && !(a is JsonValue) && a.GetType() == b.GetType();
            if (node is JsonObject obj)
            {
                var was = saved.AsObject();
                foreach (string key in obj.Select(p => p.Key).Where(k => !was.ContainsKey(k)).ToList()) obj.Remove(key);
                foreach (var pair in was)
                    if (same(obj[pair.Key], pair.Value)) Restore(obj[pair.Key], pair.Value);
                    else obj[pair.Key] = Copy(pair.Value);
                return;
            }
            var list = node.AsArray();
            var wasList = saved.AsArray();
            while (list.Count > wasList.Count) list.RemoveAt(list.Count - 1);
            for (int i = 0; i < wasList.Count; i++)
                if (i >= list.Count) list.Add(Copy(wasList[i]));
                else if (same(list[i], wasList[i])) Restore(list[i], wasList[i]);
                else list[i] = Copy(wasList[i]);
        }

        // ---------------------------------------------------------------- state keeping

        /// <summary>What one request changed, reported back in `current`.</summary>
        class Changes
        {
            public readonly List<JsonObject> NewHeroes = new List<JsonObject>();
            public readonly HashSet<string> Materials = new HashSet<string>();
            public readonly HashSet<string> Balances = new HashSet<string>();
            public bool Played;
        }

        /// <summary>Counts what the player did in account_play_record (the counters the client's quests read).</summary>
        void Played(string field, int count = 1)
        {
            var record = State["account_play_record"] as JsonObject;
            if (record == null) State["account_play_record"] = record = new JsonObject();
            record[field] = Int(record[field]) + count;
            changed.Played = true;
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
                if (key == "stamina") Regenerate();
                int value = Int(block["amount"]) + amount;
                if (value < 0) throw new Refusal("not enough " + key);
                block["amount"] = value;
                if (key != "stamina") block["last_updated"] = Now();
                changed.Balances.Add(key);
                return;
            }
            int now = Balance(key) + amount;
            if (now < 0) throw new Refusal("not enough " + key);
            Account[key] = now;
            changed.Balances.Add(key);
        }

        /// <summary>
        /// Adds the stamina regenerated since last_updated: a point each GeneralInfo.MainStaminaRecoveryTime seconds, up
        /// to the level's MaxValue in StaminaInfo. last_updated moves on by the whole periods counted (the client's
        /// timer keeps its phase), or to now where the stamina is full (no clock runs then).
        /// </summary>
        void Regenerate()
        {
            var block = Account["stamina"].AsObject();
            int period = Int(Table("GeneralInfo")?["MainStaminaRecoveryTime"]), amount = Int(block["amount"]);
            int max = Int(Table("StaminaInfo")?["MainStamina"]?.AsArray().ElementAtOrDefault(Balance("level") - 1)?["MaxValue"]);
            if (period <= 0) return;
            DateTime last = DateTime.Parse((string)block["last_updated"]).ToUniversalTime(), now = Clock();
            int points = (int)Math.Max(0, (now - last).TotalSeconds / period);
            if (amount + points >= max)
            {
                block["amount"] = Math.Max(amount, max);
                block["last_updated"] = Now();
            }
            else
            {
                block["amount"] = amount + points;
                block["last_updated"] = last.AddSeconds(points * period).ToString("yyyy-MM-ddTHH:mm:ssZ");
            }
            changed.Balances.Add("stamina");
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

        /// <summary>The grade a hero joins with: its InitGrade in CharacterBaseInfo.</summary>
        int InitGrade(int cbase)
        {
            return Math.Max(1, Int(Row("CharacterBaseInfo", null, cbase.ToString())?["InitGrade"], 1));
        }

        JsonObject NewHero(int cbase, int grade)
        {
            var hero = new JsonObject
            {
                ["base"] = cbase, ["grade"] = grade, ["level"] = 1, ["exp"] = 0, ["promote"] = 0,
                // The ultimate skill is learnt; the passives come with promotion (GeneralInfo AddPassiveSkillByPromote).
                ["skills"] = new JsonArray(1, 0, 0, 0),
                ["equipments"] = new JsonArray(false, false, false, false, false, false),
                ["equiped_legoes"] = new JsonArray(), ["power"] = 0,
            };
            Heroes.Add(hero);
            changed.NewHeroes.Add(hero);
            return hero;
        }

        /// <summary>
        /// Adds a reward object {heroes, materials[{base|mbase, amount|count}], gold, ...} to the state and returns it with both of its lists, which the client reads
        /// even when empty (a `{type: amount}` prize keeps its one key: listsToo false).
        /// </summary>
        JsonObject Grant(JsonObject reward, bool listsToo = true)
        {
            if (reward == null) return null;
            if (listsToo)
            {
                if (reward["heroes"] == null) reward["heroes"] = new JsonArray();
                if (reward["materials"] == null) reward["materials"] = new JsonArray();
            }
            foreach (var pair in reward)
            {
                switch (pair.Key)
                {
                    case "heroes":
                        foreach (var id in pair.Value.AsArray())
                            if (Hero(Int(id)) == null) NewHero(Int(id), InitGrade(Int(id)));
                        break;
                    case "materials":
                        foreach (var m in pair.Value.AsArray())
                            AddMaterial((m["base"] ?? m["mbase"]).ToString(), Int(m["amount"] ?? m["count"]));
                        break;
                    case "account_exp":
                        AddAccountExp(Int(pair.Value));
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

        /// <summary>
        /// One row of a shipped data table (Data/{table}.json): the entry under the key `id` of a table keyed by id when
        /// idField is null, else the row whose idField holds `id`.
        /// </summary>
        JsonObject Row(string table, string idField, string id)
        {
            JsonNode root = Table(table);
            if (root == null || id == null) return null;
            if (idField == null)
                return root is JsonObject ? root[id] as JsonObject : null;
            IEnumerable<JsonNode> rows = root is JsonArray
                ? root.AsArray()
                : root.AsObject().Select(p => p.Value).SelectMany(v => v is JsonArray ? v.AsArray().ToArray() : new[] { v });
            foreach (var row in rows)
                if (row is JsonObject && row[idField] != null && row[idField].ToString() == id)
                    return row.AsObject();
            return null;
        }

        readonly Dictionary<string, JsonNode> tables = new Dictionary<string, JsonNode>();

        /// <summary>A whole shipped data table, read once; null without DataRoot or without the file.</summary>
        JsonNode Table(string table)
        {
            if (DataRoot == null) return null;
            JsonNode root;
            string file = Path.Combine(DataRoot, table + ".json");
            if (!tables.TryGetValue(file, out root))
                tables[file] = root = File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)) : null;
            return root;
        }

        /// <summary>
        /// Adds account exp the way the client counts it (ExperienceInfo: AccountExp is the exp of one level), raising the
        /// level while the bar is full; each new level adds StaminaInfo's LevelUpBonus.
        /// </summary>
        void AddAccountExp(int amount)
        {
            int level = Balance("level"), exp = Balance("exp") + amount;
            JsonNode need;
            while ((need = Row("ExperienceInfo", null, level.ToString())?["AccountExp"]) != null && Row("ExperienceInfo", null, (level + 1).ToString()) != null && exp >= Int(need))
            {
                exp -= Int(need);
                level++;
                AddBalance("stamina", Int(Table("StaminaInfo")?["MainStamina"]?.AsArray().ElementAtOrDefault(level - 1)?["LevelUpBonus"]));
            }
            Account["exp"] = exp;
            Account["level"] = level;
        }

        /// <summary>
        /// Adds hero exp the way the client's training counts it (ExperienceInfo: CharacterExp is the exp of one level):
        /// levels rise while the bar is full and stop at the account level with the bar full.
        /// </summary>
        void AddHeroExp(JsonObject hero, int amount)
        {
            int level = Int(hero["level"]), exp = Int(hero["exp"]) + amount, cap = Balance("level");
            JsonNode need;
            while ((need = Row("ExperienceInfo", null, level.ToString())?["CharacterExp"]) != null && exp >= Int(need))
            {
                if (level >= cap)
                {
                    exp = Int(need);
                    break;
                }
                exp -= Int(need);
                level++;
            }
            hero["level"] = level;
            hero["exp"] = exp;
        }
    }
}
