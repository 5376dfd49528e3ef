using UnityEngine;

[RequireComponent(typeof(Projector))]
public class ShadowProjector : MonoBehaviour
{
	public Transform m_reference = null;
	private float m_yOffset = 0.0f;
	private Vector3 m_rotAngle = new Vector3( 90.0f, 0.0f, 0.0f );
	private float m_orignalYRef = 0.0f;
	
	private float m_maxFadeOutLength = 10.0f;
	private Color m_shadowColor = new Color( 0.25f, 0.25f, 0.25f, 1.0f );
	private Projector m_projector;
	private SkinnedMeshRenderer[] m_meshRenderers;
	
	public Transform Reference
	{
		get
		{
			return m_reference;
		}
		
		// Setting a reference measures the vertical offset from it and takes the current height as
		// the ground height, then enables the script.
		set
		{
			m_reference = value;
			m_yOffset = Mathf.Abs(m_reference.position.y - transform.position.y);
			// store original ground position
			m_orignalYRef = transform.position.y;
			
			// turn on, the default behaviour of this script is turning itself off until initialized correctly and a valid reference is provided
			enabled = true;
		}
	}
	
	private void Awake()
	{
		m_projector = gameObject.GetComponent<Projector>();
		// A copy of the material, so the colour changes below affect this shadow only and not
		// every projector that shares the asset.
		m_projector.material = new Material(m_projector.material);
		
		// Reads every skinned mesh under the root object, not just this object, so the shadow
		// tracks the whole model's transparency.
		m_meshRenderers = transform.root.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
		
		// check whether reference has been assigned
		if ( m_reference != null ) 
		{

			m_yOffset = Mathf.Abs(m_reference.position.y - transform.position.y);
			// store original ground position
			m_orignalYRef = transform.position.y;
		}
		else
		{
			// default to off, including update calls
			enabled = false;
		}
	}
	
	/// <summary>
	/// Enabling does nothing on low quality or without a reference; it turns itself back off, and
	/// OnDisable then switches the projector off.
	/// </summary>
	private void OnEnable()
	{
		// low quality , turn off shadow
		if(GameManager.qualitySetting == GameManager.QualitySetting.Low ||
		   m_reference == null )
		{
			// dont update projector and dont update
			enabled = false;
		}
		else if( m_projector != null)
			m_projector.enabled = true;
	}
	
	private void OnDisable()
	{
		// turning off projector when not required 
		if( m_projector != null)
			m_projector.enabled = false;
	}
	
	void UpdateFakeSoftShadow()
	{
		// alpha based on height difference from game play height
		float l_heightDiffShadowAlpha = 0.0f;
		if( transform.position.y < 0.0f )
		{
			l_heightDiffShadowAlpha = 1.0f;
		}
		else
		{
			// The shadow fades as it rises above its starting ground height; 5 units up with a 10
			// unit fade length gives 0.5, and it is fully faded at 10 units or more.
			l_heightDiffShadowAlpha = Mathf.Clamp01((transform.position.y - m_orignalYRef) / m_maxFadeOutLength);
		}
		
		float l_maxMeshAlpha = 1.0f;
		if( m_meshRenderers != null && m_meshRenderers.Length > 0 )
		{
			l_maxMeshAlpha = 0.0f;
			for( int iter = 0; iter < m_meshRenderers.Length; ++iter )
			{
				if( null == m_meshRenderers[iter] )
					continue;
				
				// Takes the highest alpha of the model's materials, so after the inversion below
				// the model term grows as the whole model becomes more transparent.
				Color l_color = m_meshRenderers[iter].material.GetColor("_Color");
				if( l_color.a > l_maxMeshAlpha )
				{
					l_maxMeshAlpha = l_color.a;
				}
			}
			
			l_maxMeshAlpha = Mathf.Clamp01( 1.0f - l_maxMeshAlpha );
		}
		
		if( m_projector.material != null )
		{
			Color l_heightShadowColor = Color.Lerp( m_shadowColor, Color.white, l_heightDiffShadowAlpha );
			Color l_modelShadowColor = Color.Lerp( m_shadowColor, Color.white, l_maxMeshAlpha );
			// Takes whichever colour is closer to white, so the shadow follows whichever effect
			// fades it more.
			Color l_shadowColor = (l_heightShadowColor.r > l_modelShadowColor.r) ? l_heightShadowColor : l_modelShadowColor;
			
			m_projector.material.SetColor("_Color", l_shadowColor );
		}
	}
	
	// Update is called once per frame
	private void LateUpdate() 
	{
		// Runs in LateUpdate so it reads the reference's position after that frame's movement.
		Vector3 l_pos = Vector3.zero;
		l_pos.x = m_reference.position.x;
		l_pos.y = m_reference.position.y + m_yOffset;
		l_pos.z = m_reference.position.z;
		
		transform.position = l_pos;
		
		// update fake soft shadow
		UpdateFakeSoftShadow();
		
		//keep in flat rotion
		transform.eulerAngles = m_rotAngle;
	}
}
