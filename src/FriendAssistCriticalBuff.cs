/*
 * Critical-chance assist buff: apply saves the player's chance and adds the friend's assist value,
 * reset writes the saved value back; a chance of 0.1 with value 0.05 becomes 0.15, then 0.1 again.
 * Both do nothing without friendData.
 */
using UnityEngine;

/// This class gives the assist a buff effect, and increase the damage.
public class FriendAssistCriticalBuff : FriendAssistBuff {

	#region Non monobehaviour function
    
	public override SkillEnum.AssistSkill assistSkillType{
		get{ return SkillEnum.AssistSkill.BuffCritical; }
	}

    float m_defaultCriticalChance = 0f;

    protected override void ApplyBuff(PlayerData p_playerData) {
        if (friendData != null) {
            float dmgBuffValue = friendData.FriendAssistValue;
            Dbg.Log("Friend Assist Critical Buf: " + dmgBuffValue, Dbg.NBLogType.COMMON_LOG);
            // Reset writes this saved value, so any other change to CriticalChance during the buff
            // is lost.
            m_defaultCriticalChance = p_playerData.CriticalChance;
            p_playerData.CriticalChance += dmgBuffValue;
        }
    }
    protected override void ResetBuff(PlayerData p_playerData) {
        if (friendData != null) {
            p_playerData.CriticalChance = m_defaultCriticalChance;
        }
    }
	#endregion
}
