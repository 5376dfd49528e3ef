/*
 * Reward and currency kinds with explicit numeric codes; both enums reserve 0 for NONE, which is
 * also their default value.
 */
namespace Models
{
    public enum RewardsType
    {
        NONE = 0,
        ITEM = 1,
        IGC = 2,
        SC = 3,
        PC = 4,
        GACHA = 5,
        PET = 6,
    }

    /// <summary>
    /// The codes do not line up with RewardsType: IGC is 1 here but 2 there, so casting between the
    /// two enums does not map by name.
    /// </summary>
    public enum CurrencyEnum
    {
        NONE = 0,
        IGC = 1,
        SC = 2,
        PC = 3,
        DP = 4,
        HD = 5,
    }
}
