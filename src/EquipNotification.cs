/*
 * Shows a notification for m_showDuration seconds, fades its background and label to clear over
 * m_fadeDuration, and destroys its own GameObject when the label's fade ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EquipNotification : MonoBehaviour
{
    public UISprite m_background;
    public UILabel m_label;
    public float m_showDuration = 3.0f;
    public float m_fadeDuration = 0.5f;

    void Awake()
    {
        Dbg.Assert(m_background, "Missing reference.");
        Dbg.Assert(m_label, "Missing reference.");
    }

    IEnumerator Start()
    {
        yield return new WaitForSeconds(m_showDuration);
        FadeOut();
    }

    void FadeOut()
    {
        // With a reference missing, no fade runs and the object is never destroyed.
        if (!m_background || !m_label)
        {
            return;
        }
        TweenColor.Begin(m_background.gameObject, m_fadeDuration, Color.clear);
        TweenColor tc = TweenColor.Begin(m_label.gameObject, m_fadeDuration, Color.clear);
        if (tc)
        {
            // Only the label's tween calls back; both tweens share one duration and finish
            // together.
            tc.eventReceiver = gameObject;
            tc.callWhenFinished = "OnFadeOutDone";
        }
    }

    void OnFadeOutDone()
    {
        if (this)
        {
            Destroy(gameObject);
        }
    }
}
