using UnityEngine;

public class PlayerDamageByWolfLogic : PlayerDamageLogic
{
  protected override void DeterminePlayerReaction()
  { // process taunt attack (knock player away) separately !!
    // A Signature attack on a living player either makes the player tumble, for this attack point,
    // or knocks them back at speed 10.
    if (m_player.Data.Hp > 0.0f && m_collData.attack.animationName == "Signature")
    {
      if(m_collData.attack.attackPoint == "LRearTailTrailRenderer")
      {
        m_player.AnimPlayer.Play("Tumble");
        m_player.ChangeState(Player.State.Hit);
      }
      else
      {
        // knock only when player is not dead
        KnockPlayer(10.0f);
      }
    }
    else
    {
      base.DeterminePlayerReaction();
    }
  }
}
