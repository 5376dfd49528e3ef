/*
 * Drives the death retry popup. Each frame, it asks SocialManager whether a war cry is available
 * and turns the SNS button's scale and message scripts on or off to match. An available button
 * gets a blue background. An unavailable one gets a grey background and shows the time left until
 * the war cry. Two setters swap the revive text to its free variant and show the player's current
 * pgc.
 */
using UnityEngine;

public class DeathRetryPopup : MonoBehaviour {
  public GameObject m_giveupButton;
  public GameObject m_snsButton;
  public UILabel m_timeToWarCry;
  public NBUILocalize m_reviveDesc;
  [SerializeField] private UILabel m_currentPgc;
  private UISprite m_bgSprite;
  private UIButtonScale m_scaleScript;
  private UIButtonMessage m_messageScript;
  
  
  void Start () {
    // Without an SNS button, the cached components stay null, and Update skips them through its
    // null checks.
    if (m_snsButton == null) {
      return;
    }
    
    Transform subParent = m_snsButton.transform.FindChild("BG");
    if (subParent != null) {
      m_bgSprite = subParent.gameObject.GetComponent<UISprite>();
    }
    m_scaleScript = m_snsButton.GetComponent<UIButtonScale>();
    m_messageScript = m_snsButton.GetComponent<UIButtonMessage>();
    // The countdown stays hidden until Update decides whether the war cry is available.
    m_timeToWarCry.enabled = false;
  }
  
  void Update () {
    bool warcryable = SingletonComponent<SocialManager>.Instance.UpdateWarCryAbility();
    
    if (m_scaleScript) {
      m_scaleScript.enabled = warcryable;
    }
    if (m_messageScript) {
      m_messageScript.enabled = warcryable;
    }
    if (m_timeToWarCry) {
      m_timeToWarCry.enabled = !warcryable;
    }
    if (warcryable) {
      if (m_bgSprite) {
        m_bgSprite.spriteName = "buttons/blue_btn2";
      }
    }
    else {
      if (m_bgSprite) {
        m_bgSprite.spriteName = "buttons/grey_btn";
      }
      // Refreshed every frame while the war cry is unavailable.
      m_timeToWarCry.text = SingletonComponent<SocialManager>.Instance.GetTimeToWarCry().ToString();
    }
  }
  
  public void SetReviveDescFree() {
    if (m_reviveDesc != null) {
      m_reviveDesc.Key = "death_retry_main_desc_free";
    }
  }
  
  public void SetCurrentPgcAmount(int p_pgc) {
    // For example, p_pgc 25 gives the localized label followed by ":25[D]".
    m_currentPgc.text = 
      SingletonComponent<NBLocalization>.Instance.Get("death_retry_current_pgc") + 
      ":" + p_pgc.ToString() + "[D]";
  }
}
