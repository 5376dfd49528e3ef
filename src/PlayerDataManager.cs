/*
 * Holds the game's character records for one session: the player's hero and a separate temporary
 * hero, an opponent, two ally slots, and a map of monster records built from the "Monsters"
 * parameter table. InitManager must run first, because it creates the opponent and ally entries
 * and fetches that table. The monster loaders and FillMonsterData read the table, and
 * RetrieveMonsterDbDataFromDatabase releases it once all rows are loaded; after that, the loaders
 * stop at their null check. Query methods append matches to a caller's ArrayList, and Filter
 * methods remove entries from such a list in place, so the two can be chained. PlayerStructToData
 * and PlayerDataToStruct copy stats between records and runtime PlayerData, and Load and Save
 * persist the hero through PlayerPrefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerDataManager : SingletonComponent<PlayerDataManager>
{
	//****************************************
	// public :
	
	public string			m_currentPlayerId = "Unknown";

	/// <summary>
	/// Returns the live hero object itself, so changes made through it are seen by every other
	/// caller; GetCopyOfPlayerData gives a separate object instead.
	/// </summary>
	public PlayerData GetPlayerData()
	{
		return m_hero;
	}
	
	public PlayerData GetCopyOfPlayerData()
	{
		return new PlayerData(m_hero);
	}
	
	/// <summary>
	/// The temporary hero is filled from the same account details as the hero in SetPlayerData, but
	/// it is a distinct object, so it can change without touching m_hero.
	/// </summary>
	public PlayerData GetTemporaryPlayerData()
	{
		return m_temporaryHero;
	}

	/// <summary>
	/// Applies one set of account details to both hero objects: it first converts them into stats,
	/// then attaches the details, then marks both as the main character. A null argument leaves
	/// both heroes unchanged.
	/// </summary>
	public void SetPlayerData(Models.CharacterAccountDetails _accountDetails)
	{
		if(_accountDetails != null)
		{
			Dbg.Log("_accountDetails.activePet: " + _accountDetails.activePet, Dbg.NBLogType.COMMON_LOG);

			if(_accountDetails.unlockedPets != null)
				Dbg.Log("_accountDetails.unlockedPets.Count: " + _accountDetails.unlockedPets.Count, Dbg.NBLogType.COMMON_LOG);

			// The field is passed by ref, so this call can reassign m_hero itself and not only
			// fill it.
			_accountDetails.ToPlayerData(ref m_hero);
			_accountDetails.ToPlayerData(ref m_temporaryHero);
			m_hero.SetAccountDetails(_accountDetails);
			m_temporaryHero.SetAccountDetails(_accountDetails);
			
			m_hero.CharacterType			= CharacterType.MainCharacter;
			m_temporaryHero.CharacterType	= CharacterType.MainCharacter;
		}
	}

	/// <summary>
	/// Logs an error but still returns the field, which is null until InitManager has run.
	/// </summary>
	public PlayerData GetOpponentData()
	{
		if (m_opponent == null)
		{
			Dbg.LogError("No data set for opponent.", Dbg.NBLogType.COMMON_ERROR);
		}
		
		return m_opponent;
	}

	/// <summary>
	/// Copies the record into the existing opponent object rather than replacing it, so references
	/// taken earlier from GetOpponentData see the new values; m_opponent must already exist from
	/// InitManager.
	/// </summary>
	public void SetOpponentData(DbPlayerDataStruct p_opponent)
	{
		if (p_opponent == null)
		{
			Dbg.LogError("You must specify a player data struct for the opponent!", Dbg.NBLogType.COMMON_ERROR);
			return;
		}

		PlayerStructToData(p_opponent, m_opponent);
	}

	/// <summary>
	/// InitManager creates keys 0 and 1 and SetFriendDataFromServer refills them; any other key
	/// logs an error and returns null.
	/// </summary>
	public PlayerData GetAllyData(int p_key)
	{
		PlayerData returnData = null;
		if (m_allies.TryGetValue(p_key, out returnData) == false)
		{
			Dbg.LogError("No data set for ally: " + p_key + ".", Dbg.NBLogType.COMMON_ERROR);
			return null;
		}
		
		Dbg.Log("PLAYER_DATA_MANAGER : Get Ally : " + p_key + "\n" + returnData, Dbg.NBLogType.COMMON_WARNING);
		return returnData;
	}
	
	/// <summary>
	/// Replaces whatever the slot holds: Remove on a missing key does nothing, so Add can never
	/// meet a duplicate. A null entry is swapped for an empty PlayerData, so this method never
	/// stores null.
	/// </summary>
	private void SetAllyData(PlayerData _playerData, int _index)
	{
		if (_playerData == null)
		{
			Dbg.LogWarn("PLAYER_DATA : player data for the ally is null! Create a dummy for index : " + _index, Dbg.NBLogType.COMMON_WARNING);
			_playerData = new PlayerData();
		}
		
		Dbg.Log("PLAYER_DATA_MANAGER : Set Ally : " + _index + "\n" + _playerData, Dbg.NBLogType.COMMON_LOG);
		
		m_allies.Remove(_index);
		m_allies.Add(_index, _playerData);
	}
	
	public DbPlayerDataStruct GetPlayerDbData()
	{
		if (m_player == null)
		{
			Dbg.LogError("No data set to current player.", Dbg.NBLogType.COMMON_ERROR);
			return null;
		}
		
		return m_player;
	}

	/// <summary>
	/// Returns null with a warning when the id is not in the map. The dungeon loader stores
	/// substitute records under the requested id, so such ids resolve even when the table has no
	/// row by that name.
	/// </summary>
	public DbPlayerDataStruct GetMonsterDbData(string p_monsterId)
	{
		DbPlayerDataStruct result = null;
		if (m_monstersMap.TryGetValue(p_monsterId, out result) == false)
		{
			Dbg.LogWarn("There is no data retrieved from " + m_monsterCsv + " with id: " + p_monsterId, Dbg.NBLogType.COMMON_WARNING);
			return null;
		}
		
		return result;
	}

	/// <summary>
	/// A missing array, an out-of-range index and an empty slot are all treated alike: an error is
	/// logged and null is returned.
	/// </summary>
	public DbPlayerDataStruct GetFriendDbData(int p_index)
	{
		if (m_friends == null || p_index < 0 || p_index >= m_friends.Length || m_friends[p_index] == null)
		{
			Dbg.LogError("No data set to friend " + p_index + ".", Dbg.NBLogType.COMMON_ERROR);
			return null;
		}
		
		return m_friends[p_index];
	}
	
	/// <summary>
	/// Appends every loaded monster whose difficulty and element both match, and returns how many
	/// were added, not the list's final size. A null list is replaced by a local one the caller
	/// never sees, so only the count comes back. A non-empty list keeps its old entries, and new
	/// ones follow the dictionary's enumeration order.
	/// </summary>
	public int QueryMonsters(ArrayList p_list, int p_difficulty, Element.Type p_element)
	{
		if (p_list == null)
		{
			p_list = new ArrayList();
		}
		else if (p_list.Count > 0)
		{
			Dbg.LogWarn("The results will be appended on the supplied array.", Dbg.NBLogType.COMMON_WARNING);
		}
		
		int count = 0;
		foreach (DbPlayerDataStruct monster in m_monstersMap.Values)
		{
			if (monster.difficulty == p_difficulty && monster.element == p_element)
			{
				p_list.Add(monster);
				count++;
			}
		}
		
		return count;
	}
	
	/// <summary>
	/// Follows the same append and return rules as QueryMonsters, but matches on element alone and
	/// skips every monster of the given species.
	/// </summary>
	public int QueryMonstersExceptSpecies(ArrayList p_list, Element.Type p_element, MonsterSpecies p_species)
	{
		if (p_list == null)
		{
			p_list = new ArrayList();
		}
		else if (p_list.Count > 0)
		{
			Dbg.LogWarn("The results will be appended on the supplied array.", Dbg.NBLogType.COMMON_WARNING);
		}
		
		int count = 0;
		foreach (DbPlayerDataStruct monster in m_monstersMap.Values)
		{
			if (monster.element == p_element && monster.species != p_species)
			{
				p_list.Add(monster);
				count++;
			}
		}
		
		return count;
	}

	/// <summary>
	/// Removes records whose level equals p_level and returns how many remain. Walking from the end
	/// means each RemoveAt only shifts entries already visited. Example: five records, two of them
	/// at level 3, with p_level 3 leaves three records and returns 3.
	/// </summary>
	public int FilterEqualLevel(ArrayList p_list, int p_level)
	{
		int count = p_list.Count;

		for (int i = p_list.Count - 1; i >= 0; i--)
		{
			DbPlayerDataStruct monster = p_list[i] as DbPlayerDataStruct;
			if (monster.level == p_level)
			{
				p_list.RemoveAt(i);
				count--;
			}
		}

		return count;
	}

	/// <summary>
	/// Drops boss records in place and returns the remaining count; it walks backwards for the same
	/// reason as FilterEqualLevel.
	/// </summary>
	public int FilterTrimBoss(ArrayList p_list)
	{
		int count = p_list.Count;

		for (int i = p_list.Count - 1; i >= 0; i--)
		{
			DbPlayerDataStruct monster = p_list[i] as DbPlayerDataStruct;
			if (monster.isBoss == true)
			{
				p_list.RemoveAt(i);
				count--;
			}
		}

		return count;
	}

	/// <summary>
	/// Does the opposite of FilterEqualLevel: only records at p_level are kept, and their count is
	/// returned. If none match, the list ends empty and 0 is returned.
	/// </summary>
	public int FilterExceptLevel(ArrayList p_list, int p_level)
	{
		int count = p_list.Count;

		for (int i = p_list.Count - 1; i >= 0; i--)
		{
			DbPlayerDataStruct monster = p_list[i] as DbPlayerDataStruct;
			if (monster.level != p_level)
			{
				p_list.RemoveAt(i);
				count--;
			}
		}

		return count;
	}

	/// <summary>
	/// Clears the whole monster map first, so every record loaded earlier is discarded. It then
	/// refills the map with only the rows RowNameWithPattern returns for TUTORIAL, each keyed by
	/// its row name through FillMonsterData.
	/// </summary>
	public void LoadMonsterDBForTutorial()
	{
		NBProfiler.BeginTask("[LOAD_TUTORIAL_MONSTER_DB]");

		if (m_monsterCsv == null)
		{
			Dbg.LogError("Problem in csv reader.", Dbg.NBLogType.COMMON_ERROR);
			return;
		}

		m_monstersMap.Clear();
		
		List<string> rows0 = m_monsterCsv.RowNameWithPattern("TUTORIAL");
		foreach (string row0 in rows0)
		{
			DbPlayerDataStruct monsterData = new DbPlayerDataStruct();
			FillMonsterData(ref monsterData, row0);
			
			m_monstersMap.Add(monsterData.id, monsterData);
		}
		
		NBProfiler.EndTask("[LOAD_TUTORIAL_MONSTER_DB]");
	}


	/// <summary>
	/// Set only at the end of RetrieveMonsterDbDataFromDatabase, once every table row is in the
	/// map.
	/// </summary>
	public bool IsMonsterLoaded
	{
		get { return m_isMonsterLoaded; }
	}

	/// <summary>
	/// Ensures each requested id resolves in the monster map and keeps earlier entries. An id
	/// already present, or one naming a real row, is used directly. Otherwise the id is split at
	/// its last underscore into a name prefix and a numeric level, and the nearest lower-level row
	/// is substituted; failing that, the table's first row is used. Substitutes are stored under
	/// the requested id, so later lookups by that id succeed.
	/// </summary>
	public void LoadMonsterForDungeonEvents(List<string> p_monsterIDs)
	{
		NBProfiler.BeginTask("[LOAD_MONSTERS_DUNGEON_DB]");
		
		if (m_monsterCsv == null)
		{
			Dbg.LogError("Problem in csv reader.", Dbg.NBLogType.COMMON_ERROR);
			return;
		}

		// Counts ids resolved so far, including ones already in the map; the loop ends early once
		// this reaches the number requested.
		int monsterLoaded = 0;
		List<string> rows = m_monsterCsv.RowsNames;
		foreach (string enemyId in p_monsterIDs)
		{
			if (m_monstersMap.ContainsKey(enemyId))
			{
				monsterLoaded++;
				continue;
			}
			
			if (rows.Contains(enemyId))
			{
				DbPlayerDataStruct monsterData = new DbPlayerDataStruct();
				FillMonsterData(ref monsterData, enemyId);
				m_monstersMap.Add(monsterData.id, monsterData);
				monsterLoaded++;
				continue;
			}
			
			// try to find a row that has the same level
			bool found = false;
			// An id with no underscore gives -1 here and goes straight to the first-row fallback
			// below.
			int lastIx = enemyId.LastIndexOf('_');
			if (0 <= lastIx && lastIx < enemyId.Length)
			{
				string suffix = enemyId.Substring(lastIx + 1);
				string prefix = enemyId.Substring(0, lastIx + 1);
				try
				{
					// A suffix that is not an integer throws here; the empty catch absorbs it,
					// found stays false, and the first row is used.
					int monsterLevel = int.Parse(suffix);
					string bestPrefix = prefix;
					int bestSimilarity = -1;
					// If any row starts with the prefix, the prefix is kept. Otherwise the row
					// with the most characters equal at the same positions wins, and ties go to
					// the earliest row because the comparison is strict.
					foreach (string row in rows)
					{
						if (row.StartsWith(prefix) == true)
						{
							bestPrefix = prefix;
							break;
						}

						int similarity = 0;
						for (int i = 0, shortestStringLength = Mathf.Min(prefix.Length, row.Length); i < shortestStringLength; i++)
						{
							if (row[i] == prefix[i])
							{
								similarity++;
							}
						}
						if (bestSimilarity < similarity)
						{
							bestPrefix = row;
							bestSimilarity = similarity;
						}
					}
					// A borrowed row is cut after its last underscore to form the new prefix. The
					// level is raised by one so that the countdown below, which decrements before
					// each try, starts at the requested level itself.
					if (bestPrefix != prefix)
					{
						int barLastIx = bestPrefix.LastIndexOf('_');
						prefix = bestPrefix.Substring(0, barLastIx + 1);
						monsterLevel++;
					}

					// The condition tests, then decrements, so the body sees level-1 down to 0.
					// Example: GOBLIN_7 with a table row GOBLIN_3 keeps the prefix, tries
					// GOBLIN_6, 5 and 4, then loads GOBLIN_3 under the key GOBLIN_7; a borrowed
					// prefix starts from 7.
					while (0 < monsterLevel--)
					{
						string newRowName = prefix + monsterLevel.ToString();
						if (rows.Contains(newRowName) == true)
						{
							DbPlayerDataStruct monsterData = new DbPlayerDataStruct();
							FillMonsterData(ref monsterData, newRowName);
							m_monstersMap.Add(enemyId, monsterData);
							monsterLoaded++;
							found = true;
							break;
						}
					}
				}
				catch (Exception) { }
			}

			// still can't find it so load the first monster
			if (found == false)
			{
				// As a last resort, the first row of the table is used for the requested id.
				string rowName = rows[0];
				DbPlayerDataStruct monsterData = new DbPlayerDataStruct();
				FillMonsterData(ref monsterData, rowName);
				m_monstersMap.Add(enemyId, monsterData);
				monsterLoaded++;
			}
			if (monsterLoaded >= p_monsterIDs.Count)
			{
				break;
			}
		}

		NBProfiler.EndTask("[LOAD_MONSTERS_DUNGEON_DB]");
	}

	/// <summary>
	/// Fills an existing record from one table row; if the record is null or the table is gone,
	/// nothing changes. The row name becomes the id, and BOSS marks a boss only when its value is
	/// exactly 1.
	/// </summary>
	private void FillMonsterData(ref DbPlayerDataStruct p_monsterData, string p_rowName)
	{
		if (m_monsterCsv == null || p_monsterData == null)
		{
			return;
		}
		
		p_monsterData.isMonster			= true;
		p_monsterData.id				= p_rowName;
		p_monsterData.name				= m_monsterCsv.GetData(p_rowName, "MONSTER_NAME");
		p_monsterData.difficulty		= m_monsterCsv.GetDataGeneric<int>(p_rowName, "DIFFICULTY");
		p_monsterData.isBoss			= m_monsterCsv.GetDataGeneric<int>(p_rowName, "BOSS") == 1;
		p_monsterData.level				= m_monsterCsv.GetDataGeneric<int>(p_rowName, "LEVEL");
		p_monsterData.strength			= m_monsterCsv.GetDataGeneric<int>(p_rowName, "STRENGTH");
		p_monsterData.constitution		= m_monsterCsv.GetDataGeneric<int>(p_rowName, "CONSTITUTION");
		p_monsterData.agility			= m_monsterCsv.GetDataGeneric<int>(p_rowName, "AGILITY");
		p_monsterData.species			= SpeciesParser.Parse(m_monsterCsv.GetData(p_rowName, "SPECIES"));
		p_monsterData.rewardExperience	= m_monsterCsv.GetDataGeneric<int>(p_rowName, "REWARD_EXPERIENCE");
		p_monsterData.element			= Element.FromString(m_monsterCsv.GetData(p_rowName, "ELEMENT"));
		p_monsterData.IdleBeforeAttack	= m_monsterCsv.GetDataGeneric<int>(p_rowName, "IDLE_BEFORE_ATTACK");
		p_monsterData.AttackAnimSpeed   = m_monsterCsv.GetDataGeneric<float>(p_rowName, "ATTACK_SPEED_MODIFIER");
		// Ability flags come from columns numbered from 1 up to the array's length; any nonzero
		// value sets the flag, and 0 clears it.
		for (int i = 1; i <= p_monsterData.advanceAtkAbility.Length; ++i)
			if (m_monsterCsv.GetDataGeneric<int>(p_rowName, "A_Attack_" + i) == 0)
				p_monsterData.advanceAtkAbility[i - 1]      = false;
			else
				p_monsterData.advanceAtkAbility[i - 1]      = true;
		for (int i = 1; i <= p_monsterData.specialAtkAbility.Length; ++i)
			if (m_monsterCsv.GetDataGeneric<int>(p_rowName, "SP_Attack_" + i) == 0)
				p_monsterData.specialAtkAbility[i - 1]      = false;
			else
				p_monsterData.specialAtkAbility[i - 1]      = true;

		// The RESISTANCES cell is read as a string array, and each slot of the record's array
		// takes one element. Unparsable, zero or negative values become 1.0; for example, an entry
		// of -0.5 or "abc" yields 1.0.
		string[] resistances = m_monsterCsv.GetDataAsStringArray(p_rowName, "RESISTANCES");
		for (int i = 0; i < p_monsterData.resistances.Length; ++i)
		{
			if (float.TryParse(resistances[i], out p_monsterData.resistances[i]) == false)
			{
				p_monsterData.resistances[i] = 1.0f;
			}
			if (p_monsterData.resistances[i] <= 0.0f)
			{
				p_monsterData.resistances[i] = 1.0f;
			}
		}
	}
	
	/// <summary>
	/// This coroutine does all its work before its only yield. It loads every table row not already
	/// in the map, so records added earlier by the tutorial or dungeon loaders are kept, not
	/// rebuilt. Afterwards the table is released and m_monsterCsv is cleared, which makes the other
	/// loaders and FillMonsterData do nothing; m_isMonsterLoaded then turns any later call into a
	/// warning.
	/// </summary>
	public IEnumerator RetrieveMonsterDbDataFromDatabase()
	{
		if (m_isMonsterLoaded == true)
		{
			Dbg.LogWarn("Monster Data already loaded.", Dbg.NBLogType.COMMON_WARNING);
			yield break;
		}

		m_isMonsterLoaded = false;
		NBProfiler.BeginTask("[LOAD_MONSTER_DB]");

		if (m_monsterCsv == null)
		{
			Dbg.LogError("Problem in csv reader.", Dbg.NBLogType.COMMON_ERROR);
			yield break;
		}

		List<string> rows = m_monsterCsv.RowsNames;
		foreach (string row in rows)
		{
			if (m_monstersMap.ContainsKey(row) == false)
			{
				DbPlayerDataStruct monsterData = new DbPlayerDataStruct();
				FillMonsterData(ref monsterData, row);
				m_monstersMap.Add(monsterData.id, monsterData);
			}
		}

		// Unloads the csv, so the serverEmulator can provide a different data for each user
		SingletonComponent<ParameterManager>.Instance.UnloadParametersFor("Monsters");
		m_monsterCsv = null;

		m_isMonsterLoaded = true;
		NBProfiler.EndTask("[LOAD_MONSTER_DB]");
		yield break;
	}

	/// <summary>
	/// A null friend is only warned about here; SetAllyData then puts an empty record in its place.
	/// The first friend fills slot 0 and the second fills slot 1.
	/// </summary>
	public void SetFriendDataFromServer(PlayerData _friendData1, PlayerData _friendData2)
	{
		if(_friendData1 == null)
			Dbg.LogWarn("PLAYER_DATA_MANAGER : This friend 1 is null.", Dbg.NBLogType.COMMON_WARNING);

		if(_friendData2 == null)
			Dbg.LogWarn("PLAYER_DATA_MANAGER : This friend 2 is null.", Dbg.NBLogType.COMMON_WARNING);

		SetAllyData(_friendData1, 0);
		SetAllyData(_friendData2, 1);
	}
	
	// <- PUBLIC
	/* <------------------------------------------------------------------------------------------------------------------ */
	// PROTECTED ->
	
	/* <------------------------------------------------------------------------------------------------------------------ */
	// PRIVATE ->
	
	private PlayerData m_hero = new PlayerData();
	private PlayerData m_temporaryHero = new PlayerData();
	private PlayerData m_opponent;
	private Dictionary<int, PlayerData> m_allies = new Dictionary<int, PlayerData>();
	/// <summary>
	/// Keys are row names, or the requested ids for substitutes from LoadMonsterForDungeonEvents.
	/// Add is used throughout, so loaders check for an existing key first, except the tutorial
	/// loader, which clears the map.
	/// </summary>
	private Dictionary<string, DbPlayerDataStruct> m_monstersMap = new Dictionary<string, DbPlayerDataStruct>();
	/// <summary>
	/// Set in InitManager and cleared once the full table has been loaded into m_monstersMap.
	/// </summary>
	private NBBinaryFormat m_monsterCsv;
	private DbPlayerDataStruct m_player;
	private DbPlayerDataStruct[] m_friends;
	private bool m_isMonsterLoaded;
	
	/// <summary>
	/// Must run once, before the other members. It creates the opponent object that SetOpponentData
	/// fills, creates ally slots 0 and 1, and fetches the monster table. A second call throws,
	/// because Dictionary.Add meets keys 0 and 1 again.
	/// </summary>
	public void InitManager()
	{
		NBProfiler.BeginTask("[PLAYER_DATA_MANAGER][INIT_MANAGER]");
		
		m_opponent = new PlayerData();
		
		m_allies.Add(0, new PlayerData());
		m_allies.Add(1, new PlayerData());
		
		m_monsterCsv = SingletonComponent<ParameterManager>.Instance.GetParametersFor("Monsters");
		
		NBProfiler.EndTask("[PLAYER_DATA_MANAGER][INIT_MANAGER]");
	}

	/// <summary>
	/// Restores the hero from PlayerPrefs; keys that are absent give PlayerPrefs defaults of 0, 0.0
	/// or an empty string, so with nothing saved the hero has no equipment. Only equipment ids are
	/// stored, so each item's modifiers start at zero and its element at Metal. Stats are
	/// recomputed and HP reset last, after every field is set.
	/// </summary>
	public void Load()
	{
		m_hero.Name							= PlayerPrefs.GetString("PlayerDataManager.Player.m_name");
		m_hero.Level						= PlayerPrefs.GetInt("PlayerDataManager.Player.m_level");
		m_hero.m_agility					= PlayerPrefs.GetFloat("PlayerDataManager.Player.m_agility");
		m_hero.m_constitution				= PlayerPrefs.GetFloat("PlayerDataManager.Player.m_constitution");
		m_hero.m_strength					= PlayerPrefs.GetFloat("PlayerDataManager.Player.m_strength");

		int index							= 0;
		m_hero.m_isMonster					= PlayerPrefs.GetInt("PlayerDataManager.Player.m_isMonster") > 0;
		m_hero.m_userData.currentXp			= PlayerPrefs.GetInt("PlayerDataManager.Player.m_userData.currentXp");
		m_hero.m_userData.inGameCurrency	= PlayerPrefs.GetInt("PlayerDataManager.Player.m_userData.inGameCurrency");
		m_hero.m_userData.maxStamina		= PlayerPrefs.GetInt("PlayerDataManager.Player.m_userData.maxStamina");
		m_hero.m_userData.stamina			= PlayerPrefs.GetInt("PlayerDataManager.Player.m_userData.stamina");

		// Caps current stamina at the maximum; for example, 12 saved against a maximum of 10 loads
		// as 10.
		if (m_hero.m_userData.stamina > m_hero.m_userData.maxStamina)
		{
			Dbg.LogError("PlayerDataManager.Load : Current Stamina Higher than Max Stamina. Cap the current stamina.", Dbg.NBLogType.COMMON_ERROR);
			m_hero.m_userData.stamina		= m_hero.m_userData.maxStamina;
		}

		m_hero.m_targetXp					= PlayerPrefs.GetInt("PlayerDataManager.Player.m_targetXp");

		int equipLen						= PlayerPrefs.GetInt("PlayerDataManager.Player.m_equips.Length");
		m_hero.m_equips						= new Equipment.Data[equipLen];
		for (index = 0; index < equipLen; index++)
		{
			m_hero.m_equips[index]			= new Equipment.Data();
			m_hero.m_equips[index].id		= PlayerPrefs.GetString("PlayerDataManager.Player.m_equips[" + index + "]");
			m_hero.m_equips[index].lifeMaxMod	= 0.0f;
			m_hero.m_equips[index].maxDamageMod	= 0.0f;
			m_hero.m_equips[index].minDamageMod	= 0.0f;
			m_hero.m_equips[index].armorMod		= 0.0f;
			m_hero.m_equips[index].element		= Element.Type.Metal;
		}
		
		m_hero.ComputeFinalValues();
		m_hero.ResetHp();
	}
	
	/// <summary>
	/// Writes the same keys Load reads, storing the equipment count first so Load knows how many
	/// indexed ids to read back.
	/// </summary>
	public void Save()
	{
		PlayerPrefs.SetString("PlayerDataManager.Player.m_name", m_hero.Name);
		PlayerPrefs.SetInt("PlayerDataManager.Player.m_level", m_hero.Level);
		PlayerPrefs.SetFloat("PlayerDataManager.Player.m_agility", m_hero.Agi);
		PlayerPrefs.SetFloat("PlayerDataManager.Player.m_constitution", m_hero.Con);
		PlayerPrefs.SetFloat("PlayerDataManager.Player.m_strength", m_hero.Str);

		PlayerPrefs.SetInt("PlayerDataManager.Player.m_isMonster", m_hero.m_isMonster ? 1 : 0);
		PlayerPrefs.SetInt("PlayerDataManager.Player.m_userData.currentXp", m_hero.m_userData.currentXp);
		PlayerPrefs.SetInt("PlayerDataManager.Player.m_userData.inGameCurrency", m_hero.m_userData.inGameCurrency);
		PlayerPrefs.SetInt("PlayerDataManager.Player.m_userData.maxStamina", m_hero.m_userData.maxStamina);
		PlayerPrefs.SetInt("PlayerDataManager.Player.m_userData.stamina", m_hero.m_userData.stamina);
		PlayerPrefs.SetInt("PlayerDataManager.Player.m_targetXp", m_hero.m_targetXp);
		
		PlayerPrefs.SetInt("PlayerDataManager.Player.m_equips.Length", m_hero.m_equips.Length);
		int equipLen = m_hero.m_equips.Length;
		int index = 0;
		for (index = 0; index < equipLen; index++)
		{
			PlayerPrefs.SetString("PlayerDataManager.Player.m_equips[" + index + "]", m_hero.m_equips[index].id);
		}
	}
	
	/// <summary>
	/// Copies shared stats from runtime data into a record, and adds the monster-only fields when
	/// the data is a monster. The loops run over the record's array lengths, so the data's arrays
	/// must be at least as long.
	/// </summary>
	public void PlayerDataToStruct(PlayerData p_playerData, DbPlayerDataStruct p_playerStruct)
	{
		p_playerStruct.isMonster				= p_playerData.m_isMonster;
		p_playerStruct.characterType			= p_playerData.CharacterType;
		p_playerStruct.level					= p_playerData.m_level;
		p_playerStruct.agility					= p_playerData.m_agility;
		p_playerStruct.constitution				= p_playerData.m_constitution;
		p_playerStruct.strength					= p_playerData.m_strength;

		if (p_playerStruct.isMonster == true)
		{
			p_playerStruct.isBoss				= p_playerData.m_monsterData.isBoss;
			p_playerStruct.element				= p_playerData.m_monsterData.element;
			p_playerStruct.IdleBeforeAttack		= p_playerData.m_monsterData.idleBeforeAttack;
			p_playerStruct.AttackAnimSpeed      = p_playerData.m_monsterData.attackAnimSpeed;
			for (int i = 0; i < p_playerStruct.advanceAtkAbility.Length; ++i)
				p_playerStruct.advanceAtkAbility[i] = p_playerData.m_monsterData.advanceAtkAbility[i];
			for (int i = 0; i < p_playerStruct.specialAtkAbility.Length; ++i)
				p_playerStruct.specialAtkAbility[i] = p_playerData.m_monsterData.specialAtkAbility[i];
			for(int i = 0; i < p_playerStruct.resistances.Length; i++)
				p_playerStruct.resistances[i]       = p_playerData.m_monsterData.resistances[i];
		}		
	}

	/// <summary>
	/// Does the reverse of PlayerDataToStruct and also copies the monster id, level and difficulty.
	/// Stamina, shield, currencies and species are copied for every record, monster or not, with
	/// the currencies cast to int.
	/// </summary>
	public void PlayerStructToData(DbPlayerDataStruct p_playerStruct, PlayerData p_playerData)
	{
		p_playerData.m_isMonster				= p_playerStruct.isMonster;
		p_playerData.CharacterType				= p_playerStruct.characterType;
		p_playerData.m_level					= p_playerStruct.level;
		p_playerData.m_agility					= p_playerStruct.agility;
		p_playerData.m_constitution				= p_playerStruct.constitution;
		p_playerData.m_strength					= p_playerStruct.strength;

		if (p_playerStruct.isMonster == true)
		{
			p_playerData.m_monsterData.monsterId			= p_playerStruct.id;
			p_playerData.m_monsterData.level				= p_playerStruct.level;
			p_playerData.m_monsterData.isBoss				= p_playerStruct.isBoss;
			p_playerData.m_monsterData.element				= p_playerStruct.element;
			p_playerData.m_monsterData.idleBeforeAttack		= p_playerStruct.IdleBeforeAttack;
			p_playerData.m_monsterData.attackAnimSpeed      = p_playerStruct.AttackAnimSpeed;
			p_playerData.m_monsterData.difficulty			= p_playerStruct.difficulty;
			for(int i = 0; i < p_playerStruct.advanceAtkAbility.Length; ++i)
				p_playerData.m_monsterData.advanceAtkAbility[i] = p_playerStruct.advanceAtkAbility[i];
			for (int i = 0; i < p_playerStruct.specialAtkAbility.Length; ++i)
				p_playerData.m_monsterData.specialAtkAbility[i] = p_playerStruct.specialAtkAbility[i];
			for (int i = 0; i < p_playerStruct.resistances.Length; ++i)
				p_playerData.m_monsterData.resistances[i]		= p_playerStruct.resistances[i];
		}

		// a vegén kicserélem, hátha felülirja valamelyikkel
		p_playerData.m_userData.maxStamina		= p_playerStruct.maxStamina;
		p_playerData.m_userData.stamina			= p_playerStruct.stamina;
		p_playerData.m_userData.shield			= p_playerStruct.shield;
		p_playerData.m_userData.premiumCurrency	= (int)p_playerStruct.premiumCurrency;
		p_playerData.m_userData.socialCurrency	= (int)p_playerStruct.socialCurrency;
		p_playerData.m_userData.inGameCurrency	= (int)p_playerStruct.ingameCurrency;

		p_playerData.m_monsterData.species      = p_playerStruct.species;
	}

	/// <summary>
	/// Updates the hero in two places: int copies in m_userData and the uncast values in
	/// details.currencies. m_hero.details must already exist.
	/// </summary>
	public void SetCurrency(Models.CurrencyDetails _details)
	{
		m_hero.m_userData.inGameCurrency	= (int)_details.ingame;
		m_hero.m_userData.premiumCurrency	= (int)_details.premium;
		m_hero.m_userData.socialCurrency	= (int)_details.social;
		m_hero.m_userData.freePremiumGacha	= (int)_details.freeGacha;
		m_hero.m_userData.freeSocialGacha	= (int)_details.freeSocialGacha;
		m_hero.m_userData.giftGacha			= (int)_details.giftGacha;
		
		m_hero.details.currencies.dragonPoints		= _details.dragonPoints;
		m_hero.details.currencies.holyDiamonds		= _details.holyDiamonds;
		m_hero.details.currencies.ingame			= _details.ingame;
		m_hero.details.currencies.premium			= _details.premium;
		m_hero.details.currencies.social			= _details.social;
		m_hero.details.currencies.freeGacha			= _details.freeGacha;
		m_hero.details.currencies.freeSocialGacha	= _details.freeSocialGacha;
		m_hero.details.currencies.giftGacha			= _details.giftGacha;
	}

	/// <summary>
	/// Returns the hero's own currency object, so edits to it change the hero; it returns null when
	/// the hero or its details are missing.
	/// </summary>
	public Models.CurrencyDetails GetCurrency()
	{
		if(m_hero == null || m_hero.details == null)
			return null;

		return m_hero.details.currencies;
	}

	// "level=1|agility=5|constitution=240|strength=40|configFile=PlayerCharacter/Male_anim"

	private DbPlayerDataStruct PrepareDefaultPlayer()
	{
		DbPlayerDataStruct playerStruct = new DbPlayerDataStruct();
		playerStruct.level = 1;
		playerStruct.agility = 5.0f;
		playerStruct.constitution = 240.0f;
		playerStruct.strength = 40.0f;
		playerStruct.configFile = "PlayerCharacter/Male_anim";
		
		playerStruct.isMonster = false;
		playerStruct.characterType = CharacterType.Stranger;

		return playerStruct;
	}

	/// <summary>
	/// Matches exact, case-sensitive names only; anything else, including null, returns
	/// Direction.Max.
	/// </summary>
	private PlayerAttack.Direction StringToAttackDirection(string p_string)
	{
		if (p_string == "TopLeft")
		{
			return PlayerAttack.Direction.TopLeftToBottomRight;
		}
		else if (p_string == "Top")
		{
			return PlayerAttack.Direction.TopToBottom;
		}
		else if (p_string == "TopRight")
		{
			return PlayerAttack.Direction.TopRightToBottomLeft;
		}
		else if (p_string == "Left")
		{
			return PlayerAttack.Direction.LeftToRight;
		}
		else if (p_string == "Right")
		{
			return PlayerAttack.Direction.RightToLeft;
		}
		else if (p_string == "BottomLeft")
		{
			return PlayerAttack.Direction.BottomLeftToTopRight;
		}
		else if (p_string == "Bottom")
		{
			return PlayerAttack.Direction.BottomToTop;
		}
		else if (p_string == "BottomRight")
		{
			return PlayerAttack.Direction.BottomRightToTopLeft;
		}

		// in case of a bad string
		return PlayerAttack.Direction.Max;
	}

	// <- PRIVATE
}
