// Stand-in for the game's server: the guild protocols (see GameServer.cs). The guilds live in the state's `guilds`
// list (each with its members, the sign-up requests it holds and its last marks), the player's own guild in the
// account's `gid`, and the praise the player received and may still give in `praise`.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public partial class GameServer
    {
        void GuildHandlers(Dictionary<string, Func<JsonObject, JsonObject>> h)
        {
            h["verify_gname"] = r =>
            {
                FreeGuildName((string)r["gname"]);
                return new JsonObject();
            };
            h["create_guild"] = r =>
            {
                if (MyGuild() != null) throw new Refusal("already in guild");
                string name = (string)r["gname"];
                FreeGuildName(name);
                var mark = r["gmark"] as JsonObject ?? new JsonObject();
                var guild = new JsonObject
                {
                    ["gid"] = Guilds.Select(g => Int(g["gid"])).DefaultIfEmpty(0).Max() + 1, ["gname"] = name,
                    ["gdesc"] = (string)r["gdesc"] ?? "", ["master"] = Balance("aid"), ["glevel"] = 1, ["gexp"] = 0, ["coin_box"] = 0,
                    ["gmarkb"] = FirstMark("Background"), ["gmarkp"] = FirstMark("Pattern"), ["gmarks"] = FirstMark("Symbol"),
                    ["members"] = new JsonArray(new JsonObject { ["aid"] = Balance("aid"), ["joined"] = Now() }),
                    ["signup_requests"] = new JsonArray(), ["last_5marks"] = new JsonArray(),
                };
                SetMark(guild, mark);
                Guilds.Add(guild);
                Account["gid"] = Copy(guild["gid"]);
                return new JsonObject { ["guild"] = GuildInfo(guild) };
            };
            h["query_guild_info"] = r =>
            {
                var guild = MyGuild();
                return guild == null ? new JsonObject() : new JsonObject { ["guild"] = GuildInfo(guild) };
            };
            h["query_recommended_guilds"] = r => new JsonObject
            {
                ["recommended"] = new JsonArray(Guilds.Where(g => g != MyGuild()).Select(g => (JsonNode)GuildRow(g)).ToArray()),
            };
            h["query_searched_guilds"] = r =>
            {
                string text = (string)r["search_string"] ?? "";
                return new JsonObject
                {
                    ["searched"] = new JsonArray(Guilds.Where(g => g != MyGuild() && ((string)g["gname"]).Contains(text))
                        .Select(g => (JsonNode)GuildRow(g)).ToArray()),
                };
            };
            h["signup_guild"] = r =>
            {
                if (MyGuild() != null) throw new Refusal("already in guild");
                var guild = Guilds.FirstOrDefault(g => (string)g["gname"] == (string)r["gname"]);
                if (guild == null) throw new Refusal("no guild");
                var requests = guild["signup_requests"].AsArray();
                if (requests.Any(q => Int(q["_id"]) == Balance("aid"))) throw new Refusal("already requested");
                requests.Add(new JsonObject
                {
                    ["_id"] = Balance("aid"), ["_name"] = Copy(Account["nickname"]), ["cbase"] = Balance("cbase"),
                    ["lv"] = Balance("level"), ["requested"] = Now(),
                });
                return new JsonObject();
            };
            h["query_guild_signup"] = r => new JsonObject
            {
                ["signup_requests"] = Copy(MyGuild()?["signup_requests"]) ?? new JsonArray(),
            };
            h["respond_guild_signup"] = r =>
            {
                var guild = OwnGuild();
                var requests = guild["signup_requests"].AsArray();
                var request = requests.FirstOrDefault(q => Int(q["_id"]) == Int(r["applicant"]));
                if (request == null) throw new Refusal("no request");
                requests.Remove(request);
                if ((bool)r["accept"])
                    guild["members"].AsArray().Add(new JsonObject
                    {
                        ["aid"] = Copy(request["_id"]), ["aname"] = Copy(request["_name"]), ["level"] = Copy(request["lv"]),
                        ["cbase"] = Copy(request["cbase"]), ["joined"] = Now(),
                    });
                return new JsonObject();
            };
            h["modify_guild"] = r =>
            {
                var guild = OwnGuild();
                if (r["gdesc"] != null) guild["gdesc"] = (string)r["gdesc"];
                var mark = r["gmark"] as JsonObject;
                if (mark != null)
                {
                    // the mark it replaces goes first into the last marks; a mark saved unchanged replaces none
                    var last = guild["last_5marks"].AsArray();
                    var before = new JsonObject { ["background"] = Copy(guild["gmarkb"]), ["pattern"] = Copy(guild["gmarkp"]), ["symbol"] = Copy(guild["gmarks"]) };
                    SetMark(guild, mark);
                    if (before.ToJsonString() != new JsonObject { ["background"] = Copy(guild["gmarkb"]), ["pattern"] = Copy(guild["gmarkp"]), ["symbol"] = Copy(guild["gmarks"]) }.ToJsonString())
                        last.Insert(0, before);
                    while (last.Count > 5) last.RemoveAt(5);
                }
                return new JsonObject { ["guild"] = GuildInfo(guild) };
            };
            h["get_guild_edit_info"] = r => new JsonObject { ["last_5marks"] = Copy(OwnGuild()["last_5marks"]) };
            h["donate_guild_coin"] = r =>
            {
                var guild = OwnGuild();
                int amount = Int(r["amount"]);
                if (amount <= 0) throw new Refusal("invalid amount");
                AddBalance("gcoin", -amount);
                guild["coin_box"] = Int(guild["coin_box"]) + amount;
                return new JsonObject { ["gcoin"] = Balance("gcoin"), ["coin_box"] = Copy(guild["coin_box"]) };
            };
            h["leave_guild"] = r =>
            {
                var guild = OwnGuild();
                var members = guild["members"].AsArray();
                members.Remove(members.First(m => Int(m["aid"]) == Balance("aid")));
                if (members.Count == 0) Guilds.Remove(guild);
                else if (Int(guild["master"]) == Balance("aid")) guild["master"] = Copy(members[0]["aid"]);
                Account["gid"] = 0;
                return new JsonObject();
            };
            h["query_praised_list"] = r => Copy(Praise).AsObject();
            h["praise_member"] = r =>
            {
                var member = OwnGuild()["members"].AsArray().FirstOrDefault(m => Int(m["aid"]) == Int(r["praised_member"]));
                if (member == null || Int(member["aid"]) == Balance("aid")) throw new Refusal("not a member to praise");
                if (Int(Praise["praise_count_remain"]) <= 0) throw new Refusal("no praise left");
                Praise["praise_count_remain"] = Int(Praise["praise_count_remain"]) - 1;
                member["praised"] = Int(member["praised"]) + 1;
                return new JsonObject();
            };
            h["receive_praised_reward"] = r =>
            {
                int amount = Int(Praise["praised_count"]) * Int(Table("GuildBaseInfo")?["PraiseReceiveStamina"]);
                if (amount <= 0) throw new Refusal("no praise");
                // The client adds the amount to its stamina itself: the state changes, `current` does not carry it.
                var stamina = Account["stamina"].AsObject();
                stamina["amount"] = Int(stamina["amount"]) + amount;
                Praise["praised_count"] = 0;
                Praise["praised_list"] = new JsonArray();
                return new JsonObject { ["received_stamina_amount"] = amount };
            };
        }

        JsonArray Guilds { get { return State["guilds"].AsArray(); } }
        JsonObject Praise { get { return State["praise"].AsObject(); } }

        JsonObject MyGuild()
        {
            return Guilds.FirstOrDefault(g => Int(g["gid"]) == Balance("gid")) as JsonObject;
        }

        JsonObject OwnGuild()
        {
            var guild = MyGuild();
            if (guild == null) throw new Refusal("not in guild");
            return guild;
        }

        void FreeGuildName(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new Refusal("empty gname");
            if (Guilds.Any(g => (string)g["gname"] == name)) throw new Refusal("existed gname");
        }

        /// <summary>The first part of its kind in GuildMarkInfo: the mark a guild gets where none is picked.</summary>
        string FirstMark(string part)
        {
            return (Table("GuildMarkInfo")?[part] as JsonObject)?.Select(p => p.Key).FirstOrDefault() ?? "";
        }

        /// <summary>
        /// Sets the parts of a mark {Background, Pattern, Symbol} given; a new pattern costs its Gold and a new symbol
        /// its Carat in GuildMarkInfo.
        /// </summary>
        void SetMark(JsonObject guild, JsonObject mark)
        {
            foreach (var part in new[] { "Background:gmarkb:", "Pattern:gmarkp:Gold", "Symbol:gmarks:Carat" }.Select(s => s.Split(':')))
            {
                string id = (string)mark[part[0]];
                if (string.IsNullOrEmpty(id) || id == (string)guild[part[1]]) continue;
                var info = Table("GuildMarkInfo")?[part[0]]?[id];
                if (info == null) throw new Refusal("no mark " + id);
                if (part[2] != "") AddBalance(part[2].ToLower(), -Int(info[part[2]]));
                guild[part[1]] = id;
            }
        }

        /// <summary>A member as the lists show it; the player's own row from the account.</summary>
        JsonObject Member(JsonNode member)
        {
            var row = Copy(member).AsObject();
            if (Int(row["aid"]) == Balance("aid"))
            {
                row["aname"] = Copy(Account["nickname"]);
                row["level"] = Balance("level");
                row["cbase"] = Balance("cbase");
            }
            return row;
        }

        JsonObject GuildInfo(JsonObject guild)
        {
            var info = Copy(guild).AsObject();
            info.Remove("signup_requests");
            info.Remove("last_5marks");
            info["members"] = new JsonArray(guild["members"].AsArray().Select(m => (JsonNode)Member(m)).ToArray());
            return info;
        }

        /// <summary>A guild as the search lists show it: its master's name and its member count.</summary>
        JsonObject GuildRow(JsonNode guild)
        {
            var members = guild["members"].AsArray();
            var master = members.FirstOrDefault(m => Int(m["aid"]) == Int(guild["master"]));
            return new JsonObject
            {
                ["gid"] = Copy(guild["gid"]), ["gname"] = Copy(guild["gname"]), ["master"] = Copy(master == null ? null : Member(master)["aname"]),
                ["members"] = members.Count, ["gmarkb"] = Copy(guild["gmarkb"]), ["gmarkp"] = Copy(guild["gmarkp"]), ["gmarks"] = Copy(guild["gmarks"]),
            };
        }
    }
}
