/*
 * The landing panel of the armor collections screen, with buttons for normal and special sets. On
 * enable it asks the inventory manager for new-item counts and shows or hides each button's badge.
 * A click pushes the matching list state on the parent screen.
 */
using UnityEngine;

//
// Script for ArmorCollectionsScreen
//
public class ArmorCollectionsHomePanel : NBUIMenuPanel
{
	public UIButton m_normalButton;
	public UIButton m_specialButton;
	
	private void OnEnable()
	{
		Init();
	}

	private void Init()
	{
		UpdateBadges();
	}

	private void UpdateBadges()
	{
		int normalCount = 0;
		int specialCount = 0;

		InventoryManager invMgr = SingletonComponent<InventoryManager>.Instance;
		if (null != invMgr)
		{
			// false counts normal sets and true counts special ones, matching the button each
			// badge belongs to.
			normalCount = invMgr.GetNewCollectionItemsCount(false);
			specialCount = invMgr.GetNewCollectionItemsCount(true);
		}

		SetBadgeCount(m_normalButton, normalCount);
		SetBadgeCount(m_specialButton, specialCount);
	}

	private void SetBadgeCount(UIButton p_button, int p_count)
	{
		if (null != p_button)
		{
			UIBadge[] badges = p_button.GetComponentsInChildren<UIBadge>(true);
			// Inactive badges are included in the search, and only the first one found is used.
			UIBadge badge = badges.Length > 0 ? badges[0] : null;
			if (null != badge)
			{
				if (p_count > 0)
				{
					badge.SetNumber(p_count);
					badge.gameObject.SetActiveRecursively(true);
				}
				else
				{
					badge.gameObject.SetActiveRecursively(false);
				}
			}
		}
	}

	private void OnButtonClick(GameObject p_sender)
	{
		if (null == p_sender)
		{
			return;
		}
		if (null != m_normalButton && p_sender == m_normalButton.gameObject)
		{
			PushState(ArmorCollectionsScreen.ScreenState.ARMOR_LIST_NORMAL);
		}
		else if (null != m_specialButton && p_sender == m_specialButton.gameObject)
		{
			PushState(ArmorCollectionsScreen.ScreenState.ARMOR_LIST_SPECIAL);
		}
		
		// The sound plays for any non-null sender, even one that matches neither button.
		SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_ok", 0.5f);
	}

	private void PushState(ArmorCollectionsScreen.ScreenState p_state)
	{
		if (null == parentScreen)
		{
			return;
		}
		// The state value doubles as the panel index on the parent screen.
		ArmorCollectionsScreen collectionsScreen = (ArmorCollectionsScreen)parentScreen;
		collectionsScreen.PushState(p_state);
	}
}
