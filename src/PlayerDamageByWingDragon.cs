/*
 * Wing dragon special cases. A Signature attack with a multiplier of exactly 100 counts as an
 * explosion: it takes 30% of max HP, or nothing once the player is at or below that share, and
 * always plays a heavy bottom hit. A Heavy attack with a multiplier of about 0.05 gets no
 * reaction.
 */
using UnityEngine;

public class PlayerDamageByWingDragon : PlayerDamageLogic
{
  #region Variables

  private static readonly float explosionDamagePercent = 0.30f;

  #endregion

  #region Methods

  protected override void CalculatePlayerDamage()
  {
    // Explosion
    if (m_collData.attack.type == MonsterAttack.Type.Signature &&
      m_collData.attack.multiplier == 100)
    {
      // Example: MaxHp 1000 with HpPercent above 0.30 gives 300 damage; at or below 0.30 the
      // explosion does nothing.
      if (m_player.Data.HpPercent > explosionDamagePercent)
      {
        m_damage.rawDamage = m_damage.finalDamage = m_player.Data.MaxHp *
          explosionDamagePercent;
      }
      else
      {
        m_damage.rawDamage = m_damage.finalDamage = 0.0f;
      }
      
      m_damage.damageType = DamageType.Normal;
    }
    else
    {
      base.CalculatePlayerDamage();
    }
  }

  protected override void DeterminePlayerReaction()
  {
    if (m_player.Data.Hp > 0.0f)
    {
      if (m_collData.attack.type == MonsterAttack.Type.Signature &&
        m_collData.attack.multiplier == 100)
      {
        m_player.PlayHitHeavyAnim(Player.HitReact.Bottom);
        m_player.ChangeState(Player.State.Hit);
        // Returns before the base reaction so the heavy bottom hit is not replaced.
        return;
      }
      else if (m_collData.attack.type == MonsterAttack.Type.Heavy &&
        Mathf.Approximately(0.05f, m_collData.attack.multiplier))
      {
        // Can encounter about case when the attack doesn't do anything.
        // (ex> Execution attack which only applies debuffs)
        return;
      }
    }

    base.DeterminePlayerReaction();
  }

  #endregion
}
