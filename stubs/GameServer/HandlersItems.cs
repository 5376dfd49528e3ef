// Stand-in for the game's server (equipment, selling, fusion, evolve, store, gacha, dragon/holy shops); no real game server on this machine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StandInServer
{
    public partial class GameServer
    {
        void AddItemRoutes()
        {
            Add("POST", "api/character/update_equipments", "", KeyKind.Session, true, UpdateEquipments);
            Add("POST", "api/character/item/multi_sell", "", KeyKind.Session, true, MultiSell);
            Add("POST", "api/fusion/start", "", KeyKind.Session, true, Fusion);
            Add("POST", "api/fusion/evolve", "", KeyKind.Session, true, Evolve);
            Add("GET", "api/store/items", "", KeyKind.None, false, c => Strings(Cat("store_items")));
            Add("POST", "api/store/purchase", "", KeyKind.Session, true, Purchase);
            Add("GET", "api/gacha/all_events", "", KeyKind.None, false, c => GachaJson());
            Add("POST", "api/gacha/play", "", KeyKind.Session, true, c => PlayGacha(c, false));
            Add("POST", "api/gacha/multi_play", "", KeyKind.Session, true, c => PlayGacha(c, true));
            Add("POST", "api/dragon_shops", "", KeyKind.Session, true, c => O("shops", Strings(Cat("dragon_shop")), "expiry", new DateTimeOffset(DateTime.UtcNow.Date.AddDays(1), TimeSpan.Zero).ToUnixTimeSeconds()));
            Add("POST", "api/dragon_shop/exchange", "", KeyKind.Session, true, c => Exchange(c, "dragon_shop", c.Get("dragon_shop_id"), "dragon_point"));
            Add("POST", "api/holy_shops", "", KeyKind.Session, true, c => Strings(Cat("holy_shop")));
            Add("POST", "api/holy_shop/exchange", "", KeyKind.Session, true, c => Exchange(c, "holy_shop", c.Get("holy_shop_id"), "holy_diamond"));
        }

        Item OwnedItem(Account p_account, string p_dbId)
        {
            Item item = GetItem(p_account, p_dbId);
            if (item == null)
            {
                throw new ServerError(400, "Item not found: " + p_dbId);
            }
            return item;
        }

        JsonNode UpdateEquipments(Call p_call)
        {
            Account account = p_call.Account;
            List<Item> items = p_call.Numbered("item", 1).Select(id => OwnedItem(account, id)).ToList();
            foreach (Item item in account.Inventory)
            {
                item.Equipped = items.Contains(item);
            }
            if (p_call.Get("is_tutorial") == "1")
            {
                account.OtherTutorials["equip_item"] = "1";
            }
            return null;
        }

        // Per item: 200 sold, 603 missing, 604 base item (cannot be sold). A sale pays the item's Cost.
        JsonNode MultiSell(Call p_call)
        {
            Account account = p_call.Account;
            JsonObject results = new JsonObject();
            List<string> ids = p_call.Numbered("item_db_id", 0);
            for (int i = 0; i < ids.Count; ++i)
            {
                Item item = GetItem(account, ids[i]);
                int code = item == null ? 603 : item.IsBase ? 604 : 200;
                if (code == 200)
                {
                    Earn(account, "in_game", Cost(item));
                    RemoveItem(account, item);
                }
                results["item_db_id" + i] = code.ToString();
            }
            return O("sell_results", results, "character", CharacterJson(account));
        }

        // Costs the base item's Cost in coins per material; each material adds its FusionXp and every
        // fusion_xp_per_level raises the level, up to the end of the tier's range.
        JsonNode Fusion(Call p_call)
        {
            Account account = p_call.Account;
            Item baseItem = OwnedItem(account, p_call.Get("base_item_db_id"));
            List<Item> materials = p_call.Numbered("item_db_id", 1).Select(id => OwnedItem(account, id)).Distinct().ToList();
            if (materials.Count == 0 || materials.Contains(baseItem))
            {
                throw new ServerError(400, "Invalid fusion materials");
            }
            Spend(account, "in_game", Cost(baseItem) * materials.Count);
            int perLevel = Int(m_catalog["fusion_xp_per_level"]);
            int end = Int(Cat("tiers")[Math.Min(baseItem.Tier, Cat("tiers").Count) - 1]["end"]);
            foreach (Item material in materials)
            {
                baseItem.FusionXp += FusionXp(material);
                RemoveItem(account, material);
            }
            while (!baseItem.IsBase && baseItem.FusionXp >= perLevel && baseItem.Level < end)
            {
                baseItem.FusionXp -= perLevel;
                ++baseItem.Level;
            }
            if (p_call.Get("is_tutorial") == "1")
            {
                account.OtherTutorials["fusion"] = "1";
            }
            return O("new_base_item", ItemJson(baseItem), "character", CharacterJson(account));
        }

        // Consumes one owned item per catalyst id of the base item, costs the base item's Cost per catalyst, raises the tier.
        JsonNode Evolve(Call p_call)
        {
            Account account = p_call.Account;
            Item baseItem = OwnedItem(account, p_call.Get("base_item_db_id"));
            JsonNode catalystList = Find("items", baseItem.ItemId)["catalysts"];
            if (baseItem.IsBase || catalystList == null || baseItem.Tier >= Cat("tiers").Count)
            {
                throw new ServerError(400, "Item cannot evolve");
            }
            List<Item> catalysts = new List<Item>();
            foreach (JsonNode id in catalystList.AsArray())
            {
                Item catalyst = account.Inventory.FirstOrDefault(i => i.ItemId == Str(id) && i != baseItem && !catalysts.Contains(i));
                if (catalyst == null)
                {
                    throw new ServerError(400, "Missing catalyst " + Str(id));
                }
                catalysts.Add(catalyst);
            }
            Spend(account, "in_game", Cost(baseItem) * catalysts.Count);
            foreach (Item catalyst in catalysts)
            {
                RemoveItem(account, catalyst);
            }
            ++baseItem.Tier;
            baseItem.Level = Int(Cat("tiers")[baseItem.Tier - 1]["start"]);
            baseItem.FusionXp = 0;
            string collectionId = CollectionId(baseItem.ItemId, baseItem.Tier);
            if (baseItem.ItemId.StartsWith("ARMOUR") && !account.ArmorCollection.Contains(collectionId))
            {
                account.ArmorCollection.Add(collectionId);
            }
            return ItemJson(baseItem);
        }

        // Store item types: 1 diamonds (billing receipt), 2 coins, 3 bag slots, 4 stamina refill, 5 battle-point refill; 2-5 cost diamonds.
        JsonNode Purchase(Call p_call)
        {
            Account account = p_call.Account;
            Character c = account.Character;
            JsonObject storeItem = Find("store_items", p_call.Get("store_item_id"));
            if (storeItem == null)
            {
                throw new ServerError(400, "Store item not found");
            }
            int denomination = Int(storeItem["denomination"]);
            int price = (int)Math.Ceiling(double.Parse(Str(storeItem["price"]), System.Globalization.CultureInfo.InvariantCulture));
            JsonArray productIds = new JsonArray();
            Refresh(account);
            switch (Int(storeItem["store_item_type_id"]))
            {
                case 1:
                    CheckReceipt(p_call, Str(storeItem["android_product_id"]));
                    Earn(account, "premium", denomination);
                    productIds.Add(Str(storeItem["android_product_id"]));
                    break;
                case 2:
                    Spend(account, "premium", price);
                    Earn(account, "in_game", denomination);
                    break;
                case 3:
                    int amount = Math.Max(1, p_call.Int("amount"));
                    if (c.MaxInventorySlots + denomination * amount > Setting("store_bag_slot_limitation"))
                    {
                        throw new ServerError(1004, "Bag slot limit reached");
                    }
                    Spend(account, "premium", price * amount);
                    c.MaxInventorySlots += denomination * amount;
                    break;
                case 4:
                    if (c.Stamina >= c.MaxStamina)
                    {
                        throw new ServerError(1001, "Stamina is full");
                    }
                    Spend(account, "premium", price);
                    c.Stamina = c.MaxStamina;
                    break;
                case 5:
                    if (c.Shields >= c.MaxShields)
                    {
                        throw new ServerError(1002, "Battle points are full");
                    }
                    Spend(account, "premium", price);
                    c.Shields = c.MaxShields;
                    break;
            }
            return O("character", CharacterJson(account), "product_id", productIds);
        }

        // A receipt is the billing order's signed JSON ("record") and its signature ("receipt_hash"): the signature
        // must be present, the JSON must name this product and an order id, and each order id is accepted once.
        void CheckReceipt(Call p_call, string p_productId)
        {
            if (p_call.Get("receipt_hash") == string.Empty)
            {
                throw new ServerError(703, "Invalid receipt hash");
            }
            JsonObject order;
            try
            {
                order = JsonNode.Parse(p_call.Get("record")) as JsonObject;
            }
            catch (JsonException)
            {
                order = null;
            }
            if (order == null || Str(order["orderId"]) == string.Empty || Str(order["productId"]) != p_productId)
            {
                throw new ServerError(1003, "Invalid receipt");
            }
            if (order["purchaseState"] != null && Int(order["purchaseState"]) != 0)
            {
                throw new ServerError(706, "Purchase canceled");
            }
            if (!m_orderIds.Add(Str(order["orderId"])))
            {
                throw new ServerError(704, "Receipt already used");
            }
        }

        JsonArray GachaJson()
        {
            return A(Cat("gacha").Select(g => Strings(g, "currency", "count", "pool")));
        }

        // Pays with a gift/premium ticket when asked, else a single draw with a held ticket of its chest (friendship or
        // premium), else with the event's currency; the tutorial draws are free.
        JsonNode PlayGacha(Call p_call, bool p_multi)
        {
            Account account = p_call.Account;
            Character c = account.Character;
            JsonObject gacha = Find("gacha", p_call.Get("gacha_id"));
            if (gacha == null || (Int(gacha["count"]) > 1) != p_multi)
            {
                throw new ServerError(1400, "Invalid gacha event");
            }
            string currency = Str(gacha["currency"]);
            string flag = currency == "premium" ? "gacha_premium" : "gacha";
            if (p_call.Get("is_use_ticket") == "1")
            {
                if (Int(gacha["is_ticket_usable"]) == 0 || c.PremiumGachaGiftTicket + c.PremiumGachaTicket == 0)
                {
                    throw new ServerError(1401, "Cannot use ticket");
                }
                if (c.PremiumGachaGiftTicket > 0)
                {
                    --c.PremiumGachaGiftTicket;
                }
                else
                {
                    --c.PremiumGachaTicket;
                }
            }
            else if (p_call.Get("is_tutorial") == "1" && !account.OtherTutorials.ContainsKey(flag))
            {
                account.OtherTutorials[flag] = "1";
            }
            else if (!p_multi && currency == "social" && c.SocialGachaTicket > 0)
            {
                --c.SocialGachaTicket;
            }
            else if (!p_multi && currency == "premium" && c.PremiumGachaTicket > 0)
            {
                --c.PremiumGachaTicket;
            }
            else
            {
                Spend(account, currency, Int(gacha["price"]));
            }
            JsonArray pool = gacha["pool"].AsArray();
            JsonArray items = new JsonArray();
            for (int i = 0; i < Int(gacha["count"]); ++i)
            {
                items.Add(ItemJson(AddItem(account, Str(pool[m_random.Next(pool.Count)]), 1)));
            }
            if (currency == "premium")
            {
                string bonus = p_multi ? "gacha_premium_multi_hd_bonus_" : "gacha_premium_single_hd_bonus_";
                Earn(account, "holy_diamond", m_random.Next(Setting(bonus + "min"), Setting(bonus + "max") + 1));
            }
            return O("character", CharacterJson(account), "items", items);
        }

        // Shop "item": "ITEM_ID^tier" gives an item, "PET_..." a pet, empty an item drawn from the premium treasure's pool.
        JsonNode Exchange(Call p_call, string p_shop, string p_id, string p_currency)
        {
            Account account = p_call.Account;
            JsonObject entry = Find(p_shop, p_id);
            if (entry == null)
            {
                throw new ServerError(400, "Shop item not found");
            }
            string reward = Str(entry["item"]);
            if (reward.StartsWith("PET") && account.Pets.Contains(reward))
            {
                throw new ServerError(1304, "Pet already unlocked");
            }
            Spend(account, p_currency, Int(entry["price"]));
            JsonObject result = O("currencies", null, "items", new JsonArray());
            if (reward.StartsWith("PET"))
            {
                UnlockPet(account, reward, false);
                result["pets"] = O("pet_id", reward);
            }
            else
            {
                if (reward == string.Empty)
                {
                    JsonArray pool = Cat("gacha").First(g => Str(g["currency"]) == "premium" && Int(g["count"]) == 1)["pool"].AsArray();
                    reward = Str(pool[m_random.Next(pool.Count)]);
                }
                string[] parts = reward.Split('^');
                result["items"].AsArray().Add(ItemJson(AddItem(account, parts[0], parts.Length > 1 ? int.Parse(parts[1]) : 1)));
            }
            result["currencies"] = CurrenciesJson(account);
            return result;
        }
    }
}
