/*
 * Applies damage bonuses from equipped items that target specific monsters. Awake records each
 * equipment's base id and tier, then subscribes to battle messages. On "battle_start", matching
 * rows of the Nemesis_Items table are summed into m_damageBoost and m_damageReduction. The attack
 * handlers apply these to attack multipliers until "battle_end" resets them. If Awake returns
 * early, no listeners are added and the manager has no effect.
 */
using UnityEngine;

using System;


public class NemesisItemManager : SingletonComponent<NemesisItemManager>
{
	private static readonly string s_databaseName = "Nemesis_Items";
	/// <summary>
	/// These defaults are neutral: OnPlayerAttack skips a boost of 0, and a reduction of 1 leaves
	/// monster damage unchanged.
	/// </summary>
	private static readonly float defaultDmgBoost = 0f;
	private static readonly float defaultDmgReduction = 1f;

	private PlayerData m_playerData = null;
	private PlayerEquipmentData[] m_equipments = null;
	private float m_damageBoost = defaultDmgBoost;
	private float m_damageReduction = defaultDmgReduction;

	void Awake()
	{
		PlayerDataManager pDataManager = SingletonComponent<PlayerDataManager>.Instance;
		if (pDataManager == null)
		{
			Dbg.LogWarn( "NemeisItemManager.Awake(): Singletons or player data weren't initialized.", Dbg.NBLogType.COMMON_WARNING );
			return;
		}

		m_playerData = pDataManager.GetPlayerData();

		Equipment.Data[] equipmentData = m_playerData.Equipments;
		if ( equipmentData == null )
		{
			Dbg.LogWarn( "NemeisItemManager.Awake(): Player equipments' data is null.", Dbg.NBLogType.COMMON_WARNING );
			return;
		}

		m_equipments = new PlayerEquipmentData[ equipmentData.Length ];
		for (int i = 0; i < m_equipments.Length; ++i)
		{
			if ( equipmentData[i].itemDetails == null)
			{
				Dbg.LogWarn("No itemDetails attach to this equipment.", Dbg.NBLogType.COMMON_WARNING);
				continue;
			}
			var itemId = equipmentData[i].itemDetails.ItemID;
			// Strips the tier suffix after the last '_', so "sword_3" becomes "sword". With no '_'
			// (index -1) or a leading one (index 0), the whole id is kept. Entries without
			// itemDetails keep a default id of null and tier 0.
			var idxTierDelimiter = itemId.LastIndexOf('_');
			m_equipments[i].id 	 = (idxTierDelimiter > 0) ? ( itemId.Substring( 0, idxTierDelimiter ) ) : itemId;
			m_equipments[i].tier = equipmentData[i].itemDetails.Tier;
		}

		Messenger.AddListener( "battle_start", OnBattleStart );
		Messenger.AddListener( "battle_end", OnBattleEnd );
		Messenger<PlayerAttack>.AddListener( "player_begin_atk", OnPlayerAttack );
		Messenger<MonsterAttack>.AddListener( "monster_begin_atk", OnMonsterAttack );
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		Messenger.RemoveListener( "battle_start", OnBattleStart );
		Messenger.RemoveListener( "battle_end", OnBattleEnd );
		Messenger<PlayerAttack>.RemoveListener( "player_begin_atk", OnPlayerAttack );
		Messenger<MonsterAttack>.RemoveListener( "monster_begin_atk", OnMonsterAttack );
	}

	public static NemesisItemData GetItemData(string p_itemID)
	{
		NemesisItemData data = null;

		ParameterManager paramMgr = SingletonComponent<ParameterManager>.Instance;
		NBBinaryFormat dbItemsInfo = paramMgr.GetParametersFor( s_databaseName );
		// Returns null when the table or the row is missing, and callers skip such items.
		if ( dbItemsInfo != null && dbItemsInfo.ContainsRow( p_itemID ) )
		{
			data = new NemesisItemData();

			data.name = p_itemID;
			data.tier = dbItemsInfo.GetDataGeneric<int>( p_itemID, "TIER" );
			data.enemies = dbItemsInfo.GetDataAsStringArray( p_itemID, "NEMESIS_ENEMY" );
			
			NBGeneric.TryParse( dbItemsInfo.GetData( p_itemID, "DAMAGE_BOOST" ), out data.damageBoost );
			NBGeneric.TryParse( dbItemsInfo.GetData( p_itemID, "DAMAGE_REDUCTION" ), out data.damageReduction );
			
			// Negative values are clamped to 0, so an item can't lower either sum.
			data.damageBoost = Mathf.Max( 0f, data.damageBoost );
			data.damageReduction = Mathf.Max( 0f, data.damageReduction );
			
			int isEventOnly = 0;
			NBGeneric.TryParse( dbItemsInfo.GetData( p_itemID, "EVENT_ONLY" ), out isEventOnly );
			// Only the exact value 1 marks an item as event-only.
			data.eventOnly = (isEventOnly == 1);
		}

		return data;
	}

	private void OnBattleStart()
	{
		DungeonManager dManager = SingletonComponent<DungeonManager>.Instance;
		PlayerDataManager pDataManager = SingletonComponent<PlayerDataManager>.Instance;
		if ( m_equipments == null || dManager == null || pDataManager == null )
			return;

		BattleStruct bData = dManager.GetCurrentBattle();
		if (bData == null)
			return;

		// Getting current monster's data
		DbPlayerDataStruct monsterData = pDataManager.GetMonsterDbData( bData.monsterId );
		bool isBattleDungeon = !dManager.IsPlayingEventDungeon;
		// The reset comes first so bonuses never carry over from an earlier battle. If the monster
		// has no data, the values stay at the defaults.
		ResetAttributes();

		if (monsterData != null)
		{
			for (int i = 0; i < m_equipments.Length; ++i)
			{
				// Getting the item's data from the database
				NemesisItemData itemData = GetItemData( m_equipments[i].id );
				if (itemData == null)
				{
					continue;
				}
				// Checking if the item's tier lines up with the one set on the player's equipment
				if (itemData.tier != m_equipments[i].tier)
				{
					continue;
				}
				// Checking if the enemy matches an on-list enemy for this item
				if ( Array.IndexOf( itemData.enemies, monsterData.name ) < 0 )
				{
					continue;
				}
				// Checking if the item is valid for this type of battle
				if ( isBattleDungeon && itemData.eventOnly )
				{
					continue;
				}
				// All checks passed; adding properties
				m_damageBoost += itemData.damageBoost;
				m_damageReduction += itemData.damageReduction;
			}
			// Inverting reduction (dmg mult 2 = dmg reduction /0.5 and viceversa)
			if ( !m_damageReduction.Equals(defaultDmgReduction) )
			{
				m_damageReduction = 1f / m_damageReduction;
			}
		}
	}

	private void OnBattleEnd()
	{
		ResetAttributes();
	}

	private void OnPlayerAttack(PlayerAttack p_atk)
	{
		// If equal do nothing, if damage boost, multiply factors
		if ( !Mathf.Approximately( m_damageBoost, defaultDmgBoost ) )
        {
			p_atk.multiplier *= m_damageBoost;
		}
	}
	
	private void OnMonsterAttack(MonsterAttack p_atk)
	{
		// If equal do nothing, if damage reduction, multiply by the inverted factor
		if ( !Mathf.Approximately( m_damageReduction, defaultDmgReduction ) )
        {
			p_atk.multiplier *= m_damageReduction;
		}
	}

	private void ResetAttributes()
	{
		m_damageBoost = defaultDmgBoost;
		m_damageReduction = defaultDmgReduction;
	}

	private struct PlayerEquipmentData
	{
		public string id;
		public int tier;
	}
}
