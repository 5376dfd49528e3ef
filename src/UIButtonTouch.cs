using UnityEngine;

/// <summary>
/// this script is for NGUI button press
/// </summary>
public class UIButtonTouch : MonoBehaviour
{
    public GameObject gameObejctToCall;
    public string methodTocall;

    public void OnClick()
    {
        // Sends methodTocall with no argument. Without a receiver Unity logs an error.
        gameObejctToCall.SendMessage(methodTocall);
    }
}
