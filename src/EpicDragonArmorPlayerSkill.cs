/*
 * While active, every hit on the monster that is not special is repeated once after
 * m_delayDamageTime as a special hit of the same truncated raw damage. Update waits for
 * battle_start, then calls TriggerSkill while the skill is untriggered and the cutscene controller
 * is enabled; once triggered, or when no controller was found, it switches the skill on and off
 * each frame against m_minHpLimit. The skillActivated setter spawns the buff effect on the
 * player's sword bone when set true and destroys it when set false.
 */
using UnityEngine;
using System.Collections;

/// This armour set repeats every hit on the monster after a short delay while the player's hp stays high.
public class EpicDragonArmorPlayerSkill : ArmorSetPlayerSkill {
    #region Mono functions

    private bool m_active = false;
	private bool m_battleStarted = false;
    [SerializeField] PlayerBuffFx m_buffFxPrefab = null;
    PlayerBuffFx m_buffFx = null;
    MonsterDamageLogic m_monsterDamageLogic = null;
    CutsceneController m_cutsceneController = null;

    DamageData m_delayDamage = new DamageData();

    #endregion

    #region Variables
    [SerializeField] float m_delayDamageTime = 0.1f;
    [SerializeField] float m_minHpLimit = 0.9f;
	#endregion

	#region Methods

	bool skillActivated {
        get {
            return m_active;
        }
        set {
			// Each true spawns a new effect, so callers set it only when the value changes.
			if(value) {
                if (null != m_buffFxPrefab) {
                    m_buffFx = PlayerBuffFx.InstantiateFx(m_buffFxPrefab.gameObject, player, "Sword_Bone", TransformAttachMode.RETAIN_LOCAL_TRANSFORM);
                }
			} 
			else {
                if (null != m_buffFx) {
					Destroy(m_buffFx.gameObject);
				}
			}

            m_active = value;
		}
	}
	#endregion

	#region Skill override functions

    protected override void Awake() {
        base.Awake();

        // Starts inactive; at this point m_buffFx is null, so nothing is destroyed.
        skillActivated = false;
        Messenger.AddListener("battle_start", OnBattleStart);
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        Messenger.RemoveListener("battle_start", OnBattleStart);
    }

    protected override void OnBattleReady() {
        base.OnBattleReady();
        GameObject battleLogic = GameObject.Find("BattleLogic");
        if (battleLogic != null) {
            m_monsterDamageLogic = battleLogic.GetComponent<MonsterDamageLogic>();
        }

        if (null != player && null != monster) {
            // One DamageData is reused for every repeated hit, with player as attacker, monster as
            // defender and type Special.
            m_delayDamage.attacker = player.Data;
            m_delayDamage.defender = monster.Data;
            m_delayDamage.damageType = DamageType.Special;
        }

        if (null == m_cutsceneController) {
            m_cutsceneController = CutsceneController.Instance;
        }
    }
	
	void OnBattleStart() {
		m_battleStarted = true;
	}
	
    void OnEnable() {
        Messenger<DamageData>.AddListener("monster_receive_dmg", OnMonsterGetHit);
    }

    void OnDisable() {
        Messenger<DamageData>.RemoveListener("monster_receive_dmg", OnMonsterGetHit);
    }

    void OnMonsterGetHit(DamageData p_damage) {
        if (!skillActivated || p_damage == null) { return; }
        // The repeated hit and all special hits are ignored here, so a repeat is never repeated
        // again and the broadcast below cannot loop.
        if (p_damage != m_delayDamage && p_damage.damageType != DamageType.Special) {
            StartCoroutine(DelayDamage(p_damage));
        }
    }

    IEnumerator DelayDamage(DamageData p_damage) {
        yield return new WaitForSeconds(m_delayDamageTime);
        // After the delay, the repeat is dropped when player or monster is dead or the damage
        // logic was not found.
        if (null == m_monsterDamageLogic || null == player || null == monster
            || player.Data.Hp == 0f || monster.Data.Hp == 0f) {
            yield break;
        }
        // The cast truncates toward zero: 123.7 becomes 123.
        float roundDamage = (int)p_damage.rawDamage;
        m_delayDamage.rawDamage = m_delayDamage.finalDamage = roundDamage;

        // Broadcast before dealing the damage; this class's own listener sees the shared instance
        // and skips it.
        Messenger<DamageData>.Invoke("monster_receive_dmg", m_delayDamage);
        m_monsterDamageLogic.DealDamageToMonster(m_delayDamage);
    }
	
    void Update() {
		if(!m_battleStarted) {
			return; 
		}

        if (!skillTriggered && null != m_cutsceneController) {
            if (m_cutsceneController.enabled) TriggerSkill();
        } else {
            float playerHp = player.Data.HpPercent;

            // Same threshold both ways: with 0.9, HP at 0.89 switches off and HP at 0.9 switches
            // back on.
            if (skillActivated && playerHp < m_minHpLimit) {
                skillActivated = false;
            } else if (!skillActivated && playerHp >= m_minHpLimit) {
                skillActivated = true;
            }
        } 
    }


    /// Spawn a power up effect on player.
    protected virtual void PostCutsceneInitialization() {
        // Turn on the power up effect.
        if (!skillActivated) {
            skillActivated = true;
        }
    }

    #endregion
}
