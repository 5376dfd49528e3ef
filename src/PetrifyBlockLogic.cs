/*
 * A block system in which a perfect block against a non-ranged attack petrifies the monster
 * instead of running the base perfect-block handling. Init finds a MonsterPetrifiedLogic on the
 * same object and gives it the shake interval; PetrifyTarget passes it the duration and armourMod.
 * A flag marks a petrify block, so finishing the block sends "perfect_block_end" once.
 */
using UnityEngine;

public abstract class PetrifyBlockLogic : BlockSystem
{
  #region Variables

  [SerializeField]
  private float m_duration = 0;
  public float duration
  {
    get
    {
      return m_duration;
    }

    set
    {
      m_duration = value;
    }
  }

  protected MonsterPetrifiedLogic m_petrifiedLogic = null;
  public MonsterPetrifiedLogic petrifiedLogic
  {
    get
    {
      return m_petrifiedLogic;
    }
  }

  public float armourMod
  {
    get;
    set;
  }

  protected bool m_petrifyAttack = false;
  [SerializeField]
  private float m_monsterShakeInterval = 3.0f;

  #endregion

  #region Methods

  protected virtual bool IsPetrifyAttack(MonsterAttack p_attack)
  {
    // Any non-null attack that is not Ranged counts as a petrify attack.
    return p_attack != null && !(p_attack.type == MonsterAttack.Type.Ranged);
  }

  protected override void Awake()
  {
    base.Awake();

    // Resets the serialized duration to 0, so callers must set duration before a petrify happens
    // for it to last.
    duration = 0;
  }

  public override void Init()
  {
    base.Init();

    // The component is looked up only once; a reference found earlier is kept across later Init
    // calls.
    if (null == m_petrifiedLogic)
    {
      m_petrifiedLogic = gameObject.GetComponent<MonsterPetrifiedLogic>();
    }

    if (null != m_petrifiedLogic)
    {
      m_petrifiedLogic.Init();

      m_petrifiedLogic.shakeInterval = m_monsterShakeInterval;
    }
  }

  public virtual void PetrifyTarget()
  {
    // Requires Init to have found a MonsterPetrifiedLogic; m_petrifiedLogic stays null when the
    // component is absent.
    m_petrifiedLogic.OnPetrified(duration, armourMod, null);
  }

  protected override void OnPerfectBlock(MonsterAttack p_attack)
  {
    if (IsPetrifyAttack(p_attack))
    {
      m_perfectBlock = true;

      m_player.IsReady = true;

      m_petrifyAttack = true;

      PetrifyTarget();

      Messenger.Invoke("perfect_block");
    }
    else
    {
      base.OnPerfectBlock(p_attack);
    }
  }

  protected override void OnPlayerFinishBlock()
  {
    // Only blocks that petrified the monster send the end message, and the flag is cleared so the
    // message is sent once. The base finish handling is not invoked from this override.
    if (m_perfectBlock)
    {
      if (m_petrifyAttack)
      {
        m_petrifyAttack = false;
        Messenger.Invoke("perfect_block_end");
      }
    }
  }

  #endregion
}
