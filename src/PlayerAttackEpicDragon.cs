/*
 * Replaces swipe handling in the epic dragon's final phase. There, each directional swipe skips
 * power-move detection and becomes a Normal attack with a falling-attack animation chosen per
 * direction. In other phases the base handling runs. OnBattleReady casts the monster AI to
 * EpicDragonAI, so this logic has to be paired with that AI.
 */
using UnityEngine;

public class PlayerAttackEpicDragon : PlayerAttackLogic
{
  #region Variables

  /// <summary>
  /// Static initialization can use the constants declared below because const values are fixed at
  /// compile time.
  /// </summary>
  private static readonly string[] ms_fallingAttacks = { FALLING_ATTACK_LEFT_ANIM, FALLING_ATTACK_RIGHT_ANIM };

  private const string FALLING_ATTACK_LEFT_ANIM = "Falling_Att_Left";
  private const string FALLING_ATTACK_RIGHT_ANIM = "Falling_Att_Right";

  private EpicDragonAI m_dragonAI;

  #endregion

  #region Methods

  protected override void OnBattleReady()
  {
    base.OnBattleReady();
    m_dragonAI = (EpicDragonAI)m_monsterAI;
  }
  
  protected override void OnPlayerSwipe(PlayerAttack.Direction p_atkDir)
  {
    // Indexed by the direction's integer value. The empty entries at 0 and 1 are replaced by a
    // random falling animation.
    string[] atkAnims = new string[] {
      string.Empty, string.Empty, // No attack or skill anims for now.
      FALLING_ATTACK_LEFT_ANIM, FALLING_ATTACK_RIGHT_ANIM,
      FALLING_ATTACK_LEFT_ANIM, FALLING_ATTACK_RIGHT_ANIM,
      FALLING_ATTACK_LEFT_ANIM, FALLING_ATTACK_RIGHT_ANIM
    };
    
    if (p_atkDir != PlayerAttack.Direction.None)
    {
      if (m_dragonAI.phase == EpicDragonAI.Phase.FINAL)
      {
        string anim = atkAnims[(int)p_atkDir];
        if (string.IsNullOrEmpty(anim))
        {
          anim = NBContainerUtil.RandomElement(ms_fallingAttacks);
        }
        PlayerAttack attack = new PlayerAttack();
        attack.animation = anim;
        attack.type = PlayerAttack.Type.Normal;
        attack.direction = p_atkDir;
        
        m_player.RegisterAttackCommand(attack);
        
        // A swipe while blocking makes the player ready, so the attack can cut through the block.
        if (m_blockSlashEnabled && m_player.IsBlocking())
        {
          m_player.IsReady = true;
        }
      }
      else
      {
        base.OnPlayerSwipe(p_atkDir);
      }
    }
  }
  
  #endregion
}
