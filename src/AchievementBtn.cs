/*
 * Pulses the claim sprite while the achievement manager's shine flag is set, by toggling its
 * TweenColor at Start and on each CheckShining call.
 */
using UnityEngine;

public class AchievementBtn : MonoBehaviour 
{
    [SerializeField] UISprite m_btnTexture; //The ClaimBtn

    private TweenColor m_tweenColor;

    private void Awake()
    {
        m_tweenColor = m_btnTexture.GetComponent<TweenColor>();
    }

    private void Start()
    {
        CheckShining();
    }

    public void CheckShining()
    {
        if (m_tweenColor != null) m_tweenColor.enabled = SingletonComponent<AchievementManager>.Instance.m_NeedToShineAchievementBtn;
        // A stopped tween can leave a mid-fade tint, so white is restored whenever shining is off.
        if(!SingletonComponent<AchievementManager>.Instance.m_NeedToShineAchievementBtn) m_btnTexture.color = Color.white;
    }
}
