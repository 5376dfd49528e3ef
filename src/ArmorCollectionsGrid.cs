/*
 * A horizontal scrolling grid of armor set cells that activates cells lazily around the scroll
 * position. ShowWithFilter swaps which cells are in the visible list, parks the others off-screen,
 * resizes the scroll background and refreshes. OnScroll, hooked to the scroll bar in Init, maps
 * the scroll offset to a cell index and activates the cells near it. Init needs existing cells
 * because it measures the first and last visible cell; Reset on disable unhooks the scroll bar.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class ArmorCollectionsGrid : NBUIGrid2D<ArmorCollectionsCell, ArmorSet>
{

	public UIDraggablePanel m_scrollView;
	public UISprite m_spacer;

	public int m_maxVisibleCells = 5;

	private float			m_lastScrollValue;
	private float			m_maxViewDistance;
	/// <summary>
	/// -1 makes the next OnScroll treat the index as changed.
	/// </summary>
	private int				m_lastIndex = -1;
	private float			m_cellWidth;
	private float			m_minPos;
	private float			m_maxPos;
	private bool			m_init;
	private int				m_numExtraCells;
	/// <summary>
	/// Cell count at the last bounding-box resize; an equal count skips the resize.
	/// </summary>
	private int				m_lastCount;

	protected override void Awake()
	{
	}

	void OnEnable()
	{
		Init();
	}

	void OnDisable()
	{
		Reset();
	}

	private void Init()
	{
		int cellCount = m_visibleCells.Count;
		// With no cells nothing can be measured, so m_init stays false and Start tries again.
		if (cellCount > 0)
		{
			ArmorCollectionsCell cell = visibleCells[0];
			m_cellWidth = cell.collider.bounds.size.x / GLOBAL.UI_SCALE_FACTOR;
			if (null != m_scrollView && null != m_scrollView.horizontalScrollBar)
			{
				UIScrollBar bar = m_scrollView.horizontalScrollBar;
				// Removing before adding keeps a repeated Init from subscribing OnScroll twice.
				bar.onChange -= OnScroll;
				bar.onChange += OnScroll;
			}
			m_minPos = m_visibleCells[0].transform.localPosition.x;
			m_maxPos = m_visibleCells[cellCount - 1].transform.localPosition.x;
			// The first cell's cull multiplier sets how many extra cells beyond half the visible
			// count are activated on each side.
			m_numExtraCells = (int)visibleCells[0].m_cullThresholdMultiplier;
			m_init = true;
		}
	}

	private void Start()
	{
		if (!m_init)
		{
			Init();
		}
	}

	private void Reset()
	{
		if (null != m_scrollView && null != m_scrollView.horizontalScrollBar)
		{
			UIScrollBar bar = m_scrollView.horizontalScrollBar;
			bar.onChange -= OnScroll;
		}
		m_init = false;
		m_lastIndex = -1;
	}
	
	public void HideNonVisibleCells()
	{
		List<ArmorCollectionsCell> hideCells = m_allCells.
			Where(cell => { return !cell.visible; }).ToList();
		Hide(hideCells);
	}

	public bool ShowWithFilter(ArmorCollectionsFilter p_filter)
	{
		if (p_filter == null)
		{
			return false;
		}

		List<ArmorCollectionsCell> cells = p_filter.Filter(m_allCells);
		if (cells == null || cells.Count == 0)
		{
			// no matching cells
			return false;
		}

		// mark/unmark cells as visible and hide/show cells
		MarkVisible(m_visibleCells, false);
		// Old cells are unmarked before new ones are marked, so a cell in both lists ends up
		// visible and Hide only parks cells that dropped out of the filter.
		MarkVisible(cells, true);
		Hide(m_visibleCells);
		
		ReplaceVisibleCells(cells);

		// reposition cells and scrollbar
		Reposition();
		RecalculateBoundingBox();
		Refresh();
		return true;
	}

	private void MarkVisible(List<ArmorCollectionsCell> p_cells, bool p_visible)
	{
		if (p_cells == null)
		{
			return;
		}

		int numCells = p_cells.Count;
		for (int i = 0; i < numCells; i++)
		{
			ArmorCollectionsCell cell = p_cells[i];
			if (null != cell)
			{
				cell.visible = p_visible;
			}
		}
	}

	private void Hide(List<ArmorCollectionsCell> p_cells)
	{
		if (p_cells == null)
		{
			return;
		}

		int numCells = p_cells.Count;
		for (int i = 0; i < numCells; i++)
		{
			ArmorCollectionsCell cell = p_cells[i];
			if (null != cell)
			{
				if (!cell.visible)
				{
					cell.gameObject.SetActiveRecursively(false);
					// Moved 1000 units up so inactive cells sit outside the clipped view.
					cell.transform.localPosition = Vector3.up * 1000;
				}
			}
		}
	}

		// refresh bounding box
	public void RecalculateBoundingBox(bool p_updateScrollBar = true)
	{
		if (null == m_spacer || m_visibleCells == null || null == m_scrollView || m_visibleCells.Count == 0)
		{
			return;
		}
		int cellCount = m_visibleCells.Count;
		// Because of this early return, m_minPos and m_maxPos are refreshed only when the count
		// changes.
		if (cellCount == m_lastCount)
		{
			// no change in cell count so don't bother resizing black spacer
			return;
		}
		m_lastCount = cellCount;
		
		float width = m_visibleCells[0].width;
		width += hSpace;

		// Example: 5 cells 100 wide with hSpace 20 give spacerWidth 4 * 120 = 480; the background
		// adds the panel clip width and is centered at 240.
		float spacerWidth = (cellCount - 1) * width;
		float bgWidth = spacerWidth;
		UIPanel panel = m_scrollView.GetComponent<UIPanel>();
		if (null != panel && cellCount >= 1)
		{
			bgWidth += panel.clipRange.z;
		}
				
		// black bg for peek
		m_spacer.transform.localScale = new Vector3(bgWidth, 10, 1);
		m_spacer.transform.localPosition = new Vector3(spacerWidth * 0.5f, 0, 50);
		UISprite spacerSprite = m_spacer.GetComponent<UISprite>();
		if (null != spacerSprite)
		{
			// just disable for now, should really just be invisible, only uses one draw call to render
			spacerSprite.enabled = false;
		}

		m_minPos = m_visibleCells[0].transform.localPosition.x;
		m_maxPos = m_visibleCells[cellCount - 1].transform.localPosition.x;

		if (p_updateScrollBar)
		{
			// reset scollbar back to last position
			float scrollValue = m_scrollView.horizontalScrollBar.scrollValue;
			// ResetPosition moves the view back, so the saved scroll value is written again
			// afterwards to keep the user's place.
			m_scrollView.ResetPosition();
			m_scrollView.horizontalScrollBar.scrollValue = scrollValue;
		}
	}

	
	public void Refresh()
	{
		m_lastIndex = -1;
		OnScroll(null);
	}

	private void ReplaceVisibleCells(List<ArmorCollectionsCell> cells)
	{
		List<ArmorCollectionsCell> cache = m_visibleCells;
		m_visibleCells = cells;
		// The previous list is emptied; the new list comes from a filter's ToList, so it is a
		// separate instance.
		cache.Clear();
		cache = null;
	}

	private void OnScroll(UIScrollBar p_bar)
	{
		if (m_maxViewDistance <= 0.0f)
		{
			Init();
		}

		int count = m_visibleCells.Count;
		float scrollValue = -m_scrollView.transform.localPosition.x;
		float scrollRange = m_maxPos - m_minPos;
		int index = 0;
		if (!Mathf.Approximately(scrollRange, 0.0f))
		{
			// Maps the offset linearly from m_minPos..m_maxPos onto 0..count-1: with positions 0
			// to 400, five cells and an offset of 200, index = 200 * 4 / 400 = 2.
			index = (int)((scrollValue - m_minPos) * (count - 1) / scrollRange);
		}

		if (index != m_lastIndex)
		{
			// With five visible cells and one extra, halfCells is 3, so cells index-3 to index+3
			// are activated, clamped to the list; this loop never deactivates cells.
			int halfCells = m_maxVisibleCells / 2 + m_numExtraCells;
			for (int i = index - halfCells; i <= index + halfCells; i++)
			{
				if (i < 0 || i >= count)
				{
					continue;
				}
				ArmorCollectionsCell cell = m_visibleCells[i];
				if (!cell.gameObject.active)
				{
					cell.gameObject.SetActiveRecursively(true);
				}
			}
			m_lastIndex = index;
		}
	}
}
