/*
 * Friend assist skill of the stone dragon armor set. When triggered, it runs the friend's other
 * assist skill, or the base normal attack when that skill is Default, and then petrifies the
 * monster through a MonsterPetrifiedLogic made from a prefab. OnBattleReady creates that logic
 * once, re-initialises it, and finds the friend's non-armor assist skill, whose type and sprite
 * this skill then reports. A Stun friend skill lengthens the petrification.
 */
using UnityEngine;

public class StoneDragonArmorAssistSkill : FriendAssistNormalAttack, ArmorSetSkill
{
	[SerializeField]
	protected PetrifiedLogic m_skillLogicPrefab;
  
  private MonsterPetrifiedLogic m_skillLogic;
  /// <summary>
  /// The friend's own assist skill found in OnBattleReady; assistSkillType, spriteName and
  /// OnSkillTrigger defer to it.
  /// </summary>
  private FriendAssistSkill m_friendAssistLogic;
  
  private bool m_skillTriggered = false;
  private float m_durationBonus = 0;
  
  [SerializeField]
  private float m_duration = 15;
  [SerializeField]
  private float m_armourMultiplier = 1.05f;
  

	public override SkillEnum.AssistSkill assistSkillType
	{
    get
    {
      // Reports None until a friend skill has been found.
      return (m_friendAssistLogic != null) ? m_friendAssistLogic.assistSkillType : SkillEnum.AssistSkill.None;
    }
	}

	public SkillEnum.ArmorSetSkill armorSkillType
	{
		get
		{
			return SkillEnum.ArmorSetSkill.StoneDragon;
		}
	}

	public override string spriteName
	{
		get
		{
      // This skill's own sprite name wins; otherwise the wrapped skill's name is used, or an empty
      // string when there is no wrapped skill.
      if (string.IsNullOrEmpty(m_spriteName))
      {
        return m_friendAssistLogic != null ? m_friendAssistLogic.spriteName : string.Empty;
      }
      return m_spriteName;
		}
	}

  public override string darkSpriteName
  {
    get
    {
      if (string.IsNullOrEmpty(m_spriteName))
      {
        return m_friendAssistLogic != null ? m_friendAssistLogic.darkSpriteName : string.Empty;
      }
      return m_darkSpriteName;
    }
  }

	public bool skillTriggered
	{
		get
		{
			return m_skillTriggered;
		}
	}

	public override bool DoesCharacterHaveSkill(PlayerData p_data)                              {
		return p_data.IsEquipingFullSet(GLOBAL.STONEDRAGON_SETNAME);
  }
  
  // ============================================================================
	// Unity overrides
	protected override void OnDestroy()                                                           {
		base.OnDestroy();

		// The petrify logic is a separately instantiated object, so it is destroyed along with
		// this skill.
		if (null != m_skillLogic)
		{
			Destroy(m_skillLogic.gameObject);
		}
	}

	// ============================================================================
	// Methods
	protected override void OnBattleReady()                                                     {
  	base.OnBattleReady();
  	// Skips all setup when SkillSystem left this skill disabled.
  	if (!enabled)                                                                               return;
  	
		if (null == m_skillLogic)
		{
			m_skillLogic = Instantiate(m_skillLogicPrefab) as MonsterPetrifiedLogic;
		}

		if (null != m_skillLogic)
		{
			// Init runs on every battle_ready so the logic picks up the current monster. The shake
			// interval is set afterwards and is only read when petrification starts.
			m_skillLogic.Init();
			m_skillLogic.shakeInterval = 3.0f;
		}
		
		// Reset each battle so that a previous friend's Stun bonus does not carry over.
		m_durationBonus = 0;
		var skillSystem = SingletonComponent<SkillSystem>.Instance;
		if (null != skillSystem)
		{
			foreach (var skill in skillSystem.skills)
			{
				// Armor set skills, this one included, are skipped, so the wrapped skill is the
				// friend's ordinary assist skill; the first match ends the search.
				if (skill == null)																											continue;
				else if (skill is ArmorSetSkill)																				continue;
				else if (friendData != null && skill is FriendAssistSkill && skill.DoesCharacterHaveSkill(friendData))			
				{
					m_friendAssistLogic = skill as FriendAssistSkill;
          if (m_friendAssistLogic.assistSkillType == SkillEnum.AssistSkill.Stun)
          {
            // A Stun friend skill extends petrification by the friend's assist value, e.g. 15 plus
            // 5 gives 20 seconds. Each battle_ready sets it afresh.
            m_durationBonus = friendData.FriendAssistValue;
          }
          break;
				}
			}
		}
	}

  public override void OnSkillTrigger()                                                          {
		if (null == m_skillLogic)
			return;

    if (m_friendAssistLogic != null)
    {
      // Default uses the inherited normal attack, and any other type runs the friend's own skill;
      // with no friend skill found, neither runs.
      if (m_friendAssistLogic.assistSkillType == SkillEnum.AssistSkill.Default)
      {
        base.OnSkillTrigger();
      }
      else
      {
        m_friendAssistLogic.OnSkillTrigger();
      }
    }
    // With the serialized defaults and no Stun bonus, this petrifies for 15 seconds and multiplies
    // Def by 1.05.
    m_skillLogic.OnPetrified(m_duration + m_durationBonus, m_armourMultiplier, null);
    m_skillTriggered = true;
  }
}
