/*
 * Ends the monster flames in the epic dragon battle when the dragon enters its final or ground
 * phase, or when the final-phase cutscene finishes. The flame components are found once at battle
 * start and kept for BurnOut.
 */
using UnityEngine;

public class FlameLogicInEpicDragonBattle : BattleLogic
{
    private MonsterFlameLogic[] m_flameLogics = null;

    void OnEnable()
    {
        Messenger<EpicDragonAI.Phase>.AddListener("epicdragon_phase_change", OnPhaseChange);
    }

    void OnDisable()
    {
        Messenger<EpicDragonAI.Phase>.RemoveListener("epicdragon_phase_change", OnPhaseChange);
    }

    protected override void OnBattleStart()
    {
        base.OnBattleStart();

        if (m_flameLogics == null) {
            // Searched only once, so flames created later are not in the cached array.
            m_flameLogics = FindObjectsOfType(typeof(MonsterFlameLogic)) as MonsterFlameLogic[];
        }
            
        if (m_flameLogics == null) {
            Destroy(this);
        }
    }

    protected override void OnCutsceneFinish(CutsceneController.CutsceneType p_type)
    {
        base.OnCutsceneFinish(p_type);
        
        if(p_type == CutsceneController.CutsceneType.EPICDRAGON_FINAL_PHASE)
        {
            BurnOut();
        }
    }

    void OnPhaseChange(EpicDragonAI.Phase p_phase)
    {
        if (p_phase == EpicDragonAI.Phase.FINAL || p_phase == EpicDragonAI.Phase.GROUND) {
            BurnOut();
        }
    }

    void BurnOut()
    {
        for (int i = 0; i < m_flameLogics.Length; ++i) {
            // Null entries are skipped, so a destroyed flame does not stop the loop.
            if (null != m_flameLogics[i]) {
                m_flameLogics[i].OnBurnOut();
            }
        }
    }
}
