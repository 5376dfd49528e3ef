/*
 * Magnifies and tints a scrolling row of cells by their distance, counted in cells, from the
 * horizontal scroll bar's value. The first and last collected children are left out. After a
 * release, Update waits until the momentum's squared magnitude drops below 0.01. It then springs
 * the panel to the cell index nearest the scroll value. The cells are collected lazily on the
 * first scroll bar change and cleared on disable.
 */
using UnityEngine;

/// <summary>
/// Apple-style smooth grid that scales child items as they're moving to emulate a "magnifier" effect.
/// </summary>

public class NBUIGridMagnifier : IgnoreTimeScale {
	private UIDraggablePanel	m_scrollView;
	private UIPanel				m_panel;
	private UIDragPanelContents[]	m_cells;
	private bool				m_release;
	private Vector3				m_originalPos;
	private SpringPanel			m_spring;
	public float				maxScale		= 1.15f;
	public Color				grayColor		= new Color(0.35f, 0.35f, 0.35f);
	
	// When the component is disabled, reset initialization
	void OnDisable () { Reset(); }
	
	/// <summary>
	/// Reset initialization.
	/// </summary>
	void Reset()
	{
		m_cells = null;
	}
	
	void Awake() {
		m_scrollView = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
		m_panel = m_scrollView.GetComponent<UIPanel>();
		m_originalPos = m_scrollView.transform.localPosition;
		
		if(m_scrollView.horizontalScrollBar) {
			UIScrollBar temp = m_scrollView.horizontalScrollBar;
			temp.onChange += OnScrollBarChanged;

			UIEventListener.Get(m_scrollView.horizontalScrollBar.foreground.gameObject).onPress += OnPress;
		}
		
		UIEventListener.Get(m_scrollView.gameObject).onPress += OnPress;
	}
	
	void OnPress(GameObject source, bool isPressed) {
		m_release = false;
		if(!isPressed) {
			m_release = true;
		}
	}
	
	void OnClick() {
		m_release = false;
	}

	protected override void Start() {
	}
	
	void Update() {
		// Snapping needs at least two inner cells, which means at least four children.
		if(m_cells == null || m_cells.Length - 2 <= 1)
			return;
		if(m_release) {

			if(m_scrollView.currentMomentum.sqrMagnitude < 0.01f) {
					m_scrollView.currentMomentum = Vector3.zero;
					m_release = false;
					
					Vector3 temp = m_scrollView.transform.localPosition;
					temp.y = m_originalPos.y;
				
				var percentage = m_scrollView.horizontalScrollBar.scrollValue;
				
				var max = m_cells.Length - 2;

				// With 6 children, max is 4, and a scroll value of 0.4 gives round(1.2) = 1. The
				// step width divides the panel bounds by all 6 children, not by the 4 inner cells.
				int numToSnap = Mathf.RoundToInt(percentage * (max - 1));
				
				var cellWidth = m_scrollView.bounds.size.x/m_cells.Length;
				
				temp.x = -numToSnap * cellWidth; 
				
				SpringPanel.Begin(m_scrollView.gameObject, temp, 13f);
			}
		}
	}

	private void Init ()
	{
		m_cells = GetComponentsInChildren<UIDragPanelContents>(true);
		Debug.Log ("***********************************************");
	}

	/// <summary>
	/// Scale and tint the grid elements around the horizontal scroll bar value.
	/// </summary>
	void OnScrollBarChanged (UIScrollBar sb)
	{
		if (m_cells == null) Init();
		
		var cellCount = m_cells.Length - 2;
		if(cellCount == 1) return;
		
		var scrollbarVal = sb.scrollValue;
		
		var clip = m_panel.clipRange;
		clip.y = 0;

		m_panel.clipRange = clip;
		
		// For each child, scale it by its distance from the scroll value
		for (int i = 1; i <= cellCount; ++i) {
			var cell = m_cells[i].transform;
			// cellPos spreads the inner cells evenly over 0..1, and diff is the distance in cells.
			// With 5 inner cells and scroll 0.5, cell 3 has diff 0 and cell 2 has diff 1. Cells
			// more than 2 away are untouched, and those 1 to 2 away get the same values as diff 1.
			var cellPos = (i - 1) * 1f / (cellCount - 1);

			var diff = Mathf.Abs(scrollbarVal - cellPos) * (cellCount - 1);


			if(diff <= 2) {
				diff = Mathf.Clamp01(diff);

				var scale = Mathfx.Sinerp(maxScale, 1, diff);

				cell.localScale = Vector3.one * scale;

				CellColor cellColor = cell.GetComponent<CellColor>();
				if(cellColor) {
					cellColor.color = Color.Lerp(Color.white, grayColor, diff);
				}
			}
		}
	}
}
