/*
 * Gives CutsceneAnimSq three clips and their start times in seconds, assigned after the base Awake
 * has run.
 */
using UnityEngine;

public class BlendAnimSeq_Cutscene_Tutorial_Mob : CutsceneAnimSq
{
    private string[] animationList = { "Intro", "Rage", "Idle_01" };
    private float[] sequenceTime = { 0f, 2f, 4.3f };

    public override void Awake()
    {
        base.Awake();
        m_animationList = animationList;
        m_sequenceTime = sequenceTime;
    }
}
// End of BlendAnimSeq_Cutscene_Tutorial_Mob.cs
