// Stand-in for the game's server (player state kept in memory); no real game server on this machine.
using System.Collections.Generic;

namespace StandInServer
{
    public class GameServerSettings
    {
        public string FixedKeyAccountRegister = string.Empty;
        public string FixedKeyUpdateDeviceId = string.Empty;
        public string FixedKeySecurityKey = string.Empty;
        public string FixedKeyNewInstallation = string.Empty;
        public string MinimumVersion = "1.0.0";
        public bool Maintenance;
        public int SecretKeyLifetime = 7200;
        public int ChecksumLifetime = 600;
        public string AppVersion = "1.2.0";
        public string ServerVersion = "1.2.0";
        public List<PatchFile> PatchFiles = new List<PatchFile>();
        public string CatalogPath;
        public int RandomSeed = 1;
    }

    public class PatchFile
    {
        public string AssetFilename;
        public long AssetSize;
        public string AssetCrc;
        public string AssetVersion;
        public string AssetUrl;
    }

    public class Account
    {
        public string ValladorId;
        public string DeviceId;
        public string Name = string.Empty;
        public string Lang = string.Empty;
        public string FacebookId = string.Empty;
        public string FacebookToken = string.Empty;
        public string WeiboId = string.Empty;
        public string DeviceToken = string.Empty;
        public bool IsTutorial;
        public bool Installed;
        public long SessionTimestamp;
        public string SecretKey = string.Empty;
        public long KeyExpiry;
        public long DateCreated;
        public Character Character = new Character();
        public List<Item> Inventory = new List<Item>();
        public int NextDbId = 1;
        public List<string> Friends = new List<string>();
        public List<string> Pending = new List<string>();
        public List<string> Blocked = new List<string>();
        public Dictionary<string, long> GiftSent = new Dictionary<string, long>();
        public Dictionary<string, long> AssistUsed = new Dictionary<string, long>();
        public List<string> GiftSenders = new List<string>();
        public int Score;
        public int BattleHelped;
        public int BattleHelpedReward;
        public Dictionary<string, int> AchievementProgress = new Dictionary<string, int>();
        public HashSet<string> AchievementsMarked = new HashSet<string>();
        public HashSet<string> AchievementsClaimed = new HashSet<string>();
        public HashSet<int> AnnouncementsClaimed = new HashSet<int>();
        public HashSet<int> AnnouncementsRemoved = new HashSet<int>();
        public int DailyDay;
        public string LastLoginDate = string.Empty;
        public string DailyClaimDate = string.Empty;
        public HashSet<string> UsedPromoCodes = new HashSet<string>();
        public Dictionary<string, DungeonProgress> Dungeons = new Dictionary<string, DungeonProgress>();
        public HashSet<string> ClearedEvents = new HashSet<string>();
        public HashSet<string> SeenEvents = new HashSet<string>();
        public Dictionary<string, string> FinishedTutorials = new Dictionary<string, string>();
        public Dictionary<string, string> OtherTutorials = new Dictionary<string, string>();
        public List<string> Pets = new List<string>();
        public string ActivePet = string.Empty;
        public List<string> ArmorCollection = new List<string>();
        public DungeonSession Session;
        public Dictionary<string, string> Responses = new Dictionary<string, string>();
    }

    public class Character
    {
        public int Level = 1;
        public int Exp;
        public int Stamina;
        public int MaxStamina;
        public long StaminaTs;
        public int Shields;
        public int MaxShields;
        public long ShieldsTs;
        public long NextWarcry;
        public int MaxInventorySlots;
        public int FriendLimit;
        public int InGame;
        public int Premium;
        public int Social;
        public int PremiumGachaTicket;
        public int PremiumGachaGiftTicket;
        public int SocialGachaTicket;
        public int Medal;
        public int DragonPoint;
        public int HolyDiamond;
        public bool IAPBan;
    }

    public class Item
    {
        public string DbId;
        public string ItemId;
        public string Type;
        public int Level;
        public int Tier = 1;
        public int FusionXp;
        public bool Equipped;

        public bool IsBase { get { return ItemId.Contains("BASE"); } }
    }

    public class DungeonProgress
    {
        public int HighestScore;
        public bool Cleared;
    }

    public class DungeonSession
    {
        public string Key;
        public string DungeonId;
        public string EventId;
        public bool IsTutorial;
        public List<string> Monsters = new List<string>();
        public List<Item> Chests = new List<Item>();
    }

    public class Announcement
    {
        public int Id;
        public int TypeId = 6;
        public string Name = string.Empty;
        public string Title = string.Empty;
        public string Body = string.Empty;
        public List<Attachment> Attachments = new List<Attachment>();
    }

    public class Attachment
    {
        public int Id;
        public int TypeId;
        public string TypeName;
        public string Value;
    }
}
