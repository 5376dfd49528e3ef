/// <summary>
/// After the normal battle setup, creates the wing dragon tutorial when the current dungeon's
/// difficulty is 1 or lower and it is not an event dungeon.
/// </summary>
public class WingDragonBattle : BattleLogic
{
    protected override void OnBattleReady()
    {
        base.OnBattleReady();

        DungeonManager dgMngr = DungeonManager.Instance;
        if (null != dgMngr && dgMngr.CurrentDungeon != null && dgMngr.CurrentDungeon.difficulty <= 1 && !dgMngr.IsPlayingEventDungeon)
        {
            TutorialManager.Instance.CreateTutorial(Tutorial.State.WingDragon);
        }
    }
}
