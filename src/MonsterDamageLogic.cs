/*
 * Turns hits reported through the "monster_get_hit" message into damage on the monster. The
 * handler only stores the latest collision data, ignoring it once monster HP is exactly zero.
 * LateUpdate then processes it: it computes damage, truncates it to a whole number, applies it,
 * picks a hit reaction, broadcasts "monster_receive_dmg" and clears the stored hit. Only one hit
 * is held, so if several arrive before LateUpdate runs, only the last one is processed. A
 * "battle_exit" message sets a retreat flag that stops further processing. On battle start the
 * damage bar is bound to health-bar objects found by tag and name.
 */
using System.Collections;

public class MonsterDamageLogic : BattleLogic
{
  #region Fields

  /// <summary>
  /// Normalized animation time (0 to 1) that MakeMonsterStun waits for before switching the monster
  /// to idle and stunning it.
  /// </summary>
  protected static float m_animationTreshold = 0.6f;
  /// <summary>
  /// Chance that a critical hit forces a hit animation: with 0.25, a roll below 0.25 from
  /// Random.Range(0, 1) passes.
  /// </summary>
  protected static float m_criticalInteruptChance = 0.25f;

  /// <summary>
  /// Pending hit; a non-null value is what makes LateUpdate process damage on the next frame.
  /// </summary>
  protected PlayerCollisionData m_collData = null;
  protected DamageBarBehavior m_healthBar = null;
  protected float m_stunTime = 4.0f;
  /// <summary>
  /// Set by "battle_exit" and never cleared in this class, so after a retreat no later hit is
  /// processed by this instance.
  /// </summary>
  protected bool m_retreating = false;
  /// <summary>
  /// One DamageData object is filled in place for every hit and sent with "monster_receive_dmg", so
  /// a listener that keeps the reference will see it change on the next hit.
  /// </summary>
  protected DamageData m_damage = new DamageData();

  #endregion

  #region Message Fucntions

  protected override void Awake()
  {
    base.Awake();
    m_healthBar = AddDamageBarComponent();
    
    Messenger.AddListener("battle_exit", OnPlayerRetreat);
    Messenger<PlayerCollisionData>.AddListener("monster_get_hit", OnMonsterGetHit);
  }
  
  protected override void OnDestroy()
  {
    base.OnDestroy();
    Messenger.RemoveListener("battle_exit", OnPlayerRetreat);
    Messenger<PlayerCollisionData>.RemoveListener("monster_get_hit", OnMonsterGetHit);
  }

  protected override void OnBattleStart()
  {
    base.OnBattleStart();
    
    UnityEngine.GameObject[] bars = UnityEngine.GameObject.FindGameObjectsWithTag("HealthBar");
    // Binding only happens while the bar has no watched data, so a later battle start does not
    // rebind it. Objects with other names are skipped; if neither name matches, the sliders stay
    // unset but WatchingData is still assigned.
    if (m_healthBar != null && bars != null && m_healthBar.WatchingData == null)
    {
      foreach (UnityEngine.GameObject bar in bars)
      {
        if (bar.name == "monsterHealthBar")
        {
          m_healthBar.ForegroundSlider = bar.GetComponent<SliderSmoothExpand>();
        }
        if (bar.name == "monsterHealthBarBG")
        {
          m_healthBar.BackgroundSlider = bar.GetComponent<SliderSmoothExpand>();
        }
      }
      m_healthBar.WatchingData = m_monster.Data;
    }
  }
  
  protected override void OnPause(bool p_flag)
  {
    base.OnPause(p_flag);
    m_healthBar.enabled = !p_flag;
  }

  #endregion

  #region Private and Protected Functions

  protected virtual DamageBarBehavior AddDamageBarComponent()
  {
    return gameObject.AddComponent<DamageBarBehavior>();
  }

  protected virtual void OnPlayerRetreat()
  {
    m_retreating = true;
  }
  
  protected virtual void OnMonsterGetHit(PlayerCollisionData p_collData)
  {
    // Exact comparison: hits that arrive after the monster's HP has reached 0 are dropped before
    // they are stored.
    if (m_monster.Data.Hp == 0.0f) {
      return;
    }

    Dbg.Log("MonsterDamageLogic:OnMonsterGetHit", Dbg.NBLogType.COMMON_LOG);
    // Overwrites any hit that LateUpdate has not processed yet.
    m_collData = p_collData;
  }
  
  protected override void LateUpdate()
  {
    if (!m_retreating &&
      m_monster != null &&
      m_collData != null &&
      m_player.Data.Hp > 0.0f)
    {
      CalculateMonsterDamage();

      // Normalize damage value basically to remove decimals.
      m_damage.finalDamage = (int)m_damage.finalDamage;
      // Damage is applied before the reaction is chosen, so DetermineMonsterReaction sees the
      // reduced HP and can pick the death animation. For example, 12.7 becomes 12 after the cast
      // above.
      DealDamageToMonster(m_damage);
      DetermineMonsterReaction();
      BroadcastEvent();
      // Clearing the hit makes sure each stored hit is processed only once.
      m_collData = null;
    }
  }

  /// <summary>
  /// Has two paths. With zero directDamage, the calculator derives damage from stats, the attack
  /// multiplier is applied to the raw value, and a block zeroes it. Otherwise directDamage is taken
  /// as raw, and the multiplier is applied to the final value. Both paths then divide by elemental
  /// resistance, except for Special attacks.
  /// </summary>
  protected virtual void CalculateMonsterDamage()
  {
    bool crit = false;
    // Invincibility is handled the same way as blocking, both for zeroing damage and for the Block
    // damage type.
    bool defending = m_monster.IsBlocking() || m_monster.Invincible;

    PlayerAttack atk = m_collData.attack;
    if (atk == null)
    {
      Dbg.LogWarn("m_collData.attack is null", Dbg.NBLogType.COMMON_WARNING);
      m_damage.rawDamage = m_damage.finalDamage = 0;
      return;
    }

    float dmgMod = atk.multiplier;
    
    if (UnityEngine.Mathf.Approximately(m_collData.directDamage, 0.0f))
    {
      bool normalDamage = !atk.CanCritical();
      
      // The calculator's finalDamage output is overwritten at the end of this method, so only
      // rawDamage and crit matter here.
      BattleDamageCalculator.CalculateDamage(
        m_collData.attackerData, m_monster.Data, normalDamage, m_collData.ignoreArmour,
        out m_damage.rawDamage, out m_damage.finalDamage, out crit);
    
      // No damage when attack is blocked.
      if (defending)
      {
        dmgMod = 0.0f;
      }
      
      m_damage.rawDamage *= dmgMod;
      // Resetting the multiplier to 1 stops it from being applied a second time when finalDamage
      // is computed. Example: raw 20 with multiplier 1.5 gives 30; if the monster is blocking, it
      // gives 0.
      dmgMod = 1.0f;
    }
    
    else 
    {
      // On this path dmgMod keeps the attack multiplier and is not zeroed by blocking. Example:
      // direct 40, multiplier 2 and resistance 2 give a final damage of 40.
      m_damage.rawDamage = m_collData.directDamage;
    }
    
    // Flat damage should not get modified with elemental power.
    if (atk.type != PlayerAttack.Type.Special)
    {
      // The resistance for the attacker's element divides the damage: 2.0 halves it and 0.5
      // doubles it.
      dmgMod /= m_monster.Data.m_monsterData.resistances[(int)m_collData.attackerData.AttackElement];
    }

    // The first matching rule wins: None, then Skill as Special, then Block, Critical, any other
    // non-Normal type as Heavy, and finally Normal.
    if (m_collData.attack.type == PlayerAttack.Type.None)
    {
      m_damage.damageType = DamageType.None;
    }
    else if (m_collData.attack.type == PlayerAttack.Type.Skill)
    {
      m_damage.damageType = DamageType.Special;
    }
    else if (defending)
    {
      m_damage.damageType = DamageType.Block;
    }
    else if (crit)
    {
      m_damage.damageType = DamageType.Critical;
    }
    else if (atk.type != PlayerAttack.Type.Normal)
    {
      m_damage.damageType = DamageType.Heavy;
    }
    else if (m_collData.attack.type != PlayerAttack.Type.None)
    {
      m_damage.damageType = DamageType.Normal;
    }
    
    m_damage.finalDamage = m_damage.rawDamage * dmgMod;
    m_damage.attacker = m_collData.attackerData;
    m_damage.defender = m_monster.Data;
  }
  
  protected virtual void DetermineMonsterReaction()
  {
    PlayerAttack atk = m_collData.attack;
    if (atk == null)
    {
      return;
    }

    // Blocked attacks cause no reaction.
    if (m_damage.damageType == DamageType.Block) 
    {
      return;
    }
      
    // Criticals, ripostes and the cutscene heavy attack all use the heavy hit animation.
    bool heavyStagger = m_damage.damageType == DamageType.Critical ||
      atk.type == PlayerAttack.Type.Ripost || atk.animation == "Cutscene_HeavyAttack";

    // Fatality.
    if (m_monster.Data.Hp == 0.0f)
    {
      UnityEngine.AnimationState state = m_monster.AnimPlayer.Play("Death");
      // Speed down a bit.
      state.speed = 0.5f;
    }
    else if (NeedToPlayHitAnimation(atk, m_monster.Data.m_monsterData.isBoss))
    {
      // The Hit state is entered before the animation is played, so the monster's state matches
      // the reaction.
      m_monster.ChangeState(Monster.State.Hit);

      if (heavyStagger)
      {
        m_monster.PlayHitHeavyAnim(atk.direction);
      }
      else if (atk.type == PlayerAttack.Type.Heavy)
      {
        m_monster.PlayHitHeavyAnim(atk.direction);
      }
      else
      {
        m_monster.PlayHitAnim(atk.direction);
      }
    }
  }
  
  public virtual void DealDamageToMonster(DamageData p_damage)
  {
    // LateUpdate already checks player HP, but this method is public and keeps the same rule for
    // outside callers.
    if (m_player.Data.Hp == 0.0f)
    {
      return;
    }
    m_monster.TakeDamage(p_damage.finalDamage);
  }
  
  protected virtual void BroadcastEvent()
  {
    Messenger<DamageData>.Invoke("monster_receive_dmg", m_damage);
  }

  /// <summary>
  /// Waits until the current animation stops or passes m_animationTreshold, then idles and stuns
  /// the monster for m_stunTime, but only if it is still alive.
  /// </summary>
  protected virtual IEnumerator MakeMonsterStun()
  {
    Dbg.Log("MonsterDamageLogic:MakeMonsterStun()", Dbg.NBLogType.COMMON_LOG);
    while (m_monster.AnimPlayer.IsPlaying && m_monster.AnimPlayer.GetCurrentAnimNormalizeTime() < m_animationTreshold)
    {
      yield return null;
    }
    
    if (m_monster.Data.Hp > 0.0f)
    {
      m_monster.Idle();
      m_monster.AnimPlayer.Play("Idle_01");
      SingletonComponent<StunLogic>.Instance.StunMonster(m_stunTime, null);
    }
  }

  /// <summary>
  /// Bosses react only while stunned. Other monsters react when the Hit state is reachable, they
  /// are not turning or attacking, and they are idle-timed, have no attack, have an interruptible
  /// attack or are stunned. An attack that demands a reaction, or a winning critical roll, forces a
  /// reaction in every case.
  /// </summary>
  protected virtual bool NeedToPlayHitAnimation(PlayerAttack p_attack, bool p_isBoss)
  {
    if (!m_monster.AnimPlayer.enabled)
    {
      return false;
    }
    
    // The roll is drawn on every call, even when the damage is not critical.
    float randVal = UnityEngine.Random.Range(0.0f, 1.0f);
    bool critHit = m_damage.damageType == DamageType.Critical && randVal < m_criticalInteruptChance;

    var stunLogic = SingletonComponent<StunLogic>.Instance;
    bool monsterStun = stunLogic != null && stunLogic.IsMonsterStunning();

    bool ok = false;

    if (p_isBoss)
    {
      ok = monsterStun;
    }
    else
    {
      ok =
        m_monster.IsReachableFromCurrent(Monster.State.Hit) &&
        !m_monster.IsTurning() &&
        m_monster.CurrentState != Monster.State.Attack &&
        (m_monsterAI.IdleTimer.Counter > 0.0f || m_monster.CurrentAttack == null ||
        m_monster.CurrentAttack.IsInteruptable() || monsterStun);
    }

    return ok || p_attack.DoesMonsterNeedToReact() || critHit;
  }

  #endregion
}
