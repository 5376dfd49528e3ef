// Stand-in for the NGUI UI library's tweens (IgnoreTimeScale, UITweener, TweenPosition, TweenScale, TweenColor, SpringPanel); no NGUI on this machine.
using UnityEngine;

/// <summary>
/// Base of the scripts that run on real time, so they go on while the game is paused.
/// </summary>
public class IgnoreTimeScale : MonoBehaviour
{
    private float m_time;

    protected virtual void OnEnable()
    {
        m_time = Time.realtimeSinceStartup;
    }

    protected virtual void Start()
    {
        m_time = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// The real time gone by since the last call (or since the script was enabled).
    /// </summary>
    protected float UpdateRealTimeDelta()
    {
        float time = Time.realtimeSinceStartup;
        float delta = Mathf.Max(0f, time - m_time);
        m_time = time;
        return delta;
    }
}

/// <summary>
/// Moves a value from 'from' to 'to' over duration seconds of real time, one step a frame. A
/// Once tween then turns itself off and sends callWhenFinished to eventReceiver; a PingPong
/// tween goes back and forth until it is turned off.
/// </summary>
public abstract class UITweener : IgnoreTimeScale
{
    public enum Method
    {
        Linear,
        EaseIn,
    }

    public enum Style
    {
        Once,
        PingPong,
    }

    public Method method = Method.Linear;
    public Style style = Style.Once;
    public float duration = 1f;
    public GameObject eventReceiver;
    public string callWhenFinished;

    private float m_factor;
    private float m_direction = 1f;

    void Update()
    {
        float delta = UpdateRealTimeDelta();
        m_factor += (duration > 0f) ? m_direction * delta / duration : m_direction;

        if (style == Style.PingPong && (m_factor > 1f || m_factor < 0f))
        {
            m_factor = Mathf.Clamp01(m_factor);
            m_direction = -m_direction;
        }
        Sample(Mathf.Clamp01(m_factor));

        if (style == Style.Once && m_factor >= 1f)
        {
            enabled = false;
            if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
            {
                eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    void Sample(float factor)
    {
        float val = (method == Method.EaseIn) ? factor * factor : factor;
        OnUpdate(val);
    }

    /// <summary>
    /// Sets the tweened value for a factor from 0 (from) to 1 (to).
    /// </summary>
    protected abstract void OnUpdate(float factor);

    /// <summary>
    /// Gets or adds the tween on go and starts it from the beginning, with no finish receiver.
    /// </summary>
    protected static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T comp = go.GetComponent<T>();
        if (comp == null)
        {
            comp = go.AddComponent<T>();
        }
        comp.duration = duration;
        comp.style = Style.Once;
        comp.eventReceiver = null;
        comp.callWhenFinished = null;
        comp.m_factor = 0f;
        comp.m_direction = 1f;
        comp.enabled = true;
        return comp;
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void OnUpdate(float factor)
    {
        transform.localPosition = Vector3.Lerp(from, to, factor);
    }

    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
    {
        TweenPosition comp = Begin<TweenPosition>(go, duration);
        comp.from = go.transform.localPosition;
        comp.to = pos;
        return comp;
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    protected override void OnUpdate(float factor)
    {
        transform.localScale = Vector3.Lerp(from, to, factor);
    }

    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        TweenScale comp = Begin<TweenScale>(go, duration);
        comp.from = go.transform.localScale;
        comp.to = scale;
        return comp;
    }
}

/// <summary>
/// Tweens the colour of the widget on its object.
/// </summary>
public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    protected override void OnUpdate(float factor)
    {
        UIWidget widget = GetComponent<UIWidget>();
        if (widget != null)
        {
            widget.color = Color.Lerp(from, to, factor);
        }
    }

    public static TweenColor Begin(GameObject go, float duration, Color color)
    {
        TweenColor comp = Begin<TweenColor>(go, duration);
        UIWidget widget = go.GetComponent<UIWidget>();
        comp.from = (widget != null) ? widget.color : color;
        comp.to = color;
        return comp;
    }
}

/// <summary>
/// Pulls a draggable panel's local position toward target, faster for a higher strength, and
/// turns itself off once there. The panel's clip area is moved the other way, so it stays still.
/// </summary>
public class SpringPanel : IgnoreTimeScale
{
    public Vector3 target = Vector3.zero;
    public float strength = 10f;

    void Update()
    {
        float delta = UpdateRealTimeDelta();
        Vector3 before = transform.localPosition;
        Vector3 after = Vector3.Lerp(before, target, 1f - (float)System.Math.Exp(-strength * delta));
        if ((after - target).sqrMagnitude < 0.01f)
        {
            after = target;
            enabled = false;
        }
        transform.localPosition = after;

        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null)
        {
            Vector4 cr = panel.clipRange;
            cr.x -= after.x - before.x;
            cr.y -= after.y - before.y;
            panel.clipRange = cr;
        }
        UIDraggablePanel drag = GetComponent<UIDraggablePanel>();
        if (drag != null)
        {
            drag.UpdateScrollbars(false);
        }
    }

    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel sp = go.GetComponent<SpringPanel>();
        if (sp == null)
        {
            sp = go.AddComponent<SpringPanel>();
        }
        sp.target = pos;
        sp.strength = strength;
        sp.enabled = true;
        return sp;
    }
}
