/*
 * Makes a filter button show either an element icon or a localized text label: each Show overload
 * hides the other child first, and both start hidden when the component wakes.
 */
using UnityEngine;

public class ElementFilterButton : MonoBehaviour
{
	[SerializeField]
	private NBUILocalize m_label;
	[SerializeField]
	private UISprite m_elementSprite;
	
	void Awake()
	{
		Init();
	}
	void Init()
	{
		ShowLabel(false);
		ShowIcon(false);
	}
	public void Show(Element.Type p_element)
	{
		ShowLabel(false);
		
        if (null != m_elementSprite)
        {
            string elementIcon = string.Empty;
            // If the element has no map entry, TryGetValue leaves elementIcon null, so the sprite
            // keeps its previous name but is still shown.
            GLOBAL.s_elementIconMap.TryGetValue(p_element, out elementIcon);
            if (false == string.IsNullOrEmpty(elementIcon))
            {
                m_elementSprite.spriteName = elementIcon;
            }		
            ShowIcon(true);
        }
	}
	
	public void Show(string p_textKey)
	{
		ShowIcon(false);
		
		if (null != m_label)
		{
			m_label.Key = p_textKey;
			ShowLabel(true);
		}
	}
	void ShowLabel(bool p_show)
	{
		if (null != m_label)
		{
			m_label.gameObject.SetActiveRecursively(p_show);
		}
	}
	void ShowIcon(bool p_show)
	{
		if (null != m_elementSprite)
		{
			m_elementSprite.gameObject.SetActiveRecursively(p_show);
		}
	}
}
