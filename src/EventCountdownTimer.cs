/*
 * Shows the time left until a stored end time and refreshes it on a repeating timer. StartTimer
 * runs OnRefresh, which updates the label and asks an NBTimer to call OnRefresh again after
 * m_countdownDuration, so SetEndTime should be called before the timer starts.
 */
using UnityEngine;

public class EventCountdownTimer : MonoBehaviour
{
	[SerializeField] UISprite m_background;
	[SerializeField] UILabel m_label;

	[SerializeField] float m_countdownDuration = 60.0f;
	[SerializeField] UILabel m_timerLabel;

	public bool m_disableWhenEmpty = true;

	private long m_endTime = 0;
	NBTimer m_timer;


	public void SetEndTime(long p_time)
	{
		m_endTime = p_time;
	}

	public void Refresh()
	{
		long unixTime = TimeUtil.GetUnixEpochTime ();
		long countDownTime = m_endTime - unixTime;

		SetTime (countDownTime);
	}

	void OnRefresh()
	{
		Refresh ();

		// A single NBTimer is added the first time and then reused.
		if (null == m_timer)
			m_timer = gameObject.AddComponent<NBTimer> ();

		if (null != m_timer) {
			m_timer.CountDown (m_countdownDuration, "OnRefresh");
		}
	}

	public void StartTimer()
	{
		OnRefresh ();
	}

	public void SetTime (long p_time)
	{
		if (null != m_timerLabel) {
			
			string dhm = NBGeneric.ConvertTimeToDDHHMM (p_time);
			m_timerLabel.text = dhm;

			// When the formatted time is empty and m_disableWhenEmpty is set, the whole object is
			// deactivated.
			if (string.IsNullOrEmpty (dhm) && m_disableWhenEmpty) {
				gameObject.SetActiveRecursively (false);
			}
		}
	}


	public void ShowBackground(bool p_show)
	{
		if (null != m_background) {
			m_background.gameObject.SetActiveRecursively (p_show);
		}
	}

}
