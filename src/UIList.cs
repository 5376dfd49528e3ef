using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Lays out clones of the template in a row-major grid under this transform and turns drag
/// scrolling on only when the cell count exceeds m_maxItemBeforeScroll.
/// </summary>
public class UIList : MonoBehaviour {
	public GameObject template;
	protected GameObject[] m_itemArray;
	public bool m_codePopulated = false;
	public int m_offset;
	public bool m_useDefaultSize = true;
	/// <summary>
	/// Since the scroll down up left right are following the parent x,y, z.
	/// </summary>
	private Vector2 m_defaultScale = Vector2.up;

	#region Offset percalculated
	public int m_defaultWidth;
	public int m_defaultHeight;
	#endregion

	public int maxItemCount;
	public int maxRows;
	public int maxColumns;
	public int spacingHorizontal = 0;
	public int spacingVertical = 0;
	public int padding = 0;
	public UIWidget background;
	
	/// <summary>
	/// The UI camera.
	/// </summary>
	public UICamera uiCamera;

	/// <summary>
	/// The scroll size should always be the number of item when you intend to get them overlap each other.
	/// </summary>
	public int m_maxItemBeforeScroll;
	private bool m_allowScroll = false;
	
	/// <summary>
	/// The scrolling layer.
	/// </summary>
	public static string ScrollingLayer = "Scrolling";
	private bool m_started = false;
	
	public GameObject[] ListData{
		get {return m_itemArray;}
		set {m_itemArray = value;}
	}
	
	void OnEnable () {
		if (!m_started){
			return;
		}
	}
	
	/// <summary>
	/// Start with the default size.
	/// </summary>
	public virtual void Start() {
		m_started = true;
		
		// Without a template nothing can be cloned, so the whole list is switched off rather than
		// left half built.
		if (template == null){
			Dbg.LogError("No template given. Disable List.", Dbg.NBLogType.COMMON_ERROR);
			this.gameObject.SetActiveRecursively(false);
			this.enabled = false;
			return;
		}

		// This is mandatory to get the right calculation.
		// The right calculation would be : m_defaultScroll = -1 for x,y in down and left, and 1 in up and right, z is always 1.
		UIDragCamera scroll = template.GetComponent<UIDragCamera>();
		// The drag scale is read from the template once here and reused by AllowScrolling whenever
		// scrolling is on.
		if (scroll != null){
			m_defaultScale = new Vector2(scroll.scale.x, scroll.scale.y);
		}

		// When code populates the list, m_itemArray is not allocated here; callers must use Resize
		// before AddCells, which returns null while the array is null.
		if (m_codePopulated){
			// Use code to populate, do not use scripts to do. This will save time.
			return;
		}
		
		m_itemArray = new GameObject[maxItemCount];
		
		UpdateTable();
		SetScrollSize(m_maxItemBeforeScroll);
	}
	
	public void SetScrollSize( int _sizeToScroll ){		
		m_maxItemBeforeScroll = _sizeToScroll;
		AllowScrolling();
	}

	/// <summary>
	/// Resize List with p_size cells.
	/// </summary>
	/// <param name='p_size'>
	/// P_size is the total number of cells.
	/// </param>
	/// <param name='p_rowNumber'>
	/// P_row number.
	/// </param>
	/// <param name='p_columnNumber'>
	/// P_column number.
	/// </param>
	/// <param name='_scrollSize'>
	/// _scroll size is the number of cells above which scrolling is allowed.
	/// </param>
	public void Resize( int p_size, int p_rowNumber, int p_columnNumber, int _scrollSize){
		// Destroys the old cells first; ResetData walks maxItemCount, so it must run before
		// maxItemCount is overwritten below.
		ResetData();
		
		m_itemArray = new GameObject[p_size];
		maxItemCount = p_size;
		maxRows = p_rowNumber;
		maxColumns = p_columnNumber;
		
		Dbg.Log("Resize UIList with total size : "+p_size+" number of rows : "+p_rowNumber+" number of Columns : "+p_columnNumber, Dbg.NBLogType.COMMON_LOG);
		
		UpdateTable();
		SetScrollSize(_scrollSize);
	}
	
	/// <summary>
	/// Resorting the UIList.
	/// </summary>
	/// <param name='_sortedList'>
	/// The sorted list.
	/// </param>
	public void RepositionCells(GameObject[] _sortedList){
		if ( _sortedList == null){
			Dbg.LogWarn("The given sorted list is null.", Dbg.NBLogType.COMMON_WARNING);
			return;
		}
		
		// Cells are placed row-major: with maxColumns 3, index 4 lands at row 1, column 1.
		for (int i=0; i<maxRows; i++){
			for (int j=0; j<maxColumns; j++){
				int index = i*maxColumns+j;
				// A list shorter than rows times columns only ends the current row; later rows
				// still loop, but every index there is past the end as well.
				if (index < 0 || index >= _sortedList.Length){
					break;
				}
				
				GameObject cell = _sortedList[index];
				Transform t = cell.transform;
				#region Position calculation
				t.localPosition = new Vector3(j * (m_defaultWidth+m_offset), -i * (m_defaultHeight+m_offset), 0);
				#endregion
			}
		}
	}

	public List<GameObject> AddCells(int _addCell){
		if (template == null){
			return null;
		}
		if (m_itemArray == null){
			return null;
		}

		List<GameObject> cellAdded = new List<GameObject>();

		Transform myTransform = this.transform;
		List<GameObject> cells = new List<GameObject>(m_itemArray);

		// A negative count removes that many cells from the end, e.g. -2 on 5 cells leaves 3, and
		// maxRows becomes ceil(3 / maxColumns).
		if (_addCell < 0){
			// Removing more cells than exist returns null and changes nothing.
			if (Mathf.Abs(_addCell) > m_itemArray.Length){
				return null;
			}
			for (int i=cells.Count + _addCell; i<cells.Count; i++){
				GameObject destroyCell = cells[i];
				if (destroyCell != null){
					Destroy(destroyCell);
					destroyCell = null;
				}
			}
			cells.RemoveRange(cells.Count + _addCell, -_addCell);
			m_itemArray = cells.ToArray();
			maxRows = (int) Mathf.Ceil(((float) cells.Count) / maxColumns);
			maxItemCount += _addCell;
			Dbg.Log("Removed : "+(-_addCell)+" Cell counts : "+m_itemArray.Length+" MaxRow : "+maxRows, Dbg.NBLogType.COMMON_LOG);
			// On removal the returned list is always empty, and the list is neither repositioned
			// nor re-evaluated for scrolling.
			return cellAdded;
		}

		Dbg.Log("Adding : "+_addCell+" cells.", Dbg.NBLogType.COMMON_LOG);
		string text = string.Empty;

		// New cells continue after the last one: with 7 cells and 3 columns the first new cell
		// goes to row 2, column 1.
		int row = cells.Count / maxColumns;
		int column = cells.Count % maxColumns;
		text += "Starting Row : "+row+" ";
		Dbg.Log("Cell counts : "+m_itemArray.Length+"\nStarting row : "+row+" starting Column : "+column, Dbg.NBLogType.COMMON_LOG);

		for (int i=0; i<_addCell; i++){
			GameObject go = Instantiate(template) as GameObject;
			Transform t = go.transform;
			t.parent = myTransform;

			#region Position calculation
			if (m_useDefaultSize){
				t.localPosition = new Vector3(column * (m_defaultWidth+m_offset), -row * (m_defaultHeight+m_offset), 0);
			} else {
				t.localPosition = new Vector3((padding + (column + 0.5f) * spacingHorizontal), -padding - (row + 0.5f) * spacingVertical, 0);
			}
			#endregion

			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;

			#region Set data for UIDragButton and UIDragCamera (Make it as default script as an option)
			UIDragCamera ddC = go.GetComponent<UIDragCamera>();
			if (ddC){
				ddC.SetTransform();
				if (uiCamera){
					ddC.target = uiCamera.cachedCamera;
				}
				ddC.rootForBounds = this.transform;
			}
			#endregion

			column++;
			// Wraps to the next row once a row holds maxColumns cells.
			if (column % maxColumns == 0){
				column = 0;
				row++;
			}

			maxItemCount++;
			cells.Add(go);
			cellAdded.Add(go);
		}

		maxRows = (int) Mathf.Ceil(((float) cells.Count) / maxColumns);


		m_itemArray = cells.ToArray();

		// Reposition the list and scrolling.
		AllowScrolling();
		RepositionList();

		text += "Cell counts : "+m_itemArray.Length+" MaxRows : "+maxRows+" MaxItems : "+maxItemCount;
		Dbg.Log(text, Dbg.NBLogType.COMMON_LOG);

		return cellAdded;
	}
	
	void ResetData(){
		if (m_itemArray != null){
			// Relies on maxItemCount matching the array length; a larger value would index past
			// the end.
			for (int i=0; i<maxItemCount; i++){
				Destroy(m_itemArray[i]);
			}	
		}
	}
	
	/// <summary>
	/// Update the list table cells.
	/// Setting the position of each cell, create data for each cell, and save into m_itemArray
	/// </summary>
	public void UpdateTable() {
		if ( this.template == null ){
			return;
		}

		Dbg.Log("Updating List", Dbg.NBLogType.COMMON_LOG);
		int index = 0;
		Transform myTransform = this.transform;

		bool firstIteration = true;
		
		for (int i = 0; i < maxRows; ++i) {
			for (int j = 0; j < maxColumns; ++j) {
				GameObject go = Instantiate(template) as GameObject;
				go.name = index + string.Empty;
				
				go.SetActiveRecursively(true);
				
				// Only the first clone is measured; a child sprite whose name contains
				// "background" wins over the first sprite found.
				if (m_useDefaultSize && firstIteration){
					firstIteration = false;
					UISprite[] sprs = go.GetComponentsInChildren<UISprite>();
					UISprite spr = go.GetComponentInChildren<UISprite>();
					foreach (UISprite s in sprs){
						if (s.gameObject.name.ToLower().Contains("background")){
							spr = s;
						}
					}
					if (spr == null){
						Dbg.LogError("No UISprite found in the template.\nYou cannot use Default size, Please give the parameter for spacing horizontal, vertical and padding, and un-tick useDefaultSize.", Dbg.NBLogType.COMMON_ERROR);
					} else {
						// Cell size is the sprite's relative size times its local scale, truncated
						// to int, so a 0.5 by 120 sprite gives 60.
						m_defaultWidth = (int) (spr.relativeSize.x * spr.cachedTransform.localScale.x); 
						m_defaultHeight = (int) (spr.relativeSize.y * spr.cachedTransform.localScale.y);
						Dbg.Log ("Size width : "+m_defaultWidth+" height : "+m_defaultHeight+" with offset : "+m_offset, Dbg.NBLogType.COMMON_LOG);
					}
				}
				
				Transform t = go.transform;
				t.parent = myTransform;
				
				#region Position calculation
				if (m_useDefaultSize){
					t.localPosition = new Vector3(j * (m_defaultWidth+m_offset), -i * (m_defaultHeight+m_offset), 0);
				} else {
					t.localPosition = new Vector3((padding + (j + 0.5f) * spacingHorizontal), -padding - (i + 0.5f) * spacingVertical, 0);
				}
				#endregion
				
				t.localRotation = Quaternion.identity;
				t.localScale = Vector3.one;

				m_itemArray[index] = go;

				#region Camera Setting
				UIDragCamera dC = go.GetComponent<UIDragCamera>();
				if (dC){
					dC.SetTransform();
					if (uiCamera){
						dC.target = uiCamera.cachedCamera;
					}
					dC.rootForBounds = this.transform;
				}
				#endregion
				
				// Stops once maxItemCount cells exist even if rows times columns is larger; the
				// second check ends the outer loop too.
				if (++index >= maxItemCount) break;
			}
			if (index >= maxItemCount) break;
		}

		AllowScrolling();
		RepositionList();
	}

	/// <summary>
	/// Setting the scroll size.
	/// </summary>
	private void AllowScrolling(){
		if (m_itemArray == null) {
			return;
		}

		Vector2 scale = Vector2.up;
		// Scrolling turns on only when there are strictly more cells than m_maxItemBeforeScroll;
		// otherwise the drag scale is zeroed and the drag components are disabled.
		if (m_itemArray.Length > m_maxItemBeforeScroll){
			m_allowScroll = true;
			scale = m_defaultScale;
		} else {
			m_allowScroll = false;
			scale = Vector2.zero;
		}

		foreach (GameObject go in m_itemArray) {
			if (go == null) continue;
			UIDragCamera dC = go.GetComponent<UIDragCamera>();
			if (dC){
				dC.scale = scale;
				dC.enabled = m_allowScroll;
			}
		}
		if ( background != null ){
			UIDragCamera dc = background.gameObject.GetComponent<UIDragCamera>();
			if (dc != null){
				dc.scale = scale;
				dc.enabled = m_allowScroll;
			}
		}
	}
	
	/// <summary>
	/// When the list is finished with the modification, it should do the reposition.
	/// Use it every time you resize the list.
	/// </summary>
	public void RepositionList(){
		#region Dragging the list into the viewport
		// Does nothing while scrolling is off, so call AllowScrolling before this for the current
		// state to apply.
		if (!m_allowScroll) {
			return;
		}
		// Fakes a press, a large drag and a release on the first cell so the drag component pulls
		// the content back inside its bounds.
		if (m_itemArray != null && m_itemArray.Length > 1 && m_itemArray[0] != null){
			Dbg.Log("Reposition the list into the viewport.", Dbg.NBLogType.COMMON_LOG);
			m_itemArray[0].SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
			m_itemArray[0].SendMessage("OnDrag", new Vector2(5000, -5000), SendMessageOptions.DontRequireReceiver);
			m_itemArray[0].SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		}
		#endregion
	}
	
	public virtual void OnButtonClicked(GameObject p_gameObject){
		Dbg.LogError("Please override this in the drived class", Dbg.NBLogType.COMMON_ERROR);
	}
}
