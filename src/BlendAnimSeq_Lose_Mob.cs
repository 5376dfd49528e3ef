/*
 * Runs a timed five-step taunt and idle sequence on the mob. Each clip is cross-faded over 0.3
 * seconds once scaled time passes its start time, and the component stops after the last step.
 */
using UnityEngine;

public class BlendAnimSeq_Lose_Mob : MonoBehaviour
{
    private float time = 0;
    private int index = 0;
    private string[] animationList = {    "Taunt",
                                        "Idle_03", 
                                        "Idle_05", 
                                        "Taunt",
                                        "Idle_01"};
    private float[] blendTime = {        0.3f, 
                                        0.3f, 
                                        0.3f,
                                        0.3f, 
                                        0.3f};
    private float[] timeScale = {        1,
                                        1, 
                                        1,
                                        1,
                                        1};
    /// <summary>
    /// Start times in seconds, ascending, paired by index with animationList, blendTime and
    /// timeScale, so all four arrays must keep the same length.
    /// </summary>
    private float[] sequenceTime = {    0,
                                        2,
                                        3,
                                        11, 
                                        13};

    void Awake()
    {
    }

    void Update()
    {
        time += Time.deltaTime;

        // At most one step fires per frame: if one frame carries time from 1.9 to 3.1, Idle_03
        // starts then and Idle_05 starts on the next frame.
        if (time > sequenceTime[index])
        {
            animation.CrossFadeQueued(animationList[index], blendTime[index], QueueMode.PlayNow);
            Time.timeScale = timeScale[index];
            ++index;

            if (index >= animationList.Length)
            {
                // Disabling stops Update, and zeroing index and time makes a later enable restart
                // at Taunt.
                enabled = false;

                index = 0;
                time = 0;
            }
        }
    }
}
// End of BlendAnimSeq_Lose_Mob.cs
