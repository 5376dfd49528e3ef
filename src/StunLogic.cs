using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

/// <summary>
/// Common stun logic
/// </summary>
public class StunLogic : SingletonComponent<StunLogic>
{
    private Monster m_monster;
    private AIController m_monsterAI;
    private NBTimer m_stunTimer;
    private string m_stunAnim;

    /// <summary>
    /// Returns true if the monster is stunned
    /// </summary>
    public bool IsMonsterStunning()
    {
        // A timer that exists but has run down or been reset counts as not stunned.
        return m_stunTimer != null && m_stunTimer.Counter > 0;
    }

    public void Pause(bool p_pause)
    {
        // Only a running stun timer is paused or resumed, so a finished stun is never restarted by
        // toggling the component.
        if (IsMonsterStunning())
        {
            m_stunTimer.Pause(p_pause);
        }
    }

    void Start()
    {
        m_stunTimer = gameObject.AddComponent<NBTimer>();
        m_stunTimer.Name = "Stun Timer";

        Messenger.AddListener("battle_ready", OnBattleReady);
        Messenger.AddListener("battle_end", OnBattleEnd);
        Messenger<CutsceneController.CutsceneType>.AddListener("cutscene_start", OnCutsceneStart);
        Messenger<CutsceneController.CutsceneType>.AddListener("cutscene_end", OnCutsceneEnd);
    }

    void OnDestroy()
    {
        Messenger.RemoveListener("battle_ready", OnBattleReady);
        Messenger.RemoveListener("battle_end", OnBattleEnd);
        Messenger<CutsceneController.CutsceneType>.RemoveListener("cutscene_start", OnCutsceneStart);
        Messenger<CutsceneController.CutsceneType>.RemoveListener("cutscene_end", OnCutsceneEnd);
    }

    void OnEnable()
    {
        Pause(false);
    }

    void OnDisable()
    {
        Pause(true);
    }

    void OnBattleReady()
    {
        GameObject o = StageManager.Instance.EnemyObject;
        m_monster = o.GetComponent<Monster>();
        m_monsterAI = o.GetComponent<AIController>();
    }

    void OnBattleEnd()
    {
        m_stunTimer.Reset();
    }

    void OnCutsceneStart(CutsceneController.CutsceneType p_cutscene)
    {
        // Turning the component off during a cutscene also makes StunMonster and
        // StunMonsterAfterHit refuse new stuns until the cutscene ends.
        this.enabled = false;
    }

    void OnCutsceneEnd(CutsceneController.CutsceneType p_cutscene)
    {
        this.enabled = true;
    }

    /// <summary>
    /// Stun the monster for the given time. The monster will restore from stun after the time runs out.
    /// </summary>
    /// <param name="p_time">Time to stun the monster (in seconds)</param>
    /// <param name="p_anim">Stun animation name (optional)</param>
    /// <returns>Returns true if the stun operation is succesful, otherwise the monster is not interruptable now</returns>
    public bool StunMonster(float p_time, string p_anim = null)
    {
        // m_monster is set only on battle_ready, so calling this before that event throws on the
        // null monster.
        if (!this.enabled || !m_monster.CanStun())
            return false;

        Dbg.Log("StunMonster: " + p_time, Dbg.NBLogType.COMMON_LOG);
        m_stunAnim = p_anim;
        // The AI stays off for the whole stun and is turned back on only by OnMonsterStunEnd.
        m_monsterAI.enabled = false;
        m_stunTimer.CountDown(p_time, OnMonsterStunEnd);

        Messenger.Invoke("monster_stun");

        return true;
    }

    /// <summary>
    /// Stun the monster for the give time. The monster must be in hit state, otherwise the stunning counter will not run.
    /// </summary>
    /// <param name="p_onFailed">Callback if the stun operation is unsuccesful</param>
    public IEnumerator StunMonsterAfterHit(float p_stunTime, Action p_onFailed = null)
    {
        Dbg.Log("StunLogic:StunMonsterAfterHit()", Dbg.NBLogType.COMMON_LOG);

        if (!this.enabled)
            yield break;

        // The stun is refused unless the monster is alive and in the Hit state; a monster already
        // at zero HP is never stunned.
        if (m_monster == null || m_monster.CurrentState != Monster.State.Hit || m_monster.Data.Hp == 0)
        {
            if (p_onFailed != null)
                p_onFailed();

            yield break;
        }

        // p_onFailed also runs when StunMonster refuses, for example while a cutscene has this
        // component disabled or the monster cannot be stunned.
        if (!StunMonster(p_stunTime) && p_onFailed != null)
            p_onFailed();
    }

    void OnMonsterStunEnd()
    {
        // If the stun runs out during a cutscene or a super attack, the AI is left disabled and
        // monster_stun_end is not sent.
        if (CutsceneController.Instance.Playing || SuperAttack.Playing)
            return;

        Dbg.Log("OnMonsterStunEnd", Dbg.NBLogType.COMMON_LOG);
        m_monsterAI.enabled = true;

        Messenger.Invoke("monster_stun_end");
    }

    void Update()
    {
        if (IsMonsterStunning())
        {
            string op_stun_anim = (m_stunAnim == null) ? "Stun" : m_stunAnim;

            // A monster that dies mid-stun has its timer stopped, so the stun animation is not
            // forced over the death.
            if (m_monster.Data.Hp == 0)
            {
                m_stunTimer.Stop();
            }
            else if (!m_monster.AnimPlayer.IsPlaying || m_monster.IsPlayingIdleAnimation())
            {
                m_monster.TryPlayAnim(op_stun_anim);
            }
        }
    }
}
