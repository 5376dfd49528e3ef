/*
 * Holds the current user's values as plain fields: currencies, gacha counts, inventory sizes,
 * stamina, shield and their timers, and identifiers.
 */
using System.Collections.Generic;

/// @brief Data extracted from the server for the current user
public class UserData
{
	public int currentXp = 0; // For calculating player level.
    public int totalFriends = 0;
    public int inGameCurrency = 0;
    public int premiumCurrency = 0;
	public int socialCurrency = 0;
	public int freePremiumGacha = 0;
	public int giftGacha = 0;
	public int freeSocialGacha = 0;
    /// <summary>
    /// Used and max inventory sizes are stored separately; nothing here keeps the used size within
    /// the max.
    /// </summary>
    public int inventoryUsedSize;
	public int inventoryMaxSize;
	public int maxStamina;
    public int maxShield;
    public int stamina;
    public long timeNextStamina;
    public int shield;
    public long timeNextShield;
    public long timeNextWarcry;
    public bool isBanFromIAP = false;

    public string name = string.Empty;
    public string valladorId = string.Empty; // Unique identifier aka serverId.
    public string fbId = string.Empty;

    public List<string> gifts = new List<string>();

    public UserData() {}

	/// @brief Copy constructor.
	public UserData(UserData p_userData)
	{
		// A null source leaves every field at its default. Only the fields assigned below are
		// copied; fbId, giftGacha, freeSocialGacha, maxShield, isBanFromIAP and gifts keep their
		// defaults in the new object.
		if (p_userData == null)
        {
            return;
        }
        name = p_userData.name;
        valladorId = p_userData.valladorId;
        currentXp = p_userData.currentXp;
        totalFriends = p_userData.totalFriends;
        inGameCurrency = p_userData.inGameCurrency;
        premiumCurrency = p_userData.premiumCurrency;
        socialCurrency = p_userData.socialCurrency;
        freePremiumGacha = p_userData.freePremiumGacha;
        inventoryUsedSize = p_userData.inventoryUsedSize;
        inventoryMaxSize = p_userData.inventoryMaxSize;
        maxStamina = p_userData.maxStamina;
        stamina = p_userData.stamina;
        shield = p_userData.shield;
        timeNextStamina = p_userData.timeNextStamina;
        timeNextShield = p_userData.timeNextShield;
        timeNextWarcry = p_userData.timeNextWarcry;
    }

    public override string ToString()
    {
        // Prints name, valladorId and the three currency values; other fields are left out.
        return string.Format("[UserData] : name:{0} valladorId:{1} IGC:{2}  PC:{3} SC:{4} ", name, valladorId, inGameCurrency, premiumCurrency, socialCurrency);
    }
}
