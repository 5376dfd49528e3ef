using UnityEngine;

/// <summary>
/// Shows one reward item of the dungeon-complete screen through its ItemInfo, over the rewards.
/// </summary>
public class RewardItemInfoPanel : MonoBehaviour
{
	public ItemInfo m_itemInfo;

	public void ShowItemInfo(ItemDetails p_itemData)
	{
		gameObject.SetActiveRecursively(true);
		m_itemInfo.ShowItem(p_itemData);
	}

	public void Hide()
	{
		gameObject.SetActiveRecursively(false);
	}
}
