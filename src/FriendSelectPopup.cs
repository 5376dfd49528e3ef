/*
 * Fills a friend-selection popup from one player's data: the weapon's name and item cell, the
 * friend's name, and the weapon's assist skill sprite, name and description. SetData gets the
 * localization singleton and the player's weapon equipment first. It then shows either the skill
 * widgets or the no-skill label, depending on whether the weapon has a usable assist skill.
 * SetFriendPicture puts a texture on the picture widget by building a new material around an unlit
 * transparent shader. Start and Update do nothing.
 */
using UnityEngine;

public class FriendSelectPopup : MonoBehaviour 
{		
	#region SerializeField
	[SerializeField]
	private InventoryCell	m_weaponCell;
	[SerializeField]
	private UILabel			m_weaponName;
	[SerializeField]
	private UISprite		m_weaponSkillSprite;
	[SerializeField]
	private UILabel			m_weaponSkillName;
	[SerializeField]
	private UILabel			m_weaponSkillDesc;
	[SerializeField]
	private UILabel			m_popupDescription;
	[SerializeField]
	private UITexture		m_friendPic;
	[SerializeField]
	private UILabel			m_friendName;
	[SerializeField]
	private UILabel			m_noSkillLabel;
	#endregion
	
	#region Monobehaviour functions
	private void Start () 
	{		
	}
	
	private void Update () 
	{		
	}
	#endregion
	
	/// <summary>
	/// Returns before touching any label when localization is missing or the weapon has no item
	/// details, so the widgets keep whatever they showed before.
	/// </summary>
	public void SetData( PlayerData p_playerData )
	{
		NBLocalization localization = SingletonComponent<NBLocalization>.Instance;
		if( localization == null )
		{
			return;
		}
		
		Equipment.Data weaponData = p_playerData.GetEquipmentData( Equipment.Part.Weapon );
		if( weaponData == null || weaponData.itemDetails == null )
		{
			return;
		}
		if( m_weaponName != null )
		{
			m_weaponName.text = localization.Get( weaponData.itemDetails.Name );
		}
		if( m_weaponCell != null )
		{
			m_weaponCell.data = weaponData.itemDetails;
		}	
		
		if( m_friendName != null )
		{
			m_friendName.text = p_playerData.Name;
		}
		
		// All three checks must pass for the skill branch: a skill object, an assist action other
		// than None, and a visual skill other than WEAPON_NONE. If any fails, the skill labels are
		// hidden and the no-skill label is shown.
		if( weaponData.itemDetails.skill != null && weaponData.itemDetails.skill.assistAction != SkillEnum.AssistSkill.None && 
			weaponData.itemDetails.skill.visual.skill != ItemEnum.Skill.WEAPON_NONE )
		{
			SkillVisual skillVisual = weaponData.itemDetails.skill.visual;
			
			if( m_weaponSkillSprite != null )
			{
				m_weaponSkillSprite.spriteName = skillVisual.sprite_assist;
			}
			
			if( m_weaponSkillName != null )
			{
				m_weaponSkillName.text = localization.Get( skillVisual.label_assist );
				m_weaponSkillName.enabled = true;
			}
			
			if( m_weaponSkillDesc != null )
			{
				m_weaponSkillDesc.enabled = true;
				string desc = SingletonComponent<NBLocalization>.Instance.Get( skillVisual.description_assist );
				// The description is formatted only when the localized text holds a placeholder.
				// The assist value is wrapped in green color tags, so "Heals {0}%" with a value of
				// 15 puts the tagged 15 where the placeholder stood.
				if( desc.Contains("{0") )
				{
					m_weaponSkillDesc.text = string.Format( desc, NBColorTags.TAG_GREEN + weaponData.itemDetails.skill.assistValue + NBColorTags.TAG_END );
				}
			}		
			
			if( m_noSkillLabel != null )
			{
				m_noSkillLabel.enabled = false;
			}
		}
		else
		{
			// Only the labels are toggled in this branch; the skill sprite keeps its previous
			// sprite name.
			if( m_weaponSkillName != null )
			{
				m_weaponSkillName.enabled = false;
			}
			
			if( m_weaponSkillDesc != null )
			{
				m_weaponSkillDesc.enabled = false;
			}
			
			if( m_noSkillLabel != null )
			{
				m_noSkillLabel.enabled = true;
			}
		}
	}
	
	private void SetFriendPicture( Texture p_tex )
	{
		if( m_friendPic == null )
		{
			return;
		}
		
		// If the shader is not found the picture is left unchanged; otherwise every call that gets
		// this far creates a new material.
		Shader shader = Shader.Find("Unlit/Transparent Colored");
		if( shader == null )
		{
			return;
		}
		
		Material mat = new Material( shader );
		if( mat == null )
		{
			return;
		}
	
		mat.mainTexture = p_tex;
		m_friendPic.material = mat;
	}	
}
