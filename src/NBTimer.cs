using UnityEngine;

/// <summary>
/// A countdown timer.
/// </summary>
public class NBTimer : MonoBehaviour
{
	[SerializeField] private float		m_counter = 0F;
	private float						m_period = 0F;
	private string						m_endCallback = string.Empty;
	private System.Action				m_endDelegate = null;

	public bool							m_ignoreTimeScale = false;
	private float						m_lastTime = 0;
	private float						m_accumTime = 0;
	private bool						m_isRealtime = true;

	public string	Name		{ get { return string.Empty; } set { } }
	public float	Counter		{ get { return m_counter; } }
	public float	Period		{ get { return m_period; } }

	/// <summary>
	/// Gets how long the timer has passed from the start as a value between 0 and 1.
	/// </summary>
	public float	Ratio	{ get { float ratio = 0F; if (!m_period.Equals(0F)) { ratio = m_counter/m_period; } return ratio; } }

	/// <summary>
	/// Gets or sets whether the timers runs at realtime.
	/// Counting is not affected by Time.timescale
	/// </summary>
	public bool	IsRealtime		{ get { return m_isRealtime; } set { m_isRealtime = value; } }

	/// <summary>
	/// Count down for a specified time.
	/// </summary>
	/// <param name="p_limit">
	/// How long the countdown should last in seconds.
	/// </param>
	public void CountDown(float p_limit)
	{ CountDown(p_limit, string.Empty); }

	/// <summary>
	/// Count down for a specified time.
	/// </summary>
	/// <param name="p_limit">
	/// How long the countdown should last in seconds.
	/// </param>
	/// <param name="p_endCallback">
	/// The function that to be invoked when countdown ends.
	/// </param>
	public void CountDown(float p_limit, string p_endCallback)
	{
		OnCountDown(p_limit);
		m_endCallback = p_endCallback;
		// Only one callback kind is kept. The string clears the delegate here, the delegate clears
		// the string below, and Stop prefers a non-empty string.
		m_endDelegate = null;
		enabled = true;
	}
	public void CountDown(float p_limit, System.Action p_endCallback)
	{
		OnCountDown(p_limit);
		m_endCallback = null;
		m_endDelegate = p_endCallback;
		enabled = true;
	}

	private void OnCountDown(float p_limit)
	{
		// A negative limit becomes 0, so the next LateUpdate stops the timer and fires the
		// callback.
		p_limit = Mathf.Max(p_limit, 0F);
		m_period = m_counter = p_limit;
		enabled = true;
	}

	/// <summary>
	/// Reset the timer to its initial state.
	/// </summary>
	public void Reset()
	{
		m_counter = 0F;
		enabled = false;
	}

	/// <summary>
	/// Resets the counter (to the specified new value).
	/// </summary>
	public void ResetCounterTo(float p_newValue)
	{ m_counter = Mathf.Max(p_newValue, 0F); }

	void Start()
	{
        //Time.deltaTime is an inaccurate timer that is not immediately updated when disabled causing accuracy problems when using the timer pause system
        //Time.deltaTime is immediately updated when using Time.realtimeSinceStartup though, and by using a lastTime variable we can track the real passed time manually
        
        //save current time
        m_lastTime = Time.realtimeSinceStartup;
	}

    /// <summary>
    /// Time is re-measured from each enable, so time spent disabled, for example through Pause, is
    /// not counted by the real-time path.
    /// </summary>
    void OnEnable()
    {
        //Time.deltaTime is an inaccurate timer that is not immediately updated when disabled causing accuracy problems when using the timer pause system
        //Time.deltaTime is immediately updated when using Time.realtimeSinceStartup though, and by using a lastTime variable we can track the real passed time manually

        //save current time
        m_lastTime = Time.realtimeSinceStartup;
    }

	public void Stop()
	{
		// Counter and enabled are reset before the callback runs, so a callback may call CountDown
		// again to restart this timer.
		m_counter = 0F;
		enabled = false;
		if (null != m_endCallback && m_endCallback != string.Empty)
		{
			// SendMessage calls a method of that name on every MonoBehaviour on this GameObject.
			SendMessage(m_endCallback);
		}
		else if (null != m_endDelegate)
		{
			m_endDelegate();
		}
	}

	public void Pause(bool p_pause = true)
	{
		// A timer whose counter is 0 is never re-enabled by unpausing.
		if (m_counter != 0f)
		{ enabled = !p_pause; }
	}

	void LateUpdate()
	{
        float delta = 0F;

        // The remainder is removed before the 1 s clamp, so any time beyond 1 s in one frame is
        // dropped, not carried.
        if (m_ignoreTimeScale)
        {
            //Time.deltaTime is an inaccurate timer that is not immediately updated when disabled, causing accuracy problems when using the timer pause system
            //Time.deltaTime is immediately updated when using Time.realtimeSinceStartup though, and by using a lastTime variable we can track the real passed time manually
            
            //save current time
            float thisTime = Time.realtimeSinceStartup;
            
            //Calculate the real passed time
            float realtimeDelta = thisTime - m_lastTime;

            //Accumulate time to be added to decrement counter this frame
            m_accumTime += Mathf.Max(0f, realtimeDelta);

            //Round to nearest millisecond to work-around floating point error issues
            delta = (0.001f * Mathf.Round(m_accumTime * 1000f));
            
            //Remove from accumutalted time and store remainder for next frame
            m_accumTime -= delta;

            //Clamp to 1 second just in case all else fails
            if (delta > 1)
                delta = 1;

			//save current time for next frame
            m_lastTime = Time.realtimeSinceStartup;
        }
        else
        {
            delta = Time.deltaTime;
            
            // IsRealtime undoes scaling: deltaTime 0.008 at timeScale 0.5 counts as 0.016. At
            // timeScale 0 deltaTime is 0, so the counter does not move.
            if (m_isRealtime)
            {
                if (!Time.timeScale.Equals(0F))
                { delta/=Time.timeScale; }	
            }
        }

        // The counter may go below zero here; Stop sets it back to 0.
        m_counter -= delta;

		if (m_counter <= 0) { Stop(); }
	}
}
