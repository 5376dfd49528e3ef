using UnityEngine;

/// <summary>
/// This is the generic grid's cell holding data.In most of our UI, it is recommended all 
/// grid's cell has fixed width and height, so we can set default width/height(from sprite) for these grid's cell.
/// Hence we never need to calculate the width/height at runtime which can reduce logical complexity.
/// All the grid's cell MUST be a instance of this class, and the member data "width, height" are initialised from sprite.
/// </summary>
/// <typeparam name="T">
/// A <see cref="T"/> which user want this grid's cell to holding. Note it must be reference type(class).
/// </typeparam>
public class NBUIGridCell<T> : MonoBehaviour where T : class{
  [SerializeField]
  [HideInInspector]
  public int row;
  
  [SerializeField]
  [HideInInspector]
  public int col;
  
  [SerializeField]
  [HideInInspector]
  public float width;
  
  [HideInInspector]
  [SerializeField] 
  public float height;

  [SerializeField]
  [HideInInspector]
  public int cellIndex;

  protected T m_data;

  public virtual T data {
    set {
      m_data = value;
    }
    get {
      return m_data;
    }
  }
  protected virtual void Awake(){
    Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform);
    width = b.size.x;
    height = b.size.y;
    //compute bounds for builtin boxcollider based on width/height
    BoxCollider boxCollider = collider as BoxCollider;
    if (boxCollider) {
	    // Encapsulate works on the copy that bounds returns, so the collider itself is not resized
	    // here.
	    boxCollider.bounds.Encapsulate(b);
    }
  }
  
  protected virtual void Start(){
    // Removes any UIPanel on the cell so it is drawn by the grid's panel rather than its own.
    Destroy(GetComponent<UIPanel>());
  }

  public virtual void SetLayerRecursively( int layer ){
    // Passing true also covers inactive children, so hidden parts get the layer as well.
    Transform[] allChildren = GetComponentsInChildren<Transform>(true);
    foreach (Transform child in allChildren) {
        child.gameObject.layer = layer;
    }
  }
}
