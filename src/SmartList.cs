using UnityEngine;

/// <summary>
/// It exposes a convenient API to list cells (UIList).
/// </summary>
public class SmartList : MonoBehaviour
{
	// -- PUBLIC PROPERTIES ------------------------------
	
	/// <summary>
	/// Initial cells capacity.
	/// </summary>
	public int initialCapacity = 10;	
	
	/// <summary>
	/// Add cells when list limit is reached?
	/// </summary>
	public bool grow = true;
	
	/// <summary>
	/// How many cells will be created when list limit is reached?
	/// </summary>
	public int growCount = 10;
	
	/// <summary>
	/// Snap the list to cell boundaries when it is UIDragCamera released.
	/// </summary>
	public bool snap = true;
	
	/// <summary>
	/// Offset for snapping.
	/// </summary>
	public Vector2 snapOffset = Vector2.zero;
	
	public UIList list;
	
	/// <summary>
	/// Get the total cells count. AKA list capacity.
	/// </summary>
	public int Capacity
	{
		get
		{
			if (list != null)
				return list.ListData.Length;
			
			return 0;
		}
	}

	public int VisibleCellsCount
	{
		set
		{
			_visibleCellsCount = value;
			UpdateCollider();
			_lastVisibleCellsCount = _visibleCellsCount;
		}
		get
		{
			return _visibleCellsCount;
		}
	}
	
	// -- PRIVATE PROPERTIES ------------------------------
	
	/// <summary>
	/// Relevant for grow handling.
	/// </summary>
	UIDragCamera _viewport;
	bool _bouncing;
	bool _snapped;
	
	int _lastCapacity;
	int _lastVisibleCellsCount;

	int _visibleCellsCount;
	bool _init;
		
	// -- MONOBEHAVIOUR ------------------------------
	private void OnEnable()
	{
		Init();
	}
	
	private void OnDisable()
	{
		Reset();
	}
	
	private void Start()
	{
		Init();
	}

	private void Reset()
	{
		_init = false;
		_lastCapacity = 0;
		_lastVisibleCellsCount = _visibleCellsCount = 0;
	}

	private void Init()
	{
		// Protection
		if (_init)
			return;
		
		// The list is built once with initialCapacity cells; _init stops OnEnable and Start from
		// running this twice.
		list.Resize(initialCapacity, initialCapacity, 1, 3);
		_viewport = list.GetComponent<UIDragCamera>();
		
		if (list.ListData.Length > 0)
		{				
			UpdateCollider();
			
			// Disable cells at first init.
			foreach (GameObject listDataCell in list.ListData)
			{
				// All cells start inactive; AddVisibleCell switches them on one at a time.
				listDataCell.SetActiveRecursively(false);
			}
			
			_lastCapacity = list.ListData.Length;
		}

		_init = true;
	}
	
	public GameObject GetCellObjectAt(int index)
	{
		if (index < list.ListData.Length)
			return list.ListData[index];
		
		return null;
	}

	public GameObject AddVisibleCell()
	{		
		var index = _visibleCellsCount;
		_visibleCellsCount++;
		
		// Grows once the count reaches the length, so there is always at least one spare cell past
		// the last visible one.
		if (_visibleCellsCount >= list.ListData.Length)
		{
			Grow();
		}
		
		GameObject cell = GetCellObjectAt(index);
		
		cell.SetActiveRecursively(true);
		
		return cell;
	}	

	/// <summary>
	/// Refresh the list (in case of resizing)
	/// </summary>
	public void Refresh()
	{
		UpdateCollider();
	}
	
	/// <summary>
	/// Updates the list box to be the perfect size for its cells.
	/// </summary>
	void UpdateCollider()
	{
		// Skips when the count is unchanged; the VisibleCellsCount setter records the count only
		// after this runs.
		if (_lastVisibleCellsCount == _visibleCellsCount)
			return;
						
		BoxCollider box = list.collider as BoxCollider;
		Vector3 boxSize = box.size;
        if (list.ListData.Length > 0)
        {
			GameObject first = list.ListData[0];
			UISprite cellWidgets = first.GetComponentInChildren<UISprite>();
			if (cellWidgets)
			{
				Vector3 widgetScale = cellWidgets.cachedTransform.localScale;
				boxSize.x = widgetScale.x;
			}
        }
		// Height is one vertical spacing per visible cell, e.g. 4 cells at 120 spacing give 480.
		boxSize.y = 0f;

		Debug.LogWarning("Visible cells count = " + _visibleCellsCount);
        for(int i = 0 ; i < _visibleCellsCount ; i++)
        {
			boxSize.y += list.spacingVertical;
		}
		
		box.size = boxSize;
		
		// Move the collider so it starts from 0,0,0
		var col = box.center;
		// Centering at minus half the height puts the top edge at y 0, so the box grows downward
		// with the cells.
		col.y = -box.size.y * 0.5f;
		
		box.center = col;
	}
	
	/// <summary>
	/// When necessary it snaps to the cell boundary
	/// </summary>
	void Snap()
	{			
		var boundary = list.spacingVertical;
      		
		Vector3 offset = _viewport.target.transform.localPosition;
		offset.y -= snapOffset.y;
		// Rounds to the nearest cell step and adds half a step, e.g. spacing 100, offset 0, y 230
		// becomes 250.
		offset.y = (Mathf.RoundToInt(offset.y / boundary) + 0.5f) * boundary - snapOffset.y;
		
		_viewport.target.transform.localPosition = offset;
    }
	
	public void Grow()
	{
		list.AddCells(growCount);
		
		// Only cells added since the last grow are deactivated, so cells already in view stay
		// active.
		for (int i = _lastCapacity; i < list.ListData.Length; i++)
		{
			var it = list.ListData[i];
			it.SetActiveRecursively(false);
		}
		
		_lastCapacity = list.ListData.Length;
	}
	
	void NotifyGrow()
	{
		Debug.LogWarning("Grow list.");
	}
	
	void Update()
	{
		if (_viewport) {
		    if (grow) {
			    // Detect if scroll bottom reached.
			    if (!_bouncing) {
				    // Negative y offset means scrolling past the bottom; _bouncing limits this to
				    // once per overscroll.
				    if (_viewport.Offset.y < 0){
					    NotifyGrow();
					    _bouncing = true;
				    }
			    }
			    else if (_viewport.Offset.y >= 0){
				    _bouncing = false;
			    }
		    }
		
		    if (snap && !_snapped && _viewport.IsStopped())
		    {
			    _snapped = true;
			    _viewport.ForceStop();
			    Snap();
		    }
		    else if (_snapped && _viewport.IsPressed && _viewport.Momentum.sqrMagnitude > 0.01f)
		    {
			    _snapped = false;
		    }
		}
	}
}
