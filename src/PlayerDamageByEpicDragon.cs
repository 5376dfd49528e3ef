/*
 * Adjusts player hit reactions against the epic dragon. OnPlayerGetHit records whether the hit was
 * a fireball or fire breath. The reaction is then skipped on perfect defense, made ready on a
 * successful block, replaced by a falling-hit animation in the final phase, or otherwise passed to
 * the base reaction, with a delayed idle after fire hits. The fire flag is cleared at the end of
 * the normal paths.
 */
using UnityEngine;

public class PlayerDamageByEpicDragon : PlayerDamageLogic
{
  #region Variables
  
  private const string FALLING_HIT_ANIM = "Falling_Hit";
  private const string FALLING_DEATH_ANIM = "Falling_Death";
  private bool m_fireAttack = false;
  
  private EpicDragonAI m_dragonAI;
  
  #endregion
  
  #region Methods
  
  #region Event Handlers
  
  protected override void OnBattleReady()
  {
    base.OnBattleReady();
    m_dragonAI = (EpicDragonAI)m_monsterAI;
  }
  
  protected override void OnPlayerGetHit(MonsterCollisionData p_collData)
  {
    base.OnPlayerGetHit(p_collData);
    
    MonsterAttack atk = p_collData.attack;
    m_fireAttack = EpicDragon.IsFireBallAttack(atk) || EpicDragon.IsFireBreathAttack(atk);
  }
  
  #endregion

  #region Private & Protected Methods

  protected override void DeterminePlayerReaction()
  {
    if (m_perfectDefense)
    {
      return;
    }
    
    // Invincibility is counted as a successful block, so the player simply becomes ready.
    m_blockSucceed |= m_player.Invincible;

    if (m_blockSucceed)
    {
      m_player.IsReady = true;
      return;
    }
    else if (m_dragonAI.phase == EpicDragonAI.Phase.FINAL)
    {
      // Special knockback animation for last phase.
      if (m_player.Data.Hp > 0.0f)
      {
        m_player.AnimPlayer.Play(FALLING_HIT_ANIM, 0.08f);
        m_player.ChangeState(Player.State.Hit);
      }
    }
    else
    {
      // Dodge flows.
      bool dodge = m_fireAttack && !(m_player.CurrentState == Player.State.Strafe);
      if (dodge)
      {
        StartCoroutine(m_player.DelayIdle(0.2f, true));
      }

      base.DeterminePlayerReaction();
    }
    
    m_fireAttack = false;
  }

  #endregion

  #endregion
}
