/*
 * Before the standard reaction runs, a center-zone monster attack gets knock speed 5; the value is
 * written onto the monster's current attack object.
 */
using UnityEngine;

public class PlayerDamageByBull : PlayerDamageLogic
{
  private static readonly float knockSpeed = 5.0f;

  protected override void DeterminePlayerReaction()
  {
    MonsterAttack atk = m_monster.CurrentAttack;
    if (atk != null && atk.zone == MonsterAttack.Zone.Center)
    {
      atk.knockSpeed = knockSpeed;
    }
    
    base.DeterminePlayerReaction();
  }
}
