/*
 * Applies the same frame-based collider switching as Bull to the boss variant, on top of
 * Monster_TrashBoss behavior. Every update in the Attack state sets the collider from the current
 * frame of three named animations, and exiting Attack turns it back on.
 */
using UnityEngine;

public class BullBoss : Monster_TrashBoss {

	protected override void OnExit(System.Enum p_current, System.Enum p_next) 
	{
		Monster.State fromState 		= (Monster.State)p_current;
		if (fromState == Monster.State.Attack) {
			collider.enabled			= true;
		}
		base.OnExit(p_current, p_next);
	}

	protected override void Update() 
	{
		base.Update();
		
		if (CurrentState != Monster.State.Attack) {
			return;
		}
		
		// For example, "Att_Combo_01" has the collider off for frames 19 to 65; animations not
		// listed here keep whatever state the collider had.
		if (CurrentAttack != null && m_anim.CurrentAnim != null) {
			int currentFrame			= m_anim.CurrentAnim.GetFrame();
			if (CurrentAttack.animationName == "Att_Special_01") {
				if (currentFrame > 24) {
					collider.enabled	= false;
				} else {
					collider.enabled	= true;
				}
			} else if (CurrentAttack.animationName == "Att_Up") {
				if (currentFrame > 6 && currentFrame < 36) {
					collider.enabled	= false;
				} else {
					collider.enabled	= true;
				}
			} else if (CurrentAttack.animationName == "Att_Combo_01") {
				if (currentFrame > 18 && currentFrame < 66) {
					collider.enabled	= false;
				} else {
					collider.enabled	= true;
				}
			}
		}
	}
}
