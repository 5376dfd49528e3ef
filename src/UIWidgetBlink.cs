/*
 * Pulses a widget by ping-ponging its color with TweenColor. By default it goes from the original
 * color to the same color at zero alpha; otherwise it goes between m_from and m_to. The tween
 * starts from OnEnable and from Start. On disable the tween stops and the widget gets back the
 * color read in Awake.
 */
using UnityEngine;

[RequireComponent(typeof(UIWidget))]
public class UIWidgetBlink : MonoBehaviour
{
    public float m_rate = 1.5f;
    public bool m_useDefaultColors = true;
    public Color m_from;
    public Color m_to;


    private UIWidget m_widget;
    private Color m_originalColor;
    private TweenColor m_tween;

    private float m_duration;
    private float m_onDuration;
    private float m_offDuration;
    private float m_time;

    void OnDisable()
    {
        Reset();
    }

    void OnEnable()
    {
        Init();
    }

    void Reset()
    {
        if (m_tween)
        {
            m_tween.enabled = false;
        }

        if (m_widget)
        {
            m_widget.color = m_originalColor;
        }
    }

	void Awake ()
    {
        m_widget = GetComponent<UIWidget>();
        m_originalColor = m_widget.color;
    }

    void Init()
    {
        // A disabled widget gets no tween.
        if (!m_widget.enabled) return;
        
        // One leg of the ping-pong lasts 1/m_rate seconds. The default 1.5 gives about 0.67 s to
        // fade out and another 0.67 s to fade back.
        m_duration = 1 / m_rate;

        Color from = Color.clear;
        Color to = Color.clear;

        if (m_useDefaultColors)
        {
            from = m_originalColor;
            to = from;
            to.a = 0;
        }
        else
        {
            from = m_from;
            to = m_to;
        }

        m_tween = TweenColor.Begin(gameObject, m_duration, to);
        // from is set after Begin so the pulse starts from the chosen color rather than whatever
        // color the widget currently shows.
        m_tween.from = from;
        m_tween.method = UITweener.Method.EaseIn;
        m_tween.style = UITweener.Style.PingPong;
    }

    void Start()
    {
        Init();
    }
}
