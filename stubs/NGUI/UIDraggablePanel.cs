// Stand-in for the NGUI UI library's scroll views (UIDraggablePanel, UIDragPanelContents, UIDragCamera); no NGUI on this machine.
using UnityEngine;

/// <summary>
/// Scrolls its UIPanel's content: moving the panel's local position and the clip area the other
/// way, so the content slides under a still window. The scroll bars show and set where the
/// window is over the content (0 = left / top, 1 = right / bottom). There is no dragging; the
/// momentum set on it is applied each frame and dies out.
/// </summary>
public class UIDraggablePanel : IgnoreTimeScale
{
    public Vector3 scale = Vector3.right;
    public Vector3 currentMomentum = Vector3.zero;
    public UIScrollBar horizontalScrollBar;
    public UIScrollBar verticalScrollBar;

    private bool m_pressed;
    private bool m_ignoreCallbacks;

    /// <summary>
    /// True while the content is held.
    /// </summary>
    public bool Pressed
    {
        get { return m_pressed; }
    }

    /// <summary>
    /// The content's widgets' bounds in the panel's space.
    /// </summary>
    public Bounds bounds
    {
        get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform); }
    }

    protected override void Start()
    {
        base.Start();
        if (horizontalScrollBar != null)
        {
            horizontalScrollBar.onChange += OnScrollBar;
        }
        if (verticalScrollBar != null)
        {
            verticalScrollBar.onChange += OnScrollBar;
        }
        UpdateScrollbars(true);
    }

    void LateUpdate()
    {
        float delta = UpdateRealTimeDelta();
        if (m_pressed || currentMomentum.sqrMagnitude < 0.0001f)
        {
            return;
        }
        MoveRelative(currentMomentum);
        currentMomentum = currentMomentum * (float)System.Math.Exp(-9f * delta);
        if (currentMomentum.sqrMagnitude < 0.0001f)
        {
            currentMomentum = Vector3.zero;
        }
        UpdateScrollbars(false);
    }

    public void Press(bool pressed)
    {
        m_pressed = pressed;
    }

    public void DisableSpring()
    {
        SpringPanel sp = GetComponent<SpringPanel>();
        if (sp != null)
        {
            sp.enabled = false;
        }
    }

    public void ResetPosition()
    {
        SetDragAmount(0f, 0f, true);
    }

    /// <summary>
    /// Moves the content back inside the clip area, at once or with a spring.
    /// </summary>
    public void RestrictWithinBounds(bool instant)
    {
        UIPanel panel = GetComponent<UIPanel>();
        if (panel == null)
        {
            return;
        }
        Bounds b = bounds;
        Vector3 constraint = panel.CalculateConstrainOffset(b.min, b.max);
        if (scale.x == 0f)
        {
            constraint.x = 0f;
        }
        if (scale.y == 0f)
        {
            constraint.y = 0f;
        }
        if (constraint.sqrMagnitude < 0.000001f)
        {
            return;
        }
        if (instant)
        {
            MoveRelative(constraint);
            currentMomentum = Vector3.zero;
            UpdateScrollbars(false);
        }
        else
        {
            SpringPanel.Begin(gameObject, transform.localPosition + constraint, 13f);
        }
    }

    /// <summary>
    /// Places the window over the content at the given fractions, on the axes the panel scrolls.
    /// </summary>
    public void SetDragAmount(float x, float y, bool updateScrollbars)
    {
        UIPanel panel = GetComponent<UIPanel>();
        if (panel == null)
        {
            return;
        }
        Bounds b = bounds;
        Vector4 cr = panel.clipRange;
        float cx = cr.x;
        float cy = cr.y;
        if (scale.x != 0f && cr.z > 0f && b.size.x > cr.z)
        {
            cx = b.min.x + cr.z * 0.5f + Mathf.Clamp01(x) * (b.size.x - cr.z);
        }
        if (scale.y != 0f && cr.w > 0f && b.size.y > cr.w)
        {
            cy = b.max.y - cr.w * 0.5f - Mathf.Clamp01(y) * (b.size.y - cr.w);
        }
        MoveRelative(new Vector3(cr.x - cx, cr.y - cy, 0f));
        if (updateScrollbars)
        {
            UpdateScrollbars(false);
        }
    }

    /// <summary>
    /// Sets the scroll bars to where the window is over the content.
    /// </summary>
    public void UpdateScrollbars(bool recalculateBounds)
    {
        UIPanel panel = GetComponent<UIPanel>();
        if (panel == null)
        {
            return;
        }
        Bounds b = bounds;
        Vector4 cr = panel.clipRange;
        m_ignoreCallbacks = true;
        if (horizontalScrollBar != null && cr.z > 0f && b.size.x > cr.z)
        {
            horizontalScrollBar.scrollValue = (cr.x - cr.z * 0.5f - b.min.x) / (b.size.x - cr.z);
        }
        if (verticalScrollBar != null && cr.w > 0f && b.size.y > cr.w)
        {
            verticalScrollBar.scrollValue = (b.max.y - cr.y - cr.w * 0.5f) / (b.size.y - cr.w);
        }
        m_ignoreCallbacks = false;
    }

    void OnScrollBar(UIScrollBar sb)
    {
        if (m_ignoreCallbacks)
        {
            return;
        }
        float x = (horizontalScrollBar != null) ? horizontalScrollBar.scrollValue : 0f;
        float y = (verticalScrollBar != null) ? verticalScrollBar.scrollValue : 0f;
        SetDragAmount(x, y, false);
    }

    void MoveRelative(Vector3 relative)
    {
        transform.localPosition += relative;
        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null)
        {
            Vector4 cr = panel.clipRange;
            cr.x -= relative.x;
            cr.y -= relative.y;
            panel.clipRange = cr;
        }
    }
}

/// <summary>
/// Put on the content of a draggable panel: holding it holds the panel.
/// </summary>
public class UIDragPanelContents : MonoBehaviour
{
    public UIDraggablePanel draggablePanel;

    void Start()
    {
        if (draggablePanel == null)
        {
            draggablePanel = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
        }
    }

    void OnPress(bool pressed)
    {
        if (enabled && draggablePanel != null)
        {
            draggablePanel.Press(pressed);
        }
    }
}

/// <summary>
/// Drags a camera over the content under rootForBounds. There is no dragging: it keeps the
/// press state and a momentum and offset that stay zero until set.
/// </summary>
public class UIDragCamera : IgnoreTimeScale
{
    public Camera target;
    public Transform rootForBounds;
    public Vector2 scale = Vector2.one;

    private bool m_pressed;
    private Vector3 m_momentum = Vector3.zero;
    private Vector3 m_offset = Vector3.zero;

    public bool IsPressed
    {
        get { return m_pressed; }
    }

    public Vector3 Momentum
    {
        get { return m_momentum; }
    }

    /// <summary>
    /// How far the view is past the bounds of its content.
    /// </summary>
    public Vector3 Offset
    {
        get { return m_offset; }
    }

    public bool IsStopped()
    {
        return !m_pressed && m_momentum.sqrMagnitude < 0.0001f;
    }

    public void ForceStop()
    {
        m_momentum = Vector3.zero;
    }

    /// <summary>
    /// Takes up the camera and bounds set on it; nothing is cached, so there is nothing to do.
    /// </summary>
    public void SetTransform()
    {
    }

    void OnPress(bool pressed)
    {
        if (enabled)
        {
            m_pressed = pressed;
        }
    }
}
