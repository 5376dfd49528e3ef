/*
 * Scales the cells of a horizontally scrolling NGUI panel by their closeness to the view centre.
 * When the user lets go, it springs the panel so the nearest cell is centred. Awake hooks the
 * scroll bar's change event and press events on the panel and on the bar thumb. OnPress flags a
 * release, and Update consumes it on a later frame. The cell list is built lazily in
 * OnScrollBarChanged and cleared on disable, so snapping waits until the bar has changed once.
 */
using UnityEngine;

/// <summary>
/// Apple-style smooth grid that scales child items as they're moving to emulate a "magnifier" effect.
/// </summary>

public class NBUIGridFX : IgnoreTimeScale {
	public float m_gridSpacing;
	
	private UIDraggablePanel	m_scrollView;
	private UIPanel				m_panel;
	private UIDragPanelContents[]	m_cells;
	private bool				m_release;
	private Vector3				m_originalPos;
	private SpringPanel			m_spring;
	public float				maxScale		= 1.3f;
	public Color				grayColor		= new Color(0.9f, 0.9f, 0.9f);

	public bool m_snap = true;

	
	// When the component is disabled, reset initialization
	void OnDisable () { Reset(); }
	
	/// <summary>
	/// Reset initialization.
	/// </summary>
	public void Reset()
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

	/// <summary>
	/// m_release becomes true only on release, so each release triggers one snap.
	/// </summary>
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
		if(!m_snap)
			return;
		if(m_cells == null || m_cells.Length <= 1)
			return;
		if(m_release) {
			m_scrollView.currentMomentum = Vector3.zero;
			m_release = false;
			Vector3 snapPosition = m_scrollView.transform.localPosition;
			snapPosition.y = m_originalPos.y;

			var currentX = m_scrollView.transform.localPosition.x;

			var max = m_cells.Length;
			
			var numToSnap = 0;

			// currentX plus a cell's x is that cell's offset from the view centre. numToSnap ends
			// as the last i whose cell is nearer than cell i-1. Example: currentX -250 with cells
			// at 0, 200 and 400 gives distances 250, 50 and 150, so cell 1 wins and x snaps to
			// -200.
			for(var i = 1; i < max; i++) {
				var currleft = Mathf.Abs(currentX + m_cells[i - 1].transform.localPosition.x);
				var currRight = Mathf.Abs(currentX + m_cells[i].transform.localPosition.x);
				
				if(currRight < currleft) {
					numToSnap = i;

				}
			}
			snapPosition.x = -m_cells[numToSnap].transform.localPosition.x;

			SpringPanel.Begin(m_scrollView.gameObject, snapPosition, 5f);
		}
	}

	void Init ()
	{
		m_cells = GetComponentsInChildren<UIDragPanelContents>(true);
	}

	/// <summary>
	/// Scale the grid elements by their distance from the center.
	/// </summary>

	public void OnScrollBarChanged (UIScrollBar sb)
	{
		// Cells are recollected while m_gridSpacing is 0 or the list is empty. Otherwise the first
		// collected list is kept until OnDisable clears it.
		if (m_cells == null || m_gridSpacing == 0) Init();
		if (m_cells != null && m_cells.Length == 0) Init();
		var cellCount = m_cells.Length;
		if(cellCount == 1) return;

		var clip = m_panel.clipRange;
		clip.y = 0;
		m_panel.clipRange = clip;

		if (m_scrollView != null)
		{
			var localPos = m_scrollView.transform.localPosition.x;
			
			// For each child, scale it by its distance from the center
			for (int i = 0; i < cellCount; ++i)
			{
				var cell = m_cells[i];
				if(!m_cells[i].gameObject.active)
					continue;
				var localCell = cell.transform.localPosition.x + localPos;

				float maxSize = cell.collider.bounds.size.x/GLOBAL.UI_SCALE_FACTOR;

				float distFromCenter = Mathf.Abs(localCell);

				var trans = m_cells[i].transform;
				// Scale falls linearly from maxScale at the centre to 1 at one cell width. With
				// width 100, a distance of 25 gives 0.3 * 0.75 + 1 = 1.225. Inactive cells keep
				// their scale.
				if(distFromCenter < maxSize) {
					float percent = (maxSize - distFromCenter) / maxSize;

					float newScale = (maxScale - 1) * percent + 1;

					trans.localScale = Vector3.one * newScale;
				}
				else
					trans.localScale = Vector3.one;
			}
		}
	}
}
