/*
 * Base for attack assists that gives them a hit reaction: the monster idles, plays a random hit
 * effect when it has MonsterSpecialFx, and plays the heavy bottom-to-top hit animation, falling
 * back to the normal one when the heavy one returns false.
 */
using UnityEngine;

public abstract class FriendAssistAttack : FriendAssistSkill {
    #region Non monobehaviour function
	protected void PlayHitReaction() {
        monster.Idle();
        MonsterSpecialFx specialFx = monster.GetComponent<MonsterSpecialFx>();
        if (specialFx != null) {
            specialFx.PlayRandomHitFX();
        }

        if (!monster.PlayHitHeavyAnim(PlayerAttack.Direction.BottomToTop)) {
            monster.PlayHitAnim(PlayerAttack.Direction.BottomToTop);
        }
    }
	#endregion
}
