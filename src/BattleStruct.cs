/*
 * Plain data holders for battle, dungeon, event-dungeon and city records, with public fields and
 * defaults so that new instances start with empty strings rather than null. DungeonEventStruct
 * extends the dungeon record with event state, and BattleStruct can be cloned field by field.
 */
using UnityEngine;

//BattleStruct stands for database's stuff in battle
public class BattleStruct
{
	/// <summary>
	/// Copies every field of p_data into the new instance, so p_data must not be null. A field
	/// added to the class must also be copied here, or the clone will keep that field's default.
	/// </summary>
	public BattleStruct(BattleStruct p_data)
	{
		dungeonRef = p_data.dungeonRef;	
		isBoss = p_data.isBoss;
		monsterId = p_data.monsterId;
		battleNumber = p_data.battleNumber;
		monsterElement = p_data.monsterElement;
		playerLife = p_data.playerLife;
		itemChest = p_data.itemChest;
		lootExp = p_data.lootExp;
	}
	
	public BattleStruct(){}
	
	public string dungeonRef = string.Empty;
	public bool isBoss;
	public string monsterId = string.Empty;
	public int battleNumber;
	public Element.Type monsterElement = Element.Type.Metal;
	public float playerLife;
	public ItemEnum.Chest itemChest;
	public int lootExp;
}

//DungeonStruct stands for database's stuff in dungeon
public class DungeonDbStruct
{
	public string id = string.Empty;
	public string name = string.Empty;
	public string cityRef = string.Empty;
	public string act = string.Empty;
	public string stage = string.Empty;
	public int difficulty;
	public int battleCount = 1;
	public int min;
	public int max;
	public int igcReward;
	public int stamina;
	public int requiredLvl;
	public Element.Type element = Element.Type.Metal;
	public string boss_id = string.Empty;
	public bool hasHalfDungeonCutscene;
	/// <summary>
	/// Holds seven slots from construction, so the valid indexes are 0 to 6.
	/// </summary>
	public float[] chanceElements = new float[7];
    public float chanceDodobo;
	public string iconSpriteName = string.Empty;
	public bool locked;
}
/// <summary>
/// Inherits all dungeon fields and adds event-only state such as the visited, cleared and end-time
/// values.
/// </summary>
public class DungeonEventStruct : DungeonDbStruct
{
	public EventEnum.Type type;
	public string categoryRef = string.Empty;
	public bool visited;
	public bool cleared;
	public long endTime;
	public int xpMultiplier = 1;
	public string imageUrl = string.Empty;
	public string imageMD5 = string.Empty;
}

//CityDbStruct
public class CityDbStruct
{
	public string id = string.Empty;
	public string cityName = "N/A";
	public string description = string.Empty;
	public Element.Type element = Element.Type.Metal;
	public string iconSpriteName = string.Empty;
	public System.Collections.Generic.List<string> dungeonBosses = new System.Collections.Generic.List<string>();
}
