/*
 * Fades the sprite in to m_color and out to fully clear over m_duration with TweenColor, driven by
 * FadeIn and FadeOut messages. Each fade first disables the previous tween. The collider is on
 * only after FadeIn. A finished fade-out calls OnFadingOutDone, which deactivates the whole
 * object.
 */
using UnityEngine;

[RequireComponent (typeof(UISprite))]
public class UISpriteFader : MonoBehaviour
{
    public GameObject eventTarget;
    public float m_duration = 0.5f;
    public Color m_color = Color.white;

    
    
    private UISprite m_sprite;
    private TweenColor m_tween;

    void Awake()
    {
        m_sprite = gameObject.GetComponent<UISprite>();
    }

    // this method is hooked to UIButton OnEnter events
    void FadeIn()
    {
        if (m_tween)
        {
            m_tween.enabled = false;
        }

        if (!m_sprite.enabled)
        {
            m_sprite.enabled = true;
        }
        // Starting from Color.clear makes every fade-in restart from invisible, even if a fade-out
        // was halfway through.
        m_sprite.color = Color.clear;
        m_tween = TweenColor.Begin(m_sprite.gameObject, m_duration, m_color);
        // Clearing the receiver stops a fade-out's OnFadingOutDone from firing when this fade-in
        // finishes, in case the same tween component is reused.
        m_tween.eventReceiver = null;

        if (collider != null)
        {
            collider.enabled = true;
        }
    }

    // this method is hooked to UIButton OnExit events
    void FadeOut()
    {
        if (m_tween)
        {
            m_tween.enabled = false;
        }

        if (collider != null)
        {
            collider.enabled = false;
        }
        // The fade-out always starts from full m_color, whatever color an interrupted fade-in had
        // reached.
        m_sprite.color = m_color;
        m_tween = TweenColor.Begin(m_sprite.gameObject, m_duration, Color.clear);
        m_tween.callWhenFinished = "OnFadingOutDone";
        m_tween.eventReceiver = gameObject;
    }

    void OnFadingOutDone()
    {
        gameObject.active = false;
    }
}
