/*
 * Base for a menu panel whose show property switches its whole object tree on or off and announces
 * the change through Messenger. Hiding posts mainmenu_hide_panel first. Showing activates the
 * panel, waits for its animation clip to play, then posts mainmenu_show_panel. Awake registers the
 * enter and exit clips on the Animation component. The other virtual methods are empty hooks for
 * subclasses.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NBUIMenuPanel : MonoBehaviour {
  public NBUIMenuScreen parentScreen;
  public float exitTransitionDuration;
  public float enterTransitionDuration;
  public AnimationClip enterTransitionClip;
  public AnimationClip exitTransitionClip;
  public bool show {
    get {
      return gameObject.active;
    }
    set {
      // The hide notice is sent on every false assignment, even when the panel is already
      // inactive.
      if (value == false) {
        PreHidePanel();
      }

      if (value == gameObject.active) {
        return;
      }
      this.enabled = value;
      gameObject.SetActiveRecursively(value);

      if (value) PostShowPanel();
    }
  }
  
  public virtual void PostShowPanel(){
    StartCoroutine(WaitForPanelReadyAndNotify());
  }


  private IEnumerator WaitForPanelReadyAndNotify() {
    Animation anim = GetComponent<Animation>();
    // Waits for the default clip's length, or else the enter clip's length. With neither clip, the
    // notice goes out at once, before StartCoroutine returns.
    if (null != anim && anim.GetClipCount() > 0) {
      if (null != anim.clip) {
        yield return new WaitForSeconds(anim.clip.length);
      } else if (null != enterTransitionClip) {
        yield return new WaitForSeconds(enterTransitionClip.length);
      }
    }
    Messenger<NBUIMenuPanel>.Invoke("mainmenu_show_panel", this);
  }
  
  public virtual void PreHidePanel(){
    Messenger<NBUIMenuPanel>.Invoke("mainmenu_hide_panel", this);
  }
  
  public virtual void OnEnterTransition() {
    
  }

  public virtual void OnExitTransition() {
    
  }
  
  public virtual void OnPush () {
    
  }
  
  public virtual void OnPop () {
    
  }


  protected virtual void Awake() {
    Animation anim = GetComponent<Animation>();
    if (null != anim) {
      if (null != enterTransitionClip) {
        anim.AddClip(enterTransitionClip, "enter");
      }
      if (null != exitTransitionClip) {
        anim.AddClip(exitTransitionClip, "exit");
      }
    }
  }

  // Use this for initialization
  void Start () {
  }
  
  // Update is called once per frame
  protected virtual void Update () {
    
  }
  
  public virtual void Reset(){
    
  }

  public virtual void EnableButton( int p_index, bool p_enable ){
    
  }

  public virtual void LockButton( int p_index, bool p_locked ){
    
  }
}
