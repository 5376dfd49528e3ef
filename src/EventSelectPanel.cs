/*
 * Menu panel listing dungeon events as a horizontal scrolling row of EventCells. Each OnEnable
 * runs Init, which rebuilds the cells from DungeonManager, sizes the scroll container, centers a
 * chosen cell and animates nearby cells in; OnDisable hides them again. A cell click goes through
 * OnEventCellEvent, which centers the cell with a spring and then announces the selection. A
 * repeating timer refreshes countdown labels for as long as some visible cell still has time left.
 */
using UnityEngine;
using System;
using System.Collections;

public class EventSelectPanel : NBUIMenuPanel
{
	public UIAnchor m_bpDisplayTemplate;
	public BattlePointsDisplay m_bpDisplay;
	public EventGrid m_eventList;
	public UISprite container;
	public Component eventTarget;
	private SpringPanel m_spring;
	private bool m_clicked = false;
	private EventCell m_currentCell = null;
	private NBTimer m_countDownTimer;
	
	public EventCell currentCell {
		get { return m_currentCell; }
	}

	void OnEnable ()
	{
		Init ();
	}
	
	void OnDisable ()
	{
		Reset ();
	}

	/// <summary>
	/// When the panel is popped, the battle type is set to Battle.Type.Max.
	/// </summary>
	public override void OnPop()
	{
		SingletonComponent<DungeonManager>.Instance.BattleType = Battle.Type.Max;
	}

	/// <summary>
	/// Loads the DragPad prefab, parents it at the panel origin and links its drag contents to the
	/// panel's draggable panel, so dragging the pad scrolls the list. If any lookup fails, the
	/// linking step is skipped.
	/// </summary>
	void Awake ()
	{
		// instantiate DragPad
		GameObject prefab_DragPad = Resources.Load("UI/Prefabs/Generic/DragPad") as GameObject;
		if (prefab_DragPad) {
			GameObject obj_DragPad = GameObject.Instantiate(prefab_DragPad, Vector3.zero, Quaternion.identity) as GameObject;
			if (obj_DragPad) {
				obj_DragPad.transform.parent = gameObject.transform;
				obj_DragPad.transform.localScale = Vector3.one;
				obj_DragPad.transform.localPosition = Vector3.zero;
				UIDragPanelContents contents = obj_DragPad.GetComponent<UIDragPanelContents>();
				UIDraggablePanel draggablePanel = gameObject.GetComponentInChildren<UIDraggablePanel>();
				if (contents && draggablePanel)
					contents.draggablePanel = draggablePanel;
			}
		}
	}

	public void ResetClicked ()
	{
		// Clears the click guard so that another cell can start a selection.
		m_clicked = false;
	}

	public override void Reset ()
	{
		m_clicked = false;
		for (int i = 0, imax = m_eventList.cells.Count; i < imax; ++i) {
			EventCell c = m_eventList.cells [i];
			c.hidden = true;
		}
		if (m_bpDisplay != null) {
			DestroyImmediate (m_bpDisplay.gameObject);
		}
	}

	public override void OnExitTransition ()
	{
		// Without a centered cell there is nothing to animate out.
		if (!m_currentCell) {
			return;
		}
		
		StartCoroutine (HideCells (m_currentCell.cellIndex));
	}

	void Init ()
	{
		if (SingletonComponent<DungeonManager>.Instance == null) {
			return;
		}

		if (MenuBackground3D.Instance != null) {
			MenuBackground3D.Instance.ShowDefaultBackGround(false);
		}

		var dm = SingletonComponent<DungeonManager>.Instance;
		System.Collections.Generic.List<DungeonEventStruct> evList = dm.AllDungeonEvents;
		int cellCnt = evList.Count;
		if (cellCnt <= 0) {
			return;
		}

		// The grid is cleared because Init runs on every enable.
		m_eventList.Clear ();

		TutorialManager tm = SingletonComponent<TutorialManager>.Instance;

		foreach (DungeonEventStruct ev in evList) {
			// While the tutorial manager is disabled, tutorial events get no cell, and cellCnt is
			// reduced so that it counts only the cells actually created.
			if (tm != null && !tm.enabled && ev.id.Contains("TUTORIAL")) {
				// we should not be able to play tutorial event now
				cellCnt--;
				continue;
			}

			m_eventList.AddData (ev);
			EventCell cell = m_eventList.AddCell (0, 0);
			if (ev.locked)
				cell.SetLock (true);

			cell.m_eventTarget = this;
			// Cells start hidden; ShowCells reveals them after centering.
			cell.hidden = true;
			cell.gameObject.AddComponent<TweenCell> ();
		}

		// One cell's collider width is divided by the UI scale factor to get local units. For
		// example, four cells of width 200 give width 600, a container of 600 plus 1.5 times
		// BASE_WIDTH, and a container centered at x=300.
		float cellWidth = m_eventList.cells[0].collider.bounds.size.x / GLOBAL.UI_SCALE_FACTOR;
		float width = (cellCnt - 1) * cellWidth;
		float containerWidth = width;
		if (cellCnt > 1)
			containerWidth += GLOBAL.BASE_WIDTH * 1.5f;
		container.transform.localScale = new Vector3 (containerWidth, 10, 1);
		container.transform.localPosition = new Vector3(width * 0.5f, 0, 0);

		if (m_eventList.cells.Count <= 0) {
			return;
		}

		// With no current event, Init returns here, so no cell is centered and every cell stays
		// hidden.
		DungeonEventStruct currEvent = dm.CurrentDungeonEvent;
		if (currEvent == null) {
			return;
		}

		EventCell centerCell = null;

		// The cell to center is chosen in priority order: a next event that matches a cell, then
		// the promo event id, then the last cell.
		if (SingletonComponent<DailyManager>.Instance != null && !string.IsNullOrEmpty(SingletonComponent<DailyManager>.Instance.UserJoinEventFromPromo)) {
			// 1. if get UserJoinEventFromPromo, set it to centercell
			// 2. then set UserJoinEventFromPromo = string.Empty
			foreach (EventCell cell in m_eventList.cells) {
				if (cell.data.id == SingletonComponent<DailyManager>.Instance.UserJoinEventFromPromo) {
					centerCell = cell;
					// The promo id is cleared here, so it is used only once.
					SingletonComponent<DailyManager>.Instance.UserJoinEventFromPromo = string.Empty;
					break;
				}
			}
			if (centerCell == null) {
				centerCell = m_eventList.cells[m_eventList.cells.Count - 1];
				SingletonComponent<DailyManager>.Instance.UserJoinEventFromPromo = string.Empty;
			}
		} else {
			centerCell = m_eventList.cells[m_eventList.cells.Count - 1];
		}
		DungeonEventStruct nextEvent = dm.NextDungeonEvent;
		if (nextEvent != null) {
			foreach (EventCell cell in m_eventList.cells) {
				if (cell.data == null)
					continue;
				if (cell.data.id == nextEvent.id) {
					centerCell = cell;
					break;
				}
			}
		}
		OnCenterCell (centerCell, true);

		NBUIGridFX fx = m_eventList.GetComponent<NBUIGridFX>();
		if (fx)
			fx.OnScrollBarChanged (null);

		// centerCell falls back to the last cell if the promoted id matched no cell.
		StartCoroutine (ShowCells (centerCell.cellIndex));
		OnUpdateCountDownTimer ();
	}

	/// <summary>
	/// While the tutorial is enabled, every countdown is hidden. Otherwise each visible cell is
	/// refreshed; the |= operator makes sure every cell is refreshed rather than stopping early.
	/// The refresh is rescheduled in 60 only if some cell still has time left.
	/// </summary>
	void OnUpdateCountDownTimer ()
	{
		if (null == m_countDownTimer) {
			m_countDownTimer = gameObject.AddComponent<NBTimer>();
		}

		if (null != m_countDownTimer) {
			bool countdown = false;

			TutorialManager tMgrInstance = SingletonComponent<TutorialManager>.Instance;

			if (null != m_eventList) {
				int cnt = m_eventList.visibleCells.Count;
				if (tMgrInstance != null && tMgrInstance.enabled == true) {
					for (int i = 0; i < cnt; i++) {
						EventCell cell = m_eventList.visibleCells [i];
						cell.ShowCountDownTimer (false);
					}
				} else {
					for (int i = 0; i < cnt; i++) {
						EventCell cell = m_eventList.visibleCells [i];
						countdown |= cell.RefreshCountDownTimer ();
					}
				}
			}
			if (countdown) {
                m_countDownTimer.CountDown (60, "OnUpdateCountDownTimer");
			}
		}
	}

    /// <summary>
    /// Waits one frame, then reveals up to seven cells around the index with tweens spaced 0.1
    /// seconds apart. For example, index 1 of 10 cells gives cells 0 to 4. The remaining cells are
    /// then unhidden without a tween.
    /// </summary>
    IEnumerator ShowCells(int currentIndex) {
        yield return null;
        int count = m_eventList.cells.Count;
        int start = currentIndex - 3;
        int end = currentIndex + 3;
        if (start < 0) start = 0;
        if (end > count - 1) end = count - 1;
        for (int i = start; i <= end; ++i) {
            EventCell cell = m_eventList.cells[i];
            TweenCell tc = cell.GetComponent<TweenCell>();
            tc.Init();
            cell.hidden = false;
            tc.OnEnter();
            yield return new WaitForSeconds(0.1f);
        }
        for (int i = 0; i < count; ++i) {
            EventCell cell = m_eventList.cells[i];
            if (cell.hidden)
                cell.hidden = false;
        }
    }

    /// <summary>
    /// The selected cell grows to 1.5 times its size over 0.1 seconds, while its neighbors in the
    /// window shrink to zero over 0.25 seconds, staggered. After waiting for the last exit
    /// duration, every cell is hidden.
    /// </summary>
    IEnumerator HideCells(int currentIndex) {
        int count = m_eventList.cells.Count;
        int start = currentIndex - 3;
        int end = currentIndex + 3;
        if (start < 0) start = 0;
        if (end > count - 1) end = count - 1;
        float lastExitDelay = 0.0f;
        EventCell curr = m_eventList.cells[currentIndex];
        TweenCell t = curr.GetComponent<TweenCell>();
        t.exitScale = Vector3.one * 1.5f;
        t.exitDuration = 0.1f;
        t.OnExit();
        lastExitDelay = t.exitDuration;
        for (int i = start; i <= end; ++i) {
            if (i == currentIndex)
                continue;
            EventCell cell = m_eventList.cells[i];
            TweenCell tc = cell.GetComponent<TweenCell>();
            tc.exitScale = Vector3.zero;
            tc.exitDuration = 0.25f;
            tc.OnExit();
            lastExitDelay = tc.exitDuration;
            yield return new WaitForSeconds(0.1f);
        }
        yield return new WaitForSeconds(lastExitDelay);
        for (int i = 0; i < count; ++i) {
            EventCell cell = m_eventList.cells [i];
            cell.hidden = true;
        }
    }

    /// <summary>
    /// The target x is the negative of index times (cell width plus spacing); for example, index 2,
    /// width 200 and hSpace 10 give -420. An immediate move shifts the clip range opposite to the
    /// panel move so the clipped area stays in place.
    /// </summary>
    void OnCenterCell(EventCell cell, bool immediate = false) {
        m_currentCell = cell;
        GameObject container = m_eventList.transform.parent.gameObject;
        Vector3 pos = container.transform.localPosition;
        int index = Mathf.Clamp(cell.cellIndex, 0, m_eventList.cells.Count - 1);
        pos.x = -(index * (cell.width + m_eventList.hSpace));
        if (immediate) {
            UIPanel panel = container.GetComponent<UIPanel>();
            Vector3 offset = pos - panel.transform.localPosition;
            Vector4 clip = panel.clipRange;
            clip.x -= offset.x;
            clip.y -= offset.y;
            panel.clipRange = clip;
            panel.transform.localPosition = pos;
        } else {
            // If the target is less than one cell width away, no spring is started and m_spring
            // keeps its earlier value.
            if (Mathf.Abs(pos.x - container.transform.localPosition.x) < cell.width)
                return;
            m_spring = SpringPanel.Begin(container, pos, 13.0f);
        }
    }

    /// <summary>
    /// The click is forwarded to the grid first. m_clicked then lets only the first click start a
    /// selection until ResetClicked or Reset clears it.
    /// </summary>
    void OnEventCellEvent(EventCell cell) {
		m_eventList.SendMessage ("OnClick", null, SendMessageOptions.DontRequireReceiver);
        if (m_clicked)
            return;
        m_clicked = true;
        StartCoroutine(DoSelectCell(cell));
    }

    IEnumerator DoSelectCell(EventCell cell) {
            yield return null;

            OnCenterCell(cell);

            // Waits until the centering spring finishes.
            if (m_spring) {
                while (m_spring.enabled) {
                    // wait for centering
                    yield return null;
                }
            }

			// If this exit is taken, m_clicked stays set and further clicks are ignored.
			if (SingletonComponent<PlayerDataManager>.Instance == null
				|| UIPopupController.Instance == null) {
				yield break;
			}
         
            // do menu transition
            Messenger<EventCell>.Invoke("dungeon_select_event", cell);
            eventTarget.SendMessage("OnEventCellEvent", cell, SendMessageOptions.DontRequireReceiver);
    }
}
