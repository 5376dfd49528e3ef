/*
 * Freezes the enemy monster in stone, building on PetrifiedLogic's timer, defence change and
 * effect calls. OnPetrified turns off the monster's animation, AI, own timers, stun logic and the
 * friend assist skill, and starts a repeating shake. OnBreak turns all of these back on, while
 * OnShattered plays the death animation with a slow-motion fade. OnUpdate keeps the monster's
 * timers paused and adds up the time during which the petrify timer is disabled; OnSuperAttackEnd
 * later takes that time off the counter. Init must run before OnPetrified, because it fills the
 * timer array used there.
 */
using UnityEngine;

public class MonsterPetrifiedLogic : PetrifiedLogic
{
	/// <summary>
	/// Separate timer that drives the repeating shake. Shake re-arms it each time it fires, so it
	/// keeps running until OnBreak or OnShattered resets it.
	/// </summary>
	protected NBTimer m_shakeTimer;
	/// <summary>
	/// Every NBTimer found under the monster at Init. They are paused for the whole petrification
	/// and resumed on break.
	/// </summary>
	protected NBTimer[] m_monsterTimers;
	/// <summary>
	/// Seconds the petrify timer has been disabled during this petrification. OnUpdate adds to it,
	/// and it is cleared on each new petrification or after OnSuperAttackEnd applies it.
	/// </summary>
	protected float m_pausedTime = 0.0f;
	/// <summary>
	/// The monster's own death-cutscene flag, saved while it is forced off so that OnBreak can put
	/// it back.
	/// </summary>
	protected bool m_hasDeathCutscene = false;
	
	/// <summary>
	/// Seconds between shakes, read when petrification starts and again by each Shake.
	/// </summary>
	public float shakeInterval { get; set; }
	public bool enableDeathCutscene { get; set; }
	
	// ============================================================================
	// Unity overrides
	protected override void Awake()                                                               {
		base.Awake();
		
		m_shakeTimer = gameObject.AddComponent<NBTimer>();
		m_shakeTimer.Name = "Shake Timer";
		enableDeathCutscene = false;
    
    // Listeners are added in Awake and removed in OnDestroy, so they stay registered even while
    // the component is disabled.
    Messenger<PlayerCollisionData>.AddListener("monster_get_hit", OnMonsterGetHit);
    Messenger.AddListener("player_super_atk_end", OnSuperAttackEnd);
	}
	
	protected override void OnDestroy()                                                           {
		base.OnDestroy();
		
    Messenger<PlayerCollisionData>.RemoveListener("monster_get_hit", OnMonsterGetHit);
    Messenger.RemoveListener("player_super_atk_end", OnSuperAttackEnd);
	}
	
	// ============================================================================
	// Methods
	public override void Init()                                                                   {
		base.Init();

		// Uses the monster's existing shaker, if it has one, with these settings; the base Shake
		// skips the shaker when it is absent.
		m_shaker = m_monster.gameObject.GetComponent<MonsterShakeScript>();
		if (null != m_shaker)
		{
			m_shaker.m_amplitude = 0.01f;
			m_shaker.m_frequency = 4.0f;
			m_shaker.m_duration = 1.0f;
		}

		var playerShadowData = m_monster.gameObject.GetComponentInChildren<ShadowProjector>();
		petrifyFx.shakeParticleRoot = playerShadowData.Reference;
		petrifyFx.targetRenderers = m_monster.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
		charData = m_monster.Data;

		// Timers are collected only here, so timers added to the monster later are not paused by
		// petrification.
		m_monsterTimers = m_monster.gameObject.GetComponentsInChildren<NBTimer>();
	}
	
	protected void OnMonsterGetHit(PlayerCollisionData p_collisionData)                          {
  }
  
  protected void OnSuperAttackEnd()                                                             {
		// Only a petrified monster that is still alive is resumed. The counter is lowered by the
		// disabled time; for example, a counter of 7 with 2.5 seconds disabled becomes 4.5.
		if (petrified && m_monster.Data.Hp != 0.0f)
		{
			timer.Pause(false);
      timer.ResetCounterTo(timer.Counter - m_pausedTime);
      m_pausedTime = 0.0f;
		}
  }
  
	public override void OnPetrified(float p_duration, float p_armourMod, Callback p_onBreak)    {
		// Read before the base call sets petrified to true, so a repeat petrification can be told
		// apart from the first.
		bool wasPetrified = petrified;
		base.OnPetrified(p_duration, p_armourMod, p_onBreak);
		m_pausedTime = 0.0f;

		// If no monster or AI has been found yet, the base timer and defence change stay in place,
		// but the monster keeps animating.
		if (null == m_monster || null == m_monsterAI)
			return;
    
		if (null != m_shakeTimer)
		{
			m_shakeTimer.CountDown(shakeInterval, Shake);
		}
		m_monster.animation.enabled = false;
		m_monsterAI.enabled = false;

		if (!enableDeathCutscene)
		{
			// Saved only on the first petrification, because a later one would read back the false
			// written below.
			if (!wasPetrified)
				m_hasDeathCutscene = m_monster.hasDeathCutscene;
			m_monster.hasDeathCutscene = false;
		}

		for (int i = 0; i < m_monsterTimers.Length; ++i)
		{
			m_monsterTimers[i].Pause(true);
		}
		EnableFriendAssist(false);
		
		var stunLogic = SingletonComponent<StunLogic>.Instance;
		if(null != stunLogic)stunLogic.enabled = false;

		// Broadcast only after the monster has been fully frozen.
		Messenger.Invoke("monster_end_atk");
	}
	
	public override void OnBreak()                                                                {
		base.OnBreak();

		if (null == m_monster || null == m_monsterAI)
			return;

		m_monsterAI.enabled = true;
		m_monster.animation.enabled = true;
		if (null != m_shaker)
		{
			m_shaker.Stop();
		}
		m_shakeTimer.Reset();
		
		// The flag was overridden only when enableDeathCutscene is false, so only then is it
		// restored.
		if (!enableDeathCutscene)
		{
			m_monster.hasDeathCutscene = m_hasDeathCutscene;
		}
		
		for (int i = 0; i < m_monsterTimers.Length; ++i)
		{
			m_monsterTimers[i].Pause(false);
		}

		var stunLogic = SingletonComponent<StunLogic>.Instance;
		if(null != stunLogic)stunLogic.enabled = true;
		EnableFriendAssist(true);
	}
	
	public override void OnShattered()                                                            {
		base.OnShattered();
		
		if (null == m_monster)
			return;
		
		if (null != m_shaker)
		{
			m_shaker.Stop();
		}
		m_shakeTimer.Reset();

		m_monster.animation.enabled = true;
		// Death is not replayed if it is already the current animation, so that animation is not
		// restarted.
		if (m_monster.AnimPlayer.CurrentAnimName != "Death")
		{
			m_monster.AnimPlayer.Play("Death");
		}
		if (SingletonComponent<SlowMotionSystem>.Instance != null)
			SingletonComponent<SlowMotionSystem>.Instance.LinearFade(4.0f, 1.5f, null);
		
		var stunLogic = SingletonComponent<StunLogic>.Instance;
		if(null != stunLogic)stunLogic.enabled = true;
		EnableFriendAssist(true);
	}
	
	protected override void Shake()                                                               {
		base.Shake();

		// Re-arms the shake timer, so shaking repeats every shakeInterval seconds until the timer
		// is reset.
		m_shakeTimer.CountDown(shakeInterval, Shake);
	}
	
	protected override void OnUpdate()                                                            {
		// Adds frame time while the petrify timer is disabled; OnSuperAttackEnd applies the total.
		if (!timer.enabled)
		{
            m_pausedTime += Time.deltaTime;
		}
		
		// Re-pauses any monster timer that has become enabled, so none of them run during
		// petrification.
		for (int i = 0; i < m_monsterTimers.Length; ++i)
		{
			if (m_monsterTimers[i].enabled)
			{
				m_monsterTimers[i].Pause(true);
			}
		}
	}
	
	/// <summary>
	/// Passes this object as the SkillData key, so the disable and the later enable match through
	/// the same key.
	/// </summary>
	private void EnableFriendAssist(bool p_enable)
	{
		var skillSystem = SingletonComponent<SkillSystem>.Instance;
		if (null != skillSystem && null != skillSystem.friendSkill)
		{
			if (p_enable)
			{
				skillSystem.friendSkill.skillData.EnableSkill(this);
			}
			else
			{
				skillSystem.friendSkill.skillData.DisableSkill(this);
			}
		}
	}
}
