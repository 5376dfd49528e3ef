/*
 * Base for timed assist buffs: a trigger applies the subclass buff to the player's data and counts
 * down m_buffDuration seconds on an NBTimer added in Awake, and expiry resets the buff and stops
 * the effect. Cutscenes pause the timer and hide a playing effect, and battle end stops the timer.
 * Subclasses supply ApplyBuff and ResetBuff as a pair, where reset restores what apply changed.
 */
using UnityEngine;

public abstract class FriendAssistBuff : FriendAssistSkill {
    #region Monobehaviour functions

    public GameObject m_buffFxPrefab = null;
    ParticleSystemController m_buffFx = null;

	protected override void Awake() {
        base.Awake();

        // buffTimer exists only after Awake; every handler below uses it without a null check.
        buffTimer = gameObject.AddComponent<NBTimer>();

        if (m_buffFxPrefab != null) {
            GameObject fxContainer = Instantiate(m_buffFxPrefab) as GameObject;

            if (fxContainer != null) {
                m_buffFx = fxContainer.GetComponent<ParticleSystemController>();

                if (m_buffFx != null) {
                    // The effect instance stays inactive until the first trigger.
                    m_buffFx.gameObject.SetActiveRecursively(false);
                }
            }
        }

		Messenger.AddListener("battle_end", OnBattleEnd);
        Messenger<CutsceneController.CutsceneType>.AddListener("cutscene_start", OnCutsceneStart);
        Messenger<CutsceneController.CutsceneType>.AddListener("cutscene_end", OnCutsceneFinish);
    }

	protected override void OnDestroy() {
        base.OnDestroy();

        Messenger.RemoveListener("battle_end", OnBattleEnd);
        Messenger<CutsceneController.CutsceneType>.RemoveListener("cutscene_start", OnCutsceneStart);
        Messenger<CutsceneController.CutsceneType>.RemoveListener("cutscene_end", OnCutsceneFinish);
    }

    #endregion

    #region Non monobehaviour function
	public float m_buffDuration = 15;

	public NBTimer buffTimer {get; private set;}
    protected abstract void ApplyBuff(PlayerData p_playerData);
    protected abstract void ResetBuff(PlayerData p_playerData);

    public override void OnSkillTrigger() {
        if (player != null && player.Data != null) {
            ApplyBuff(player.Data);
            // OnBuffExpire is the countdown's end callback, so the reset happens through the
            // timer.
            buffTimer.CountDown(m_buffDuration, OnBuffExpire);
            if (m_buffFx != null) {
                // The effect takes the player's transform and is parented to the player so it
                // follows them.
                m_buffFx.transform.Copy(player.transform);
                m_buffFx.transform.parent = player.transform;
                m_buffFx.Play();
            }            
        }
    }

    protected void OnBuffExpire() {
        if (player != null && player.Data != null) {
            ResetBuff(player.Data);
            if (m_buffFx != null) {
                // Detached from the player before stopping.
                m_buffFx.transform.parent = null;
                m_buffFx.Stop(false);
            }
        }
    }

    protected virtual void OnCutsceneStart(CutsceneController.CutsceneType p_type) {
        if (!enabled) {
            return;
        }

        // A disabled buff ignores cutscenes, so its timer keeps running.
        buffTimer.Pause(true);

        if (m_buffFx != null && m_buffFx.IsPlaying()) {
            m_buffFx.gameObject.active = false;
        }
    }

    protected virtual void OnCutsceneFinish(CutsceneController.CutsceneType p_type) {
        if (!enabled) {
            return;
        }
        
        buffTimer.Pause(false);

        // The effect is shown again only if it still reports playing.
        if (m_buffFx != null && m_buffFx.IsPlaying()) {
            m_buffFx.gameObject.active = true;
        }
    }

    protected virtual void OnBattleEnd() {
        // A disabled buff with time left keeps its timer; otherwise the timer is stopped, and
        // its end callback OnBuffExpire resets the buff.
        if (!enabled && buffTimer.Counter > 0) { 
            return; 
        }
        
        buffTimer.Stop();
    }

    #endregion
}
