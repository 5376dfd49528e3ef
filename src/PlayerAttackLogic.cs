/*
 * Turns player input into attack commands and detects power moves. Swipes and UI buttons become
 * PowerMove actions added to a recent-input list, and each input has a matching expiry timer that
 * Update counts down and removes when it runs out. When the list contains any PowerMove.commands
 * sequence as a contiguous run, the list is cleared and a power-move attack is registered;
 * otherwise a swipe becomes a plain directional attack. "player_begin_atk" takes stamina for
 * power-move animations.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerAttackLogic : BattleLogic
{
  #region Variables

  /// <summary>
  /// Public and static, so changing it affects every instance, including subclasses.
  /// </summary>
  public static bool m_blockSlashEnabled = true;

  /// <summary>
  /// Seconds that each recorded input stays usable for power-move matching.
  /// </summary>
  public float m_inputExpTime = 5.0f;

  /// <summary>
  /// Parallel lists: the timer at index i belongs to the input at index i, so every add and remove
  /// must touch both lists.
  /// </summary>
  private List<float> m_expTimes = new List<float>();
  private List<PowerMove.Action> m_inputs = new List<PowerMove.Action>();

  #endregion

  #region Message Functions

  protected override void Awake()
  {
    base.Awake();
    
    Messenger<PlayerAttack.Direction>.AddListener("attack_swipe_interpreted", OnPlayerSwipe);
    Messenger<PlayerController.Button>.AddListener("battle_ui_button_pressed", OnUiButtonPressed);
    Messenger<PlayerAttack>.AddListener("player_begin_atk", OnPlayerBeginAttack);
  }
  
  protected override void OnDestroy()
  {
    base.OnDestroy();
    Messenger<PlayerAttack.Direction>.RemoveListener("attack_swipe_interpreted", OnPlayerSwipe);
    Messenger<PlayerController.Button>.RemoveListener("battle_ui_button_pressed", OnUiButtonPressed);
    Messenger<PlayerAttack>.RemoveListener("player_begin_atk", OnPlayerBeginAttack);
  }

  #endregion

  #region Methods

  #region Private Methods

  /// <summary>
  /// Sliding-window search. With inputs [A,B,C] and command [B,C], maxFitCount is 1: i=0 fails at A
  /// and i=1 matches. A command longer than the input list gives a negative maxFitCount and returns
  /// false; an empty command always matches.
  /// </summary>
  private bool FindMatchCommand(PowerMove.Action[] p_commandList)
  {
    int listCommandSize = p_commandList.Length;
    int maxFitCount = m_inputs.Count - listCommandSize;

    // Search for components.
    for (int i = 0; i <= maxFitCount; ++i)
    {
      bool ok = true;

      // need to compare all individual elements
      for (int j = 0; j < listCommandSize; ++j)
      {
        // Break out immediately.
        if (m_inputs[i + j] != p_commandList[j])
        {
          ok = false;
          break;
        }
      }

      // the desired input sequence was found
      if (ok)
      {
        return true;
      }
    }

    return false;
  }

  #endregion

  #region Protected Methods

  protected bool DetectPowerMove(PowerMove.Action p_action)
  {
    // Inputs are not recorded at all while the player cannot enter the Attack state.
    if (!m_player.IsReachableFromCurrent(Player.State.Attack))
    {
      return false;
    }

    // The new action is added before matching, so it can complete a sequence.
    m_inputs.Add(p_action);

    int foundInputIndex = -1;
    // The first matching command in array order wins, and its index selects the animation,
    // direction, multiplier and MoveEnum value.
    for (int i = 0; i < PowerMove.commands.Length; ++i)
    {
      if (FindMatchCommand(PowerMove.commands[i]))
      {
        foundInputIndex = i;
        break;
      }
    }

    if (foundInputIndex != -1)
    {
      m_inputs.Clear();
      m_expTimes.Clear();

      PlayerAttack powerAtk = new PlayerAttack();
      powerAtk.animation = PowerMove.moves[foundInputIndex];
      powerAtk.type = PlayerAttack.Type.PowerMove;
      powerAtk.direction = PowerMove.attackDirections[foundInputIndex];
      powerAtk.multiplier = PowerMove.dmgMultipliers[foundInputIndex];
      powerAtk.forceCleanHit = true;
      powerAtk.interuptAnimation = true;

      m_player.RegisterAttackCommand(powerAtk);
      m_player.IsReady = true;
      
      m_player.Idle();
      
      Messenger<PowerMove.MoveEnum>.Invoke("power_move", (PowerMove.MoveEnum)foundInputIndex);
      
      return true;
    }

    // The timer is added only when nothing matched, because a match clears both lists; this keeps
    // them the same length.
    m_expTimes.Add(m_inputExpTime);

    return false;
  }

  protected virtual void OnPlayerSwipe(PlayerAttack.Direction p_atkDir)
  {
    if (p_atkDir != PlayerAttack.Direction.None)
    {
      // detect success, do not continue to detect
      if (DetectPowerMove(PowerMove.GetActionFromDirection(p_atkDir)))
      {
        return;
      }

      PlayerAttack attack = new PlayerAttack();
      // A None-type attack is classified as DamageType.None by MonsterDamageLogic.
      attack.type = PlayerAttack.Type.None;
      attack.direction = p_atkDir;

      m_player.RegisterAttackCommand(attack);
      
      if (m_blockSlashEnabled && m_player.IsBlocking())
      {
        m_player.IsReady = true;
      }
    }
  }

  protected virtual void OnUiButtonPressed(PlayerController.Button p_button)
  {
    // Buttons that are not mapped leave Action.None, which is still added to the input list.
    PowerMove.Action action = PowerMove.Action.None;
    switch (p_button)
    {
    case PlayerController.Button.LeftArrow:
      action = PowerMove.Action.DodgeLeft;
      break;
    case PlayerController.Button.RightArrow:
      action = PowerMove.Action.DodgeRight;
      break;
    case PlayerController.Button.Shield:
      action = PowerMove.Action.Block;
      break;
    }

    DetectPowerMove(action);
  }
  
  protected virtual void OnPlayerBeginAttack(PlayerAttack p_attack)
  {
    // reduce stamina for power moves
    PowerMove.MoveEnum moveEnum = PowerMove.GetMoveEnum(p_attack.animation);
    if (moveEnum != PowerMove.MoveEnum.None)
    {
      // The cost is subtracted as it is, with no lower bound applied here.
      m_player.Stamina -= PowerMove.staminaCosts[(int)moveEnum];
    }
  }

  protected override void Update()
  {
    // Iterating backwards lets RemoveAt drop entries without skipping the element that shifts into
    // the removed slot.
    for (int i = m_inputs.Count - 1; i >= 0 ; i--) 
    {
      m_expTimes[i] -= Time.deltaTime;
      
      // the element should be erased
      if (m_expTimes[i] <= 0.0f)
      {
        m_inputs.RemoveAt(i);
        m_expTimes.RemoveAt(i);
      }
    }
  }

  #endregion

  #endregion
}
