// Stand-in for the NGUI UI library's button scripts (UIButtonMessage, UIButtonColor, UIButton, UIButtonScale, UIImageButton, UIEventListener); no NGUI on this machine.
using UnityEngine;

/// <summary>
/// On its trigger event, sends functionName to target (or to its own object when target is
/// unset) with the button's object as the parameter.
/// </summary>
public class UIButtonMessage : MonoBehaviour
{
    public enum Trigger
    {
        OnClick,
        OnMouseOver,
        OnMouseOut,
        OnPress,
        OnRelease,
        OnDoubleClick,
    }

    public GameObject target;
    public string functionName;
    public Trigger trigger = Trigger.OnClick;

    /// <summary>
    /// Free value the receiver reads to tell its buttons apart.
    /// </summary>
    public int id;

    void OnHover(bool isOver)
    {
        if (enabled && ((isOver && trigger == Trigger.OnMouseOver) || (!isOver && trigger == Trigger.OnMouseOut)))
        {
            Send();
        }
    }

    void OnPress(bool isPressed)
    {
        if (enabled && ((isPressed && trigger == Trigger.OnPress) || (!isPressed && trigger == Trigger.OnRelease)))
        {
            Send();
        }
    }

    void OnClick()
    {
        if (enabled && trigger == Trigger.OnClick)
        {
            Send();
        }
    }

    void OnDoubleClick()
    {
        if (enabled && trigger == Trigger.OnDoubleClick)
        {
            Send();
        }
    }

    void Send()
    {
        if (string.IsNullOrEmpty(functionName))
        {
            return;
        }
        GameObject receiver = (target != null) ? target : gameObject;
        receiver.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
    }
}

/// <summary>
/// Tints the first widget on or under the button; Reset puts back the colour it had at first.
/// </summary>
public class UIButtonColor : MonoBehaviour
{
    protected UIWidget m_widget;
    protected Color m_defaultColor;
    private bool m_started;

    void Start()
    {
        Init();
    }

    protected void Init()
    {
        if (m_started)
        {
            return;
        }
        m_started = true;
        m_widget = GetComponentInChildren<UIWidget>();
        if (m_widget != null)
        {
            m_defaultColor = m_widget.color;
        }
    }

    public void Reset()
    {
        Init();
        if (m_widget != null)
        {
            m_widget.color = m_defaultColor;
        }
    }
}

/// <summary>
/// A button whose collider is its enabled state.
/// </summary>
public class UIButton : UIButtonColor
{
    /// <summary>
    /// A locked button is kept disabled by its owner.
    /// </summary>
    public bool isLocked;

    /// <summary>
    /// Whether the button flashes to draw the eye; nothing is drawn, so it is only kept.
    /// </summary>
    public bool isFlashing;

    public bool isEnabled
    {
        get
        {
            Collider col = collider;
            return col != null && col.enabled;
        }
        set
        {
            Collider col = collider;
            if (col != null)
            {
                col.enabled = value;
            }
        }
    }

    /// <summary>
    /// Tints the button grey, or back to its own colour.
    /// </summary>
    public void SetButtonGrey(bool grey)
    {
        Init();
        if (m_widget != null)
        {
            m_widget.color = grey ? Color.grey : m_defaultColor;
        }
    }
}

/// <summary>
/// Reset puts back the scale the button had at first.
/// </summary>
public class UIButtonScale : MonoBehaviour
{
    private Vector3 m_scale;
    private bool m_started;

    void Start()
    {
        m_started = true;
        m_scale = transform.localScale;
    }

    public void Reset()
    {
        if (m_started)
        {
            transform.localScale = m_scale;
        }
    }
}

/// <summary>
/// Shows the pressed sprite on its target sprite while pressed, the normal one otherwise.
/// </summary>
public class UIImageButton : MonoBehaviour
{
    public UISprite target;
    public string normalSprite;
    public string hoverSprite;
    public string pressedSprite;

    /// <summary>
    /// Set by the owner while the button must not act.
    /// </summary>
    public bool m_locked;

    void OnEnable()
    {
        if (target != null && !string.IsNullOrEmpty(normalSprite))
        {
            target.spriteName = normalSprite;
        }
    }

    void OnPress(bool pressed)
    {
        if (enabled && target != null)
        {
            target.spriteName = pressed ? pressedSprite : normalSprite;
        }
    }
}

/// <summary>
/// Hands the press events its object gets to the delegates set on it.
/// </summary>
public class UIEventListener : MonoBehaviour
{
    public delegate void BoolDelegate(GameObject go, bool state);

    public BoolDelegate onPress;

    void OnPress(bool isPressed)
    {
        if (onPress != null)
        {
            onPress(gameObject, isPressed);
        }
    }

    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        if (listener == null)
        {
            listener = go.AddComponent<UIEventListener>();
        }
        return listener;
    }
}
