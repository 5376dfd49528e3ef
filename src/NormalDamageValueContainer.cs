/*
 * Turns a damage event into a colour, a sign and a localization key, then hands them to the base
 * class's DisplayDamage overload. The element picks the colour and the damage type picks the key.
 * Heals override the colour and add a plus sign.
 */
using System;
using UnityEngine;

public class NormalDamageValueContainer : DamageValueContainer
{
    #region Editor Members
    public Color m_fireDamageColor = Color.white;
    public Color m_waterDamageColor = Color.white;
    public Color m_natureDamageColor = Color.white;
    public Color m_lightingDamageColor = Color.white;
    public Color m_metalDamageColor = Color.white;
    public Color m_healColor = Color.white;
    #endregion

    /// <summary>
    /// p_value is damage without any modification (like effect), p_finalValue is damage after modification
    /// </summary>
    public void DisplayDamage(int p_value, int p_finalValue, DamageType p_damageType, Element.Type p_element)
    {
        // No need to show healed value if healed value is 0
        if (p_damageType == DamageType.Heal && p_finalValue == 0)
            return;

        // Elements with no case here, including None, stay black.
        Color numToDisplayColor = Color.black;
        switch (p_element)
        {
            case Element.Type.Fire:
                numToDisplayColor = m_fireDamageColor;
                break;
            case Element.Type.Water:
                numToDisplayColor = m_waterDamageColor;
                break;
            // Earth uses the colour field named for nature.
            case Element.Type.Earth:
                numToDisplayColor = m_natureDamageColor;
                break;
            case Element.Type.Lightning:
                numToDisplayColor = m_lightingDamageColor;
                break;
            case Element.Type.Metal:
                numToDisplayColor = m_metalDamageColor;
                break;
        }

        string damageTypeSign = "";
        string docKey = "";
        switch (p_damageType)
        {
            case DamageType.Heavy:
                docKey = "damage_value_heavy";
                break;
            case DamageType.Critical:
                docKey = "damage_value_critical";
                break;
            // Heal replaces the element colour, so healed numbers look the same whatever the
            // element, and a heal passes "+" as its sign.
            case DamageType.Heal:
                numToDisplayColor = m_healColor;
                damageTypeSign = "+";
                docKey = "damage_value_heal";
                break;
            // Types other than Heavy, Critical and Heal use the normal key.
            default:
                docKey = "damage_value_normal";
                break;
        }

        // Both the raw and the final value are forwarded, and the base overload decides how they
        // are shown.
        DisplayDamage(p_value, p_finalValue, numToDisplayColor, docKey, damageTypeSign);
    }
}
