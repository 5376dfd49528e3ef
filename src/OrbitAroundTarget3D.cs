/*
 * Rotates this object's transform around a fixed point and axis at m_orbitVelocity degrees per
 * second, either for a set time or without end. Awake disables the component so Update runs only
 * after Orbit enables it, and StopOrbit zeroes the state and disables it again. A non-negative
 * period counts down each frame, and the frame that would overshoot rotates by the remaining time
 * only, so velocity 90 with period 1 turns about 90 degrees in total. A negative period never
 * counts down.
 */
using UnityEngine;

public class OrbitAroundTarget3D : MonoBehaviour
{
    void Awake()
    {
        this.enabled = false;
    }

    public bool IsOrbitFinished()
    {
        return m_orbitVelocity == 0;
    }

    public void StopOrbit()
    {
        Dbg.Log("Orbit Stop", Dbg.NBLogType.COMMON_LOG);
        m_orbitVelocity = 0f;
        m_period = 0f;
        m_orbitCenter = Vector3.zero;
        m_axisOfRotation = Vector3.zero;
        this.enabled = false;
    }

    public void Orbit(Vector3 p_center, float p_velocity, float p_period)
    {
        Orbit(p_center, p_velocity, p_period, Vector3.up);
    }

    public void Orbit(Vector3 p_center, float p_velocity, float p_period, Vector3 p_axisOfRotation)
    {
        Dbg.Log("Orbit Start", Dbg.NBLogType.COMMON_LOG);
        m_orbitCenter = p_center;
        m_axisOfRotation = p_axisOfRotation;
        m_orbitVelocity = p_velocity;
        m_period = p_period;

        this.enabled = true;
    }

    public void Update()
    {
        if (m_period >= 0f)
        {
            if (Time.deltaTime > m_period)
            {
                transform.RotateAround(m_orbitCenter, m_axisOfRotation, (m_period) * m_orbitVelocity);
                StopOrbit();
            }
            else
            {
                transform.RotateAround(m_orbitCenter, m_axisOfRotation, (m_orbitVelocity) * Time.deltaTime);
                m_period = m_period - Time.deltaTime;
            }
        }
        else
        {
            transform.RotateAround(m_orbitCenter, m_axisOfRotation, (m_orbitVelocity) * Time.deltaTime);
        }
    }

    private float m_orbitVelocity = 0f;
    private float m_period = 0f;
    private Vector3 m_orbitCenter = Vector3.zero;
    private Vector3 m_axisOfRotation = Vector3.zero;
}
