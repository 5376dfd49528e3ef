/*
 * Shows an armour set's name and pieces. SetSetInfo orders the piece ids by equipment part, then
 * fills each cell with the item details built from the id at its index. Show only activates the
 * panel.
 */
using UnityEngine;

/// <summary>
/// Shows an armour set: its name and one cell per piece, indexed by Equipment.Part.
/// </summary>
public class SetInfoPanel : MonoBehaviour
{
	public UILabel m_setName;
	public InventoryCell[] m_itemCells;

	public void Show()
	{
		gameObject.SetActiveRecursively(true);
	}

	public void SetSetInfo(SetInformation p_setInfo)
	{
		m_setName.text = p_setInfo.SetName;

		string[] itemIds = new string[(int)Equipment.Part.Max];
		itemIds[(int)Equipment.Part.Helm] = p_setInfo.HelmItemId;
		itemIds[(int)Equipment.Part.Shoulder] = p_setInfo.ShoulderItemId;
		itemIds[(int)Equipment.Part.Chest] = p_setInfo.ChestItemId;
		itemIds[(int)Equipment.Part.Pants] = p_setInfo.LeggingItemId;
		itemIds[(int)Equipment.Part.Weapon] = p_setInfo.WeaponItemId;

		ItemManager itemManager = SingletonComponent<ItemManager>.Instance;
		// Cells beyond the number of parts keep their old data, and parts beyond the number of
		// cells are not shown.
		for (int i = 0; i < m_itemCells.Length && i < itemIds.Length; i++)
		{
			m_itemCells[i].data = itemManager.CreateItemDetails(itemIds[i]);
		}
	}
}
