/*
 * Displays one dungeon entry in a grid. Assigning data resets the labels, then fills the icon,
 * stamina, localized name, "new" marker and medal sprite, and applies the lock state. The lock
 * state compares the dungeon's required level with the player's level and swaps between the locked
 * and unlocked child groups. The hidden property enables or disables the cached child widgets, and
 * a click forwards the cell to m_eventTarget by message.
 */
using UnityEngine;

public class DungeonCell : NBUIGridCell<DungeonManager.DungeonStruct>
{
	[SerializeField]
	private GameObject m_LockedGroup;
	[SerializeField]
	private GameObject m_UnlockedGroup;

	public UILabel m_labelDungeonName;
	public UISprite m_spriteTextNew;
	public UILabel m_labelStamina;
	public UIAtlas[] m_elementAtlases;
	public UIFilledSprite m_spriteElement;
	public UISprite m_spriteRank;
	[SerializeField]
	private UILabel m_requiredLevelLabel;
	[SerializeField]
	private UISprite m_scrollBG;
	public Component m_eventTarget;
	public bool m_IsLastInCity;

	private bool m_hidden;
	
	/// <summary>
	/// Collected on the first hidden assignment and then reused, so widgets added later are not
	/// toggled.
	/// </summary>
	private UIWidget[] m_children;
	
	private int m_requiredLevel;
	
	public bool hidden
	{
		get
		{
			return m_hidden;
		}
		set
		{
			m_hidden = value;
			if (m_children == null)
			{
				m_children = GetComponentsInChildren<UIWidget>();
			}
			foreach (var temp in m_children)
			{
				temp.enabled = !m_hidden;
			}
		}
	}
	
	public override DungeonManager.DungeonStruct data
	{
		set 
		{
			m_data = value;
			// Clears text and rank left over from previously assigned data before filling new
			// values.
			Reset ();
			
			if(!string.IsNullOrEmpty(m_data.dungeon.iconSpriteName))
			{
				SetElementIcon(m_data.dungeon.iconSpriteName);
			}
			
			m_labelStamina.text = data.dungeon.stamina + string.Empty;
			m_labelDungeonName.text = SingletonComponent<NBLocalization>.Instance.Get(m_data.dungeon.name);
			// The marker shows only when the dungeon is neither cleared nor visited; SetLock then
			// switches its object by the visited flag alone.
			m_spriteTextNew.enabled = (!m_data.cleared && !m_data.visited);
			
			if(m_data.medal > 0)
			{
				// m_rankSpriteName has five entries, indexed by medal: 2 is bronze, 3 silver, 4
				// gold, and 1 the plain medal.
				m_spriteRank.spriteName = m_rankSpriteName[(int)m_data.medal];
				m_spriteRank.enabled = true;
			}
			
			m_requiredLevel = m_data.dungeon.requiredLvl;
			
			SetLock();
		}
	}
	
	/// <summary>
	/// The first atlas that contains the sprite is used; if none does, the icon keeps its previous
	/// atlas and sprite.
	/// </summary>
	public void SetElementIcon(string p_spriteName)
	{
		// the right atlas has the sprite, this will be the atlas used
		foreach (var temp in m_elementAtlases)
		{
			if (temp.Contains(p_spriteName))
			{
				m_spriteElement.atlas = temp;
				m_spriteElement.spriteName = p_spriteName;
				return;
			}
		}
	}
	
	/// <summary>
	/// Pixel-perfect sizing comes first so the fill applies to the sprite's native size, e.g. 0.5
	/// shows half the icon.
	/// </summary>
	public void SetElementIconCutRatio(float p_cutRatio)
	{
		m_spriteElement.MakePixelPerfect();
		
		m_spriteElement.fillAmount = p_cutRatio;
	}
	
	void Reset ()
	{
		m_labelDungeonName.text = "Unknown";
		m_spriteTextNew.enabled = false;
		m_spriteRank.enabled= false;
	}
	
	private string[] m_rankSpriteName = new string[]
	{
		"Icon_medal",
		"Icon_medal",
		"Icon_medal_bronze",
		"Icon_medal_silver",
		"Icon_medal_gold"
	};
	
	protected override void Awake ()
	{
		base.Awake();
		
		Dbg.Assert(m_labelDungeonName, "Missing reference.");
		Dbg.Assert(m_spriteTextNew, "Missing reference.");
		Dbg.Assert(m_labelStamina, "Missing reference.");
		Dbg.Assert(m_spriteElement, "Missing reference.");
		Dbg.Assert(m_spriteRank, "Missing reference.");
		Dbg.Assert(m_LockedGroup, "Missing reference.");
		Dbg.Assert(m_UnlockedGroup, "Missing reference.");
		Dbg.Assert(m_scrollBG, "Missing reference.");
	}

	
	public bool CheckIfLocked()
	{
		// Check if player has the required level
		PlayerDataManager playerManager = SingletonComponent<PlayerDataManager>.Instance;
		PlayerData playerData = playerManager.GetPlayerData();
		int playerLevel = playerData.Level;
		// Locked only when the requirement is strictly above the player level; required 10 with
		// player 10 is unlocked.
		return (m_requiredLevel > playerLevel);
	}
	
	public bool SetLock()
	{
		// Check if player has the required level
		bool locked = CheckIfLocked();
		
		if (locked)
		{
			m_LockedGroup.SetActiveRecursively(true);
			m_UnlockedGroup.SetActiveRecursively(false);
			m_scrollBG.color = Color.gray;
			
			if (SingletonComponent<NBLocalization>.Instance != null)
			{
				string lockedLabel = SingletonComponent<NBLocalization>.Instance.Get("required_lvl");
				
				// The localized text is a format string receiving the required level as its first
				// argument.
				string label = string.Format(lockedLabel,m_requiredLevel.ToString());
				m_requiredLevelLabel.text = label;
			}
			
			// Player doesn't have the required level
			locked = true;
		}
		else
		{
			m_LockedGroup.SetActiveRecursively(false);
			m_UnlockedGroup.SetActiveRecursively(true);
			
			// The marker object is deactivated first, then reactivated only for unvisited
			// dungeons.
			m_spriteTextNew.gameObject.SetActiveRecursively(false);
			if(!m_data.visited)
			{
				m_spriteTextNew.gameObject.SetActiveRecursively(true);
			}
			
			if(m_data.medal == 0)
				m_spriteRank.gameObject.SetActiveRecursively(false);
			
			// Player has the required level
			locked = false;
		}		
		return locked;
	}

	protected override void Start ()
	{
		base.Start();
	}
	
	private void OnClick ()
	{
		if (m_eventTarget)
		{
			// The tap sound plays only when there is a target to notify.
			m_eventTarget.SendMessage("OnDungeonCellEvent", this, SendMessageOptions.DontRequireReceiver);
			SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_secondary_ui_tap", 0.5f);
		}
	}
}
