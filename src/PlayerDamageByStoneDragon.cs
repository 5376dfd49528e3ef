/*
 * Petrify mechanics against the stone dragon. Init creates the player petrify logic from a prefab
 * and finds a MonsterPetrifiedLogic in the scene. A hit during the dragon's petrify attack deals
 * no damage, triggers no reaction, is broadcast as DamageType.None, and petrifies the player
 * unless they defended perfectly or the monster itself is petrified. While the player is
 * petrified, each normal hit counts toward a death blow.
 */
using UnityEngine;

public class PlayerDamageByStoneDragon : PlayerDamageLogic
{
  #region Variables

  PlayerPetrifiedLogic m_playerPetrifyLogic = null;
  MonsterPetrifiedLogic m_monsterPetrifyLogic = null;

  [SerializeField]
  PlayerPetrifiedLogic m_playerPetrifyLogicPrefab = null;

  private StoneDragon m_dragon = null;

  /// <summary>
  /// Reset to 0 each time the player is newly petrified.
  /// </summary>
  private int m_deathBlowCounter = 0;
  private int m_deathBlowMaxCount = 3;

  #endregion

  #region Methods

  public override void Init()
  {
    base.Init();

    m_dragon = (StoneDragon)m_monster;

    if (null == m_playerPetrifyLogic && null != m_playerPetrifyLogicPrefab)
    {
      m_playerPetrifyLogic = GameObject.Instantiate(m_playerPetrifyLogicPrefab) as PlayerPetrifiedLogic;

      if (null != m_playerPetrifyLogic)
      {
        m_playerPetrifyLogic.Init();
      }
    }

    if (null == m_monsterPetrifyLogic)
    {
      m_monsterPetrifyLogic = GameObject.FindObjectOfType(typeof(MonsterPetrifiedLogic)) as MonsterPetrifiedLogic;

      if (null != m_monsterPetrifyLogic)
      {
        m_monsterPetrifyLogic.Init();
      }
    }
  }

  protected override void CalculatePlayerDamage()
  {
    if (m_dragon.performingPetrifyAttack)
    {
      m_damage.rawDamage = 0;
      m_damage.finalDamage = 0;
    }
    else
    {
      base.CalculatePlayerDamage();
    }
  }

  protected override void DeterminePlayerReaction()
  {
    // Without player petrify logic the base reaction never runs, because the null check is part of
    // this condition.
    if (!m_dragon.performingPetrifyAttack &&
      null != m_playerPetrifyLogic && !m_playerPetrifyLogic.petrified)
    {
      base.DeterminePlayerReaction();
    }
  }

  protected override void DealDamageToPlayer()
  {
    if (!m_dragon.performingPetrifyAttack)
    {
      if (null != m_playerPetrifyLogic && m_playerPetrifyLogic.petrified)
      {
        // Example: with a limit of 3, the third hit while petrified sets HP to 0 before the base
        // damage is applied.
        ++m_deathBlowCounter;

        if (m_deathBlowCounter >= m_deathBlowMaxCount)
        {
          m_player.Data.Hp = 0;
        }
      }

      base.DealDamageToPlayer();
    }
    else
    {
      if (!m_perfectDefense && null != m_playerPetrifyLogic)
      {
        if (null == m_monsterPetrifyLogic || !m_monsterPetrifyLogic.petrified)
        {
          m_playerPetrifyLogic.OnPetrified(m_dragon.petrifyDuration, m_dragon.petrifiedArmourMod, null);
          m_deathBlowCounter = 0;
        }
      }

      // The perfect-defense flag is consumed by the petrify hit, whether or not petrification
      // happened.
      m_perfectDefense = false;
    }
  }

  protected override void BroadcastEvent()
  {
    if (m_dragon.performingPetrifyAttack)
    {
      // Marked None so listeners can tell a petrify hit from real damage.
      m_damage.damageType = DamageType.None;
    }

    base.BroadcastEvent();
  }

  #endregion
}
