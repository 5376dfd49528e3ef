/*
 * Sets the required label's text to the translation of key and applies the localization's current
 * font. This runs on start, on every enable, on each new Key and on each OnLocalize message. After
 * a translation is applied, eventTarget is sent OnLocalizationChanged.
 */
using UnityEngine;

[AddComponentMenu("Vallador/Localize")]
[RequireComponent(typeof(UILabel))]
public class NBUILocalize: MonoBehaviour {
  public string key;
  public GameObject eventTarget;
  private string mLanguage;
  
  //localized the current label when receive OnLocalize message, which actually send by NBLocalization.
  void OnLocalize (NBLocalization loc){
    UILabel myLabel = GetComponent<UILabel>();
    if (Dbg.Assert(myLabel, "label null ref")) return;
    
    if (NBLocalization.Instance.currentFont != null){
      myLabel.font = NBLocalization.Instance.currentFont;
    }
    
    if (!string.IsNullOrEmpty(key)) {
      string val = loc.Get(key);
      if (!string.IsNullOrEmpty(val)) {
        if (myLabel != null) {
          myLabel.text = val;
          if(null != eventTarget){
            eventTarget.SendMessage("OnLocalizationChanged", myLabel, SendMessageOptions.DontRequireReceiver);        
          }         
        }
      } else {
	      // A missing translation shows the raw key instead, and no change message is sent. An
	      // empty key leaves the text as it is.
	      myLabel.text = key;
      }
    }
  }

  void Start () {
    if (NBLocalization.Instance != null) OnLocalize(NBLocalization.Instance);
  }
  void OnEnable() {
    Start();
  }
  
  public string Key {
    get {
      return key;
    }
    set {
      key = value;
      Start();
    }
  }
}
