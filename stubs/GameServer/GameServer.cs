// Stand-in for the game's server (HTTP listener, routing, envelope, checksum); no real game server on this machine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace StandInServer
{
    public partial class GameServer
    {
        enum KeyKind { None, Session, AnyKey, Register, DeviceId, Security, Installation }

        class Route
        {
            public string Method;
            public string Path;
            public string[] Args;
            public KeyKind Key;
            public bool NeedsAccount;
            public Func<Call, JsonNode> Handler;
        }

        class Call
        {
            public string Path;
            public List<KeyValuePair<string, string>> Fields = new List<KeyValuePair<string, string>>();
            public Dictionary<string, string> Args = new Dictionary<string, string>();
            public Account Account;

            public string this[string p_name]
            {
                get
                {
                    foreach (KeyValuePair<string, string> field in Fields)
                    {
                        if (field.Key == p_name)
                        {
                            return field.Value;
                        }
                    }
                    string value;
                    return Args.TryGetValue(p_name, out value) ? value : null;
                }
            }

            public string Get(string p_name)
            {
                return this[p_name] ?? string.Empty;
            }

            public int Int(string p_name)
            {
                int value;
                int.TryParse(this[p_name], NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
                return value;
            }

            // The form's values in the order sent, without ts and checksum: what the client signs.
            public string Joined()
            {
                return string.Join("|", Fields.Where(f => f.Key != "ts" && f.Key != "checksum").Select(f => f.Value));
            }

            public List<string> Numbered(string p_prefix, int p_first)
            {
                List<string> values = new List<string>();
                for (int i = p_first; this[p_prefix + i] != null; ++i)
                {
                    values.Add(this[p_prefix + i]);
                }
                return values;
            }
        }

        class ServerError : Exception
        {
            public int Code;
            public JsonObject Detail;

            public ServerError(int p_code, string p_message, JsonObject p_data = null) : base(p_message)
            {
                Code = p_code;
                Detail = p_data;
            }
        }

        static readonly JsonSerializerOptions s_json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        readonly GameServerSettings m_settings;
        readonly object m_lock = new object();
        readonly List<Route> m_routes = new List<Route>();
        readonly Random m_random;
        readonly JsonObject m_catalog;
        readonly HashSet<string> m_orderIds = new HashSet<string>();
        HttpListener m_listener;

        public Dictionary<string, Account> Accounts = new Dictionary<string, Account>();
        public List<Announcement> Announcements = new List<Announcement>();

        public GameServer(GameServerSettings p_settings)
        {
            m_settings = p_settings;
            m_random = new Random(p_settings.RandomSeed);
            string path = p_settings.CatalogPath ?? Path.Combine(AppContext.BaseDirectory, "catalog.json");
            m_catalog = JsonNode.Parse(File.ReadAllText(path)).AsObject();
            foreach (JsonNode node in Cat("announcements"))
            {
                Announcement announcement = new Announcement { Id = Int(node["id"]), TypeId = Int(node["announcement_type_id"]), Name = Str(node["name"]), Title = Str(node["title"]), Body = Str(node["body"]) };
                foreach (JsonNode attachment in node["attachments"].AsArray())
                {
                    announcement.Attachments.Add(new Attachment { Id = Int(attachment["id"]), TypeId = Int(attachment["type_id"]), TypeName = Str(attachment["type_name"]), Value = Str(attachment["value"]) });
                }
                Announcements.Add(announcement);
            }
            AddRoutes();
        }

        public GameServerSettings Settings { get { return m_settings; } }
        public int Port { get; private set; }
        public string CheckUrl { get { return "http://127.0.0.1:" + Port + "/check/"; } }
        public string ServiceUrl { get { return "http://127.0.0.1:" + Port + "/" + m_settings.AppVersion + "/"; } }
        public string NotifyUrl { get { return "http://127.0.0.1:" + Port + "/notify/"; } }

        public void Start()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            m_listener = new HttpListener();
            m_listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            m_listener.Start();
            Task.Run(Serve);
        }

        public void Stop()
        {
            if (m_listener != null)
            {
                m_listener.Close();
                m_listener = null;
            }
        }

        // A registered account with a character, e.g. a second player to befriend.
        public Account AddAccount(string p_valladorId, string p_deviceId, string p_name)
        {
            lock (m_lock)
            {
                Account account = NewAccount(p_valladorId, p_deviceId);
                account.Name = p_name;
                return account;
            }
        }

        async Task Serve()
        {
            HttpListener listener = m_listener;
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                lock (m_lock)
                {
                    try
                    {
                        Answer(context);
                    }
                    catch (HttpListenerException)
                    {
                    }
                }
            }
        }

        void Answer(HttpListenerContext p_context)
        {
            HttpListenerRequest request = p_context.Request;
            string path = request.Url.AbsolutePath;
            string body;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            int code;
            string text;
            string servicePath = "/" + m_settings.AppVersion + "/";
            if (path == "/check/")
            {
                code = 200;
                JsonObject check = new JsonObject { ["code"] = 200 };
                check["maintenance"] = N(m_settings.Maintenance);
                check["minimum_version"] = m_settings.MinimumVersion;
                text = check.ToJsonString(s_json);
            }
            else if (path == "/notify/user/set_device_token")
            {
                code = 200;
                Call call = new Call { Fields = ParseForm(body) };
                Account account;
                if (Accounts.TryGetValue(call.Get("vallador_id"), out account))
                {
                    account.DeviceToken = call.Get("token");
                }
                text = "[{\"code\":200,\"message\":\"OK\"}]";
            }
            else if (path.StartsWith(servicePath))
            {
                Call call = new Call { Path = path.Substring(servicePath.Length), Fields = ParseForm(body) };
                JsonObject envelope = Service(request.HttpMethod, call, request.QueryString["ts"], request.QueryString["checksum"]);
                code = (int)envelope["code"];
                text = envelope.ToJsonString(s_json);
                path = call.Path;
            }
            else
            {
                code = 404;
                text = "{\"code\":404,\"message\":\"Not found\"}";
            }
            Console.WriteLine("[GameServer] " + request.HttpMethod + " " + path + " -> " + code);
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            p_context.Response.StatusCode = code == 404 ? 404 : 200;
            p_context.Response.ContentType = "application/json; charset=utf-8";
            p_context.Response.ContentLength64 = bytes.Length;
            p_context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            p_context.Response.Close();
        }

        static List<KeyValuePair<string, string>> ParseForm(string p_body)
        {
            List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
            foreach (string pair in p_body.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                string name = equals < 0 ? pair : pair.Substring(0, equals);
                string value = equals < 0 ? string.Empty : pair.Substring(equals + 1);
                fields.Add(new KeyValuePair<string, string>(Unescape(name), Unescape(value)));
            }
            return fields;
        }

        static string Unescape(string p_text)
        {
            return Uri.UnescapeDataString(p_text.Replace('+', ' '));
        }

        JsonObject Service(string p_method, Call p_call, string p_queryTs, string p_queryChecksum)
        {
            Route route = null;
            foreach (Route candidate in m_routes)
            {
                if (candidate.Method != p_method || !(p_call.Path == candidate.Path || p_call.Path.StartsWith(candidate.Path + "/")))
                {
                    continue;
                }
                string rest = p_call.Path.Length > candidate.Path.Length ? p_call.Path.Substring(candidate.Path.Length + 1) : string.Empty;
                string[] segments = rest.Length == 0 ? new string[0] : rest.Split('/');
                if (segments.Length == candidate.Args.Length)
                {
                    for (int i = 0; i < segments.Length; ++i)
                    {
                        p_call.Args[candidate.Args[i]] = Uri.UnescapeDataString(segments[i]);
                    }
                    route = candidate;
                    break;
                }
            }
            try
            {
                if (route == null)
                {
                    throw new ServerError(404, "Unknown command");
                }
                Verify(route, p_call, p_queryTs, p_queryChecksum);
                CloseWeek();
                // A retry (same request_id and fields as the last call of this command) gets the same answer again.
                JsonNode payload;
                bool replayable = p_call.Account != null && !string.IsNullOrEmpty(p_call["request_id"]);
                string request = p_call.Joined() + "\n";
                string cached;
                if (replayable && p_call.Account.Responses.TryGetValue(route.Path, out cached) && cached.StartsWith(request))
                {
                    payload = JsonNode.Parse(cached.Substring(request.Length));
                }
                else
                {
                    payload = route.Handler(p_call);
                    if (replayable)
                    {
                        p_call.Account.Responses[route.Path] = request + (payload == null ? "null" : payload.ToJsonString());
                    }
                }
                JsonObject envelope = new JsonObject { ["code"] = 200, ["message"] = "OK", ["ts"] = Now.ToString() };
                envelope["payload"] = payload;
                return envelope;
            }
            catch (ServerError error)
            {
                JsonObject envelope = new JsonObject { ["code"] = error.Code, ["message"] = error.Message, ["ts"] = Now.ToString() };
                if (error.Detail != null)
                {
                    envelope["data"] = error.Detail;
                }
                return envelope;
            }
            catch (Exception exception)
            {
                Console.WriteLine("[GameServer] " + p_call.Path + ": " + exception);
                return new JsonObject { ["code"] = 9500, ["message"] = "Internal server error", ["ts"] = Now.ToString() };
            }
        }

        void Verify(Route p_route, Call p_call, string p_queryTs, string p_queryChecksum)
        {
            string valladorId = p_call.Get("vallador_id");
            string deviceId = p_call.Get("device_id");
            if (valladorId == string.Empty)
            {
                valladorId = p_call.Get("vid");
                deviceId = p_call.Get("did");
            }
            if (p_route.NeedsAccount)
            {
                Account account;
                if (!Accounts.TryGetValue(valladorId, out account))
                {
                    throw new ServerError(300, "User not found");
                }
                if (deviceId != account.DeviceId)
                {
                    throw new ServerError(302, "Invalid device");
                }
                p_call.Account = account;
            }
            if (p_route.Key == KeyKind.None)
            {
                return;
            }
            string ts = p_route.Key == KeyKind.Security ? p_queryTs : p_call["ts"];
            string checksum = p_route.Key == KeyKind.Security ? p_queryChecksum : p_call["checksum"];
            string text;
            if (p_route.Key == KeyKind.Security)
            {
                text = valladorId + "|" + deviceId + "|" + ts;
            }
            else
            {
                text = p_call.Joined() + "|" + ts;
            }
            string key;
            switch (p_route.Key)
            {
                case KeyKind.Register: key = m_settings.FixedKeyAccountRegister; break;
                case KeyKind.DeviceId: key = m_settings.FixedKeyUpdateDeviceId; break;
                case KeyKind.Security: key = m_settings.FixedKeySecurityKey; break;
                case KeyKind.Installation: key = m_settings.FixedKeyNewInstallation; break;
                default: key = p_call.Account.SecretKey; break;
            }
            if (checksum == null || ts == null || checksum != Checksum(text, key ?? string.Empty))
            {
                throw new ServerError(101, "Invalid checksum");
            }
            long time;
            if (!long.TryParse(ts, out time) || Math.Abs(Now - time) > m_settings.ChecksumLifetime)
            {
                throw new ServerError(102, "Checksum expired");
            }
            if (p_route.Key == KeyKind.Session && (p_call.Account.SecretKey == string.Empty || Now >= p_call.Account.KeyExpiry))
            {
                throw new ServerError(100, "Secret key expired");
            }
        }

        void Add(string p_method, string p_path, string p_args, KeyKind p_key, bool p_needsAccount, Func<Call, JsonNode> p_handler)
        {
            string[] args = p_args.Length == 0 ? new string[0] : p_args.Split(',');
            m_routes.Add(new Route { Method = p_method, Path = p_path, Args = args, Key = p_key, NeedsAccount = p_needsAccount, Handler = p_handler });
        }

        void AddRoutes()
        {
            AddAccountRoutes();
            AddSocialRoutes();
            AddItemRoutes();
            AddDungeonRoutes();
        }

        public static string Checksum(string p_text, string p_key)
        {
            using (HMACSHA512 hmac = new HMACSHA512(Encoding.UTF8.GetBytes(p_key)))
            {
                return Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(p_text))).ToLowerInvariant();
            }
        }

        static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }

        #region JSON helpers
        // Every scalar the client reads goes through JSONObject.str, so numbers and flags are sent as strings.
        static JsonNode N(object p_value)
        {
            if (p_value == null)
            {
                return null;
            }
            if (p_value is JsonNode)
            {
                return (JsonNode)p_value;
            }
            if (p_value is bool)
            {
                return JsonValue.Create((bool)p_value ? "1" : "0");
            }
            if (p_value is IFormattable)
            {
                return JsonValue.Create(((IFormattable)p_value).ToString(null, CultureInfo.InvariantCulture));
            }
            return JsonValue.Create(p_value.ToString());
        }

        static JsonObject O(params object[] p_pairs)
        {
            JsonObject result = new JsonObject();
            for (int i = 0; i < p_pairs.Length; i += 2)
            {
                result[(string)p_pairs[i]] = N(p_pairs[i + 1]);
            }
            return result;
        }

        static JsonArray A(IEnumerable<JsonNode> p_nodes)
        {
            JsonArray result = new JsonArray();
            foreach (JsonNode node in p_nodes)
            {
                result.Add(node);
            }
            return result;
        }

        // Copy of a catalog node with every scalar as a string, leaving out the server-only keys.
        static JsonNode Strings(JsonNode p_node, params string[] p_skip)
        {
            if (p_node is JsonObject)
            {
                JsonObject result = new JsonObject();
                foreach (KeyValuePair<string, JsonNode> pair in (JsonObject)p_node)
                {
                    if (!p_skip.Contains(pair.Key))
                    {
                        result[pair.Key] = Strings(pair.Value);
                    }
                }
                return result;
            }
            if (p_node is JsonArray)
            {
                return A(((JsonArray)p_node).Select(n => Strings(n)));
            }
            return p_node == null ? null : JsonValue.Create(Str(p_node));
        }

        static string Str(JsonNode p_node)
        {
            if (p_node == null)
            {
                return string.Empty;
            }
            switch (p_node.GetValueKind())
            {
                case JsonValueKind.String: return p_node.GetValue<string>();
                case JsonValueKind.True: return "1";
                case JsonValueKind.False: return "0";
                default: return p_node.ToJsonString();
            }
        }

        static int Int(JsonNode p_node)
        {
            double value;
            double.TryParse(Str(p_node), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
            return (int)value;
        }

        JsonArray Cat(string p_name)
        {
            return m_catalog[p_name].AsArray();
        }

        JsonObject Find(string p_list, string p_id)
        {
            foreach (JsonNode node in Cat(p_list))
            {
                if (Str(node["id"]) == p_id)
                {
                    return node.AsObject();
                }
            }
            return null;
        }

        int Setting(string p_name)
        {
            return Int(m_catalog["game_settings"]["core_game_setting_" + p_name]);
        }
        #endregion

        #region Player state helpers
        Account NewAccount(string p_valladorId, string p_deviceId)
        {
            Account account = new Account { ValladorId = p_valladorId, DeviceId = p_deviceId, DateCreated = Now };
            JsonNode start = m_catalog["new_character"];
            Character c = account.Character;
            c.InGame = Int(start["in_game"]);
            c.Premium = Int(start["premium"]);
            c.Social = Int(start["social"]);
            c.MaxInventorySlots = Int(start["max_inventory_slots"]);
            c.FriendLimit = Int(start["friend_limit"]);
            ApplyLevel(account);
            c.Stamina = c.MaxStamina;
            c.Shields = c.MaxShields;
            c.StaminaTs = c.ShieldsTs = Now;
            foreach (JsonNode id in start["items"].AsArray())
            {
                AddItem(account, Str(id), 1).Equipped = true;
            }
            account.Dungeons[Str(start["dungeon"])] = new DungeonProgress();
            // Every player has a pet from the start: the client reads an empty unlocked list as invalid.
            UnlockPet(account, Str(start["pet"]), true);
            Accounts[p_valladorId] = account;
            return account;
        }

        JsonObject LevelRow(int p_level)
        {
            JsonArray levels = Cat("levels");
            return levels[Math.Clamp(p_level, 1, levels.Count) - 1].AsObject();
        }

        void ApplyLevel(Account p_account)
        {
            JsonObject row = LevelRow(p_account.Character.Level);
            p_account.Character.MaxStamina = Int(row["max_stamina"]);
            p_account.Character.MaxShields = Int(row["max_shields"]);
        }

        // Experience is cumulative; a level is left once it reaches that level's "xp". A level-up refills stamina.
        void GainXp(Account p_account, int p_xp)
        {
            Character c = p_account.Character;
            c.Exp += p_xp;
            while (c.Level < Cat("levels").Count && c.Exp >= Int(LevelRow(c.Level)["xp"]))
            {
                ++c.Level;
                ApplyLevel(p_account);
                c.Stamina = Math.Max(c.Stamina, c.MaxStamina);
            }
        }

        void Refresh(Account p_account)
        {
            Character c = p_account.Character;
            Regenerate(ref c.Stamina, c.MaxStamina, ref c.StaminaTs, Setting("stamina_reset_time"));
            Regenerate(ref c.Shields, c.MaxShields, ref c.ShieldsTs, Setting("shields_reset_time"));
        }

        static void Regenerate(ref int p_value, int p_max, ref long p_ts, int p_interval)
        {
            long now = Now;
            if (p_value >= p_max || p_interval <= 0)
            {
                p_ts = now;
                return;
            }
            long steps = (now - p_ts) / p_interval;
            if (steps > 0)
            {
                p_value = (int)Math.Min(p_max, p_value + steps);
                p_ts = p_value >= p_max ? now : p_ts + steps * p_interval;
            }
        }

        static long Remaining(int p_value, int p_max, long p_ts, int p_interval)
        {
            return p_value >= p_max ? 0 : Math.Max(1, p_ts + p_interval - Now);
        }

        // Gives the player an item as the game's rewards do (a test may use it to fill a bag).
        public Item AddItem(Account p_account, string p_itemId, int p_tier)
        {
            JsonObject data = Find("items", p_itemId);
            Item item = new Item { DbId = (p_account.NextDbId++).ToString(), ItemId = p_itemId, Type = Str(data["type"]), Tier = Math.Max(1, p_tier) };
            item.Level = item.IsBase ? 0 : Int(Cat("tiers")[Math.Min(item.Tier, Cat("tiers").Count) - 1]["start"]);
            p_account.Inventory.Add(item);
            string collectionId = CollectionId(p_itemId, item.Tier);
            if (p_itemId.StartsWith("ARMOUR") && !item.IsBase && !p_account.ArmorCollection.Contains(collectionId))
            {
                p_account.ArmorCollection.Add(collectionId);
            }
            return item;
        }

        // The client keys a collected piece by its item id without the skill suffix and its tier
        // (ServerInventoryItem.collectionId), e.g. "ARMOUR_HELM_IRON^1".
        static string CollectionId(string p_itemId, int p_tier)
        {
            return p_itemId.Substring(0, p_itemId.LastIndexOf('_')) + "^" + p_tier;
        }

        JsonNode TierRow(int p_tier)
        {
            return Cat("tiers")[Math.Clamp(p_tier, 1, Cat("tiers").Count) - 1];
        }

        // The item's level within its tier, as the client counts it (ItemDetails.Level).
        int TierLevel(Item p_item)
        {
            return Math.Max(0, p_item.Level - Int(TierRow(p_item.Tier)["start"]) + 1);
        }

        // What the client shows as the item's price (ItemDetails.Cost): an essence its price, equipment
        // 10 x tier x level in the tier. Selling pays it; fusing and evolving cost it per material.
        int Cost(Item p_item)
        {
            return p_item.Type == "essence" ? Int(Find("items", p_item.ItemId)["price"]) : 10 * p_item.Tier * TierLevel(p_item);
        }

        // The fusion XP a material gives, as the client counts it (ItemDetails.XPForFusion): an essence its
        // fusion_xp, equipment its tier's start_xp plus xp_per_level for each level above the first, at least 1.
        int FusionXp(Item p_item)
        {
            JsonNode tier = TierRow(p_item.Tier);
            return p_item.Type == "essence" ? Int(Find("items", p_item.ItemId)["fusion_xp"]) : Math.Max(1, Int(tier["start_xp"]) + Int(tier["xp_per_level"]) * (TierLevel(p_item) - 1));
        }

        Item GetItem(Account p_account, string p_dbId)
        {
            return p_account.Inventory.FirstOrDefault(i => i.DbId == p_dbId);
        }

        // Removing an equipped item puts the base item of its part back on.
        void RemoveItem(Account p_account, Item p_item)
        {
            p_account.Inventory.Remove(p_item);
            if (p_item.Equipped)
            {
                Item baseItem = p_account.Inventory.FirstOrDefault(i => i.IsBase && i.Type == p_item.Type);
                if (baseItem != null)
                {
                    baseItem.Equipped = true;
                }
            }
        }

        void Spend(Account p_account, string p_currency, int p_amount)
        {
            Character c = p_account.Character;
            int have = p_currency == "premium" ? c.Premium : p_currency == "social" ? c.Social : p_currency == "dragon_point" ? c.DragonPoint : p_currency == "holy_diamond" ? c.HolyDiamond : c.InGame;
            if (have < p_amount)
            {
                throw new ServerError(700, "Not enough currency");
            }
            Earn(p_account, p_currency, -p_amount);
        }

        static void Earn(Account p_account, string p_currency, int p_amount)
        {
            Character c = p_account.Character;
            switch (p_currency)
            {
                case "premium": c.Premium += p_amount; break;
                case "social": c.Social += p_amount; break;
                case "dragon_point": c.DragonPoint += p_amount; break;
                case "holy_diamond": c.HolyDiamond += p_amount; break;
                case "premium_gacha_ticket": c.PremiumGachaTicket += p_amount; break;
                default: c.InGame += p_amount; break;
            }
        }

        List<Account> Ranking(IEnumerable<Account> p_accounts)
        {
            return p_accounts.OrderByDescending(a => a.Score).ThenBy(a => a.ValladorId, StringComparer.Ordinal).ToList();
        }

        JsonObject CurrenciesJson(Account p_account)
        {
            Character c = p_account.Character;
            return O("in_game", c.InGame, "premium", c.Premium, "social", c.Social, "premium_gacha_ticket", c.PremiumGachaTicket,
                "premium_gacha_gift_ticket", c.PremiumGachaGiftTicket, "social_gacha_ticket", c.SocialGachaTicket, "medal", c.Medal,
                "dragon_point", c.DragonPoint, "holy_diamond", c.HolyDiamond);
        }

        static JsonObject ItemJson(Item p_item)
        {
            return O("db_id", p_item.DbId, "item_id", p_item.ItemId, "item_type", p_item.Type, "item_level", p_item.Level,
                "item_tier", p_item.Tier, "fusion_xp", p_item.FusionXp, "is_equipped", p_item.Equipped);
        }

        // The used slots count the five base items too: the client takes them off (InventoryManager.OccupiedSpaceOnDisplay).
        JsonObject CharacterJson(Account p_account)
        {
            Refresh(p_account);
            Character c = p_account.Character;
            JsonObject row = LevelRow(c.Level);
            JsonArray equipments = A(p_account.Inventory.Where(i => i.Equipped).Select(i => (JsonNode)O("item_type", i.Type, "db_id", i.DbId, "item_id", i.ItemId, "item_level", i.Level, "item_tier", i.Tier)));
            JsonObject result = O("id", p_account.ValladorId, "vallador_id", p_account.ValladorId, "facebook_id", p_account.FacebookId,
                "weibo_id", p_account.WeiboId, "name", p_account.Name, "active_title", string.Empty, "level", c.Level, "exp", c.Exp,
                "strength", Int(row["strength"]), "agility", Int(row["agility"]), "constitution", Int(row["constitution"]),
                "date_created", p_account.DateCreated, "date_updated", Now, "max_inventory_slots", c.MaxInventorySlots,
                "used_inventory_slots", p_account.Inventory.Count, "max_stamina", c.MaxStamina, "max_shields", c.MaxShields,
                "stamina", c.Stamina, "shields", c.Shields, "IAPban", c.IAPBan,
                "last_stamina_refreshed_ts", Remaining(c.Stamina, c.MaxStamina, c.StaminaTs, Setting("stamina_reset_time")),
                "last_shields_refreshed_ts", Remaining(c.Shields, c.MaxShields, c.ShieldsTs, Setting("shields_reset_time")),
                "next_warcry", Math.Max(0, c.NextWarcry - Now), "total_friend_count", p_account.Friends.Count, "friend_limit", c.FriendLimit,
                "pending_friends_count", p_account.Pending.Count, "currencies", CurrenciesJson(p_account), "equipments", equipments,
                "leaderboard", O("rank", Ranking(Accounts.Values).IndexOf(p_account) + 1, "score", p_account.Score));
            if (p_account.ActivePet != string.Empty)
            {
                result["active_pet"] = O("pet_id", p_account.ActivePet);
            }
            return result;
        }
        #endregion
    }
}
