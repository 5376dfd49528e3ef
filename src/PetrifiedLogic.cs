/*
 * Shared base for petrification. It owns a countdown timer whose expiry calls OnBreak, scales the
 * character's defence while petrified and restores it afterwards, and forwards petrify, break,
 * shatter and shake events to the PetrifyEffect. Update runs only while petrified: it shatters the
 * target once its Hp reaches 0 and then hands the frame to the subclass's OnUpdate.
 */
using UnityEngine;

public abstract class PetrifiedLogic : BattleLogic
{
	/// <summary>
	/// Called at the end of OnBreak but not on shatter; each OnPetrified call replaces it.
	/// </summary>
	protected Callback m_onBreakCb;
	/// <summary>
	/// Defence from before the first petrification, written back by OnBreak and OnShattered.
	/// </summary>
	protected float m_defaultDef = 0;
	protected MonsterShakeScript m_shaker;
	protected PetrifyEffect m_fx;
	protected PlayerData m_charData;
	private bool m_petrified;
	
	protected PlayerData charData
	{
		get
		{
			Dbg.Assert(m_charData != null, "charData has not yet been assinged.");
			return m_charData;
		}
		
		set
		{
			m_charData = value;
		}
	}
	
	protected PetrifyEffect petrifyFx
	{
		get
		{
			Dbg.Assert(m_fx != null, "petrifyFx has not yet been assinged.");
			return m_fx;
		}
		
		set
		{
			m_fx = value;
		}
	}
	
  public bool petrified
  {
    get
    {
      return m_petrified;
    }
    protected set
    {
      m_petrified = value;
    }
  }
  
  public NBTimer timer
  {
    get;
    protected set;
  }
  
  // ============================================================================
	// Unity overrides
	protected override void Awake()                                                               {
		base.Awake();

		timer = gameObject.AddComponent<NBTimer>();
		timer.Name = "Petrify Timer";
		
		petrifyFx = gameObject.GetComponent<PetrifyEffect>();
	}
	
	/// <summary>
	/// The timer is a separate component, so it is paused and resumed here to follow this
	/// component's enabled state while petrified.
	/// </summary>
	protected virtual void OnEnable()                                                             {
		if (petrified)
		{
			timer.Pause(false);
		}
	}
	
	protected virtual void OnDisable()                                                            {
		if (petrified)
		{
			timer.Pause(true);
		}
	}
	
	// ============================================================================
	// Methods
	protected override void OnBattleEnd()                                                         {
		base.OnBattleEnd();
		
		// Only a target that is still alive is broken at battle end; a target at 0 Hp is left to
		// the shatter path in Update.
		if (petrified && charData.Hp != 0)
			OnBreak();
	}
	
	public virtual void OnPetrified(float p_duration, float p_armourMod, Callback p_onBreak = null)
	{
		if (null == timer)
			return;

		// OnBreak is handed to the timer as the callback for when the duration runs out.
		timer.CountDown(p_duration, OnBreak);
		if (null != petrifyFx)
		{
			petrifyFx.OnPetrified();
		}
		if (charData != null)
		{
			// Only the first petrification saves Def, so petrifying again before a break keeps the
			// original value.
			if (!petrified)
				m_defaultDef = charData.Def;
			// Applied on every call, so repeated petrification compounds: Def 100 with a mod of
			// 1.05 gives 105, then 110.25, and a break restores 100.
			charData.Def *= p_armourMod;
		}
		m_onBreakCb = p_onBreak;
		
		petrified = true;
	}
	
	public virtual void OnBreak()                                                                 {
		petrified = false;
		timer.Reset();
		if (charData != null)
		{
			charData.Def = m_defaultDef;
		}

		if (null != petrifyFx)
		{
			petrifyFx.OnBreak();
		}
		
		if (m_onBreakCb != null)
			m_onBreakCb();
	}

	public virtual void OnShattered()                                                             {
		petrified = false;
		timer.Reset();
		if (charData != null)
		{
			charData.Def = m_defaultDef;
		}

		if (null != petrifyFx)
		{
			petrifyFx.OnShattered();
		}
	}
	
	protected abstract void OnUpdate();
	
	protected virtual void Shake()                                                                {
		if (null != petrifyFx)
		{
			petrifyFx.OnShake();
		}
		if (null != m_shaker)
		{
			m_shaker.Shake();
		}
	}

	private void Update()                                                                         {
		if (!petrified)                                                                             return;

		// In the frame the target dies, OnShattered clears petrified, but OnUpdate still runs
		// once.
		if (charData != null && charData.Hp == 0)
			OnShattered();
		
		OnUpdate();
	}
}
