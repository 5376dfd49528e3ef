/*
 * Deals one critical hit to the current monster when the friend assist fires, with damage equal to
 * the friend's assist value. The battle-ready step looks up the damage logic. Each trigger refills
 * one reused damage record, broadcasts it as received damage so listeners such as life steal can
 * react, and then passes it to that damage logic.
 */
using UnityEngine;

public class FriendAssistMassiveDamage : FriendAssistAttack {

    protected MonsterDamageLogic m_monsterDamageLogic;
    protected DamageData m_massiveDamageData = new DamageData();

    public override SkillEnum.AssistSkill assistSkillType {
        get{
            return SkillEnum.AssistSkill.MassiveDamage;
        }
    }

    public override void OnSkillTrigger()
    {
        if(m_massiveDamageData != null && friendData != null && monster != null) {
            m_massiveDamageData.attacker = friendData;
            m_massiveDamageData.damageType = DamageType.Critical;
            m_massiveDamageData.rawDamage = m_massiveDamageData.finalDamage = friendData.FriendAssistValue;
            m_massiveDamageData.defender = monster.Data;

            PlayHitReaction();
            Messenger<DamageData>.Invoke("monster_receive_dmg", m_massiveDamageData);
            // This needs OnBattleReady to have found an object named BattleLogic that carries a
            // MonsterDamageLogic.
            m_monsterDamageLogic.DealDamageToMonster(m_massiveDamageData);
        }
    }

    protected override void OnBattleReady()
    {
        base.OnBattleReady ();
        GameObject stageLogic = GameObject.Find("BattleLogic");
        if (stageLogic != null) {
            m_monsterDamageLogic = stageLogic.GetComponent<MonsterDamageLogic>();
        }
    }
}
