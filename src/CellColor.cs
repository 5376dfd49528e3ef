/*
 * Applies one color or alpha to every UIWidget under this object, with an option to push an
 * animatable alpha value every frame.
 */
using UnityEngine;

public class CellColor : MonoBehaviour {
	
	public UIWidget[] m_colorables;
	
	[SerializeField]
	private bool m_isUpdatedViaAnimation;

	private Color m_color = Color.white;
	
	public float m_alpha = 1.0f;

	void Awake()
	{
		// Includes inactive children and replaces any array assigned in the inspector.
		m_colorables = GetComponentsInChildren<UIWidget>( true );
	}
	
	public Color color
	{
		get{ return m_color; }
		set
		{
			m_color = value;
			// Inactive widgets are skipped and keep their old color.
			foreach (UIWidget colorable in m_colorables)
			{
				if (!colorable.gameObject.active)
				{
					continue;
				}
				
				colorable.color = m_color;
			}
		}
	}
	
	public float alpha
	{
		get
		{
			return m_color.a;
		}
		
		set
		{
			m_color.a = value;
			// Only alpha is replaced; each widget keeps its own RGB, and m_color's RGB is left as
			// it was.
			foreach (UIWidget colorable in m_colorables)
			{
				if (!colorable.gameObject.active)
				{
					continue;
				}
				
				colorable.color = new Color(colorable.color.r, colorable.color.g, colorable.color.b, m_color.a);
			}
		}
	}
	
	void Update()
	{
		// When flagged, the public m_alpha, which an animation can drive, is copied into alpha
		// every frame.
		if ( m_isUpdatedViaAnimation )
		{
			alpha = m_alpha;
		}
	}
}
