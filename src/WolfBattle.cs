/*
 * Pulls the player back to a fixed distance from the battle reference point after the wolf
 * enrages. The logic is disabled at battle ready and enabled by wolf_rage. While it is enabled,
 * LateUpdate runs a stray, idle player back and keeps the monster AI off during the move. When the
 * run finishes, controllers are restored only if the battle has started, and the logic disables
 * itself again.
 */
using UnityEngine;

public class WolfBattle : BattleLogic
{
    bool m_battleStart;

    protected override void Awake()
    {
        base.Awake();
        Messenger.AddListener("wolf_rage", OnRage);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Messenger.RemoveListener("wolf_rage", OnRage);
    }

    protected override void OnBattleReady()
    {
        base.OnBattleReady();
        this.enabled = false;
    }

    protected override void OnBattleStart()
    {
        // this logic is disabled until wolf rage
        m_battleStart = true;
    }

    protected override void OnBattleEnd()
    {
        m_battleStart = false;
    }

    void OnRage()
    {
        this.enabled = true;
    }

    void OnPlayerFinishReturn()
    {
        if (m_battleStart)
        {
            Dbg.Log("Re-enable player and monster controllers.", Dbg.NBLogType.COMMON_LOG);
            m_playerController.enabled = true;
            m_monsterAI.enabled = true;
            m_player.IsReady = true;
            m_player.Idle();
            m_monster.Idle();
        }

        this.enabled = false;
    }

    protected override void LateUpdate()
    {
        BattleManager bm = BattleManager.Instance;
        // Example: a reference point of (0,0,0), a player facing (0,0,1) and a distance of 5 give
        // an expected position of (0,0,-5).
        Vector3 expectPos = bm.BattleReferencePoint - m_player.transform.forward * bm.BattleReferenceDistance;
        float dist = Vector3.Distance(expectPos, m_player.transform.position);

        // The 0.001 tolerance ignores tiny drift. The not-moving check avoids issuing a new RunTo
        // while one is in progress.
        if (m_player.Data != null && m_player.Data.Hp != 0 
            && dist > 0.001f && !m_player.IsMoving())
        {
            Dbg.Log("Waiting player to return", Dbg.NBLogType.COMMON_LOG);
            m_playerController.enabled = false;
            m_monsterAI.enabled = false;
            m_player.RunTo(expectPos, 10, OnPlayerFinishReturn);
        }

        if (m_player.IsMoving() && m_monsterAI.enabled)
        {
            m_monsterAI.enabled = false;
        }
    }
}
