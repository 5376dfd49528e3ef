/*
 * Drives the enemy banner shown at the start of an encounter: the name label, the level label
 * coloured by how far the monster's level is from the player's, boss backgrounds, and weak/strong
 * element icons. It also records a tap on the monster as a flag. OnMonsterClick only sets that
 * flag, so callers poll it through UserPressedOnMonster and clear it with
 * ResetUserPressedOnMonsterFlag.
 */
using UnityEngine;

public class EncounterEnemyUi : MonoBehaviour
{
	[SerializeField] UILabel m_monsterName;
	[SerializeField] UILabel m_monsterLevel;
	[SerializeField] UISprite m_smokeBackgroundImg;
	[SerializeField] UISprite m_nameContainerImg;
	[SerializeField] UISprite m_weakIcon;
	[SerializeField] UILabel m_weakText;
	[SerializeField] UISprite m_strongIcon;
	[SerializeField] UILabel m_strongText;

	private bool m_userPressedOnMonster = false;
	/// <summary>
	/// Five colours indexed by level band in SetMonsterLevel, from much stronger than the player
	/// (0) to much weaker (4); with fewer than five entries that lookup would throw.
	/// </summary>
	public Color[] m_colorCodes = new Color[5];
	
	public void Awake()
	{
		// Only a child particle system named "FX_ClickHere" is resized; its start size is scaled
		// by the global UI scale factor so it keeps pace with the scaled interface.
		ParticleSystem part = GetComponentInChildren<ParticleSystem>();
		if(part == null)
			return;
		
		if(part.name != "FX_ClickHere")
			return;
		
		
		part.startSize = 200 * GLOBAL.UI_SCALE_FACTOR;
	}
	
	public bool UserPressedOnMonster
	{
		get
		{
			return m_userPressedOnMonster;
		}
	}
	
	public void ResetUserPressedOnMonsterFlag()
	{
		m_userPressedOnMonster = false;
	}
	
	public void OnMonsterClick()
	{
		m_userPressedOnMonster = true;
	}

	public void SetMonsterName(string p_monsterName)
	{
		m_monsterName.text = p_monsterName;
	}
	
	public void SetMonsterLevel(int p_level, int p_playerLevel, bool p_isBoss)
	{
		// Bosses hide their real level behind "??" and switch to red backgrounds; the level text
		// is only rewritten when the localization singleton exists.
		if (p_isBoss) //Special case
		{
			if (null != SingletonComponent<NBLocalization>.Instance)
				m_monsterLevel.text = SingletonComponent<NBLocalization>.Instance.Get("common_level") + " " + "??";

			m_nameContainerImg.spriteName = "bossname_bg_red";
			m_smokeBackgroundImg.spriteName = "dragon_logo_red";
		}
		else
		{
			if (null != SingletonComponent<NBLocalization>.Instance)
				m_monsterLevel.text = SingletonComponent<NBLocalization>.Instance.Get("common_level") + " " + p_level;
			
			m_nameContainerImg.spriteName = "bossname_bg";
			m_smokeBackgroundImg.spriteName = "smoke_fx";
		}
		
		// A positive delta means the monster outlevels the player. The bands are 6 or more, 2 to
		// 5, -1 to 1, -5 to -2, and -6 or less; for example a monster at 12 against a player at 8
		// gives delta 4 and colour 1. The colour still uses p_level for bosses.
		int delta = p_level - p_playerLevel;
		
		if (delta >= 6)
			m_monsterLevel.color = m_colorCodes[0];
		else if (delta < 6 && delta >= 2)
			m_monsterLevel.color = m_colorCodes[1];
		else if ( delta < 2 && delta >= -1)
			m_monsterLevel.color = m_colorCodes[2];
		else if ( delta < -1 && delta >= -5)
			m_monsterLevel.color = m_colorCodes[3];
		else
			m_monsterLevel.color = m_colorCodes[4];
	}
	
	public void SetMonsterElement(Element.Type p_elementType)
	{
		
	
		// All four icon widgets must be assigned; otherwise nothing changes and an error is
		// logged.
		if( m_weakIcon != null 
		   && m_strongIcon != null
		   && m_weakText != null
		   && m_strongText != null)
		{
			string[] textureStr = new string[] {"fire_icon", "nature_icon", "lightning_icon",
				"water_icon", "metal_icon"};
			
			Element.Type weakType = Element.GetWeakElement(p_elementType);
			Element.Type strongType = Element.GetStrongElement(p_elementType);
			
			// The strong icon and text stay hidden when there is no strong element or the monster
			// is Lightning or Metal.
			if(strongType != Element.Type.None && p_elementType != Element.Type.Lightning
			   						  && p_elementType != Element.Type.Metal )
			{
				m_strongText.enabled = true;
				m_strongIcon.enabled = true;
				m_strongIcon.spriteName = textureStr[(int)weakType];
			}
			else
			{
				m_strongText.enabled = false;
				m_strongIcon.enabled = false;
			}
			if(weakType != Element.Type.None)
			{
				m_weakText.enabled = true;
				m_weakIcon.enabled = true;
				m_weakIcon.spriteName = textureStr[(int)strongType];
			}
		}
		else
		{
			Dbg.LogError("m_weakIcon or m_strongIcon is null, do not show the weak and strong icon", Dbg.NBLogType.COMMON_ERROR);
		}
		
	}
}
