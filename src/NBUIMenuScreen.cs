/*
 * Keeps a stack of menu panels in which only the top panel is shown. PushPanel and PopPanel change
 * the stack at once. PushPanelWithTransitions and PopPanelWithTransitions first play the old
 * panel's "exit" clip or wait its exitTransitionDuration, then call PushPanel or PopPanel from a
 * coroutine. _currentPanelInTransition marks a transition in progress and blocks further
 * transitioned calls. Input on the NGUI event camera is off during transitions. The stored enter
 * and exit callbacks fire when the matching transition ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NBUIMenuScreen : MonoBehaviour
{
	/// <summary>
	/// Awake swaps placeholder entries here for MainMenu's shared panels, so after Awake the array
	/// can hold objects that live outside this screen.
	/// </summary>
	public NBUIMenuPanel[] menuPanels;		// references to all the Panels
	public GameObject backButton;
    // Common Properties for all screens
    public UIButton m_backButton; // all panels of frontend will have a back button. The panel's may determine what is done when this button is pressed

    /// <summary>
    /// Non-null from the start of a transitioned push or pop until it completes. While it is set,
    /// PushPanelWithTransitions and PopPanelWithTransitions refuse and return false.
    /// </summary>
    protected NBUIMenuPanel _currentPanelInTransition;
    
	/// <summary>
	/// The top entry is the visible panel. Entries below stay on the stack hidden and are shown
	/// again by PopPanel.
	/// </summary>
	private Stack<NBUIMenuPanel> _stack = new Stack<NBUIMenuPanel>();
    
    /// <summary>
    /// The current panel being shown.
    /// </summary>
    public NBUIMenuPanel currentPanel {
        get {
            // Peek would throw on an empty stack, so an empty stack gives null instead.
            if (_stack.Count > 0) {
                return _stack.Peek();
            }
            return null;
        }
    }
    
    private UICamera _input;
    
    /// <summary>
    /// Controllers tell the screen to enable/disable input.
    /// </summary>
    public bool inputEnabled {
        set {
            // Switches touch and mouse together. It does nothing if Awake found no UICamera event
            // handler.
            if (_input) {
                _input.useTouch = _input.useMouse = value;
            }
        }
    }
    
    private void Awake()
    {
		// validate menus
		for (int i = 0; i < menuPanels.Length; i++) {
			if (Dbg.Assert(menuPanels[i], "Screen missing!")) continue;

            if (MainMenu.Instance != null)
            {
                // convert coressponding placeholders to shared instances
                if (menuPanels[i] is CharacterPanelPlaceholder)
                {
                    // The array itself is changed, so GetCurrentPanelIndex later compares against
                    // the shared panel, not the placeholder.
                    menuPanels[i] = MainMenu.Instance.m_sharedCharacterInfoPanel;
                }
                else if (menuPanels[i] is FriendPanelPlaceholder)
                {
                    menuPanels[i] = MainMenu.Instance.m_sharedFriendSelectPanel; 
                }

            }
			// Every panel starts hidden; PushPanel shows it later.
			menuPanels[i].show = false;
		}
        
        // Read once here. If it is null, inputEnabled has no effect for the life of this screen.
        _input = UICamera.eventHandler;
	}
    
    public virtual void OnEnable()
    {
		foreach (NBUIMenuPanel panel in menuPanels)
        {
			if (panel == null) {
				Dbg.LogError("No Panel:" + gameObject, Dbg.NBLogType.COMMON_ERROR);
			} else {
				// Reassigned on every enable, so a shared panel points at whichever screen was
				// enabled last.
				panel.parentScreen = this;
			}
        }
    }
    
    public virtual void OnDisable() 
    {
        // Hides only the top panel and does not clear the stack. Input is switched back on in case
        // a transition was cut off by the disable.
        if (currentPanel)
            currentPanel.show = false;
        _currentPanelInTransition = null;
        inputEnabled = true;
    }
    public virtual void Start(){}
    protected virtual void Reset(){}

    protected virtual void Init() {
	}
	
	public virtual void Home()
    {
		// Both hooks are empty here, so Home does nothing unless a subclass overrides Reset or
		// Init.
		Reset();
		Init();
	}
	
    public virtual void PushPanel(NBUIMenuPanel newPanel)
    {
		if (!newPanel) return;
		
		if (_stack.Count > 0) {
			NBUIMenuPanel oldPanel = _stack.Peek();
			// currentPanel equals oldPanel at this point. Pushing the panel already on top keeps
			// it shown and puts it on the stack a second time.
			if (oldPanel && currentPanel != newPanel) {
				oldPanel.show = false;
			}
		}
		_stack.Push(newPanel);

        // Only a hidden panel gets OnPush and an enter transition. A panel that is already shown
        // falls through to the branch below.
        if (!newPanel.show) {
            Dbg.LogWarn("push = " + newPanel.name, Dbg.NBLogType.COMMON_WARNING);
            newPanel.show = true;
            newPanel.OnPush();

            Animation anim = newPanel.animation;
            // With animation clips, input stays off until the "enter" clip, or the default clip if
            // there is none, has run. For example, a 0.4 s enter clip re-enables input 0.4 s later
            // through DoAfterEnterTransitionDone.
            if (null != anim && anim.GetClipCount() > 0) {  // if we have animations
                inputEnabled = false;
                
                newPanel.OnEnterTransition();
                
                AnimationState state = anim["enter"];
                if (null != state) {
                    anim.Play("enter");

                    StartCoroutine(DoAfterEnterTransitionDone(state.length));
                } else {
                    anim.Play();

                    StartCoroutine(DoAfterEnterTransitionDone(anim.clip.length));
                }
                
            } else if (newPanel.enterTransitionDuration > 0) {   // has duration...
                // Without clips, a positive enterTransitionDuration acts as a timed wait with
                // input off.
                inputEnabled = false;
                
                newPanel.OnEnterTransition();
                StartCoroutine(DoAfterEnterTransitionDone(newPanel.enterTransitionDuration));
            } else {                                                            // we don't have animations or durations... skip transition
                // No enter transition: the transition flag is cleared at once, and this path does
                // not call m_enterTransitionCallback.
                inputEnabled = true;
                _currentPanelInTransition = null;
            } 
        } else if (_currentPanelInTransition == newPanel) {
            // A transitioned push reached a panel that was already visible. The transition is
            // closed here and the stored callback fires directly.
            inputEnabled = true;
            _currentPanelInTransition = null;

            if (m_enterTransitionCallback != null)
                m_enterTransitionCallback();
        }
	}

    /// <summary>
    /// Replaced by each transitioned push or pop and not cleared after it fires, so it stays until
    /// the next transitioned call replaces it.
    /// </summary>
    Callback m_enterTransitionCallback;

    /// <summary>
    /// Ends an enter transition after delay seconds. It restores input, clears the transition flag
    /// and fires the stored enter callback.
    /// </summary>
    private IEnumerator DoAfterEnterTransitionDone(float delay) {
        yield return new WaitForSeconds(delay);
        
        inputEnabled = true;
        _currentPanelInTransition = null;

        if (m_enterTransitionCallback != null)
            m_enterTransitionCallback();
    }

    public bool PushPanelWithTransitions(NBUIMenuPanel newPanel, Callback p_callBack = null)
    {
        if (!newPanel) return false;

        // Only one transition runs at a time; a second request is refused, not queued.
        if (_currentPanelInTransition)
        {
            Dbg.LogWarn("Transition queue not supported yet, don't push new panel while the old one is still transitioning.", Dbg.NBLogType.COMMON_WARNING);
            return false;
        }
        m_enterTransitionCallback = p_callBack;
        _currentPanelInTransition = newPanel;
        // if we have a panel stack, and there is a old panel
        if (_stack.Count > 0)   // the previous panel
        {
            NBUIMenuPanel oldPanel = _stack.Peek();

            
            Animation anim = oldPanel.animation;
            // The old panel's "exit" clip takes priority over exitTransitionDuration. The clip's
            // length sets how long DoPush waits before calling PushPanel.
            if (null != anim && anim.GetClipCount() > 0 && null != anim["exit"]) {
                inputEnabled = false;
                oldPanel.OnExitTransition();
                
                AnimationState state = anim["exit"];
                anim.Play("exit");
                
                StartCoroutine(DoPush(state.length, newPanel));
            } else if (oldPanel.exitTransitionDuration > 0) {
                inputEnabled = false;

                oldPanel.OnExitTransition();

                // Coroutines cannot start on an inactive object. In that case the push is dropped
                // and the callback fires. Input is turned back on and the new panel is never shown.
                if (base.gameObject.active)
                {
                    StartCoroutine(DoPush(oldPanel.exitTransitionDuration, newPanel));
                }
                else
                {
                    _currentPanelInTransition = null;
                    inputEnabled = true;

                    if (m_enterTransitionCallback != null)
                        m_enterTransitionCallback();
                }
            }
            else
            {
                // With no exit transition, the push still waits one frame through DoPushNextFrame,
                // so it never happens inside this call.
                StartCoroutine(DoPushNextFrame(newPanel));
            }
        }
        else
        {
            // An empty stack also takes the one-frame delay.
            StartCoroutine(DoPushNextFrame(newPanel));
        }
        
        // True means the push was scheduled, not that the panel is already shown.
        return true;
    }
    
    private IEnumerator DoPushNextFrame(NBUIMenuPanel newPanel) {
        // Yielding null resumes on the next frame.
        yield return null;
        PushPanel(newPanel);
    }
    
    private IEnumerator DoPush(float delay, NBUIMenuPanel newPanel) {
        yield return new WaitForSeconds(delay);
        PushPanel(newPanel);
    }

    private IEnumerator DoPop(float delay, bool showPrevious) {
        yield return new WaitForSeconds(delay);
        PopPanel(showPrevious);
        
        // Input returns as soon as PopPanel is done, even if the revealed panel has just started
        // its own enter clip.
        inputEnabled = true;
    }
    public void ClearStack()
    {
        // The count is read before the loop because each PopPanel call shrinks the stack. Each
        // call hides one panel without showing the one beneath it.
        int count = _stack.Count;
        for (int i = 0; i < count; ++i)
        {
            PopPanel(false);
        }

        _stack.Clear();
    }
    public void PopPanel(bool showPrevious = true)
    {
		if (_stack.Count <= 0) return;

        // the previous top panel
		NBUIMenuPanel oldPanel = _stack.Peek();
        
        _stack.Pop();
        
		// A destroyed panel is still removed from the stack but gets no OnPop.
		if (oldPanel) {
			oldPanel.OnPop();
			oldPanel.show = false;
		}
        
        // Cleared before the previous panel is revealed; it is set again below if that panel plays
        // an enter clip.
        _currentPanelInTransition = null;

        // only show the previous panel again if requested
        if (showPrevious && _stack.Count > 0) {
            NBUIMenuPanel newPanel = _stack.Peek();
            
			newPanel.show = true;
			Animation anim = newPanel.animation;
			// Unlike PushPanel, this path has no enterTransitionDuration branch and does not
			// switch input off. A panel without clips only gets OnEnterTransition.
			if (null != anim && anim.GetClipCount() > 0) {  // if we have animations
                newPanel.OnEnterTransition();
                _currentPanelInTransition = newPanel;
                AnimationState state = anim["enter"];
                if (null != state) {
                    anim.Play("enter");

                    StartCoroutine(DoAfterEnterTransitionDone(state.length));
				} else {
					anim.Play();
				
                    StartCoroutine(DoAfterEnterTransitionDone(anim.clip.length));
				}
			} else {
				newPanel.OnEnterTransition();
			}
		}
        
        // Fires once, on the first pop after PopPanelWithTransitions set it.
        if (m_exitTransitionCallback != null) {
            // Copied and nulled before the call, so the callback can start another pop without
            // firing itself a second time.
            Callback exitCallback = m_exitTransitionCallback;
            m_exitTransitionCallback = null;
            exitCallback();
        }
	}
    
    private Callback m_exitTransitionCallback;
    
    /// <summary>
    /// Plays the top panel's exit transition and then pops. It returns false when the stack is
    /// empty or a transition is running. Both callbacks replace any stored ones even when nothing
    /// animates.
    /// </summary>
    public bool PopPanelWithTransitions(bool showPrevious = true, Callback p_exitTransitionCallback = null, Callback p_enterTransitionCallback = null)
    {
        if (_stack.Count <= 0) return false;
        if (_currentPanelInTransition)
        {
            Dbg.Log("Transition queue not supported yet, dont pop while the current panel is still transitioning.", Dbg.NBLogType.COMMON_LOG);
            return false;
        }
        m_enterTransitionCallback = p_enterTransitionCallback;
        m_exitTransitionCallback = p_exitTransitionCallback;
        
        NBUIMenuPanel oldPanel = _stack.Peek();
        _currentPanelInTransition = oldPanel;
        
        Animation anim = oldPanel.animation;
        if (null != anim && anim.GetClipCount() > 0 && null != anim["exit"]) {      // has animation, pass it
            AnimationState state = anim["exit"];
            anim.Play("exit");
            
            inputEnabled = false;
            oldPanel.OnExitTransition();
            StartCoroutine(DoPop(state.length, showPrevious));
        } else if (oldPanel.exitTransitionDuration > 0) {
            inputEnabled = false;
            
            oldPanel.OnExitTransition();
            StartCoroutine(DoPop(oldPanel.exitTransitionDuration, showPrevious));
        } else {    // pop now
            // With no exit clip or duration the pop runs now, and the exit callback fires inside
            // this call.
            PopPanel(showPrevious);
        }
        return true;
    }

    /// <summary>
    /// Get the current index. 
    /// Will always be -1 if menuPanels is dynamically populated
    /// </summary>
    public int GetCurrentPanelIndex() 
    {
		// Returns the first match. It gives -1 for an empty stack or for a top panel that is not
		// in menuPanels.
		for (int i = 0; i < menuPanels.Length; i++) {
			if (currentPanel == menuPanels[i]) return i;
		}
		return -1;
    }


    /// <summary>
    /// Empty hooks here; StandardMenuPanel calls both on the screen its target carries.
    /// </summary>
    public virtual void UpdateRedIconNum() {
    }

    public virtual void StandardPanelOnEnablePostProcess()
    {
    }
}
