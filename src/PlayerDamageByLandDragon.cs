/*
 * Land dragon special cases. A slam deals 999999 critical damage, a blocked rake deals none, and
 * every other attack uses the base calculation. While the dragon is diving, a living player hit by
 * anything but a geyser gets an attack-specific animation, is pushed back unless strafing, and
 * then becomes ready after a block or enters Hit. m_monster and m_monsterAI are cast to LandDragon
 * and LandDragonAI.
 */
using UnityEngine;

public class PlayerDamageByLandDragon : PlayerDamageLogic
{
  protected override void CalculatePlayerDamage()
  {
    if (m_collData.attack.animationName == LandDragon.SLAM_ATK_ANIM)
    {
      // INSTANT KILL.
      m_damage.rawDamage = m_damage.finalDamage = 999999;

      m_damage.damageType = DamageType.Critical;
    }
    else if (m_collData.attack.animationName == LandDragon.RAKE_ATK_ANIM && m_blockSucceed)
    {
      m_damage.rawDamage = m_damage.finalDamage = 0.0f;
      m_damage.damageType = DamageType.Block;
    }
    else
    {
      base.CalculatePlayerDamage();
    }
  }
  
  protected override void DeterminePlayerReaction()
  {
    LandDragon dragon = (LandDragon)m_monster;

    // Body slam uses knockback speed only.
    if (m_collData.attack.animationName == LandDragon.SLAM_ATK_ANIM)
    {
      // The slam's knock speed comes from the dragon's own setting and is written onto the attack
      // before either branch below runs.
      m_collData.attack.knockSpeed = dragon.slamKnockSpeed;
    }
    
    // Dragon just crashed the field.
    if (m_player.Data.Hp > 0.0f &&
      m_collData.attack.animationName != LandDragon.GEYSER_ATK_ANIM && dragon.diving)
    {
      if (m_collData.attack.animationName == LandDragon.RAKE_ATK_ANIM)
      {
        if (!m_blockSucceed)
        {
          m_player.AnimPlayer.Play("Tumble");
        }
      }
      else if (m_collData.attack.animationName == LandDragon.SNAP_ATK_ANIM)
      {
        m_player.AnimPlayer.Play("HitFly");
      }
      
      if (m_player.CurrentState != Player.State.Strafe)
      {
        // Player gets pushed back.
        Vector3 moveTo = m_player.transform.position - m_player.transform.forward * 4.0f;
        m_player.GetComponent<CharacterMovement>().MoveTo(moveTo, 10.0f, 2.0f, 2.5f, null);
      }

      // Blocking during a dive still moves the player back, but keeps them ready instead of
      // entering Hit.
      if (m_blockSucceed)
      {
        m_player.IsReady = true;
      }
      else
      {
        m_player.ChangeState(Player.State.Hit);
      }
    }
    else
    {
      base.DeterminePlayerReaction();
    }
  }
  
  protected override void OnPlayerFinishKnockback()
  {
    LandDragon dragon = (LandDragon)m_monster;
    LandDragonAI ai = (LandDragonAI)m_monsterAI;

    if (ai.phase == LandDragonAI.Phase.BodySlam)
    {
      if (m_player.Data.Hp > 0.0f) {
        m_player.IsReady = true;
        m_player.Idle();
      }
    }
    else if (!dragon.diving)
    {
      base.OnPlayerFinishKnockback();
    }
  }
}
