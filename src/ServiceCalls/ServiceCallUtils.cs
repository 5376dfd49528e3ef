/*
 * Converts JSON payloads returned by the game's services into client model objects, and pushes
 * some of them into singleton managers. Most methods take a JSONObject and then do one of three
 * things: fill a caller-supplied object by ref, append to a caller-supplied list or dictionary, or
 * build and return a new value. Nearly every field is read through GetStringField and GetField<T>,
 * which both go through IsValidPayload. A missing or unparsable field therefore becomes an empty
 * string or the type's default, with a logged warning, instead of an error. The store, patch and
 * leaderboard rank readers use the indexer and Parse directly, so they depend on the field being
 * present and well formed. The leaderboard and tutorial parsers write straight into the
 * LeaderboardManager, PlayerDataManager and TutorialManager instances, and the last block turns
 * service handles into error codes and display strings.
 */
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using Models;
using ServiceHandle = Services.ServiceHandle;
using ConnectionResults = Services.ConnectionResults;
using UnityEngine;
using System;

namespace ServiceCalls
{
    /// <summary>
    /// Stateless collection of static helpers with no fields, so each result depends only on the
    /// arguments and on the singleton managers that some methods read or write.
    /// </summary>
    public class ServiceCallUtils
    {
        /// <summary>
        /// Gatekeeper used by almost every parser here and by GetStringField. Null and NULL-typed
        /// payloads are invalid, and arrays and objects must hold at least one element. Any other
        /// node type, such as a string, number or boolean, is accepted as-is. For example, an empty
        /// object {} gives false, [1] gives true, and a bare string node gives true even when its
        /// text is empty.
        /// </summary>
        public static bool IsValidPayload(JSONObject p_payload)
        {
            bool bRet = false;

            if (p_payload != null)
            {
                switch (p_payload.type)
                {
                    case JSONObject.Type.ARRAY:
                        // Both checks must agree that the array holds something before the payload
                        // counts as usable.
                        bRet = !p_payload.IsEmptyArray() && p_payload.Count > 0;
                        break;

                    case JSONObject.Type.OBJECT:
                        bRet = p_payload.Count > 0;
                        break;

                    case JSONObject.Type.NULL:
                        // Explicitly assign to NULL case to make it not act as a default case
                        break;

                    default:
                        bRet = true;
                        break;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Copies a character node into an existing CharacterAccountDetails; only the per-slot
        /// equipment entries are newly created. An invalid payload or a null target returns with
        /// the target untouched. Every scalar field is overwritten, so a field missing from the
        /// payload resets to an empty string or 0 instead of keeping its old value.
        /// </summary>
        public static void SetCharacterFromPayload(JSONObject p_payload, ref CharacterAccountDetails p_character)
        {
            if (!IsValidPayload(p_payload) || p_character == null)
            {
                return;
            }

            p_character.id = GetStringField(p_payload, "id", string.Empty);
            p_character.vallador_id = GetStringField(p_payload, "vallador_id", string.Empty);

            // Social Media Id integration
            p_character.fbid = GetStringField(p_payload, "facebook_id", string.Empty);
            p_character.wbid = GetStringField(p_payload, "weibo_id", string.Empty);
            // End

            p_character.name = GetStringField(p_payload, "name", string.Empty);
            p_character.title = GetStringField(p_payload, "active_title", string.Empty);
            p_character.level = GetField<int>(p_payload, "level");
            p_character.exp = GetField<int>(p_payload, "exp");
            p_character.strength = GetField<int>(p_payload, "strength");
            p_character.agility = GetField<int>(p_payload, "agility");
            p_character.constitution = GetField<int>(p_payload, "constitution");
            p_character.date_created = GetStringField(p_payload, "date_created", string.Empty);
            p_character.date_updated = GetStringField(p_payload, "date_updated", string.Empty);
            p_character.max_inventory_slots = GetField<int>(p_payload, "max_inventory_slots");
            p_character.used_inventory_slots = GetField<int>(p_payload, "used_inventory_slots");
            p_character.max_stamina = GetField<int>(p_payload, "max_stamina");
            p_character.max_shields = GetField<int>(p_payload, "max_shields");

            // Stamina and shields
            p_character.stamina = GetField<int>(p_payload, "stamina");
            // Any positive IAPban value marks the ban; a missing, zero, negative or non-numeric
            // value gives false.
            p_character.isBanFromIAP = (GetField<int>(p_payload, "IAPban") > 0) ? true : false;
            // max_stamina has already been read above, which this cap relies on. Example: stamina
            // 120 with max_stamina 100 logs an error and stores 100. A missing max_stamina reads
            // as 0, so any positive stamina is then capped to 0.
            if (p_character.stamina > p_character.max_stamina)
            {
                Dbg.LogError("SetCharacterFromPayload : Current Stamina Higher than Max Stamina. Cap the current stamina.");
                p_character.stamina = p_character.max_stamina;
            }

            p_character.shields = GetField<int>(p_payload, "shields");
            // These three fields receive the raw integer values of last_stamina_refreshed_ts,
            // last_shields_refreshed_ts and next_warcry; no conversion happens here.
            p_character.timeTillNextStamina = GetField<int>(p_payload, "last_stamina_refreshed_ts");
            p_character.timeTillNextShield = GetField<int>(p_payload, "last_shields_refreshed_ts");
            p_character.timeTillNextWarcry = GetField<int>(p_payload, "next_warcry");

            // Get the character stats
            p_character.totalNumberOfFriends = GetField<int>(p_payload, "total_friend_count");        // Number of friends
            p_character.friendLimit = GetField<int>(p_payload, "friend_limit");                       // Friend limit
            p_character.pendingFriendRequest = GetField<int>(p_payload, "pending_friends_count");     // Number of pending requests

            // Retrieve all currencies info
            JSONObject ncurrenciesObj = p_payload.GetField("currencies");
            // SetCurrenciesFromPayload does its own null check. A currencies node that is absent
            // or NULL only logs a warning and leaves the currency values as they were.
            SetCurrenciesFromPayload(ncurrenciesObj, ref p_character.currencies);

            // Extract Equipment Information from Equipment Core Service
            JSONObject equipmentsObj = p_payload.GetField("equipments");

            // Each equipment node is placed by its item_type. Equipment.FromString maps the text
            // to a slot, and Equipment.Part.Max is treated as "no slot", so unrecognised types are
            // skipped. The slot index is the enum's integer value, so the equipment array must be
            // long enough for every part before Max. A slot not mentioned in the payload keeps its
            // previous entry, and a repeated slot is overwritten by the later node.
            if (equipmentsObj != null)
            {
                foreach (JSONObject equipmentObj in equipmentsObj.list)
                {
                    Equipment.Part part = Equipment.FromString(GetStringField(equipmentObj, "item_type", string.Empty));

                    if (part != Equipment.Part.Max)
                    {
                        int n = (int)part;

                        // A fresh details object replaces whatever was in the slot, so no field
                        // survives from an earlier load.
                        p_character.equipment[n] = new CharacterEquipmentDetails();
                        CharacterEquipmentDetails details = p_character.equipment[n];

                        details.db_id = GetStringField(equipmentObj, "db_id", string.Empty);
                        details.item_id = GetStringField(equipmentObj, "item_id", string.Empty);
                        details.item_level = GetField<int>(equipmentObj, "item_level");
                        details.item_tier = GetField<int>(equipmentObj, "item_tier");
                    }
                }
            }


            // Leaderboard data is optional; without the node, leaderboardRank and battleScore keep
            // their previous values.
            if (p_payload.HasField("leaderboard"))
            {
                JSONObject leaderboard = p_payload["leaderboard"];
                p_character.leaderboardRank = GetField<int>(leaderboard, "rank");
                p_character.battleScore = GetField<int>(leaderboard, "score");
            }
        }

        #region Item

        /// <summary>
        /// Builds a new ServerInventoryItem from one inventory node and assigns it to p_item,
        /// replacing the caller's reference. On an invalid payload p_item is left as it was.
        /// date_created is always passed as an empty string, and is_equipped is passed through as
        /// the raw integer.
        /// </summary>
        public static void SetItemFromPayload(JSONObject p_payload, ref ServerInventoryItem p_item)
        {
            if (!IsValidPayload(p_payload)) { return; }

            string db_id = GetStringField(p_payload, "db_id", string.Empty);
            string id = GetStringField(p_payload, "item_id", string.Empty);
            string type = GetStringField(p_payload, "item_type", string.Empty);
            string date_created = string.Empty;
            int level = GetField<int>(p_payload, "item_level");
            int tier = GetField<int>(p_payload, "item_tier");
            int xp = GetField<int>(p_payload, "fusion_xp");
            int equipped = GetField<int>(p_payload, "is_equipped");

            p_item = new ServerInventoryItem(id, tier, db_id, type, level, xp, date_created, equipped);
        }

        #endregion

        #region Leader Board Parse

        /// <summary>
        /// Reads the previous leaderboard period's result into LeaderboardManager, handling keys in
        /// whatever order the payload lists them. top3 entries go straight into m_lastTop3Players.
        /// user and reward fill a local LeaderPlayer, and timestamp sets LastResultTimeStamp. The
        /// local player is stored in m_lastPlayer at the end even when none of its keys appeared;
        /// it then holds the zero values from its constructor. p_payload is not null-checked.
        /// </summary>
        public static void ParseLastLdbResult(JSONObject p_payload)
        {
            if (SingletonComponent<LeaderboardManager>.Instance != null)
            {
                LeaderPlayer playerself = new LeaderPlayer(0, string.Empty, 0);

                foreach (string key in p_payload.keys)
                {
                    switch (key)
                    {
                        //Top 3
                        case "top3":
                            JSONObject top3 = p_payload[key];
                            foreach (JSONObject obj in top3.list)
                            {
                                LeaderPlayer leader = new LeaderPlayer(0, string.Empty, 0);

                                leader.Rank = GetField<int>(obj, "rank");
                                leader.CharaName = GetStringField(obj, "name", string.Empty);
                                leader.Score = GetField<int>(obj, "score");

                                //detail deleted
                                if (SingletonComponent<LeaderboardManager>.Instance.m_lastTop3Players.ContainsKey(leader.Rank))
                                {
                                    // Entries are keyed by rank. Removing an existing rank before
                                    // Add keeps Dictionary.Add from throwing on a duplicate key,
                                    // so a later entry with the same rank replaces the earlier
                                    // one. Ranks absent from this payload are not removed.
                                    SingletonComponent<LeaderboardManager>.Instance.m_lastTop3Players.Remove(leader.Rank);
                                }

                                SingletonComponent<LeaderboardManager>.Instance.m_lastTop3Players.Add(leader.Rank, leader);
                            }
                            break;
                        //User
                        case "user":
                            JSONObject user = p_payload[key];
                            playerself.Rank = GetField<int>(user, "rank");
                            // The player's own name comes from local player data, not from the
                            // payload, so PlayerDataManager must be available whenever the user
                            // key is present.
                            PlayerData playerdata = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
                            playerself.CharaName = playerdata.Name;
                            playerself.Score = GetField<int>(user, "score");
                            break;
                        //Reward
                        case "reward":
                            // The reward node supplies both amounts; a missing field reads as 0.
                            playerself.AmountOfPgcReward = GetField<int>(p_payload[key], "global_premium");
                            playerself.AmountOfSocialPoint = GetField<int>(p_payload[key], "global_social");
                            break;
                        //Time Stamp
                        case "timestamp":
                            // Read as a long through GetField on the top-level payload, which is
                            // the node that holds this key.
                            SingletonComponent<LeaderboardManager>.Instance.LastResultTimeStamp = GetField<long>(p_payload, "timestamp");
                            break;
                        default:
                            break;
                    }
                }

                SingletonComponent<LeaderboardManager>.Instance.m_lastPlayer = playerself;
            }
            else
            {
                Dbg.LogWarn("Leaderboard manager is null, unable the parse last leaderboard result");
            }
        }

        /// <summary>
        /// Fills m_lastTop3Players from an array of rank, name and score nodes, and raises
        /// m_NeedToShowResult before parsing, even when the array is empty. An entry replaces any
        /// existing one with the same rank. The dictionary is not cleared, so ranks missing from
        /// the array keep their old entries. Without a LeaderboardManager instance nothing happens
        /// and nothing is logged.
        /// </summary>
        public static void ParseTop3Player(JSONObject p_payload)
        {
            if (SingletonComponent<LeaderboardManager>.Instance != null)
            {
                SingletonComponent<LeaderboardManager>.Instance.m_NeedToShowResult = true;
                foreach (JSONObject obj in p_payload.list)
                {
                    LeaderPlayer leader = new LeaderPlayer(0, string.Empty, 0);
                    leader.Rank = GetField<int>(obj, "rank");
                    leader.CharaName = GetStringField(obj, "name", string.Empty);
                    leader.Score = GetField<int>(obj, "score");

                    //detail deleted
                    if (SingletonComponent<LeaderboardManager>.Instance.m_lastTop3Players.ContainsKey(leader.Rank))
                    {
                        SingletonComponent<LeaderboardManager>.Instance.m_lastTop3Players.Remove(leader.Rank);
                    }

                    SingletonComponent<LeaderboardManager>.Instance.m_lastTop3Players.Add(leader.Rank, leader);
                }
            }
        }

        /// <summary>
        /// Builds the player's own last-period result and replaces LeaderboardManager.m_player.
        /// Unlike ParseLastLdbResult, the name comes from the payload, and the reward is a single
        /// top-level reward field stored as the premium amount.
        /// </summary>
        public static void ParseLdbSelfLastResult(JSONObject p_payload)
        {
            if (SingletonComponent<LeaderboardManager>.Instance != null)
            {
                LeaderPlayer playerself = new LeaderPlayer(0, string.Empty, 0);
                playerself.Rank = GetField<int>(p_payload, "rank");
                playerself.CharaName = GetStringField(p_payload, "name", string.Empty);
                playerself.Score = GetField<int>(p_payload, "score");
                playerself.AmountOfPgcReward = GetField<int>(p_payload, "reward");

                SingletonComponent<LeaderboardManager>.Instance.m_player = playerself;
            }
        }

        #endregion

        // Utility method to updates the tutorial progress from the services payload
        public static void UpdateCombatTutorialProgress(JSONObject p_payload)
        {
            // Set the completed stages
            foreach (string key in p_payload.keys)
            {
                // Only the keys matter; their values are never read. Each key goes through
                // TutorialCombatMatchingMap, so a key other than TUTORIAL_1 to TUTORIAL_3 is still
                // passed on, as Tutorial.State.None. Progress is saved once, after all keys.
                // Unlike UpdateOtherTutorialProgress, there is no null guard here.
                SingletonComponent<TutorialManager>.Instance.AddCompletedState(TutorialCombatMatchingMap(key));
            }

            // Save progress
            SingletonComponent<TutorialManager>.Instance.SaveProgress();
        }

        // From the String in Tutorial.Service to something in Tutorial.State
        public static Tutorial.State TutorialCombatMatchingMap(string p_tutorialNum)
        {
            // None is the result for any string other than the three exact TUTORIAL_n keys.
            // Matching is case-sensitive, so "tutorial_1" also gives None.
            Tutorial.State tutorialStatus = Tutorial.State.None;

            switch (p_tutorialNum)
            {
                case "TUTORIAL_1":
                    {
                        tutorialStatus = Tutorial.State.Combat1;
                    }
                    break;

                case "TUTORIAL_2":
                    {
                        tutorialStatus = Tutorial.State.Combat2;
                    }
                    break;

                case "TUTORIAL_3":
                    {
                        tutorialStatus = Tutorial.State.Combat3;
                    }
                    break;

                default:
                    break;
            }

            return tutorialStatus;
        }
        
        // Utility method to updates the tutorial progress from the services payload
        public static void UpdateOtherTutorialProgress(JSONObject p_payload)
        {
            if (p_payload == null)
            {
                Dbg.LogWarn("Why someone puts a null JSONObject!");
                return;
            }

            // Set the completed stages
            foreach (string key in p_payload.keys)
            {
                // Unlike the combat version, a key counts only when its value node's str is
                // exactly "1". Any other value, and any key not listed, adds nothing. Each
                // recognised key maps to one Tutorial.State. SaveProgress still runs after the
                // loop even if no state was added.
                switch (key)
                {
                    case "fusion":
                        {
                            if ("1" == p_payload[key].str)
                            {
                                SingletonComponent<TutorialManager>.Instance.AddCompletedState(Tutorial.State.Fusion);
                            }
                        }
                        break;

                    case "gacha":
                        {
                            if ("1" == p_payload[key].str)
                            {
                                SingletonComponent<TutorialManager>.Instance.AddCompletedState(Tutorial.State.Gacha);
                            }
                        }
                        break;

                    case "gacha_premium":
                        {
                            if ("1" == p_payload[key].str)
                            {
                                SingletonComponent<TutorialManager>.Instance.AddCompletedState(Tutorial.State.Gacha2);
                            }
                        }
                        break;

                    case "pet_hunt":
                        {
                            if ("1" == p_payload[key].str)
                            {
                                SingletonComponent<TutorialManager>.Instance.AddCompletedState(Tutorial.State.Pet);
                            }
                        }
                        break;

                    case "equip_item":
                        {
                            if ("1" == p_payload[key].str)
                            {
                                SingletonComponent<TutorialManager>.Instance.AddCompletedState(Tutorial.State.Inventory);
                            }
                        }
                        break;

                    // name_input can't be parsed into a null stage, we have to do this manually
                    case "name_input":
                        {
                            if ("1" == p_payload[key].str)
                            {
                                SingletonComponent<TutorialManager>.Instance.AddCompletedState(Tutorial.State.AfterEnterName);
                            }
                        }
                        break;
                }
            }

            // Save progress
            SingletonComponent<TutorialManager>.Instance.SaveProgress();
        }

        #region Currency
        /// <summary>
        /// Overwrites every currency field of an existing CurrencyDetails. A null or NULL-typed
        /// node, or a null target, logs a warning and returns with the values unchanged. Otherwise
        /// each missing or unparsable field becomes 0; for example, a node with only premium 50
        /// ends with premium 50 and every other field 0. The first seven amounts are read as float
        /// and the last two as int.
        /// </summary>
        public static void SetCurrenciesFromPayload(JSONObject p_currenciesPayload, ref CurrencyDetails p_currencies)
        {
            if (p_currenciesPayload == null || p_currenciesPayload.type == JSONObject.Type.NULL || p_currencies == null)
            {
                Dbg.LogWarn("Currency payload is null.");
                return;
            }

            p_currencies.social = GetField<float>(p_currenciesPayload, "social");

            p_currencies.premium = GetField<float>(p_currenciesPayload, "premium");

            p_currencies.ingame = GetField<float>(p_currenciesPayload, "in_game");

            p_currencies.freeGacha = GetField<float>(p_currenciesPayload, "premium_gacha_ticket");

            p_currencies.giftGacha = GetField<float>(p_currenciesPayload, "premium_gacha_gift_ticket");

            p_currencies.freeSocialGacha = GetField<float>(p_currenciesPayload, "social_gacha_ticket");

            p_currencies.medal = GetField<float>(p_currenciesPayload, "medal");

            p_currencies.dragonPoints = GetField<int>(p_currenciesPayload, "dragon_point");

            p_currencies.holyDiamonds = GetField<int>(p_currenciesPayload, "holy_diamond");
        }
        #endregion

        #region Pet

        /// <summary>
        /// Reads the pets node of a character payload. Unlocked pets go into a new dictionary keyed
        /// by pet id, and the active pet id is set through SetActivePetFromPayload. Without a pets
        /// node nothing changes.
        /// </summary>
        public static void GetUnlockedPetDataFromPayload(JSONObject p_payload, ref CharacterAccountDetails p_character)
        {
            if (!IsValidPayload(p_payload) || p_character == null)
            {
                return;
            }

            if (p_payload.HasField("pets"))
            {
                JSONObject petsObject = p_payload["pets"];

                if (petsObject.HasField("unlocked"))
                {
                    JSONObject unlockedPetsObject = petsObject["unlocked"];

                    // The dictionary is replaced only when unlocked is a non-empty array.
                    // Otherwise an error is logged and any earlier unlockedPets dictionary stays
                    // in place.
                    if (unlockedPetsObject.type != JSONObject.Type.ARRAY || unlockedPetsObject.Count <= 0)
                    {
                        Dbg.LogError("[ServiceCallUtils:GetPetDataFromPayload] Cannot retreive unlocked pets: Invalid json object.");
                    }
                    else
                    {
                        // Initialize the dictionary
                        int numOfPetsUnlocked = unlockedPetsObject.Count;
                        p_character.unlockedPets = new Dictionary<string, PetDetails>();

                        // Extract pet data from JSONObject
                        for (int petIndex = 0; petIndex < numOfPetsUnlocked; petIndex++)
                        {
                            JSONObject petObject = (JSONObject)unlockedPetsObject.list[petIndex];
                            PetDetails petDetails = null;

                            SetPetDataFromPayload(petObject, out petDetails);

                            // Pet nodes that fail IsValidPayload come back null and are skipped. A
                            // repeated pet id keeps its first entry, since Dictionary.Add would
                            // throw on a duplicate key.
                            if (petDetails != null && !p_character.unlockedPets.ContainsKey(petDetails.m_petId))
                            {
                                p_character.unlockedPets.Add(petDetails.m_petId, petDetails);
                            }
                        }
                    }
                }

                // The active pet is read independently of the unlocked list, so it is set even
                // when the unlocked list was rejected.
                if (petsObject.HasField("active"))
                {
                    // Extract active pet from JSONObject
                    JSONObject activePetObject = petsObject["active"];

                    SetActivePetFromPayload(activePetObject, ref p_character);
                }
                else
                {
                    Dbg.LogError("[ServiceCallUtils:GetPetDataFromPayload] Unable to retrieve active pet.");
                }
            }
        }

        /// <summary>
        /// Sets only activePet; a valid node without pet_id gives an empty string.
        /// </summary>
        public static void SetActivePetFromPayload(JSONObject p_petPayload, ref CharacterAccountDetails p_characterDetails)
        {
            if (!IsValidPayload(p_petPayload) || p_characterDetails == null)
            {
                return;
            }
            p_characterDetails.activePet = GetStringField(p_petPayload, "pet_id", string.Empty);
        }

        /// <summary>
        /// p_petDetails is always assigned: null for an invalid node, otherwise a PetDetails built
        /// from pet_id alone, which is empty if absent. Callers test for null before using it.
        /// </summary>
        public static void SetPetDataFromPayload(JSONObject p_petPayload, out PetDetails p_petDetails)
        {
            p_petDetails = null;

            if (IsValidPayload(p_petPayload))
            {
                string id = GetStringField(p_petPayload, "pet_id", string.Empty);
                p_petDetails = new PetDetails(id);
            }
        }

        /// <summary>
        /// Handles characters whose payload carries only an active_pet node. When that node is
        /// present, unlockedPets is replaced by a new dictionary holding at most that one pet, and
        /// activePet is set to its id. If the node is invalid, the dictionary ends up empty and
        /// activePet is left unchanged. The payload and target are not null-checked.
        /// </summary>
        public static void GetFriendPetDataFromPayload(JSONObject p_characterPayload, ref CharacterAccountDetails p_characterDetgails)
        {
            if (p_characterPayload.HasField("active_pet"))
            {
                JSONObject petObj = p_characterPayload["active_pet"];
                p_characterDetgails.unlockedPets = new Dictionary<string, PetDetails>();
                PetDetails details = null;
                SetPetDataFromPayload(petObj, out details);

                if (details != null && !p_characterDetgails.unlockedPets.ContainsKey(details.m_petId))
                {
                    p_characterDetgails.unlockedPets.Add(details.m_petId, details);
                    p_characterDetgails.activePet = details.m_petId;
                }
            }
        }
        #endregion

        #region PromoCode
        /// <summary>
        /// Rebuilds the caller's promo code list from an array of nodes. The list is cleared only
        /// after the payload and the list pass the checks, so invalid input leaves the old list
        /// intact. Null elements are skipped.
        /// </summary>
        public static void GetPromoCodes(JSONObject p_payload, ref List<PromoCodeData> p_promoCodeData)
        {
            if (!IsValidPayload(p_payload) || p_promoCodeData == null)
            {
                return;
            }

            Dbg.Log(" -----> " + p_payload.Count + " number of PromoCode", Dbg.NBLogType.SERVICES);

            p_promoCodeData.Clear();    // clear the List

            for (int index = 0; index < p_payload.Count; index++)
            {
                JSONObject PCdata = p_payload[index];

                if (PCdata == null)
                {
                    continue;
                }

                PromoCodeData newPromoCodeData = new PromoCodeData();
                newPromoCodeData.ID = GetStringField(PCdata, "id", string.Empty);
                newPromoCodeData.name = GetStringField(PCdata, "title", string.Empty);
                // Dates go through GetField<DateTime>, so a missing or unparsable value leaves
                // DateTime's default.
                newPromoCodeData.startTime = GetField<DateTime>(PCdata, "start_datetime");
                newPromoCodeData.endTime = GetField<DateTime>(PCdata, "end_datetime");
                // The number is cast straight to RewardsType, so a value with no matching enum
                // member is stored as that raw number.
                newPromoCodeData.type = (RewardsType)GetField<int>(PCdata, "type");
                newPromoCodeData.rewardsValue = GetStringField(PCdata, "value", string.Empty);
                newPromoCodeData.tier = GetField<int>(PCdata, "tier");
                // An is_active of 1 or more means active; 0, negative or missing means inactive.
                newPromoCodeData.isActive = (GetField<int>(PCdata, "is_active") >= 1) ? true : false;
                newPromoCodeData.description = GetStringField(PCdata, "description", string.Empty);
                newPromoCodeData.lastModifiedDate = GetField<DateTime>(PCdata, "modified_datetime");

                p_promoCodeData.Add(newPromoCodeData);
            }
        }
        #endregion

        /// <summary>
        /// Replaces the armor collection with the ids from an array of string nodes. Each id
        /// becomes a ServerInventoryItem built from the id alone, and a repeated id is added once.
        /// The collection is cleared only after the checks pass.
        /// </summary>
        public static void GetArmorCollection(JSONObject p_payload, ref CharacterAccountDetails p_characterAccountDetails)
        {
            if (!IsValidPayload(p_payload) || p_characterAccountDetails == null)
            {
                return;
            }

            p_characterAccountDetails.m_armorCollection.Clear();

            for (int index = 0; index < p_payload.Count; index++)
            {
                string armorID = p_payload[index].str;

                if (!p_characterAccountDetails.m_armorCollection.ContainsKey(armorID))
                {
                    ServerInventoryItem newArmor = new ServerInventoryItem(armorID);
                    p_characterAccountDetails.m_armorCollection.Add(armorID, newArmor);
                }
            }
        }

        #region PetErrorHandling

        /// <summary>
        /// Maps pet service error codes 1300 through 1308 to short English messages and returns
        /// true for them. Any other code returns false with "Unknown error: " followed by the code;
        /// for example, 1400 gives "Unknown error: 1400". p_errMsg is assigned on every path.
        /// </summary>
        static public bool PetErrorCodeHandler(int p_error, out string p_errMsg)
        {
            switch (p_error)
            {
                // case 1300 error (pet not found)
                case 1300:
                    p_errMsg = "Pet not found";
                    return true;

                // case 1301 (pet feed limit reached)
                case 1301:
                    p_errMsg = "Feed limit reached";
                    return true;

                // case 1302 (pet invalid request)
                case 1302:
                    p_errMsg = "Invalid request";
                    return true;

                // case 1303 (pet play limit reached)
                case 1303:
                    p_errMsg = "Play limit reached";
                    return true;

                // case 1304 (pet is existing)
                case 1304:
                    p_errMsg = "Existing";
                    return true;

                // case 1305 (Unclaimed Rewards)
                case 1305:
                    p_errMsg = "Unclaimed rewards";
                    return true;

                // case 1306 (Unable to claim rewrds)
                case 1306:
                    p_errMsg = "Unable to claim rewards";
                    return true;

                // case 1307 (Invalid duration)
                case 1307:
                    p_errMsg = "Invalid duration";
                    return true;

                // case 1308 (Pet out hunting)
                case 1308:
                    p_errMsg = "Pet out hunting";
                    return true;

                default:
                    p_errMsg = "Unknown error: " + p_error.ToString();
                    return false;
            }
        }

        #endregion

        #region LeaderBoard
        /// <summary>
        /// Fills a LeaderPlayer from a leaderboard row and returns its rank, or -1 when the row has
        /// no rank field. rank is read with int.Parse, so a rank that is not an integer throws a
        /// FormatException. Character data is written whenever a character or char node exists,
        /// even when the rank turns out not to be positive.
        /// </summary>
        public static int SetLeaderboardDataFromPayload(JSONObject p_payload, ref LeaderPlayer p_leadPlayer)
        {
            int rank = -1;
            int score = 0;
            if (p_payload.HasField("rank"))
            {
                rank = int.Parse(p_payload["rank"].str);
            }

            // A row may carry the character under character, with its active pet, or under char,
            // without pet data. character wins when both exist.
            if (p_payload.HasField("character"))
            {
                SetCharacterFromPayload(p_payload["character"], ref p_leadPlayer.CharaAccountData);
                GetFriendPetDataFromPayload(p_payload["character"], ref p_leadPlayer.CharaAccountData);
            }
            else if (p_payload.HasField("char"))
            {
                SetCharacterFromPayload(p_payload["char"], ref p_leadPlayer.CharaAccountData);
            }

            if (p_payload.HasField("score"))
            {
                // A score that is not an integer, such as "12.5", falls back to 0 instead of
                // throwing.
                if (!int.TryParse(p_payload["score"].str, out score))
                {
                    score = 0;
                }
            }

            // Name, score and rank are copied only for a positive rank. Example: rank "3" with
            // score "900" sets Rank 3, Score 900 and CharaName from the character data just
            // loaded. Rank "0" leaves those three fields as they were and returns 0.
            if (rank > 0)
            {
                p_leadPlayer.CharaName = p_leadPlayer.CharaAccountData.name;
                p_leadPlayer.Score = score;
                p_leadPlayer.Rank = rank;
            }

            return rank;
        }

        #endregion LeaderBoard

        #region DailyLogin
        /// <summary>
        /// Fills an existing DailyBonusData from one bonus node. Numeric fields are read as strings
        /// and converted by NBGeneric.TryParse directly into the target's fields. The two flags
        /// below are true only when their text is exactly "1", while is_active is true for any
        /// parsed value above 0. The payload and target are not null-checked.
        /// </summary>
        public static void SetDailyBonusDataFromPayload(JSONObject p_payload, ref DailyBonusData p_data)
        {
            // daily_login_bonus_id
            string idString = GetStringField(p_payload, "id", string.Empty);
            NBGeneric.TryParse<int>(idString, out p_data.Id);

            // daily_login_bonus_type_id
            idString = GetStringField(p_payload, "daily_login_bonus_type_id", string.Empty);
            NBGeneric.TryParse<int>(idString, out p_data.TypeId);

            // sequence
            idString = GetStringField(p_payload, "sequence", string.Empty);
            NBGeneric.TryParse<int>(idString, out p_data.Sequence);

            // is_active
            idString = GetStringField(p_payload, "is_active", string.Empty);
            int temp = 0;
            NBGeneric.TryParse<int>(idString, out temp);
            p_data.IsActive = temp > 0;

            // value
            if (p_payload.HasField("value"))
            {
                // Item data is parsed only when value exists but is empty and an item node is
                // present. A non-empty value is kept as the item string and item is ignored.
                // Without a value field, neither Item nor MyItemData is touched.
                p_data.Item = GetStringField(p_payload, "value", string.Empty);
                if (string.IsNullOrEmpty(p_data.Item) && p_payload.HasField("item"))
                {
                    p_data.MyItemData = ParseDailyBonusItemData(p_payload["item"]);
                }
            }

            // required_logins
            idString = GetStringField(p_payload, "required_logins", string.Empty);
            NBGeneric.TryParse<int>(idString, out p_data.RequireLogins);

            // required_logins_in_week_flag
            idString = GetStringField(p_payload, "required_logins_in_week_flag", string.Empty);
            p_data.RequireLoginWeek = ("1" == idString);

            // marked
            idString = GetStringField(p_payload, "marked", string.Empty);
            p_data.Marked = ("1" == idString);

            // progress
            idString = GetStringField(p_payload, "progress", string.Empty);
            NBGeneric.TryParse<int>(idString, out p_data.Progress);
        }

        /// <summary>
        /// Builds a fresh ItemData by walking the node's keys; unknown keys are ignored. A
        /// NULL-typed node returns the object with its constructor values. Level and tier are
        /// assigned only when their text parses, so a bad value keeps the constructor value.
        /// </summary>
        private static DailyBonusData.ItemData ParseDailyBonusItemData(JSONObject p_payload)
        {
            DailyBonusData.ItemData itemData = new DailyBonusData.ItemData();

            if (p_payload.type != JSONObject.Type.NULL)
            {
                foreach (string key in p_payload.keys)
                {
                    int temp = 0;
                    switch (key)
                    {
                        case "item_id":
                            itemData.ItemId = p_payload[key].str;
                            break;

                        case "item_level":
                            if (NBGeneric.TryParse<int>(p_payload[key].str, out temp))
                            {
                                itemData.ItemLevel = temp;
                            }
                            break;

                        case "item_type":
                            itemData.ItemType = p_payload[key].str;
                            break;

                        case "item_tier":
                            if (NBGeneric.TryParse<int>(p_payload[key].str, out temp))
                            {
                                itemData.ItemTier = temp;
                            }
                            break;

                        case "db_id":
                            itemData.dbId = p_payload[key].str;
                            break;

                        default:
                            break;
                    }
                }
            }

            return itemData;
        }
        #endregion DailyLogin

        #region Promotion
        /// <summary>
        /// Fills an existing PromotionData from a promotion node. Each image has one URL and one
        /// MD5 per language variant, read as plain strings. The items list and the event end time
        /// exclude each other: with event_info present, items are skipped and endTime comes from
        /// event_info. Without event_info, items are parsed. There is no validity check on the
        /// payload.
        /// </summary>
        public static void SetPromotionFromPayload(JSONObject p_payload, ref PromotionData p_data)
        {
            // id
            p_data.Id = GetField<int>(p_payload, "id");

            // promotion_type
            p_data.PromoType = GetStringField(p_payload, "promotion_type", string.Empty);

            // name
            p_data.Name = GetStringField(p_payload, "name", string.Empty);

            // event_id
            p_data.EventId = GetStringField(p_payload, "event_id", string.Empty);

            // start_datetime(DateTime)
            p_data.StartDateTime = GetField<DateTime>(p_payload, "start_datetime");

            // end_datetime(DateTime)
            p_data.EndDateTime = GetField<DateTime>(p_payload, "end_datetime");

            // image_url(English)
            p_data.ImgUrl = GetStringField(p_payload, "image_url", string.Empty);

            // image_md5(English)
            p_data.ImgMd5 = GetStringField(p_payload, "image_md5", string.Empty);

            // image_en_url
            p_data.ImgUrlEn = GetStringField(p_payload, "image_en_url", string.Empty);

            // image_en_md5
            p_data.ImgMd5En = GetStringField(p_payload, "image_en_md5", string.Empty);

            // image_ja_url
            p_data.ImgUrlJp = GetStringField(p_payload, "image_ja_url", string.Empty);

            // image_ja_md5
            p_data.ImgMd5Jp = GetStringField(p_payload, "image_ja_md5", string.Empty);

            // image_zh_hant_url
            p_data.ImgUrlCht = GetStringField(p_payload, "image_zh_hant_url", string.Empty);

            // image_zh_hant_md5
            p_data.ImgMd5Cht = GetStringField(p_payload, "image_zh_hant_md5", string.Empty);

            // image_zh_hans_url
            p_data.ImgUrlChs = GetStringField(p_payload, "image_zh_hans_url", string.Empty);

            // image_zh_hans_md5
            p_data.ImgMd5Chs = GetStringField(p_payload, "image_zh_hans_md5", string.Empty);

            // image_ko_url
            p_data.ImgUrlKr = GetStringField(p_payload, "image_ko_url", string.Empty);

            // image_ko_md5
            p_data.ImgMd5Kr = GetStringField(p_payload, "image_ko_md5", string.Empty);

            // items (null or empty if there is event_info)
            if (!p_payload.HasField("event_info"))
            {
                // PromoItems is cleared only when an items node exists; without one, earlier promo
                // items stay in the list.
                if (p_payload.HasField("items"))
                {
                    JSONObject items = p_payload["items"];
                    p_data.PromoItems.Clear();    // clear the List

                    foreach (JSONObject item in items.list)
                    {
                        PromoItemData itemData = new PromoItemData();

                        itemData.Id = GetField<int>(item, "id");
                        itemData.PromoId = GetField<int>(item, "promotion_id");
                        itemData.ItemId = GetStringField(item, "item_id", string.Empty);

                        p_data.PromoItems.Add(itemData);
                    }
                }
            }

            if (p_payload.HasField("event_info"))
            {
                JSONObject eventPayload = p_payload["event_info"];
                // end_time is read as a long and stored unchanged.
                p_data.endTime = GetField<long>(eventPayload, "end_time");
            }
        }
        #endregion Promotion

        #region Initialization

        /// <summary>
        /// Copies every core_game_setting_* value from the settings node into an existing
        /// GameSettings. The two-argument GetField resets a missing or unparsable field to 0, or
        /// false for the flags. The four gacha bonus bounds instead use the three-argument overload
        /// with their current value as the default, so they keep it when the service omits them.
        /// Field names on the two sides do not always match; for example, slot_limitation reads
        /// core_game_setting_store_bag_slot_limitation.
        /// </summary>
        public static void GameSettingsFromPayload(JSONObject p_payload, ref GameSettings p_gameSettings)
        {
            if (!IsValidPayload(p_payload))
            {
                return;
            }

            p_gameSettings.hunt_15m_essence_chance = GetField<int>(p_payload, "core_game_setting_hunt_15m_essence_chance");
            p_gameSettings.loot_equipment_item_level_max = GetField<int>(p_payload, "core_game_setting_loot_equipment_item_level_max");
            p_gameSettings.loot_equipment_item_level_min = GetField<int>(p_payload, "core_game_setting_loot_equipment_item_level_min");
            p_gameSettings.loot_mob_drop_rate = GetField<int>(p_payload, "core_game_setting_loot_mob_drop_rate");
            p_gameSettings.notification_per_user_limit = GetField<int>(p_payload, "core_game_setting_notification_per_user_limit");
            p_gameSettings.loot_boss_fusion_drop_rate = GetField<int>(p_payload, "core_game_setting_loot_boss_fusion_drop_rate");
            p_gameSettings.hunt_12h_min_igc = GetField<int>(p_payload, "core_game_setting_hunt_12h_min_igc");
            p_gameSettings.hunt_5h_igc_chance = GetField<int>(p_payload, "core_game_setting_hunt_5h_igc_chance");
            p_gameSettings.pet_stat_decline_duration = GetField<int>(p_payload, "core_game_setting_pet_stat_decline_duration");
            p_gameSettings.hunt_12h_event_chance = GetField<int>(p_payload, "core_game_setting_hunt_12h_event_chance");
            p_gameSettings.hunt_5h_max_igc = GetField<int>(p_payload, "core_game_setting_hunt_5h_max_igc");
            p_gameSettings.pet_stat_decline_grace_period = GetField<int>(p_payload, "core_game_setting_pet_stat_decline_grace_period");
            p_gameSettings.friend_assists_reward_amount = GetField<int>(p_payload, "core_game_setting_friend_assists_reward_amount");
            p_gameSettings.hunt_5h_event_chance = GetField<int>(p_payload, "core_game_setting_hunt_5h_event_chance");
            p_gameSettings.server_version = GetStringField(p_payload, "core_game_setting_server_version", string.Empty);
            p_gameSettings.play_pet_xp = GetField<int>(p_payload, "core_game_setting_play_pet_xp");
            p_gameSettings.feed_pet_xp = GetField<int>(p_payload, "core_game_setting_feed_pet_xp");
            p_gameSettings.hunt_15m_igc_chance = GetField<int>(p_payload, "core_game_setting_hunt_15m_igc_chance");
            p_gameSettings.hunt_12h_essence_chance = GetField<int>(p_payload, "core_game_setting_hunt_12h_essence_chance");
            p_gameSettings.hunt_5h_min_igc = GetField<int>(p_payload, "core_game_setting_hunt_5h_min_igc");
            p_gameSettings.unlock_city_premium_currency_amount = GetField<int>(p_payload, "core_game_setting_unlock_city_premium_currency_amount");
            p_gameSettings.session_timeout = GetField<int>(p_payload, "core_game_setting_session_timeout");
            p_gameSettings.hunt_15m_max_igc = GetField<int>(p_payload, "core_game_setting_hunt_15m_max_igc");
            p_gameSettings.play_pet_limit = GetField<int>(p_payload, "core_game_setting_play_pet_limit");
            p_gameSettings.play_pet_happiness = GetField<int>(p_payload, "core_game_setting_play_pet_happiness");
            p_gameSettings.stamina_reset_time = GetField<float>(p_payload, "core_game_setting_stamina_reset_time");
            p_gameSettings.loot_level_multiplier= GetField<float>(p_payload, "core_game_setting_loot_level_multiplier");
            p_gameSettings.shields_reset_time = GetField<int>(p_payload, "core_game_setting_shields_reset_time");
            p_gameSettings.already_unlocked_pet_xp = GetField<int>(p_payload, "core_game_setting_already_unlocked_pet_xp");
            p_gameSettings.hunt_12h_igc_chance = GetField<int>(p_payload, "core_game_setting_hunt_12h_igc_chance");
            p_gameSettings.store_bag_slot_increase_amount = GetField<int>(p_payload, "core_game_setting_store_bag_slot_increase_amount");
            p_gameSettings.hunt_15m_min_igc = GetField<int>(p_payload, "core_game_setting_hunt_15m_min_igc");
            p_gameSettings.hunt_5h_essence_chance = GetField<int>(p_payload, "core_game_setting_hunt_5h_essence_chance");
            p_gameSettings.survival_igc_multiplier = GetField<int>(p_payload, "core_game_setting_survival_igc_multiplier");
            p_gameSettings.hunt_15m_event_chance = GetField<int>(p_payload, "core_game_setting_hunt_15m_event_chance");
            p_gameSettings.feed_pet_limit = GetField<int>(p_payload, "core_game_setting_feed_pet_limit");
            p_gameSettings.hunt_12h_max_igc = GetField<int>(p_payload, "core_game_setting_hunt_12h_max_igc");
            p_gameSettings.friend_assists_reset_time = GetField<int>(p_payload, "core_game_setting_friend_assists_reset_time");
            p_gameSettings.feed_pet_loyalty = GetField<int>(p_payload, "core_game_setting_feed_pet_loyalty");
            p_gameSettings.slot_limitation = GetField<int>(p_payload, "core_game_setting_store_bag_slot_limitation");
            p_gameSettings.social_points_per_ticket = GetField<int>(p_payload, "core_game_setting_per_social_points_reward_ticket");
            p_gameSettings.global_lb_top1_reward_pgc = GetField<int>(p_payload, "core_game_setting_reward_lb_global_1st_premium");
            p_gameSettings.global_lb_top10_reward_pgc = GetField<int>(p_payload, "core_game_setting_reward_lb_global_top_10_premium");
            p_gameSettings.global_lb_top100_reward_pgc = GetField<int>(p_payload, "core_game_setting_reward_lb_global_top_100_premium");
            p_gameSettings.global_lb_top1000_reward_social = GetField<int>(p_payload, "core_game_setting_reward_lb_global_top_1000_social");
            p_gameSettings.power_move_score_multiplier = GetField<int>(p_payload, "core_game_setting_combat_power_move_score_multiplier");
            p_gameSettings.medal_criteria_wood = GetField<float>(p_payload, "core_game_setting_combat_medal_criteria_wood");
            p_gameSettings.medal_criteria_bronze = GetField<float>(p_payload, "core_game_setting_combat_medal_criteria_bronze");
            p_gameSettings.medal_criteria_silver = GetField<float>(p_payload, "core_game_setting_combat_medal_criteria_silver");
            p_gameSettings.medal_criteria_gold = GetField<float>(p_payload, "core_game_setting_combat_medal_criteria_gold");
            p_gameSettings.expected_specials_ratio = GetField<float>(p_payload, "core_game_setting_combat_expected_specials_ratio");
            p_gameSettings.multiplier_specials = GetField<int>(p_payload, "core_game_setting_combat_multiplier_specials");
            p_gameSettings.death_retry_cost = GetField<int>(p_payload, "core_game_setting_combat_death_retry_cost");
            p_gameSettings.gacha_premium_single_hd_bonus_min = GetField<int>(p_payload, "core_game_setting_gacha_premium_single_hd_bonus_min", p_gameSettings.gacha_premium_single_hd_bonus_min);
            p_gameSettings.gacha_premium_single_hd_bonus_max = GetField<int>(p_payload, "core_game_setting_gacha_premium_single_hd_bonus_max", p_gameSettings.gacha_premium_single_hd_bonus_max);
            p_gameSettings.gacha_premium_multi_hd_bonus_min = GetField<int>(p_payload, "core_game_setting_gacha_premium_multi_hd_bonus_min", p_gameSettings.gacha_premium_multi_hd_bonus_min);
            p_gameSettings.gacha_premium_multi_hd_bonus_max = GetField<int>(p_payload, "core_game_setting_gacha_premium_multi_hd_bonus_max", p_gameSettings.gacha_premium_multi_hd_bonus_max);
            p_gameSettings.event_easy_cost = GetField<int>(p_payload, "core_game_setting_event_easy_cost");
            p_gameSettings.event_normal_cost = GetField<int>(p_payload, "core_game_setting_event_normal_cost");
            p_gameSettings.event_hard_cost = GetField<int>(p_payload, "core_game_setting_event_hard_cost");
            // Both flags are on for any positive value; 0, negative or missing means off.
            p_gameSettings.enable_local_push_notification = GetField<int>(p_payload, "core_game_setting_enable_local_push_notification") > 0;
            p_gameSettings.enable_promo_code= GetField<int>(p_payload, "core_game_setting_enable_promo_code") > 0;
        }

        /// <summary>
        /// Reads the server version and the list of patch files. Files are appended to
        /// p_patchInfo.files without clearing it, so calling this twice on the same object adds
        /// every file twice. server_version, files and each file's fields are read through the
        /// indexer and GetField directly, not through GetStringField, so they are expected to be
        /// present.
        /// </summary>
        public static void PatchInfoFromPayload(JSONObject p_payload, ref PatchInfo p_patchInfo)
        {
            if (!IsValidPayload(p_payload))
            {
                return;
            }

            p_patchInfo.version = p_payload["server_version"].str;
            JSONObject files = p_payload["files"];

            if (files.type != JSONObject.Type.NULL && files.Count > 0 && !files.IsEmptyArray())
            {
                foreach (JSONObject file in files.list)
                {
                    PatchFileInfo fileInfo = new PatchFileInfo();

                    fileInfo.filename = file.GetField("asset_filename").str;
                    // Sizes are parsed with Int64.Parse, which throws on text that is not an
                    // integer. The 64-bit type allows sizes beyond the int range.
                    fileInfo.size = System.Int64.Parse(file.GetField("asset_size").str);
                    fileInfo.checksum = file.GetField("asset_crc").str;
                    fileInfo.version = file.GetField("asset_version").str;
                    fileInfo.url = file.GetField("asset_url").str;

                    p_patchInfo.files.Add(fileInfo);
                }
            }
        }

        #endregion

        #region Store

        /// <summary>
        /// Appends one ServerStoreItem per store node to the caller's list without clearing it.
        /// Most fields use the indexer with Int32.Parse or float.Parse, so a missing or malformed
        /// field throws instead of defaulting. Only the two product ids are optional.
        /// </summary>
        public static void ServerStoreFromPayload(JSONObject p_payload, ref List<ServerStoreItem> p_storeItems)
        {
            if (!IsValidPayload(p_payload))
            {
                return;
            }

            Dbg.Log(" -----> " + p_payload.Count + " number of itemTypes.", Dbg.NBLogType.SERVICES);

            for (int i = 0; i < p_payload.Count; i++)
            {
                JSONObject storeObject = p_payload[i];
                ServerStoreItem serverStoreItem = new ServerStoreItem();
                serverStoreItem.db_id = storeObject["id"].str;
                serverStoreItem.type = System.Int32.Parse(storeObject["store_item_type_id"].str);
                serverStoreItem.name = storeObject["name"].str;
                serverStoreItem.denomination = System.Int32.Parse(storeObject["denomination"].str);
                // Prices are parsed with the invariant culture, so a decimal point is read the
                // same under every locale.
                serverStoreItem.price = float.Parse(storeObject["price"].str, CultureInfo.InvariantCulture);
                serverStoreItem.isActive = System.Int32.Parse(storeObject["is_active"].str) > 0;
                serverStoreItem.percentDiscount = float.Parse(storeObject["percent_discount"].str, CultureInfo.InvariantCulture);
                // percent_discount is applied as a fraction: price 10 with percent_discount 0.2
                // gives 10 - 2 = 8, and a discount of 0 leaves the price unchanged.
                serverStoreItem.discountedPrice = serverStoreItem.price - (serverStoreItem.price * serverStoreItem.percentDiscount);
                serverStoreItem.spriteName = storeObject["sprite_name"].str;
                serverStoreItem.productId = GetStringField(storeObject, "ios_product_id", string.Empty);
                serverStoreItem.androidProductID = GetStringField(storeObject, "android_product_id", string.Empty);

                p_storeItems.Add(serverStoreItem);
            }
        }

        #endregion

        #region String Helpers

        /// <summary>
        /// Serialises an array of string nodes as JSON array text of quoted values; for example,
        /// elements a and b give ["a","b"]. Null, NULL or empty input gives an empty string, not
        /// "[]". Each value's str is placed between quotes as it is.
        /// </summary>
        public static string ArrayToJSONString(JSONObject p_json)
        {
            if (p_json == null || p_json.type == JSONObject.Type.NULL || p_json.list == null
                || p_json.list.Count <= 0 || p_json.Count <= 0 || p_json.IsEmptyArray())
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("[");
            int index = 0;
            // The loop stops one short of the end so that every element but the last gets a
            // trailing comma. The last element is written after the loop together with the closing
            // bracket. The early return guarantees at least one element, so index is in range
            // there. A single element a gives ["a"].
            for (; index < p_json.Count - 1; index++)
            {
                sb.Append("\"" + p_json[index].str + "\",");
            }

            sb.Append("\"" + p_json[index].str + "\"]");

            return sb.ToString();
        }

        #endregion String Helpers

        #region Loot & Shop

        /// <summary>
        /// Appends shop entries built from an array of nodes, all priced in p_currencyType; the
        /// list is not cleared. The item string picks the entry kind: text starting with PET makes
        /// a pet entry, other non-empty text makes an item entry from that id alone, and an empty
        /// or missing item makes a gacha entry with the arguments -1, -1, 1. Entries whose IsValid
        /// is false are dropped.
        /// </summary>
        public static void ShopItemsFromPayload(JSONObject p_payload, ref List<ShopData> p_shopItems, CurrencyEnum p_currencyType)
        {
            if (!IsValidPayload(p_payload) || p_shopItems == null)
            {
                return;
            }

            Dbg.Log(" -----> " + p_payload.Count + " shop items.", Dbg.NBLogType.SERVICES);

            for (int i = 0; i < p_payload.Count; i++)
            {
                ShopData newShopItem = null;
                JSONObject shopItem = p_payload[i];

                string id = GetStringField(shopItem, "id", string.Empty);
                string title = GetStringField(shopItem, "title", string.Empty);
                string description = GetStringField(shopItem, "desc", string.Empty);
                int price = GetField<int>(shopItem, "price");

                string itemStr = GetStringField(shopItem, "item", string.Empty);
                if (itemStr != string.Empty && itemStr.StartsWith("PET"))
                {
                    newShopItem = new ShopDataPet(id, title, description, price, p_currencyType, itemStr);
                }
                else if (itemStr != string.Empty)
                {
                    ServerInventoryItem item = new ServerInventoryItem(itemStr);
                    newShopItem = new ShopDataItem(id, title, description, price, p_currencyType, item);
                }
                else
                {
                    newShopItem = new ShopDataGacha(id, title, description, price, p_currencyType, -1, -1, 1);
                }

                if (newShopItem != null && newShopItem.IsValid)
                {
                    p_shopItems.Add(newShopItem);
                }
            }
        }

        #endregion

        #region Inventory

        /// <summary>
        /// Appends one ServerInventoryItem per element of an array payload, each built by
        /// SetItemFromPayload. The list is not cleared first.
        /// </summary>
        public static void GetInventoryFromPayload(JSONObject p_payload, ref List<ServerInventoryItem> p_inventory)
        {
            if (!IsValidPayload(p_payload) || p_payload.Count < 0 || p_payload.IsEmptyArray())
            {
                return;
            }

            foreach (JSONObject item in p_payload.list)
            {
                ServerInventoryItem newItem = null;
                SetItemFromPayload(item, ref newItem);

                p_inventory.Add(newItem);
            }
        }

        #endregion

        #region Store
        /// <summary>
        /// Appends one GachaEventsInfo per event node to the caller's list without clearing it.
        /// Dates and ids stay as strings, price is a float, and is_ticket_usable is true for any
        /// positive value. Events with a sets node get their item sets filled through
        /// ParseCollections.
        /// </summary>
        public static void GetGachaEvents(JSONObject p_payload, ref List<GachaEventsInfo> p_gachaEvents)
        {
            if (!IsValidPayload(p_payload) || p_payload.Count < 0 || p_payload.IsEmptyArray())
            {
                return;
            }

            foreach (JSONObject currentEvent in p_payload.list)
            {
                GachaEventsInfo eventInfo = new GachaEventsInfo();

                eventInfo.id = GetStringField(currentEvent, "id", string.Empty);
                eventInfo.gacha_type_id = GetStringField(currentEvent, "gacha_type_id", string.Empty);
                eventInfo.gacha_status_id = GetStringField(currentEvent, "gacha_status_id", string.Empty);
                eventInfo.name = GetStringField(currentEvent, "name", string.Empty);
                eventInfo.date_created = GetStringField(currentEvent, "date_created", string.Empty);
                eventInfo.start_date = GetStringField(currentEvent, "start_date", string.Empty);
                eventInfo.end_date = GetStringField(currentEvent, "end_date", string.Empty);
                eventInfo.price = GetField<float>(currentEvent, "price");

                #region Reward details
                eventInfo.reward_item_type = GetStringField(currentEvent, "reward_item_type", string.Empty);
                eventInfo.reward_amount = GetField<int>(currentEvent, "reward_amount");
                eventInfo.reward_same_set_flag = GetStringField(currentEvent, "reward_same_set_flag", string.Empty);
                #endregion

                eventInfo.pay_times = GetField<int>(currentEvent, "pay_times");
                eventInfo.free_times = GetField<int>(currentEvent, "free_times");
                eventInfo.is_ticket_usable = GetField<int>(currentEvent, "is_ticket_usable") > 0;

                eventInfo.filter_by = GetStringField(currentEvent, "filter_by", string.Empty);
                eventInfo.element = GetStringField(currentEvent, "element", string.Empty);

                if (currentEvent.HasField("sets"))
                {
                    ParseCollections(currentEvent["sets"], ref eventInfo.sets);
                }

                p_gachaEvents.Add(eventInfo);
            }
        }

        /// <summary>
        /// Clears p_sets, then adds one list per set that has "items". Items are enumerated from
        /// set["items"].
        /// </summary>
        private static void ParseCollections(JSONObject p_jsonObj, ref List<List<ChestDetails>> p_sets)
        {
            p_sets.Clear();

            foreach (JSONObject set in p_jsonObj.list)
            {
                // Sets without an items node are skipped entirely, so p_sets can hold fewer lists
                // than there are sets in the payload.
                if (set.HasField("items"))
                {
                    List<ChestDetails> gachaSetItems = new List<ChestDetails>();

                    foreach (JSONObject item in set["items"].list)
                    {
                        ChestDetails chestDetails = new ChestDetails();

                        chestDetails.item_id = GetStringField(item, "item_id", string.Empty);
                        chestDetails.item_level = GetField<int>(item, "item_level");
                        chestDetails.item_tier = GetField<int>(item, "item_tier");

                        gachaSetItems.Add(chestDetails);
                    }

                    p_sets.Add(gachaSetItems);
                }
            }
        }
        #endregion

        #region Achievement
        /// <summary>
        /// Adds every achievement in an array payload to the caller's dictionary, keyed by its id
        /// field parsed as an int. Entries whose id is missing or not an integer are skipped.
        /// Dictionary.Add throws on a key that is already present, so neither the dictionary nor
        /// the payload may already contain an id being added.
        /// </summary>
        public static void GetAchievements(JSONObject p_payload, ref Dictionary<int, AchievementManager.AchievementItem> p_achievements)
        {
            if (!IsValidPayload(p_payload) || p_payload.Count < 0 || p_payload.IsEmptyArray())
            {
                return;
            }

            foreach (JSONObject achievementPayload in p_payload.list)
            {
                AchievementManager.AchievementItem achievementItem = ParseSingleAchievement(achievementPayload);

                int tempId = -1;

                if (int.TryParse(achievementItem.db_id, out tempId))
                {
                    p_achievements.Add(tempId, achievementItem);
                }
            }
        }

        /// <summary>
        /// Builds one AchievementItem by walking the node's keys, so absent keys leave the
        /// constructor's values. A failed numeric parse logs a warning and stores 0, except
        /// tracking, which stores 999 as the target progress. Flag fields are true only for exactly
        /// "1".
        /// </summary>
        static AchievementManager.AchievementItem ParseSingleAchievement(JSONObject p_payload)
        {
            AchievementManager.AchievementItem newAchievement = new AchievementManager.AchievementItem();

            foreach (string key in p_payload.keys)
            {
                int temp = 0;
                switch (key)
                {
                    case "id":
                        newAchievement.db_id = p_payload[key].str;
                        break;

                    case "achievement_id":
                        newAchievement.id = p_payload[key].str;
                        break;

                    case "ios_achievement_id":
                        newAchievement.ios_id = p_payload[key].str;
                        break;

                    case "achievement_name":
                        newAchievement.title = p_payload[key].str;
                        break;

                    case "description":
                        newAchievement.description = p_payload[key].str;
                        break;

                    case "reward_xp":
                        if (NBGeneric.TryParse<int>(p_payload[key].str, out temp))
                        {
                            newAchievement.rewards.rewardXP = temp;
                        }
                        else
                        {
                            Dbg.LogWarn("Unable to parse the reward XP");
                            newAchievement.rewards.rewardXP = 0;
                        }
                        break;

                    case "reward_igc":
                        if (NBGeneric.TryParse<int>(p_payload[key].str, out temp))
                        {
                            newAchievement.rewards.rewardIgc = temp;
                        }
                        else
                        {
                            Dbg.LogWarn("Unable to parse the reward IGC");
                            newAchievement.rewards.rewardIgc = 0;
                        }
                        break;

                    case "tracking":
                        if (NBGeneric.TryParse<int>(p_payload[key].str, out temp))
                        {
                            newAchievement.targetProgress = temp;
                        }
                        else
                        {
                            Dbg.LogWarn("Unable to parse the achievement tracking");
                            newAchievement.targetProgress = 999;
                        }
                        break;

                    case "item_id":
                        string rewardItems = p_payload[key].str;

                        // Comma-separated ids become several entries, so "a,b" adds a and b. Split
                        // keeps empty pieces, so "a," adds a and an empty string. A single
                        // non-empty id is added alone, and an empty string adds nothing. The
                        // pet_id case below follows the same rule.
                        if (rewardItems.Contains(","))
                        {
                            string[] items = rewardItems.Split(',');

                            foreach (string item in items)
                            {
                                newAchievement.rewards.rewardItemIds.Add(item);
                            }
                        }
                        else if (!string.IsNullOrEmpty(rewardItems))
                        {
                            newAchievement.rewards.rewardItemIds.Add(rewardItems);
                        }
                        break;

                    case "pet_id":
                        string rewardPets = p_payload[key].str;

                        if (rewardPets.Contains(","))
                        {
                            string[] pets = rewardPets.Split(',');

                            foreach (string pet in pets)
                            {
                                newAchievement.rewards.rewardPetIds.Add(pet);
                            }
                        }
                        else if (!string.IsNullOrEmpty(rewardPets))
                        {
                            newAchievement.rewards.rewardPetIds.Add(rewardPets);
                        }
                        break;

                    case "diamond":
                        if (NBGeneric.TryParse<int>(p_payload[key].str, out temp))
                        {
                            newAchievement.rewards.rewardPrem = temp;
                        }
                        else
                        {
                            Dbg.LogWarn("Unable to parse the achievement reward PGC");
                            newAchievement.rewards.rewardPrem = 0;
                        }
                        break;

                    case "unlocked":
                        newAchievement.Achieved = (p_payload[key].str == "1");
                        break;

                    case "is_marked":
                        newAchievement.marked = (p_payload[key].str == "1");
                        break;

                    case "is_claimed":
                        newAchievement.Claimed = (p_payload[key].str == "1");
                        break;

                    case "current_progress":
                        if (NBGeneric.TryParse<int>(p_payload[key].str, out temp))
                        {
                            newAchievement.progress = temp;
                        }
                        else
                        {
                            Dbg.LogWarn("Unable to parse the achievement progress");
                            newAchievement.progress = 0;
                        }
                        break;

                    default:
                        break;
                }
            }

            // An unlocked achievement is forced to show full progress, whatever current_progress
            // said. This runs after the key loop, so the order of keys in the payload cannot undo
            // it.
            if (newAchievement.Achieved)
            {
                newAchievement.progress = newAchievement.targetProgress;
            }

            // Whether the achievement was already shown is kept locally in PlayerPrefs, under the
            // achievement id followed by ".displayed", not in the payload. An absent key reads as
            // 0, which gives false.
            newAchievement.displayed = (PlayerPrefs.GetInt(newAchievement.id + ".displayed") > 0) ? true : false;

            return newAchievement;
        }
        #endregion

        #region Announcement
        /// <summary>
        /// Parses a flat, JSON-like notification string by hand instead of with JSONObject. Braces,
        /// newlines, tabs and double quotes are stripped, the rest is split on commas, and each
        /// piece is split on ':' with index 1 taken as the value. Example:
        /// {"type":"friend_assists","message":"hi","ts":5} becomes type:friend_assists, message:hi
        /// and ts:5, giving AnnTypeId MAX, a body of hi and DbId 5. A comma inside the message
        /// splits it, and text after a second colon in a piece is dropped.
        /// </summary>
        public static AnnouncementData ParseFriendNotification(string p_str)
        {
            // {"type":"sosicial","message":"นี่คือข้อความจ้า","ts":1440545264}
            AnnouncementData data = new AnnouncementData();

            p_str = p_str.Replace("{", string.Empty);
            p_str = p_str.Replace("}", string.Empty);
            p_str = p_str.Replace("\n", string.Empty);
            p_str = p_str.Replace("\t", string.Empty);
            p_str = p_str.Replace("\"", string.Empty);
            string[] temp = p_str.Split(',');
            foreach (string s in temp)
            {
                if (s.Contains(":") == false)
                {
                    continue;
                }

                // Pieces are tested by substring in the order type, message, ts, and the first
                // match wins. A message piece whose text contains "type" is therefore handled as
                // the type piece.
                if (s.Contains("type"))
                {
                    string idString = s.Split(':')[1];

                    // Only friend_assists changes the type; any other value leaves AnnTypeId at
                    // its default.
                    if ("friend_assists" == idString)
                    {
                        data.AnnTypeId = AnnoucementTypeId.MAX;
                    }
                }
                else if (s.Contains("message"))
                {
                    data.AnnounceMessage.Body = s.Split(':')[1];
                }
                else if (s.Contains("ts"))
                {
                    long temp2;
                    NBGeneric.TryParse<long>(s.Split(':')[1], out temp2);
                    // The timestamp is parsed as a long and then cast to int for DbId.
                    data.DbId = (int)temp2;
                }
            }

            return data;
        }

        /// <summary>
        /// Builds an AnnouncementData from one announcement node. Numeric ids go through
        /// NBGeneric.TryParse into the target fields, and the type number is cast to
        /// AnnoucementTypeId without a range check. The message, attachments and claim state each
        /// come from an optional sub-node.
        /// </summary>
        public static AnnouncementData ParseAnnouncementData(JSONObject p_payload)
        {
            AnnouncementData data = new AnnouncementData();
            // id
            string idString = GetStringField(p_payload, "id", string.Empty);
            NBGeneric.TryParse<int>(idString, out data.DbId);

            // announcement_type_id
            idString = GetStringField(p_payload, "announcement_type_id", string.Empty);
            int temp;
            NBGeneric.TryParse<int>(idString, out temp);
            data.AnnTypeId = (AnnoucementTypeId)temp;

            // name
            data.Name = GetStringField(p_payload, "name", string.Empty);

            // start_date
            data.StartDate = GetStringField(p_payload, "start_date", string.Empty);

            // end_date
            data.EndDate = GetStringField(p_payload, "end_date", string.Empty);

            // event_id
            data.EventId = GetStringField(p_payload, "event_id", string.Empty);

            // message
            if (p_payload.HasField("message"))
            {
                data.AnnounceMessage = ParseAnnouncementMessage(p_payload["message"]);
            }

            // attachments
            if (p_payload.HasField("attachments"))
            {
                data.AnnouncementRewards = ParseAnnouncementRewards(p_payload["attachments"]);
            }

            // attachment_claim
            if (p_payload.HasField("attachment_claim"))
            {
                // This step must follow the attachments step, because it sets Claimed on the
                // rewards created there. One flag from the claim node is applied to every reward;
                // rewards are not tracked one by one.
                bool isClaimed = ParseAnnouncementClaimed(p_payload["attachment_claim"]);

                // Set all the rewards to the same claimed value as the announcement. (Might need to change in the future)
                foreach (int reward in data.AnnouncementRewards.Keys)
                {
                    data.AnnouncementRewards[reward].Claimed = isClaimed;
                }
            }

            return data;
        }

        /// <summary>
        /// Returns a message object even for null or NULL input, in which case it keeps its
        /// constructor values. ConvertNewline turns each [newline] marker in the body into a line
        /// break.
        /// </summary>
        public static AnnouncementMessage ParseAnnouncementMessage(JSONObject p_payload)
        {
            AnnouncementMessage newMessage = new AnnouncementMessage();

            if (p_payload != null && p_payload.type != JSONObject.Type.NULL)
            {
                // id
                string idString = GetStringField(p_payload, "id", string.Empty);
                NBGeneric.TryParse<int>(idString, out newMessage.DbId);

                // announcement_id
                idString = GetStringField(p_payload, "announcement_id", string.Empty);
                NBGeneric.TryParse<int>(idString, out newMessage.AnnoucementId);

                // title
                newMessage.Title = GetStringField(p_payload, "title", string.Empty);

                // body
                newMessage.Body = ConvertNewline(GetStringField(p_payload, "body", string.Empty));

                // lang
                newMessage.Language = GetStringField(p_payload, "lang", string.Empty);

                // image_key
                newMessage.ImgKey = GetStringField(p_payload, "image_key", string.Empty);

                // image_url
                newMessage.ImgUrl = GetStringField(p_payload, "image_url", string.Empty);

                // image_md5
                newMessage.ImgMd5 = GetStringField(p_payload, "image_md5", string.Empty);
            }

            return newMessage;
        }

        /// <summary>
        /// Builds a dictionary of rewards keyed by their id. A repeated id overwrites the earlier
        /// reward through the indexer instead of throwing. Null, NULL or empty input gives an empty
        /// dictionary, never null.
        /// </summary>
        public static Dictionary<int, AnnouncementReward> ParseAnnouncementRewards(JSONObject p_payload)
        {
            Dictionary<int, AnnouncementReward> allRewards = new Dictionary<int, AnnouncementReward>();

            if (p_payload != null && p_payload.type != JSONObject.Type.NULL && !p_payload.IsEmptyArray())
            {
                AnnouncementReward reward = null;

                foreach (JSONObject list in p_payload.list)
                {
                    reward = new AnnouncementReward();

                    // id
                    string tempString = GetStringField(list, "id", string.Empty);
                    NBGeneric.TryParse<int>(tempString, out reward.DbId);

                    // announcement_id
                    tempString = GetStringField(list, "announcement_id", string.Empty);
                    NBGeneric.TryParse<int>(tempString, out reward.AnnouncementId);

                    tempString = GetStringField(list, "announcement_attachment_type_id", string.Empty);
                    NBGeneric.TryParse<int>(tempString, out reward.TypeId);

                    // attachment_value
                    tempString = GetStringField(list, "attachment_value", string.Empty);
                    NBGeneric.TryParse<int>(tempString, out reward.Amount);

                    reward.TypeName = GetStringField(list, "announcement_attachment_type_name", string.Empty);
                    // For item attachments, attachment_value holds an item id rather than a count,
                    // so it is stored as ItemId and the amount is fixed at 1. This overwrites the
                    // earlier integer parse of the same value into Amount.
                    if (reward.TypeName == "Item")
                    {
                        reward.ItemId = list["attachment_value"].str;
                        reward.Amount = 1;
                    }

                    allRewards[reward.DbId] = reward;
                }
            }

            return allRewards;
        }

        public static bool ParseAnnouncementClaimed(JSONObject p_payload)
        {
            // An empty JSON string serialises to two quote characters, which is what this compares
            // against.
            if(p_payload.ToString() == "\"\"")
            {
                return false;		// Wrong payload from attachmnet_claim => empty string
            }

            // Apart from that empty string, any non-null node that is not NULL counts as claimed;
            // its contents are not inspected.
            if (p_payload != null && p_payload.type != JSONObject.Type.NULL)
            {
                return true;
            }

            return false;
        }
        #endregion

        #region Combat

        /// <summary>
        /// Fills battle details for a dungeon start: the dungeon key, the monster ids, and the
        /// chest contents per monster, appending to the lists already on p_battleDetails. Returns
        /// WrongPayload for an invalid payload or a null target, or when the Dbg.Assert check on
        /// the monster count returns true. Returns Success otherwise.
        /// </summary>
        public static ConnectionResults GetStartDungeonFromPayload(JSONObject p_payload, ref ServerBattleDetails p_battleDetails)
        {
            if (!IsValidPayload(p_payload) || p_payload.Count < 0 || p_payload.IsEmptyArray() || p_battleDetails == null)
            {
                return ConnectionResults.WrongPayload;
            }

            p_battleDetails.dungeon_key = GetStringField(p_payload, "dungeon_key", string.Empty);

            // Monster Ids
            JSONObject monstersObj = p_payload.GetField("monster_ids");

            int numberOfMonsters = 0;

            if (monstersObj != null && monstersObj.type != JSONObject.Type.NULL && !monstersObj.IsEmptyArray())
            {
                numberOfMonsters = monstersObj.Count;

                // Monster ids are looked up by generated names, monster_id_0 up to
                // monster_id_(n-1), where n is the element count of monster_ids. A missing name
                // adds an empty string, so the list always grows by exactly n.
                for (int index = 0; index < numberOfMonsters; index++)
                {
                    p_battleDetails.monster_ids.Add(GetStringField(monstersObj, "monster_id_" + index, string.Empty));
                }
            }

            if (Dbg.Assert(numberOfMonsters > 0, "No battle found from the paylod"))
            {
                return ConnectionResults.WrongPayload;
            }

            // Chest map
            JSONObject chestMapObj = p_payload.GetField("chest_map");

            if (chestMapObj != null && chestMapObj.type != JSONObject.Type.NULL && !chestMapObj.IsEmptyArray())
            {
                for (int index = 0; index < numberOfMonsters; index++)
                {
                    // Chest keys are built as monster_id followed directly by the index, with no
                    // underscore (for example monster_id0), unlike the monster id keys above.
                    if (!chestMapObj.keys.Contains("monster_id" + index))
                    {
                        // A monster with no chest key adds one null entry. A monster with content
                        // adds one entry per item node, and a present but empty node adds nothing,
                        // so chest_list does not line up one-to-one with monsters. Example: two
                        // monsters with two items under monster_id1 give [null, item A, item B].
                        p_battleDetails.chest_list.Add(null);
                    }
                    else
                    {
                        ChestDetails newChest = new ChestDetails();

                        // Extract chest content from current index
                        JSONObject chestJSONObj = chestMapObj.GetField("monster_id" + index);

                        if (chestJSONObj != null && chestJSONObj.type != JSONObject.Type.NULL && !chestJSONObj.IsEmptyArray())
                        {
                            foreach (JSONObject itemObj in chestJSONObj.list)
                            {
                                newChest = new ChestDetails();

                                if (itemObj != null)
                                {
                                    // Monster Id
                                    newChest.monster_id = p_battleDetails.monster_ids[index];
                                    // Item id
                                    newChest.item_id = GetStringField(itemObj, "item_id", string.Empty);
                                    // Item type
                                    newChest.item_type = GetStringField(itemObj, "item_type", string.Empty);
                                    // Item level
                                    string stringItemLevel = GetStringField(itemObj, "item_level", string.Empty);
                                    // An empty level or tier string is replaced by "1" before
                                    // parsing, so a chest item without them counts as level 1 and
                                    // tier 1.
                                    stringItemLevel = (stringItemLevel == string.Empty) ? "1" : stringItemLevel;
                                    NBGeneric.TryParse<int>(stringItemLevel, out newChest.item_level);
                                    // Item Tier
                                    string stringItemTier = GetStringField(itemObj, "item_tier", string.Empty);
                                    stringItemTier = (stringItemTier == string.Empty) ? "1" : stringItemTier;
                                    NBGeneric.TryParse<int>(stringItemTier, out newChest.item_tier);
                                    // Chest Type
                                    newChest.chest_type = GetStringField(itemObj, "chest_type", string.Empty);
                                }

                                // One chest is added per item node. A fresh ChestDetails instance
                                // is made for each item, so every entry keeps its own values.
                                p_battleDetails.chest_list.Add(newChest);
                            }
                        }
                    }
                }
            }

            return ConnectionResults.Success;
        }

        #endregion

        /// <summary>
        /// Central field reader. It returns the field's str, or p_defaultStr with a SERVICES
        /// warning when the payload fails IsValidPayload or lacks the field. Because of that
        /// warning, optional fields read through here are logged each time they are absent.
        /// </summary>
        public static string GetStringField(JSONObject p_payload, string p_field, string p_defaultStr = "")
        {
            if (!IsValidPayload(p_payload) || !p_payload.HasField(p_field))
            {
                Dbg.LogWarn("Could not find field from payload : " + p_field, Dbg.NBLogType.SERVICES);
                return p_defaultStr;
            }
            return p_payload[p_field].str;
        }

        /// <summary>
        /// Null becomes an empty string, and each literal [newline] marker becomes a line feed; for
        /// example, a[newline]b gives a, a line feed, then b.
        /// </summary>
        public static string ConvertNewline(string p_str)
        {
            if (p_str == null)
            {
                return string.Empty;
            }

            p_str = p_str.Replace("[newline]", "\n");
            return p_str;
        }

        /// <summary>
        /// Shorthand for the overload below with default(T), so a missing or unparsable value gives
        /// 0, false, null or DateTime.MinValue depending on T.
        /// </summary>
        public static T GetField<T>(JSONObject p_payload, string p_field)
        {
            return GetField(p_payload, p_field, default(T));
        }

        /// <summary>
        /// Reads the field as text through GetStringField and converts it with NBGeneric.TryParse.
        /// An empty or missing field returns p_default without parsing. A failed parse restores
        /// p_default, because the out argument may have been overwritten. Example:
        /// GetField&lt;int&gt;(p, "level", 5) gives 12 for "12", and 5 for "abc" or a missing
        /// field.
        /// </summary>
        public static T GetField<T>(JSONObject p_payload, string p_field, T p_default)
        {
            T tempObj = p_default;

            string tempString = GetStringField(p_payload, p_field, string.Empty);

            if (tempString == string.Empty)
            {
                return tempObj;
            }

            if (! NBGeneric.TryParse(tempString, out tempObj))
            {
                tempObj = p_default;
            }

            return tempObj;
        }

        #region Error Message Parsing
        public static int ErrorCode(Services.ServiceHandle p_handle)
        {
            // Returns the handle's return code, or -1 for a null handle.
            return p_handle == null ? -1 : p_handle.nReturnCode; 
        }

        /// <summary>
        /// Builds a diagnostic string in the form [code] message. A null handle gives (NULL), and a
        /// no-internet handle gives (NO INTERNET) before the return code is looked at. A handle
        /// without a message field gives [code] (EMPTY). Example: code 1301 with message x gives
        /// [1301] x.
        /// </summary>
        public static string GetErrorMessage(ServiceHandle p_handle)
        {
            if (p_handle == null)
            {
                return "(NULL)";
            }

            string errorStr = null;
            
            if (p_handle.IsNoInternet())
            {
                return "(NO INTERNET)";
            }

            if (p_handle.returnJson != null && p_handle.returnJson.HasField("message"))
            {
                errorStr = p_handle.returnJson["message"].str;
            }
            else
            {
                errorStr = "(EMPTY)";
            }

            return "[" + p_handle.nReturnCode + "] " + errorStr;
        }

        /// <summary>
        /// Looks up p_key in NBLocalization. When a handle is given, the localized text is prefixed
        /// with its code, for example [Error:1205].
        /// </summary>
        public static string FormatMessage(string p_key, ServiceHandle p_handle)
        {
            if (p_handle == null)
            {
                return NBLocalization.Instance.Get(p_key);
            }

            return "[Error:" + p_handle.nReturnCode + "] " + NBLocalization.Instance.Get(p_key);
        }

        public static bool IsEnterDungeonError(Services.ServiceHandle p_handle)
        {
            // True only for codes 1200 to 1206 inclusive; a null handle gives false.
            return (p_handle != null && p_handle.nReturnCode >= 1200 && p_handle.nReturnCode <= 1206);
        }

        #endregion
    }
}
