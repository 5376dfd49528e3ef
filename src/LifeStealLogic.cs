/*
 * Heals the player by a percentage of the damage it deals. On battle ready it adds up the values
 * of every LifeSteal entry in the player's self skills, then disables itself if the total is zero
 * or gets or adds the life-steal effect on the player. Each received-damage message that is not of
 * type None or Special, and whose attacker is this player's data, drains life and plays the
 * effect.
 */
using UnityEngine;

public class LifeStealLogic : PlayerSkill {
    private float m_lifeStealValue = 0;
    private PlayerLifeStealFx m_fx;
    
    public override SkillEnum.SelfSkill selfSkillType {
        get {
            return SkillEnum.SelfSkill.LifeSteal;
        }
    }

    protected override void Awake() {
        base.Awake();

        Messenger<DamageData>.AddListener("monster_receive_dmg", OnMonsterReceiveDamage);
    }

    protected override void OnDestroy() {
        base.OnDestroy();

        Messenger<DamageData>.RemoveListener("monster_receive_dmg", OnMonsterReceiveDamage);
    }

    protected override void OnBattleReady() {
        base.OnBattleReady();
        m_lifeStealValue = 0;

        if(player != null && player.Data != null) {
            SkillEnum.SelfSkill[] skills = player.Data.SelfSkills;
            float[] skillValues = player.Data.SelfSkillValues;

            for(int i = 0; i < skills.Length; i++) {
                if(skills[i] == SkillEnum.SelfSkill.LifeSteal) {
                    // Values pair with skills by index, and several LifeSteal entries add
                    // together.
                    m_lifeStealValue += skillValues[i];
                }
            }
        }

        if(m_lifeStealValue == 0) {
            this.enabled = false;
        }
        else {
            m_fx = InitLifeStealEffect(player.gameObject);
        }
    }

    public override bool DoesCharacterHaveSkill(PlayerData p_data)
    {
        return p_data.GetSkillIndex(SkillEnum.SelfSkill.LifeSteal) > -1;
    }

    protected virtual void OnMonsterReceiveDamage(DamageData p_dmg) {
        // The listener is registered in Awake, so it still receives messages after the component
        // is disabled; this check drops them.
        if(!this.enabled || m_lifeStealValue == 0) {
            return;
        }

        if(p_dmg.damageType == DamageType.None || p_dmg.damageType == DamageType.Special) {
            return;
        }

        if(p_dmg.attacker != player.Data) {
            return;
        }

        // The total is a percentage: 10 with a final damage of 57 gives 5.7. Its integer part, 5,
        // passes the check and the full 5.7 is drained, while any result below 1 drains nothing.
        float drainValue = m_lifeStealValue * p_dmg.finalDamage * 0.01F;
        if((int)drainValue > 0) {
            player.DrainLife(drainValue);
            if(m_fx != null) {
                m_fx.Play();
            }
        }
    }

    private PlayerLifeStealFx InitLifeStealEffect(GameObject p_character) {
        if(p_character == null) {
            return null;
        }

        PlayerLifeStealFx fx = p_character.GetComponent<PlayerLifeStealFx>();
        if(fx == null) {
            fx = p_character.AddComponent<PlayerLifeStealFx>();
        }

        return fx;
    }
}
