/*
 * Maps the Escape key on the title screen to the open popup: while the exit prompt is up it
 * confirms the prompt, otherwise it forwards a back-button message; the prompt pauses time until
 * it is cancelled.
 */
using UnityEngine;

public class TitleScreenBackButtonMapping : MonoBehaviour
{
	private UIPopupController m_popupController;
	private bool m_quitPrompt = false;
	
	void Start ()
	{
		m_popupController = UIPopupController.Instance;
	}
	
	void Update ()
	{
		if (Input.GetKeyDown (KeyCode.Escape) && m_popupController != null && m_popupController.currentPopup != null)
		{
			if (m_quitPrompt)
			{
				// DontRequireReceiver means no error is raised if nothing on the popup controller
				// handles the message.
				m_popupController.SendMessage ("OnYes", SendMessageOptions.DontRequireReceiver);
			}
			else
			{
				m_popupController.SendMessage ("OnDeviceBackButtonPressed", SendMessageOptions.DontRequireReceiver);
			}
		}
	}
	
	private void ShowExitConfirmationPopup ()
	{
		m_popupController.ShowExitConfirmationPopup (OnExitCanceled, OnExitConfirmed, null);
		m_quitPrompt = true;
		
		// Pause game while the exit prompt is shown.
		Time.timeScale = 0;
	}
	
	private void OnExitConfirmed ()
	{		
		Dbg.Log ("Exiting lah!");
		Application.Quit ();	
	}
	
	private void OnExitCanceled ()
	{
		// Resume game.
		Time.timeScale = 1;
		m_quitPrompt = false;	
	}
}
