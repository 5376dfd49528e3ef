
/// <summary>
/// Skips the monster's hit reaction while the MonsterPetrifiedLogic found at battle start reports
/// the monster petrified; otherwise it uses the base reaction.
/// </summary>
public class StoneDragonDamageLogic : MonsterDamageLogic
{
	MonsterPetrifiedLogic m_petrifyLogic;
	
	protected override void OnBattleStart ()
	{
		base.OnBattleStart ();
		
		m_petrifyLogic = FindObjectOfType(typeof(MonsterPetrifiedLogic)) as MonsterPetrifiedLogic;
	}
	
	protected override void DetermineMonsterReaction ()
	{
        if (!m_petrifyLogic.petrified)
        {
            base.DetermineMonsterReaction();
        }
	}
}
