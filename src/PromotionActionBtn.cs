/*
 * Adjusts one promotion action button. It picks the icon sprite, sets the localization key and
 * shrinks the text to a width limit for each language. It can also shift the text clear of the
 * icon and show or hide the button's parts. Every setter checks its serialized reference and does
 * nothing when that reference is unassigned.
 */
using UnityEngine;

using Models;

public class PromotionActionBtn : MonoBehaviour
{
    [SerializeField] private UISprite m_btnBackground;
    [SerializeField] private UISprite m_btnIcon;
    [SerializeField] private NBUILocalize m_btnTextLabel;

    // Use this for initialization
    void Start ()
    {

	}

	// Update is called once per frame
	void Update ()
    {

	}

    /// <summary>
    /// Set button icon to Gacha
    /// </summary>
    public void SetButtonIconGacha()
    {
        if (m_btnIcon != null)
        {
            m_btnIcon.spriteName = "Wolf_nemesis_treasure";
            // MakePixelPerfect resizes the sprite to the new sprite's native size after the name
            // changes.
            m_btnIcon.MakePixelPerfect();
        }
	}

    /// <summary>
    /// Set button icon to Shop
    /// </summary>
    public void SetButtonIconShop()
    {
        if (m_btnIcon != null)
        {
            m_btnIcon.spriteName = "icon/icon_reward_diamond";
            m_btnIcon.MakePixelPerfect();
        }
    }

    /// <summary>
    /// Set button icon visible / invisible
    /// </summary>
    public void EnableButtonIcon(bool p_enable)
    {
        if (m_btnIcon != null)
            m_btnIcon.enabled = p_enable;
    }

    public void SetBtnTextL10nKey(string p_key)
    {
        if (m_btnTextLabel != null)
        {
            m_btnTextLabel.Key = p_key;
            UILabel uiLabel = m_btnTextLabel.GetComponent<UILabel>();
            if (uiLabel != null)
            {
                // The width limit is in the label's scaled units. 180 is used when SaveData is
                // missing or the language is not listed.
                float textMaxWidth = 180f;
                SaveData saveData = SingletonComponent<SaveData>.Instance;
                if (saveData != null)
                {
                    switch (saveData.GameData.Language)
                    {
                        case "English":
                            textMaxWidth = 252f;
                            break;
                        case "Chinese_s":
                            textMaxWidth = 120f;
                            break;
                        case "Chinese_t":
                            textMaxWidth = 140f;
                            break;
                        case "Japanese":
                            textMaxWidth = 180;
                            break;
                        case "Korean":
                            textMaxWidth = 196;
                            break;
                    }
                }

                // Text width is estimated as x scale times character count. With 20 characters at
                // scale 16 the width is 320, which is over the English limit of 252, so both axes
                // are scaled to 252 / 20 = 12.6. Text already within the limit keeps its scale.
                if (uiLabel.transform.localScale.x * uiLabel.text.Length > textMaxWidth)
                {
                    float scale = textMaxWidth/uiLabel.text.Length;
                    uiLabel.transform.localScale = new Vector3(scale, scale, 1f);
                }
            }
        }
    }

    /// <summary>
    /// Offset btn text (prevent covering btn icon
    /// </summary>
    /// <param name="p_needOffset"></param>
    public void OffsetBtnText(bool p_needOffset)
    {
        // Only x changes, to 24 or 0, and y and z are kept.
        if (m_btnTextLabel != null)
            m_btnTextLabel.transform.localPosition = 
                new Vector3(p_needOffset ? 24f : 0,
                m_btnTextLabel.transform.localPosition.y,
                m_btnTextLabel.transform.localPosition.z);
    }

    /// <summary>
    /// Set button visual elements visible / invisible
    /// </summary>
    public void EnableBtnVisual(bool p_enable)
    {
        // Component enabled flags are toggled instead of GameObjects, so the button object itself
        // stays active.
        if (m_btnIcon != null)
            m_btnIcon.enabled = p_enable;

        if (m_btnTextLabel != null)
            if (m_btnTextLabel.GetComponent<UILabel>() != null)
                m_btnTextLabel.GetComponent<UILabel>().enabled = p_enable;

        if (m_btnBackground != null)
            m_btnBackground.enabled = p_enable;
    }
}
