/*
 * Runs the PrintOutMaterialInfo hook each time the application returns from a pause or regains
 * focus, through Unity's application callbacks.
 */
using UnityEngine;

public class DebugPlayerTemplate : MonoBehaviour
{
    public void OnApplicationPause(bool p_pause)
    {
        if(p_pause == false)
        {
            PrintOutMaterialInfo();
        }
    }

    public void OnApplicationFocus(bool p_focus)
    {
        if(p_focus)
        {
            PrintOutMaterialInfo();
        }
    }

    private void PrintOutMaterialInfo()
    {
    }
}
