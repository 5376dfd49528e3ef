/*
 * Hydra full-set armour skill. When HP falls to 21 percent or below, it plays a cutscene once;
 * after that, for 65 seconds of game time, it regenerates HP and raises attack speed, both
 * stronger the lower HP is. Update polls HP, starts the trigger coroutine and applies the effect
 * each frame until the timer reaches zero or the player dies. Cutscene and battle messages gate
 * the effect through m_active and pause or resume the timer. The effect starts only when the Hydra
 * cutscene ends, and a failed cutscene lets the skill trigger again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HydraArmorPlayerSkill : PlayerSkill, ArmorSetSkill {
    /// <summary>
    /// This threshold is compared against the player's HpPercent; the skill triggers at or below
    /// it.
    /// </summary>
    private static readonly float triggerCondition = 0.21F;
    private static readonly float maxSpeedModifier = 1.85F;
    private static readonly float maxHpRegeneratingRate = 0.2F;
    private static readonly float minHpRegeneratingRate = 0.004F;

    [SerializeField]
    protected PlayerBuffFx m_buffFxPrefab;

    private float m_duration = 65F;
    private float m_hpRegenerationRate;
    /// <summary>
    /// Set when the cutscene is requested and cleared only by a failed cutscene, so the effect runs
    /// at most once while this component lives.
    /// </summary>
    private bool m_skillTriggered;
    /// <summary>
    /// Gates the per-frame regeneration; it is false during cutscenes and after battle end even
    /// while the effect is on.
    /// </summary>
    private bool m_active;
    private PlayerBuffFx m_buffFx;
    private NBTimer m_skillTimer;
    private bool m_skillEffectOn;
    /// <summary>
    /// Stops Update from starting a second trigger coroutine while the first one is still waiting
    /// on the player's animation.
    /// </summary>
    private bool m_triggerPending;

    public override SkillEnum.SelfSkill selfSkillType {
        get {
            return SkillEnum.SelfSkill.None;
        }
    }

    public SkillEnum.ArmorSetSkill armorSkillType {
        get {
            return SkillEnum.ArmorSetSkill.Hydra;
        }
    }

    private bool skillEffectOn {
        get {
            return m_skillEffectOn;
        }
        // True spawns the buff effect on the spine bone; false destroys it and restores attack
        // speed to 1. Both branches also copy the value into m_active.
        set {
            if(value) {
                if(null != m_buffFxPrefab) {
                    m_buffFx = PlayerBuffFx.InstantiateFx(
                                   m_buffFxPrefab.gameObject, 
                                   player, 
                                   "Male_ Spine", 
                                   TransformAttachMode.PARENT_ORIGIN
                               );
                }
            }
            else {
                if(null != m_buffFx) {
                    Destroy(m_buffFx.gameObject);
                }

                if(null != player) {
                    player.AttackSpeedModifier = 1F;
                }
            }

            m_skillEffectOn = value;
            m_active = value;
        }
    }

    public bool skillTriggered {
        get {
            return m_skillTriggered;
        }
    }

    public override bool DoesCharacterHaveSkill(PlayerData p_data)
    {
        bool res = p_data.IsEquipingFullSet(GLOBAL.HYDRA_SETNAME);
        return res;
    }

    protected override void Awake() {
        base.Awake();

    }

    protected override void OnDestroy() {
        base.OnDestroy();

        if(skillEffectOn) {
            skillEffectOn = false;
        }
    }

    private void OnEnable() {
        m_skillTimer = gameObject.AddComponent<NBTimer>();
        m_skillTimer.Name = "Hydra Armour Timer";
        m_skillTimer.IsRealtime = false;

        Messenger<CutsceneController.CutsceneType>.AddListener("cutscene_start", OnCutsceneStart);
        Messenger<CutsceneController.CutsceneType>.AddListener("cutscene_end", OnCutsceneEnd);
        Messenger.AddListener("battle_start", OnBattleStart);
        Messenger.AddListener("battle_end", OnBattleEnd);
    }

    private void OnDisable() {
        if(null != m_skillTimer) {
            Destroy(m_skillTimer);
        }

        Messenger<CutsceneController.CutsceneType>.RemoveListener("cutscene_start", OnCutsceneStart);
        Messenger<CutsceneController.CutsceneType>.RemoveListener("cutscene_end", OnCutsceneEnd);
        Messenger.RemoveListener("battle_start", OnBattleStart);
        Messenger.RemoveListener("battle_end", OnBattleEnd);
    }

    protected void OnCutsceneStart(CutsceneController.CutsceneType p_cutscene) {
        if(!this.enabled) {
            return;
        }

        m_active = false;

        // A zero counter means no countdown is running, so there is nothing to pause.
        if(null != m_skillTimer && m_skillTimer.Counter != 0F) {
            m_skillTimer.Pause(true);
        }
    }

    protected void OnCutsceneEnd(CutsceneController.CutsceneType p_cutscene) {
        if(!this.enabled) {
            return;
        }

        if(null == m_skillTimer) {
            return;
        }

        m_active = skillEffectOn;

        // The Hydra cutscene starts the effect and the 65 second countdown; any other cutscene
        // only resumes a countdown that was paused.
        if(p_cutscene == CutsceneController.CutsceneType.SKILL_HYDRA_ARMOR_SELF) {
            if(null != player && null != m_buffFxPrefab) {
                skillEffectOn = true;
                m_skillTimer.CountDown(m_duration);
            }
        }
        else {
            if(m_skillTimer.Counter != 0F) {
                m_skillTimer.Pause(false);
            }
        }
    }

    private void OnBattleStart() {
        if(!this.enabled) {
            return;
        }

        m_active = skillEffectOn;
    }

    private void OnBattleEnd() {
        if(!this.enabled) {
            return;
        }

        m_active = false;
    }

    private void Update() {
        if(null == player || player.Data == null) {
            return;
        }

        if(player.Data.Hp == 0F) {
            if(skillEffectOn) {
                skillEffectOn = false;
            }
            return;
        }

        if(skillEffectOn) {
            if(m_active) {
                // Both lerps fall from full strength at 0 HP to none at full HP. At HpPercent 0.1,
                // regeneration is 0.2 - 0.196 * 0.1 = 0.1804 of HpPercent per second, and the
                // speed modifier is 1.85 - 0.85 * 0.1 = 1.765.
                m_hpRegenerationRate = Mathf.Lerp(maxHpRegeneratingRate, minHpRegeneratingRate, player.Data.HpPercent);
                player.AttackSpeedModifier = Mathf.Lerp(maxSpeedModifier, 1F, player.Data.HpPercent);
                player.Data.HpPercent += m_hpRegenerationRate * Time.deltaTime;
                // The timer is checked only while active, so a countdown that ends between battles
                // is noticed once the next battle starts.
                if(m_skillTimer.Counter == 0F) {
                    skillEffectOn = false;
                }
            }
        }
        else {
            if(!m_skillTriggered && !m_triggerPending && triggerCondition >= player.Data.HpPercent) {
                if(null != SingletonComponent<CutsceneController>.Instance) {
                    m_triggerPending = true;
                    StartCoroutine(TriggerSkill());
                }
            }
        }
    }

    private IEnumerator TriggerSkill() {
        // The coroutine waits for the player's animation to be enabled, then checks again whether
        // the player is still alive before requesting the cutscene.
        while(!player.animation.enabled) {
            yield return null;
        }

        m_triggerPending = false;

        if(null == player || player.Data == null || player.Data.Hp == 0F) {
            yield break;
        }

        m_skillTriggered = true;
        StartCoroutine(SingletonComponent<CutsceneController>.Instance.PlayCutscene(CutsceneController.CutsceneType.SKILL_HYDRA_ARMOR_SELF, OnCutsceneFailed));
    }

    /// <summary>
    /// Clearing the flag re-arms the HP check in Update for a later attempt.
    /// </summary>
    private void OnCutsceneFailed(CutsceneController.CutsceneType p_cutscene) {
        if(p_cutscene != CutsceneController.CutsceneType.SKILL_HYDRA_ARMOR_SELF) {
            return;
        }

        m_skillTriggered = false;
    }
}
