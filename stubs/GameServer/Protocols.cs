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
            h["regist_platform_login"] = r =>
            {
                // The link: the platform's account id under the platform's name, and the name in the
                // account's mapping_platforms, which the login reply carries back.
                string platform = (string)r["login_platform"];
                var links = State["platform_logins"] as JsonObject;
                if (links == null) State["platform_logins"] = links = new JsonObject();
                links[platform] = Copy(r["login_platform_id"]);
                var mapped = Account["mapping_platforms"] as JsonArray;
                if (mapped == null) Account["mapping_platforms"] = mapped = new JsonArray();
                if (!mapped.Any(p => (string)p == platform)) mapped.Add(platform);
                return new JsonObject { ["msg"] = "" };
            };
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
                string id = r["quest_id"].ToString();
                var quest = State["quest"]?[list]?[id] as JsonObject;
                if (quest == null) throw new Refusal("no quest");
                if (!(bool)quest["completed"]) throw new Refusal("not completed");
                State["quest"][list].AsObject().Remove(id);
                var info = Row(list == "quest_list" ? "QuestBaseInfo" : "QuestDailyInfo", null, id);
                var reward = Grant(TableReward(info?["RewardInfo"] as JsonObject));
                return new JsonObject { ["reward"] = reward, ["account_lv"] = Balance("level"), ["account_exp"] = Balance("exp"), ["quest"] = Copy(State["quest"]) };
            };
            h["reward_event_quest"] = r =>
            {
                var sub = State["event_quest"]?[r["qid"].ToString()]?[r["sqid"].ToString()] as JsonObject;
                if (sub == null) throw new Refusal("no event quest");
                if (!(bool)sub["completed"]) throw new Refusal("not completed");
                if ((bool)sub["rewarded"]) throw new Refusal("already rewarded");
                sub["rewarded"] = true;
                var info = Row("EventQuestBaseInfo", null, r["qid"].ToString())?["SubEvents"]?[r["sqid"].ToString()];
                return new JsonObject { ["reward"] = Grant(TableReward(info?["RewardInfo"] as JsonObject)), ["event_quest"] = Copy(State["event_quest"]) };
            };
            h["start_tutorial"] = r => new JsonObject();
            h["end_tutorial"] = r =>
            {
                var done = State["tutorials"] as JsonArray;
                bool first = !done.Any(t => Int(t) == Int(r["tid"]));
                if (first) done.Add(Int(r["tid"]));
                int carat = Int(Row("TutorialInfo", null, r["tid"].ToString())?["Carat"]);
                return new JsonObject { ["firstComplete"] = first, ["reward"] = first ? Grant(new JsonObject { ["carat"] = carat }) : new JsonObject() };
            };

            // ---- heroes
            h["summon_hero"] = r =>
            {
                int cbase = Int(r["cbase"]);
                if (Hero(cbase) != null) throw new Refusal("already summoned");
                Spend(Cost("summon_hero", r, null));
                Played("summoned");
                var hero = NewHero(cbase, InitGrade(cbase));
                // The client moves the summoned hero to its owned list itself, from `hero`: not in current.heroes.
                changed.NewHeroes.Remove(hero);
                return new JsonObject { ["hero"] = Copy(hero) };
            };
            h["evolution_hero"] = r => Improve("evolution_hero", r, hero =>
            {
                hero["grade"] = Int(hero["grade"]) + 1;
                Played("evolution");
            });
            h["promote_hero"] = r => Improve("promote_hero", r, hero =>
            {
                hero["promote"] = Int(hero["promote"]) + 1;
                hero["equipments"] = new JsonArray(false, false, false, false, false, false);
                Played("promoted");
                // GeneralInfo AddPassiveSkillByPromote: reaching its n-th promote teaches passive skill n.
                var passives = Table("GeneralInfo")?["AddPassiveSkillByPromote"] as JsonArray;
                for (int i = 0; passives != null && i < passives.Count && i + 1 < 4; i++)
                    if (Int(passives[i]) == Int(hero["promote"]) && Int(hero["skills"][i + 1]) < 1)
                        hero["skills"][i + 1] = 1;
            });
            h["wear_equipment"] = r => Improve("wear_equipment", r, hero =>
            {
                AddMaterial(r["mbase"].ToString(), -1);
                hero["equipments"][Int(r["slot_index"])] = true;
                Played("equip");
            });
            h["skill_levelup"] = r => Improve("skill_levelup", r, hero =>
            {
                AddBalance("skill_point", -1);
                hero["skills"][Int(r["skill_index"])] = Int(hero["skills"][Int(r["skill_index"])]) + 1;
                Played("skill_levelup");
            });
            h["craft_equipment"] = r =>
            {
                string id = r["mbase"].ToString();
                Spend(Cost("craft_equipment", r, null));
                AddMaterial(id, 1);
                Played("crafted");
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
                AddHeroExp(hero, Int(cost?["exp"]) * count);
                Played("train");
                return new JsonObject { ["level"] = Copy(hero["level"]), ["exp"] = Copy(hero["exp"]), ["power"] = Copy(hero["power"]) };
            };
            h["change_user_character"] = r =>
            {
                OwnedHero(r);
                Account["cbase"] = Int(r["cbase"]);
                return new JsonObject { ["cbase"] = Int(r["cbase"]) };
            };
            h["reset_skill_point"] = r => Reset("reset_skill_point", "skill_point", r);

            // ---- stages and battles
            h["start_battle"] = r =>
            {
                string stage = r["stage"].ToString();
                Spend(Cost("start_battle", r, null));
                StageLimit("entrance", stage);
                State["last_deck"] = Copy(r["deck"]) ?? new JsonArray();
                State["last_drops"] = StageDrops(stage);
                return new JsonObject { ["reward"] = new JsonObject { ["materials"] = Copy(State["last_drops"]) } };
            };
            h["battle_result"] = r =>
            {
                string stage = r["stage"].ToString();
                var reply = new JsonObject { ["clear_rank"] = Int(r["clear_rank"]) };
                var heroes = new JsonArray();
                var reward = new JsonObject { ["gold"] = 0, ["materials"] = new JsonArray(), ["heroes"] = new JsonArray() };
                State.Remove("gold_bonus");
                if (Int(r["battle_result"]) == 1)
                {
                    var records = State["stage_clear_records"].AsObject();
                    var record = records[stage] as JsonObject ?? new JsonObject { ["count"] = 0, ["star"] = 0, ["highpass"] = 0 };
                    record["count"] = Int(record["count"]) + 1;
                    record["star"] = Math.Max(Int(record["star"]), Int(r["clear_rank"]));
                    records[stage] = record;
                    reply["stage_clear_records"] = new JsonObject { [stage] = Copy(record) };
                    reply["stage_type_clear_records"] = TypeCleared(stage, 1, 0);
                    reward = Grant(StageReward(stage, Copy(State["last_drops"]) as JsonArray));
                    StageLimit("complete", stage);
                    // the gold dungeon's result screen (stages 301xx) offers this win's gold once more for carats
                    if (stage.StartsWith("301")) State["gold_bonus"] = new JsonObject { ["stage"] = stage, ["gold"] = Int(reward["gold"]) };
                }
                var row = Row("StageBaseInfo", null, stage);
                int heroExp = Int(r["battle_result"]) == 1 ? (row?["Sector"] as JsonArray ?? new JsonArray()).Sum(s => Int(s["Exp"])) : 0;
                foreach (var id in (State["last_deck"] as JsonArray ?? new JsonArray()))
                {
                    var hero = Hero(Int(id));
                    if (hero == null) continue;
                    AddHeroExp(hero, heroExp);
                    heroes.Add(new JsonObject { ["base"] = Copy(hero["base"]), ["level"] = Copy(hero["level"]), ["exp"] = Copy(hero["exp"]) });
                }
                reply["heroes"] = heroes;
                reply["reward"] = reward;
                reply["account_lv"] = Balance("level");
                reply["account_exp"] = Balance("exp");
                reply["stage_limit"] = Copy(State["stage_limit"]);
                reply["stage_type_limit"] = Copy(State["stage_type_limit"]);
                return reply;
            };
            h["highpass"] = r =>
            {
                int count = Int(r["count"]);
                string stage = r["stage"].ToString();
                Spend(Cost("highpass", r, null));
                var list = new JsonArray();
                for (int i = 0; i < count; i++)
                {
                    StageLimit("entrance", stage);
                    StageLimit("complete", stage);
                    list.Add(Grant(StageReward(stage, StageDrops(stage))));
                }
                var record = State["stage_clear_records"][stage] as JsonObject;
                if (record != null) record["highpass"] = Int(record["highpass"]) + count;
                Played("highpass", count);
                return new JsonObject
                {
                    ["account_lv"] = Balance("level"), ["account_exp"] = Balance("exp"), ["reward_list"] = list,
                    ["stage_limit"] = Copy(State["stage_limit"]), ["stage_type_limit"] = Copy(State["stage_type_limit"]),
                    ["stage_clear_records"] = record == null ? new JsonObject() : new JsonObject { [stage] = Copy(record) },
                    ["stage_type_clear_records"] = TypeCleared(stage, 0, count),
                };
            };
            h["stage_dig_reward"] = r =>
            {
                var dig = State["stage_dig_reward"].AsObject();
                string area = r["chapter_id"].ToString();
                var taken = dig[area] as JsonArray;
                if (taken == null) dig[area] = taken = new JsonArray();
                if (taken.Any(i => Int(i) == Int(r["reward_index"]))) throw new Refusal("already received");
                taken.Add(Int(r["reward_index"]));
                // The reward of the star chest is the StageDigInfo entry of the area at that index.
                var item = (Table("StageDigInfo")?[area] as JsonArray)?.ElementAtOrDefault(Int(r["reward_index"]));
                if (item == null) throw new Refusal("no reward");
                // only what it grants: the reward list shows a row for each key
                var reward = new JsonObject();
                if (Int(item["Gold"]) > 0) reward["gold"] = Int(item["Gold"]);
                if (Int(item["Carat"]) > 0) reward["carat"] = Int(item["Carat"]);
                var materials = new JsonArray();
                foreach (var m in (item["MaterialList"] as JsonArray ?? new JsonArray()))
                    materials.Add(new JsonObject { ["base"] = Int(m[0]), ["amount"] = Int(m[1]) });
                reward["materials"] = materials;
                if (Int(item["Character"]) != 0) reward["heroes"] = new JsonArray(Int(item["Character"]));
                return new JsonObject { ["reward"] = Grant(reward), ["stage_dig_reward"] = Copy(dig) };
            };
            h["get_bonus_gold_daily_stage"] = r =>
            {
                // GoldBattleResult: the won gold again (the right pile grows to twice it) for gold / 2000 carats, rounded up
                var bonus = State["gold_bonus"] as JsonObject;
                if (bonus == null || (string)bonus["stage"] != r["stage"].ToString()) throw new Refusal("no bonus gold");
                int gold = Int(bonus["gold"]);
                Spend(new JsonObject { ["carat"] = (int)Math.Ceiling(gold / 2000f) });
                State.Remove("gold_bonus");
                return new JsonObject { ["reward"] = Grant(new JsonObject { ["gold"] = gold }, false) };
            };
            h["reset_hero_stage"] = r =>
            {
                string stage = r["stage"].ToString();
                (State["stage_limit"]?["complete"] as JsonObject)?.Remove(stage);
                return Reset("reset_hero_stage", stage, r);
            };

            // ---- arena
            h["arena_status"] = r => Copy(State["arena"]).AsObject();
            h["arena_defense_deck"] = r =>
            {
                State["arena"]["defense_deck"] = Copy(r["deck"]);
                return new JsonObject();
            };
            h["start_battle_arena"] = r =>
            {
                // standby_time (set by each battle's result): till then a free entry needs its wait paid off
                var standby = (string)State["arena"]["standby_time"];
                bool waiting = standby != null && DateTime.Parse(standby).ToUniversalTime() > Clock();
                if (!waiting) r.Remove("reset_standby_time");
                else if (Int(r["over_entrance_limit"]) != 1 && Int(r["reset_standby_time"]) != 1) throw new Refusal("standby time");
                Spend(Cost("start_battle_arena", r, null));
                State["arena"].AsObject().Remove("standby_time");
                State["arena"]["entrance_count"] = Int(State["arena"]["entrance_count"]) + 1;
                // the rival: one of the seed's matchers
                var matchers = State["arena_matchers"].AsArray();
                return new JsonObject { ["matcher"] = Copy(matchers[Random.Shared.Next(matchers.Count)]) };
            };
            h["battle_result_arena"] = r =>
            {
                bool won = Int(r["battle_result"]) == 1;
                var arena = State["arena"];
                arena[won ? "win_count" : "lose_count"] = Int(arena[won ? "win_count" : "lose_count"]) + 1;
                arena["winning_streak_count"] = won ? Int(arena["winning_streak_count"]) + 1 : 0;
                arena["standby_time"] = Clock().AddSeconds(Int(Table("ArenaBaseInfo")?["EntranceStandbyTime"])).ToString("yyyy-MM-ddTHH:mm:ssZ");
                var reward = Grant(won ? Copy(State["arena_win_reward"]) as JsonObject : new JsonObject { ["medal"] = 0 });
                return new JsonObject { ["rating"] = Copy(arena["rating"]), ["reward"] = reward, ["current"] = new JsonObject { ["medal"] = Balance("medal") } };
            };
            h["arena_reward"] = r =>
            {
                // the last season's ranking is rewarded once: arena_status stops offering it
                if (!State["arena"].AsObject().Remove("preseason_ranking")) throw new Refusal("no preseason reward");
                return new JsonObject { ["reward"] = Grant(Copy(State["arena_season_reward"]) as JsonObject ?? new JsonObject { ["carat"] = 0 }) };
            };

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
                if (market == "treasure") Played("purchase_treasure_market");
                entry["expire_ts"] = NowMs() + 86400000L;
                record[id] = entry;
                var reward = market == "treasure" ? TreasureReward(goods, r) : Copy(goods["reward"]) as JsonObject;
                return new JsonObject { ["reward"] = Grant(reward), ["purchase_record"] = Copy(records) };
            };
            h["reset_purchase"] = r =>
            {
                var record = State["purchase_record"]?[(string)r["market_type"]] as JsonObject;
                if (record != null) record.Remove(r["product_id"].ToString());
                return Reset("reset_purchase", (string)r["market_type"] + ":" + r["product_id"], r);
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
                var counts = State["purchase_direct"].AsObject();
                // The n-th buy of the day is priced and filled by row n of the VIP purchase tables, as the client shows it.
                var row = Row(product == "PurchaseGold" ? "VIPPurchaseGoldInfo" : "VIPPurchaseStaminaInfo", null, (Int(counts[product]) + 1).ToString());
                if (row == null || (product != "PurchaseGold" && product != "PurchaseStamina")) throw new Refusal("no product");
                if (Int(row["VIPLevel"]) > Balance("vip_level")) throw new Refusal("vip level");
                Spend(Cost("purchase_direct", r, null));
                Grant(product == "PurchaseGold" ? new JsonObject { ["gold"] = Int(row["Gold"]?[0]?[0]) } : new JsonObject { ["stamina"] = Int(row["MainStamina"]) });
                counts[product] = Int(counts[product]) + 1;
                counts["ttl"] = 86400;
                Played(product == "PurchaseGold" ? "purchase_gold" : "purchase_stamina");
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
                // The store behind this stand-in answers unpaid: no payload verifies.
                throw new Refusal("unpaid");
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
            // the account's `subscriptings` only for a subscriber: true while today's reward is there, false once taken;
            // the client reads the key's absence as no subscription
            h["check_subscriptings"] = r => Account["subscriptings"] == null ? new JsonObject() : new JsonObject { ["subscriptings"] = Copy(Account["subscriptings"]) };
            h["subscription_reward"] = r =>
            {
                if (Account["subscriptings"] == null || !(bool)Account["subscriptings"]) throw new Refusal("no subscription reward");
                Account["subscriptings"] = false;
                return new JsonObject { ["reward"] = Grant(Copy(State["subscription_reward"]) as JsonObject ?? new JsonObject()) };
            };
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
            // slot_info holds the day's rivals; a rival is sent once found ("found", the first by the seed, the next by a
            // search once the one before is beaten), and a reset hides them all again
            h["open_invasion"] = r =>
            {
                var invasion = State["invasion"].AsObject();
                invasion["expire_ts"] = DateTime.UtcNow.AddDays(1).ToString("yyyy-MM-ddTHH:mm:ssZ");
                var reply = Copy(invasion).AsObject();
                reply["slot_info"] = new JsonArray(invasion["slot_info"].AsArray().Where(s => s["found"] != null).Select(Found).ToArray());
                return new JsonObject { ["invasion"] = reply };
            };
            h["reset_invasion"] = r =>
            {
                var reply = Reset("reset_invasion", "invasion", r);
                var invasion = State["invasion"].AsObject();
                foreach (var slot in invasion["slot_info"].AsArray().Select(s => s.AsObject()))
                {
                    slot.Remove("found");
                    slot.Remove("reward_ts");
                    slot["lose_count"] = 0;
                }
                invasion["bonus_info"] = new JsonArray();
                invasion["player_remain_info"] = new JsonArray();
                return reply;
            };
            h["search_invasion_slot"] = r =>
            {
                var found = Slot(r["slot"]);
                var before = Int(r["slot"]) > 0 ? Slot(Int(r["slot"]) - 1) : null;
                if (found["found"] != null || (before != null && before["reward_ts"] == null)) throw new Refusal("no slot to search");
                Spend(Cost("search_invasion_slot", r, null));
                found["found"] = true;
                return new JsonObject { ["searched_slot_info"] = Found(found) };
            };
            h["start_invasion"] = r => new JsonObject();
            h["result_invasion"] = r =>
            {
                var invasion = State["invasion"].AsObject();
                invasion["player_remain_info"] = Copy(r["player_remain_info"]);
                var slot = Slot(r["slot"]);
                JsonObject reward = new JsonObject();
                int result = Int(r["battle_result"]);
                // StageInvasionInfo: a loss takes BattleEnterGold * LosePillagedGoldRate (what the result window shows as
                // lost), and a win pays it back for each loss to this rival (the bar's recoverGold, the window's next win)
                var rule = Table("StageInvasionInfo");
                int lost = (int)((rule?["BattleEnterGold"]?.GetValue<double>() ?? 0) * (rule?["LosePillagedGoldRate"]?.GetValue<double>() ?? 0));
                if (result == 1)
                {
                    reward = Copy(slot["reward"]).AsObject();
                    reward["gold"] = Int(reward["gold"]) + lost * Int(slot["lose_count"]);
                    reward = Grant(reward);
                    slot["reward_ts"] = Now();
                    Played("snapshot_pvp");
                }
                else
                {
                    slot["lose_count"] = Int(slot["lose_count"]) + 1;
                    AddBalance("gold", -Math.Min(lost, Balance("gold")));
                }
                var updated = new JsonArray();
                foreach (var info in (r["player_remain_info"] as JsonArray ?? new JsonArray()))
                {
                    var hero = Hero(Int(info["base"]));
                    if (hero != null) updated.Add(new JsonObject { ["base"] = Copy(hero["base"]), ["level"] = Copy(hero["level"]), ["exp"] = Copy(hero["exp"]) });
                }
                // the stars of a win, as the stage battles count them (NormalBattleStateMachine.GetClearRank): one, and one
                // more when no hero fell; the request carries no battle time, so the time star is not given
                int rank = result == 1 ? 1 + ((r["player_remain_info"] as JsonArray ?? new JsonArray()).All(h => Int(h["remain_hp"]) > 0) ? 1 : 0) : 0;
                return new JsonObject { ["clear_rank"] = rank, ["updated_player_remain_info"] = updated, ["reward"] = reward, ["account_lv"] = Balance("level"), ["account_exp"] = Balance("exp") };
            };
            h["receive_invasion_bonus"] = r =>
            {
                // bonus_info lists the bonuses already received. Bonus n follows the third rival bar after bonus n - 1 on
                // the screen (InvasionUI), and the client opens it once those bars are beaten and bonus n - 1 is taken.
                var received = State["invasion"]["bonus_info"].AsArray();
                int index = Int(r["bonus_index"]);
                if (received.Any(b => Int(b["index"]) == index)) throw new Refusal("already received");
                var won = State["invasion"]["slot_info"].AsArray().Where(s => s["reward_ts"] != null).Select(s => Int(s["slot"])).ToList();
                if (index < 0 || index > 2 || Enumerable.Range(0, 3 * index + 3).Any(i => !won.Contains(i)) || (index > 0 && !received.Any(b => Int(b["index"]) == index - 1)))
                    throw new Refusal("bonus not opened");
                var bonus = new JsonObject { ["index"] = Int(r["bonus_index"]), ["reward_ts"] = Now() };
                received.Add(bonus);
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
                mission["end_ts"] = Clock().AddMinutes(Int(mission["duration"])).ToString("yyyy-MM-ddTHH:mm:ssZ");
                return new JsonObject { ["missions"] = new JsonObject { [r["mindex"].ToString()] = Copy(mission) } };
            };
            h["reward_mission"] = r =>
            {
                var mission = Mission(r);
                if (mission["end_ts"] == null) throw new Refusal("not started");
                // before its end time only the quick completion pays, for its carats
                var left = DateTime.Parse((string)mission["end_ts"]).ToUniversalTime() - Clock();
                if (r["direct_reward"] != null) Spend(QuickCompleteCost(mission, left));
                else if (left > TimeSpan.Zero) throw new Refusal("not finished");
                Played("mission");
                var reply = new JsonObject
                {
                    ["main_reward"] = Grant(Copy(mission["main_reward"]) as JsonObject ?? new JsonObject()),
                    ["sub_reward"] = SubConditionMet(mission) ? Grant(Copy(mission["sub_reward"]) as JsonObject ?? new JsonObject()) : new JsonObject(),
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

            // ---- guild (Guild.cs)
            GuildHandlers(h);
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
            Regenerate();                                 // the client takes the amount as it is now
            var reply = Copy(Account).AsObject();
            reply.Remove("session");
            reply.Remove("subscriptings");
            reply["curr_server_time"] = Now();
            reply["heroes"] = Copy(Heroes);
            reply["materials"] = new JsonArray(Materials.Select(m => (JsonNode)new JsonArray(int.Parse(m.Key), Int(m.Value))).ToArray());
            foreach (string key in new[] { "purchase_direct", "stage_dig_reward", "purchase_record", "cash_market_items", "subscription_infos",
                "event_quest", "stage_limit", "stage_type_limit", "stage_clear_records", "stage_type_clear_records", "account_play_record",
                "reset_limit", "quest", "missions", "mission_direct_reward", "cash_market_best_items" })
            {
                if (State[key] != null) reply[key] = Copy(State[key]);
            }
            if (Account["subscriptings"] != null) reply["subscriptings"] = Copy(Account["subscriptings"]);
            Account["session"] = Guid.NewGuid().ToString("N");
            return reply;
        }

        JsonObject CheckAttend(JsonObject request)
        {
            var attend = State["attend"].AsObject();
            // the day of the week by the server's clock, unless the state names it (a seed may fix the day)
            string today = (string)attend["today"] ?? DayKeys[(int)DateTime.UtcNow.DayOfWeek];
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
                    // the roulette stops where the server's draw says: one of its entries, each as likely
                    var prizes = attend["roulette"] as JsonArray;
                    var prize = prizes == null || prizes.Count == 0 ? null : prizes[random.Next(prizes.Count)];
                    if (prize != null)
                    {
                        reply["reward"] = new JsonObject { [(string)prize["type"]] = Int(prize["amount"]) };
                        Grant(reply["reward"].AsObject(), false);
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

        /// <summary>A reset paid as its VIP table says (see Cost); the counts of resets go back in reset_limit.</summary>
        JsonObject Reset(string protocol, string key, JsonObject request)
        {
            var limits = State["reset_limit"].AsObject();
            request["reset_count"] = Int(limits[key]);
            Spend(Cost(protocol, request, null));
            limits[key] = Int(limits[key]) + 1;
            if (key == "skill_point")
                AddBalance("skill_point", Int(State["skill_point_reset_amount"], 0));
            return new JsonObject { ["reset_limit"] = Copy(limits) };
        }

        /// <summary>
        /// Counts one entrance or completion of a stage where the client reads it: a stage with a StageTypeTimeConditionId
        /// in StageBaseInfo counts under that key in stage_type_limit, any other under its id in stage_limit.
        /// </summary>
        void StageLimit(string kind, string stage)
        {
            string typeKey = Row("StageBaseInfo", null, stage)?["StageTypeTimeConditionId"]?.ToString();
            if (typeKey != null) Limit("stage_type_limit", kind, typeKey);
            else Limit("stage_limit", kind, stage);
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

        /// <summary>
        /// Adds clears and sweeps to stage_type_clear_records under the stage's type, the first digit of its id (1 normal,
        /// 2 hero, 3 daily, 4 condition: QuestInfo.StageType); gives the changed entry for the reply.
        /// </summary>
        JsonObject TypeCleared(string stage, int clears, int highpasses)
        {
            var records = State["stage_type_clear_records"] as JsonObject;
            if (records == null) State["stage_type_clear_records"] = records = new JsonObject();
            string type = stage.Substring(0, 1);
            var entry = records[type] as JsonObject ?? new JsonObject { ["clear_count"] = 0, ["highpass"] = 0 };
            entry["clear_count"] = Int(entry["clear_count"]) + clears;
            entry["highpass"] = Int(entry["highpass"]) + highpasses;
            records[type] = entry;
            return new JsonObject { [type] = Copy(entry) };
        }

        /// <summary>The drops of a stage: its RewardList in StageBaseInfo ([[material id, count]]), as {mbase, count}.</summary>
        JsonArray StageDrops(string stage)
        {
            var drops = new JsonArray();
            foreach (var d in (Row("StageBaseInfo", null, stage)?["RewardList"] as JsonArray ?? new JsonArray()))
                drops.Add(new JsonObject { ["mbase"] = Int(d[0]), ["count"] = Int(d[1]) });
            return drops;
        }

        /// <summary>A won stage's reward from StageBaseInfo: the gold of its sectors, its AccountExp and the drops.</summary>
        JsonObject StageReward(string stage, JsonArray drops)
        {
            var row = Row("StageBaseInfo", null, stage);
            int gold = (row?["Sector"] as JsonArray ?? new JsonArray()).Sum(s => Int(s["Gold"]));
            return new JsonObject
            {
                ["gold"] = gold, ["account_exp"] = Int(row?["AccountExp"]), ["materials"] = drops ?? new JsonArray(), ["heroes"] = new JsonArray(),
            };
        }

        /// <summary>
        /// A RewardInfo block of the quest tables as a reward object: Gold, Carat, MainStamina, AccountExp, VipPoint,
        /// MaterialId ([id, count] or [[id, count], ...]) and Heroes.
        /// </summary>
        static JsonObject TableReward(JsonObject info)
        {
            var reward = new JsonObject();
            if (info == null) return reward;
            var names = new Dictionary<string, string> { ["Gold"] = "gold", ["Carat"] = "carat", ["MainStamina"] = "stamina", ["AccountExp"] = "account_exp", ["VipPoint"] = "vip_point" };
            foreach (var pair in info)
            {
                if (names.ContainsKey(pair.Key)) reward[names[pair.Key]] = Int(pair.Value);
                else if (pair.Key == "MaterialId")
                {
                    var list = pair.Value.AsArray();
                    var materials = new JsonArray();
                    foreach (var m in list.Count > 0 && list[0] is JsonArray ? list.ToArray() : new JsonNode[] { list })
                        materials.Add(new JsonObject { ["base"] = Int(m[0]), ["amount"] = Int(m[1]) });
                    reward["materials"] = materials;
                }
                else if (pair.Key == "Heroes") reward["heroes"] = Copy(pair.Value);
            }
            return reward;
        }

        /// <summary>
        /// Works out each quest's and event sub quest's `completed` from its CompleteCondition (QuestBaseInfo, QuestDailyInfo,
        /// EventQuestBaseInfo) against the player's state. True when a flag changed.
        /// </summary>
        bool Completions()
        {
            bool any = false;
            foreach (var list in new[] { "quest_list", "daily_quest_list" })
                foreach (var pair in (State["quest"]?[list] as JsonObject ?? new JsonObject()))
                    any |= SetCompleted(pair.Value.AsObject(), Row(list == "quest_list" ? "QuestBaseInfo" : "QuestDailyInfo", null, pair.Key)?["CompleteCondition"] as JsonObject);
            foreach (var quest in (State["event_quest"] as JsonObject ?? new JsonObject()))
                foreach (var sub in quest.Value.AsObject())
                    any |= SetCompleted(sub.Value.AsObject(), Row("EventQuestBaseInfo", null, quest.Key)?["SubEvents"]?[sub.Key]?["CompleteCondition"] as JsonObject);
            return any;
        }

        bool SetCompleted(JsonObject quest, JsonObject condition)
        {
            bool done = condition != null && Completed(condition, Int(quest["start_count"]));
            if (quest["completed"] != null && (bool)quest["completed"] == done) return false;
            quest["completed"] = done;
            return true;
        }

        /// <summary>One CompleteCondition against the player's state; the counts the quest tracks go above its start_count.</summary>
        bool Completed(JsonObject c, int start)
        {
            var record = State["account_play_record"];
            if (c["AccountLevel"] != null) return Balance("level") >= Int(c["AccountLevel"]);
            if (c["CollectCharacter"] != null) return Heroes.Count >= Int(c["CollectCharacter"]);
            if (c["Evolution"] != null)
            {
                // the evolutions of the hero CharacterID: its grade above the grade it joined with
                var hero = Hero(Int(c["CharacterID"]));
                return hero != null && Int(hero["grade"]) - InitGrade(Int(c["CharacterID"])) >= Int(c["Evolution"]);
            }
            if (c["ClearStageId"] != null)
            {
                // a quest's [stage ids] with ClearStageIdCount; an event's [stage id, count]
                var ids = c["ClearStageId"].AsArray();
                bool pair = c["ClearStageIdCount"] == null;
                int clears = (pair ? ids.Take(1) : ids).Sum(id => Int(State["stage_clear_records"]?[id.ToString()]?["count"]));
                return clears - start >= (pair ? Int(ids[1]) : Int(c["ClearStageIdCount"]));
            }
            if (c["ClearStageType"] != null)
                return c["ClearStageType"].AsArray().Sum(t => Int(State["stage_type_clear_records"]?[t.ToString()]?["clear_count"])) - start >= Int(c["ClearStageTypeCount"]);
            if (c["PurchaseGoldCount"] != null) return Int(record?["purchase_gold"]) - start >= Int(c["PurchaseGoldCount"]);
            if (c["IncreaseSkillLevel"] != null) return Int(record?["skill_levelup"]) - start >= Int(c["IncreaseSkillLevel"]);
            return false;
        }

        readonly Random random = new Random();

        /// <summary>
        /// A treasure box's reward: its `draws` materials (one box, or ten) drawn from its `pool` in the seed. The client
        /// sends the id of the fixed reward its category shows (MarketFixedReward): a box bought under it must be bought
        /// under the current one, and a box of several holds that fixed reward's materials among its draws.
        /// </summary>
        JsonObject TreasureReward(JsonObject goods, JsonObject request)
        {
            var materials = new JsonArray();
            int draws = Int(goods["draws"], 1);
            if (request["fixed_reward_id"] != null)
            {
                var fixedReward = State["treasure_fixed_reward"];
                if (Int(request["fixed_reward_id"]) != Int(fixedReward?["id"])) throw new Refusal("fixed reward changed");
                if (draws > 1) foreach (var m in fixedReward["reward"]["materials"].AsArray()) materials.Add(Copy(m));
            }
            var pool = goods["pool"].AsArray();
            while (materials.Count < draws) materials.Add(Copy(pool[random.Next(pool.Count)]));
            return new JsonObject { ["materials"] = materials };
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

        // a found rival as the client gets it
        static JsonNode Found(JsonNode slot)
        {
            var copy = Copy(slot).AsObject();
            copy.Remove("found");
            return copy;
        }

        JsonObject Mission(JsonObject request)
        {
            var mission = State["mission_list"]?[request["mindex"].ToString()] as JsonObject;
            if (mission == null) throw new Refusal("no mission");
            return mission;
        }

        /// <summary>
        /// The carats of a mission finished early, as missionGoing.SetCaratLabel shows them: StageMissionInfo's CaratBuyCost
        /// of its difficulty times (whole minutes left / duration)^k, k CaratBuyModulus2 below CaratBuyChangeModulus, else
        /// CaratBuyModulus1. The n-th early finish needs row n of VIPMissionQuickCompleteInfo's VIP level.
        /// </summary>
        JsonObject QuickCompleteCost(JsonObject mission, TimeSpan left)
        {
            var row = Row("VIPMissionQuickCompleteInfo", null, (Int(State["mission_direct_reward"]["count"]) + 1).ToString());
            if (row == null) throw new Refusal("quick complete limit");
            if (Int(row["VIPLevel"]) > Balance("vip_level")) throw new Refusal("vip level");
            var info = Table("StageMissionInfo");
            int minutes = (int)left.TotalMinutes, duration = Int(mission["duration"]);
            if (info == null || minutes <= 0) return null;
            double k = (double)minutes / duration < (double)info["CaratBuyChangeModulus"] ? (double)info["CaratBuyModulus2"] : (double)info["CaratBuyModulus1"];
            var costs = info["CaratBuyCost"].AsArray();
            int cost = Int(costs[Math.Min(Int(mission["difficult"]), costs.Count) - 1]);
            return new JsonObject { ["carat"] = (int)Math.Floor(cost / Math.Pow(duration, k) * Math.Pow(minutes, k)) };
        }

        static readonly Dictionary<string, string[]> SubConditionValues = new Dictionary<string, string[]>
        {
            ["gender"] = new[] { "Male", "Female" }, ["attack_type"] = new[] { "Physical", "Magical" },
            ["attack_range"] = new[] { "Melee", "Middle", "Range" },
            ["element"] = new[] { "Void", "Fire", "Water", "Wind", "Earth", "Light", "Magic" },
            ["scholarship"] = new[] { "None", "Kingdom", "Theologist", "AntiKingdom", "AntiTheologist" },
        };

        /// <summary>
        /// Whether the heroes sent meet each of the mission's sub conditions, {kind: {value index: count}} as missionReady
        /// reads them: at least count heroes whose CharacterBaseInfo field (Gender, AttackType, AttackRange, Element,
        /// Scholarship) holds that value.
        /// </summary>
        bool SubConditionMet(JsonObject mission)
        {
            var deck = (mission["deck"] as JsonArray ?? new JsonArray()).Select(id => Row("CharacterBaseInfo", null, id.ToString())).ToList();
            foreach (var kind in (mission["sub_condition"] as JsonObject ?? new JsonObject()))
                foreach (var leaf in kind.Value.AsObject())
                {
                    string field = string.Concat(kind.Key.Split('_').Select(w => char.ToUpper(w[0]) + w.Substring(1)));
                    string want = SubConditionValues.TryGetValue(kind.Key, out var values) ? values.ElementAtOrDefault(int.Parse(leaf.Key)) : null;
                    if (deck.Count(row => want != null && (string)row?[field] == want) < Int(leaf.Value)) return false;
                }
            return true;
        }

        /// <summary>Takes what the outcome costs besides the brick, then adds the brick.</summary>
        JsonObject LegoReward(JsonObject outcome)
        {
            string brick = outcome?["brick"]?.ToString();
            if (brick == null) throw new Refusal("no brick");
            outcome.Remove("brick");
            Spend(outcome);
            AddMaterial(brick, 1);
            return new JsonObject { ["reward"] = new JsonObject { ["materials"] = new JsonArray(MaterialEntry(brick)) } };
        }

        /// <summary>
        /// What a request costs where the request does not say: read from the game's data tables (DataRoot), as the client
        /// reads them before it sends the request. Null where nothing is known: the request is then free.
        /// </summary>
        JsonObject Cost(string protocol, JsonObject request, JsonObject hero)
        {
            if (DataRoot == null) return null;
            var cost = new JsonObject();
            switch (protocol)
            {
                case "summon_hero":
                {
                    // HeroManager: a hero is summoned with the soul stones of its first evolution step (its InitGrade).
                    var step = Row("CharacterEvolutionInfo", null, request["cbase"].ToString())?[InitGrade(Int(request["cbase"])).ToString()];
                    AddStones(cost, step);
                    return cost;
                }
                case "evolution_hero":
                {
                    // DetailHeroInfo / MaterialManager: the next step (grade + 1) takes its soul stones and gold.
                    var step = Row("CharacterEvolutionInfo", null, hero["base"].ToString())?[(Int(hero["grade"]) + 1).ToString()];
                    if (step == null) throw new Refusal("evolution max");
                    AddStones(cost, step);
                    cost["gold"] = Int(step["RequiredEvolutionGoldCost"]);
                    return cost;
                }
                case "promote_hero":
                {
                    // HeroPromoteTab: below CharacterPromoteMax, with every slot worn, for the gold of the current promote.
                    if (Int(hero["promote"]) >= Int(Table("GeneralInfo")?["CharacterPromoteMax"])) throw new Refusal("promote max");
                    if (hero["equipments"].AsArray().Any(e => !(bool)e)) throw new Refusal("need equipment");
                    cost["gold"] = Int(Row("CharacterPromoteInfo", null, hero["promote"].ToString())?["RequiredPromoteGoldCost"]);
                    return cost;
                }
                case "skill_levelup":
                {
                    // HeroSkillTab: SkillLevelGoldInfo row of the skill slot, entry (current level - 1).
                    string[] slots = { "ActiveSkill01", "PassiveSkill01", "PassiveSkill02", "PassiveSkill03" };
                    int index = Int(request["skill_index"]), level = Int(hero["skills"][index]);
                    var golds = Table("SkillLevelGoldInfo")?[slots[index]] as JsonArray;
                    if (level > 0 && golds != null) cost["gold"] = level <= golds.Count ? Int(golds[level - 1]) : 999999999;
                    return cost;
                }
                case "craft_equipment":
                {
                    // MaterialManager.CraftEquip: the NeedItem of EquipmentCraftInfo and its Gold.
                    var row = Row("EquipmentCraftInfo", null, request["mbase"].ToString());
                    if (row == null) throw new Refusal("not craftable");
                    var materials = new JsonObject();
                    foreach (var need in row["NeedItem"].AsArray())
                        materials[need[0].ToString()] = Int(materials[need[0].ToString()]) + Int(need[1]);
                    cost["gold"] = Int(row["Gold"]);
                    cost["materials"] = materials;
                    return cost;
                }
                case "train_hero":
                {
                    // TrainingInfo: the exp one ticket gives, at the ticket's place in Ticket[].
                    var info = Table("TrainingInfo");
                    var tickets = info?["Ticket"] as JsonArray;
                    for (int i = 0; tickets != null && i < tickets.Count; i++)
                        if (Int(tickets[i]) == Int(request["mbase"])) return new JsonObject { ["exp"] = Int(info["Exp"][i]) };
                    throw new Refusal("not a ticket");
                }
                case "start_battle":
                    // StageInfoUI: StaminaCount of the stage.
                    cost["stamina"] = Int(Row("StageBaseInfo", null, request["stage"].ToString())?["StaminaCount"]);
                    return cost;
                case "highpass":
                {
                    // StageInfoUI.QuickSearch: stamina for each run and one ancient slate (GeneralInfo.GetHighpassMaterialId)
                    // each; with use_carat the missing slates are paid at RequiredHighPassCost carats.
                    const string slate = "10104001";
                    int count = Int(request["count"]), owned = Int(Materials[slate]);
                    cost["stamina"] = Int(Row("StageBaseInfo", null, request["stage"].ToString())?["StaminaCount"]) * count;
                    int used = Int(request["use_carat"]) == 1 ? Math.Min(owned, count) : count;
                    cost["materials"] = new JsonObject { [slate] = used };
                    if (count > used) cost["carat"] = (count - used) * Int(Table("GeneralInfo")?["RequiredHighPassCost"]);
                    return cost;
                }
                case "reset_skill_point":
                case "reset_hero_stage":
                case "reset_purchase":
                {
                    // HeroSkillTab / StageInfoUI / ArenaMarketItemBox: row (resets so far + 1) of the VIP table; the arena
                    // market reset (read through VIPArenaOverEntranceInfo, which loads VIPArenaMarketResetInfo) is paid in medals.
                    string table = protocol == "reset_skill_point" ? "VIPSkillPointResetInfo" : protocol == "reset_hero_stage" ? "VIPHeroStageResetInfo" : "VIPArenaMarketResetInfo";
                    var row = Row(table, null, (Int(request["reset_count"]) + 1).ToString());
                    if (row == null) throw new Refusal("reset limit");
                    if (Int(row["VIPLevel"]) > Balance("vip_level")) throw new Refusal("vip level");
                    cost[protocol == "reset_purchase" ? "medal" : "carat"] = Int(row["Price"]);
                    return cost;
                }
                case "reset_invasion":
                {
                    // InvasionUI: VIPInvasionResetInfo has only the VIP level of each reset.
                    var row = Row("VIPInvasionResetInfo", null, (Int(request["reset_count"]) + 1).ToString());
                    if (row == null) throw new Refusal("reset limit");
                    if (Int(row["VIPLevel"]) > Balance("vip_level")) throw new Refusal("vip level");
                    return cost;
                }
                case "start_battle_arena":
                {
                    // ArenaUI: past the EntranceLimit of the arena's StageTimeInfo, entry n over the limit costs row n of
                    // VIPArenaMarketResetInfo in carats; skipping the wait costs ArenaBaseInfo.EntranceStandbyTimeReset.
                    if (Int(request["over_entrance_limit"]) == 1)
                    {
                        string time = Row("StageBaseInfo", null, "50101")?["StageTimeConditionId"]?.ToString();
                        int limit = Int(Row("StageTimeInfo", null, time)?["EntranceLimit"]);
                        var row = Row("VIPArenaMarketResetInfo", null, (Int(State["arena"]["entrance_count"]) - limit + 1).ToString());
                        if (row == null) throw new Refusal("entrance limit");
                        cost["carat"] = Int(row["Price"]);
                    }
                    else if (Int(request["reset_standby_time"]) == 1)
                        cost["carat"] = Int(Table("ArenaBaseInfo")?["EntranceStandbyTimeReset"]);
                    return cost;
                }
                case "search_invasion_slot":
                    // WantedPlayer shows StageInvasionInfo.BattleEnterGold on the search button.
                    cost["gold"] = Int(Table("StageInvasionInfo")?["BattleEnterGold"]);
                    return cost;
                case "purchase_direct":
                {
                    // PurchaseDirect: row (buys today + 1) of VIPPurchaseGoldInfo / VIPPurchaseStaminaInfo, in carats.
                    string product = (string)request["product_id"];
                    var row = Row(product == "PurchaseGold" ? "VIPPurchaseGoldInfo" : "VIPPurchaseStaminaInfo", null, (Int(State["purchase_direct"][product]) + 1).ToString());
                    cost["carat"] = Int(row?["Price"]);
                    return cost;
                }
                case "promote_lego":
                {
                    // LegoEnhance: the next promote digit (place 6) of the brick, for LegoPromoteGold[tier - 1][promote].
                    string id = request["lego_id"].ToString();
                    int tier = int.Parse(id.Substring(1, 2)), promote = int.Parse(id.Substring(6, 1));
                    if (promote >= 3) throw new Refusal("full promote");
                    cost["gold"] = Int(Table("LegoSystemInfo")?["LegoPromoteGold"]?[tier - 1]?[promote]);
                    cost["brick"] = id.Substring(0, 6) + (promote + 1) + id.Substring(7);
                    return Brick(cost);
                }
                case "fusion_lego":
                {
                    // LegoFusion: the tier digit (place 2) goes up by one, the promote and variant become "01"; the stat
                    // (place 5) is drawn as it shows the chances: the two bricks' shared stat at the grade's
                    // EvolutionProbability, the other stats of 1, 2, 3 sharing the rest; bricks of two stats give 1, 2, 3 alike.
                    var list = request["lego_list"].AsArray();
                    string first = list[0].ToString(), second = list.Count > 1 ? list[1].ToString() : first;
                    string grade = first.Substring(2, 1), shared = first.Substring(5, 1);
                    var others = new List<string> { "1", "2", "3" };
                    string stat = others[random.Next(others.Count)];
                    if (shared == second.Substring(5, 1))
                    {
                        double chance = (double?)Row("LegoFusionInfo", null, grade)?["EvolutionProbability"] ?? 0, roll = random.NextDouble();
                        others.Remove(shared);
                        stat = roll < chance ? shared : others[(int)((roll - chance) / (1 - chance) * others.Count)];
                    }
                    cost["gold"] = Int(Row("LegoFusionInfo", null, grade)?["FusionGold"]);
                    cost["brick"] = first.Substring(0, 2) + (int.Parse(grade) + 1) + first.Substring(3, 2) + stat + "01";
                    return Brick(cost);
                }
                case "change_lego":
                {
                    // LegoPopup: LegoChangeGold[tier - 1]; the brick becomes the one of the next stat (1, 2, 3) of the same
                    // tier and promote.
                    string id = request["lego_id"].ToString();
                    int tier = int.Parse(id.Substring(1, 2)), stat = int.Parse(id.Substring(5, 1));
                    if (tier >= 5) throw new Refusal("full evolution");
                    cost["gold"] = Int(Table("LegoSystemInfo")?["LegoChangeGold"]?[tier - 1]);
                    cost["brick"] = id.Substring(0, 5) + (stat % 3 + 1) + id.Substring(6);
                    return Brick(cost);
                }
            }
            return null;
        }

        /// <summary>The soul stones of one CharacterEvolutionInfo step, added to a cost.</summary>
        static void AddStones(JsonObject cost, JsonNode step)
        {
            if (step == null || step["RequiredEvolutionMaterialId"] == null) return;
            cost["materials"] = new JsonObject { [step["RequiredEvolutionMaterialId"].ToString()] = Int(step["RequiredEvolutionMaterialCount"]) };
        }

        /// <summary>A lego outcome is only given when its brick is one of LegoBaseInfo.</summary>
        JsonObject Brick(JsonObject cost)
        {
            if (Row("LegoBaseInfo", null, cost["brick"].ToString()) == null) throw new Refusal("no brick");
            return cost;
        }
    }
}
