using UnityEngine;

/// <summary>
/// Enter and exit tween of a grid cell. Init takes the cell's laid-out position as its rest place;
/// OnEnter grows the cell from zero while it slides from rest + offset to rest, and OnExit scales it
/// to exitScale over exitDuration. Reset stops any tween and puts the cell back at rest.
/// </summary>
public class TweenCell : MonoBehaviour
{
	private const float ENTER_DURATION = 0.25f;

	public float exitDuration = 0.25f;
	public Vector3 exitScale = Vector3.zero;
	public Vector3 offset = Vector3.zero;

	private Vector3 m_restPosition;
	private Vector3 m_restScale;

	private bool m_tweening = false;
	private float m_time;
	private float m_duration;
	private Vector3 m_fromPosition;
	private Vector3 m_toPosition;
	private Vector3 m_fromScale;
	private Vector3 m_toScale;

	void Awake()
	{
		m_restPosition = transform.localPosition;
		m_restScale = transform.localScale;
	}

	void Update()
	{
		if (!m_tweening)
		{
			return;
		}

		m_time += Time.deltaTime;
		if (m_time >= m_duration)
		{
			m_tweening = false;
			transform.localPosition = m_toPosition;
			transform.localScale = m_toScale;
		}
		else
		{
			float ratio = m_time / m_duration;
			transform.localPosition = Vector3.Lerp(m_fromPosition, m_toPosition, ratio);
			transform.localScale = Vector3.Lerp(m_fromScale, m_toScale, ratio);
		}
	}

	public void Init()
	{
		Reset();
		m_restPosition = transform.localPosition;
	}

	public void Reset()
	{
		if (m_tweening)
		{
			m_tweening = false;
			transform.localPosition = m_toPosition;
		}
		transform.localScale = m_restScale;
	}

	public void OnEnter()
	{
		StartTween(m_restPosition + offset, m_restPosition, Vector3.zero, m_restScale, ENTER_DURATION);
	}

	public void OnExit()
	{
		StartTween(transform.localPosition, transform.localPosition, transform.localScale, exitScale, exitDuration);
	}

	private void StartTween(Vector3 p_fromPosition, Vector3 p_toPosition, Vector3 p_fromScale, Vector3 p_toScale, float p_duration)
	{
		m_fromPosition = p_fromPosition;
		m_toPosition = p_toPosition;
		m_fromScale = p_fromScale;
		m_toScale = p_toScale;
		m_duration = p_duration;
		m_time = 0.0f;
		m_tweening = true;

		transform.localPosition = p_fromPosition;
		transform.localScale = p_fromScale;
	}
}
