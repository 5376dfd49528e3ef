/*
 * Player skill of the stone dragon armor set. It counts perfect blocks and triggers the skill when
 * the count reaches m_triggerCondition. OnBattleReady creates a StoneDragonArmorBlockLogic once
 * and sets its petrify duration and armour factor: these come from the monster when it is a
 * StoneDragon and from this skill's fields otherwise. On battle_start every other BlockSystem in
 * the scene is disabled, and around the trigger cutscene the monster is made invincible and a buff
 * effect is attached to the player.
 */
using UnityEngine;

public class StoneDragonArmorPlayerSkill : ArmorSetPlayerSkill
{
  [SerializeField]
  protected StoneDragonArmorBlockLogic m_skillLogicPrefab;
  [SerializeField]
  protected PlayerBuffFx m_buffFxPrefab;

  /// <summary>
  /// Perfect blocks counted this battle; reset on each battle_ready.
  /// </summary>
  private int m_blockCount = 0;

	private StoneDragonArmorBlockLogic m_blockLogic;
  private PlayerBuffFx m_buffFx;
  
  [SerializeField]
  protected float m_duration = 8;
  [SerializeField]
  private float m_armourMultiplier = 1;
  [SerializeField]
  protected int m_triggerCondition = 3;

	public StoneDragonArmorBlockLogic blockLogic
	{
		get
		{
			return m_blockLogic;
		}
	}

	protected override void OnBattleReady()                                                       {
  	base.OnBattleReady();
  	if (!enabled)
  	  return;
  	
  	// The StoneDragon casts below rely on this check.
  	var haveStoneDragonOnlyBattle = (monster != null) && (monster is StoneDragon);
    
    m_blockCount = 0;
		if (null == m_blockLogic)
		{
			m_blockLogic = Instantiate(m_skillLogicPrefab) as StoneDragonArmorBlockLogic;

		}

		if (null != m_blockLogic)
		{
      if (haveStoneDragonOnlyBattle)
      {
        m_blockLogic.duration = ((StoneDragon)monster).petrifyDuration;
        m_blockLogic.armourMod = ((StoneDragon)monster).petrifiedArmourMod;
      }
      else
      {
        m_blockLogic.duration = m_duration;
        m_blockLogic.armourMod = m_armourMultiplier;
      }
			m_blockLogic.Init();
		}
	}
  
  private void OnBattleStart()                                                                  {
    // Disables every BlockSystem found except the block logic, so only it stays enabled.
    var blockSystems = FindObjectsOfType(typeof(BlockSystem)) as BlockSystem[];
    for (int i = 0; i < blockSystems.Length; ++i)
    {
      if (blockSystems[i] != m_blockLogic)
      {
        blockSystems[i].enabled = false;
      }
    }
  }
	
	/// <summary>
	/// The listeners and the block logic follow this skill's enabled state, so a disabled skill
	/// neither counts blocks nor reacts to battle_start.
	/// </summary>
	private void OnEnable()                                                                       {
		if (null != m_blockLogic)
		{
			m_blockLogic.enabled = true;
		}
		Messenger.AddListener("perfect_block", OnPerfectBlock);
		Messenger.AddListener("battle_start", OnBattleStart);
	}
	
	private void OnDisable()                                                                      {
		if (null != m_blockLogic)
		{
			m_blockLogic.enabled = false;
		}
		Messenger.RemoveListener("perfect_block", OnPerfectBlock);
		Messenger.RemoveListener("battle_start", OnBattleStart);
	}

  protected override void PreCutsceneInitialization()                                           {
    // The monster stays invincible from before the cutscene until PostCutsceneInitialization.
    m_blockLogic.skillEnabled = true;
    monster.Invincible = true;
  }
  protected override void PostCutsceneInitialization()                                          {
    if (null != player && null != m_buffFxPrefab)
    {
      // The effect is attached to the player's Sword_Bone and keeps its local transform.
      m_buffFx = PlayerBuffFx.InstantiateFx(m_buffFxPrefab.gameObject, player, "Sword_Bone", TransformAttachMode.RETAIN_LOCAL_TRANSFORM);
    }
    if (null != monster)
    {
      monster.Invincible = false;
    }
  }
    
  private void OnPerfectBlock()                                                                 {
    if (!enabled || m_skillTriggered || null == monster)                                        return;
    
  	// Blocks are not counted when there is no CutsceneController instance.
  	if (null == SingletonComponent<CutsceneController>.Instance)                                return;
  	
		m_blockCount++;
    
		// The equality test fires only when the count reaches the condition exactly, on the third
		// block with the default of 3; later blocks push the count past it.
		if (m_triggerCondition == m_blockCount)
		{
			TriggerSkill();
		}
  }
}
