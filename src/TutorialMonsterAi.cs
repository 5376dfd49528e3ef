/*
 * An AI controller variant whose flags let a tutorial script hold the monster back and keep it
 * alive. allowAttack gates combo preparation and forces the idle animation, while isImmortal
 * pushes HP back up at each physics step.
 */
using UnityEngine;

public class TutorialMonsterAi : AIController
{
	private bool		m_allowAttack 			= true;
	protected bool		m_immortal;
	public GameObject	m_eventTarget;
	
	// PROPERTIES
	public bool allowAttack
    { 
        get 
        { 
			return m_allowAttack; 
        } 
        set 
        {
			m_allowAttack = value;
		}
    }
	
	public bool isImmortal
    { 
        get 
        { 
			return m_immortal; 
        } 
        set
        {
			m_immortal = value;
		}
    }
        
    protected override bool NeedToPlayIdleAnim()
    {
        // Forces the idle animation whenever attacks are not allowed.
        return base.NeedToPlayIdleAnim() || !m_allowAttack;
    }

    void OnMonsterGetHit(PlayerCollisionData collisionData)
    {
        if (!m_monster)
        {
            return;
        }
    }
	

    void OnRegen()
    {
        // Restores the monster to full HP.
        m_monster.Data.HpPercent = 1f;        
    }

    void OnSPAttack_Disable()
    {
	}
	
	void OnSPAttack_Enable()
	{
	}

    protected override void PrepareComboString(int p_comboCount)
    {
        if (m_allowAttack)
        {
            // Special attacks are switched off before any combo is prepared.
            m_behavior.hasSpecialAttack = false;
            base.PrepareComboString(p_comboCount);
		}
    }
	
	protected override void FixedUpdate()
	{
		if ( m_immortal)
		{
			// Raises HP back to 1 before the base step runs, so a hit that drops HP to zero or
			// below does not end the fight while immortal.
			if (m_monster.Data.Hp <= 0f)
			{
				m_monster.Data.Hp = 1f;
			}
		}
		
		base.FixedUpdate();
	}
	
	void OnFreezeAttack()
	{
        if (null != m_eventTarget)
		{
			// Forwards the freeze attack to the configured target, if one is set.
			m_eventTarget.SendMessage("OnFreezeAttack", SendMessageOptions.DontRequireReceiver );		
		}
	}
}
