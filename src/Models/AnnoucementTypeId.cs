/*
 * Announcement kinds are numbered explicitly from 1 to 7, so the default value 0 matches no named
 * member.
 */
namespace Models
{
    public enum AnnoucementTypeId
    {
        EVENT        = 1,
        CLAIM        = 2,
        SOCIAL       = 3,
        TREASURE     = 4,
        GACHA        = 5,
        TEXT         = 6,
        MAX          = 7
    }
}
