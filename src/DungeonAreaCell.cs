/*
 * Grid cell that renders one city from DungeonManager.CityStruct: its name, element icon, boss
 * icon, a colour-tinted suggested level, a New badge and a lock overlay. Assigning data fills all
 * of these. SetReqLevel then stores the required level and applies the lock, which greys the boss
 * icon and hides the New badge. The hidden property toggles the child widgets, and a click
 * forwards the cell to eventTarget by SendMessage.
 */
using UnityEngine;
using System;

public class DungeonAreaCell : NBUIGridCell<DungeonManager.CityStruct>
{
    #region MEMBERS
    public UILabel labelAreaName;
    public UISprite spriteTextNew;
    public UILabel m_suggestedLevel;
    public UISprite m_cityElementIcon;
    [SerializeField]
    private UIAtlas[] bossAtlases;
    [SerializeField]
    private UISprite spriteBossIconBg;
	[SerializeField]
	private UISprite spriteLocked;
    private DungeonManager m_dm;
    private UIWidget[] m_children;
    private bool m_hidden = false;
    public Component eventTarget;
    /// <summary>
    /// With the default of 1, the cell counts as unlocked for any player of level 1 or higher until
    /// SetReqLevel changes it.
    /// </summary>
    private int m_requiredLevel = 1;
    #endregion

    #region EVENT HANDLER
    #endregion

    #region GETTERS & SETTERS
    public override DungeonManager.CityStruct data
    {
        set 
        {
            m_data = value;
            // Clears the name and the New badge before the new values are filled in.
            Reset();
            // The last entry of dungeonBosses drives the suggested level, so the list must not be
            // empty.
            string lastBoss = m_data.city.dungeonBosses[m_data.city.dungeonBosses.Count - 1];
            Dbg.LogEx("Last boss for hunt {0} is {1}", Dbg.NBLogType.COMMON_LOG, new string[] { m_data.city.id, lastBoss });
            int lastBossLevel = SuggestedLevel(lastBoss);
            PlayerData playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
            // The tint comes from boss level minus player level, while the printed number is
            // SuggestedLevel; for boss "x_12" and player level 8 the difference 4 picks the second
            // band and the label shows 10 inside that NGUI color tag, closed by [-].
            string colorCode = GetColorCodeBasedOnLevelDiff(GetBossLevel(lastBoss) - playerData.Level);
            m_suggestedLevel.text = string.Format(SingletonComponent<NBLocalization>.Instance.Get("hunt_recommended_lvl"), colorCode + lastBossLevel + "[-]");
            m_cityElementIcon.spriteName = GetElementIconName(m_data.city.element);
            labelAreaName.text = SingletonComponent<NBLocalization>.Instance.Get(m_data.city.cityName);
            SingletonComponent<DungeonManager>.Instance.UpdateCityStatus(m_data);
            string iconName = m_data.city.iconSpriteName;
            // The first atlas that contains the icon wins; if none does, the sprite keeps its
            // previous atlas and name.
            foreach (UIAtlas atlas in bossAtlases) {
                if (atlas.Contains(iconName)) {
                    spriteBossIconBg.atlas = atlas;
                    spriteBossIconBg.spriteName = iconName;
                    break;
                }
            }
            // The badge shows only when the city is neither cleared nor visited; SetLock may later
            // hide it.
            spriteTextNew.enabled = (!m_data.cleared && !m_data.visited);
            int topAct = m_dm.GetLatestActOfCity(m_data.city);
            if (topAct == 0)
            {
                // A latest act of 0 falls back to (int)ActType.I + 1, which is 1.
                topAct = (int)ActType.I + 1;
            }
        }
    }

    new public bool hidden {
        get { return m_hidden; }
        set {
            m_hidden = value;

            // Cached on the first set, so widgets added after that are not toggled.
            if (m_children == null) {
                m_children = GetComponentsInChildren<UIWidget>();
            }

            foreach (UIWidget child in m_children) {
                // Special case for "New" Text.
                if (!m_hidden && child == spriteTextNew) {
                    continue;
                }

                child.enabled = !m_hidden;
            }
        }
    }
    #endregion

    #region PUBLIC METHODS

    public bool CheckIfLocked()
    {
        PlayerDataManager playerDataManager = SingletonComponent<PlayerDataManager>.Instance;
        PlayerData playerData = playerDataManager.GetPlayerData();
        int level = playerData.Level;
        
        return m_requiredLevel > level;
    }

    public void SetReqLevel(int level)
    {
        m_requiredLevel = level;
        SetLock();
    }
    
    public bool SetLock()
    {
        // Reads m_data, so data should be assigned before SetReqLevel or SetLock is called.
        bool isLocked = CheckIfLocked();
        spriteBossIconBg.color = isLocked ? Color.gray : Color.white;
        spriteLocked.gameObject.SetActiveRecursively( isLocked );
        spriteLocked.enabled = isLocked;
        // A locked cell never shows the New badge.
        spriteTextNew.enabled = isLocked ? false : (!m_data.cleared && !m_data.visited);
        return isLocked;
    }

    #endregion

    #region PRIVATE METHODS

    void Reset()
    {
        labelAreaName.text = "Unknown";
        spriteTextNew.enabled = false;
    }

    protected override void Awake()
    {
		base.Awake ();
        m_dm = SingletonComponent<DungeonManager>.Instance;
        Dbg.Assert(m_dm, "Missing Dungeon Manager Instance");
        Dbg.Assert(spriteBossIconBg, "Missing Boss Icon");
		Dbg.Assert(spriteLocked, "Missing Sprite Locked");
        Dbg.Assert(spriteTextNew, "Missing sprite text new");
    }
    
    protected override void Start()
    {
        base.Start();
    }    

    void OnClick()
    {
        if (eventTarget)
        {
            // Sends the cell itself; the tap sound plays only when a target is set.
            eventTarget.SendMessage("OnDungeonAreaCellEvent", this, SendMessageOptions.DontRequireReceiver);

            SingletonComponent<SoundManager>.Instance.PlayPlaylist ("list_ui_secondary_ui_tap", 0.5f);
        }
    }

    private int GetBossLevel(string p_bossId)
    {
        // For "boss_fire_12" the last '_' segment "12" gives 12; when that segment does not parse,
        // the method returns 0.
        string[] s = p_bossId.Split('_');
        int bossLevel = 999;        
        if(NBGeneric.TryParse(s[s.Length-1], out bossLevel))
        {
            return bossLevel;
        }
        return 0;
    }
    private int SuggestedLevel(string p_bossId)
    {
        // Two below the boss level, clamped at 0: 12 gives 10 and 1 gives 0.
        int suggestedLevel = GetBossLevel(p_bossId) - 2;
        if (suggestedLevel < 0)
            return 0;
        return suggestedLevel;
    }
    /// <summary>
    /// Bands of the difference: 6 or more, 2 to 5, -1 to 1, -5 to -2, and below -5; the initial
    /// value equals the first band's code.
    /// </summary>
    private string GetColorCodeBasedOnLevelDiff(int p_levelDiff)
    {
        string colorCode = "[FF0000]";
        if (p_levelDiff >= 6)
        {
            colorCode = "[FF0000]";
        }
        else if (p_levelDiff < 6 && p_levelDiff >= 2)
        {
            colorCode = "[FF6800]";
        }
        else if (p_levelDiff < 2 && p_levelDiff >= -1)
        {
            colorCode = "[00BE00]";
        }
        else if (p_levelDiff < -1 && p_levelDiff >= -5)
        {
            colorCode = "[76FF76]";
        }
        else
        {
            colorCode = "[808080]";
        }

        return colorCode;
    }
    private string GetElementIconName(Element.Type p_element)
    {
        // Element types not listed below fall back to fire_icon.
        string elementIcon = "fire_icon";
        switch (p_element)
        {
            case Element.Type.Earth:
                elementIcon = "nature_icon";
                break;
            case Element.Type.Fire:
                elementIcon = "fire_icon";
                break;
            case Element.Type.Lightning:
                elementIcon = "lightning_icon";
                break;
            case Element.Type.Metal:
                elementIcon = "metal_icon";
                break;
            case Element.Type.Water:
                elementIcon = "water_icon";
                break;
            default:
                break;
        }
        return elementIcon;
    }
    #endregion

    #region COROUTINES
    #endregion

    #region DEPRECATED

    public enum ActType
    {
        I, II, III, IV, V,
        MAX,
    }

    #endregion
}
