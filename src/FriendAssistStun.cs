/*
 * Stuns the monster for as many seconds as the friend's assist value. The coroutine switches off
 * the monster and its AI, plays the hit reaction and waits half a second. Only if the monster is
 * still alive does it play the idle animation and hand the stun time to the stun logic. The
 * monster component is turned back on either way, while the AI is left off here.
 */
using UnityEngine;
using System.Collections;

public class FriendAssistStun : FriendAssistAttack {

    protected DamageData m_massiveDamageData = new DamageData();

    public override SkillEnum.AssistSkill assistSkillType {
        get{
            return SkillEnum.AssistSkill.Stun;
        }
    }

    public override void OnSkillTrigger()
    {
        if(friendData != null) {
            StartCoroutine(PlayMonsterStunReact());
        }
    }

    protected IEnumerator PlayMonsterStunReact() {
        float stunTime = friendData.FriendAssistValue;
        monster.enabled = false;
        monsterAI.enabled = false;
        PlayHitReaction();

        Waiter waiter = new Waiter();
        yield return StartCoroutine(waiter.WaitUntil(0.5F, false));

        if(monster.Data.Hp > 0) {
            monster.AnimPlayer.Play("Idle_01");
            Dbg.Log("Friend Assist Stun: " + stunTime, Dbg.NBLogType.COMMON_LOG);
            StunLogic.Instance.StunMonster(stunTime);
        }

        monster.enabled = true;
    }
}
