/*
 * Runs the name input step. The player either connects through the social manager's Facebook flow
 * or presses the missout button. Both paths end in creating or updating the Vallador account with
 * the saved name, language and Facebook data. On success, the Facebook update flags are cleared
 * and saved, names are refreshed, and Exit loads MainMenuInit; on failure, a popup retries the
 * account call. If a name was already saved, clicks are ignored and a coroutine exits once scene
 * loading finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ServiceCalls;
using Models;

/// <summary>
/// Controller for the 'name input scene'.
/// </summary>
public class NameInputScene : MonoBehaviour
{
	
	public UIInput m_nameInput;
	public UIButton m_connectFbButton;
	public UIButton m_connectWbButton;
	public UIButton m_missoutButton;
	/// <summary>
	/// Set only by Exit. It blocks both button handlers and any second scene load.
	/// </summary>
	bool m_exited = false;
	/// <summary>
	/// True when a name was already saved at Start; clicks then do nothing, and ExitIfLogin leaves
	/// the scene.
	/// </summary>
	bool m_alreadyLogin = false;
	
	private void OnEnable()
    {
        // Keyboard input is switched on for all UI cameras while this component is enabled, and
        // OnDisable switches it off again.
        List<UICamera> cams = UICamera.allUICameras;
        foreach (UICamera cam in cams)
            cam.useKeyboard = true;
    }

    private void OnDisable()
    {
        List<UICamera> cams = UICamera.allUICameras;
        foreach (UICamera cam in cams)
            cam.useKeyboard = false;
		
		// ExitIfLogin was started by its string name, which is what lets StopCoroutine stop it by
		// that same name.
		if(m_alreadyLogin)
			StopCoroutine("ExitIfLogin");
    }
	
	void Awake()
	{
		ShowCorrectSNSButton();
		Dbg.Assert(m_connectFbButton, "Missing reference.");
		Dbg.Assert(m_connectWbButton, "Missing reference.");
		Dbg.Assert(m_missoutButton, "Missing reference.");
	}
	
	void ShowCorrectSNSButton()
	{
		if (null == m_connectFbButton || null == m_connectWbButton)
			return;
		
		// The Facebook button is shown and the other SNS button is hidden whenever both references
		// are set.
		m_connectWbButton.gameObject.SetActiveRecursively(false);
		m_connectFbButton.gameObject.SetActiveRecursively(true);
	}
	
	void Start()
	{
		if(null == SingletonComponent<SaveData>.Instance)
			return;
		
		m_alreadyLogin = SingletonComponent<SaveData>.Instance.GameData.IsNameGiven();
		if(m_alreadyLogin)
			StartCoroutine("ExitIfLogin");
	}
	
	/// <summary>
	/// Exits this scene once no scene is loading any more.
	/// </summary>
	IEnumerator ExitIfLogin()
	{
		// Exit loads a scene, so this waits until GameManager reports that no scene load is in
		// progress.
		while(SingletonComponent<GameManager>.Instance.IsLoadingScene())
			yield return null;
		
		AnalyticsManager.FirstInstallEvents("tut_already_connectedtofacebook");
		Exit();
	}
	
	/// <summary>
	/// Raises the button click event.
	/// </summary>
	/// <param name="p_source">P_source.</param>
	void OnButtonClick(GameObject p_source)
	{
        if(m_alreadyLogin)
			return;
		
		if(null != m_connectFbButton && p_source == m_connectFbButton.gameObject)
		{
			Dbg.Log("Login with Facebook", Dbg.NBLogType.COMMON_LOG);
			OnFBClick();
        }
		else if(null != m_missoutButton && p_source == m_missoutButton.gameObject)
		{
			Dbg.Log("Missout", Dbg.NBLogType.COMMON_LOG);
			OnMissoutClick();
        }
    }
	
	/// <summary>
	/// Raises the missout click event.
	/// Since the user does not want to log in to use any SNS service, create anonymous account.
	/// </summary>
    void OnMissoutClick()
    {	
		if(m_exited || m_alreadyLogin)
			return;

		AnalyticsManager.FirstInstallEvents("tut_missout_pressed");
		
		OnUpdateValladorAccount();
    }
	
	/// <summary>
	/// Raises the FB click event.
	/// Open the Facebook login popup.
	/// </summary>
	void OnFBClick()
	{
		if(m_exited || m_alreadyLogin)
			return;
		
		AnalyticsManager.FirstInstallEvents("tut_connecttofacebook_pressed");
		
		// The account update happens in the invite callback, not the login one. Without a social
		// manager, the click does nothing beyond logging the analytics event.
		if (null != SingletonComponent<SocialManager>.Instance)
			SingletonComponent<SocialManager>.Instance.InviteFriend(
				null,
				OnFBLoginCallback,
				OnFBInviteFriendCallback
			);
	}
	
	void OnFBLoginCallback(ServiceResponseCodes p_code)
	{
		// SUCCESS keeps a network-wait popup up and FAILED hides the popup; any other code leaves
		// the popup as it is.
		if(p_code == ServiceResponseCodes.SUCCESS)
		{
			if(UIPopupController.Instance)
			{
				UIPopupController.Instance.ShowLoadingPopupNetWait(true);
			}
		}
		else if(p_code == ServiceResponseCodes.FAILED)
		{
			//Make sure you null check the UIPopupController since it might be some remain.
			if(UIPopupController.Instance)
				UIPopupController.Instance.HideLoadingPopup(true);
		}
	}
	/// <summary>
	/// Raises the invite friend success or fail event.
	/// </summary>
	void OnFBInviteFriendCallback(ServiceResponseCodes p_code)
	{
		//Hide the previous popup
		if(UIPopupController.Instance)
			UIPopupController.Instance.HideLoadingPopup(true);
        
		// Runs for every invite result, because p_code is not checked, so the account update
		// follows both success and failure.
		OnUpdateValladorAccount();
    }
	
	/// <summary>
	/// Validates the characters.
	/// </summary>
	void ValidateCharacters()
    {
        string text = m_nameInput.text;
        for (int index = 0; index < text.Length; index++)
        {
            char letter = text[index];
            int numChar = (int)letter;

            if (numChar < (int)' ' || numChar > (int)'~')
            {
                if (UIPopupController.Instance)
                {
                    UIPopupController.Instance.ShowOKPopupMSG("common_info", "name_input_english_only", null, null);
                }
                m_nameInput.text = string.Empty;
                return;
            }
        }
    }
	
	void OnUpdateValladorAccount()
	{
		//If it success, continue to show popup here.
		if(null != UIPopupController.Instance)
			UIPopupController.Instance.ShowLoadingPopupNetWait(true);
				
		Services services = SingletonComponent<Services>.Instance;
		SaveData saveData = SingletonComponent<SaveData>.Instance;
		
		if(null == services || null == saveData)
			return;
		
		// Both the Facebook and missout paths send the same saved name, ISO-2 language, Facebook
		// ID and token. The success handler later tells the two paths apart by whether FBID is
		// empty.
		services.CreateOrUpdateValladorAccount(
				services.ValladorId,
				services.DeviceId,
				saveData.GameData.CharacterName,
				NBUnity.ExpandedToIso2(saveData.GameData.Language),
				saveData.GameData.FBID,
				saveData.GameData.FBToken,
				string.Empty,
				true,
				OnUpdateValladorAccountSuccess, 
				OnUpdateValladorAccountFail
		);
	}

	void OnUpdateValladorAccountSuccess(Services.ServiceHandle p_handle)
	{
		// Clearing these flags and writing to PlayerPrefs records that the server now holds the
		// current Facebook data.
		SingletonComponent<SaveData>.Instance.GameData.NeedUpdateFBID = false;
		SingletonComponent<SaveData>.Instance.GameData.NeedUpdateFBToken = false;
		SingletonComponent<SaveData>.Instance.GameData.NeedUpdateFBName = false;
		SingletonComponent<SaveData>.Instance.SaveDataToPlayerPrefs();
		
		if(SingletonComponent<SaveData>.Instance.GameData.FBID != string.Empty)
			AnalyticsManager.FirstInstallEvents("tut_connecttofacebook_success");
        else
			AnalyticsManager.FirstInstallEvents("tut_missout_success");
        
		// Update player name
        if (null != SingletonComponent<PlayerDataManager>.Instance)
            SingletonComponent<PlayerDataManager>.Instance.GetPlayerData().Name = SingletonComponent<SaveData>.Instance.GameData.CharacterName;

        // Update the name in the MainMenu.
        if (null != MainMenu.Instance)
            MainMenu.Instance.Refresh(10000f);
			
		Exit();
	}
	
	void OnUpdateValladorAccountFail(Services.ServiceHandle p_handle, string p_errorMessage)
	{
		UIPopupController.Instance.HideLoadingPopup(true);
		
		// A null handle gets the generic error with code 0. Every failure popup retries
		// OnUpdateValladorAccount, which shows the network-wait popup again.
		if(p_handle == null)
		{
			UIPopupController.Instance.ShowServerGenericError(OnUpdateValladorAccount, 0);
		}
		else
		{
			Dbg.LogWarn("Register for Vallador Account fail: " + ServiceCallUtils.GetErrorMessage(p_handle), Dbg.NBLogType.SYSTEM_INIT);
			if (p_handle.IsNoInternet())
			{
				UIPopupController.Instance.ShowNoNetMessage(OnUpdateValladorAccount); 
			}
			else
			{
				UIPopupController.Instance.ShowServerGenericError(OnUpdateValladorAccount, p_handle.nReturnCode);
			}
		}
	}
	
	/// <summary>
	/// Exit this scene.
	/// </summary>
	void Exit()
	{
		// Calls from both ExitIfLogin and the success callback can arrive, so only the first one
		// shows the loading screen and loads MainMenuInit.
		if(m_exited)
			return;
		
		m_exited = true;
		
		if(null != UIPopupController.Instance)
		{
			UIPopupController.Instance.ShowFullScreenLoading(UIPopupController.LoadingScreenMode.FULLSCREEN_MONSTER_BLADE);
		}

        AnalyticsManager.FirstInstallEvents("tut_lastloading");

        SingletonComponent<GameManager>.Instance.LoadScene("MainMenuInit");
    }
}
