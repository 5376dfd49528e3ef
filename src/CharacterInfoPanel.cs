/*
 * Runs the character stats screen. It shows a player's 3D model, pet, name, level, rank, equipped
 * items, set bonus and computed stats, and lets the main player cycle through five saved equipment
 * presets. OnEnable runs Init, which reads the player data chosen through SetData and asks
 * StageManager to build the model; SetupCharacter is the callback that places the model and fills
 * the equipment cells. OnDisable runs Reset, which saves the equipment and the preset index.
 * Presets are kept both in PlayerPrefs and in m_preSets, and m_currSetDirty decides when the
 * current preset is written back and when the model is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

using Models;

/* 
 * NOTE ***************
 * Editor assigned variables ARE NOT DEFAULT initialized in the editor.
 * So, never assume that system will initialize ANY serializable variables.  
*/
public class CharacterInfoPanel : NBUIMenuPanel
{
    public static Vector3 m_playerPosition = new Vector3(99.85f, 0f, 0.5f);
    public static Vector3 m_playerPositionAdditionalOffset = new Vector3(0.24f, 0f, 0f);
    public InventoryCell inventoryCellPrefab;
    PlayerData m_playerData;
    private Dictionary<string, InventoryCell> m_equipCells;
    /// <summary>
    /// Slot order for the equipment cells. CreateOrUpdateEquipCells gives each cell its index here
    /// as its button id and places it at the equipmentSlotPositions entry with the same index.
    /// OnButtonClick maps ids 0 to 4 back to Weapon, Helm, Shoulder, Chest and Pants. LoadSets uses
    /// the same strings as the preset keys.
    /// </summary>
    private static string[] m_cellOrder = { Equipment.Weapon, Equipment.Head, Equipment.Shoulder, Equipment.Body, Equipment.Leg };
    private List<string> m_allIdleAnims;
    /// <summary>
    /// Shared by all instances: ShowCharacter and PlayRandomIdle both cross-fade to this clip and
    /// set it to loop.
    /// </summary>
    public static string s_idleAnimation = "Custom_Idle";
    private GameObject m_character;
    StageManager m_stageMgr;
	
   	ItemManager m_itemManager;
	
	public GameObject m_elementRoot;
	
	public UILabel m_fireValue;
    public UILabel m_waterValue;
    public UILabel m_earthValue;
    public UILabel m_lightningValue;
    public UILabel m_metalValue;
    public UILabel m_healthValue;
    public UILabel m_armourValue;
    public UILabel m_damageValue;
    public UILabel m_criticalValue;
	
    public UISprite m_spriteSkillAssist;
    public UILabel  m_labelSkillAssist;
    public UILabel  m_labelSkillAssistDetail;
	
	public Component eventTarget;
	
     GameObject m_petModel;
    [SerializeField]
    UILabel m_playerRank;
    [SerializeField]
    UILabel m_playerName;
    [SerializeField]
    UILabel m_playerLevel;

    bool m_showRankInfo = false;
    bool m_showFriendInfo = false;

    [SerializeField]
    private GameObject m_equippedReminder;
    /// <summary>
    /// Index of the active preset. ToggleSet keeps it in the range 0 to m_maxSet - 1, and it is
    /// stored in PlayerPrefs under player.equipment.preset.current.
    /// </summary>
    private int m_currSetIndex;
    /// <summary>
    /// Set when the live equipment may differ from the current preset. SaveCurrentSet writes only
    /// while it is set, and an ITEM_CANCEL event rebuilds the model while it is set.
    /// </summary>
    private bool m_currSetDirty = false;
    private int m_maxSet = 5;
    /// <summary>
    /// One dictionary per preset, keyed by slot name plus "pet". A null value means nothing was
    /// saved for that key, and ToggleSet then puts the slot back to its base item.
    /// </summary>
    private List<Dictionary<string, IEquipable>> m_preSets;
    [SerializeField]
    private UIButton m_leftSetButton;
    [SerializeField]
    private UIButton m_rightSetButton;
    [SerializeField]
    private UILabel m_currentSetLabel;
    [SerializeField]
    private NBUILocalize m_setBonusLabel;
    [SerializeField]
    private PetInventoryCell m_petButton;
    [SerializeField]
    private UISprite m_loadingSprite;

    CharacterSetting3D m_characterSetup;
    /// <summary>
    /// Placeholder transforms in m_cellOrder order. Each created cell copies the parent, position
    /// and scale of one placeholder, and that placeholder is then hidden, so the array needs an
    /// entry for every cell created.
    /// </summary>
    public Transform[] equipmentSlotPositions = new Transform[5];
    bool m_isMainCharacter = true;

    /// <summary>
    /// Caches StageManager and ItemManager and checks the managers and label references, logging
    /// and returning false at the first one missing. For the main character it takes the player
    /// data from PlayerDataManager. For another player it relies on m_playerData already set
    /// through SetData.
    /// </summary>
    private bool CheckInputs()
    {
        m_stageMgr = SingletonComponent<StageManager>.Instance;
        if (m_stageMgr == null)
        {
            return false;
        }
		
        m_itemManager = SingletonComponent<ItemManager>.Instance;
        if (m_itemManager == null)
        {
            return false;
        }
		
		if(SingletonComponent<PlayerDataManager>.Instance == null)
		{
		    return false;	
		}
        if (m_isMainCharacter)
        {
            m_playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
        }
		
        if (m_playerData == null)
        {
            return false;
        }
		
        if (m_elementRoot == null)
        {
            Dbg.LogError("No fire element value given.", Dbg.NBLogType.COMMON_ERROR);
            return false;
        }
		
        if (m_fireValue == null)
        {
            Dbg.LogError("No fire element value given.", Dbg.NBLogType.COMMON_ERROR);
            return false;
        }
		
        if (m_waterValue == null)
        {
            Dbg.LogError("No water element value given.", Dbg.NBLogType.COMMON_ERROR);
            return false;
        }
		
        if (m_earthValue == null)
        {
            Dbg.LogError("No earth element value given.", Dbg.NBLogType.COMMON_ERROR);
            return false;
        }
		
        if (m_lightningValue == null)
        {
            Dbg.LogError("No lightning element value given.", Dbg.NBLogType.COMMON_ERROR);
            return false;
        }
        
		if (m_healthValue == null)
        {
            Dbg.LogError("No Health value given.", Dbg.NBLogType.COMMON_ERROR);
            return false;
        }
		
        if (m_armourValue == null)
        {
            Dbg.LogError("No Armour value given.", Dbg.NBLogType.COMMON_ERROR);
            return false;
        }
		
        if (m_damageValue == null)
        {
            Dbg.LogError("No Damage value given.", Dbg.NBLogType.COMMON_ERROR);
            return false;
        }
		
        if (m_criticalValue == null)
        {
            Dbg.LogError("No Critical value given.", Dbg.NBLogType.COMMON_ERROR);
            return false;
        }
		
        return true;
    }
    void Awake()
    {
        // A failed check switches the component off instead of letting later calls reach missing
        // references.
        if (!CheckInputs())
        {
            //Should disable the script if we are missing some variables
            enabled = false;
            return;
        }
    }

    // Use this for initialization
    void Start()
    {
        m_showRankInfo = false;
        m_showFriendInfo = false;
    }

    /// <summary>
    /// Runs from OnDisable. Frees temporary inventory items, hides the model and pet, and clears
    /// _init. When another player was shown, it flags StageManager to rebuild the player template.
    /// For the main player it pushes equipment to the server, switches PetManager to the active pet
    /// and saves the preset index. Any running DoRegenerateCharacter coroutine is stopped last.
    /// </summary>
    public override void Reset()
    {
        InventoryManager inventoryManager = SingletonComponent<InventoryManager>.Instance;
        if (inventoryManager != null)
        {
            inventoryManager.FreeTempItems();
        }
        _init = false;
        ShowCharacter(false);
        ShowPet(false);
        m_showRankInfo = false;
        m_showFriendInfo = false;
        StageManager sm = SingletonComponent<StageManager>.Instance;
        if (!m_isMainCharacter)
        {
            if (null != sm)
            {
                sm.NeedUpdatePlayerTemp = true;
            }
        }
        else
        {
            PetManager pm = SingletonComponent<PetManager>.Instance;
            InventoryManager im = SingletonComponent<InventoryManager>.Instance;
            if(im != null && null != pm)
            {
                im.SaveEquipmentToServer();
                pm.SwitchActivePet(m_playerData.details.activePet);
                // Init reads this key back, so the panel reopens on the preset the player left it
                // on.
                PlayerPrefs.SetInt("player.equipment.preset.current", m_currSetIndex);
                PlayerPrefs.Save();
            }
        }
        StopCoroutine("DoRegenerateCharacter");
    }

    bool _init = false;
    /// <summary>
    /// Runs from OnEnable and returns early when there is no player data. It loads presets (main
    /// player only), finds the scene's CharacterSetting3D once, fills the header, and requests a
    /// player template with the loading sprite shown. It builds the pet only when the active pet
    /// has a non-empty id.
    /// </summary>
    private void Init()
    {
        if (m_playerData == null)
        {
            return;    
        }

        if (m_isMainCharacter)
        {
            LoadSets();
        }
        if (null == m_characterSetup)
        {
            m_characterSetup = FindObjectOfType(typeof(CharacterSetting3D)) as CharacterSetting3D;
        }
        SetPlayerInfo(m_playerData.Name, m_playerData.Level, m_playerData.details.leaderboardRank);
        m_showFriendInfo = false;
        if (null == m_character)
        {
            m_character = SingletonComponent<StageManager>.Instance.PlayerTemplate;
        }
        SingletonComponent<StageManager>.Instance.NeedUpdatePlayerTemp = true;
        ShowLoading(true);
        // SetupCharacter is passed as the callback that shows and positions the model and fills
        // the equipment cells once the template exists.
        SingletonComponent<StageManager>.Instance.CreatePlayerMainMenuTemplate(SetupCharacter, m_playerData, m_isMainCharacter, false);
        PetDetails pd = m_playerData.GetActivePetDetails();
        if (pd != null && string.Empty != pd.m_petId)
        {
            RegeneratePet();
            ShowPet(true);
        }
        else
        {
            ShowPet(false);
        }

        NBProfiler.PrintUsedHeap("[CHARACTER_INFO_PANEL_START]");
        if (MenuBackground3D.Instance != null)
        {
            if (MenuBackground3D.Instance.CurrentBackground != null)
            {
                // A background that exists but is inactive is treated the same as a missing one,
                // and the default background is shown.
                if (MenuBackground3D.Instance.CurrentBackground.gameObject.active == false)
                {
                    MenuBackground3D.Instance.ShowDefaultBackGround(false);
                }
            }
            else
            {
                MenuBackground3D.Instance.ShowDefaultBackGround(false);
            }
        }
		
        // OnButtonClick and OnItemSelectEvent send their events to this target, and OnButtonClick
        // ignores clicks while it is null.
        eventTarget = parentScreen;
		
        if (m_elementRoot != null)
            m_elementRoot.SetActiveRecursively(true);

        Dbg.Assert(m_fireValue, "Missing reference.");
        Dbg.Assert(m_waterValue, "Missing reference.");
        Dbg.Assert(m_earthValue, "Missing reference.");
        Dbg.Assert(m_lightningValue, "Missing reference.");
        Dbg.Assert(m_healthValue, "Missing reference.");
        Dbg.Assert(m_armourValue, "Missing reference.");
        Dbg.Assert(m_damageValue, "Missing reference.");
        Dbg.Assert(m_criticalValue, "Missing reference.");
        Dbg.Assert(m_spriteSkillAssist, "Missing reference.");
        Dbg.Assert(m_labelSkillAssist, "Missing reference.");
        Dbg.Assert(m_labelSkillAssistDetail, "Missing reference.");

        // setup pre-set
        m_currSetIndex = PlayerPrefs.GetInt("player.equipment.preset.current", 0);
        // Marked dirty so the first ToggleSet writes the current equipment into this preset before
        // moving to another one.
        m_currSetDirty = true;
        SetCurrentSetLabel(m_currSetIndex);
        if (!m_isMainCharacter)
        {
            ShowSetButtons(false);
        }
        _init = true;
    }

    /// <summary>
    /// Chooses whose data the panel shows. Null means the main player, re-read from
    /// PlayerDataManager; any other value is another player's data. Init reads m_playerData when
    /// the panel is enabled, so this call has to come before enabling to take effect. Viewing
    /// another player, or coming back from one, drops the cached model reference so that Init
    /// fetches the template again.
    /// </summary>
    public void SetData(PlayerData _playerData = null)
    {
        bool useMainPlayer = (_playerData == null);
        if (useMainPlayer == false || m_isMainCharacter == false)
        {
            // must reset character if trying to switch main/other char or view another player char
            ResetCharacterModel();
        }
        m_isMainCharacter = useMainPlayer;
        if (m_isMainCharacter)
        {
            m_playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
        }
        else
        {
            m_playerData = _playerData;
        }
    }

    private void ShowSetButtons(bool p_show)
    {
        if (null != m_currentSetLabel && null != m_currentSetLabel.transform.parent)
        {
            m_currentSetLabel.transform.parent.gameObject.SetActiveRecursively(p_show);
        }
    }

    /// <summary>
    /// Fills the name, level and rank and hides the equipped reminder. The default rank of -1 is
    /// shown as a dash.
    /// </summary>
    protected void SetPlayerInfo(string p_name, int p_level, int p_rank = -1)
    {
        SetPlayerName(p_name);
        SetPlayerLevel(p_level);
        SetPlayerRank(p_rank);
        if (null != m_equippedReminder)
        {
            m_equippedReminder.SetActiveRecursively(false);
        }
        m_showFriendInfo = true;
    }

    private void SetPlayerName(string p_name)
    {
        if (null != p_name)
        {
            m_playerName.text = p_name;
        }
    }

    private void SetPlayerLevel(int p_level)
    {
        if (null != m_playerLevel)
        {
            NBLocalization loc = SingletonComponent<NBLocalization>.Instance;
            // Without localization the label shows the bare number. With it, level 12 becomes the
            // common_level text, a space, then 12.
            string text = "{0}";
            if (null != loc)
            {
                text = loc.Get("common_level") + " " + text;
            }
            string result = string.Format(text, p_level);
            m_playerLevel.text = result;
        }
    }

    private void ShowPlayerRank(bool p_show)
    {
        if (null != m_playerRank)
        {
            m_playerRank.gameObject.SetActiveRecursively(p_show);
        }
    }

    private void SetPlayerRank(int p_rank)
    {
        if (null != m_playerRank)
        {
            NBLocalization loc = SingletonComponent<NBLocalization>.Instance;
            string text = "{0}";
            if (null != loc)
            {
                text = loc.Get("leaderboard_rank_label") + " #" + text;
            }
            // Ranks of 0 or below show as "-", so an unranked player reads as the rank label
            // followed by " #-".
            string rankText = p_rank > 0 ? p_rank.ToString() : "-";
            string result = string.Format(text, rankText);
            m_playerRank.text = result;
        }
    }

    private void EnableRankInfoUi(bool p_enable)
    {
        m_playerRank.gameObject.SetActiveRecursively(p_enable);
        m_playerLevel.gameObject.SetActiveRecursively(p_enable);
        m_playerName.gameObject.SetActiveRecursively(p_enable);
        m_showRankInfo = p_enable;
    }

	void OnEnable()
    {
        Init();
    }

    void OnDisable()
    {
        Reset();
    }

    /// <summary>
    /// Only a panel that shows another player's model drops its model reference on destroy.
    /// </summary>
    void OnDestroy()
    {
        if (!m_isMainCharacter)
        {
            DestroyCurrentCharacterGo();
        }
    }

    /// <summary>
    /// Only clears the reference; the GameObject is not destroyed here. Init fetches StageManager's
    /// PlayerTemplate again while the reference is null.
    /// </summary>
    public void DestroyCurrentCharacterGo()
    {
        m_character = null;
    }

    private void PlayRandomIdle()
    {
        if(m_character == null){
            return;
        }
        // Collects the clips whose names start with idle and picks one at random, swapping Idle_02
        // for Idle_Custom. It then loops that clip and stores its name in the shared
        // s_idleAnimation.
        m_allIdleAnims = m_character.animation.FindAnimationWithPrefix("idle");
        if (m_allIdleAnims.Count >= 1)
        {
            s_idleAnimation = m_allIdleAnims[UnityEngine.Random.Range(0, m_allIdleAnims.Count - 1)];
            if (s_idleAnimation == "Idle_02")
            {
                s_idleAnimation = "Idle_Custom";
            }
            m_character.animation.CrossFade(s_idleAnimation, 0f);
            m_character.animation[s_idleAnimation].wrapMode = WrapMode.Loop;
            Dbg.Log(" Playing anim : " + s_idleAnimation, Dbg.NBLogType.COMMON_LOG);
        }
    }
    /// <summary>
    /// Callback that StageManager runs once the player template is built. For the main player it
    /// recomputes the final stat values first. The model is shown, positioned and given its
    /// equipment cells only while this panel is the screen's current panel.
    /// </summary>
    private void SetupCharacter()
    {
        m_character = SingletonComponent<StageManager>.Instance.PlayerTemplate;
		       
        GameObject playerTemplate = SingletonComponent<StageManager>.Instance.PlayerTemplate;
        if (playerTemplate == null)
        {
            return;
        }

        if (m_isMainCharacter)
        {
            m_playerData.ComputeFinalValues();
        }
        if (parentScreen.currentPanel == this)
        {
            ShowCharacter(true);
            SetCharacterPosition();
            CreateOrUpdateEquipCells(true);
        }
		
        ShowLoading(false);
    }

    /// <summary>
    /// Shows or hides the model and restarts the shared idle clip on loop; the animation calls run
    /// even when hiding.
    /// </summary>
    private void ShowCharacter(bool _show)
    {
        if (m_character == null)
        {
            return;
        }
	    m_character.SetActiveRecursively(_show);
		
        m_character.animation.CrossFade(s_idleAnimation, 0f);
        m_character.animation[s_idleAnimation].wrapMode = WrapMode.Loop;
		
	}


    private void ShowPet(bool p_show)
    {
        if (null != m_petModel)
        {
            m_petModel.SetActiveRecursively(p_show);
        }
        if (null != m_petButton)
        {
            m_petButton.gameObject.SetActiveRecursively(p_show);
        }
    }

    /// <summary>
    /// Does nothing until Init has found a CharacterSetting3D. It parents the model under the stats
    /// root and moves the camera to the character screen root.
    /// </summary>
    private void SetCharacterPosition()
    {
        if(null != m_characterSetup)
        {
            m_characterSetup.AttachObject(m_character, "MainMenuPlayerStatsRoot");
            m_characterSetup.AttachCamera("CharacterScreenCameraRoot");
        }
    }

    /// <summary>
    /// The first call builds one cell per slot in m_cellOrder from inventoryCellPrefab; later calls
    /// only refresh the existing cells.
    /// </summary>
    private void CreateOrUpdateEquipCells(bool p_enableCells = false)
    {
        if (m_equipCells != null)
        {
            UpdateEquipCells(p_enableCells);
            return;
        }

        int count = 0;
        m_equipCells = new Dictionary<string, InventoryCell>();
        foreach (string partType in m_cellOrder)
        {
            // Belt slots get no cell. count advances only for created cells, so button ids and
            // placeholder indices stay aligned with the slot ids that OnButtonClick maps.
            if (partType == Equipment.Belt)
            {
                continue;
            }

            InventoryCell cell = (InventoryCell) GameObject.Instantiate(inventoryCellPrefab);
            cell.name = equipmentSlotPositions[count].name;
            cell.transform.parent = equipmentSlotPositions[count].parent;
            cell.transform.localPosition = equipmentSlotPositions[count].localPosition;
            cell.transform.localScale = equipmentSlotPositions[count].localScale;
            cell.SetLayerRecursively(gameObject.layer);
            cell.m_size = InventoryCell.Size.Medium;
            equipmentSlotPositions[count].gameObject.SetActiveRecursively(false);
            // Sends this cell's clicks to OnButtonClick on this object, with the slot index as the
            // button id.
            UIButtonMessage uiButton = cell.gameObject.GetOrAddComponent<UIButtonMessage>();
            uiButton.id = count;
            uiButton.functionName = "OnButtonClick";
            uiButton.target = gameObject;
            if (!m_equipCells.ContainsKey(partType))
            {
                m_equipCells.Add(partType, cell);
            }

            count++;
        }

        UpdateEquipCells(p_enableCells);
    }

    /// <summary>
    /// Loads each cell with the item the player has in that slot and clears its selection. Inactive
    /// cells are turned on only when p_enableCells is true. Slots whose data has no item details
    /// are skipped and keep what they showed before. Afterwards it updates the pet button, the set
    /// bonus and the stat labels.
    /// </summary>
    private void UpdateEquipCells(bool p_enableCells = false)
    {
        Dbg.LogWarn("Equip cells = " + m_equipCells.Count, Dbg.NBLogType.COMMON_WARNING);
        foreach (string id in m_equipCells.Keys)
        {
            InventoryCell cell = m_equipCells[id];
            Equipment.Data data = m_playerData.GetEquipmentData(Equipment.FromString(id));
            if (data.itemDetails == null)
            {
                continue;
            }

            if (p_enableCells && !cell.gameObject.active)
            {
                cell.gameObject.active = true;
            }
            cell.data = data.itemDetails;
            cell.Selected = false;
        }

        PetDetails pet = m_playerData.GetActivePetDetails();
        SetPetButton(pet);
        Equipment.Data weaponData = m_playerData.GetEquipmentData(Equipment.Part.Weapon);
        if (weaponData != null)
        {
            string setID = weaponData.itemDetails.equipment.setID;
            // The bonus label shows common_none unless every piece of the weapon's set is equipped
            // and ItemManager finds that armor set. In that case the set's bonusName key is used.
            string setBonus = "common_none";
            if (m_playerData.IsEquipingFullSet(setID))
            {
                ItemManager im = SingletonComponent<ItemManager>.Instance;
                if (null != im)
                {
                    ArmorSet set = im.GetArmorSet(setID, weaponData.itemDetails.equipment.isSpecial);
                    if (set != null)
                    {
                        setBonus = set.bonusName;
                    }
                }
            }
            SetBonusName(setBonus);
        }
        UpdatePlayerStats();
    }

    private void SetBonusName(string p_textKey)
    {
        if (null != m_setBonusLabel)
        {
            m_setBonusLabel.Key = p_textKey;
        }
    }

    /// <summary>
    /// Stats are rounded up to whole numbers, so a MaxHp of 120.2 shows as 121. Damage is shown as
    /// min - max, and critical chance with two decimals, so 12.5 becomes 12.50%.
    /// </summary>
    private void UpdatePlayerStats()
    {
        if (m_playerData == null)
        {
            return;
        }
        
        m_healthValue.text = Mathf.CeilToInt(m_playerData.MaxHp).ToString();
        m_armourValue.text = Mathf.CeilToInt(m_playerData.Def) + "";

        m_damageValue.text = Mathf.CeilToInt(m_playerData.MinAttack).ToString() + " - " + Mathf.CeilToInt(m_playerData.MaxAttack).ToString();
        m_criticalValue.text = string.Format("{0:0.00}%", m_playerData.CriticalChance);

        m_fireValue.text = Mathf.CeilToInt(m_playerData.GetResistanceAgainst(Element.Type.Fire)).ToString();
        m_waterValue.text = Mathf.CeilToInt(m_playerData.GetResistanceAgainst(Element.Type.Water)).ToString();
        m_earthValue.text = Mathf.CeilToInt(m_playerData.GetResistanceAgainst(Element.Type.Earth)).ToString();
        m_lightningValue.text = Mathf.CeilToInt(m_playerData.GetResistanceAgainst(Element.Type.Lightning)).ToString();
        m_metalValue.text = Mathf.CeilToInt(m_playerData.GetResistanceAgainst(Element.Type.Metal)).ToString();
		
        ItemDetails skillItemData = m_playerData.Equipments[(int)Equipment.Part.Weapon].itemDetails;
		
        // The skill assist block is filled only for a weapon that is real data and not a base
        // item. Otherwise the sprite and label are hidden and the detail shows the no-skill text.
        if (skillItemData != null && skillItemData != ItemManager.s_NULL_DATA && skillItemData.IsBaseItem == false)
        {
            if(m_labelSkillAssist)
            {
                m_labelSkillAssist.enabled = true;
            }
            ItemSkill itemSkillData = skillItemData.skill; 
			
            if (m_spriteSkillAssist && itemSkillData.visual.sprite_assist != string.Empty)
            {
                m_spriteSkillAssist.enabled = true;
            }
            else
            {
                m_spriteSkillAssist.enabled = false;                    
            }			
			
            m_spriteSkillAssist.spriteName = itemSkillData.visual.sprite_assist;

            m_labelSkillAssist.text = SingletonComponent<NBLocalization>.Instance.Get(itemSkillData.visual.label_assist);
            string localizeKey = SingletonComponent<NBLocalization>.Instance.Get(itemSkillData.visual.description_assist);
            // Descriptions that contain a {0 placeholder get the weapon's assistValue formatted
            // in; others are shown as localized.
            if (localizeKey.Contains("{0"))
            {
                m_labelSkillAssistDetail.text = string.Format(localizeKey, itemSkillData.assistValue);
            }
            else
            {
                m_labelSkillAssistDetail.text = localizeKey;
            }
			
        }
        else
        {
            if (m_spriteSkillAssist)
            {
                m_spriteSkillAssist.enabled = false;
            }
            
            if (m_labelSkillAssist)
            {
                m_labelSkillAssist.enabled = false;
            }
            
            if (m_labelSkillAssistDetail)
            {
                m_labelSkillAssistDetail.text = SingletonComponent<NBLocalization>.Instance.Get("gacha_item_no_skill_label");
            }
        }
        
    }

    /// <summary>
    /// Writes the live equipment into the current preset. Each slot goes to PlayerPrefs as
    /// player.equipment.preset.&lt;index&gt;.&lt;slot&gt; holding the item's DB_ID, and also into
    /// m_preSets. The active pet id goes under .pet, empty when there is none. Skipped unless
    /// player data is loaded, the set is dirty and this is the main player; the dirty flag is
    /// cleared afterwards.
    /// </summary>
    private void SaveCurrentSet()
    {
        if (m_playerData == null || !m_currSetDirty || !m_isMainCharacter)
        {
            return;
        }
        Dictionary<string, IEquipable> savedSet = m_preSets[m_currSetIndex];
        foreach (KeyValuePair<string, InventoryCell> kvp in m_equipCells)
        {
            string slotType = kvp.Key;
            InventoryCell cell = kvp.Value;

            PlayerPrefs.SetString("player.equipment.preset." + m_currSetIndex + "." + slotType, cell.data.DB_ID);
            savedSet[slotType] = cell.data as IEquipable;
        }
        PetDetails pd = m_playerData.GetActivePetDetails();
        string petSaveID = string.Empty;
        if (pd != null)
        {
            petSaveID = pd.m_petId;
        }
        PlayerPrefs.SetString("player.equipment.preset." + m_currSetIndex + ".pet", petSaveID);
        savedSet["pet"] = pd;
        m_currSetDirty = false;
    }

    private void ClearSets()
    {
        if (m_preSets == null)
        {
            return;
        }

        foreach (Dictionary<string, IEquipable> dict in m_preSets)
        {
            dict.Clear();
        }
        m_preSets.Clear();
    }

    /// <summary>
    /// Rebuilds all m_maxSet presets from PlayerPrefs. Each preset gets one entry per slot in
    /// m_cellOrder plus "pet". A slot with no saved id holds null, and the pet entry is looked up
    /// through GetPetDetails with the saved id. Returns without touching the presets when there is
    /// no InventoryManager.
    /// </summary>
    private void LoadSets()
    {
        InventoryManager im = SingletonComponent<InventoryManager>.Instance;
        if (null == im)
        {
            return;
        }

        if (m_preSets == null)
        {
            m_preSets = new List<Dictionary<string, IEquipable>>();
        }
        if (m_preSets != null)
        {
            ClearSets();
            for (int i = 0; i < m_maxSet; i++)
            {
                Dictionary<string, IEquipable> set = new Dictionary<string, IEquipable>();
                m_preSets.Add(set);
                foreach (string id in m_cellOrder)
                {
                    string savedID = PlayerPrefs.GetString("player.equipment.preset." + i + "." + id, string.Empty);
                    if (!set.ContainsKey(id))
                    {
                        ItemDetails itemDetails = null;
                        if(string.Empty != savedID)
                        {
                            itemDetails = im.GetByDBID(savedID);
                        }
                        set.Add(id, itemDetails);
                    }
                }
                // This gets the 'preset pet'
                string savedPetID = PlayerPrefs.GetString("player.equipment.preset." + i + ".pet", string.Empty);
                if (!set.ContainsKey("pet"))
                {
                    PetDetails details = m_playerData.GetPetDetails(savedPetID);
                    set.Add("pet", details);
                }
            }
        }
    }

    /// <summary>
    /// Shows the preset number one-based: index 0 displays as the equipment_set_label text followed
    /// by 1.
    /// </summary>
    private void SetCurrentSetLabel(int p_index)
    {
        if (null != m_currentSetLabel)
        {
            NBLocalization loc = SingletonComponent<NBLocalization>.Instance;
            string text = "{0}";
            if (null != loc)
            {
                text = loc.Get("equipment_set_label") + " " + text;
            }
            string result = string.Format(text, p_index + 1);
            m_currentSetLabel.text = result;
        }
    }

    /// <summary>
    /// While the tutorial manager is enabled, this only shows a warning popup. Otherwise it saves
    /// the current preset, moves the index with wraparound, and equips whatever the new preset
    /// holds.
    /// </summary>
    private void ToggleSet(bool p_next = true)
    {
        // Prevent cheating during tutorial
        TutorialManager tutManager = SingletonComponent<TutorialManager>.Instance;
        if (null != tutManager && tutManager.enabled == true)
        {
            UIPopupController.Instance.ShowOKPopupMSG("common_info", "tutorial_characterstats_change_set_warning");
            return;
        }

        SaveCurrentSet();
        if (p_next)
        {
            // With m_maxSet 5, next from 4 gives (4 + 1) % 5 = 0, and previous from 0 gives (0 - 1
            // + 5) % 5 = 4. Adding m_maxSet keeps the remainder non-negative.
            m_currSetIndex = (m_currSetIndex + 1) % m_maxSet;
        }
        else
        {
            m_currSetIndex = (m_currSetIndex - 1 + m_maxSet) % m_maxSet;
        }

        Dbg.Log("Current set = " + m_currSetIndex, Dbg.NBLogType.CHARACTER_INFO_PANEL);
        SetCurrentSetLabel(m_currSetIndex);
        if (m_currSetIndex >= 0 && m_currSetIndex < m_preSets.Count)
        {
            bool needRefresh = false;
            Dictionary<string, IEquipable> set = m_preSets[m_currSetIndex];
            foreach (KeyValuePair<string, IEquipable> kvp in set)
            {
                Equipment.Part partType = Equipment.FromString(kvp.Key);
                IEquipable item = kvp.Value;

                bool isPet = (kvp.Key == "pet");

                // An entry needs no change in two cases: it is null and the slot already holds its
                // base item (or, for the pet, no pet is active), or its item is already equipped.
                if (item == null)
                {
                    if ((!isPet && m_playerData.IsEquippingBase(partType))
                        || (isPet && m_playerData.GetActivePetDetails() == null))
                    {
                        continue;
                    }
                }
                else if (item.IsEquipped(m_playerData))
                {
                    continue;
                }

                // A null slot entry unequips that part back to base. A null pet entry equips the
                // player's first pet when there is one and marks the set dirty, since the preset
                // holds no pet.
                if (item == null)
                {
                    if (!isPet)
                    {
                        InventoryManager im = SingletonComponent<InventoryManager>.Instance;
                        if (null != im)
                        {
                            im.UnequipItemFromPlayer(partType);
                        }
                        needRefresh = true;
                    }
                    else
                    {
                        PetDetails firstPet = m_playerData.GetFirstPetDetails();
                        if (firstPet != null)
                        {
                            m_playerData.Equip(firstPet);
                            RegeneratePet();
                            ShowPet(true);
                            m_currSetDirty = true;
                        }
                        else
                        {
                            ShowPet(false);
                        }
                    }
                }
                else
                {
                    // Equipment changes need the character model rebuilt, while a pet change only
                    // rebuilds the pet model.
                    item.Equip(m_playerData);
                    if (!isPet)
                    {
                        needRefresh = true;
                    }
                    else
                    {
                        RegeneratePet();
                        ShowPet(true);
                    }
                }

            }
            // Cells and stats refresh on every switch; the model rebuild runs only when a non-pet
            // slot changed.
            UpdateEquipCells(false);
            if (needRefresh)
            {
                RegenerateCharacter();            	
            }
        }
    }

    private void ShowLoading(bool p_show)
    {
        if (null != m_loadingSprite)
        {
            m_loadingSprite.gameObject.SetActiveRecursively(p_show);
        }
    }
	
    /// <summary>
    /// The set arrows and pet button are matched first. Any other sender is treated as an equipment
    /// cell, and its UIButtonMessage id, set in CreateOrUpdateEquipCells, picks the slot. Unknown
    /// ids fall back to Weapon.
    /// </summary>
    private void OnButtonClick(GameObject p_sender)
    {
        if (null == p_sender || null == eventTarget) return;
        if (null != m_leftSetButton && m_leftSetButton.gameObject == p_sender)
        {
            ToggleSet(false);
            return;
        }
        if (null != m_rightSetButton && m_rightSetButton.gameObject == p_sender)
        {
            ToggleSet();
            return;
        }
        if (null != m_petButton && m_petButton.gameObject == p_sender)
        {
            SwitchPet();
            return;
        }

        UIButtonMessage uiButton = p_sender.GetComponent<UIButtonMessage>();
        EquipmentCellEvent evt;
        evt = new EquipmentCellEvent();
        switch (uiButton.id)
        {
            case 0:
                evt.partType = Equipment.Part.Weapon;
                break;
            case 1:
                evt.partType = Equipment.Part.Helm;
                break;
            case 2:
                evt.partType = Equipment.Part.Shoulder;
                break;
            case 3:
                evt.partType = Equipment.Part.Chest;
                break;
            case 4:
                evt.partType = Equipment.Part.Pants;
                break;
            default:
                evt.partType = Equipment.Part.Weapon;
                break;
        }
        
        // Clicks for the main player go to eventTarget as an EquipmentCellEvent. For another
        // player's cells, the item stats popup is shown instead.
        if(m_isMainCharacter)
        {
            eventTarget.SendMessage("OnEquipmentCellEvent", evt, SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            InventoryCell cell = p_sender.GetComponent<InventoryCell>();
            UIPopupController.Instance.ShowItemStats(cell.data, null, true, true);
        }
        SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_notification", 0.5f);

    }


    /// <summary>
    /// Moves to the unlocked pet after the active one in the dictionary's enumeration order,
    /// wrapping to the first. With pets A, B, C and C active, the loop records A first, reaches C,
    /// finds no next key and equips A. Nothing happens with fewer than two unlocked pets, or when
    /// the active pet is not found, because nextPetId stays empty.
    /// </summary>
    private void SwitchPet()
    {
        if (m_playerData == null)
        {
            return;
        }
        SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_secondary_ui_tap", 0.5f);
        
        if(m_playerData.details == null || m_playerData.details.unlockedPets == null)
        {
            return;
        }
        
        IDictionary unlockedPets = m_playerData.details.unlockedPets;
        if (unlockedPets.Count <= 1)
        {
            return;
        }
        IDictionaryEnumerator ide = unlockedPets.GetEnumerator();
        
        string firstPetId = string.Empty;
        string nextPetId = string.Empty;
        string activePetId = m_playerData.details.activePet;

        while (ide.MoveNext())
        {
            string petId = ide.Key as string; 
            
            if (petId != null && string.IsNullOrEmpty(firstPetId))
            {
                firstPetId = petId;
            }
            if (petId == activePetId)
            {
                nextPetId = firstPetId;
                
                if (ide.MoveNext())
                {
                    petId = ide.Key as string;
                    nextPetId = petId;
                }
                
                break;
            }
        }
        
        if (!string.IsNullOrEmpty(nextPetId))
        {
            PetDetails petDetails = m_playerData.GetPetDetails(nextPetId);
            m_playerData.Equip(petDetails);
            SetPetButton(petDetails);
            RegeneratePet();
            m_currSetDirty = true;
        }
    }

    /// <summary>
    /// Fills a missing icon path or frame name from PetSetup before handing the details to the
    /// button. A null pet leaves the button as it was.
    /// </summary>
    private void SetPetButton(PetDetails p_pet)
    {
        if (null != m_petButton && p_pet != null)
        {
            if(p_pet.PetIconPath == null || p_pet.PetFrameName == null)
            {
                PetSetup pSetup = Singleton<PetSetup>.Instance;
                if(null != pSetup)
                {
                    pSetup.GetExtraInfo(ref p_pet);
                }
            }
            m_petButton.data = p_pet;
        }
    }

    /// <summary>
    /// Equip events equip the first selected item on the player data and mark the set dirty, but do
    /// not rebuild the model. The rebuild happens when a cancel event arrives while the set is
    /// dirty, and the cancel is then passed on to eventTarget. Because Init marks the set dirty, a
    /// cancel before any set switch also rebuilds.
    /// </summary>
    private void OnItemSelectEvent(ItemSelectEvent evt)
    {
        if (evt == null)
        {
            return;
        }
        
        if(!eventTarget)
        {
            eventTarget = parentScreen;
        }
		
        if (evt.eventType == ItemSelectEventType.ITEM_EQUIP)
        {
            if (evt.selectedItems != null && evt.selectedItems.Count > 0)
            {
                InventoryCell cell = evt.selectedItems[0];
                InventoryManager im = SingletonComponent<InventoryManager>.Instance;
                if (null != im && null != cell && m_playerData != null)
                {
                    ItemDetails item = cell.data;

                    m_playerData.Equip(item);

                    InventoryPanel inventoryPanel = MainMenu.Instance.inventory;
                    if(null != inventoryPanel)
                    {
                        inventoryPanel.SelectItem(item);
                        inventoryPanel.RefreshVisibleCells();
                    }
                    m_currSetDirty = true;
                }
            }
        }
		else if (evt.eventType == ItemSelectEventType.ITEM_CANCEL)
        {
            if (m_currSetDirty)
            {
                RegenerateCharacter();
            }
            eventTarget.SendMessage("OnItemSelectEvent",evt, SendMessageOptions.DontRequireReceiver);
        }
    }

    public void ResetCharacterModel()
    {
        DestroyCurrentCharacterGo();
    }

    /// <summary>
    /// Stops a running rebuild by name before starting a new one, so only one DoRegenerateCharacter
    /// runs at a time. StopCoroutine with a string only stops coroutines that were started with
    /// that string.
    /// </summary>
    public void RegenerateCharacter()
    {
        ShowLoading(true);
        StopCoroutine("DoRegenerateCharacter");
        StartCoroutine("DoRegenerateCharacter");
    }

    /// <summary>
    /// Asks StageManager to stop any generation in progress and waits one frame at a time until it
    /// reports done. It then flags the template for update and requests a new one with
    /// SetupCharacter as the callback.
    /// </summary>
    public IEnumerator DoRegenerateCharacter()
    {
        StageManager sm = SingletonComponent<StageManager>.Instance;
        if (null == sm)
        {
            yield break;
        }

        // Stop current generating character
        if (sm.IsGenerating)
        {
            sm.StopCharacterGeneration();
        }
        while (sm.IsGenerating)
        {
            yield return null;
        }

        // regenerate
        SingletonComponent<StageManager>.Instance.NeedUpdatePlayerTemp = true;
        SingletonComponent<StageManager>.Instance.CreatePlayerMainMenuTemplate(SetupCharacter, false);
    }

    /// <summary>
    /// Needs the CharacterSetting3D found by Init. Each call creates a pet model from the player
    /// data, attaches it under the pet root and replaces the m_petModel reference.
    /// </summary>
    public void RegeneratePet()
    {
        PetManager pm = SingletonComponent<PetManager>.Instance;
        if (null == m_characterSetup || null == pm || m_playerData == null)
        {
            return;
        }
        m_petModel = pm.CreateMainMenuPet(m_playerData);
        m_characterSetup.AttachObject(m_petModel, "CharacterScreenPetRoot");
    }
	
}//class
