using UnityEngine;

/// <summary>
/// Swaps between the two sprites for the off and on states and reports every click.
/// </summary>
public class UIToggleStateButton : MonoBehaviour
{
    public UISprite normalSprite;
    public UISprite pressedSprite;

    /// <summary>
    /// Object that will be notified of state changes.
    /// </summary>

    public GameObject eventReceiver;

    /// <summary>
    /// Name of the function to call on the target when the state changes.
    /// </summary>

    public string functionName = "OnStateChange";

    // Is the checkbox checked or not?
    private bool mChecked = true;

    public bool isSelected { get { return mChecked; } set { Set(value); } }

    void Start ()
    {
        // Always starts unselected, even if isSelected was set before Start.
        mChecked = false;
        Set(mChecked);
    }
    
    void OnClick ()
    {
        // When the component is disabled the state is left alone, but the receiver is still
        // notified.
        if (enabled) isSelected = !isSelected;

        if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
        {
            eventReceiver.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
        }
    }
    
    void Set(bool state)
    {
        mChecked = state;

        if (state)
        {
            normalSprite.enabled = false;
            pressedSprite.enabled = true;
            pressedSprite.MakePixelPerfect();
        }
        else
        {
            normalSprite.enabled = true;
            pressedSprite.enabled = false;
            normalSprite.MakePixelPerfect();
        }
    }
}
