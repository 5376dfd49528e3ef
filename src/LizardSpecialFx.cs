/*
 * Shakes the camera with the "Drop" preset on stumbling down, except during cutscenes.
 */
using UnityEngine;

public class LizardSpecialFx : MonsterSpecialFx
{
    void OnStumbleDown()
    {
        if (m_monster.CurrentState == Monster.State.Cutscene)
            return;

        // Vibrate camera
        ShakeCamera("Drop");
    }
}
