/*
 * Base for battle triggers that fire the ArmorSetPlayerSkill on the same object when a subclass
 * reports its condition through OnConditionMet, then run callbackOnSkillTrigger. A one-time
 * trigger disables itself when it fires, and OnEnable keeps it disabled if re-enabled later or if
 * no skill component was found.
 */
using System;
using UnityEngine;

public class ArmorSetTrigger : BattleLogic
{
    [SerializeField]
    protected bool m_oneTimeEvent = true;

    private ArmorSetPlayerSkill m_skillLogic;
    private bool m_isConditionMet = false;
    public System.Action callbackOnSkillTrigger;

    protected override void Awake() {
        base.Awake();

        m_skillLogic = gameObject.GetComponent<ArmorSetPlayerSkill>();
    }

    void OnEnable()
    {
        if (m_skillLogic == null || ( m_oneTimeEvent && m_isConditionMet) ) enabled = false;
    }

    protected void OnConditionMet()
    {
        if (!enabled || m_oneTimeEvent && m_isConditionMet) return;

        m_isConditionMet = true;
        if(m_oneTimeEvent) enabled = false;
        m_skillLogic.TriggerSkill();

        if (callbackOnSkillTrigger != null)
            callbackOnSkillTrigger();
    }
}
