/*
 * Drives one armor-set tile in a horizontally scrolled collection and manages its texture memory.
 * Each enable finds the enclosing draggable panel once, then a tile judged off-screen deactivates
 * itself, while a visible one listens to the scroll bar so it can deactivate when scrolled away.
 * Visible tiles that are complete or special load their armor texture from Resources into a
 * material of their own; others show an incomplete placeholder. Disabling unsubscribes from the
 * scroll bar and unloads the texture, so only tiles near the view hold textures.
 */
using UnityEngine;

public class ArmorCollectionsCell : NBUIGridCell<ArmorSet>
{	
	public TiersStars		m_tierStarsPrefab;
	
	public UITexture		m_armorTexture;
	
	public UISprite			m_elementSprite;
	
	public UISprite			m_newFlagSprite;
	
	public UISprite			m_loadingSprite;

	public UILabel			m_completedLabel;

	public NBUILocalize		m_nameLabel;
	
	public UILabel			m_countLabel;
	
	public Transform		m_tierStarsSlot;
	
	public GameObject		m_incompleteSpriteGroup;	
	
	/// <summary>
	/// Created lazily from m_tierStarsPrefab by SetTierStars and reused afterwards.
	/// </summary>
	protected TiersStars	m_tierStars;
	
	protected bool			m_hidden = false;
	
	[SerializeField]
	private string 			debugPath;
	
	private Material		m_armorMaterial;
	
	private UIScrollBar 	m_scrollBar = null;
	
	private UIPanel			m_panel = null;

	/// <summary>
	/// Filled on the first write to hidden and never refreshed, so widgets added later are not
	/// toggled.
	/// </summary>
	private UIWidget[]		m_children = null;
		
	/// <summary>
	/// Multiplies the tile width to give how far outside the clip area a tile may sit and still
	/// count as visible.
	/// </summary>
	public float			m_cullThresholdMultiplier = 3.0f;
	
	public bool visible { set; get; }
	
	public bool hidden
	{
		set
		{
			m_hidden = value;
			if( null == m_children )
				m_children = GetComponentsInChildren<UIWidget>();
			foreach( UIWidget child in m_children )
			{
				child.enabled = !m_hidden;
			}
		}
		get
		{
			return m_hidden;
		}
	}
		
	/// <summary>
	/// Assigning data only updates the labels and icons; the texture is loaded later by Init or
	/// ReloadArmorTexture. A null value is stored and nothing else changes.
	/// </summary>
	public override ArmorSet data {
		set {
			m_data = value;

			if( m_data == null )
				return;
			
			SetNewFlag( m_data.isNew );
			SetName( m_data.name );
			SetElement( m_data.elementType );
			SetTierStars( m_data.tier, m_data.maxTier );
		}
	}
	
	protected override void Awake()
	{
		base.Awake();
	}
	
	void OnEnable()
	{
		Init();
	}
	
	void OnDisable()
	{
		Reset();
	}
	
	void OnScrollBarChange( UIScrollBar p_bar )
	{
		if( !IsVisible() )
		{
			gameObject.SetActiveRecursively( false );
		}
	}
	
	bool IsVisible()
	{		
		if( null == m_panel )
			return false;
		
		// CalculateConstrainOffset gives the shift that would bring the tile's bounds inside the
		// panel, so its length measures how far outside the view the tile is.
		Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(m_panel.transform, transform);
		Vector3 constraint = m_panel.CalculateConstrainOffset(bounds.min, bounds.max);
		
		// With width 100 the limit is 300, so a tile needing a 250 shift still counts as visible
		// and one needing 350 does not.
		float dragDistance = width * m_cullThresholdMultiplier;
		if( constraint.magnitude > dragDistance )
			return false;
		
		return true;
	}
	
	bool IsCompleteAny()
	{
		if( m_data == null )
			return false;
		
		return m_data.isCompleted;
	}
	
	bool IsSpecial()
	{
		if( m_data == null )
			return false;
		
		return m_data.isSpecial;
	}
	
	void Init()
	{
		if( null == m_panel )
		{
			UIDraggablePanel dragPanel = NGUITools.FindInParents<UIDraggablePanel>( gameObject );
			if( null != dragPanel )
			{
				m_panel = dragPanel.GetComponent<UIPanel>();
				m_scrollBar = dragPanel.horizontalScrollBar;
			}
		}
		
		if( null != m_panel )
		{
			if( IsVisible() )
			{
				if( null != m_scrollBar )
				{
					// Removing before adding keeps the handler subscribed once even when the cell
					// is enabled several times.
					m_scrollBar.onChange -= OnScrollBarChange;
					m_scrollBar.onChange += OnScrollBarChange;
				}
				
				if( IsCompleteAny() || IsSpecial() )
				{
					ShowIncomplete( false );
					// The texture is loaded only when absent, so re-enabling a tile that still
					// holds one skips the Resources load.
					if( null == m_armorMaterial || null == m_armorMaterial.mainTexture )
					{
						ReloadArmorTexture();
					}
				}
				else
				{
					ShowIncomplete( true );
				}
				
				UpdateCompletionStatus();
			}
			else
			{
				// Off-screen tiles deactivate themselves, which runs OnDisable and so Reset.
				gameObject.SetActiveRecursively( false );
			}
		}
	}
	
	void UpdateCompletionStatus()
	{
		if( m_data != null )
		{
			bool isComplete = m_data.isCompleted;
			
			SetCompleted( isComplete );
			SetNewFlag( m_data.isNew );
			
			// The count is written only for incomplete sets, because SetCompleted hides the count
			// group otherwise.
			if( !isComplete )
			{
				SetCount( m_data.count, m_data.maxCount );
			}
		}
	}
	
	void Reset()
	{
		if( null != m_scrollBar )
		{
			m_scrollBar.onChange -= OnScrollBarChange;
		}		
		UnloadArmorTexture();
	}
	
	protected virtual void Start()
	{
		base.Start();
		
		// Covers the case where OnEnable ran before the cell sat under a draggable panel, so Init
		// found none then.
		if( null == m_panel )
		{
			Init();
		}
	}
		
	public void SetArmorTexture( string p_texturePath )
	{
		if( null != m_armorTexture )
		{
			debugPath = p_texturePath;

			if( null == m_armorMaterial )
			{
				// GLOBAL.UI_TEXTURE_MATERIAL creates a new material on each read, so its
				// mainTexture belongs to this cell only.
				m_armorMaterial = GLOBAL.UI_TEXTURE_MATERIAL;
			}

			if( null != m_armorMaterial )
			{
				// The previous texture is unloaded before the new one is loaded, so switching
				// paths does not keep both in memory.
				UnloadArmorTexture();
				// The full Resources path is the collections folder constant joined with the set's
				// texture path.
				m_armorMaterial.mainTexture = (Texture2D)Resources.Load( GLOBAL.ARMOR_COLLECTIONS_PATH + p_texturePath, typeof(Texture2D) );
			}
			
			m_armorTexture.material = m_armorMaterial;
			
			// Hide the loading sprite.
			ShowLoading( false );
		}
	}
	
	void ShowLoading( bool p_show )
	{
		if( null != m_loadingSprite )
		{
			m_loadingSprite.gameObject.SetActiveRecursively( p_show );
		}
	}
	
	public void UnloadArmorTexture()
	{				
		if( null != m_armorMaterial && null != m_armorMaterial.mainTexture )
		{
			Texture2D oldTexture = (Texture2D) m_armorMaterial.mainTexture;			
			// Resources.UnloadAsset frees the texture memory; the material and widget references
			// are cleared right after so neither points to it.
			Resources.UnloadAsset( oldTexture );
			
			m_armorMaterial.mainTexture = null;
			m_armorTexture.material = null;
		}
	}
	
	public void ReloadArmorTexture()
	{
		if( m_data == null )
			return;
		
		SetArmorTexture( m_data.texturePath );
	}
	
	public void SetTierStars( int p_tier, int p_maxTier )
	{
		if( null == m_tierStars )
		{
			// When no slot is linked the stars are still created but are neither parented to this
			// tile nor positioned.
			m_tierStars = Instantiate( m_tierStarsPrefab ) as TiersStars;
			if( null != m_tierStarsSlot )
			{
				m_tierStars.transform.parent = transform;
				m_tierStars.transform.localPosition = m_tierStarsSlot.transform.localPosition;
				m_tierStars.transform.localScale = m_tierStarsSlot.transform.localScale;
			}
		}
		
		if( null != m_tierStars )
		{
			m_tierStars.SetTier( p_tier, p_maxTier );
		}
	}
	
	public void SetCompleted( bool p_completed )
	{
		// Both labels must be linked; completion shows the completed label and hides the whole
		// group that holds the count label.
		if( null != m_completedLabel && null != m_countLabel )
		{
			m_completedLabel.gameObject.SetActiveRecursively( p_completed );
			if( null != m_countLabel.transform.parent )
			{
				m_countLabel.transform.parent.gameObject.SetActiveRecursively( !p_completed );
			}
		}
	}
	
	public void SetName( string p_name )
	{
		if( null != m_nameLabel )
		{
			m_nameLabel.Key = p_name;
		}
	}
	
	public void SetElement( Element.Type p_element )
	{
		if( null != m_elementSprite )
		{
			string spriteName = string.Empty;
			// An element with no entry in the icon map leaves the previous sprite in place.
			if( GLOBAL.s_elementIconMap.TryGetValue( p_element, out spriteName ) )
			{
				m_elementSprite.spriteName = spriteName;
			}
		}
	}
	
	public void SetNewFlag( bool p_enabled )
	{
		if( null != m_newFlagSprite )
		{
			m_newFlagSprite.enabled = p_enabled;
		}
	}
	
	public void SetCount( int current, int max )
	{
		if( null != m_countLabel )
		{
			m_countLabel.text = current + "/" + max;
		}
	}
	
	public void ShowIncomplete( bool p_show )
	{
		if( null != m_incompleteSpriteGroup )
		{
			// The placeholder and the armor texture are shown as opposites of each other.
			m_incompleteSpriteGroup.gameObject.SetActiveRecursively( p_show );
		}
		
		if( null != m_armorTexture )
		{
			m_armorTexture.gameObject.SetActiveRecursively( !p_show );
		}
		
		// An incomplete tile loads no texture, so its loading sprite is hidden here instead of in
		// SetArmorTexture.
		if( p_show ) // Hide loading.
		{
			ShowLoading( false );
		}
	}
}
