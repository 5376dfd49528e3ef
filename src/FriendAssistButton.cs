/*
 * Keeps a button in sync with the current friend assist skill. SkillSystem change events reach the
 * Skill setter, which moves the usable-state subscription to the new skill and calls Refresh.
 * Refresh picks the bright or dark sprite or hides the button, and usable-state events show or
 * hide the whole object directly.
 */
using UnityEngine;

[RequireComponent(typeof(UIImageButton))]
public class FriendAssistButton : MonoBehaviour
{
    #region Instance Members
    protected UIImageButton m_button;
    protected FriendAssistSkill m_skill;
    #endregion

    #region Properties
    public FriendAssistSkill Skill
    {
        get
        {
            return m_skill;
        }

        set
        {
            // Unsubscribing from the previous skill first keeps the button listening to only one
            // skill's usable callback; assigning null just detaches it and hides the button.
            if (null != m_skill)
            {
                m_skill.skillData.onUsableCallback -= OnSkillEnableOrDisable;
            }

            m_skill = value;
            if (null != m_skill)
            {
                m_skill.skillData.onUsableCallback += OnSkillEnableOrDisable;
            }
            Refresh();
        }
    }
    #endregion

    #region MonoBehaviour Implementation
    protected void Awake()
    {
        m_button = gameObject.GetComponent<UIImageButton>();

        // Subscribed in Awake and removed in OnDestroy, so the button follows skill changes even
        // while it is inactive.
        if(null != SkillSystem.Instance)
        {
            SkillSystem.Instance.onFriendAssistSkillChangedCallback += OnSkillChanged;
        }
    }

    protected void OnDestroy()
    {
        if (null != SkillSystem.Instance)
        {
            SkillSystem.Instance.onFriendAssistSkillChangedCallback -= OnSkillChanged;
        }
    }

    protected void OnEnable()
    {
        Refresh();
    }

    protected void OnDisable()
    {
        // Refresh runs here only when the component is disabled while its GameObject stays active,
        // not when the object itself is being deactivated.
        if (gameObject.active == true)
        {
            Refresh();
        }
    }
    #endregion

    #region Instance Methods
    public void Refresh()
    {
        // Showing the button needs a skill, a real assist type and a usable state. Then an enabled
        // skill with a sprite shows that sprite, a disabled one shows its dark sprite, and a
        // missing sprite hides the button.
        if (null != m_skill && m_skill.assistSkillType != SkillEnum.AssistSkill.None && m_skill.skillData.isSkillUsable)
        {
            if(m_skill.enabled && !string.IsNullOrEmpty(m_skill.spriteName))
            {
                // Every button state gets the same sprite, so hovering or pressing does not change
                // the image.
                m_button.hoverSprite = m_skill.spriteName;
                m_button.normalSprite = m_skill.spriteName;
                m_button.pressedSprite = m_skill.spriteName;
                m_button.target.spriteName = m_skill.spriteName;
                if (!gameObject.active) gameObject.SetActiveRecursively(true);
            }
            else if(!m_skill.enabled && !string.IsNullOrEmpty(m_skill.darkSpriteName))
            {
                m_button.hoverSprite = m_skill.darkSpriteName;
                m_button.normalSprite = m_skill.darkSpriteName;
                m_button.pressedSprite = m_skill.darkSpriteName;
                m_button.target.spriteName = m_skill.darkSpriteName;
                if (!gameObject.active) gameObject.SetActiveRecursively(true);
            }
            else
            {
                gameObject.SetActiveRecursively(false);
            }
        }
        else
        {
            gameObject.SetActiveRecursively(false);
        }
    }
    #endregion
    #region Callbacks

    private void OnSkillChanged(FriendAssistSkill p_skill)
    {
        Skill = p_skill;
    }

    private void OnSkillEnableOrDisable(bool p_enable)
    {
        gameObject.SetActiveRecursively(p_enable);
    }
    #endregion
}
