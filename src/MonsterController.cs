public class MonsterController
{
    /// <summary>
    /// Side of the player as Monster.GetRelativeDirection returns it; Comp (0) is straight ahead.
    /// </summary>
    public enum Dir
    {
        Comp = 0,
    }
}
