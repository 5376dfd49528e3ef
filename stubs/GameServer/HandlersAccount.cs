// Stand-in for the game's server (account, key, start-up, daily bonus, announcements, achievements, pets, promo codes); no real game server on this machine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace StandInServer
{
    public partial class GameServer
    {
        void AddAccountRoutes()
        {
            Add("POST", "api/account/create_update_user", "", KeyKind.Register, false, CreateOrUpdateUser);
            Add("POST", "api/account/update_device_id", "", KeyKind.DeviceId, false, UpdateDeviceId);
            Add("GET", "api/security/key", "vid,did", KeyKind.Security, false, RetrieveSecretKey);
            Add("POST", "api/account/log_new_installation", "", KeyKind.Installation, false, LogNewInstallation);
            Add("POST", "api/account/save_session_timestamp", "", KeyKind.AnyKey, true, SaveSessionTimestamp);
            Add("POST", "api/account/reset_data", "", KeyKind.Session, true, ResetData);
            Add("POST", "api/game/startup_sequence", "", KeyKind.Session, true, StartupSequence);
            Add("GET", "api/character/find", "vid,did", KeyKind.None, true, c => CharacterJson(c.Account));
            Add("GET", "api/character/inventory", "vid,did,offset", KeyKind.None, true, c => A(c.Account.Inventory.Skip(c.Int("offset")).Take(100).Select(i => (JsonNode)ItemJson(i))));
            Add("GET", "api/account/daily_login_bonuses", "vid,did", KeyKind.None, true, c => A(Cat("daily_bonus").Select(d => (JsonNode)DailyBonusJson(c.Account, d, null))));
            Add("POST", "api/account/reward_daily_login_bonus", "", KeyKind.Session, true, ClaimDailyBonus);
            Add("GET", "api/dungeons/active_promotions", "vid,did", KeyKind.None, true, c => Strings(Cat("promotions")));
            Add("GET", "api/server/get_announcements", "vid,did", KeyKind.None, true, GetAnnouncements);
            Add("POST", "api/server/claim_announcement_attachments", "", KeyKind.Session, true, ClaimAnnouncement);
            Add("POST", "api/server/remove_announcement", "", KeyKind.Session, true, RemoveAnnouncement);
            Add("GET", "api/achievements/all", "vid,did", KeyKind.None, true, c => AchievementsJson(c.Account));
            Add("POST", "api/achievements/save_progress", "", KeyKind.Session, true, SaveAchievementProgress);
            Add("POST", "api/achievements/mark", "", KeyKind.Session, true, MarkAchievements);
            Add("POST", "api/achievements/claim", "", KeyKind.Session, true, ClaimAchievement);
            Add("POST", "api/pets/switch_active", "", KeyKind.Session, true, SwitchActivePet);
            Add("POST", "api/account/promotion_code", "", KeyKind.Session, true, SendPromoCode);
            Add("POST", "api/metaps/claim", "", KeyKind.Session, true, MetapsClaim);
        }

        // A vallador id the server has not seen is registered on its first signed call.
        Account AccountFor(string p_valladorId, string p_deviceId)
        {
            Account account;
            if (!Accounts.TryGetValue(p_valladorId, out account))
            {
                return NewAccount(p_valladorId, p_deviceId);
            }
            if (account.DeviceId != p_deviceId)
            {
                throw new ServerError(302, "Invalid device");
            }
            return account;
        }

        JsonNode CreateOrUpdateUser(Call p_call)
        {
            Account account = AccountFor(p_call.Get("vallador_id"), p_call.Get("device_id"));
            account.Name = p_call.Get("name");
            account.Lang = p_call.Get("lang");
            account.FacebookId = p_call.Get("facebook_id");
            account.FacebookToken = p_call.Get("facebook_token");
            if (p_call.Get("weibo_id") != string.Empty)
            {
                account.WeiboId = p_call.Get("weibo_id");
            }
            if (p_call.Get("is_tutorial") == "1")
            {
                account.OtherTutorials["name_input"] = "1";
            }
            return null;
        }

        JsonNode UpdateDeviceId(Call p_call)
        {
            Account account;
            if (Accounts.TryGetValue(p_call.Get("vallador_id"), out account))
            {
                account.DeviceId = p_call.Get("new_device_id");
            }
            else
            {
                NewAccount(p_call.Get("vallador_id"), p_call.Get("new_device_id"));
            }
            return null;
        }

        JsonNode RetrieveSecretKey(Call p_call)
        {
            Account account = AccountFor(p_call.Get("vid"), p_call.Get("did"));
            long now = Now;
            account.SecretKey = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            account.KeyExpiry = now + m_settings.SecretKeyLifetime;
            return O("secret_key", account.SecretKey, "remaining", m_settings.SecretKeyLifetime, "date_created", Date(now), "date_expiry", Date(account.KeyExpiry));
        }

        static string Date(long p_time)
        {
            return DateTimeOffset.FromUnixTimeSeconds(p_time).UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss");
        }

        JsonNode LogNewInstallation(Call p_call)
        {
            Account account;
            if (Accounts.TryGetValue(p_call.Get("vallador_id"), out account))
            {
                account.Installed = true;
            }
            return null;
        }

        JsonNode SaveSessionTimestamp(Call p_call)
        {
            long.TryParse(p_call.Get("session_timestamp"), out p_call.Account.SessionTimestamp);
            return null;
        }

        JsonNode ResetData(Call p_call)
        {
            Account old = p_call.Account;
            Account account = NewAccount(old.ValladorId, old.DeviceId);
            account.Name = old.Name;
            account.Lang = old.Lang;
            account.FacebookId = old.FacebookId;
            account.FacebookToken = old.FacebookToken;
            account.WeiboId = old.WeiboId;
            account.DeviceToken = old.DeviceToken;
            account.SecretKey = old.SecretKey;
            account.KeyExpiry = old.KeyExpiry;
            account.Friends = old.Friends;
            account.Pending = old.Pending;
            account.Blocked = old.Blocked;
            return null;
        }

        static JsonNode Flags(Dictionary<string, string> p_flags)
        {
            return p_flags.Count == 0 ? new JsonArray() : O(p_flags.SelectMany(p => new object[] { p.Key, p.Value }).ToArray());
        }

        JsonArray TakeGiftSenders(Account p_account)
        {
            JsonArray senders = A(p_account.GiftSenders.Select(s => (JsonNode)JsonValue.Create(s)));
            p_account.GiftSenders.Clear();
            return senders;
        }

        // The tutorials besides the combats whose progress the client reads back, each answered with its 0 or 1.
        static readonly string[] s_otherTutorials = { "fusion", "gacha", "gacha_premium", "pet_hunt", "equip_item", "name_input" };

        JsonNode StartupSequence(Call p_call)
        {
            Account account = p_call.Account;
            account.Lang = p_call.Get("lang");
            string today = DateTime.UtcNow.ToString("yyyy-MM-dd");
            if (account.LastLoginDate != today)
            {
                account.DailyDay = account.DailyDay % Cat("daily_bonus").Count + 1;
                account.LastLoginDate = today;
            }
            JsonArray files = A(m_settings.PatchFiles.Select(f => (JsonNode)O("asset_filename", f.AssetFilename, "asset_size", f.AssetSize,
                "asset_crc", f.AssetCrc, "asset_version", f.AssetVersion, "asset_url", f.AssetUrl)));
            JsonNode mainEvent = Cat("events").FirstOrDefault(e => Str(e["type"]) != "tutorial");
            JsonObject payload = O("game_settings", Strings(m_catalog["game_settings"]),
                "patch_info", O("server_version", m_settings.ServerVersion, "files", files),
                "store_items", Strings(Cat("store_items")),
                "unlocked_dungeons", UnlockedDungeonsJson(account),
                "events", EventsJson(account),
                "main_event", O("event_id", mainEvent == null ? string.Empty : Str(mainEvent["id"])),
                "character", CharacterJson(account),
                "inventory", A(account.Inventory.Select(i => (JsonNode)ItemJson(i))),
                "gacha", GachaJson(),
                "achievements", AchievementsJson(account),
                "finished_tutorials", Flags(account.FinishedTutorials),
                "other_tutorial_progression", O(s_otherTutorials.SelectMany(t => new object[] { t, account.OtherTutorials.GetValueOrDefault(t, "0") }).ToArray()),
                "gift_senders", TakeGiftSenders(account),
                "battle_helped", O("user_num", account.BattleHelped, "social_reward", account.BattleHelpedReward),
                "promotion_codes", A(Cat("promo_codes").Select(p => Strings(p, "code"))),
                "armor_collection", A(account.ArmorCollection.Select(s => (JsonNode)JsonValue.Create(s))));
            if (account.Pets.Count > 0)
            {
                payload["pets"] = O("unlocked", A(account.Pets.Select(p => (JsonNode)O("pet_id", p))), "active", O("pet_id", account.ActivePet));
            }
            AddPreviousLeaderboard(payload, account);
            account.BattleHelped = 0;
            account.BattleHelpedReward = 0;
            return payload;
        }

        #region Daily bonus
        JsonObject DailyBonusJson(Account p_account, JsonNode p_bonus, Item p_item)
        {
            JsonObject result = Strings(p_bonus).AsObject();
            int sequence = Int(p_bonus["sequence"]);
            result["is_active"] = "1";
            result["required_logins"] = sequence.ToString();
            result["required_logins_in_week_flag"] = "0";
            // The days of this round already claimed are marked: the client stamps them and takes the next one as today's.
            result["marked"] = N(sequence < p_account.DailyDay || sequence == p_account.DailyDay && p_account.DailyClaimDate == DateTime.UtcNow.ToString("yyyy-MM-dd"));
            result["progress"] = p_account.DailyDay.ToString();
            if (p_item != null)
            {
                // An empty value makes the client read the granted item (with its db_id) from "item".
                result["value"] = string.Empty;
                result["item"] = O("item_id", p_item.ItemId, "item_type", p_item.Type, "item_level", p_item.Level, "item_tier", p_item.Tier, "db_id", p_item.DbId);
            }
            return result;
        }

        JsonNode ClaimDailyBonus(Call p_call)
        {
            Account account = p_call.Account;
            string today = DateTime.UtcNow.ToString("yyyy-MM-dd");
            if (account.DailyDay == 0 || account.DailyClaimDate == today)
            {
                throw new ServerError(400, "Daily bonus already claimed");
            }
            account.DailyClaimDate = today;
            JsonNode bonus = Cat("daily_bonus")[account.DailyDay - 1];
            int type = Int(bonus["daily_login_bonus_type_id"]);
            string value = Str(bonus["value"]);
            Item item = null;
            switch (type)
            {
                case 5: account.Character.SocialGachaTicket += Int(bonus["value"]); break;
                case 6: account.Character.PremiumGachaTicket += Int(bonus["value"]); break;
                default: item = Reward(account, type, value, 1); break;
            }
            return DailyBonusJson(account, bonus, item);
        }

        // Grants one reward by the client's RewardsType: 1 item, 2 coins, 3 social points, 4 diamonds, 5 premium gacha ticket, 6 pet.
        Item Reward(Account p_account, int p_type, string p_value, int p_tier)
        {
            int amount;
            int.TryParse(p_value, out amount);
            switch (p_type)
            {
                case 1: return AddItem(p_account, p_value, p_tier);
                case 2: Earn(p_account, "in_game", amount); break;
                case 3: Earn(p_account, "social", amount); break;
                case 4: Earn(p_account, "premium", amount); break;
                case 5: Earn(p_account, "premium_gacha_ticket", amount); break;
                case 6: UnlockPet(p_account, p_value, false); break;
            }
            return null;
        }
        #endregion

        #region Announcements
        JsonNode GetAnnouncements(Call p_call)
        {
            Account account = p_call.Account;
            JsonArray list = A(Announcements.Where(a => !account.AnnouncementsRemoved.Contains(a.Id)).Select(a => (JsonNode)O(
                "id", a.Id, "announcement_type_id", a.TypeId, "name", a.Name, "start_date", Date(account.DateCreated), "end_date", Date(Now + 30 * 86400),
                "event_id", string.Empty,
                "message", O("id", a.Id, "announcement_id", a.Id, "title", a.Title, "body", a.Body, "lang", account.Lang, "image_key", string.Empty,
                    "image_url", string.Empty, "image_md5", string.Empty),
                "attachments", A(a.Attachments.Select(t => (JsonNode)O("id", t.Id, "announcement_id", a.Id, "announcement_attachment_type_id", t.TypeId,
                    "attachment_value", t.Value, "announcement_attachment_type_name", t.TypeName))),
                "attachment_claim", account.AnnouncementsClaimed.Contains(a.Id) ? Date(Now) : string.Empty)));
            return O("announcements", list);
        }

        Announcement FindAnnouncement(Call p_call)
        {
            Announcement announcement = Announcements.FirstOrDefault(a => a.Id == p_call.Int("announcement_id"));
            if (announcement == null || p_call.Account.AnnouncementsRemoved.Contains(announcement.Id))
            {
                throw new ServerError(400, "Announcement not found");
            }
            return announcement;
        }

        // Attachment type names: PGC diamonds, IGC coins, SC social points, Ticket premium gacha tickets, Item an item id.
        JsonNode ClaimAnnouncement(Call p_call)
        {
            Account account = p_call.Account;
            Announcement announcement = FindAnnouncement(p_call);
            if (announcement.Attachments.Count == 0 || account.AnnouncementsClaimed.Contains(announcement.Id))
            {
                throw new ServerError(400, "Nothing to claim");
            }
            account.AnnouncementsClaimed.Add(announcement.Id);
            foreach (Attachment attachment in announcement.Attachments)
            {
                int type = attachment.TypeName == "Item" ? 1 : attachment.TypeName == "IGC" ? 2 : attachment.TypeName == "SC" ? 3 : attachment.TypeName == "Ticket" ? 5 : 4;
                Reward(account, type, attachment.Value, 1);
            }
            return O("user_currencies", CurrenciesJson(account));
        }

        JsonNode RemoveAnnouncement(Call p_call)
        {
            p_call.Account.AnnouncementsRemoved.Add(FindAnnouncement(p_call).Id);
            return null;
        }
        #endregion

        #region Achievements
        JsonArray AchievementsJson(Account p_account)
        {
            return A(Cat("achievements").Select(d =>
            {
                string id = Str(d["achievement_id"]);
                int progress;
                p_account.AchievementProgress.TryGetValue(id, out progress);
                JsonObject result = Strings(d).AsObject();
                result["unlocked"] = N(progress >= Int(d["tracking"]));
                result["is_marked"] = N(p_account.AchievementsMarked.Contains(id));
                result["is_claimed"] = N(p_account.AchievementsClaimed.Contains(id));
                result["current_progress"] = progress.ToString();
                return (JsonNode)result;
            }));
        }

        JsonObject FindAchievement(string p_achievementId)
        {
            JsonNode achievement = Cat("achievements").FirstOrDefault(a => Str(a["achievement_id"]) == p_achievementId);
            if (achievement == null)
            {
                throw new ServerError(400, "Achievement not found");
            }
            return achievement.AsObject();
        }

        JsonNode SaveAchievementProgress(Call p_call)
        {
            Account account = p_call.Account;
            JsonArray result = new JsonArray();
            List<string> ids = p_call.Numbered("achievement_id", 0);
            for (int i = 0; i < ids.Count; ++i)
            {
                JsonObject achievement = FindAchievement(ids[i]);
                int progress;
                account.AchievementProgress.TryGetValue(ids[i], out progress);
                account.AchievementProgress[ids[i]] = Math.Max(progress, p_call.Int("progress" + i));
                result.Add(O("achievement_id", ids[i], "is_unlocked", account.AchievementProgress[ids[i]] >= Int(achievement["tracking"])));
            }
            return result;
        }

        JsonNode MarkAchievements(Call p_call)
        {
            foreach (string id in p_call.Numbered("achievement_id", 0))
            {
                FindAchievement(id);
                p_call.Account.AchievementsMarked.Add(id);
            }
            return null;
        }

        JsonNode ClaimAchievement(Call p_call)
        {
            Account account = p_call.Account;
            string id = p_call.Get("achievement_id");
            JsonObject achievement = FindAchievement(id);
            int progress;
            account.AchievementProgress.TryGetValue(id, out progress);
            if (progress < Int(achievement["tracking"]) || account.AchievementsClaimed.Contains(id))
            {
                throw new ServerError(400, "Achievement cannot be claimed");
            }
            account.AchievementsClaimed.Add(id);
            GainXp(account, Int(achievement["reward_xp"]));
            Earn(account, "in_game", Int(achievement["reward_igc"]));
            Earn(account, "premium", Int(achievement["diamond"]));
            foreach (string itemId in Str(achievement["item_id"]).Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                AddItem(account, itemId, 1);
            }
            foreach (string petId in Str(achievement["pet_id"]).Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                UnlockPet(account, petId, false);
            }
            JsonObject rewards = O("reward_xp", Int(achievement["reward_xp"]), "reward_igc", Int(achievement["reward_igc"]), "diamond", Int(achievement["diamond"]),
                "item_id", Str(achievement["item_id"]), "pet_id", Str(achievement["pet_id"]));
            return O("rewards", rewards, "character", CharacterJson(account), "currencies", CurrenciesJson(account));
        }
        #endregion

        #region Pets, promo codes, offer wall
        void UnlockPet(Account p_account, string p_petId, bool p_makeActive)
        {
            if (!Cat("pets").Any(p => Str(p) == p_petId))
            {
                throw new ServerError(1300, "Pet not found");
            }
            if (p_account.Pets.Contains(p_petId))
            {
                throw new ServerError(1304, "Pet already unlocked");
            }
            p_account.Pets.Add(p_petId);
            if (p_makeActive || p_account.ActivePet == string.Empty)
            {
                p_account.ActivePet = p_petId;
            }
        }

        JsonNode SwitchActivePet(Call p_call)
        {
            string petId = p_call.Get("pet_id");
            if (!p_call.Account.Pets.Contains(petId))
            {
                throw new ServerError(1300, "Pet not found");
            }
            p_call.Account.ActivePet = petId;
            return O("pet_id", petId);
        }

        JsonNode SendPromoCode(Call p_call)
        {
            Account account = p_call.Account;
            JsonObject promo = Find("promo_codes", p_call.Get("promotion_code_id"));
            if (promo == null || !string.Equals(Str(promo["code"]), p_call.Get("promotion_code").Trim(), StringComparison.OrdinalIgnoreCase))
            {
                throw new ServerError(400, "Invalid promotion code");
            }
            if (!account.UsedPromoCodes.Add(Str(promo["id"])))
            {
                throw new ServerError(400, "Promotion code already used");
            }
            Item item = Reward(account, Int(promo["type"]), Str(promo["value"]), Int(promo["tier"]));
            return O("currencies", CurrenciesJson(account), "items", item == null ? new JsonArray() : new JsonArray(ItemJson(item)));
        }

        JsonNode MetapsClaim(Call p_call)
        {
            Earn(p_call.Account, "premium", p_call.Int("rewardForUser"));
            return O("currencies", CurrenciesJson(p_call.Account));
        }
        #endregion
    }
}
