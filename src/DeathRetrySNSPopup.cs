/*
 * Leaves only the Facebook share option visible. Renren and Twitter are hidden once at Start, and
 * Weibo is hidden and Facebook shown each time the popup is enabled.
 */
using UnityEngine;

public class DeathRetrySNSPopup : MonoBehaviour {
  public GameObject fbButton;
  public GameObject renrenButton;
  public GameObject twitterButton;
  public GameObject weiboButton;
  // Use this for initialization
  void Start () {
    if (renrenButton) {
      renrenButton.SetActiveRecursively(false);
    }
    if (twitterButton) {
      twitterButton.SetActiveRecursively(false);
    }
  }
  
  /// <summary>
  /// Runs on every activation, so these two buttons are reset even after other code changes them.
  /// </summary>
  void OnEnable() {
    if (null != weiboButton) {
      weiboButton.SetActiveRecursively(false);
    }
    if (null != fbButton) {
      fbButton.SetActiveRecursively(true);
    }
  }
}
