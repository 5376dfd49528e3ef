/*
 * Wobbles an object around its local up axis for a short time after Shake is called, then returns
 * it to the rotation it had when the shake began. Shake saves that rotation and enables the
 * component. Update rebuilds the rotation from it every frame and disables itself once the
 * duration has passed.
 */
using UnityEngine;

public class MonsterShakeScript : MonoBehaviour 
{
	public float   m_amplitude    = 0.025f;
	public float   m_duration     = 0.2f;
	public float   m_frequency    = 4.0f;

	private float m_period;
	private float m_time;
	private float m_angularVec;

	private Quaternion m_defaultRot = Quaternion.identity;

	public void Start()
	{
		enabled = false;
	}

	public void Shake()
	{
		// This is to reshake if it was already shaking.
		if (enabled) {
			// Stopping first restores the saved rotation, so the new default is not captured
			// mid-wobble.
			this.Stop ();
		}
	
		m_defaultRot = transform.rotation;

		if (m_frequency != 0.0f) {
			m_period = 1.0f / m_frequency;
		}

		m_defaultRot = transform.rotation;

		// With the default frequency of 4, the period is 0.25 and m_angularVec is 1440, so Update
		// computes z = sin(1440 * t) * 0.025.
		m_angularVec = 360.0f / m_period;
		m_time = 0.0f;
		
		enabled = true;
	}

	public void Stop()
	{
		transform.rotation = m_defaultRot;
		enabled = false;
	}

    public void Pause(bool p_pause)
    {
        if (IsShaking()) {
            enabled = !p_pause;
        }
    }

    public bool IsShaking()
    {
        return m_defaultRot != transform.rotation;
    }

    // Update is called once per frame
	private void Update ()
    {
		m_time += Time.deltaTime;
		float z = 0.0f;

		if (m_time < m_duration) {
			z = Mathf.Sin (m_angularVec * m_time) * m_amplitude;
		} else {
			enabled = false;
		}
		
		// Resetting to the saved rotation before each rotation keeps offsets from piling up. After
		// the duration z is 0, so the last frame lands back on the default.
		transform.rotation = m_defaultRot;
		transform.RotateAroundLocal (Vector3.up, z);
	}
}
