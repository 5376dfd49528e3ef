namespace Models
{
    /// <summary>
    /// Event difficulty as sent to the server; 0, 1 and 2 are easy, normal and hard.
    /// </summary>
    public enum DungeonDifficulty
    {
        EASY = 0,
        NORMAL = 1,
        HARD = 2,
    }
}
