/*
 * Lays out the current city's unlocked dungeons as a horizontal strip of cells and rebuilds it
 * only when the city changes. It then scrolls to the next dungeon and staggers cell animations in
 * around it. A click sets m_clicked, centres the cell, waits for the spring scroll and forwards
 * the cell to eventTarget. The latch is released by a dungeon_select_cancel message or by Reset on
 * disable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DungeonSelectPanel : NBUIMenuPanel
{
	public DungeonGrid dungeonList;
	
	public UISprite container;
	
	public Component eventTarget;
	
	public SetInfoPanel m_SetInfoPanelTemplate;
	
	private SetInfoPanel m_setInfoPanel;
	
	/// <summary>
	/// City whose cells are currently built; a different CurrentCity triggers a rebuild.
	/// </summary>
	private CityDbStruct m_currentCity;
	
	private UIDraggablePanel m_scrollView;
	
	private SpringPanel m_spring;
	
	/// <summary>
	/// Blocks a second selection until ResetClick or Reset runs.
	/// </summary>
	private bool m_clicked;
	
	/// <summary>
	/// Last centred cell, from which exit animations start.
	/// </summary>
	DungeonCell m_currentCell;
	
	void OnEnable()
	{
		Messenger.AddListener("dungeon_select_cancel", ResetClick);
		Init();
	}
	
	void OnDisable()
	{
		if (m_setInfoPanel != null)
		{
			DestroyImmediate(m_setInfoPanel.gameObject);
			m_setInfoPanel = null;
		}

		Messenger.RemoveListener("dungeon_select_cancel", ResetClick);
		Reset();
	}
	
	void Awake()
	{
		m_scrollView = dungeonList.transform.parent.GetComponent<UIDraggablePanel>();
		// A drag pad prefab is laid over the panel at unit scale and linked to the child
		// UIDraggablePanel, so drags on it scroll the strip. If the prefab is missing, the panel
		// is left without a pad.
		GameObject prefabObject = Resources.Load("UI/Prefabs/Generic/DragPad") as GameObject;
		if (prefabObject)
		{
			GameObject go = GameObject.Instantiate(prefabObject, Vector3.zero, Quaternion.identity) as GameObject;
			if (go)
			{
				go.transform.parent = gameObject.transform;
				go.transform.localScale = Vector3.one;
				go.transform.localPosition = Vector3.zero;
				UIDragPanelContents dragContents = go.GetComponent<UIDragPanelContents>();
				UIDraggablePanel draggablePanel = gameObject.GetComponentInChildren<UIDraggablePanel>();
				if (dragContents && draggablePanel)
				{
					dragContents.draggablePanel = draggablePanel;
				}
			}
		}
	}
	
	public override void Reset()
	{
		m_clicked = false;
		// Cells are hidden but kept, and Init reuses them while the city is unchanged.
		for (int ii = dungeonList.cells.Count, i = 0; i < ii; ++i)
		{
			var cell = dungeonList.cells[i];
			cell.hidden = true;
		}
	}

	public override void OnExitTransition()
	{
		if(m_currentCell == null)
		{
			return;
		}
		StartCoroutine(HideCells(m_currentCell.cellIndex));
	}

	#region Event Listeners
	private void Init()
	{
		if (SingletonComponent<DungeonManager>.Instance == null)
			return;
		
		CityDbStruct currentCity = SingletonComponent<DungeonManager>.Instance.CurrentCity;
		// The city background is shown on every enable, even when the cells are reused.
		MenuBackground3D.Instance.ShowBackground(currentCity.element, true);
		
		if (m_currentCity == null || currentCity.id != m_currentCity.id)
		{
			List<DungeonManager.DungeonStruct> unlocdungeons = SingletonComponent<DungeonManager>.Instance.GetAllUnlockedDungeonsOfCity(currentCity);
			
			int count = unlocdungeons.Count;
			// No unlocked dungeons leaves the previous cells and the cached city in place.
			if (count <= 0)
				return;
		
			dungeonList.Clear();
			
			int dungeonCount = 0;
			float iconSpriteCutRatio = 0.931f;
			foreach (DungeonManager.DungeonStruct data in unlocdungeons)
			{
				data.number = ++dungeonCount;
				dungeonList.AddData(data);
				DungeonCell cell = dungeonList.AddCell(0f, 0f);
				// The dungeon whose boss is the last entry of the city's boss list is flagged
				// m_IsLastInCity and given the city icon.
				if (data.dungeon.boss_id == currentCity.dungeonBosses[currentCity.dungeonBosses.Count - 1])
				{
					Dbg.LogEx("This dungeon's boss id is same with the City's boss id: {0} , show the boss icon", Dbg.NBLogType.COMMON_LOG, data.dungeon.boss_id);
					cell.m_IsLastInCity = true;
					cell.SetElementIcon(currentCity.iconSpriteName);
					cell.SetElementIconCutRatio(iconSpriteCutRatio);
				}
				cell.m_eventTarget = this;
				cell.hidden = true;
                cell.gameObject.AddComponent<TweenCell>();
			}
			// Spacing is the first cell's collider width in UI units. For example, 5 cells 200
			// apart span 800; the background is 800 plus 1.5 BASE_WIDTH wide and centred at 400.
			float intervalX = dungeonList.cells[0].collider.bounds.size.x / GLOBAL.UI_SCALE_FACTOR;
			float _width = (count - 1) * intervalX;
			float backgroundWidth = _width;
			if(count>1)
				backgroundWidth+= GLOBAL.BASE_WIDTH * 1.5f;
			container.transform.localScale = new Vector3(backgroundWidth, 10f, 1f);
			container.transform.localPosition = new Vector3(_width * 0.5f, 0f, 0f);
			m_currentCity = currentCity;
		}
		
		if (dungeonList.cells.Count <= 0)
			return;
		
		//reset position
		ResetPanelPosition();
		
		
		//center current
		DungeonCell cellToCenter = dungeonList.cells[dungeonList.cells.Count - 1];
		// The last cell is the default target; it is replaced by the cell of
		// DungeonManager.NextDungeon when one matches, and cells without data are skipped.
		DungeonDbStruct nextDungeon = SingletonComponent<DungeonManager>.Instance.NextDungeon;
		if (nextDungeon != null)
		{
			foreach (DungeonCell c in dungeonList.cells)
			{
				if (c.data == null || c.data.dungeon == null)
				{
					continue;
				}
				if (c.data.dungeon.id == nextDungeon.id)
				{
					cellToCenter = c;
					break;
				}
			}
		}
		
		OnCenterCell(cellToCenter, true);
		
		NBUIGridFX gridFX = dungeonList.GetComponent<NBUIGridFX>();
		if (gridFX)
		{
			gridFX.OnScrollBarChanged(null);
		}
		
		StartCoroutine(ShowCells(cellToCenter.cellIndex));
	}	
	
	void CreateAndShowSetInfoPanel(SetInformation p_setInfo)
	{
		GameObject panelObj = GameObject.Instantiate(m_SetInfoPanelTemplate.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
		if (panelObj != null)
		{
			panelObj.transform.parent = this.transform;
			panelObj.transform.localPosition = new Vector3(0.0f, -140.0f, 0.0f);
			panelObj.transform.localScale = Vector3.one;
			
			m_setInfoPanel = panelObj.GetComponent<SetInfoPanel>();
			if (m_setInfoPanel != null)
			{
				m_setInfoPanel.Show();
				m_setInfoPanel.SetSetInfo(p_setInfo);
			}
		}
	}
	
	void ResetPanelPosition()
	{
		// Stops the spring, then moves the panel back to x 0 while shifting clipRange the opposite
		// way, so the visible window stays put as the content returns to its start. For example, a
		// panel at -600 moves by 600 and clipRange.x drops by 600.
		m_scrollView.DisableSpring();
		Vector3 pos = m_scrollView.transform.localPosition;
		pos.x = 0;
		UIPanel clippingPanel = m_scrollView.GetComponent<UIPanel>();
		Vector3 delta = pos - clippingPanel.transform.localPosition;
		Vector4 range = clippingPanel.clipRange;
		range.x -= delta.x;
		range.y -= delta.y;
		clippingPanel.clipRange = range;
		clippingPanel.transform.localPosition = pos;
	}
	
	
	IEnumerator ShowCells(int currentIndex)
	{
		yield return null; //wait for 1 frame for panel clipping to reset first
		
		int count = dungeonList.cells.Count;
				
		// Only cells within three of the centre animate; for example, index 1 of 10 gives 0 to 4
		// after clamping.
		int start = currentIndex - 3;
		int end = currentIndex + 3;
		
		if (start < 0)
		{
			start = 0;
		}
		
		if (end > count - 1)
		{
			end = count - 1;
		}
		
		for (int i = start; i <= end; ++i)
		{
			DungeonCell c = dungeonList.cells[i];
			c.SetLock();
		}
		
		// Each cell in the window starts its enter tween 0.1 s after the previous one, and cells
		// outside it are then shown at once.
		for (int i = start; i <= end; ++i)
		{
			DungeonCell c = dungeonList.cells[i];
			TweenCell tc = c.GetComponent<TweenCell>();
			tc.Init();
			c.hidden = false;
			tc.OnEnter();
			yield return new WaitForSeconds(0.1f);
		}
		
		for (int i = 0; i < count; ++i)
		{
			DungeonCell c = dungeonList.cells[i];
			c.SetLock();
			if (c.hidden)
				c.hidden = false;
		}
	}
	
	IEnumerator HideCells(int currentIndex)
	{
		int count = dungeonList.cells.Count;
		int start = currentIndex - 3;
		int end = currentIndex + 3;

		if (start < 0)
		{
			start = 0;
		}
		
		if (end > count - 1)
		{
			end = count - 1;
		}


		// The selected cell gets exitScale 1.5 over 0.1 s, while its neighbours scale to zero over
		// 0.25 s, 0.1 s apart. For example, index 5 of 10 has six neighbours, so every cell is
		// hidden after 0.6 s plus 0.25 s.
		float lastExitDelay = 0f;
		DungeonCell curr = dungeonList.cells[currentIndex];
		TweenCell t = curr.GetComponent<TweenCell>();
		t.exitScale = Vector3.one * 1.5f;
		t.exitDuration = 0.1f;
		t.OnExit();
		lastExitDelay = t.exitDuration;
		
		for(int i = start; i<= end; i++)
		{
			if(i == currentIndex)
			{
				continue;
			}
			
			DungeonCell cell = dungeonList.cells[i];
			TweenCell tc = cell.GetComponent<TweenCell>();
			tc.exitScale = Vector3.zero;
			tc.exitDuration = 0.25f;
			tc.OnExit();
			lastExitDelay = tc.exitDuration;
			
			

			yield return new WaitForSeconds(0.1f);
		}
		
		yield return new WaitForSeconds(lastExitDelay);
		
		for(int i = 0; i< count; i++)
		{
			DungeonCell cell = dungeonList.cells[i];
			cell.hidden = true;
		}
		
		
		yield break;
	}
	
	
	void OnCenterCell(DungeonCell cell, bool immediate = false)
	{
		m_currentCell = cell;
        GameObject go = dungeonList.transform.parent.gameObject;
        Vector3 target = go.transform.localPosition;
        int index = Mathf.Clamp(cell.cellIndex, 0, dungeonList.cells.Count - 1);
        // Target x is minus the index times the cell width plus spacing; for example, index 3,
        // width 200 and hSpace 20 give -660.
        target.x = -(float)index * (cell.width + dungeonList.hSpace);

        // Immediate moves use the same clipRange compensation as ResetPanelPosition. Animated
        // moves shorter than one cell width are skipped, leaving m_spring as it was.
        if (immediate)
        {
            UIPanel panel = go.GetComponent<UIPanel>();
            Vector3 offset = target - panel.transform.localPosition;
            Vector4 clipRange = panel.clipRange;
            clipRange.x -= offset.x;
            clipRange.y -= offset.y;
            panel.clipRange = clipRange;
            panel.transform.localPosition = target;
        }
        else if (Mathf.Abs(target.x - go.transform.localPosition.x) >= (cell.width))
        {
            m_spring = SpringPanel.Begin(go, target, 13f);
        }
    }
	
	void OnButtonClick(GameObject source)
	{
		
	}
	
	void OnDungeonCellEvent(DungeonCell cell)
	{
		// The grid is told of every click, including ones the latch then ignores.
		dungeonList.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
		if (m_clicked)
			return;
		m_clicked = true;
		
		if (cell.CheckIfLocked())
		{
			// Locked cells release the latch at once so another cell can be tried.
			m_clicked = false;
			return;
		}
		Messenger.Invoke("dungeon_select");
		StartCoroutine(DoSelectCell(cell));
	}

	void ResetClick()
	{
		m_clicked = false;
	}

	#endregion


	#region Routines

	/// <summary>
	/// Waits a frame, centres the cell, then polls until m_spring is disabled before handing the
	/// cell to eventTarget.
	/// </summary>
	IEnumerator DoSelectCell(DungeonCell cell)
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
		
		eventTarget.SendMessage("OnDungeonCellEvent", cell, SendMessageOptions.DontRequireReceiver);
	}
	#endregion


}
