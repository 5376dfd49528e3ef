/*
 * Sets the application frame-rate cap on Awake, truncating the float to int.
 */
using UnityEngine;

public class ApplicationSettingsInfo : MonoBehaviour
{
    public float m_desiredFpsCap = 60;
    
    public void Awake()
    {
        Application.targetFrameRate = (int) m_desiredFpsCap;
    }
}
