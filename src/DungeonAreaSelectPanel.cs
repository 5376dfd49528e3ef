/*
 * Builds and drives a horizontal scrolling strip of unlocked-city cells. On enable it fills the
 * grid once from DungeonManager, sizes the scroll container, snaps the view to the last cell and
 * staggers the cells into view. Update shows or hides the left and right arrow hints from the
 * scroll offset until an arrow finishes fading and sets IsScrolled. A cell selection is accepted
 * once until the "city_select_cancel" message or Reset clears m_clicked; the view then springs to
 * centre the cell and the cell is forwarded to eventTarget, while OnExitTransition animates the
 * cells around the centred one away.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DungeonAreaSelectPanel : NBUIMenuPanel
{
	public DungeonAreaGrid areaList;
	public UISprite container;
	public Component eventTarget;
	
	[SerializeField]
	private UIDraggablePanel m_scollView;
	[SerializeField]
	private DungeonAreaSelectionArrow m_leftArrow;
	
	[SerializeField]
	private DungeonAreaSelectionArrow m_rightArrow;
	
	/// <summary>
	/// Local x of the first and last cell, measured in Init; Update compares the negated scroll
	/// offset with them, and 300 is only used until Init has measured.
	/// </summary>
	private float m_firstCellX;
	private float m_lastCellX = 300f;
	/// <summary>
	/// Set once the grid is built, so later enables only re-centre and re-show the existing cells
	/// instead of adding duplicates.
	/// </summary>
	private bool m_init;
	
	
	private SpringPanel m_spring;
	/// <summary>
	/// Guard that lets only one cell selection run; cleared by Reset, OnResetClick or a locked
	/// cell.
	/// </summary>
	private bool m_clicked;
	/// <summary>
	/// Last cell passed to OnCenterCell; null until something is centred, in which case
	/// OnExitTransition does nothing.
	/// </summary>
	private DungeonAreaCell m_currentCell;
	
	/// <summary>
	/// Once true, Update stops managing the arrows; OnEnable clears it and an arrow's finished fade
	/// sets it.
	/// </summary>
	private bool m_isScrolled= false;
	
	public bool IsScrolled
	{
		get{return m_isScrolled;}
		set{m_isScrolled = value;}
	}
	
	void OnEnable ()
	{
		m_isScrolled= false;
		// Added here and removed in OnDisable so each enable registers exactly one listener.
		Messenger.AddListener("city_select_cancel", OnResetClick);
		Init();
		
		UIAnchor arrowAnchor = m_leftArrow.GetComponent<UIAnchor>();
		if(arrowAnchor != null)
		{
			arrowAnchor.uiCamera = MainMenu.Instance.GetMainMenuCamera();
		}
		
		arrowAnchor = m_rightArrow.GetComponent<UIAnchor>();
		if(arrowAnchor != null)
		{
			arrowAnchor.uiCamera = MainMenu.Instance.GetMainMenuCamera();
		}
		
		m_rightArrow.ParentPanel = this;
		m_leftArrow.ParentPanel = this;
		
		// Arrows start hidden; Update turns them on only when there are more than three cells.
		m_rightArrow.gameObject.SetActiveRecursively(false);
		m_leftArrow.gameObject.SetActiveRecursively (false);
	}
	
	void OnDisable ()
	{
		Messenger.RemoveListener("city_select_cancel", OnResetClick);
		// Reset hides every cell, so the next OnEnable starts from hidden cells that ShowCells
		// animates in.
		Reset();
		
		m_leftArrow.gameObject.SetActiveRecursively(false);
		m_rightArrow.gameObject.SetActiveRecursively(false);
	}
	
	void Awake ()
	{
		// Loads a drag pad, places it at the panel origin and links it to the draggable panel in
		// the children so drags on empty space scroll the list; if the prefab or either component
		// is missing the pad is simply not linked.
		GameObject pad = Resources.Load("UI/Prefabs/Generic/DragPad") as GameObject;
		if (pad)
		{
			GameObject padGO = Instantiate(pad, Vector3.zero, Quaternion.identity) as GameObject;
			if (padGO)
			{
				padGO.transform.parent = gameObject.transform;
				padGO.transform.localScale = Vector3.one;
				padGO.transform.localPosition = Vector3.zero;
				
				UIDragPanelContents padContent = padGO.GetComponent<UIDragPanelContents>();
				UIDraggablePanel scollView = gameObject.GetComponentInChildren<UIDraggablePanel>();
				if (padContent && scollView)
				{
					padContent.draggablePanel = scollView;
				}
			}
		}
	}
	
	public override void Reset ()
	{
		m_clicked = false;
		
		int count = areaList.cells.Count;
		for (int i = 0; i < count; i++)
		{
			DungeonAreaCell cell = areaList.cells[i];
			cell.hidden = true;
		}

		// Assumes the parent has a DungeonMenuScreen; the background is only switched off when it
		// does.
		DungeonMenuScreen screen = transform.parent.GetComponent<DungeonMenuScreen>();
		if (screen)
		{
			screen.EnableBackground(false);
		}
	}
	
	public override void OnExitTransition()
	{
		if (!m_currentCell)
		{
			return;
		}
		StartCoroutine(HideCells(m_currentCell.cellIndex));
	}
	
	private void Init ()
	{
		// Without a manager nothing is built and m_init stays false, so the next enable tries
		// again.
		if (!SingletonComponent<DungeonManager>.Instance)
		{
			return;
		}
		
		if(MenuBackground3D.Instance != null)
			MenuBackground3D.Instance.ShowDefaultBackGround(false);
			
		if (!m_init)
		{
			List<DungeonManager.CityStruct> list = SingletonComponent<DungeonManager>.Instance.GetAllUnlockedCities();
			int count = list.Count;	// Has to be > 0
			// With no unlocked cities nothing is built and m_init stays false, so a later enable
			// retries.
			if (count <= 0)
			{
				return;
			}
			foreach (DungeonManager.CityStruct data in list)
			{
				areaList.AddData(data);
				
				// Every cell starts hidden and carries a TweenCell, which ShowCells and HideCells
				// rely on to animate it.
				DungeonAreaCell cell  = areaList.AddCell(0, 0);
				cell.SetReqLevel(data.minLevel);
				cell.eventTarget = this;
				cell.hidden = true; // Hide it first
				cell.gameObject.AddComponent<TweenCell>();
			}
			
			// Resize draggable panel scroll-wise area
			float width = areaList.cells[0].collider.bounds.size.x / GLOBAL.UI_SCALE_FACTOR;
			
			// Example: 5 cells of width 200 give localwidth 800 and trueWidth 800 + 1.5 *
			// BASE_WIDTH, with the container centred at x = 400; a single cell gives width 0 and
			// no extra margin.
			float localwidth = (count - 1) * width;
			float trueWidth = localwidth;
			
			if(count > 1)
			{
				trueWidth += GLOBAL.BASE_WIDTH * 1.5f;
			}
			
			container.transform.localScale = new Vector3(trueWidth, 10, 1);
			container.transform.localPosition = new Vector3(localwidth * 0.5f, 0, 0);
			
			m_firstCellX = areaList.cells[0].transform.localPosition.x;
			m_lastCellX = areaList.cells[areaList.cells.Count - 1].transform.localPosition.x;
			
			// Init flag
			m_init = true;
		}
		
		
		
		// Always re-center on the last unlocked city
		if (areaList.cells.Count <= 0)
		{
			return;
		}
		// The current city is only checked for null; centring always uses the last cell in the
		// grid.
		CityDbStruct currentCity = SingletonComponent<DungeonManager>.Instance.CurrentCity;
		if (currentCity == null)
		{
			return;
		}

		DungeonAreaCell current = areaList.cells[areaList.cells.Count - 1];
		// Immediate mode jumps the panel without a spring so the first frame already shows the
		// final position.
		OnCenterCell(current, true);
		
		NBUIGridFX fx = areaList.GetComponent<NBUIGridFX>();
		if (fx)
		{
			// Refreshes the grid effects after the position jump, since no scroll event was
			// raised.
			fx.OnScrollBarChanged(null);
		}
		
		StartCoroutine(ShowCells(current.cellIndex));
	}
	
	/// <summary>
	/// Animates in the window of up to five cells around currentIndex, clamped to the list, one
	/// every 0.1 s rising from 50 units below; cells outside the window are shown at once with
	/// their tween reset. Example: index 6 of 7 gives start 4 and end 6, so cells 0-3 appear
	/// immediately and 4, 5, 6 enter over about 0.3 s.
	/// </summary>
	private IEnumerator ShowCells (int currentIndex)
	{
		// IMPORTANT: Has to wait a frame, else localPosition will not be properly initialized to -xxx x
		yield return null;
		
		int count = areaList.cells.Count;
		
		int start = currentIndex - 2;
		int end = currentIndex + 2;
		if (start < 0)
		{
			start = 0;
		}
		if (end > count - 1)
		{
			end = count - 1;
		}
		
		// Dont enter, just show them
		for (int i = 0; i < start; i ++)
		{
			DungeonAreaCell cell = areaList.cells[i];

			// Every cell refreshes its lock visuals as it is shown.
			if(cell)
				cell.SetLock();
				
			if (cell.hidden)
			{
				cell.hidden = false;
			}
			
			TweenCell tc = cell.GetComponent<TweenCell>();
			if (tc)
			{
				tc.Reset();
			}
		}
		
		for (int i = start; i <= end; i ++)
		{
			DungeonAreaCell cell = areaList.cells[i];
			
			if(cell)
				cell.SetLock();
			
			TweenCell tc = cell.GetComponent<TweenCell>();
			if (tc)
			{
				tc.offset = -Vector3.up * 50;
				tc.Init();
				cell.hidden = false;
				tc.OnEnter();
			}
			// The wait follows each animated cell, including the last one.
			yield return new WaitForSeconds(0.1f);
		}
		
		// Dont enter, just show them
		for (int i = end + 1; i < count; i ++)
		{
			DungeonAreaCell cell = areaList.cells[i];
			
			if(cell)
				cell.SetLock();
			if (cell.hidden)
			{
				cell.hidden = false;
			}
			TweenCell tc = cell.GetComponent<TweenCell>();
			if (tc)
			{
				tc.Reset();
			}
		}
	}

	/// <summary>
	/// While the user has not scrolled and there are more than three cells: within 10 units of the
	/// last cell only the left arrow shows, within 10 of the first only the right, otherwise both.
	/// Pressing the scroll view starts a 3 s fade on both, whose end sets IsScrolled and stops this
	/// logic.
	/// </summary>
	private void Update ()
	{	
		if(!m_isScrolled && areaList.cells.Count > 3)
		{
			if ( - m_scollView.transform.localPosition.x > m_lastCellX - 10)
			{
				if (!m_leftArrow.gameObject.active)
					m_leftArrow.gameObject.SetActiveRecursively(true);
					
				m_rightArrow.gameObject.SetActiveRecursively(false);
			}
			else if ( - m_scollView.transform.localPosition.x < m_firstCellX + 10)
			{
				m_leftArrow.gameObject.SetActiveRecursively(false);
				if (!m_rightArrow.gameObject.active)
					m_rightArrow.gameObject.SetActiveRecursively(true);
			}
			else 
			{
				if (!m_leftArrow.gameObject.active)
					m_leftArrow.gameObject.SetActiveRecursively(true);
				if (!m_rightArrow.gameObject.active)
					m_rightArrow.gameObject.SetActiveRecursively(true);
			}	
			
			
			if(m_scollView.Pressed)
			{
				m_leftArrow.FadeOut(3);
				m_rightArrow.FadeOut(3);
			}
		}
	}
	
	/// <summary>
	/// The centred cell grows to 1.5x in 0.1 s while the other cells in its five-cell window shrink
	/// to zero in 0.25 s, each started 0.1 s apart; after the last exit duration all cells are
	/// hidden. Example: four neighbours take 0.4 s of staggering plus 0.25 s, about 0.65 s.
	/// </summary>
	private IEnumerator HideCells (int currentIndex)
	{
		int count = areaList.cells.Count;
		
		int start = currentIndex - 2;
		int end = currentIndex + 2;
		if (start < 0)
		{
			start = 0;
		}
		if (end > count - 1)
		{
			end = count - 1;
		}
		
		float lastExitDelay = 0;
		DungeonAreaCell curr = areaList.cells[currentIndex];
		TweenCell t = curr.GetComponent<TweenCell>();
		t.exitScale = Vector3.one * 1.5f;
		t.exitDuration = 0.1f;
		t.OnExit();
		lastExitDelay = t.exitDuration;
		
		for (int i = start; i <= end; i ++)
		{
			if (i == currentIndex)
			{
				continue;
			}
			DungeonAreaCell cell = areaList.cells[i];
			TweenCell tc = cell.GetComponent<TweenCell>();
			tc.exitScale = Vector3.zero;
			tc.exitDuration = 0.25f;
			tc.OnExit();
			lastExitDelay = tc.exitDuration;
			yield return new WaitForSeconds(0.1f);
		}
		yield return new WaitForSeconds(lastExitDelay);
		for (int i = 0; i < count; i ++)
		{
			DungeonAreaCell cell = areaList.cells[i];
			cell.hidden = true;
		}
	}
	
	/// <summary>
	/// Moves the grid's parent panel so the cell's x sits at the panel origin, hence the negated
	/// cell position.
	/// </summary>
	private void OnCenterCell (DungeonAreaCell cell, bool immediate = false)
	{
		m_currentCell = cell;
		GameObject go = areaList.transform.parent.gameObject;
		Vector3 pose = go.transform.localPosition;
		pose.x = -cell.transform.localPosition.x;
		
		if (immediate)
		{
			UIPanel p = go.GetComponent<UIPanel>();
			Vector3 deltaPose = pose - p.transform.localPosition;
			Vector4 clip = p.clipRange;
			// Shifting the clip range by the opposite of the move keeps the visible window over
			// the same area while the content jumps.
			clip.x -= deltaPose.x;
			clip.y -= deltaPose.y;
			p.clipRange = clip;
			p.transform.localPosition = pose;
		}
		else 
		{
			// Movements smaller than a quarter of a cell width start no spring, and m_spring keeps
			// whatever it held before.
			if (Mathf.Abs(pose.x - go.transform.localPosition.x) >= cell.width/ 4)
			{
				m_spring = SpringPanel.Begin (go, pose, 13f);
			}
		}
	}
	
	private void OnButtonClick (GameObject source)
	{
	}
	
	private void OnDungeonAreaCellEvent (DungeonAreaCell cell)
	{
		// Forwarded before the guard, so the grid receives every click, including ignored ones.
		areaList.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
		
		if (m_clicked)
		{
			return;
		}
		m_clicked = true;
		// A locked cell releases the guard at once so another cell can be chosen.
		if (cell.CheckIfLocked())
		{
			m_clicked = false;
			return;
		}
		StartCoroutine(DoSelectCell(cell));
	}
	
	private void OnResetClick()
	{
		m_clicked = false;
	}
	
	/// <summary>
	/// Waits a frame, centres the cell, then waits while the spring component stays enabled before
	/// notifying eventTarget; m_clicked stays set afterwards, so further selections are ignored
	/// until a reset.
	/// </summary>
	private IEnumerator DoSelectCell (DungeonAreaCell cell)
	{
		yield return null;
		OnCenterCell(cell);
		if (m_spring)
		{
			while (m_spring.enabled)
			{
				yield return null;
			}
		}
		eventTarget.SendMessage("OnDungeonAreaCellEvent", cell, SendMessageOptions.DontRequireReceiver);
	}
}
