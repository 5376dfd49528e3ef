// Stand-in for the game's server (cities, dungeons, events, battle sessions); no real game server on this machine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace StandInServer
{
    public partial class GameServer
    {
        void AddDungeonRoutes()
        {
            Add("GET", "api/unlocked/cities", "vid,did", KeyKind.None, true, c => A(UnlockedCities(c.Account).Select(city => (JsonNode)O("city_id", Str(city["id"])))));
            Add("GET", "api/unlocked/dungeons", "vid,did,city", KeyKind.None, true, c => A(UnlockedDungeons(c.Account, Find("cities", c.Get("city")))));
            Add("GET", "api/dungeons/eligible_events", "vid,did", KeyKind.None, true, c => EventsJson(c.Account));
            Add("POST", "api/dungeons/start", "", KeyKind.Session, true, StartDungeon);
            Add("POST", "api/dungeons/start_event_session", "", KeyKind.Session, true, StartEvent);
            Add("POST", "api/dungeons/end", "", KeyKind.Session, true, EndDungeon);
            Add("POST", "api/dungeon/retry", "", KeyKind.Session, true, RetryBattle);
        }

        List<string> DungeonOrder()
        {
            return Cat("cities").SelectMany(city => city["dungeons"].AsArray().Select(d => Str(d))).ToList();
        }

        IEnumerable<JsonNode> UnlockedCities(Account p_account)
        {
            return Cat("cities").Where(city => city["dungeons"].AsArray().Any(d => p_account.Dungeons.ContainsKey(Str(d))));
        }

        IEnumerable<JsonNode> UnlockedDungeons(Account p_account, JsonNode p_city)
        {
            if (p_city == null)
            {
                return new JsonNode[0];
            }
            return p_city["dungeons"].AsArray().Select(d => Str(d)).Where(d => p_account.Dungeons.ContainsKey(d)).Select(d => (JsonNode)O("dungeon_id", d,
                "highest_score", p_account.Dungeons[d].HighestScore, "is_cleared", p_account.Dungeons[d].Cleared));
        }

        JsonArray UnlockedDungeonsJson(Account p_account)
        {
            return A(UnlockedCities(p_account).Select(city => (JsonNode)O("city_id", Str(city["id"]), "dungeons", A(UnlockedDungeons(p_account, city)))));
        }

        // The next unfinished tutorial event is the only one offered until all are done; then the other events.
        List<JsonNode> EligibleEvents(Account p_account)
        {
            JsonNode tutorial = Cat("events").FirstOrDefault(e => Str(e["type"]) == "tutorial" && !p_account.FinishedTutorials.ContainsKey(Str(e["id"])));
            return tutorial != null ? new List<JsonNode> { tutorial } : Cat("events").Where(e => Str(e["type"]) != "tutorial").ToList();
        }

        JsonArray EventsJson(Account p_account)
        {
            return A(EligibleEvents(p_account).Select(e => (JsonNode)O("id", Str(e["id"]), "name", Str(e["name"]), "type", Str(e["type"]), "stage", Str(e["stage"]),
                "boss_monster_id", Str(e["boss_monster_id"]), "event_city_id", Str(e["event_city_id"]), "element", Str(e["element"]),
                "num_battles", e["monsters"].AsArray().Count, "xp_multiplier", Math.Max(1, Int(e["xp_multiplier"])), "igc_reward", Int(e["igc"]),
                "is_new", !p_account.SeenEvents.Contains(Str(e["id"])), "is_cleared", p_account.ClearedEvents.Contains(Str(e["id"])),
                "end_time", Now + 7 * 86400, "image_url", string.Empty, "image_md5", string.Empty)));
        }

        // Each monster carries a chest with chest_rate percent chance, drawn from the dungeon's "loot".
        JsonObject OpenSession(Account p_account, JsonObject p_data, string p_dungeonId, string p_eventId, bool p_tutorial)
        {
            DungeonSession session = new DungeonSession { Key = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant(), DungeonId = p_dungeonId, EventId = p_eventId, IsTutorial = p_tutorial };
            JsonObject monsters = new JsonObject();
            JsonObject chests = new JsonObject();
            JsonArray loot = p_data["loot"] == null ? new JsonArray() : p_data["loot"].AsArray();
            foreach (JsonNode monster in p_data["monsters"].AsArray())
            {
                int index = session.Monsters.Count;
                session.Monsters.Add(Str(monster));
                monsters["monster_id_" + index] = Str(monster);
                Item chest = null;
                if (loot.Count > 0 && m_random.Next(100) < Int(m_catalog["chest_rate"]))
                {
                    string itemId = Str(loot[m_random.Next(loot.Count)]);
                    chest = new Item { ItemId = itemId, Type = Str(Find("items", itemId)["type"]), Tier = 1, Level = itemId.Contains("BASE") ? 0 : 1 };
                    chests["monster_id" + index] = new JsonArray(O("item_id", chest.ItemId, "item_type", chest.Type, "item_level", chest.Level, "item_tier", chest.Tier, "chest_type", "LOW"));
                }
                session.Chests.Add(chest);
            }
            p_account.Session = session;
            return O("dungeon_key", session.Key, "monster_ids", monsters, "chest_map", chests.Count == 0 ? (JsonNode)new JsonArray() : chests);
        }

        JsonNode StartDungeon(Call p_call)
        {
            Account account = p_call.Account;
            string dungeonId = p_call.Get("dungeon_id");
            JsonObject dungeon = Find("dungeons", dungeonId);
            if (dungeon == null)
            {
                throw new ServerError(1200, "Dungeon not found");
            }
            if (!account.Dungeons.ContainsKey(dungeonId))
            {
                throw new ServerError(1205, "Dungeon not unlocked");
            }
            Character c = account.Character;
            Refresh(account);
            int cost = Int(dungeon["stamina"]);
            if (c.Stamina < cost)
            {
                JsonObject data = new JsonObject { ["interval_increment"] = Setting("stamina_reset_time"), ["current_stamina"] = c.Stamina,
                    ["next_increment"] = Remaining(c.Stamina, c.MaxStamina, c.StaminaTs, Setting("stamina_reset_time")) };
                throw new ServerError(909, "Not enough stamina", data);
            }
            c.Stamina -= cost;
            return OpenSession(account, dungeon, dungeonId, null, false);
        }

        // Events cost battle points (shields) by difficulty 0/1/2; tutorial events are free.
        JsonNode StartEvent(Call p_call)
        {
            Account account = p_call.Account;
            string eventId = p_call.Get("event_id");
            JsonObject data = Find("events", eventId);
            if (data == null)
            {
                throw new ServerError(1200, "Event not found");
            }
            if (!EligibleEvents(account).Contains(data))
            {
                throw new ServerError(1204, "Event not eligible");
            }
            bool tutorial = Str(data["type"]) == "tutorial";
            if (!tutorial)
            {
                Character c = account.Character;
                Refresh(account);
                string[] costs = { "event_easy_cost", "event_normal_cost", "event_hard_cost" };
                int cost = Setting(costs[Math.Clamp(p_call.Int("difficulty"), 0, 2)]);
                if (c.Shields < cost)
                {
                    JsonObject error = new JsonObject { ["interval_increment"] = Setting("shields_reset_time"), ["current_shields"] = c.Shields,
                        ["next_increment"] = Remaining(c.Shields, c.MaxShields, c.ShieldsTs, Setting("shields_reset_time")) };
                    throw new ServerError(910, "Not enough battle points", error);
                }
                c.Shields -= cost;
            }
            account.SeenEvents.Add(eventId);
            return OpenSession(account, data, null, eventId, tutorial);
        }

        // Chests of the defeated monsters are granted; a completed run also gives xp, coins, the final loot,
        // clears the dungeon or event, unlocks the next dungeon and adds the score. The assisting friend earns social points.
        JsonNode EndDungeon(Call p_call)
        {
            Account account = p_call.Account;
            DungeonSession session = account.Session;
            if (session == null || session.Key != p_call.Get("dungeon_key"))
            {
                throw new ServerError(400, "Invalid dungeon key");
            }
            account.Session = null;
            bool win = p_call.Get("end_status") == "completed";
            JsonObject data = session.EventId != null ? Find("events", session.EventId) : Find("dungeons", session.DungeonId);
            JsonObject rewarded = new JsonObject();
            for (int i = 0; i < Math.Min(p_call.Int("monsters_defeated"), session.Chests.Count); ++i)
            {
                if (session.Chests[i] != null)
                {
                    rewarded["monster_id" + i] = ItemJson(AddItem(account, session.Chests[i].ItemId, session.Chests[i].Tier));
                }
            }
            Earn(account, "in_game", Math.Max(0, p_call.Int("dodobo_currency")));
            int xp = 0;
            if (win)
            {
                xp = Int(data["xp"]) * Math.Max(1, Int(data["xp_multiplier"]));
                Earn(account, "in_game", Int(data["igc"]));
                if (data["final_loot"] != null)
                {
                    rewarded["final_loot"] = ItemJson(AddItem(account, Str(data["final_loot"]), 1));
                }
                if (session.EventId != null)
                {
                    account.ClearedEvents.Add(session.EventId);
                    if (session.IsTutorial)
                    {
                        account.FinishedTutorials[session.EventId] = "1";
                    }
                }
                else
                {
                    DungeonProgress progress = account.Dungeons[session.DungeonId];
                    progress.Cleared = true;
                    progress.HighestScore = Math.Max(progress.HighestScore, p_call.Int("overall_score"));
                    List<string> order = DungeonOrder();
                    int next = order.IndexOf(session.DungeonId) + 1;
                    if (next < order.Count && !account.Dungeons.ContainsKey(order[next]))
                    {
                        account.Dungeons[order[next]] = new DungeonProgress();
                    }
                }
                account.Score += Math.Max(0, p_call.Int("overall_score"));
            }
            GainXp(account, xp);
            Account friend;
            string friendId = p_call.Get("assists_friend_id0");
            if (friendId != string.Empty && account.Friends.Contains(friendId) && Accounts.TryGetValue(friendId, out friend))
            {
                int reward = Setting("friend_assists_reward_amount");
                account.AssistUsed[friendId] = Now;
                friend.Character.Social += reward;
                ++friend.BattleHelped;
                friend.BattleHelpedReward += reward;
            }
            JsonObject payload = CharacterJson(account);
            payload["rewarded_items"] = rewarded.Count == 0 ? (JsonNode)new JsonArray() : rewarded;
            payload["gained_xp"] = xp.ToString();
            payload["unlocked_dungeons"] = UnlockedDungeonsJson(account);
            payload["eligible_events"] = EventsJson(account);
            payload["gift_senders"] = TakeGiftSenders(account);
            AddPreviousLeaderboard(payload, account);
            return payload;
        }

        // A retry costs combat_death_retry_cost diamonds, or is free once per warcry_cooldown when shared (sns_reward 1).
        JsonNode RetryBattle(Call p_call)
        {
            Account account = p_call.Account;
            if (account.Session == null || account.Session.Key != p_call.Get("dungeon_key"))
            {
                throw new ServerError(400, "Invalid dungeon key");
            }
            if (p_call.Get("sns_reward") == "1")
            {
                if (account.Character.NextWarcry > Now)
                {
                    throw new ServerError(915, "War cry in cool down");
                }
                account.Character.NextWarcry = Now + Int(m_catalog["warcry_cooldown"]);
            }
            else
            {
                Spend(account, "premium", Setting("combat_death_retry_cost"));
            }
            return CharacterJson(account);
        }
    }
}
