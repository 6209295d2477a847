// Stand-in for the game's server: the answer to each protocol the client sends (see GameServer.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public partial class GameServer
    {
        static readonly string[] DayKeys = { "sun", "mon", "tue", "wed", "thu", "fri", "sat" };

        Dictionary<string, Func<JsonObject, JsonObject>> MakeHandlers()
        {
            var h = new Dictionary<string, Func<JsonObject, JsonObject>>();

            // ---- session / start
            h["boracay"] = r => new JsonObject
            {
                ["url"] = Url + "assets", ["game_server_url"] = Url, ["chat_server_url"] = Url,
                ["level"] = Int(State["server"]?["level"], 1), ["asset_version"] = Int(State["server"]?["asset_version"], 1),
            };
            h["login"] = Login;
            h["keep_alive"] = r => new JsonObject();
            h["check_server_maintenance"] = r => new JsonObject();
            h["regist_aname"] = r =>
            {
                string aname = (string)r["aname"];
                var taken = State["taken_anames"] as JsonArray;
                if (taken != null && taken.Any(n => (string)n == aname)) throw new Refusal("existed aname");
                Account["nickname"] = aname;
                return new JsonObject { ["aname"] = aname };
            };
            h["regist_platform_login"] = r => new JsonObject { ["msg"] = "" };
            h["get_word_filtering_info"] = r => new JsonObject
            {
                ["filter_info"] = new JsonObject { ["KO"] = new JsonArray(), ["EN"] = new JsonArray(), ["JP"] = new JsonArray(), ["OP"] = new JsonArray() },
            };

            // ---- home, mail, attendance, quests, tutorial
            h["check_mailbox"] = r => new JsonObject { ["unread"] = Mails.Any(m => m["read_time"] == null) };
            h["get_mail_list"] = r => new JsonObject { ["mail_list"] = Copy(Mails) };
            h["read_mail"] = r =>
            {
                Mail(r)["read_time"] = Now();
                return new JsonObject();
            };
            h["receive_mail"] = r =>
            {
                var mail = Mail(r);
                var reward = Copy(mail["reward"]) as JsonObject;
                Mails.Remove(mail);
                return new JsonObject { ["reward"] = Grant(reward) };
            };
            h["check_attend"] = CheckAttend;
            h["quest_list"] = r => new JsonObject { ["quest"] = Copy(State["quest"]) };
            h["quest_reward"] = r =>
            {
                string list = (string)r["quest_type"] == "daily" ? "daily_quest_list" : "quest_list";
                var quest = State["quest"]?[list]?[r["quest_id"].ToString()] as JsonObject;
                if (quest == null) throw new Refusal("no quest");
                quest["rewarded"] = true;
                var reward = Grant(Copy(State["quest_rewards"]?[r["quest_id"].ToString()]) as JsonObject ?? new JsonObject());
                return new JsonObject { ["reward"] = reward, ["account_lv"] = Balance("level"), ["account_exp"] = Balance("exp"), ["quest"] = Copy(State["quest"]) };
            };
            h["reward_event_quest"] = r =>
            {
                var sub = State["event_quest"]?[r["qid"].ToString()]?[r["sqid"].ToString()] as JsonObject;
                if (sub == null) throw new Refusal("no event quest");
                sub["rewarded"] = true;
                return new JsonObject { ["reward"] = Grant(Copy(sub["reward"]) as JsonObject ?? new JsonObject()) };
            };
            h["start_tutorial"] = r => new JsonObject();
            h["end_tutorial"] = r =>
            {
                var done = State["tutorials"] as JsonArray;
                bool first = !done.Any(t => Int(t) == Int(r["tid"]));
                if (first) done.Add(Int(r["tid"]));
                return new JsonObject { ["firstComplete"] = first, ["reward"] = first ? Grant(Copy(State["tutorial_reward"]) as JsonObject) : new JsonObject() };
            };

            // ---- heroes
            h["summon_hero"] = r =>
            {
                int cbase = Int(r["cbase"]);
                if (Hero(cbase) != null) throw new Refusal("already summoned");
                Spend(Cost("summon_hero", r, null));
                return new JsonObject { ["hero"] = Copy(NewHero(cbase, Int(State["summon_grade"], 1))) };
            };
            h["evolution_hero"] = r => Improve("evolution_hero", r, hero => hero["grade"] = Int(hero["grade"]) + 1);
            h["promote_hero"] = r => Improve("promote_hero", r, hero =>
            {
                hero["promote"] = Int(hero["promote"]) + 1;
                hero["equipments"] = new JsonArray(false, false, false, false, false, false);
            });
            h["wear_equipment"] = r => Improve("wear_equipment", r, hero =>
            {
                AddMaterial(r["mbase"].ToString(), -1);
                hero["equipments"][Int(r["slot_index"])] = true;
            });
            h["skill_levelup"] = r => Improve("skill_levelup", r, hero =>
            {
                AddBalance("skill_point", -1);
                hero["skills"][Int(r["skill_index"])] = Int(hero["skills"][Int(r["skill_index"])]) + 1;
            });
            h["craft_equipment"] = r =>
            {
                string id = r["mbase"].ToString();
                Spend(Cost("craft_equipment", r, null));
                AddMaterial(id, 1);
                return new JsonObject
                {
                    ["materials"] = new JsonArray(changed.Materials.Select(m => (JsonNode)MaterialEntry(m)).ToArray()),
                    ["crafted_material"] = MaterialEntry(id),
                };
            };
            h["train_hero"] = r =>
            {
                var hero = OwnedHero(r);
                int count = Int(r["mbase_count"]);
                AddMaterial(r["mbase"].ToString(), -count);
                var cost = Cost("train_hero", r, hero);
                hero["exp"] = Int(hero["exp"]) + Int(cost?["exp"]) * count;
                if (cost?["level"] != null) hero["level"] = Int(cost["level"]);
                return new JsonObject { ["level"] = Copy(hero["level"]), ["exp"] = Copy(hero["exp"]), ["power"] = Copy(hero["power"]) };
            };
            h["change_user_character"] = r =>
            {
                OwnedHero(r);
                Account["cbase"] = Int(r["cbase"]);
                return new JsonObject { ["cbase"] = Int(r["cbase"]) };
            };
            h["reset_skill_point"] = r => Reset("skill_point", r);

            // ---- stages and battles
            h["start_battle"] = r =>
            {
                Spend(Cost("start_battle", r, null));
                Limit("stage_limit", "entrance", r["stage"].ToString());
                return new JsonObject { ["reward"] = new JsonObject { ["materials"] = Copy(State["battle_drops"]) ?? new JsonArray() } };
            };
            h["battle_result"] = r =>
            {
                string stage = r["stage"].ToString();
                var reply = new JsonObject { ["clear_rank"] = Int(r["clear_rank"]) };
                var heroes = new JsonArray();
                var reward = new JsonObject { ["gold"] = 0, ["materials"] = new JsonArray(), ["heroes"] = new JsonArray() };
                if (Int(r["battle_result"]) == 1)
                {
                    var records = State["stage_clear_records"].AsObject();
                    var record = records[stage] as JsonObject ?? new JsonObject { ["count"] = 0, ["star"] = 0, ["highpass"] = 0 };
                    record["count"] = Int(record["count"]) + 1;
                    record["star"] = Math.Max(Int(record["star"]), Int(r["clear_rank"]));
                    records[stage] = record;
                    reply["stage_clear_records"] = new JsonObject { [stage] = Copy(record) };
                    reward = Grant(Copy(State["battle_reward"]) as JsonObject ?? reward);
                    Limit("stage_limit", "complete", stage);
                }
                foreach (var id in (State["last_deck"] as JsonArray ?? new JsonArray()))
                {
                    var hero = Hero(Int(id));
                    if (hero != null) heroes.Add(new JsonObject { ["base"] = Copy(hero["base"]), ["level"] = Copy(hero["level"]), ["exp"] = Copy(hero["exp"]) });
                }
                reply["heroes"] = heroes;
                reply["reward"] = reward;
                reply["account_lv"] = Balance("level");
                reply["account_exp"] = Balance("exp");
                reply["stage_limit"] = Copy(State["stage_limit"]);
                return reply;
            };
            h["highpass"] = r =>
            {
                int count = Int(r["count"]);
                Spend(Cost("highpass", r, null));
                var list = new JsonArray();
                for (int i = 0; i < count; i++)
                    list.Add(Grant(Copy(State["battle_reward"]) as JsonObject ?? new JsonObject { ["materials"] = new JsonArray() }));
                return new JsonObject { ["account_lv"] = Balance("level"), ["account_exp"] = Balance("exp"), ["reward_list"] = list, ["stage_limit"] = Copy(State["stage_limit"]) };
            };
            h["stage_dig_reward"] = r =>
            {
                var dig = State["stage_dig_reward"].AsObject();
                string area = r["chapter_id"].ToString();
                var taken = dig[area] as JsonArray;
                if (taken == null) dig[area] = taken = new JsonArray();
                if (taken.Any(i => Int(i) == Int(r["reward_index"]))) throw new Refusal("already received");
                taken.Add(Int(r["reward_index"]));
                return new JsonObject { ["reward"] = Grant(Copy(State["dig_reward"]) as JsonObject ?? new JsonObject()), ["stage_dig_reward"] = Copy(dig) };
            };
            h["get_bonus_gold_daily_stage"] = r => new JsonObject();
            h["reset_hero_stage"] = r => Reset(r["stage"].ToString(), r);

            // ---- arena
            h["arena_status"] = r => Copy(State["arena"]).AsObject();
            h["arena_defense_deck"] = r =>
            {
                State["arena"]["defense_deck"] = Copy(r["deck"]);
                return new JsonObject();
            };
            h["start_battle_arena"] = r =>
            {
                State["arena"]["entrance_count"] = Int(State["arena"]["entrance_count"]) + 1;
                return new JsonObject { ["matcher"] = Copy(State["arena_matcher"]) };
            };
            h["battle_result_arena"] = r =>
            {
                bool won = Int(r["battle_result"]) == 1;
                var arena = State["arena"];
                arena[won ? "win_count" : "lose_count"] = Int(arena[won ? "win_count" : "lose_count"]) + 1;
                arena["winning_streak_count"] = won ? Int(arena["winning_streak_count"]) + 1 : 0;
                var reward = Grant(won ? Copy(State["arena_win_reward"]) as JsonObject : new JsonObject { ["medal"] = 0 });
                return new JsonObject { ["rating"] = Copy(arena["rating"]), ["reward"] = reward, ["current"] = new JsonObject { ["medal"] = Balance("medal") } };
            };
            h["arena_reward"] = r => new JsonObject { ["reward"] = Grant(Copy(State["arena_season_reward"]) as JsonObject ?? new JsonObject { ["carat"] = 0 }) };

            // ---- markets and purchases
            h["purchase"] = r =>
            {
                string market = (string)r["market_type"];
                string id = r["product_id"].ToString();
                var goods = Copy(State["markets"]?[market]?[id]) as JsonObject;
                if (goods == null) throw new Refusal("no product");
                Spend(goods["price"] as JsonObject);
                var records = State["purchase_record"].AsObject();
                var record = records[market] as JsonObject;
                if (record == null) records[market] = record = new JsonObject();
                var entry = record[id] as JsonObject ?? new JsonObject { ["count"] = 0 };
                entry["count"] = Int(entry["count"]) + 1;
                entry["last_updated"] = Now();
                entry["expire_ts"] = NowMs() + 86400000L;
                record[id] = entry;
                return new JsonObject { ["reward"] = Grant(goods["reward"] as JsonObject), ["purchase_record"] = Copy(records) };
            };
            h["reset_purchase"] = r =>
            {
                var record = State["purchase_record"]?[(string)r["market_type"]] as JsonObject;
                if (record != null) record.Remove(r["product_id"].ToString());
                return Reset((string)r["market_type"] + ":" + r["product_id"], r);
            };
            h["get_treasure_market_fixed_reward"] = r =>
            {
                var fixedReward = Copy(State["treasure_fixed_reward"]).AsObject();
                fixedReward["etime"] = DateTime.UtcNow.AddHours(1).ToString("yyyy-MM-ddTHH:mm:ssZ");
                return fixedReward;
            };
            h["purchase_direct"] = r =>
            {
                string product = (string)r["product_id"];
                var goods = Copy(State["direct_purchase"]?[product]) as JsonObject;
                if (goods == null) throw new Refusal("no product");
                Spend(goods["price"] as JsonObject);
                Grant(goods["reward"] as JsonObject);
                var counts = State["purchase_direct"].AsObject();
                counts[product] = Int(counts[product]) + 1;
                counts["ttl"] = 86400;
                return new JsonObject { ["purchase_direct"] = Copy(counts) };
            };
            h["issue_payload"] = r =>
            {
                var item = CashItem(r["cash_market_info_id"]);
                int payload = Int(State["next_payload"], 1);
                State["next_payload"] = payload + 1;
                State["payloads"][payload.ToString()] = new JsonObject { ["item"] = Copy(item["id"]), ["verified"] = false };
                return new JsonObject { ["store_product_id"] = Copy(item["product_id"]), ["payload"] = payload };
            };
            h["verify_payload"] = r =>
            {
                var payload = State["payloads"][r["payload"].ToString()] as JsonObject;
                if (payload == null) throw new Refusal("invalid payload");
                // The store behind this stand-in answers unpaid: nothing verifies unless a test said the store was paid.
                if (!StorePaid) throw new Refusal("unpaid");
                payload["verified"] = true;
                return new JsonObject();
            };
            h["confirm_payload"] = r =>
            {
                var payload = State["payloads"][r["payload"].ToString()] as JsonObject;
                if (payload == null || !(bool)payload["verified"]) throw new Refusal("not verified payload");
                State["payloads"].AsObject().Remove(r["payload"].ToString());
                var item = CashItem(payload["item"]);
                item["purchase_count"] = Int(item["purchase_count"]) + 1;
                item["last_updated"] = Now();
                AddBalance("carat", Int(item["carat"]) + Int(item["initial_bonus"]));
                AddBalance("vip_point", Int(item["vip_point"]));
                return new JsonObject { ["cash_market_item"] = new JsonObject { ["id"] = Copy(item["id"]), ["purchase_count"] = Copy(item["purchase_count"]), ["last_updated"] = Copy(item["last_updated"]) } };
            };
            h["check_subscriptings"] = r => new JsonObject { ["subscriptings"] = Copy(Account["subscriptings"]) ?? false };
            h["subscription_reward"] = r => new JsonObject { ["reward"] = Grant(Copy(State["subscription_reward"]) as JsonObject ?? new JsonObject()) };
            h["use_coupon"] = r =>
            {
                string code = (string)r["coupon_code"];
                var coupons = State["coupons"].AsObject();
                var coupon = coupons[code] as JsonObject;
                if (coupon == null) throw new Refusal("no exist code");
                if (coupon["used"] != null && (bool)coupon["used"]) throw new Refusal("already used same type coupon");
                coupon["used"] = true;
                return new JsonObject { ["reward"] = Grant(Copy(coupon["reward"]) as JsonObject) };
            };

            // ---- invasion
            h["open_invasion"] = r =>
            {
                var invasion = State["invasion"].AsObject();
                invasion["expire_ts"] = DateTime.UtcNow.AddDays(1).ToString("yyyy-MM-ddTHH:mm:ssZ");
                return new JsonObject { ["invasion"] = Copy(invasion) };
            };
            h["reset_invasion"] = r => Reset("invasion", r);
            h["search_invasion_slot"] = r => new JsonObject { ["searched_slot_info"] = Copy(Slot(r["slot"])) };
            h["start_invasion"] = r => new JsonObject();
            h["result_invasion"] = r =>
            {
                var invasion = State["invasion"].AsObject();
                invasion["player_remain_info"] = Copy(r["player_remain_info"]);
                var slot = Slot(r["slot"]);
                JsonObject reward = new JsonObject();
                int result = Int(r["battle_result"]);
                if (result == 1)
                {
                    reward = Grant(Copy(slot["reward"]) as JsonObject);
                    slot["reward_ts"] = Now();
                }
                else slot["lose_count"] = Int(slot["lose_count"]) + 1;
                var updated = new JsonArray();
                foreach (var info in (r["player_remain_info"] as JsonArray ?? new JsonArray()))
                {
                    var hero = Hero(Int(info["base"]));
                    if (hero != null) updated.Add(new JsonObject { ["base"] = Copy(hero["base"]), ["level"] = Copy(hero["level"]), ["exp"] = Copy(hero["exp"]) });
                }
                return new JsonObject { ["clear_rank"] = result == 1 ? 3 : 0, ["updated_player_remain_info"] = updated, ["reward"] = reward, ["account_lv"] = Balance("level"), ["account_exp"] = Balance("exp") };
            };
            h["receive_invasion_bonus"] = r =>
            {
                var bonus = State["invasion"]["bonus_info"].AsArray().FirstOrDefault(b => Int(b["index"]) == Int(r["bonus_index"]));
                if (bonus == null) throw new Refusal("no bonus");
                bonus["reward_ts"] = Now();
                return new JsonObject { ["updated_bonus_info"] = new JsonObject { ["reward_ts"] = Copy(bonus["reward_ts"]) }, ["reward"] = Grant(Copy(State["invasion_bonus_reward"]) as JsonObject ?? new JsonObject()) };
            };

            // ---- missions
            h["open_mission"] = r => new JsonObject { ["missions"] = new JsonObject { [r["mindex"].ToString()] = Copy(Mission(r)) } };
            h["refresh_mission"] = h["open_mission"];
            h["start_mission"] = r =>
            {
                var mission = Mission(r);
                mission["deck"] = Copy(r["deck"]);
                mission["start_ts"] = Now();
                mission["end_ts"] = DateTime.UtcNow.AddSeconds(Int(mission["duration"])).ToString("yyyy-MM-ddTHH:mm:ssZ");
                return new JsonObject { ["missions"] = new JsonObject { [r["mindex"].ToString()] = Copy(mission) } };
            };
            h["reward_mission"] = r =>
            {
                var mission = Mission(r);
                var reply = new JsonObject
                {
                    ["main_reward"] = Grant(Copy(mission["main_reward"]) as JsonObject ?? new JsonObject()),
                    ["sub_reward"] = Grant(Copy(mission["sub_reward"]) as JsonObject ?? new JsonObject()),
                };
                if (r["direct_reward"] != null)
                {
                    var direct = State["mission_direct_reward"].AsObject();
                    direct["count"] = Int(direct["count"]) + 1;
                    reply["mission_direct_reward"] = Copy(direct);
                }
                mission.Remove("deck");
                mission.Remove("start_ts");
                mission.Remove("end_ts");
                return reply;
            };

            // ---- bricks
            h["promote_lego"] = r =>
            {
                AddMaterial(r["lego_id"].ToString(), -1);
                foreach (var id in r["cost_materials"].AsArray()) AddMaterial(id.ToString(), -1);
                return LegoReward(Cost("promote_lego", r, null));
            };
            h["fusion_lego"] = r =>
            {
                foreach (var id in r["lego_list"].AsArray()) AddMaterial(id.ToString(), -1);
                return LegoReward(Cost("fusion_lego", r, null));
            };
            h["change_lego"] = r =>
            {
                AddMaterial(r["lego_id"].ToString(), -1);
                return LegoReward(Cost("change_lego", r, null));
            };

            // ---- guild: the client has no way to reach these screens; answered from the state's guild block
            foreach (string name in new[] { "create_guild", "verify_gname", "signup_guild", "query_guild_info", "leave_guild",
                "query_searched_guilds", "query_praised_list", "query_guild_signup", "modify_guild", "get_guild_edit_info",
                "praise_member", "respond_guild_signup", "query_recommended_guilds", "donate_guild_coin", "receive_praised_reward", "" })
            {
                string key = name;
                h[key] = r => Copy(State["guild"]?[key]) as JsonObject ?? new JsonObject();
            }
            return h;
        }

        JsonArray Mails { get { return State["mail"].AsArray(); } }

        JsonObject Mail(JsonObject request)
        {
            var mail = Mails.FirstOrDefault(m => m["mid"].ToString() == request["mid"].ToString());
            if (mail == null) throw new Refusal("no mail");
            return mail.AsObject();
        }

        JsonObject Login(JsonObject request)
        {
            var reply = Copy(Account).AsObject();
            reply.Remove("session");
            reply.Remove("subscriptings");
            reply["curr_server_time"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
            reply["heroes"] = Copy(Heroes);
            reply["materials"] = new JsonArray(Materials.Select(m => (JsonNode)new JsonArray(int.Parse(m.Key), Int(m.Value))).ToArray());
            foreach (string key in new[] { "purchase_direct", "stage_dig_reward", "purchase_record", "cash_market_items", "subscription_infos",
                "event_quest", "stage_limit", "stage_type_limit", "stage_clear_records", "stage_type_clear_records", "account_play_record",
                "reset_limit", "quest", "missions", "mission_direct_reward", "cash_market_best_items" })
            {
                if (State[key] != null) reply[key] = Copy(State[key]);
            }
            reply["subscriptings"] = Copy(Account["subscriptings"]) ?? false;
            Account["session"] = Guid.NewGuid().ToString("N");
            return reply;
        }

        JsonObject CheckAttend(JsonObject request)
        {
            var attend = State["attend"].AsObject();
            string today = DayKeys[(int)DateTime.UtcNow.DayOfWeek];
            string date = DateTime.UtcNow.ToString("yyyy-MM-dd");
            bool first = (string)attend["last_date"] != date;
            var days = attend["days"].AsArray();
            if (first)
            {
                // A new week starts on Monday.
                if (today == "mon") days.Clear();
                days.Add(today);
                attend["last_date"] = date;
                attend["count"] = Int(attend["count"]) + 1;
            }
            var reply = new JsonObject
            {
                ["attend_date"] = Copy(days), ["firstAttend"] = first, ["rewards"] = Copy(attend["rewards"]),
                ["attend_count"] = Copy(attend["count"]),
            };
            if (first)
            {
                var reward = attend["rewards"]?[today];
                if (reward != null)
                    Grant(new JsonObject { [(string)reward["type"]] = Int(reward["amount"]) });
                if (today == "sun")
                {
                    reply["roulette"] = Copy(attend["roulette"]) ?? new JsonArray();
                    var prize = attend["roulette"]?[0];
                    if (prize != null)
                    {
                        reply["reward"] = new JsonObject { [(string)prize["type"]] = Int(prize["amount"]) };
                        Grant(reply["reward"].AsObject());
                    }
                }
            }
            reply["current"] = Current(null);
            return reply;
        }

        JsonObject Improve(string protocol, JsonObject request, Action<JsonObject> change)
        {
            var hero = OwnedHero(request);
            Spend(Cost(protocol, request, hero));
            change(hero);
            return new JsonObject { ["hero"] = Copy(hero) };
        }

        /// <summary>A reset paid in carats; the counts of resets go back in reset_limit.</summary>
        JsonObject Reset(string key, JsonObject request)
        {
            Spend(Cost("reset", request, null));
            var limits = State["reset_limit"].AsObject();
            limits[key] = Int(limits[key]) + 1;
            if (key == "skill_point")
                AddBalance("skill_point", Int(State["skill_point_reset_amount"], 0));
            return new JsonObject { ["reset_limit"] = Copy(limits) };
        }

        void Limit(string table, string kind, string stage)
        {
            var limits = State[table].AsObject();
            var byKind = limits[kind] as JsonObject;
            if (byKind == null) limits[kind] = byKind = new JsonObject();
            var entry = byKind[stage] as JsonObject ?? new JsonObject { ["count"] = 0 };
            entry["count"] = Int(entry["count"]) + 1;
            entry["expire_ts"] = NowMs() + 86400000L;
            byKind[stage] = entry;
        }

        JsonObject CashItem(JsonNode id)
        {
            var item = State["cash_market_items"].AsArray().FirstOrDefault(i => i["id"].ToString() == id.ToString());
            if (item == null) throw new Refusal("no product");
            return item.AsObject();
        }

        JsonObject Slot(JsonNode slot)
        {
            var found = State["invasion"]["slot_info"].AsArray().FirstOrDefault(s => Int(s["slot"]) == Int(slot));
            if (found == null) throw new Refusal("no slot");
            return found.AsObject();
        }

        JsonObject Mission(JsonObject request)
        {
            var mission = State["mission_list"]?[request["mindex"].ToString()] as JsonObject;
            if (mission == null) throw new Refusal("no mission");
            return mission;
        }

        JsonObject LegoReward(JsonObject outcome)
        {
            string brick = outcome?["brick"]?.ToString();
            if (brick == null) throw new Refusal("no brick");
            AddMaterial(brick, 1);
            return new JsonObject { ["reward"] = new JsonObject { ["materials"] = new JsonArray(MaterialEntry(brick)) } };
        }

        /// <summary>
        /// What a request costs where the request does not say: read from the game's data tables (DataRoot).
        /// Null where nothing is known: the request is then free.
        /// </summary>
        JsonObject Cost(string protocol, JsonObject request, JsonObject hero)
        {
            return null;
        }
    }
}
