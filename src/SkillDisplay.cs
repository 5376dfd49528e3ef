/*
 * Shows an item's skill icon, title and description, choosing between the self and assist variants
 * from its SkillVisual. SetItem checks the prefab references and the item, stores the options, and
 * then calls UpdateDisplay. UpdateDisplay writes the sprite name and the localization keys; in
 * simple mode the text keys are blanked so only the icon is left.
 */
using UnityEngine;

/// <summary>
/// Contains all visual implementation of a skill on an item.
/// </summary>
public class SkillDisplay : MonoBehaviour {

    public NBUILocalize m_headerKey;
    public NBUILocalize m_descriptionKey;
    public UISprite m_sprite;
    public UIAtlas m_skillAtlas;
    bool m_simpleDisplay = false;

    ItemDetails m_item = null;
    /// <summary>
    /// True selects the _self fields of SkillVisual; false selects the _assist ones.
    /// </summary>
    bool m_ownSkill = true;

    bool CheckPrefabConnections()
    {
        // Stops at the first missing reference, logs it and returns false, so SetItem leaves the
        // display unchanged.
        if (m_headerKey == null)
        {
            Dbg.LogError("m_headerKey is null.", Dbg.NBLogType.COMMON_ERROR);
            return false;
        }

        if (m_descriptionKey == null)
        {
            Dbg.LogError("m_descriptionKey is null.", Dbg.NBLogType.COMMON_ERROR);
            return false;
        }

        if (m_sprite == null)
        {
            Dbg.LogError("m_sprite is null.", Dbg.NBLogType.COMMON_ERROR);
            return false;
        }

        if (SingletonComponent<ItemManager>.Instance.m_skillAtlas == null)
        {
            Dbg.LogError("Could not find the skill atlas in the ItemManager.", Dbg.NBLogType.COMMON_ERROR);
            return false;
        }

        return true;
    }

    void UpdateDisplay()
    {
        // The item's skill and its visual must both be non-null here.
        SkillVisual visual = m_item.skill.visual;

        m_sprite.atlas = m_skillAtlas;

        if (m_ownSkill)
        {
            m_sprite.spriteName = visual.sprite_self;
            m_headerKey.Key = visual.label_self;
            m_descriptionKey.Key = visual.description_self;
        }
        else
        {
            m_sprite.spriteName = visual.sprite_assist;
            m_headerKey.Key = visual.label_assist;
            m_descriptionKey.Key = visual.description_assist;
        }

        // Simple mode is applied after the variant is chosen, so the sprite still follows
        // m_ownSkill.
        if (m_simpleDisplay)
        {
            m_headerKey.Key = string.Empty;
            m_descriptionKey.Key = string.Empty;
        }
    }

    /// <summary>
    /// By default it shows the full display with the own-skill variant.
    /// </summary>
    void SetItem(ItemDetails _item, bool _showSimple = false, bool _ownSkill = true)
    {
        if (!CheckPrefabConnections())
        {
            return;
        }

        if (_item == null)
        {
            Dbg.LogError("Cannot set null items.", Dbg.NBLogType.COMMON_ERROR);
            return;
        }

        m_item = _item;
        m_ownSkill = _ownSkill;
        m_simpleDisplay = _showSimple;
        UpdateDisplay();
        Dbg.Log("Skill display set with item : " + _item, Dbg.NBLogType.COMMON_LOG);
    }

    public void ShowFriendSkill(ItemDetails _item)
    {
    }

    public void ShowSeflSkill(ItemDetails _item)
    {
    }

    public void ShowFriendAssistSkill(ItemDetails _item)
    {
    }
}
