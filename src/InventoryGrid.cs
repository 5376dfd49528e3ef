/*
 * Reorders and filters the inventory grid's cells: each layout method builds a new ordered list
 * from m_allCells or the cached per-category lists, swaps it into m_visibleCells, then calls
 * Reposition. m_groups is built lazily by CacheGroups and rebuilt when Sort is called with p_dirty
 * true. Categories are treated as six values 0 to 5 that wrap around, and tiers 1 to 5 are cycled
 * through m_tierOnTop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class InventoryGrid : NBUIGrid2D<InventoryCell, ItemDetails>
{
	private bool m_cached;

	private Equipment.Part m_categoryOnTop = Equipment.Part.Max;

	/// <summary>
	/// ShuffleWithinCategory decrements this before use, so the value 5 makes the next shuffle put
	/// tier 4 first.
	/// </summary>
	private int m_tierOnTop = 5;

	private Dictionary<Equipment.Part, List<InventoryCell>> m_groups = new Dictionary<Equipment.Part, List<InventoryCell>>();

	public Equipment.Part currentTopCategory
	{
		get
		{
			return m_categoryOnTop;
		}
		set
		{
			m_categoryOnTop = value;
		}
	}

	private void Start()
	{
	}

	public void ShowOnlyCategory(Equipment.Part category)
	{
		if (!m_cached)
		{
			CacheGroups();
		}
		m_tierOnTop = 5;
		IEnumerable<InventoryCell> otherCells = from cell in m_allCells
			where cell.category != category
			select cell;
		foreach (InventoryCell item in otherCells)
		{
			// Only cells of other categories are deactivated; cells of the chosen category are not
			// reactivated here.
			item.gameObject.SetActiveRecursively(false);
		}
		List<InventoryCell> categoryCells = (from cell in m_allCells
			where cell.category == category && !cell.data.IsBaseItem
			orderby cell.data.EquipOrder, cell.data.NewOrder.ToString(), cell.data.Tier.ToString() descending
			select cell).ToList();
		ReplaceVisibleCells(categoryCells);
		Reposition(false);
	}

	public void ShuffleTopCategory()
	{
		bool found = false;
		int attempts = 0;
		do
		{
			// Wraps from 5 back to 0; the six-attempt cap ends the loop when no category has an
			// active cell.
			m_categoryOnTop = (Equipment.Part)((int)(m_categoryOnTop + 1) % 6);
			found = GroupWithTopCategory(m_categoryOnTop);
			attempts++;
			if (attempts >= 6)
			{
				break;
			}
		}
		while (!found);
	}

	public void ShuffleWithinCategory(Equipment.Part category)
	{
		if (m_visibleCells.Count <= 1)
		{
			return;
		}
		if (!m_cached)
		{
			CacheGroups();
		}
		List<InventoryCell> result = new List<InventoryCell>();
		List<InventoryCell> categoryCells = m_groups[category];
		m_tierOnTop = (m_tierOnTop - 1 + 6) % 6;
		int currTier;
		List<InventoryCell> tierCells = null;
		int iteration = 0;
		for (int offset = 5; iteration < 6; offset--, iteration++)
		{
			// Lists tiers from the top tier downward with wrap, e.g. m_tierOnTop 4 gives tiers 4,
			// 3, 2, 1, then 0, which is skipped, then 5.
			currTier = (offset + m_tierOnTop + 1) % 6;
			if (currTier != 0)
			{
				tierCells = (from cell in categoryCells
					where !cell.data.IsBaseItem && cell.data.Tier == currTier
					select cell).ToList();
			}
			else
			{
				tierCells = null;
			}
			if (offset == 5)
			{
				// An empty top tier moves the top down again, and offset++ cancels the loop's
				// offset--, so the next tier is tried as top; each retry still counts toward the
				// six iterations.
				if (tierCells == null || tierCells.Count == 0)
				{
					m_tierOnTop = (m_tierOnTop - 1 + 6) % 6;
					offset++;
					continue;
				}
			}
			if (tierCells != null)
			{
				result.AddRange(tierCells);
			}
		}
		Debug.Log("TIER ON TOP = " + m_tierOnTop + ", iterations count = " + iteration);
		ReplaceVisibleCells(result);
		Reposition(false);
	}

	public void Sort(bool p_dirty = false)
	{
		// A following ShuffleTopCategory therefore starts from the category after Helm.
		m_categoryOnTop = Equipment.Part.Helm;
		List<InventoryCell> result = new List<InventoryCell>();
		List<InventoryCell> equippedCells = (from cell in m_allCells
			where cell.gameObject.active && cell.data.IsEquip && !cell.data.IsBaseItem
			orderby cell.category
			select cell).ToList();
		List<InventoryCell> newCells = (from cell in m_allCells
			where cell.gameObject.active && cell.data.isNew && !cell.data.IsBaseItem
			orderby cell.category, cell.data.LevelStr descending, cell.data.Tier.ToString() descending
			select cell).ToList();
		IEnumerable<InventoryCell> baseCells = from cell in m_allCells
			where cell.gameObject.active && cell.data.IsBaseItem
			orderby cell.category
			select cell;
		// Deactivating base items keeps every later filter on gameObject.active from picking them
		// up.
		foreach (InventoryCell item in baseCells)
		{
			item.gameObject.SetActiveRecursively(false);
		}
		// Final order is equipped cells, then new cells, then each category's remaining active
		// cells, highest level first.
		result.AddRange(equippedCells);
		result.AddRange(newCells);
		if (p_dirty)
		{
			m_cached = false;
		}
		if (!m_cached)
		{
			CacheGroups();
		}
		for (int i = 0; i < 6; i++)
		{
			List<InventoryCell> otherCells = (from cell in m_groups[(Equipment.Part)i]
				where cell.gameObject.active && !cell.data.IsEquip && !cell.data.isNew && !cell.data.IsBaseItem
				orderby cell.data.Level descending, cell.data.Tier.ToString() descending
				select cell).ToList();
			result.AddRange(otherCells);
		}
		ReplaceVisibleCells(result);
		Reposition(false);
	}

	public void RemoveCellsFromInventory(List<InventoryCell> p_cells)
	{
		// Only a cached grid needs patching; otherwise CacheGroups rebuilds from m_allCells on
		// next use.
		if (m_cached)
		{
			foreach (InventoryCell p_cell in p_cells)
			{
				m_groups[p_cell.category].Remove(p_cell);
			}
		}
		RemoveCells(p_cells, true);
	}

	private void ReplaceVisibleCells(List<InventoryCell> cells)
	{
		List<InventoryCell> visibleCells = m_visibleCells;
		// cells must be a different list from m_visibleCells, or the Clear below would empty the
		// new visible list.
		m_visibleCells = cells;
		visibleCells.Clear();
		visibleCells = null;
	}

	private void CacheGroups()
	{
		Equipment.Part currentCategory = Equipment.Part.Helm;
		for (int i = 0; i < 6; i++)
		{
			List<InventoryCell> group = (from cell in m_allCells
				where cell.category == currentCategory && !cell.data.IsBaseItem
				orderby cell.data.EquipOrder.ToString(), cell.data.NewOrder.ToString(), cell.data.LevelStr descending, cell.data.Tier.ToString() descending
				select cell).ToList();
			if (m_groups.ContainsKey(currentCategory))
			{
				m_groups[currentCategory].Clear();
				m_groups.Remove(currentCategory);
			}
			m_groups.Add(currentCategory, group);
			currentCategory = (Equipment.Part)((int)(currentCategory + 1) % 6);
		}
		m_cached = true;
	}

	public bool GroupWithTopCategory(Equipment.Part categoryOnTop = Equipment.Part.Weapon)
	{
		if (!m_cached)
		{
			CacheGroups();
		}
		List<InventoryCell> result = new List<InventoryCell>();
		Equipment.Part category = categoryOnTop;
		for (int i = 0; i < 6; i++)
		{
			List<InventoryCell> activeCells = (from cell in m_groups[category]
				where cell.gameObject.active
				select cell).ToList();
			// Returning false leaves the display unchanged, which ShuffleTopCategory uses to move
			// on to the next category.
			if (i == 0 && activeCells.Count == 0)
			{
				return false;
			}
			result.AddRange(activeCells);
			category = (Equipment.Part)((int)(category + 1) % 6);
		}
		ReplaceVisibleCells(result);
		Reposition(false);
		return true;
	}

	public void UnCheckAllCells()
	{
		foreach (InventoryCell cell in m_allCells)
		{
			cell.Checked = false;
		}
	}
}
