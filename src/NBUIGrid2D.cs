using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Generic 2D UIGrid, support dynamic add/remove items at runtime, you MUST use this class as base class.
/// About the grid's direction, currently only support column direction and row direction.If your design requires grid in both row and column
/// direction, you can reference the way we implement row direction in its subclass.
/// note: don't change axis position (x,y) directly, because we always assume the grid's axis is at (0,0), if you need change the axis, just change the
/// its child's localPosition.
/// </summary>
/// <typeparam name="T">
/// A <see cref="T"/> the type this cell used to holding its data.
/// </typeparam>
/// <typeparam name="Data">
/// A <see cref="Data"/>  the real data source array.
/// </typeparam>
public class NBUIGrid2D<T,Data>:MonoBehaviour where T:NBUIGridCell<Data> where Data:class{
  public T cellPrefab;
  public int maxRow;
  public int maxCol;
  public float vSpace;
  public float hSpace;
  
  private UIDraggablePanel m_panel;
  
  public bool NeedToExtendCell;

  //all cell
  protected List<T> m_allCells = new List<T>();
  
  //all cell that is visible
  protected List<T> m_visibleCells = new List<T>();
  
  // all data source
  private List<Data> _data = new List<Data>();

  public List<T> cells{
    get {
      return m_allCells;
    }
  }

  public List<T> visibleCells {
    get {
      return m_visibleCells;
    }
  }
  
  protected virtual void Awake(){    
    // Needs a parent transform; the draggable panel is searched for from the parent upwards.
    m_panel = NGUITools.FindInParents<UIDraggablePanel>(transform.parent.gameObject);
    Dbg.Assert(m_panel, "Missing reference.");
  }
  
  /// <summary>
  /// Clear all caches and all cell,this will reset the grid.
  /// </summary>
  public void Clear(){
    foreach(T item in m_allCells){
      if (item != null) {
        // DestroyImmediate removes cells at once, so Reposition below sees no leftover children.
        DestroyImmediate(item.gameObject);
      }
    }
    m_allCells.Clear();
    m_visibleCells.Clear();
    
    _data.Clear();
    //make sure grid is right,for example: reset grid's pos if it was dragged away.
    Reposition(false);
  }
  
  public void AddData(Data data){
    _data.Add(data);
  }

  public void RemoveData(Data data){
    if(_data.Contains(data)){
      _data.Remove(data);
    }
  }

  public void Hide(T p_cell){
    if (null == p_cell)
      return;
    // Hidden cells stay in m_allCells but leave the visible list, so Reposition closes the gap
    // they leave.
    m_visibleCells.Remove(p_cell);//need to remove it before DeactiveCell.
    p_cell.gameObject.SetActiveRecursively(false);
  }
  
  public void Remove(T p_cell){
    if (p_cell == null) return;
    
    //remove it from grid, and reposition.
    m_allCells.Remove(p_cell);
    m_visibleCells.Remove(p_cell);
    DestroyImmediate(p_cell.gameObject);
    Reposition(false);    
  }

  /**
   * The list should be sorted from small to big
   */
  public void RemoveCells(List<T> p_cells, bool p_reposition = true){
    if (p_cells == null) return;
    var count = p_cells.Count;

    // Walks backwards from the end; every listed cell must be non-null, since its gameObject is
    // destroyed.
    for (var i = count - 1; i >= 0; i--){
      var current = p_cells[i];
      m_allCells.Remove(current);
      m_visibleCells.Remove(current);
      DestroyImmediate(current.gameObject);
    }

    if (p_reposition){
      Reposition(false);
    }
  }
  
  /**
  * It will reposition every cells according to their array index, 
  */
  public void Reposition(bool p_includeInactive = false){
    int index = 0;
    foreach(T cell in m_visibleCells){
      // Positions come from the count of cells placed so far, not the list index, so skipped null
      // or inactive cells leave no gaps.
      if (cell == null || (!p_includeInactive && !cell.gameObject.active)) continue;
      float savedZ = cell.transform.localPosition.z;
      if (maxRow == 1 && maxCol == 0) {
        cell.col = index;
        cell.transform.localPosition = new Vector3(cell.col * (cell.width + hSpace), 0, savedZ);
      } else if (maxRow == 0 && maxCol == 1) {
        cell.row = index;
        cell.transform.localPosition = new Vector3(0, -cell.row * (cell.height + vSpace), savedZ);
      } else {
        cell.col = index % maxCol;
        // Row-major: with maxCol 4, index 9 is column 1, row 2.
        cell.row = (int) index / maxCol;
        cell.cellIndex = index;
        Vector3 pos = Vector3.zero;
        pos.x = cell.col * (cell.width + hSpace);
        pos.y = -cell.row * (cell.height + vSpace);
        pos.z = savedZ;
        cell.transform.localPosition = pos;
      }
      index++;
    }
  }
  
  public T AddCell(float p_cusWidth = 0, float p_cusHeight = 0){
		T cell = Instantiate(cellPrefab) as T;
		int cellIndex = m_allCells.Count;
		cell.cellIndex = cellIndex;
		// Data must have been added before the cell: the n-th cell takes _data[n], counted over
		// all cells, hidden included, so a missing entry throws.
		cell.data = _data[cellIndex];
		// z is read before reparenting and written back into the new local position.
		float savedZ = cell.transform.localPosition.z;
		cell.transform.parent = this.transform;
		cell.transform.localScale = Vector3.one;
		
		//layer task:set layer to cell's children recursively so UICamera will catch the correct layer(UICamera has a raycast bug)
		cell.SetLayerRecursively(this.gameObject.layer);
		
		//because the active cells always be recycled in m_visibleCells, so the pos index should also take m_visibleCell in account.
		int posIndex = m_visibleCells.Count;
		m_allCells.Add(cell);
		m_visibleCells.Add(cell);
		
		// Custom width or height applies only to the single row or column layouts; the grid layout
		// always uses the measured cell size.
		if (maxRow == 1 && maxCol == 0) {
			cell.col = posIndex;
			if(p_cusWidth>0){
				cell.transform.localPosition = new Vector3(cell.col * (p_cusWidth + hSpace), 0, savedZ);				
			}else{
				cell.transform.localPosition = new Vector3(cell.col * (cell.width + hSpace), 0, savedZ);
			}
		} else if (maxRow == 0 && maxCol == 1) {
			cell.row = posIndex;
			if(p_cusHeight>0){
				cell.transform.localPosition = new Vector3(0, -cell.row * (p_cusHeight + vSpace), savedZ);					
			}else{
				cell.transform.localPosition = new Vector3(0, -cell.row * (cell.height + vSpace), savedZ);
			}
		} else {
			cell.col = posIndex % maxCol;
			cell.row = (int) posIndex / maxCol;
			Vector3 pos = Vector3.zero;
			pos.x = cell.col * (cell.width + hSpace);
			pos.y = -cell.row * (cell.height + vSpace);
			pos.z = savedZ;
			cell.transform.localPosition = pos;
		}
		
		BoxCollider coll = cell.collider as BoxCollider;
		if (NeedToExtendCell && null != coll) {
			Vector3 spaceBetween = Vector3.zero;
			if(hSpace > 0){
				spaceBetween.x = hSpace;
			}
			if(vSpace > 0){
				spaceBetween.y = vSpace;
			}
			Bounds b = coll.bounds;
			// The collider is sized to the cell plus the spacing, e.g. 100 by 40 with hSpace 10
			// gives 110 by 40, so the gaps between cells still register hits.
			b.size = new Vector3(cell.width, cell.height, 1f);
			b.Expand(spaceBetween);
			coll.size = b.size;
		}
		return cell;
  }
}
