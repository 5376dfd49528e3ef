/*
 * A pop-up text sprite that scales up and back over a popup period, holds, then fades its alpha.
 * All of this is driven by Update, which runs only while the component is enabled. Show resets
 * state through Stop, computes per-phase rates from the timings and enables updating. Stop
 * restores the pixel-perfect size and the default alpha and deactivates the object. Scale and
 * Width both depend on the size stored by ResetSize.
 */
using UnityEngine;

[RequireComponent(typeof(UISprite))]
public class BattleTextEffect : MonoBehaviour
{
    public delegate void Callback(GameObject p_sender);

    private UISprite m_sprite;
	public UISprite Sprite
	{
		get
		{
			if (m_sprite == null)
			{
				m_sprite = gameObject.GetComponent<UISprite>();
			}
			return m_sprite;
		}
	}
    private float m_angle, m_angleStep;
    private float m_fadeTime, m_fadeStep, m_fadeTarget;
    private float m_holdTime, m_maxHoldTime;
    /// <summary>
    /// Sprite scale after pixel-perfect sizing times Scale; the pop animation and Width both start
    /// from it.
    /// </summary>
    private Vector3 m_defaultSize = Vector3.one;
    /// <summary>
    /// Alpha read once in Awake; fades start from it and Stop restores it.
    /// </summary>
    private float m_defaultAlpha;
    private float m_scaleFactor = 1.0f;
    private float m_baseScale = 1.0f;

	private void Awake()
	{
		m_sprite = gameObject.GetComponent<UISprite>();
		m_defaultAlpha = m_sprite.color.a;
		
		gameObject.SetActiveRecursively(false);
		this.enabled = false; // update-less as well
	}

    private void OnEnable()
    {
        if (m_sprite == null) this.enabled = false; // update-less as well
    }

    public float Width
    {
        get
        {
            if (m_sprite == null)
            {
                return 0.0f;
            }
            float size = this.m_sprite.relativeSize.x;
            float result = size * this.m_defaultSize.x;
            return result;
        }
    }

    public float Scale
    {
        get
        {
            return m_baseScale;
        }
        set
        {
            m_baseScale = value;
            ResetSize();
        }
    }

    public void Show(float p_displayTime, float p_popupTime, float p_fadeTime, float p_scaleFactor = 1, float p_fadeTarget = 0)
    {
        Stop();
        if (m_sprite == null)
        {
            return;
        }
        // A non-positive popup time starts the angle at PI, which skips the pop phase. Example: a
        // popup of 0.5 gives a step of 2·PI per second, so the phase lasts 0.5 s.
        m_angle = (p_popupTime > 0) ? 0 : Mathf.PI;
        m_angleStep = (p_popupTime > 0) ? Mathf.PI / p_popupTime : 0;
        // m_fadeTime is the lerp parameter running from 0 to 1; a zero fade time starts it at 1,
        // so no fade runs.
        m_fadeTime = (p_fadeTime != 0) ? 0 : 1;
        // Example: default alpha 1, target 0 and fade 0.5 give a step of 2, so the lerp parameter
        // reaches 1 after 0.5 s.
        m_fadeStep = (p_fadeTime > 0) ? (m_defaultAlpha - p_fadeTarget) / p_fadeTime : 0;
        m_fadeTarget = p_fadeTarget;
        m_holdTime = 0;
        // The hold takes whatever display time the pop and fade leave, never below zero; display
        // 2, popup 0.5 and fade 0.5 give a 1 s hold.
        m_maxHoldTime = p_displayTime - p_popupTime - p_fadeTime;
        m_maxHoldTime = Mathf.Max(0, m_maxHoldTime);

        m_scaleFactor = p_scaleFactor;

        m_sprite.enabled = true;
        gameObject.SetActiveRecursively(true);
        this.enabled = true; // update-less
    }

    public void Stop()
    {
		if (m_sprite == null)
		{
			return;
		}

        ResetSize();
        SetSpriteAlpha(m_defaultAlpha);
        gameObject.SetActiveRecursively(false);
        this.enabled = false; // update-less
    }

    public void ResetSize()
    {
        // Pixel-perfect sizing comes first, so repeated calls start from the native size instead
        // of multiplying an already scaled value.
        this.m_sprite.MakePixelPerfect();
        this.m_defaultSize = m_sprite.cachedTransform.localScale;
        this.m_defaultSize *= Scale;
        this.m_defaultSize.z = 1;
        this.m_sprite.cachedTransform.localScale = this.m_defaultSize;
    }

	private void SetSpriteAlpha(float p_alpha)
	{
		if (m_sprite != null)
		{
			Color c = m_sprite.color;
			c.a = p_alpha;
			m_sprite.color = c;
		}
		else
		{
			Dbg.LogWarn("[Warn] The m_sprite is null", Dbg.NBLogType.COMMON_WARNING);
		}
	}

    private void Update()
    {
        // Phases run in order: pop, then hold, then fade, then Stop when fading to zero. A
        // non-zero fade target leaves the sprite shown at that alpha.
        if (m_angle < Mathf.PI)
        {
            m_angle += m_angleStep * Time.deltaTime;
            if (m_angle >= Mathf.PI)
            {
                m_angle = Mathf.PI;
            }
            // Sin rises from 0 to 1 and back, so the scale peaks at 1.5 times the default size
            // halfway through and ends at the default size, all times m_scaleFactor.
            m_sprite.cachedTransform.localScale = (m_defaultSize + m_defaultSize * Mathf.Sin(m_angle) * 0.5f) * m_scaleFactor;
        }
        else if (m_holdTime < m_maxHoldTime)
        {
            m_holdTime += Time.deltaTime;
        }
        else if (m_fadeTime < 1)
        {
            if (m_fadeStep > 0)
            {
                m_fadeTime += m_fadeStep * Time.deltaTime;
                SetSpriteAlpha(Mathf.Lerp(m_defaultAlpha, m_fadeTarget, m_fadeTime));
            }
        }
        else if (m_fadeTarget == 0)
        {
            Stop();
        }
    }
}
