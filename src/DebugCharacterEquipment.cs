/*
 * Runs a debug viewer that cycles a character's equipment through the equip items in the item
 * table, one slot at a time or as whole sets. Init reads the table into per-slot lists and a set
 * dictionary. OnGUI draws the buttons. Each click destroys the shown character, takes temporary
 * player data, writes the chosen items into its Equipments slots, refreshes the toggle labels and
 * asks CharacterGenerator for a new character, which arrives in SetupCharacter. Two slot orders
 * are in use: toggles and labels go weapon, helm, shoulder, chest, legging, while Equipments
 * indices go helm 0, shoulder 1, chest 2, legging 3, weapon 4.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebugCharacterEquipment : MonoBehaviour
{
	/// <summary>
	/// Pairs an item id from the table with the tier it is created at; the parameterless
	/// constructor leaves an empty id and tier 1.
	/// </summary>
	private class ItemIdTierSet
	{
		public string ItemId = string.Empty;
		public int ItemTier = 1;
		public ItemIdTierSet()
		{
			
		}

		public ItemIdTierSet(string id, int tier)
		{
			ItemId = id;
			ItemTier = tier;
		}
	}
	/// <summary>
	/// Holds one item per slot for a set; a slot stays null when no row of that kind names the set.
	/// </summary>
	private class SetEquipments
	{
		public ItemIdTierSet weaponData;
		public ItemIdTierSet helmData;
		public ItemIdTierSet chestData;
		public ItemIdTierSet shoulderData;
		public ItemIdTierSet leggingData;
	}
	private PlayerData m_playerData;
	private GameObject m_character;

	private CharacterInfoPanel m_charaInfoPanelRef;

	/// <summary>
	/// Public, so it can be set in the Inspector; SetupCharacter places each new character here,
	/// shifted on x when the screen width is a multiple of 1024.
	/// </summary>
	public Vector3 m_playerPosition = new Vector3(99.85f, 0f, 0.5f);

	/// <summary>
	/// Per-slot lists that Init fills in table row order; the matching Indexer field is the
	/// position shown and the Num field is the length used to wrap it.
	/// </summary>
	private List<ItemIdTierSet> weapons = new List<ItemIdTierSet>();
	private List<ItemIdTierSet> chests = new List<ItemIdTierSet>();
	private List<ItemIdTierSet> helms = new List<ItemIdTierSet>();
	private List<ItemIdTierSet> shoulders = new List<ItemIdTierSet>();
	private List<ItemIdTierSet> leggings = new List<ItemIdTierSet>();
	/// <summary>
	/// Maps each set id to its items; setsIndex keeps the ids in the order they were first met, so
	/// the set buttons can step through them by position.
	/// </summary>
	private Dictionary<string, SetEquipments> sets = new Dictionary<string, SetEquipments>();
	private List<string> setsIndex = new List<string>();

	/// <summary>
	/// These start at 0, so the first Next press shows index 1 and the first Prev press shows the
	/// last entry.
	/// </summary>
	private int weaponsIndexer = 0;
	private int chestsIndexer = 0;
	private int helmsIndexer = 0;
	private int shouldersIndexer = 0;
	private int leggingsIndexer = 0;
	/// <summary>
	/// The counts stay 1 until Init replaces them with the list lengths, and OnDisable sets them
	/// back to 1.
	/// </summary>
	private int weaponNum = 1;
	private int chestNum = 1;
	private int helmNum = 1;
	private int shoulderNum = 1;
	private int leggingNum = 1;
	private int setIndexer = 0;
	private int setNum = 1;

	/// <summary>
	/// Last item chosen per slot by the item buttons; it persists across clicks, so a slot whose
	/// toggle is off keeps reapplying its earlier choice to the fresh player data.
	/// </summary>
	private ItemDetails tempHelm;
	private ItemDetails tempShoulder;
	private ItemDetails tempChest;
	private ItemDetails tempLegging;
	private ItemDetails tempWeapon;

	/// <summary>
	/// Toggle state and label per slot, in weapon, helm, shoulder, chest, legging order.
	/// </summary>
	private bool[] itemChecked = new bool[5];
	private string[] curEquippedItemIds = new string[] { string.Empty, string.Empty, string.Empty , string.Empty , string.Empty };

	/// <summary>
	/// Drawn near the set buttons; stays "test" until a set is first chosen.
	/// </summary>
	string setName = "test";

	/// <summary>
	/// Must run before any button is used, since the lists and counts come only from here. A row's
	/// slot is chosen by substring in the order WEAPON, ARMOUR_HELM, ARMOUR_SHOULDERS,
	/// ARMOUR_CHEST, ARMOUR_LEGGINGS, so a name matching several goes to the first, and a name
	/// matching none is skipped.
	/// </summary>
	public void Init()
	{
		m_charaInfoPanelRef = GetComponent<CharacterInfoPanel>();

		NBBinaryFormat itemCsv = SingletonComponent<ItemManager>.Instance.GetEquipItemCsv();
		int dataRow = 0;
		// dataRow advances for every name, matched or not, keeping it equal to the position of
		// itemName in RowsNames.
		foreach(string itemName in itemCsv.RowsNames)
		{
			// Column 1 holds the set id and column 0 the tier, read through NBGeneric.TryParse.
			string setId = itemCsv.GetData(dataRow, 1);
			int resultTier = 1;
			NBGeneric.TryParse(itemCsv.GetData(dataRow, 0), out resultTier);
			if(itemName.Contains("WEAPON"))
			{
				ItemIdTierSet itemData = new ItemIdTierSet(itemName, resultTier);
				weapons.Add(itemData);
				// Every weapon row joins the weapons list; only rows with a set id also join a
				// set.
				if(!string.IsNullOrEmpty(setId))
				{
					if(sets.ContainsKey(setId))
					{
						// A set keeps the first weapon met for it; a later weapon with the same
						// set id is still in the list but not in the set. The other slots below
						// follow the same rule.
						if(sets[setId].weaponData == null)
							sets[setId].weaponData = itemData;
					}
					else
					{
						// The first item seen for a new set id creates the entry and appends the
						// id to setsIndex, so the two collections stay the same size.
						SetEquipments equipments = new SetEquipments();
						equipments.weaponData = itemData;
						sets.Add(setId, equipments);
						setsIndex.Add(setId);
					}
				}
			}
			else if(itemName.Contains("ARMOUR_HELM"))
			{
				ItemIdTierSet itemData = new ItemIdTierSet(itemName, resultTier);
				helms.Add(itemData);
				if(!string.IsNullOrEmpty(setId))
				{
					if(sets.ContainsKey(setId))
					{
						if(sets[setId].helmData == null)
							sets[setId].helmData = itemData;
					}
					else
					{
						SetEquipments equipments = new SetEquipments();
						equipments.helmData = itemData;
						sets.Add(setId, equipments);
						setsIndex.Add(setId);
					}
				}
			}
			else if(itemName.Contains("ARMOUR_SHOULDERS"))
			{
				ItemIdTierSet itemData = new ItemIdTierSet(itemName, resultTier);
				shoulders.Add(itemData);
				if(!string.IsNullOrEmpty(setId))
				{
					if(sets.ContainsKey(setId))
					{
						if(sets[setId].shoulderData == null)
							sets[setId].shoulderData = itemData;
					}
					else
					{
						SetEquipments equipments = new SetEquipments();
						equipments.shoulderData = itemData;
						sets.Add(setId, equipments);
						setsIndex.Add(setId);
					}
				}
			}
			else if(itemName.Contains("ARMOUR_CHEST"))
			{
				ItemIdTierSet itemData = new ItemIdTierSet(itemName, resultTier);
				chests.Add(itemData);
				if(!string.IsNullOrEmpty(setId))
				{
					if(sets.ContainsKey(setId))
					{
						if(sets[setId].chestData == null)
							sets[setId].chestData = itemData;
					}
					else
					{
						SetEquipments equipments = new SetEquipments();
						equipments.chestData = itemData;
						sets.Add(setId, equipments);
						setsIndex.Add(setId);
					}
				}
			}
			else if(itemName.Contains("ARMOUR_LEGGINGS"))
			{
				ItemIdTierSet itemData = new ItemIdTierSet(itemName, resultTier);
				leggings.Add(itemData);
				if(!string.IsNullOrEmpty(setId))
				{
					if(sets.ContainsKey(setId))
					{
						if(sets[setId].leggingData == null)
							sets[setId].leggingData = itemData;
					}
					else
					{
						SetEquipments equipments = new SetEquipments();
						equipments.leggingData = itemData;
						sets.Add(setId, equipments);
						setsIndex.Add(setId);
					}
				}
			}
			dataRow ++;
		}

		// For example, 12 weapon rows give weaponNum 12, so the weapon index wraps between 0 and
		// 11.
		weaponNum = weapons.Count;
		chestNum = chests.Count;
		helmNum = helms.Count;
		shoulderNum = shoulders.Count;
		leggingNum = leggings.Count;
		setNum = sets.Count;
	}

	private void Awake()
	{
	}

	/// <summary>
	/// Empties every list, resets indices and counts to their starting values and removes the shown
	/// character, so after re-enabling, Init has to fill the lists again.
	/// </summary>
	private void OnDisable()
	{
		weapons.Clear();
		chests.Clear();
		helms.Clear();
		shoulders.Clear();
		leggings.Clear();
		sets.Clear();
		setsIndex.Clear();
		DestroyCurrentCharacterGo();
		weaponsIndexer = 0;
		chestsIndexer = 0;
		helmsIndexer = 0;
		shouldersIndexer = 0;
		leggingsIndexer = 0;
		setIndexer = 0;
		weaponNum = 1;
		chestNum = 1;
		helmNum = 1;
		shoulderNum = 1;
		leggingNum = 1;
		setNum = 1;
	}

	// Use this for initialization
	private void Start()
	{
		
	}
	
	// Update is called once per frame
	private void Update()
	{
		
		
	}
	
	/// <summary>
	/// Unity calls this for each GUI event, possibly several times per frame; the immediate-mode
	/// buttons report a click on the pass where it happens.
	/// </summary>
	private void OnGUI()
	{
		GUI.backgroundColor = Color.yellow;
		GUI.contentColor = Color.white;
		ShowSetName();
		ShowPrevNextSetBtns();
		ShowPrevNextItemBtns();
		ShowCheckboxOnItems();
	}

	private void ShowSetName()
	{
		GUI.Label(new Rect(225, 60, 100, 32), setName);
	}

	private void ShowPrevNextSetBtns()
	{
		// Each button handler uses the same order: remove both the panel's and this viewer's
		// character, take fresh temporary player data, write the chosen items into it, refresh the
		// labels from that data, then request a new character whose result goes to SetupCharacter.
		if(GUI.Button(new Rect(140, 40, 80, 50), "Prev Set"))
		{
			m_charaInfoPanelRef.DestroyCurrentCharacterGo();
			DestroyCurrentCharacterGo();
			m_playerData = SingletonComponent<PlayerDataManager>.Instance.GetTemporaryPlayerData();
			ReGenerateCharaSet(true);
			// Reads m_playerData.Equipments, so it has to come after the items are written.
			UpdateItemNames();
			Singleton<CharacterGenerator>.Instance.GenerateMainMenuCharacter(SetupCharacter, m_playerData, true);
		}

		if(GUI.Button(new Rect(280, 40, 80, 50), "Next Set"))
		{
			m_charaInfoPanelRef.DestroyCurrentCharacterGo();
			DestroyCurrentCharacterGo();
			m_playerData = SingletonComponent<PlayerDataManager>.Instance.GetTemporaryPlayerData();
			ReGenerateCharaSet(false);
			UpdateItemNames();
			Singleton<CharacterGenerator>.Instance.GenerateMainMenuCharacter(SetupCharacter, m_playerData, true);
		}
	}

	private void ShowPrevNextItemBtns()
	{
		if(GUI.Button(new Rect (60, Screen.height - 140, 100, 50), "Prev Item"))
		{
			m_charaInfoPanelRef.DestroyCurrentCharacterGo();
			DestroyCurrentCharacterGo();
			m_playerData = SingletonComponent<PlayerDataManager>.Instance.GetTemporaryPlayerData();
			ReGenerateChara(true);
			UpdateItemNames();
			Singleton<CharacterGenerator>.Instance.GenerateMainMenuCharacter(SetupCharacter, m_playerData, true);
		}

		if(GUI.Button(new Rect (180, Screen.height - 140, 100, 50), "Next Item"))
		{
			m_charaInfoPanelRef.DestroyCurrentCharacterGo();
			DestroyCurrentCharacterGo();
			m_playerData = SingletonComponent<PlayerDataManager>.Instance.GetTemporaryPlayerData();
			ReGenerateChara(false);
			UpdateItemNames();
			Singleton<CharacterGenerator>.Instance.GenerateMainMenuCharacter(SetupCharacter, m_playerData, true);
		}
	}

    /// <summary>
    /// Advances only the slots whose toggle is on, then writes every slot chosen so far into
    /// Equipments. It sets the item and its element only, not the stat modifiers that
    /// SetItemDataToAffectPlayerStatus fills.
    /// </summary>
    private void ReGenerateChara(bool p_isPrev)
    {

        if (itemChecked[0])
            tempWeapon = PrepareWeapon(p_isPrev);
        if (itemChecked[1])
            tempHelm = PrepareHelm(p_isPrev);
        if (itemChecked[2])
            tempShoulder = PrepareShoulder(p_isPrev);
        if (itemChecked[3])
            tempChest = PrepareChest(p_isPrev);
        if (itemChecked[4])
            tempLegging = PrepareLegging(p_isPrev);

        if (tempHelm != null)
        {
            m_playerData.Equipments[0].itemDetails = tempHelm;
            m_playerData.Equipments[0].element = tempHelm.Element;
        }

        if (tempShoulder != null)
        {
            m_playerData.Equipments[1].itemDetails = tempShoulder;
            m_playerData.Equipments[1].element = tempShoulder.Element;
        }

        if (tempChest != null)
        {
            m_playerData.Equipments[2].itemDetails = tempChest;
            m_playerData.Equipments[2].element = tempChest.Element;
        }

        if (tempLegging != null)
        {
            m_playerData.Equipments[3].itemDetails = tempLegging;
            m_playerData.Equipments[3].element = tempLegging.Element;
        }

        if (tempWeapon != null)
        {
            m_playerData.Equipments[4].itemDetails = tempWeapon;
            m_playerData.Equipments[4].element = tempWeapon.Element;
        }

    }
    /// <summary>
    /// Steps setIndexer with wraparound and then creates each item the set has. With 3 sets, Prev
    /// from 0 gives -1 and then 2, and Next from 2 gives 3 and then 0. Slots the set lacks keep
    /// whatever the player data already held.
    /// </summary>
    private void ReGenerateCharaSet(bool p_IsPrev)
    {
        if (p_IsPrev)
        {
            setIndexer --;
            if (setIndexer < 0)
            {
                setIndexer = setNum - 1;
            }
        }
        else
        {
            setIndexer ++;
            if (setIndexer >= setNum)
            {
                setIndexer = 0;
            }
        }
        setName = setsIndex[setIndexer];
        Debug.Log("Set name : " + setName);
        // The id came from setsIndex, which Init fills alongside sets, so the lookup matches an
        // entry.
        SetEquipments equipment = sets[setName];
        if(equipment != null)
        {
            if(equipment.helmData != null)
            {
                Debug.Log("Try to create helm : " + equipment.helmData.ItemId);
                ItemDetails helmItemDetails = SingletonComponent<InventoryManager>.Instance.CreateItem(equipment.helmData.ItemId, equipment.helmData.ItemTier, -1);
                SetItemDataToAffectPlayerStatus(0, helmItemDetails);
            }
            if(equipment.shoulderData != null)
            {
                Debug.Log("Try to create shoulder : " + equipment.shoulderData.ItemId);
                ItemDetails shoulderItemDetails = SingletonComponent<InventoryManager>.Instance.CreateItem(equipment.shoulderData.ItemId, equipment.shoulderData.ItemTier, -1);
                SetItemDataToAffectPlayerStatus(1, shoulderItemDetails);
            }
            if(equipment.chestData != null)
            {
                Debug.Log("Try to create chest : " + equipment.chestData.ItemId);
                ItemDetails chestItemDetails = SingletonComponent<InventoryManager>.Instance.CreateItem(equipment.chestData.ItemId, equipment.chestData.ItemTier, -1);
                SetItemDataToAffectPlayerStatus(2, chestItemDetails);
            }
            if(equipment.leggingData != null)
            {
                Debug.Log("Try to create legging : " + equipment.leggingData.ItemId);
                ItemDetails leggingItemDetails = SingletonComponent<InventoryManager>.Instance.CreateItem(equipment.leggingData.ItemId, equipment.leggingData.ItemTier, -1);
                SetItemDataToAffectPlayerStatus(3, leggingItemDetails);
            }
            if(equipment.weaponData != null)
            {
                Debug.Log("Try to create weapon : " + equipment.weaponData.ItemId);
                ItemDetails weaponItemDetails = SingletonComponent<InventoryManager>.Instance.CreateItem(equipment.weaponData.ItemId, equipment.weaponData.ItemTier, -1);
                SetItemDataToAffectPlayerStatus(4, weaponItemDetails);
            }
        }
    }

    /// <summary>
    /// Copies the item and its hp, damage range, armour, critical and element into one Equipments
    /// slot; SetupCharacter later calls ComputeFinalValues on the same player data.
    /// </summary>
    private void SetItemDataToAffectPlayerStatus(int p_equipmentIndex, ItemDetails p_itemDetails)
    {
        m_playerData.Equipments[p_equipmentIndex].itemDetails = p_itemDetails;
        m_playerData.Equipments[p_equipmentIndex].lifeMaxMod = p_itemDetails.itemTypeWithSkill.hp;
        m_playerData.Equipments[p_equipmentIndex].minDamageMod = p_itemDetails.itemTypeWithSkill.minDamage;
        m_playerData.Equipments[p_equipmentIndex].maxDamageMod = p_itemDetails.itemTypeWithSkill.maxDamage;
        m_playerData.Equipments[p_equipmentIndex].armorMod = p_itemDetails.itemTypeWithSkill.armour;
        m_playerData.Equipments[p_equipmentIndex].critMod = p_itemDetails.itemTypeWithSkill.critical;
        m_playerData.Equipments[p_equipmentIndex].element = p_itemDetails.Element;
    }

    /// <summary>
    /// Moves chestsIndexer one step with wraparound and creates that chest at its table tier; with
    /// chestNum 4, Prev from 0 lands on 3 and Next from 3 lands on 0.
    /// </summary>
    private ItemDetails PrepareChest(bool p_isPrev)
    {
        if(p_isPrev)
        {
            chestsIndexer --;
            if(chestsIndexer < 0)
            {
                chestsIndexer = chestNum - 1;
            }
        }
        else
        {
            chestsIndexer ++;
            if(chestsIndexer >= chestNum)
            {
                chestsIndexer = 0;
            }
        }
        Debug.Log("Try to create chest : " + chests[chestsIndexer].ItemId);
        ItemDetails itemDetails = SingletonComponent<InventoryManager>.Instance.CreateItem(chests[chestsIndexer].ItemId, chests[chestsIndexer].ItemTier, -1);
        return itemDetails;
    }

    /// <summary>
    /// Same stepping as PrepareChest, over the helm list and helmsIndexer.
    /// </summary>
    private ItemDetails PrepareHelm(bool p_isPrev)
    {
        if(p_isPrev)
        {
            helmsIndexer --;
            if(helmsIndexer < 0)
            {
                helmsIndexer = helmNum - 1;
            }
        }
        else
        {
            helmsIndexer ++;
            if(helmsIndexer >= helmNum)
            {
                helmsIndexer = 0;
            }
        }
        Debug.Log("Try to create helm : " + helms[helmsIndexer].ItemId);
        ItemDetails itemDetails = SingletonComponent<InventoryManager>.Instance.CreateItem(helms[helmsIndexer].ItemId, helms[helmsIndexer].ItemTier, -1);
        return itemDetails;
    }

    /// <summary>
    /// Same stepping as PrepareChest, over the weapon list; with weaponNum 1 both directions stay
    /// on index 0.
    /// </summary>
    private ItemDetails PrepareWeapon(bool p_isPrev)
    {
        if(p_isPrev)
        {
            weaponsIndexer --;
            if(weaponsIndexer < 0)
            {
                weaponsIndexer = weaponNum - 1;
            }
        }
        else
        {
            weaponsIndexer ++;
            if(weaponsIndexer >= weaponNum)
            {
                weaponsIndexer = 0;
            }
        }
        Debug.Log("Try to create weapon : " + weapons[weaponsIndexer].ItemId);
        ItemDetails itemDetails = SingletonComponent<InventoryManager>.Instance.CreateItem(weapons[weaponsIndexer].ItemId, weapons[weaponsIndexer].ItemTier, -1);
        return itemDetails;
    }

    /// <summary>
    /// Same stepping as PrepareChest, over the shoulder list and shouldersIndexer.
    /// </summary>
    private ItemDetails PrepareShoulder(bool p_isPrev)
    {
        if(p_isPrev)
        {
            shouldersIndexer --;
            if(shouldersIndexer < 0)
            {
                shouldersIndexer = shoulderNum - 1;
            }
        }
        else
        {
            shouldersIndexer ++;
            if(shouldersIndexer >= shoulderNum)
            {
                shouldersIndexer = 0;
            }
        }
        Debug.Log("Try to create shoulder : " + shoulders[shouldersIndexer].ItemId);
        ItemDetails itemDetails = SingletonComponent<InventoryManager>.Instance.CreateItem(shoulders[shouldersIndexer].ItemId, shoulders[shouldersIndexer].ItemTier, -1);
        return itemDetails;
    }
    
    /// <summary>
    /// Same stepping as PrepareChest, over the legging list and leggingsIndexer.
    /// </summary>
    private ItemDetails PrepareLegging(bool p_isPrev)
    {
        if(p_isPrev)
        {
            leggingsIndexer --;
            if(leggingsIndexer < 0)
            {
                leggingsIndexer = leggingNum - 1;
            }
        }
        else
        {
            leggingsIndexer ++;
            if(leggingsIndexer >= leggingNum)
            {
                leggingsIndexer = 0;
            }
        }
        Debug.Log("Try to create legging : " + leggings[leggingsIndexer].ItemId);
        ItemDetails itemDetails = SingletonComponent<InventoryManager>.Instance.CreateItem(leggings[leggingsIndexer].ItemId, leggings[leggingsIndexer].ItemTier, -1);
        return itemDetails;
    }

	/// <summary>
	/// Each toggle returns its new state on every pass, so storing it back keeps the check; the
	/// labels come from curEquippedItemIds, filled by UpdateItemNames.
	/// </summary>
	private void ShowCheckboxOnItems()
	{
        itemChecked[0] = GUI.Toggle(new Rect(360, Screen.height - 250, 120, 40), itemChecked[0], curEquippedItemIds[0]);
        itemChecked[1] = GUI.Toggle(new Rect(480, Screen.height - 250, 120, 40), itemChecked[1], curEquippedItemIds[1]);
        itemChecked[2] = GUI.Toggle(new Rect(600, Screen.height - 250, 120, 40), itemChecked[2], curEquippedItemIds[2]);
        itemChecked[3] = GUI.Toggle(new Rect(720, Screen.height - 250, 120, 40), itemChecked[3], curEquippedItemIds[3]);
        itemChecked[4] = GUI.Toggle(new Rect(840, Screen.height - 250, 120, 40), itemChecked[4], curEquippedItemIds[4]);
	}
	
    /// <summary>
    /// Callback for GenerateMainMenuCharacter; the loading popup is hidden first, so a null result
    /// still clears it before returning.
    /// </summary>
    private void SetupCharacter(GameObject _gao)
    {
        UIPopupController.Instance.HideLoadingPopup(true);

        if (_gao == null)
        {
            return;
        }

        m_character = _gao;
        // Recomputes the player data's final values after the Equipments have been written.
        m_playerData.ComputeFinalValues();
        m_character.layer = LayerMask.NameToLayer("Player");

        Transform tf = m_character.transform;
        // Widths such as 1024 or 2048 add 0.24 on x; any other width uses m_playerPosition as is.
        if (Screen.width % 1024 == 0)
        {
            tf.position = m_playerPosition + new Vector3(0.24f, 0f, 0f);
        }
        else
        {
            tf.position = m_playerPosition;
        }

        // Setting eulerAngles replaces the whole rotation, so the character faces 170 degrees
        // around y whatever it had before.
        Quaternion tempLocalQuaternion = tf.rotation;
        tempLocalQuaternion.eulerAngles = new Vector3(0, 170f, 0);
        tf.rotation = new Quaternion(tempLocalQuaternion.x, tempLocalQuaternion.y, tempLocalQuaternion.z, tempLocalQuaternion.w);

        // The collider and spin script are fetched or added, so components already on the
        // character are reused; the spin script targets the character's own transform.
        BoxCollider collider = m_character.GetOrAddComponent<BoxCollider>();
        if (collider != null)
        {
            collider.size = new Vector3(0.6f, 2.1f, 0.77f);
            collider.center = new Vector3(0f, 1f, 0f);
        }

        SpinWithMouse spinScript = m_character.GetOrAddComponent<SpinWithMouse>();
        Dbg.Log(spinScript.name, Dbg.NBLogType.COMMON_LOG);
        spinScript.target = m_character.transform;

        ShowCharacter(true);
    }

    /// <summary>
    /// Maps label order to Equipments order: label 0 reads slot 4, the weapon, and labels 1 to 4
    /// read slots 0 to 3.
    /// </summary>
    private void UpdateItemNames()
    {
        UpdateItemName(0, 4);
        UpdateItemName(1, 0);
        UpdateItemName(2, 1);
        UpdateItemName(3, 2);
        UpdateItemName(4, 3);
    }

    private void UpdateItemName(int p_curItemIndex, int p_index)
    {
        // An empty slot leaves its old label in place and only logs a warning.
        if (m_playerData.Equipments[p_index].itemDetails != null)
        {
            curEquippedItemIds[p_curItemIndex] = SingletonComponent<NBLocalization>.Instance.Get(m_playerData.Equipments[p_index].itemDetails.Name);
        }
        else
        {
            Debug.LogWarning("Why the itemDetails of equip item " + m_playerData.Equipments[p_index].id + " is null!!!?");
        }
    }

    /// <summary>
    /// Activates or deactivates the character and its children, then crossfades into the looping
    /// Custom_Idle animation; does nothing when no character exists.
    /// </summary>
    private void ShowCharacter(bool _show)
    {
        if (m_character == null)
        {
            return;
        }

        m_character.SetActiveRecursively(_show);

        m_character.animation.CrossFade("Custom_Idle");
        m_character.animation["Custom_Idle"].wrapMode = WrapMode.Loop;
    }

    /// <summary>
    /// The Unity object test is also false for an already destroyed object; DestroyImmediate
    /// removes it during this call, and clearing the field stops later calls from touching it.
    /// </summary>
    private void DestroyCurrentCharacterGo()
    {
        if(m_character)
        {
            DestroyImmediate(m_character);
            m_character = null;
        }
    }
}
