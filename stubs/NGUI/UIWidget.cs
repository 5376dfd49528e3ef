// Stand-in for the NGUI UI library's widgets (UIWidget, UILabel, UISprite, UIFilledSprite, UITexture, UIFont); no NGUI on this machine.
using UnityEngine;

/// <summary>
/// Base of everything NGUI draws. Nothing is drawn here: a widget only keeps what is set on it.
/// </summary>
public class UIWidget : MonoBehaviour
{
    [SerializeField] private Color m_color = Color.white;
    [SerializeField] private int m_depth;
    [SerializeField] private Material m_material;

    public Color color
    {
        get { return m_color; }
        set { m_color = value; }
    }

    public float alpha
    {
        get { return m_color.a; }
        set { m_color.a = value; }
    }

    public int depth
    {
        get { return m_depth; }
        set { m_depth = value; }
    }

    public virtual Material material
    {
        get { return m_material; }
        set { m_material = value; }
    }

    public Transform cachedTransform
    {
        get { return transform; }
    }

    /// <summary>
    /// Size of the widget before its transform's scale; a widget spans one unit by one unit.
    /// </summary>
    public virtual Vector2 relativeSize
    {
        get { return Vector2.one; }
    }

    /// <summary>
    /// Sizes the widget to its art's pixels; there is no art, so the transform stays as it is.
    /// </summary>
    public virtual void MakePixelPerfect()
    {
    }
}

public class UILabel : UIWidget
{
    public UIFont font;
    public int lineWidth;
    public bool multiLine = true;

    [SerializeField] private string m_text = string.Empty;

    public string text
    {
        get { return m_text; }
        set { m_text = value ?? string.Empty; }
    }

    /// <summary>
    /// The text as it would be drawn; without font metrics no line is wrapped.
    /// </summary>
    public string processedText
    {
        get { return m_text; }
    }
}

public class UISprite : UIWidget
{
    [SerializeField] private UIAtlas m_atlas;
    [SerializeField] private string m_spriteName;

    public UIAtlas atlas
    {
        get { return m_atlas; }
        set { m_atlas = value; }
    }

    public string spriteName
    {
        get { return m_spriteName; }
        set { m_spriteName = value; }
    }

    public override Material material
    {
        get { return (m_atlas != null) ? m_atlas.spriteMaterial : null; }
    }
}

public class UIFilledSprite : UISprite
{
    [SerializeField] private float m_fillAmount = 1f;

    public float fillAmount
    {
        get { return m_fillAmount; }
        set { m_fillAmount = Mathf.Clamp01(value); }
    }
}

public class UITexture : UIWidget
{
}

public class UIFont : MonoBehaviour
{
}
