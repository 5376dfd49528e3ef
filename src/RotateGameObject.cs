/*
 * Spins the object around its local Z axis, turning by a negative angle when m_clockwise is set.
 */
using UnityEngine;

public class RotateGameObject : MonoBehaviour
{
    public bool m_clockwise = true;
    public float m_degreesPerSecond = 0.01f;

    private Transform m_transform;

    void Awake()
    {
        m_transform = transform;
    }

    public void Reset()
    {
        m_transform.rotation = Quaternion.identity;
    }

    void Update()
    {
        // The step is applied once per frame without Time.deltaTime, so the turning speed follows
        // the frame rate.
        m_transform.RotateAroundLocal(Vector3.forward, m_clockwise ? -m_degreesPerSecond : m_degreesPerSecond);
    }
}
