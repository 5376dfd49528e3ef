/*
 * Shows money and a whole-second countdown, either polled each FixedUpdate from the monster set by
 * StartCountDown or pushed through UpdateCountdownTime. When the truncated time reaches zero, the
 * countdown label is swapped for the times-up label, and OnEnable restores the countdown label.
 */
using UnityEngine;

public class DodoboHUD : MonoBehaviour
{
    public UILabel m_moneyLabel;
    public UILabel m_countdownLabel;
    public UILabel m_timesupLabel;

    private Dodobo m_monster = null;
	
	void Awake()
	{

	}

    void OnEnable()
    {
		if(m_timesupLabel)
        	m_timesupLabel.gameObject.SetActiveRecursively(false);
		if(m_countdownLabel)
        	m_countdownLabel.gameObject.SetActiveRecursively(true);
    }
    protected virtual void FixedUpdate()
    {
        if (m_countdownLabel == null)
            return;
        if (m_timesupLabel == null)
            return;
        if (m_monster == null)
            return;

        // Truncation toward zero means 0.9 seconds already counts as zero and shows times up,
        // while 3.7 displays as 3.
        if ((int)m_monster.GetDodoboLifeTime() != 0)
        {
            m_countdownLabel.text = ((int)m_monster.GetDodoboLifeTime()).ToString();
        }
        else
        {
            m_timesupLabel.gameObject.SetActiveRecursively(true);
            m_countdownLabel.gameObject.SetActiveRecursively(false);
        }

    }

    /// <summary>
    /// Sets the label right away, so the number shows before the first FixedUpdate.
    /// </summary>
    public void StartCountDown(Dodobo monster)
    {
        m_monster = monster;
        m_countdownLabel.text = ((int)m_monster.GetDodoboLifeTime()).ToString();
    }
    
    public void UpdateCountdownTime(float p_time)
    {
        if (m_countdownLabel == null)
            return;
        if (m_timesupLabel == null)
            return;

        if ((int)p_time != 0)
        {
            m_countdownLabel.text = ((int)p_time).ToString();
        }
        else
        {
            m_timesupLabel.gameObject.SetActiveRecursively(true);
            m_countdownLabel.gameObject.SetActiveRecursively(false);
        }


    }

    public void UpdateMoney(int p_money)
    {
        if (m_moneyLabel == null)
            return;
        m_moneyLabel.text = p_money.ToString();
    }
}
