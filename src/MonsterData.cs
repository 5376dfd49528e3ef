using System;

/// @brief Monster data from the server, fake server, cache and overriden for battle.
public class MonsterData
{
	public string monsterId = string.Empty; // A.k.a. unique name.
    public int level = 1;
    public int difficulty;
    public bool isBoss = false;
    public Element.Type element = Element.Type.Metal;
    public MonsterSpecies species = MonsterSpecies.Unknown;
    public int idleBeforeAttack = 2;
    public float attackAnimSpeed = 1f;
    /// <summary>
    /// Fixed sizes: five advanced abilities, three special abilities and five resistances.
    /// </summary>
    public bool[] advanceAtkAbility = new bool[5];
    public bool[] specialAtkAbility = new bool[3];
    /// <summary>
    /// 1 is the starting value for each entry.
    /// </summary>
    public float[] resistances = new float[]{1f, 1f, 1f ,1f, 1f}; // Natural resistances (only one type of level per item/skill stacks).

    public MonsterData() {}

	/// @brief Copy constructor.
	public MonsterData(MonsterData p_monsterData)
	{
        monsterId = p_monsterData.monsterId;
        level = p_monsterData.level;
        difficulty = p_monsterData.difficulty;
        isBoss = p_monsterData.isBoss;
        element = p_monsterData.element;
        idleBeforeAttack = p_monsterData.idleBeforeAttack;
        attackAnimSpeed = p_monsterData.attackAnimSpeed;
        advanceAtkAbility = (bool[])p_monsterData.advanceAtkAbility.Clone();
        specialAtkAbility = (bool[])p_monsterData.specialAtkAbility.Clone();
        resistances = (float[])p_monsterData.resistances.Clone();
        species = p_monsterData.species;
    }
}
