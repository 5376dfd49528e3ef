/*
 * Tweens a button's scale between the scale it had in Awake and m_scale. With the OnPress trigger,
 * OnPressed grows and OnReleased shrinks. With OnClick, OnClicked grows and Update then chains a
 * shrink back, invoking the end callback only after the shrink. The component stays disabled
 * except while a tween runs.
 */
using UnityEngine;
using System;

public class ButtonScale : MonoBehaviour
{
    public enum Trigger
    {
        OnPress,
        OnClick,
    }
    public float m_tweenTime = 0.2f;
    public Vector3 m_scale = new Vector3(1.2f, 1.2f, 1);
    public Trigger m_trigger;

    private float m_time, m_timeStep;
    private Vector3 m_start = Vector3.zero, m_target = Vector3.zero;
    /// <summary>
    /// True only during the grow half of a click; it tells Update to start the return tween instead
    /// of finishing.
    /// </summary>
    private bool m_growing = false;
    private Vector3 m_defaultScale = Vector3.one;

    private Action<GameObject> m_endCallback = null;

    void Awake()
    {
        // store the default scale of the button
        m_defaultScale = transform.localScale;

		// it is updateless
		this.enabled = false;
    }

    public void OnPressed(Action<GameObject> p_endCallback = null)
    {
        if (m_trigger == Trigger.OnPress)
        {
            BeginUpdate(m_defaultScale, m_scale);
            m_growing = false;
            m_endCallback = p_endCallback;
        }
    }

    public void OnReleased(Action<GameObject> p_endCallback = null)
    {
        if (m_trigger == Trigger.OnPress)
        {
			BeginUpdate(m_scale, m_defaultScale);
            m_growing = false;
            m_endCallback = p_endCallback;
        }
    }

    public void OnClicked(Action<GameObject> p_endCallback = null)
    {
        if (m_trigger == Trigger.OnClick)
        {
            BeginUpdate(m_defaultScale, m_scale);
            m_growing = true;
            m_endCallback = p_endCallback;
        }
    }

    public void Stop()
    {
        // suspend the updating
        this.enabled = false;

        // reset button scale to default
        ResetButtonScale();
    }

    private void ResetButtonScale()
    {
        transform.localScale = m_defaultScale;
    }

    void OnEnable()
    { }

    void OnDisable()
    { }

    private void BeginUpdate(Vector3 p_from, Vector3 p_to)
    {
        transform.localScale = p_from;
        m_start = p_from;
        m_target = p_to;
        // A non-positive tween time starts at 1, so the next Update lands on the target and ends.
        // Example: 0.2 s gives a step of 5 per second.
        m_time = (m_tweenTime > 0) ? 0 : 1;
        m_timeStep = (m_tweenTime > 0) ? 1 / m_tweenTime : 0;

        // enable the updating
        this.enabled = true;
    }

    void Update()
    {
        // Lerp clamps the parameter, so overshooting 1 still lands exactly on the target.
        m_time += m_timeStep * Time.deltaTime * Time.timeScale;
        transform.localScale = Vector3.Lerp(m_start, m_target, m_time);
        if (m_time >= 1)
        {
            // In press mode each tween ends here; in click mode it ends only after the shrink,
            // when m_growing is false.
            if (m_trigger == Trigger.OnPress || (m_growing == false))
            {
                // suspend the updating
                this.enabled = false;

                if (m_endCallback != null)
                {
                    m_endCallback(gameObject);
                }
            }
            else
            {
                BeginUpdate(m_scale, m_defaultScale);
                m_growing = false;
            }
        }
    }
}
