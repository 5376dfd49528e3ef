/*
 * Switches blocking between the player's stone dragon armour skill and EpicDragonBlockLogic as the
 * epic dragon changes phase. The skill is active only in the GROUND phase. After the final-phase
 * cutscene, the skill's block logic takes over if the skill was triggered, and a perfect block in
 * the FINAL phase petrifies the target.
 */
using UnityEngine;

[RequireComponent(typeof(EpicDragonBlockLogic))]
public class StoneDragonArmorInEpicDragonBattle : BattleLogic
{
	EpicDragonAI m_dragonAI;
	
	StoneDragonArmorPlayerSkill m_stoneDragonSkill;
	
	EpicDragonBlockLogic m_blockLogic;
	
	bool m_hasStoneDragonSkill;
	
	protected override void Awake()
	{
		base.Awake();
		
		m_blockLogic = gameObject.GetComponent<EpicDragonBlockLogic>();
	}
	
	void OnEnable()
	{
		// Listening is tied to enabled, so the self-disabling in OnBattleStart also stops phase
		// and block messages.
		Messenger<EpicDragonAI.Phase>.AddListener("epicdragon_phase_change", EnableStoneDragonSkill);
		Messenger.AddListener("perfect_block", OnPerfectBlock);
	}
	
	void OnDisable()
	{
		Messenger<EpicDragonAI.Phase>.RemoveListener("epicdragon_phase_change", EnableStoneDragonSkill);
		Messenger.RemoveListener("perfect_block", OnPerfectBlock);
	}
	
	protected override void OnBattleReady()
	{
		base.OnBattleReady();
		
		if (null == m_dragonAI)
		{
			// The dragon AI is taken from the monster AI here, so OnBattleReady must run before
			// OnBattleStart. A non-EpicDragonAI leaves it null, and this component then turns
			// itself off.
			m_dragonAI = m_monsterAI as EpicDragonAI;
		}
	}
	
	protected override void OnBattleStart()
	{
		base.OnBattleStart();
		
		if (null == m_dragonAI)
		{
			enabled = false;
			return;
		}
		
		if (null == m_stoneDragonSkill)
		{
			// The skill lookup and the check for whether the player has it run once and are cached
			// for the rest of the object's life.
			m_stoneDragonSkill = FindObjectOfType(typeof(StoneDragonArmorPlayerSkill)) as StoneDragonArmorPlayerSkill;
			m_hasStoneDragonSkill = m_stoneDragonSkill != null && m_stoneDragonSkill.DoesCharacterHaveSkill(m_player.Data);
		}
		
		if (! m_hasStoneDragonSkill)
		{
			enabled = false;
		}
		else
		{
			EnableStoneDragonSkill(m_dragonAI.phase);
			// Enables the death cutscene for the skill's petrified logic.
			m_stoneDragonSkill.blockLogic.petrifiedLogic.enableDeathCutscene = true;
		}
	}
	
	protected override void OnCutsceneFinish(CutsceneController.CutsceneType p_type)
	{
		
		if (! m_hasStoneDragonSkill || null == m_stoneDragonSkill || ! m_stoneDragonSkill.skillTriggered)
		{
			return;
		}
		
		if (p_type == CutsceneController.CutsceneType.EPICDRAGON_FINAL_PHASE && m_stoneDragonSkill.blockLogic != null)
		{
			m_stoneDragonSkill.blockLogic.enabled = true;
			m_blockLogic.enabled = false;
		}
	}
	
	void EnableStoneDragonSkill(EpicDragonAI.Phase p_phase)
	{
		if (! m_hasStoneDragonSkill)
		{
			return;
		}
		
		// Example: in the GROUND phase the skill is on and the epic dragon block logic is off; any
		// other phase reverses this.
		m_stoneDragonSkill.enabled = p_phase == EpicDragonAI.Phase.GROUND;
		m_blockLogic.enabled = ! m_stoneDragonSkill.enabled;
	}
	
	void OnPerfectBlock()
	{
		if (m_stoneDragonSkill.skillTriggered && m_stoneDragonSkill.blockLogic != null && m_dragonAI.phase == EpicDragonAI.Phase.FINAL)
		{
			m_stoneDragonSkill.blockLogic.PetrifyTarget();
		}
	}
}
