/// <summary>
/// Plain data holder for one combatant, player or monster, whose public fields start at defaults so
/// a new instance is usable before anything fills it in. The arrays are allocated at fixed lengths:
/// five resistances, eight strong and eight weak points, five advance and three special attack
/// flags. Any code indexing them must stay within those sizes. It has no methods, so whatever fills
/// or reads it does so field by field.
/// </summary>
public class DbPlayerDataStruct
{
    public string               id = string.Empty;
    
    public bool                 isMonster = false;
    public string               name = "Finger Fighter";
    public MonsterSpecies       species = MonsterSpecies.Unknown;
    public CharacterType        characterType;

    public int                  level = 1;
    public float                agility = 5.0f;
    public float                constitution = 240.0f;
    public float                strength = 40.0f;

    public bool                 isBoss = false;
    public float[]              resistances = new float[] { 1.0f, 1.0f, 1.0f, 1.0f, 1.0f };//resistances per element[Metal,Fire,Earth, Lightning,Ice]
    public bool[]	            strongPoint = new bool[8];
    public bool[]	            weakPoint = new bool[8];
	public string               configFile = string.Empty;
    public int                  difficulty = 0;//0:Normal;1:Advance;2:Elite
    public int                  rewardExperience = 0;
    public int                  maxStamina = 0;
    public int                  stamina = 0;
    public int                  shield = 0;

    public Element.Type			element = Element.Type.Metal;

    public int                  IdleBeforeAttack = 2;
    public float                AttackAnimSpeed = 1.0f;
    public bool[]			    advanceAtkAbility        = new bool[5];
    public bool[]			    specialAtkAbility       = new bool[3];

    public float                socialCurrency = 0.0f;
    public float                premiumCurrency = 0.0f;
    public float                ingameCurrency = 0.0f;

}
