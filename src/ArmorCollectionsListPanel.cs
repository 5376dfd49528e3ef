/*
 * Lists the normal or special armor sets in a scrolling grid and lets the player cycle through
 * filters. On enable, if the grid has fewer cells than the item manager has sets, it creates the
 * first missing cell at once and the rest one per frame in DoCreateCells, then applies a filter.
 * Otherwise it only refreshes the grid effects. Cells send their clicks here: a click stores the
 * cell's set on the parent screen and opens the detail state, while the sort button moves to the
 * next filter that matches any cell.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

//
// Script for ArmorCollectionsScreen
//
public class ArmorCollectionsListPanel : NBUIMenuPanel
{
	public ArmorType m_armorType = ArmorType.Normal;
	public ArmorCollectionsGrid m_grid;
	public GameObject m_spacer;
	public ElementFilterButton m_sortButton;
	
	private ItemManager m_itemManager;
	private ArmorCollectionsScreen m_screen;

	/// <summary>
	/// Index into m_filters of the filter in use; 0 is the new-sets filter.
	/// </summary>
	private int m_currentFilterIndex;
	/// <summary>
	/// Shared by all instances; RefreshSortButton's cases follow this same order.
	/// </summary>
	private static readonly ArmorCollectionsFilter[] m_filters = new ArmorCollectionsFilter[] { 
		new ArmorCollectionsFilter.NewSets(), 
		new ArmorCollectionsFilter.CompletedSets(),
		new ArmorCollectionsFilter.ElementSets(Element.Type.Earth),
		new ArmorCollectionsFilter.ElementSets(Element.Type.Water),
		new ArmorCollectionsFilter.ElementSets(Element.Type.Fire),
		new ArmorCollectionsFilter.ElementSets(Element.Type.Lightning),
		new ArmorCollectionsFilter.ElementSets(Element.Type.Metal),
	};

	void OnEnable()
	{
		Init();
	}

	void OnDisable()
	{
		Reset();
	}

	void Awake()
	{
		m_itemManager = SingletonComponent<ItemManager>.Instance;
		if (null != parentScreen)
		{
			m_screen = parentScreen as ArmorCollectionsScreen;
		}
	}

	private void ShowSortButton(bool p_show)
	{
		if (null != m_sortButton)
		{
			m_sortButton.gameObject.SetActiveRecursively(p_show);
			if (p_show)
			{
				RefreshSortButton();
			}
		}
	}

	private void RefreshSortButton()
	{
		NBLocalization l = SingletonComponent<NBLocalization>.Instance;
		string s = string.Empty;
		switch (m_currentFilterIndex)
		{
		case 0:	// new sets
		{
			if (null != l)
			{
				s = l.Get("armorcollections_filter_new_label");
			}
			m_sortButton.Show(s);
		}
		break;
		case 1:	// completed sets
		{
			if (null != l)
			{
				s = l.Get("armorcollections_filter_completed_label");
			}
			m_sortButton.Show(s);
		}
		break;
		case 2:	// earth sets
			m_sortButton.Show(Element.Type.Earth);
			break;
		case 3:	// water sets
			m_sortButton.Show(Element.Type.Water);
			break;
		case 4:	// fire sets
			m_sortButton.Show(Element.Type.Fire);
			break;
		case 5:	// lightning sets
			m_sortButton.Show(Element.Type.Lightning);
			break;
		case 6:	// metal sets
			m_sortButton.Show(Element.Type.Metal);
			break;
		default:
			break;
		}
	}

	// refreshes grid
	private void Init()
	{
		// create cells if not yet created, else re-order cells
		bool special = (m_armorType == ArmorType.Special);
		int itemCount = m_itemManager.GetArmorSetCount(special);
		int cellCount = m_grid.cells.Count;
		// first create grid cells
		if (null != m_grid)
		{
			m_grid.HideNonVisibleCells();
			
			// add more cells if necessary
			if (null != m_itemManager && cellCount < itemCount)
			{
				// The sort button stays hidden while cells are created and is shown again at the
				// end of DoCreateCells.
				ShowSortButton(false);
				
				// add one cell per frame if not have enough cells
				string lastID = null;
				// When cells exist, the enumerator is advanced to the last created set so creation
				// resumes after it; with none, the first set is created right away and the loop
				// stops.
				if (cellCount > 0)
				{
					lastID = m_grid.cells[cellCount - 1].data.id;
				}
				
				IEnumerator<string> ike = m_itemManager.GetArmorSetKeysEnumerator(special);
				while (ike.MoveNext())
				{
					string setID = ike.Current;
					if (lastID != null)
					{
						if (lastID == setID)
						{
							break;
						}
					}
					else
					{
						CreateCellWithID(setID, special);
						break;
					}
				}
				
				// The same enumerator is handed on, so DoCreateCells continues from where this
				// loop stopped.
				StartCoroutine("DoCreateCells", ike);
			}
			else
			{
				// cells are already generated, enable and reposition
				Refresh();
				RefreshSortButton();
			}
		}
	}

	private IEnumerator DoCreateCells(IEnumerator<string> p_enumerator)
	{
		if (p_enumerator == null)
		{
			yield break;
		}
		
		bool special = (m_armorType == ArmorType.Special);
		bool refresh = true;
		
		while (p_enumerator.MoveNext())
		{
			string setID = p_enumerator.Current;
			CreateCellWithID(setID, special);
			// Grid effects are refreshed once, after the first cell of this batch.
			if (refresh)
			{
				refresh = false;
				Refresh();
			}
			yield return null;
		}

		// If no cell passed the current filter, Sort moves to a filter that matches; otherwise the
		// grid is resized and refreshed with the scroll position kept.
		if (m_grid.visibleCells.Count == 0)
		{
			Sort();
		}
		else
		{
			m_grid.RecalculateBoundingBox(false);
			
			m_grid.Refresh();
			
			Refresh(true);
		}
		ShowSortButton(true);
	}

	private void CreateCellWithID(string p_setID, bool p_special)
	{
		if (null == m_grid)
		{
			return;
		}

		ArmorSet data = m_itemManager.GetArmorSet(p_setID, p_special);
		m_grid.AddData(data);
		ArmorCollectionsCell cell = m_grid.AddCell();
		if (null != cell)
		{
			// Each new cell is checked against the current filter, so it appears or stays hidden
			// like the cells already shown.
			ArmorCollectionsFilter filter = m_filters[m_currentFilterIndex];
			if (filter.Accept(cell))
			{
				cell.visible = true;
			}
			else
			{
				m_grid.Hide(cell);
			}
			UIButtonMessage msg = cell.GetComponent<UIButtonMessage>();
			if (null != msg)
			{
				// Routes this cell's clicks to the panel's OnButtonClick.
				msg.target = this.gameObject;
			}
		}
	}

	private void Refresh(bool p_updateScrollBar = true)
	{
		NBUIGridFX gridFX = m_grid.GetComponent<NBUIGridFX>();
		if (null != gridFX)
		{
			gridFX.Reset();
			if (p_updateScrollBar)
			{
				gridFX.OnScrollBarChanged(null);
			}
		}
	}

	private void Reset()
	{
		// Stopping creation midway keeps the cells made so far; the next Init resumes after the
		// last one.
		StopCoroutine("DoCreateCells");
	}

	private void Sort()
	{
		if (m_filters == null)
		{
			return;
		}

		// The do loop always advances at least once, so a click on the sort button moves on even
		// if the current filter still matches.
		ArmorCollectionsFilter filter = null;
		int tries = 0;
		do
		{
			// Moves through the filters in a loop. If no filter matches any cell, it stops after
			// trying each filter once.
			m_currentFilterIndex = (m_currentFilterIndex + 1) % m_filters.Length;
			filter = m_filters[m_currentFilterIndex];
			tries++;
		} while (!m_grid.ShowWithFilter(filter) && tries < m_filters.Length);
		
		Refresh();
	}
	
	private void OnButtonClick(GameObject p_sender)
	{
		if (null == p_sender)
		{
			return;
		}

		// The sort button's message also arrives here, so it is checked before looking for a cell.
		if (null != m_sortButton && m_sortButton.gameObject == p_sender)
		{
			SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_ok", 0.5f);
			Sort();
			RefreshSortButton();
			return;
		}

		ArmorCollectionsCell cell = p_sender.GetComponent<ArmorCollectionsCell>();
		if (null != cell)
		{
			if (null != m_screen)
			{
				m_screen.selectedArmorSet = cell.data;
			}
			
			PushState(ArmorCollectionsScreen.ScreenState.ARMOR_DETAIL);
			
			if (null != SingletonComponent<SoundManager>.Instance)
			{
				SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_secondary_ui_tap", 0.5f);
			}
		}
	}

	private void PushState(ArmorCollectionsScreen.ScreenState p_state)
	{
		if (null == parentScreen)
		{
			return;
		}
		ArmorCollectionsScreen collectionsScreen = (ArmorCollectionsScreen)parentScreen;
		collectionsScreen.PushState(p_state);
	}

	public enum ArmorType
	{
		Normal = 0,
		Special,
	}
}
