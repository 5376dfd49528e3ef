/*
 * Damage assist buff: apply saves min and max attack and raises both by the friend's assist value,
 * reset writes the saved values back; an attack range of 10 to 20 with value 5 becomes 15 to 25,
 * then 10 to 20 again. Both do nothing without friendData.
 */
using UnityEngine;

/// This class gives the assist a buff effect, and increase the damage.

public class FriendAssistDmgBuff : FriendAssistBuff {

	#region Non monobehaviour function
    
	public override SkillEnum.AssistSkill assistSkillType{
		get{ return SkillEnum.AssistSkill.BuffDamage; }
	}

    float m_defaultMinAtk = 0f;
    float m_defaultMaxAtk = 0f;

    protected override void ApplyBuff(PlayerData p_playerData) {
        if (friendData != null) {
            float dmgBuffValue = friendData.FriendAssistValue;
            Dbg.Log("Friend Assist Damage Buf: " + dmgBuffValue, Dbg.NBLogType.COMMON_LOG);
            // Reset overwrites with these saved values, discarding other changes made during the
            // buff.
            m_defaultMinAtk = p_playerData.MinAttack;
            m_defaultMaxAtk = p_playerData.MaxAttack;
            p_playerData.MaxAttack += dmgBuffValue;
            p_playerData.MinAttack += dmgBuffValue;
        }
    }
    protected override void ResetBuff(PlayerData p_playerData) {
        if (friendData != null) {
            p_playerData.MaxAttack = m_defaultMaxAtk;
            p_playerData.MinAttack = m_defaultMinAtk;

        }
    }
	#endregion
}
