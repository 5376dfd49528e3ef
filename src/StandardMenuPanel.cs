/*
 * Menu panel whose buttons send "OnButtonClick" with a sequential id to a target object. When the
 * panel transitions, its buttons and extra display objects receive "OnEnter" or "OnExit". On
 * enable and on enter it calls UpdateRedIconNum on the target's NBUIMenuScreen, if there is one.
 * On disable it resets each button's scale and color components.
 */
using UnityEngine;

public class StandardMenuPanel : NBUIMenuPanel
{
    // controls all the buttons of the panel
    public GameObject[]             buttons;
    public GameObject               target;
    
    public GameObject[]             otherDisplayObjs;
    
    public virtual void OnEnable() {
        //find NBUIMenuScreen
        if (target != null) {
            NBUIMenuScreen screen = target.GetComponent<NBUIMenuScreen>();
            if (screen != null) {
                screen.UpdateRedIconNum();
                screen.StandardPanelOnEnablePostProcess();
            }
        }
    }
    
    public virtual void OnDisable() 
    {
        foreach (GameObject button in buttons)
        {
            // Null entries are skipped. Every remaining button is expected to carry both
            // UIButtonScale and UIButtonColor.
            if (!button) continue;

            UIButtonScale buttonScale = button.GetComponent<UIButtonScale>();
            buttonScale.Reset();
			
			UIButtonColor buttonColor = button.GetComponent<UIButtonColor>();
            buttonColor.Reset();
        }
    }
    
    public override void OnEnterTransition()
    {
        foreach (GameObject button in buttons) {
            // DontRequireReceiver lets objects without an OnEnter handler be listed here.
            // UIButtonMove is one receiver that handles it.
            button.SendMessage("OnEnter", null, SendMessageOptions.DontRequireReceiver);
        }

        foreach (GameObject obj in otherDisplayObjs)
        {
            obj.SendMessage("OnEnter", null, SendMessageOptions.DontRequireReceiver);
        }
        
        //find NBUIMenuScreen
        if (target != null) {
            NBUIMenuScreen screen = target.GetComponent<NBUIMenuScreen>();
            if (screen != null) {
                screen.UpdateRedIconNum();
            }
        }
    }
    
    public override void OnExitTransition()
    {
        foreach (GameObject button in buttons) {
            button.SendMessage("OnExit", null, SendMessageOptions.DontRequireReceiver);
        }

        foreach (GameObject obj in otherDisplayObjs)
        {
            obj.SendMessage("OnExit", null, SendMessageOptions.DontRequireReceiver);
        }
    }

    virtual protected void Start()
    {
        // Only buttons with UIButtonMessage take an id, so the ids have no gaps. With buttons [A,
        // B without a message, C], A gets 0 and C gets 1.
        int id = 0;
        for (int i=0; i<buttons.Length; ++i)
        {
            GameObject button = buttons[i];
            UIButtonMessage tempUiButton = button.GetComponent<UIButtonMessage>();
            if (tempUiButton != null)
            { 
                tempUiButton.id = id;
                id++;
                tempUiButton.target = target;
                tempUiButton.functionName = "OnButtonClick";
            }
        }
	}
    
    public override void EnableButton(int p_index, bool p_enable)
    {
        // p_index is the position in buttons, not the message id from Start. In the example above,
        // C is index 2 here even though it sends id 1.
        if (p_index < buttons.Length)
        {
            UIButton uibuttons = buttons[p_index].GetComponent<UIButton>();
            if (uibuttons != null)
            {
                uibuttons.isEnabled = p_enable;
            }
        }
    }
    
    public override void LockButton(int p_index, bool p_locked)
    {
        if (p_index < buttons.Length)
        {
            UIButton uibuttons = buttons[p_index].GetComponent<UIButton>();
            if (uibuttons != null)
            {
                uibuttons.isLocked = p_locked;
            }
        }
    }
}
