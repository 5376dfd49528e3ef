/*
 * Wolf armor variant that slows the monster's animation to m_monsterSloMoPercent, a quarter speed
 * by default, during extreme mode, and switches the super attack to OmniSlash when enabled.
 */
using UnityEngine;

/// This armour set uses the WolfArmorPlayerSkill skill. also changes the super attack.
public class DarkWolfArmorPlayerSkill : WolfArmorPlayerSkill {
    [SerializeField] float m_monsterSloMoPercent = 0.25f;

    /// <summary>
    /// Replaces the base end handler: turns the effect off, applies the exhaust modifier to all
    /// three stats and restores the monster's time scale to 1; battle end also runs it.
    /// </summary>
    protected override void OnExtremeModeEnd() {
        skillEffectOn = false;          
        SetPlayerStatModifier(m_exhaustMod, m_exhaustMod, m_exhaustMod);

        if (null != monster) {
            monster.AnimPlayer.TimeScale = 1f;
        }
    }

    protected override void OnTriggerExtremeMode() {
        base.OnTriggerExtremeMode();

        if (null != monster) {
            monster.AnimPlayer.TimeScale = m_monsterSloMoPercent;
        }
    }

    protected override void OnEnable() {
        base.OnEnable();
        if (null != SuperAttackSystem.Instance) {
            SuperAttackSystem.Instance.ChangeSuperAttack(typeof(OmniSlash));
        }
    }

    protected override void OnBattleEnd() {
        base.OnBattleEnd();
        OnExtremeModeEnd();
    }
}
