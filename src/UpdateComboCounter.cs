/*
 * Shows a combo count of up to three digits with three sprites found by name in Start, for
 * hundreds, tens and ones. Each digit picks a sprite whose name is built from its value. Hidden
 * digits are made fully transparent instead of being disabled, and all three start transparent.
 */
using UnityEngine;

public class UpdateComboCounter : MonoBehaviour
{
    private UISprite m_comboText1;
    private UISprite m_comboText2;
    private UISprite m_comboText3;
    private Color m_alphaColor;
    private Color m_normalColor;
    private int counter;
    private int printValue;

    void Start()
    {
        GameObject hundredsObject = GameObject.Find("comboText1");
        if (hundredsObject != null)
        {
            m_comboText1 = hundredsObject.GetComponent<UISprite>();
        }
        GameObject tensObject = GameObject.Find("comboText2");
        if (tensObject != null)
        {
            m_comboText2 = tensObject.GetComponent<UISprite>();
        }
        GameObject onesObject = GameObject.Find("comboText3");
        if (onesObject != null)
        {
            m_comboText3 = onesObject.GetComponent<UISprite>();
        }

        // All three colours come from comboText1, and Start expects all three objects to exist.
        Color startColor = m_comboText1.color;
        m_alphaColor = new Color(startColor.r, startColor.g, startColor.b, 0f);
        m_normalColor = new Color(startColor.r, startColor.g, startColor.b, startColor.a);

        m_comboText1.color = m_alphaColor;
        m_comboText2.color = m_alphaColor;
        m_comboText3.color = m_alphaColor;
    }

    void Update()
    {
    }

    void UpdateComboText(int comboCount)
    {
        int ones = comboCount % 10;
        int tens = (comboCount / 10) % 10;
        // For 205: ones is 5, tens is 0 and hundreds is 2. The tens sprite is first hidden, then
        // shown as a zero by the hundreds check below, giving "205".
        int hundreds = comboCount / 100;

        if (hundreds > 0)
        {
            m_comboText1.color = m_normalColor;
            m_comboText1.spriteName = "text_combo_" + hundreds + ".png";
        }
        else
        {
            m_comboText1.color = m_alphaColor;
        }

        // Without a hundreds digit, a zero tens is hidden, so 7 shows only the ones sprite.
        if (tens > 0)
        {
            m_comboText2.color = m_normalColor;
            m_comboText2.spriteName = "text_combo_" + tens + ".png";
        }
        else
        {
            m_comboText2.color = m_alphaColor;
        }

        // keep the tens digit visible (even a zero) when there is a hundreds digit
        if (hundreds > 0)
        {
            m_comboText2.color = m_normalColor;
            m_comboText2.spriteName = "text_combo_" + tens + ".png";
        }

        // The ones digit is always set and shown, even for zero.
        m_comboText3.color = m_normalColor;
        m_comboText3.spriteName = "text_combo_" + ones + ".png";
    }
}
