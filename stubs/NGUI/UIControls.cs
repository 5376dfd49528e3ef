// Stand-in for the NGUI UI library's input controls (UICheckbox, UISlider, UIInput, UIScrollBar); no NGUI on this machine.
using UnityEngine;

/// <summary>
/// A click toggles it.
/// </summary>
public class UICheckbox : MonoBehaviour
{
    [SerializeField] private bool m_checked = true;

    public bool isChecked
    {
        get { return m_checked; }
        set { m_checked = value; }
    }

    void OnClick()
    {
        if (enabled)
        {
            isChecked = !isChecked;
        }
    }
}

/// <summary>
/// A value from 0 to 1; a change is sent to eventReceiver as functionName with the new value.
/// </summary>
public class UISlider : IgnoreTimeScale
{
    public GameObject eventReceiver;
    public string functionName = "OnSliderChange";

    [SerializeField] private float m_value = 1f;

    public float sliderValue
    {
        get { return m_value; }
        set
        {
            float val = Mathf.Clamp01(value);
            if (val == m_value)
            {
                return;
            }
            m_value = val;
            if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
            {
                eventReceiver.SendMessage(functionName, m_value, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    /// <summary>
    /// An inactive slider takes no touches: its collider is turned off.
    /// </summary>
    public void SetActive(bool active)
    {
        if (collider != null)
        {
            collider.enabled = active;
        }
    }
}

/// <summary>
/// A text field; its label shows the text. Typed text (OnInput, as the UI camera hands on the keys) is added to
/// it, and a new line submits it: functionName is sent to eventReceiver (the field itself when none is set).
/// </summary>
public class UIInput : MonoBehaviour
{
    public UILabel label;
    public string defaultText = string.Empty;
    public GameObject eventReceiver;
    public string functionName = "OnSubmit";

    [SerializeField] private string m_text = string.Empty;

    public string text
    {
        get { return m_text; }
        set
        {
            m_text = value ?? string.Empty;
            if (label != null)
            {
                label.text = m_text;
            }
        }
    }

    void OnInput(string input)
    {
        foreach (char c in input)
        {
            if (c == '\n' || c == '\r')
            {
                (eventReceiver != null ? eventReceiver : gameObject).SendMessage(functionName, m_text, SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                text = m_text + c;
            }
        }
    }
}

/// <summary>
/// A value from 0 to 1; onChange hears each change.
/// </summary>
public class UIScrollBar : MonoBehaviour
{
    public delegate void OnScrollBarChange(UIScrollBar sb);

    public UISprite foreground;
    public OnScrollBarChange onChange;

    [SerializeField] private float m_value;

    public float scrollValue
    {
        get { return m_value; }
        set
        {
            float val = Mathf.Clamp01(value);
            if (val == m_value)
            {
                return;
            }
            m_value = val;
            if (onChange != null)
            {
                onChange(this);
            }
        }
    }
}
