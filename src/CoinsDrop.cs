/*
 * Coin sprite that starts hidden and, once shown at a position, drifts upward at a speed that
 * drops by m_ascendDecel per second but never falls below 2.
 */
using UnityEngine;

public class CoinsDrop : MonoBehaviour
{
	public float m_ascendSpeed = 150;
	public float m_ascendDecel = 2.0f;
	
	private Vector3 m_ascendVec = Vector3.zero;
	private Vector3 m_position = Vector3.zero;
	
	private void Awake()
	{
		gameObject.SetActiveRecursively(false);
	}
	
	public void Show(Vector3 p_position)
	{
		m_position = p_position;
		m_ascendVec = Vector3.zero;
		m_ascendVec.y = m_ascendSpeed;
		gameObject.SetActiveRecursively(true);
	}
	
	public void Hide()
	{
		gameObject.SetActiveRecursively(false);
	}
	
	private void LateUpdate()
	{
		// Example: speed 150 and deceleration 2 give about 148 units per second after one second.
		m_position += m_ascendVec*Time.deltaTime;
		m_ascendVec.y -= m_ascendDecel*Time.deltaTime;
		m_ascendVec.y = Mathf.Max(2, m_ascendVec.y);
		transform.position = m_position;
	}
}
