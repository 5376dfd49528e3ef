/*
 * Forces the alpha to m_alpha every frame, also in the editor, on a UISprite found on this object
 * or its children, or else on a UILabel on this object. Start applies it once immediately.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class ChangeNGUIAlpha : MonoBehaviour {
	
	public float m_alpha = 1.0f;
	
	private UISprite m_sprite;
	private UILabel m_label;
	
	// Use this for initialization
	void Start ()
	{
		m_sprite = gameObject.GetComponent<UISprite>();
		if(m_sprite == null)
			m_sprite =  GetComponentInChildren<UISprite>();

		m_label = GetComponent<UILabel>();
		
		Update();
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(m_sprite)
			m_sprite.color = new Color(m_sprite.color.r, m_sprite.color.g, m_sprite.color.b, m_alpha);
		else if (m_label)
			m_label.color = new Color(m_label.color.r, m_label.color.g, m_label.color.b, m_alpha);
	}	
}
