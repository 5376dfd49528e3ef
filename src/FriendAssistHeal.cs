using UnityEngine;

/// This class gives the assist a heal effect, giving player hp.
public class FriendAssistHeal : FriendAssistSkill {

	#region Non monobehaviour function
    
	public override SkillEnum.AssistSkill assistSkillType{
		get{ return SkillEnum.AssistSkill.Heal; }
	}
    /// give player HP
	public override void OnSkillTrigger() {
        // Heals by the friend's assist value. A null friendData throws here, because only player
        // is checked.
        if (player != null) player.RefillHp(friendData.FriendAssistValue);
    }
	#endregion
}
