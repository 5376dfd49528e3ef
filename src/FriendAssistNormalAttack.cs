/*
 * Makes the friend assist land as one skill-type sword hit on the monster. Start adds collision
 * data describing an armour-ignoring, clean, animation-interrupting, bottom-to-top attack with a
 * multiplier of 2. The battle-ready step sets the first friend object as the attacker, and each
 * trigger broadcasts that data as a monster hit.
 */
using UnityEngine;

public class FriendAssistNormalAttack : FriendAssistAttack {

    protected PlayerCollisionData m_collData;

    public override SkillEnum.AssistSkill assistSkillType {
        get{
            return SkillEnum.AssistSkill.Default;
        }
    }

    protected virtual void Start() {
        m_collData = gameObject.AddComponent<PlayerCollisionData>();
        if (m_collData != null) {
            m_collData.ignoreArmour = true;
            m_collData.attackerData = friendData;
            m_collData.attack = new PlayerAttack();
            if (m_collData.attack != null) {
                m_collData.attack.direction = PlayerAttack.Direction.BottomToTop;
                m_collData.attack.forceCleanHit = true;
                m_collData.attack.interuptAnimation = true;
                m_collData.attack.multiplier = 2;
                m_collData.attack.type = PlayerAttack.Type.Skill;
            }
        }
    }

    protected override void OnBattleReady()
    {
        base.OnBattleReady ();
        // A disabled assist skips the attacker setup, so its collision data keeps no attacker
        // object.
        if (!this.enabled) {
            return;
        }

        if (SingletonComponent<StageManager>.Instance != null) {
            m_collData.attacker = SingletonComponent<StageManager>.Instance.FriendObjects[0];
        }
    }

    public override void OnSkillTrigger()
    {
        if (m_collData != null) {
            // The same collision data object is sent on every trigger.
            Messenger<PlayerCollisionData>.Invoke("monster_get_hit", m_collData);
        }
    }
}
