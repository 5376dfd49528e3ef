/*
 * Chooses the stone dragon boss's attacks and scales its stats as its health falls. Start records
 * the monster's base attack range, enters Calm and fills m_attackSets with random animation and
 * type pairs taken from the StoneDragon. PickAttackCommand removes one random entry per call, and
 * once a single entry is left it flags the next call to try a petrify attack instead. UpdateGlobal
 * moves the phase forward at health thresholds, and PrepareComboString refills the list, at a size
 * set by the phase, only once it is empty.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Derived class for Stone dragon boss
/// </summary>
public class StoneDragonAI : AIController
{
    /// <summary>
    /// the attack sets that a dragon have which are a combo attack elements that are randomly picked
    /// </summary>
    private List<MonsterAttack> m_attackSets = new List<MonsterAttack>();
	public List<MonsterAttack> attackSets
	{
		get
		{
			return m_attackSets;
		}
	}
	
	public MonsterAttack currentAttack { get { return m_currentAttack; } }
	
    /// <summary>
    /// Phase is more like different behavior technically
    /// </summary>
    public enum Phase : int
    { 
        Calm,
        Agressive,
        Brutal,
        Extreme
    }
    private Phase m_phase;
    /// <summary>
    /// handle automatically adjust the damage of dragon when phase changes
    /// </summary>
    public Phase phase
    {
        get
        {
            return m_phase;
        }
        set
        {
            m_phase = value;

            // Each case derives its values from m_defaultMinAtk and m_defaultMaxAtk, so repeated
            // sets do not compound: a base range of 10 to 20 gives 20 to 40 in Brutal however
            // often it is set. Agressive and Extreme change nothing, so Extreme reached through
            // Brutal keeps the doubled range and speed 2.
            switch(m_phase)
            {
            case Phase.Calm:
                m_monster.Data.MinAttack = m_defaultMinAtk;
			    m_monster.Data.MaxAttack = m_defaultMaxAtk;
                m_monster.SpeedModifier = 1.75f;
                break;
            case Phase.Agressive:
                break;
            case Phase.Brutal: // trigger when hp 0.5
                m_monster.Data.MinAttack = m_defaultMinAtk * 2f;
                m_monster.Data.MaxAttack = m_defaultMaxAtk * 2f;
                m_monster.SpeedModifier = 2f;
                break;
            case Phase.Extreme:
                break;
            }
        }
    }

    /// <summary>
    /// Set when one entry remains in m_attackSets; the next PickAttackCommand call uses it for one
    /// petrify attempt and clears it, whether or not that attack is chosen.
    /// </summary>
    private bool m_timeToPetrify;

    private float m_defaultMinAtk;
    private float m_defaultMaxAtk;

    private float m_petrifyAttackChance = 0.5f;

    public NBTimer idleTimer
    {
        get { return m_idleTimer; }
    }

    /// <summary>
    /// randomly pick the combo commands for this dragon
    /// </summary>
    private void PickAttackSets(int n)
    {
        m_attackSets.Clear();

        // Use reference to StoneDragon instead because AIController only recieve 'Monster' class
        StoneDragon stoneDragon = m_monster as StoneDragon;
		// Picks with replacement, so an animation can repeat within a combo; an entry with an
		// empty name is skipped without retry, which leaves the list shorter than n.
		for (int i = 0; i < n; ++i)
        {
            int idx = Random.Range(0, stoneDragon.attackAnimationSets.Count);
			
			KeyValuePair<string, MonsterAttack.Type> attackAnimPair = stoneDragon.attackAnimationSets[idx];
            if (string.IsNullOrEmpty(attackAnimPair.Key))
            {
                continue;
            }

            MonsterAttack m = new MonsterAttack();
			m.animationName = attackAnimPair.Key;
			m.type = attackAnimPair.Value;
            m_attackSets.Add(m);
        }
        Dbg.Log("Pick: " + m_attackSets.Count + " attack sets.");
    }

    /// <summary>
    /// Unity event handling
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();

    }
    protected override void Start()
    {
        base.Start();

        // Captured before the phase is set, because the Calm case writes these fields back into
        // the monster's data and would otherwise write zeros.
        m_defaultMinAtk = m_monster.Data.MinAttack;
        m_defaultMaxAtk = m_monster.Data.MaxAttack;
        phase = Phase.Calm;
        PickAttackSets(7);
    }

    protected override void PrepareComboString(int p_comboCount)
    {
        if (m_attackSets.Count <= 0) // only prepare next combo when the current combo has been used
        {
            // Combo size falls with the phase: 7 in Calm, 5 in Agressive, then 3 for both Brutal
            // and Extreme.
            switch (m_phase)
            {
                case Phase.Calm:
                    PickAttackSets(7);
                    break;
                case Phase.Agressive:
                    PickAttackSets(5);
                    break;
                case Phase.Brutal:
                    PickAttackSets(3);
                    break;
                case Phase.Extreme:
                    PickAttackSets(3);
                    break;
            }
        }
    }

    private PlayerPetrifiedLogic m_playerPetrifyScript = null;
    /// <summary>
    /// Found once and cached; while no PlayerPetrifiedLogic exists, each access searches the scene
    /// again.
    /// </summary>
    private PlayerPetrifiedLogic playerPetrifyScript
    {
        get
        {
            if (null == m_playerPetrifyScript)
            {
                m_playerPetrifyScript = FindObjectOfType(typeof(PlayerPetrifiedLogic)) as PlayerPetrifiedLogic;
            }
            return m_playerPetrifyScript;
        }
    }

    /// <summary>
    /// pop one command from the set, and play it
    /// </summary>
    /// 
    protected override MonsterAttack PickAttackCommand()
    {
        MonsterAttack retAttack = null;
        // Worked case in Calm: after the sixth of seven picks one entry is left and the flag is
        // set. The seventh call then skips the list and returns a ranged petrify attack only for a
        // roll of at most 0.5 with a found, unpetrified player script; otherwise retAttack stays
        // null.
        if (m_timeToPetrify)
        {
            float random = Random.Range(0f, 1f);

            if (random <= m_petrifyAttackChance
                && playerPetrifyScript != null
                && !playerPetrifyScript.petrified)
            {
                retAttack = new MonsterAttack();
                retAttack.animationName = (m_monster as StoneDragon).petrifyAttackAnimation;
                retAttack.type = MonsterAttack.Type.Ranged;

                Dbg.Log("PETRIFY ATTACK");
            }
            m_timeToPetrify = false;
        }
        else if (m_attackSets.Count > 0)
        {
            int idx = Random.Range(0, m_attackSets.Count);
            retAttack = m_attackSets[idx];
            Dbg.Log(retAttack.ToString()); ;
            Dbg.Log("Attack sets count: " + m_attackSets.Count);
            m_attackSets.RemoveAt(idx);

            if (m_attackSets.Count == 1)
            {
                m_timeToPetrify = true;
            }
        }

        // Reached after a failed petrify attempt or with an empty list; clearing drops the entry
        // left over after a failed attempt, so PrepareComboString sees an empty list and rebuilds
        // a full combo.
        if (retAttack == null)
        {
            Dbg.LogWarn("FAILED TO PICK VALID ATTACK!!");
            m_attackSets.Clear();
            m_timeToPetrify = false;
        }
        return retAttack;
    }

    /// <summary>
    /// dragon only track to player for NON-ranged attack
    /// because the ray shoot back to reletive head 
    /// </summary>
    protected override void TrackPlayerWhileAttacking()
    {
        // Skips base tracking while the petrify animation plays, so the dragon does not turn
        // toward the player during it.
        if ( m_currentAttack != null 
             && m_monster.AnimPlayer.CurrentAnim != null 
             && m_monster.AnimPlayer.CurrentAnimName != (m_monster as StoneDragon).petrifyAttackAnimation)
        {
            base.TrackPlayerWhileAttacking();
        }

    }

    //Tune the damage of boss when its hp goes down
    protected override void UpdateGlobal()
    {
        base.UpdateGlobal();
        // Only one threshold is checked per call, so a drop from full health to 0.2 reaches
        // Extreme only over three successive calls, passing through Agressive and Brutal.
        switch (m_phase)
        {
            case Phase.Calm:
                if (m_monster.Data.HpPercent <= 0.75f)
                {
                    phase = Phase.Agressive;
                }
                break;
            case Phase.Agressive:
                if (m_monster.Data.HpPercent <= 0.5f)
                {
                    phase = Phase.Brutal;
                }
                break;
            case Phase.Brutal:
                if (m_monster.Data.HpPercent <= 0.25f)
                {
                    phase = Phase.Extreme;
                }
                break;
            case Phase.Extreme:
                break;
        }
    }
	
	protected override MonsterDebugGUI InitDebugGUI()
	{
		return gameObject.AddComponent<StoneDragonDebugGUI>();
	}
}
