/*
 * Before the base reaction, a current attack whose animation is in knockBackAnims gets knock speed
 * 5 written onto it.
 */
using UnityEngine;

public class PlayerDamageByShark : PlayerDamageLogic
{
  #region Variables

  private static readonly string[] knockBackAnims = new string[] { "Att_Special_01"};
  private static readonly float knockSpeed = 5.0f;

  #endregion

  #region Methods

  protected override void DeterminePlayerReaction()
  {
    MonsterAttack atk = m_monster.CurrentAttack;
    // IndexOf returns -1 when the name is missing, so only listed animations match.
    if (atk != null && System.Array.IndexOf(knockBackAnims, atk.animationName) >= 0)
    {
      atk.knockSpeed = knockSpeed;
    }
    
    base.DeterminePlayerReaction();
  }

  #endregion
}
