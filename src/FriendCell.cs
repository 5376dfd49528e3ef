/*
 * Fills one grid cell from a PlayerData when data is set. The cell shows name, level, weapon skill
 * icon and label, weapon level, tier stars, the friend or stranger key, and a Facebook avatar when
 * one can be fetched. Setting cellType chooses which action buttons are visible. OnButtonClick
 * maps the clicked object and the cell type to an event type in m_eventType. SendEvent then reads
 * that value and sends it to eventTarget as an OnFriendCellEvent message.
 */
using System;
using UnityEngine;

public class FriendCell : NBUIGridCell<PlayerData>
{
	public UISprite spritePlayerAvatar;
	public UITexture texturePlayerAvatar;
	public UILabel labelPlayerName;
	public UILabel labelPlayerLvl;
	public UILabel labelWeaponLvl;
	public UILabel labelStranger;

	public UILabel labelSkillName; // assit skill's label

	public GameObject m_buttonShowDetails;
	public GameObject m_buttonRemove;
	public GameObject m_acceptRequest;
	public GameObject m_ignoreRequest;
	public GameObject m_friendInfoObj;
	public GameObject m_fbInviteObj;
	public GameObject m_singlePlayObj;
	public UISprite skillSprite;
	/// <summary>
	/// Template sprites indexed by the weapon's assist action value. Only their spriteName is
	/// copied onto skillSprite.
	/// </summary>
	public UISprite[] skillSprites = new UISprite[5];

	public Component eventTarget;

	public enum CellType {FRIEND_LIST,FRIEND_REQUEST, FRIEND_GIFT, FRIEND_SELECT,FRIEND_FB_INVITE,FRIEND_SINGLEPLAY}

	private CellType _cellType;
	public CellType cellType
	{
		get { return _cellType; }
		set
		{
			_cellType = value;
			// Button visibility changes at once on assignment. It is reapplied even when the value
			// is unchanged.
			UpdateCellType();
		}
	}

	public override PlayerData data
	{
		set
		{
			m_data = value;

			if (m_data == null)
			{
				return;
			}
			// Long names are cut: a 14-character name shows its first 10 characters followed by
			// "...".
			if (m_data.Name.Length > 10)
			{
				labelPlayerName.text = m_data.Name.Substring(0,10)+ "...";
			}
			else
			{
				labelPlayerName.text = m_data.Name;
			}

			labelPlayerLvl.text = "LVL " + m_data.Level;	

			// Slot 4 of Equipments is the item whose skill, level and tier are shown. A non-empty
			// array must therefore hold at least five entries.
			if (m_data.Equipments.Length > 0)
			{
				ItemDetails item = m_data.Equipments[4].itemDetails;
				// A full dark wolf set overrides the per-skill icon.
				if (m_data.IsEquipingFullSet( GLOBAL.DARK_WOLF_SETNAME ))
				{
					skillSprite.spriteName = GLOBAL.DARKWOLF_SKILL_ICON;
				}
				else
				{
					// An assist action value outside 0 to skillSprites.Length - 1 leaves
					// skillSprite with whatever name it already had.
					int idx = (int)item.skill.assistAction;
					if (0 <= idx && idx < skillSprites.Length)
					{
						skillSprite.spriteName = skillSprites[idx].spriteName;
					}
				}

				labelWeaponLvl.text = "LVL " +item.Level;
				// A level-0 item shows an empty weapon level.
				if (item.Level ==0)
					labelWeaponLvl.text =string.Empty;

				// Stars are drawn only when both star references are assigned.
				if (starsTemplatePosition != null && m_stars != null)
				{
					SetTier(item);
				};
			}

			Equipment.Data weaponData = m_data.GetEquipmentData(Equipment.Part.Weapon);
			// Starts from the "no skill" text. It is replaced only when the weapon part has a
			// skill whose assist action and visual skill are both non-none.
			string skillLabel = SingletonComponent<NBLocalization>.Instance.Get("gacha_item_no_skill_label");

			if (weaponData != null &&
			    weaponData.itemDetails != null &&
			    weaponData.itemDetails.skill != null &&
			    weaponData.itemDetails.skill.assistAction != SkillEnum.AssistSkill.None &&
			    weaponData.itemDetails.skill.visual.skill != ItemEnum.Skill.WEAPON_NONE)
			{
				SkillVisual sv = weaponData.itemDetails.skill.visual;
				skillLabel = SingletonComponent<NBLocalization>.Instance.Get(sv.label_assist);
			}
			if (labelSkillName != null)
			{
				labelSkillName.text = skillLabel;
			}

			// Only the localization key is switched here. If the label has no NBUILocalize, it is
			// left untouched.
			NBUILocalize nbLocalize = labelStranger.gameObject.GetComponent<NBUILocalize>();
			if (nbLocalize)
			{
				if (m_data.IsFriend)
				{
					nbLocalize.key = "friendlist_friend";
				}
				else
				{
					nbLocalize.key = "friendlist_stranger";
				}
			}

			// The texture avatar stays hidden unless SetFBPicture gets through all of its checks.
			texturePlayerAvatar.enabled = false;
			if (m_data.m_userData.fbId != null && m_data.m_userData.fbId != String.Empty)
			{
				SetFBPicture(m_data.m_userData.fbId);
			}
		}
	}

	/// <summary>
	/// Fetches the picture for the id and wraps it in a new material using the Unlit/Transparent
	/// Colored shader. It then shows the texture widget in place of the sprite. Any missing piece
	/// returns early with both widgets unchanged.
	/// </summary>
	private void SetFBPicture(string fbId)
	{
		Texture fbPicture = SingletonComponent<SocialNetworkManager>.Instance.GetFacebookPictureByIDAsTexture(fbId);
		if (fbPicture == null)
			return;

		Shader unlitShader = Shader.Find("Unlit/Transparent Colored");
		if (unlitShader == null)
			return;

		Material avaMaterial = new Material(unlitShader);
		if (avaMaterial == null)
			return;

		if (texturePlayerAvatar == null)
			return;

		spritePlayerAvatar.enabled = false;
		avaMaterial.mainTexture = fbPicture;
		texturePlayerAvatar.material = avaMaterial;
		texturePlayerAvatar.enabled = true;
	}

	public UISprite[] m_stars;

	public Transform starsTemplatePosition;

	/// <summary>
	/// Hides the stars for null, the shared null item or level 0. An essence item uses its own tier
	/// as the maximum, so every shown star is filled. Otherwise the equipment's maxTier sets how
	/// many slots appear.
	/// </summary>
	private void SetTier(ItemDetails p_item)
	{
		if (p_item == null || p_item == ItemManager.s_NULL_DATA)
		{
			SetStarsEnable(false);
			Dbg.LogWarn("TiersStars : Cannot display this item.", Dbg.NBLogType.COMMON_WARNING);
			return;
		}
		if (p_item.Level == 0)
		{
			SetStarsEnable(false);
			return;
		}
		int tier = p_item.Tier;
		int maxtier = p_item.equipment.maxTier;

		if (p_item.IsEssence) maxtier = tier;
		SetTier(p_item.Tier,maxtier);
	}

	/// <summary>
	/// The index i carries over between the three loops. With tier 2, max 4 and five stars: stars
	/// 0-1 are filled, stars 2-3 are empty and star 4 is deactivated. m_stars must hold at least
	/// p_maxTier entries.
	/// </summary>
	private void SetTier(int p_tier, int p_maxTier)
	{
		if (p_tier < 0 || p_maxTier < 0 || p_tier > p_maxTier || p_tier > TierRange.TIER_MAX || p_maxTier > TierRange.TIER_MAX)
		{
			Dbg.LogError("TIERS_STARS : Hide tier. Wrong tier number given : " + p_tier  + " " + p_maxTier, Dbg.NBLogType.COMMON_ERROR);
			SetStarsEnable(false);
			return;
		}
		// All stars are activated first, so the last loop deactivates only those past the maximum.
		SetStarsEnable(true);

		int i = 0;
		for (; i < p_tier; ++i)
		{
			m_stars[i].spriteName = "Icons/star";
		}
		for (; i < p_maxTier; ++i)
		{
			m_stars[i].spriteName = "Icons/no_star";
		}
		for (; i < m_stars.Length; ++i)
		{
			m_stars[i].gameObject.SetActiveRecursively(false);
		}
	}

	private void SetStarsEnable(bool p_enable)
	{
		foreach (UISprite star in m_stars)
		{
			star.gameObject.SetActiveRecursively(p_enable);
		}
	}

	/// <summary>
	/// MAX means "no event". SendEvent returns at once while it holds this value.
	/// </summary>
	private FriendCellEventType m_eventType = FriendCellEventType.MAX;

	private void OnButtonClick(GameObject source)
	{
		// Cleared on every click, so a previous click's type cannot be reused.
		m_eventType = FriendCellEventType.MAX;
		if (source == m_buttonShowDetails)
		{
			m_eventType = FriendCellEventType.FRIEND_INFO;
			SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_ok", 0.5f);
		}
		else if (source == m_buttonRemove)
		{
			m_eventType = FriendCellEventType.FRIEND_REMOVE;
			SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_cancel", 0.5f);
		}
		else if (source == m_acceptRequest)
		{
			m_eventType = FriendCellEventType.FRIEND_ACCEPT;
			SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_ok", 0.5f);
		}
		else if (source == m_ignoreRequest)
		{
			m_eventType = FriendCellEventType.FRIEND_REJECT;
			SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_cancel", 0.5f);
		}
		else
		{
			SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_ok", 0.5f);
			// selecting friend to send socialpoint
			m_eventType = FriendCellEventType.FRIEND_SELECT;
			// Any object other than the four buttons counts as selecting the cell. Invite cells
			// send FRIEND_INVITE, gift cells FRIEND_GIFT and all others FRIEND_SELECT.
			if (cellType == CellType.FRIEND_FB_INVITE)
			{
				m_eventType = FriendCellEventType.FRIEND_INVITE;
			}
			else
			{
				if (cellType == CellType.FRIEND_GIFT)
				{
					m_eventType = FriendCellEventType.FRIEND_GIFT;
				}
				// Every non-invite selection disables UI outside PopUpLayer. OnClosePopup
				// re-enables it when the no-details error popup is closed.
				UIPopupController.Instance.DisableUiExceptLayerMask("PopUpLayer");
			}
		}

		if (m_eventType != FriendCellEventType.MAX)
		{
			SendEvent();
		}
	}

	private void OnClosePopup()
	{
		UIPopupController.Instance.EnableUI();
	}

	private void SendEvent()
	{
		if (m_eventType == FriendCellEventType.MAX )
			return;

		// Without data, every event but FRIEND_INVITE shows an error popup instead of being sent.
		if (data == null && m_eventType != FriendCellEventType.FRIEND_INVITE)
		{
			UIPopupController.Instance.ShowOKPopupMSG("common_error", "social_prompt_nofriend_details", OnClosePopup, null);
			return;
		}

		// SendMessage calls OnFriendCellEvent on the target's game object, carrying the type and
		// this cell. DontRequireReceiver avoids an error when nothing handles it.
		if (eventTarget)
		{
			FriendCellEvent evt = new FriendCellEvent();
			evt.type = m_eventType;
			evt.cell = this;
			eventTarget.SendMessage("OnFriendCellEvent", evt, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// Each known type sets all six button objects. FRIEND_LIST and FRIEND_GIFT hide them all. Only
	/// FB invite and single play also hide m_friendInfoObj, and no case here reactivates it.
	/// </summary>
	private void UpdateCellType()
	{
		switch (cellType)
		{
			case CellType.FRIEND_SELECT:

				m_buttonShowDetails.SetActiveRecursively(true);
				m_buttonRemove.SetActiveRecursively(false);
				m_ignoreRequest.SetActiveRecursively(false);
				m_acceptRequest.SetActiveRecursively(false);
				m_fbInviteObj.SetActiveRecursively(false);
				m_singlePlayObj.SetActiveRecursively(false);
				break;

			case CellType.FRIEND_LIST:

				m_buttonShowDetails.SetActiveRecursively(false);
				m_buttonRemove.SetActiveRecursively(false);
				m_ignoreRequest.SetActiveRecursively(false);
				m_acceptRequest.SetActiveRecursively(false);
				m_fbInviteObj.SetActiveRecursively(false);
				m_singlePlayObj.SetActiveRecursively(false);
				break;

			case CellType.FRIEND_REQUEST:

				m_buttonShowDetails.SetActiveRecursively(false);
				m_buttonRemove.SetActiveRecursively(false);
				m_ignoreRequest.SetActiveRecursively(true);
				m_acceptRequest.SetActiveRecursively(true);
				m_fbInviteObj.SetActiveRecursively(false);
				m_singlePlayObj.SetActiveRecursively(false);
				break;

			case CellType.FRIEND_GIFT:

				m_buttonShowDetails.SetActiveRecursively(false);
				m_buttonRemove.SetActiveRecursively(false);
				m_ignoreRequest.SetActiveRecursively(false);
				m_acceptRequest.SetActiveRecursively(false);
				m_fbInviteObj.SetActiveRecursively(false);
				m_singlePlayObj.SetActiveRecursively(false);
				break;
			case CellType.FRIEND_FB_INVITE:

				m_buttonShowDetails.SetActiveRecursively(false);
				m_buttonRemove.SetActiveRecursively(false);
				m_ignoreRequest.SetActiveRecursively(false);
				m_acceptRequest.SetActiveRecursively(false);
				m_fbInviteObj.SetActiveRecursively(true);
				m_singlePlayObj.SetActiveRecursively(false);
				m_friendInfoObj.SetActiveRecursively(false);
				break;

			case CellType.FRIEND_SINGLEPLAY:

				m_buttonShowDetails.SetActiveRecursively(false);
				m_buttonRemove.SetActiveRecursively(false);
				m_ignoreRequest.SetActiveRecursively(false);
				m_acceptRequest.SetActiveRecursively(false);
				m_fbInviteObj.SetActiveRecursively(false);
				m_singlePlayObj.SetActiveRecursively(true);
				m_friendInfoObj.SetActiveRecursively(false);
				break;

			default:
				break;


		}
	}
}
