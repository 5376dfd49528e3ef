using UnityEngine;

/// <summary>
/// Special AI handles the FLAME spitting
/// </summary>
public class WingDragonAI : AIController
{
	private const float FIREBALL_TRIGGER_HP = 0.2f;
	
    /// <summary>
    /// The enum order must match the threshold array, because UpdatePhase casts the index to Phase.
    /// </summary>
    public enum Phase : int
    {
        Extreme,
        Calm
    }

    private Phase m_phase;

    [SerializeField]
    private FireBallLogic m_fireBallPrefab;

    //this the real monster value assign in the monster editor
    private float m_defaultMinAtk;
    private float m_defaultMaxAtk;

    private bool m_spittingFireball = false;   
    private FireBallLogic m_fireballLogic;

    private WingDragon m_dragon;

    // percertage of hp to spit fireballl
    private float m_nextFireballSpittingHp = 1f; // the flame spit will be trigger, when Boss HP reach this value
    /// <summary>
    /// Sorted ascending; the first value at or above the HP fraction wins, so HP 0.2 gives Extreme
    /// and 0.6 gives Calm.
    /// </summary>
    private float[] m_pahseHpConditions = new float[]
    {
        0.25f, //Extreme
        1f   //Calm
    };
	
    public Phase phase
    {
        get { return m_phase; }
        set 
        {
            m_phase = value;
            switch (m_phase)
            {
                case Phase.Calm:
                    break;
                case Phase.Extreme:
                    m_monster.Data.MinAttack = m_defaultMinAtk * 2f;
                    m_monster.Data.MaxAttack = m_defaultMaxAtk * 2f;
                    m_monster.SpeedModifier = 1.5f;
                    break;
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();
        if (null != m_fireBallPrefab)
        {
            m_fireballLogic = Instantiate(m_fireBallPrefab) as FireBallLogic;
        }
    }

    protected override void OnBattleInit()
    {
        base.OnBattleInit();

        m_dragon = (WingDragon)m_monster;
        
		m_defaultMinAtk = m_monster.Data.MinAttack;
		m_defaultMaxAtk = m_monster.Data.MaxAttack;
		
		// Runs once at battle start, so the first fireball fires at 80% HP, then at 60%, 40%, 20%
		// and so on, 0.2 apart.
		UpdateFireballSpittingCondition();
    }


    //Specific route for fireball attack
    //turn to face player face, Flame spitting done in animation window
    protected override MonsterAttack PickAttackCommand()
    {
		if (m_comboList.Count == 0)
		{
			return null;
		}
			
        if (m_spittingFireball)
        {
            // While a fireball is due, the first combo slot is forced to Signature; otherwise a
            // leftover Signature slot is swapped for a random attack.
            m_comboList[0] = MonsterAttack.Type.Signature;
        }
        else
        {
            if (m_comboList[0] == MonsterAttack.Type.Signature)
            {
                m_comboList[0] = MonsterAttack.RandomAttack(false);
            }
        }
        return base.PickAttackCommand();
    }

    protected override string DetermineAttackAnim(MonsterAttack.Type p_attackType)
    {
        if (m_spittingFireball)
        {
            return WingDragon.SIGNATURE_ATK_BEGIN_ANIM;
        }
        return base.DetermineAttackAnim(p_attackType);
    }

    //Update the phase based on the percentage of current hp
    protected override void UpdateGlobal()
    {
        base.UpdateGlobal();
        UpdatePhase();
        UpdateFireball();
    }

	//change battle phase when the HP reach the predefined Threshold
    private void UpdatePhase()
    {
        Phase phase = this.phase;
        float hpPercent = m_monster.Data.HpPercent;

        // Determine current state
        for (int i = 0; i < m_pahseHpConditions.Length; ++i)
        {
            if (m_pahseHpConditions[i] >= hpPercent)
            {
                phase = (Phase)i;
                break;
            }
        }

        // Change state if needed
        if (phase != this.phase)
        {
            this.phase = phase;
        }
    }

    // Check and manage the state of flame spitting
    private void UpdateFireball()
    {
        // Only one fireball can be pending at a time; the next threshold is checked after
        // OnDamageWindow clears the flag.
        if (m_spittingFireball) // if it is in fireball state, no need to check for updating
        {
            return;
        }

        float hpPercent = m_monster.Data.HpPercent;
        if (hpPercent <= m_nextFireballSpittingHp)  // go to firespit state
        {
            m_spittingFireball = true;
            UpdateFireballSpittingCondition();
        }

    }

    //for the next fireball spitting happen
    private void UpdateFireballSpittingCondition()
    {
        m_nextFireballSpittingHp -= FIREBALL_TRIGGER_HP;
    }

    private void EmitFireBall(GameObject parent)
    {
		Dbg.Log("EmitFireBall");
        // A fireball emitted outside the flying window is dropped, yet OnDamageWindow still clears
        // the pending flag.
        if (m_fireballLogic == null || !m_dragon.IsFlying() )
        {
            return;
        }

        // One fireball instance is reused, so emitting again moves the previous one.
        m_fireballLogic.transform.parent = null;

        // hard code to offset fireball from monster's attack point. It doesn't fly from the center of monster :(
        m_fireballLogic.transform.position = parent.transform.position + parent.transform.right * -0.3f + parent.transform.up*0.3f;
        m_fireballLogic.Target = m_player.gameObject;
        m_fireballLogic.gameObject.active = true;
        
        m_fireballLogic.OnFire();

		// Save current dragon and attack status to the attack on the fireball collision data
		MonsterCollisionData logic = m_fireballLogic.gameObject.GetComponent<MonsterCollisionData>();
		
		logic.attackerData = m_monster.Data;
		logic.attacker = m_monster.gameObject;
		
		logic.attack = new MonsterAttack();
        logic.attack.zone = m_currentAttack.zone;
        logic.attack.phase = m_currentAttack.phase;
        logic.attack.comboIndex = m_currentAttack.comboIndex;
        logic.attack.animationName = m_currentAttack.animationName;
		logic.attack.attackPoint = m_currentAttack.attackPoint;
		// The fireball deals half damage and copies the other fields from the attack that launched
		// it.
		logic.attack.multiplier = 0.5f;
		logic.attack.knockSpeed = m_currentAttack.knockSpeed;
		logic.attack.type = MonsterAttack.Type.Signature;
		
		//turn on collider while shooting fireball
		Collider collider = m_fireballLogic.gameObject.GetComponent<Collider>();
		collider.enabled = true;
    }

    protected override void OnDamageWindow()
    {
        if (m_currentAttack != null 
            && m_currentAttack.animationName == WingDragon.SIGNATURE_ATK_BEGIN_ANIM)
        {
            GameObject attackPointObj = m_dragon.GetAttackPointNode(m_currentAttack.attackPoint);
            EmitFireBall(attackPointObj);
            m_spittingFireball = false;
        }
        base.OnDamageWindow();
    }

	// 'm_fireballLogic' lives outside the AI controller, so it has to be paused here as well
	public override void Pause( bool p_pause )
	{
		base.Pause( p_pause );
		
		if (m_fireballLogic != null)
		{
			m_fireballLogic.enabled = !p_pause;
		}
	}
}
