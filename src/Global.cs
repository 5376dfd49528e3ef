/*
 * Holds process-wide static configuration: version strings, screen scaling ratios, server endpoint
 * URLs, character asset paths and default item names. Endpoint and asset-path properties are
 * getters that join a base path to a fixed route on every read, so they follow the base-path
 * fields as they are now. Fields such as CLIENT_VERSION and SERVICE_CALL_BASE_PATH are computed
 * once, in textual order, when the type is first initialized. Init must run before the scaling
 * ratios reflect the screen, and until then they read 1. The element-to-icon map is readonly only
 * as a reference: its five entries can still be changed, and indexing it with an unlisted element
 * throws KeyNotFoundException.
 */
using UnityEngine;
using Models;
using System.Collections.Generic;

public class GLOBAL
{
    /// <summary>
    /// This is a compile-time constant, unlike the mutable statics below. Init divides it by half
    /// the screen height to get ORTHO_RATIO, so a 720-pixel-high screen gives 360/360 = 1.
    /// </summary>
    public const float FIXED_ORTHO_SIZE = 360.0f;
    public static string URL_APP_VERSION = "1.2.0";
    public static string CLIENT_VERSION = URL_APP_VERSION + ".1";
    public static string STORE_APP_VERSION = "1.3.3";
    public static string PATCH_VERSION = "1.2.0";
    public static string PLATFORM_NAME = "android";
    public static string APP_STORE_LINK = "market://details?id=com.vallador.monsterslayer";
    public static string VALLADOR_ZHS_WEBSITE = "http://studio.example/2013/04/monster-blade-4/?lang=zh-hans";
    /// <summary>
    /// Current aspect ratio
    /// </summary>
    public static float DELTA_RATIO = 1.0f;
    /// <summary>
    /// Current screen scale, based on 960x640
    /// </summary>
    public static float WIDTH_RATIO = 1.0f;

    /// <summary>
    /// 设计图的基准分辨率, 现为iPhone 640x960
    /// </summary>
    public static float BASE_WIDTH = 960.0f;
    /// <summary>
    /// With BASE_WIDTH this gives the reference aspect ratio 960/640 = 1.5, which Init compares
    /// with the device's aspect ratio to choose between fitting by width or by height.
    /// </summary>
    public static float BASE_HEIGHT = 640.0f;

    /// <summary>
    /// These stay at 1 until Init overwrites them, as do DELTA_RATIO and WIDTH_RATIO, so code
    /// reading them before Init gets unscaled values.
    /// </summary>
    public static float UI_SCALE_FACTOR = 1.0f;
    public static float ORTHO_RATIO = 1f;

    //Server shit
    public static int SERVER_TIME_CMD = 10;
    /// <summary>
    /// The product evaluates to 7200 at type initialization.
    /// </summary>
    public static int SERVER_TIME_KEY = 60*120;

    public static string SERVER_CHECK = "http://check.ms.studio.example/";

    public static string SERVER_URL_LIVE = "https://ms.studio.example/";
    public static string SERVER_NOTIFICATION_PRODUCTION = "http://notifications.studio.example/";

    private static string LIVE_SEED_SERVER = "http://seed-server.studio.example/";

    private static string STAGING_LOAD_TEST = "http://loadtest.ms.studio.example/";

    public static string SERVER_URL_DEV = "http://dev.ms.studio.example/";
    public static string SERVER_URL_STAGING ="http://st.ms.studio.example/";
    public static string SERVER_NOTIFICATION_STAGING = "http://st-notifications.studio.example/";
    public static string SERVER_NOTIFICATION_GAME_ID = "6";
    public static string SERVER_VALLADOR_PLATFORM_APPID = "monsterslayer";
    public static string SERVER_VALLADOR_PLATFORM_HASHSALT = "YOUR_PLATFORM_HASH_SALT";

    public static string ASSETS_BUNDLE_URL = "info/latest.info";
    public static string SERVER_ERROR_TAG = "MS_ServerCall_Failed ->";
    public static string SERVER_FIXED_KEY_ACCOUNT_UPDATE_DEVICE_ID = "YOUR_ACCOUNT_FIXED_KEY";
    public static string SERVER_FIXED_KEY_ACCOUNT_REGISTER = "YOUR_ACCOUNT_FIXED_KEY";
    public static string SERVER_FIXED_KEY_SECURITY_KEY = "YOUR_ACCOUNT_FIXED_KEY";
    public static string SERVER_FIXED_KEY_SECURITY_KEY_SPECIAL = "YOUR_ACCOUNT_FIXED_KEY";
    public static string SERVER_FIXED_KEY_NEW_INSTALLATION = "YOUR_NEW_INSTALLATION_FIXED_KEY";
    public static string SERVER_FIXED_KEY_CACHE = "YOUR_CACHE_FIXED_KEY";

    // 0 = LIVE, 1 = STAGING, 2 = DEV
    public enum ServerType {
        LIVE,
        STAGING,
        DEV,
        /// <summary>
        /// Max sits after the last real entry, so (int)Max is 3, the number of server kinds, and it
        /// can serve as a count or upper bound.
        /// </summary>
        Max
    };
    /// <summary>
    /// Only a getter exposes this field, and no member of this class assigns it after its
    /// initializer, so SERVER_TYPE reports LIVE.
    /// </summary>
    private static ServerType Server_type = ServerType.LIVE;

    public static ServerType SERVER_TYPE {
        get {            
            return Server_type;
        }
    }

    /// <summary>
    /// The getter is evaluated on each read, so it follows the current SERVICE_CALL_BASE_PATH and
    /// PLATFORM_NAME. It yields the service base, then the platform name, then a trailing slash.
    /// </summary>
    public static string ASSETS_BASE_PATH {
        get{ return SERVICE_CALL_BASE_PATH + PLATFORM_NAME + "/";}
    }

    // ---------------------------
    // SERVICE CALL
    // ----------------------------

    public static string SERVICE_CALL_BASE_PATH = SERVER_URL_LIVE + URL_APP_VERSION + "/"; //live
    /// <summary>
    /// This is copied once from the production notification root at type initialization.
    /// SRVCMD_SEND_DEVICE_TOKEN reads it on each access, so reassigning it redirects that endpoint.
    /// </summary>
    public static string NOTIFY_SERVER_BASE_PATH = SERVER_NOTIFICATION_PRODUCTION;

    public static int PROMOTION_UI_WIDTH = 864;
    public static int PROMOTION_UI_HEIGHT = 512;
    
    /// <summary>
    /// Each SRVCMD_ property except SRVCMD_SEND_DEVICE_TOKEN concatenates the current
    /// SERVICE_CALL_BASE_PATH with a relative route on every read. The base path is the live root,
    /// the app version and a slash, so routes carry no leading slash. Reassigning the base path at
    /// runtime redirects all of them at once.
    /// </summary>
    public static string SRVCMD_PATCH_INFO {
        get{ return SERVICE_CALL_BASE_PATH + "api/server/patch_info/";}
    }

    /// <summary>
    /// This resolves to exactly the same URL as SRVCMD_PATCH_INFO. Any difference between the two
    /// comes only from how a caller uses them.
    /// </summary>
    public static string SRVCMD_PATCH_INFO_FORCED {
        get{ return SERVICE_CALL_BASE_PATH + "api/server/patch_info/";}
    }

    public static string SRVCMD_REGISTER_VALLADOR_ACCOUNT {
        get {
            return SERVICE_CALL_BASE_PATH + "api/account/register";
        }
    }

    public static string SRVCMD_REGISTER_UPDATE_VALLADOR_ACCOUNT {
        get {
            return SERVICE_CALL_BASE_PATH + "api/account/create_update_user";
        }
    }

    public static string SRVCMD_UPDATE_DEVICE_ID {
        get { return SERVICE_CALL_BASE_PATH + "api/account/update_device_id"; }
    }

    /// <summary>
    /// This route ends with a slash, as do patch_info/, security/key/, character/find/ and
    /// character/inventory/. Text appended to it lands in a new path segment instead of extending
    /// the route name.
    /// </summary>
    public static string SRVCMD_IS_REGISTERED {
        get {
            return SERVICE_CALL_BASE_PATH + "api/account/is_registered/";
        }
    }
    
    public static string SRVCMD_RETRIEVE_SECRET_KEY {
        get {
            return SERVICE_CALL_BASE_PATH + "api/security/key/";
        }
    }

    public static string SRVCMD_SAVE_VALLADOR_ACCOUNT_VERSION {
        get {
            return SERVICE_CALL_BASE_PATH + "api/account/save_version";
        }
    }

    public static string SRVCMD_SAVE_SESSION_TIMESTAMP {
        get {
            return SERVICE_CALL_BASE_PATH + "api/account/save_session_timestamp";
        }
    }

    public static string SRVCMD_SAVE_CLIENT_INFO {
        get {
            return SERVICE_CALL_BASE_PATH + "api/account/save_client_info";
        }   
    }

    public static string SRVCMD_REGISTER_CHARACTER {
        get {
            return SERVICE_CALL_BASE_PATH + "api/character/register";
        }
    }

    public static string SRVCMD_UPDATE_CHARACTER {
        get {
            return SERVICE_CALL_BASE_PATH + "api/character/update";
        }
    }

    public static string SRVCMD_GET_CHARACTER {
        get {
            return SERVICE_CALL_BASE_PATH + "api/character/find/";
        }   
    }
    
    public static string SRVCMD_GET_INVENTORY {
        get {
            return SERVICE_CALL_BASE_PATH + "api/character/inventory/";
        }   
    }
    
    public static string SRVCMD_UPDATE_INVENTORY {
        get {
            return SERVICE_CALL_BASE_PATH + "api/character/update_equipments";
        }   
    }

    public static string SRVCMD_SELL_ITEM {
        get {
            return SERVICE_CALL_BASE_PATH + "api/character/item/sell";
        }
    }

    public static string SRVCMD_SELL_ITEM_LIST {
        get {
            return SERVICE_CALL_BASE_PATH + "api/character/item/multi_sell";
        }
    }

    public static string SRVCMD_GET_ACHIEVEMENTS {
        get {
            return SERVICE_CALL_BASE_PATH + "api/achievements/all";
        }
    }
    
    public static string SRVCMD_UPDATE_PROGRESS {
        get {
            return SERVICE_CALL_BASE_PATH + "api/achievements/save_progress";
        }
    }

    public static string SRVCMD_UNLOCK_ACHIEVEMENT {
        get {
            return SERVICE_CALL_BASE_PATH + "api/achievements/unlock";   
        }
    }
    
    public static string SRVCMD_MARK_ACHIEVEMENTS {
        get {
            return SERVICE_CALL_BASE_PATH + "api/achievements/mark";
        }
    }

    public static string SRVCMD_CLAIM_ACHIEVEMENTS {
        get {
            return SERVICE_CALL_BASE_PATH + "api/achievements/claim";
        }
    }

    public static string SRVCMD_GET_ANNOUNCEMENTS {
        get {
            return SERVICE_CALL_BASE_PATH + "api/server/get_announcements";
        }
    }

    public static string SRVCMD_CLAIM_ANNOUNCEMENT {
        get {
            return SERVICE_CALL_BASE_PATH + "api/server/claim_announcement_attachments";
        }
    }

    public static string SRVCMD_DELETE_ANNOUNCEMENT {
        get {
            return SERVICE_CALL_BASE_PATH + "api/server/remove_announcement";
        }
    }

    public static string SRVCMD_UNLOCK_PET {
        get {
            return SERVICE_CALL_BASE_PATH + "api/pets/unlock";
        }
    }

    public static string SRVCMD_SWITCH_ACTIVE_PET {
        get {
            return SERVICE_CALL_BASE_PATH + "api/pets/switch_active";
        }
    }

    public static string SRVCMD_GET_PET_INFO {
        get {
            // Unlike character/find/, this route has no trailing slash, so anything appended
            // directly would extend the last segment rather than start a new one.
            return SERVICE_CALL_BASE_PATH + "api/pets/find";
        }
    }

    public static string SRVCMD_GET_UNLOCKED_PET_IDS {
        get {
            return SERVICE_CALL_BASE_PATH + "api/pets/unlocked";  
        }
    }

    public static string SRVCMD_FEED_PET {
        get {
            return SERVICE_CALL_BASE_PATH + "api/pets/feed";
        }
    }

    public static string SRVCMD_PLAY_PET {
        get {
            return SERVICE_CALL_BASE_PATH + "api/pets/play";
        }
    }

    public static string SRVCMD_HUNT {
        get {
            return SERVICE_CALL_BASE_PATH + "api/pets/hunt";
        }
    }

    public static string SRVCMD_CLAIM_HUNT_REWARD {
        get {
            return SERVICE_CALL_BASE_PATH + "api/pets/claim_hunt_rewards";
        }
    }

    public static string SRVCMD_PAY_END_HUNT {
        get {
            return SERVICE_CALL_BASE_PATH + "api/pets/pay_to_skip_hunt";
        }
    }

    public static string SRVCMD_SYNC_PET_INFO {
        get {
            return SERVICE_CALL_BASE_PATH + "api/pets/sync_from_client";
        }
    }

    public static string SRVCMD_LEADERBOARD_GLOBAL {
        get {
            return SERVICE_CALL_BASE_PATH + "api/leaderboard/global";
        }
    }

    public static string SRVCMD_LEADERBOARD_LOCAL {
        get {
            return SERVICE_CALL_BASE_PATH + "api/leaderboard/local";
        }
    }

    public static string SRVCMD_LEADERBOARD_SAVE_SCORE {
        get {
            return SERVICE_CALL_BASE_PATH + "api/leaderboard/save_score";    
        }
    }

    public static string SRVCMD_DAILY_PROMOTION {
        get {
            return SERVICE_CALL_BASE_PATH + "api/dungeons/active_promotions";
        }
    }

    public static string SRVCMD_DAILY_BONUS {
        get {
            return SERVICE_CALL_BASE_PATH + "api/account/daily_login_bonuses";
        }
    }

    public static string SRVCMD_DAILY_CLAIM {
        get {
            return SERVICE_CALL_BASE_PATH + "api/account/reward_daily_login_bonus";
        }
    }    

    public static string SRVCMD_SHOP_ITEMS {
        get {
            return SERVICE_CALL_BASE_PATH + "api/store/items";
        }
    }

    public static string SRVCMD_SHOP_PURCHASE {
        get {
            return SERVICE_CALL_BASE_PATH + "api/store/purchase";
        }
    }

    public static string SRVCMD_RETRY_BATTLE {
        get {
            return SERVICE_CALL_BASE_PATH + "api/dungeon/retry";
        }
    }

    public static string SRVCMD_FUSION_START {
        get {
            return SERVICE_CALL_BASE_PATH + "api/fusion/start";
        }
    }

    public static string SRVCMD_PLAY_GACHA {
        get {
            return SERVICE_CALL_BASE_PATH + "api/gacha/play";
        }
    }

    public static string SRVCMD_PLAY_MULTIGACHA {
        get {
            return SERVICE_CALL_BASE_PATH + "api/gacha/multi_play";
        }
    }

    public static string SRVCMD_GET_ALL_GACHA_EVENTS {
        get {
            return SERVICE_CALL_BASE_PATH + "api/gacha/all_events";
        }
    }


    public static string SRVCMD_RESET_DATA {
        get {
            return SERVICE_CALL_BASE_PATH + "api/account/reset_data";
        }
    }

    // add facebook friend ID to DB Character.friendsServerList
    public static string SRVCMD_ADD_FACEBOOK_FRIEND {
        get {
            return SERVICE_CALL_BASE_PATH + "api/friend/facebook_multi_add";
        }
    }

    // Update user weibo ID
    public static string SRVCMD_UPDATE_WEIBO_ID {
        get {
            return SERVICE_CALL_BASE_PATH + "api/friend/update_weibo_id";
        }
    }

    // add Weibo friend ID to DB Character.friendsServerList
    public static string SRVCMD_ADD_FWEIBO_FRIEND {
        get {
            return SERVICE_CALL_BASE_PATH + "api/friend/weibo_multi_add";
        }
    }

    public static string SRVCMD_ADD_FRIEND {
        get {
            return SERVICE_CALL_BASE_PATH + "api/friend/add";
        }
    }

    public static string SRVCMD_REMOVE_FRIEND {
        get {
            return SERVICE_CALL_BASE_PATH + "api/friend/remove";
        }
    }

    public static string SRVCMD_APPROVE_FRIEND_REQUEST {
        get {
            return SERVICE_CALL_BASE_PATH + "api/friend/approve";
        }
    }

    public static string SRVCMD_DENY_FRIEND_REQUEST {
        get {
            return SERVICE_CALL_BASE_PATH + "api/friend/deny";
        }
    }

    public static string SRVCMD_BLOCK_FRIEND {
        get {
            return SERVICE_CALL_BASE_PATH + "api/friend/block";
        }
    }

    public static string SRVCMD_GET_ALLIES_LIST {
        get {
            return SERVICE_CALL_BASE_PATH + "api/allies/list";
        }
    }

    public static string SRVCMD_GET_FRIENDS_LIST {
        get {
            return SERVICE_CALL_BASE_PATH + "api/friends/approved";
        }
    }

    public static string SRVCMD_GET_FRIENDS_PENDING_LIST {
        get {
            return SERVICE_CALL_BASE_PATH + "api/friends/pending";
        }    
    }

    public static string SRVCMD_GET_STRANGERS_LIST {
        get {
            return SERVICE_CALL_BASE_PATH + "api/friend/strangers";
        }
    }

    public static string SRVCMD_FRIEND_ASSISTS {
        get {
            return SERVICE_CALL_BASE_PATH + "api/friend/assists";
        }
    }

    public static string SRVCMD_SEND_GACHA_GIFT {
        get {
            return SERVICE_CALL_BASE_PATH + "api/account/send_free_premium_gacha_gift";
        }
    }

    public static string SRVCMD_GET_GIFT_SENDERS {
        get {
            return SERVICE_CALL_BASE_PATH + "api/account/get_premium_gacha_ticket_gift_senders";
        }
    }

    public static string SRVCMD_GET_NEW_MESSAGES{
        get {
            return SERVICE_CALL_BASE_PATH + "api/messaging/new_messages";
        }
    }

    public static string SRVCMD_SEND_MESSAGE{
        get {
            return SERVICE_CALL_BASE_PATH + "api/messaging/send";
        }
    }
    
    public static string SRVCMD_DUNGEON_START{
        get {
            return SERVICE_CALL_BASE_PATH + "api/dungeons/start";
        }
    }

    public static string SRVCMD_DUNGEON_EVENT_START{
        get {
            return SERVICE_CALL_BASE_PATH + "api/dungeons/start_event_session";
        }
    }

    public static string SRVCMD_DUNGEON_CONTINUE{
        get {
            return SERVICE_CALL_BASE_PATH + "api/dungeons/continue";
        }
    }

    public static string SRVCMD_DUNGEON_END{
        get {
            return SERVICE_CALL_BASE_PATH + "api/dungeons/end";
        }
    }

    public static string SRVCMD_UNLOCK_DUNGEON {
        get {
            return SERVICE_CALL_BASE_PATH + "api/dungeons/unlock";
        }
    }

    public static string SRVCMD_END_BATTLE {
        get {
            return SERVICE_CALL_BASE_PATH + "api/dungeons/end_battle";
        }
    }

    public static string SRVCMD_UNLOCK_SURVIVAL_GAME_MODE {
        get {
            return SERVICE_CALL_BASE_PATH + "api/dungeons/unlock_survival_game_mode";
        }
    }

    public static string SRVCMD_GET_UNLOCKED_CITIES {
        get { return SERVICE_CALL_BASE_PATH + "api/unlocked/cities"; }
    }

    public static string SRVCMD_GET_UNLOCKED_DUNGEONS {
        get { return SERVICE_CALL_BASE_PATH + "api/unlocked/dungeons"; }
    }

    public static string SRVCMD_GET_UNLOCKED_SURVIVAL_GAME_MODE {
        get { return SERVICE_CALL_BASE_PATH + "api/unlocked/survival_game_modes"; }
    }

    /// <summary>
    /// The cache routes below share the api/cache/clear/ prefix and differ only in their final
    /// segment.
    /// </summary>
    public static string SRVCMD_CLEAR_FRIENDS {
        get {
            return SERVICE_CALL_BASE_PATH + "api/cache/clear/friends";
        }
    }

    public static string SRVCMD_CLEAR_PENDING_FRIENDS {
        get {
            return SERVICE_CALL_BASE_PATH + "api/cache/clear/pending_friends";
        }
    }

    public static string SRVCMD_CLEAR_CHARACTERS {
        get {
            return SERVICE_CALL_BASE_PATH + "api/cache/clear/characters";
        }
    }

    public static string SRVCMD_CLEAR_PATCHINFO {
        get {
            return SERVICE_CALL_BASE_PATH + "api/cache/clear/patch_info";
        }
    }

    public static string SRVCMD_EVOLVE {
        get {
            return SERVICE_CALL_BASE_PATH + "api/fusion/evolve";
        }
    }

    public static string SRVCMD_GAME_SETTING {
        get {
            return SERVICE_CALL_BASE_PATH + "api/server/game_settings";
        }
    }

    public static string SRVCMD_ALL_ELIGIBLE_EVENTS {
        get {
            return SERVICE_CALL_BASE_PATH + "api/dungeons/eligible_events";
        }
    }

    /// <summary>
    /// This is the only endpoint built on the notification base rather than the service base. Its
    /// route also lacks the api/ prefix the service routes use.
    /// </summary>
    public static string SRVCMD_SEND_DEVICE_TOKEN {
        get { return NOTIFY_SERVER_BASE_PATH + "user/set_device_token"; }
    }

    public static string SRVCMD_ANALYTICS_NEW_INSTALLATION {
        get {
            return SERVICE_CALL_BASE_PATH + "api/account/log_new_installation";
        }
    }

    public static string SRVCMD_GAME_INITIALIZE {
        get {
            return SERVICE_CALL_BASE_PATH + "api/game/startup_sequence";
        }
    }

    public static string SRVCMD_PROMO_CODE {
        get {
            return SERVICE_CALL_BASE_PATH + "api/account/promotion_code";
        }
    }

    public static string SRVCMD_GET_ITEM_COLLECTIONS {
        get {
            return SERVICE_CALL_BASE_PATH + "api/character/item_collections";
        }
    }

    public static string SRVCMD_GET_DRAGON_SHOP {
        get {
            return SERVICE_CALL_BASE_PATH + "api/dragon_shops";
        }
    }

    public static string SRVCMD_EXCHANGE_DRAGON_POINTS {
        get {
            return SERVICE_CALL_BASE_PATH + "api/dragon_shop/exchange";
        }
    }

    public static string SRVCMD_GET_HOLY_SHOP {
        get {
            return SERVICE_CALL_BASE_PATH + "api/holy_shops";
        }
    }

    public static string SRVCMD_EXCHANGE_HOLY_DIAMONDS {
        get {
            return SERVICE_CALL_BASE_PATH + "api/holy_shop/exchange";
        }
    }

    public static string SRVCMD_METAPS_CLAIM {
        get {
            return SERVICE_CALL_BASE_PATH + "api/metaps/claim";
        }
    }

    public static string SRVCMD_DUPLICATE_CHARACTER {
        get {
            return SERVICE_CALL_BASE_PATH + "api/server/duplicate_character";
        }
    }
    
    /// <summary>
    /// Derives every scaling ratio from the current Screen size against the 960x640 reference.
    /// Nothing else here updates these fields, so call it again after the resolution changes.
    /// Screen width and height must be nonzero, because each division by them is a float division
    /// that yields infinity or NaN rather than throwing.
    /// </summary>
    public static void Init() {
        // Width ratio over height ratio equals the device aspect ratio divided by 1.5. For
        // 1136x640 it is (1136/960)/(640/640) = 1.1833.
        float deltaVdHd = ((float) Screen.width / GLOBAL.BASE_WIDTH) / ((float) Screen.height / GLOBAL.BASE_HEIGHT);
        DELTA_RATIO     = deltaVdHd;                                    //ResynchronizedResolution = thisResolution * (NativeResolution / ReferenceResolution) 
        WIDTH_RATIO     = (float) Screen.width / GLOBAL.BASE_WIDTH;
		// An orthographic size of half the screen height maps one world unit to one pixel.
		// Dividing the fixed 360 by that half height gives, for a 640-high screen, 360/320 =
		// 1.125.
		ORTHO_RATIO	= FIXED_ORTHO_SIZE / ((float) Screen.height * 0.5f);

		float refAR = GLOBAL.BASE_WIDTH / GLOBAL.BASE_HEIGHT;
		float deviceAR = (float) Screen.width / (float) Screen.height;
		float uiScaleFactor = 1.0f;
	    // This picks the smaller of the width and height ratios, so the 960x640 layout fits inside
	    // the screen. 1136x640 has aspect 1.775, above 1.5, so it takes the height ratio 640/640 =
	    // 1. 1024x768 has aspect 1.333, so it takes the width ratio 1024/960 = 1.0667.
	    if( refAR < deviceAR ) {
			uiScaleFactor = ((float) Screen.height / GLOBAL.BASE_HEIGHT);
		}
		else {
			uiScaleFactor = ((float) Screen.width / GLOBAL.BASE_WIDTH);
		}
		// Multiplying by ORTHO_RATIO moves the pixel scale into the fixed orthographic space.
		// 1136x640 gives 1 × 1.125 = 1.125. 1024x768 gives 1.0667 × (360/384 = 0.9375) = 1.0.
		UI_SCALE_FACTOR = uiScaleFactor * ORTHO_RATIO;
    }
	
    /// <summary>
    /// Each read calls Shader.Find and allocates a fresh Material, so callers receive separate
    /// instances and own each one. If the shader cannot be found, which in a player build usually
    /// means it was not included, the property returns null.
    /// </summary>
    public static Material UI_TEXTURE_MATERIAL {
        get {
            Material material = null;
            Shader shader = Shader.Find("Unlit/Transparent Colored"); 
            if(shader != null) {
                material = new Material(shader);
            }
            return material;
        }
    }

	public static string FacebookURL {
		get { return "https://graph.facebook.com/"; }
	}
    public static string TwitterURL {
        get { return "https://api.twitter.com/"; }
    }
    public static string WeiboURL {
        get { return "http://tp2.sinaimg.cn/"; }
    }
    
    //new parts info
    public static string WINGCHICKEN_SETNAME = "special_wingdragon_t5_a5";
    /// <summary>
    /// The set names follow a special_&lt;creature&gt;_t&lt;n&gt;_a&lt;n&gt; pattern. The forest
    /// strider is the only one with 3s where the others have 5s.
    /// </summary>
    public static string FORESTSTRIDER_SETNAME = "special_foreststrider_t3_a3";
    public static string HYDRA_SETNAME = "special_hydra_t5_a5";
    public static string STONEDRAGON_SETNAME = "special_stonedragon_t5_a5";
    public static string WOLF_SETNAME = "special_wolf_t5_a5";
    public static string DARK_WOLF_SETNAME = "special_dark_wolf_t5_a5";

    /// <summary>
    /// The five entries cover head, shoulder, body, leg and weapon. The array is a shared static,
    /// so writing an element changes it for every reader.
    /// </summary>
    public static string[] DEFAULT_PARTS = 
    {
        "set00-t1_head", 
        "set00-t1_shoulder", 
        "set00-t1_body",
        "set00-t1_leg",
        "weapon00-t1_weapon"        
    };
    /// <summary>
    /// This holds the same string as DEFAULT_PARTS[3]. It is a separate literal, so editing one
    /// does not update the other.
    /// </summary>
    public static string DEFAULT_BELT = "set00-t1_leg";
    
    /// <summary>
    /// Only these four are readonly and cannot be reassigned after type initialization. The
    /// surrounding string fields can be overwritten at runtime.
    /// </summary>
    public static readonly string DARKWOLF_SKILL_ICON = "Social/dark_ability";
    public static readonly string DEFAULT_ITEM_SKILL_PREFIX = "_GHOUL";
    public static readonly string DEFAULT_BASE_ITEM_ENDING = "_COMMON";
    public static readonly string DEFAULT_BASE_ITEM_FLAG = "BASE";
    /// <summary>
    /// The five ids are one weapon and four armour pieces. Like DEFAULT_PARTS, the array is shared
    /// and its elements can be written by any caller.
    /// </summary>
    public static string[] FRIEND_ASSIST_TUTORIAL_2 = {"WEAPON_WOLF_T5_HILL", "ARMOUR_HELM_WOLF_T5_HILL", "ARMOUR_CHEST_WOLF_T5_HILL", "ARMOUR_SHOULDERS_WOLF_T5_HILL", "ARMOUR_LEGGINGS_WOLF_T5_HILL" };
    public static string FRIEND_ASSIST_TUTORIAL_2_NAME = "lone_wanderer";

    // Constants for Item Character generated from Database
    public static string CHARACTER_PREF_NAME = "Character Generator Pref";
    public static string CHARACTER_DEFAULT_NAME = "Slayer"; // temporary

    /// <summary>
    /// This matches the five entries of DEFAULT_PARTS, but only by value. Adding or removing a
    /// default part does not change this count.
    /// </summary>
    public static int NUM_BASE_ITEMS = 5;

    // Constants for paths to resources
    public static string CHARACTER_ASSETBUNDLE_FOLDER = "assetbundles/";
    public static string CHARACTER_AB_ROOT_FOLDER = CHARACTER_ASSETBUNDLE_FOLDER + "characters/";
    /// <summary>
    /// The chained initializers resolve in order to
    /// assetbundles/characters/character_element_database.assetbundle. This works because each
    /// referenced field is declared earlier.
    /// </summary>
    public static string CHARACTER_ELEMENT_DATABASE = CHARACTER_AB_ROOT_FOLDER + "character_element_database.assetbundle";
    
    //Scene Names available on the build list, for convencience and precaution only; single source for Level Switcher to use
    public static string TITLE_SCENE = "TitleScreen";
    public static string ROOT_UI_SCENE = "Root_UI";
    public static string BATTLE_VIEW_SCENE = "BattleView";

    //Place holder for the gameSettings
    public static GameSettings GAME_SETTINGS = new GameSettings();

    public static string GACHA_RESULT_ANIM_PATH = "UI/Prefabs/MainMenu/Gacha/Gacha_Result_Anim_premium";

    /// <summary>
    /// The path ends with a slash, so a resource name can be appended directly.
    /// </summary>
    public static string ARMOR_COLLECTIONS_PATH = "UI/ArmorCollections/";

    // Constant Dictionary to check against for Setting Element assignment
    public readonly static Dictionary<Element.Type, string> s_elementIconMap = new Dictionary<Element.Type, string>()
    {
        {Element.Type.Lightning, "lightning_icon"},
        {Element.Type.Earth, "nature_icon"},
        {Element.Type.Water, "water_icon"},
        {Element.Type.Fire, "fire_icon"},
        {Element.Type.Metal, "metal_icon"},
    };
}
