/*
 * Runs a player profile popup tied to Facebook login. On enable, it shows the Facebook child group
 * and hides the Weibo one. It then shows either the connected or the not-connected subgroup, with
 * the player name and, when logged in, a profile picture. Clicking connect starts a login and
 * subscribes two static events. The login handler shows a spinner. The picture handler redraws the
 * display, and on failure it closes the popup and shows an error whose dismissal reopens the
 * profile. Disabling unsubscribes both handlers.
 */
using UnityEngine;

public class PlayerProfilePopup : MonoBehaviour {
	// Public Members
	public UIButton			m_closeButton;
	public UITexture		m_profilePictureTexture;
	public UILabel			m_statusLabel;
	public UISprite			m_loading;

	
	// Private members
	private UIButton		m_connectButton;
	private Transform		m_connectedGroup;
	private Transform		m_disconnectedGroup;
	private UILabel			m_nameLabel;
	
	private UIPopupController		m_popupController;
	
	/// <summary>
	/// Requires children named Player_Weibo and Player_Facebook; the subgroup and button lookups
	/// beneath them may come back null and are checked before use.
	/// </summary>
	private void SwitchSNS(){
		// Find the transform need to be disable
		Transform _weibo	= base.transform.FindChild("Player_Weibo");
		Transform _fb		= base.transform.FindChild("Player_Facebook");
		
		_weibo.gameObject.SetActiveRecursively(false);
		_fb.gameObject.SetActiveRecursively(true);

		// Authorized level
		m_connectedGroup = _fb.FindChild("Connected");
		m_disconnectedGroup = _fb.FindChild("Not Connected");
		
		if (null != m_disconnectedGroup) {
			m_connectButton = m_disconnectedGroup.GetComponentInChildren<UIButton>();
		}
	}
	
	void Awake(){
		m_popupController = UIPopupController.Instance;
	}

	// Use this for initialization
	void OnEnable () {
		Init ();
	}

	void OnDisable() {
		SocialNetworkManager.OnLoginCallback -= OnFacebookLogin;
		SocialNetworkManager.OnUserPictureLoaded -= OnUserPictureLoadedCallback;
	}
	
	private void Init() {
		SwitchSNS();
		bool _connected = ValladorPlatformBinding.IsLoggedInToFacebook();
		
		SetNameAndStatusDisplay(_connected);
	}
	
	private void SetGroupActive(Transform p_group, bool p_active) {
		if (null != p_group) {
			p_group.gameObject.SetActiveRecursively(p_active);
		}
	}

	private void SetNameAndStatusDisplay(bool p_connected) {
		if(null != m_loading) {
			m_loading.gameObject.SetActiveRecursively(false);
		}
		
		SetGroupActive(m_connectedGroup, p_connected);
		SetGroupActive(m_disconnectedGroup, !p_connected);
		
		// Retrieve name label if trying to show it and it hasn't been retrieved
		if (null != m_connectedGroup && null == m_nameLabel) {
			Transform _nameLabel = m_connectedGroup.transform.FindChild("Label (player_name)");
			if(null != _nameLabel) {
				m_nameLabel = _nameLabel.gameObject.GetComponent<UILabel>();
			}
		}
		
		// Set correct name
		if (null != m_nameLabel && null != PlayerDataManager.Instance) {
			m_nameLabel.text = PlayerDataManager.Instance.GetPlayerData().Name;
		}
		
		// Set correct profile picture
		if (p_connected) {
			SetProfilePictureFromFacebook();
		}

	}

	private void SetProfilePictureFromFacebook() {
		PlayerDataManager playerDataManager = PlayerDataManager.Instance;
		if (null == m_profilePictureTexture || null == playerDataManager)
			return;
		
		PlayerData playerData = playerDataManager.GetPlayerData();
		if (playerData == null)
			return;
		
		string facebookID = playerData.m_userData.fbId;
		Texture2D texture = SocialNetworkManager.Instance.GetFacebookPictureByIDAsTexture(facebookID);
		if (null == texture)
			return;
		
		// The picture is shown through a fresh material built on this shader; if any earlier
		// lookup is null, the texture widget keeps its current state.
		Shader shader = Shader.Find("Unlit/Transparent Colored");
		if (shader == null)
			return;
		
		Material material = new Material(shader);
		if (material == null)
			return;
		
		material.mainTexture = texture;
		m_profilePictureTexture.material = material;
		m_profilePictureTexture.enabled = true;
	}

	/// <summary>
	/// Only the close and connect buttons' objects are matched; clicks from any other sender are
	/// ignored.
	/// </summary>
	private void OnButtonClick(GameObject p_sender) {
		if(null != m_closeButton && p_sender == m_closeButton.gameObject) {
			CloseWindow ();
		} else if (null != m_connectButton && p_sender == m_connectButton.gameObject) {
			ConnectToFacebook();
		}
	}

	private void ConnectToFacebook() {
		SocialNetworkManager.Instance.LoginSocialNetwork(SocialNetworkType.Facebook);
		// Every connect click adds both handlers; each handler removes itself when it runs, and
		// OnDisable removes both.
		SocialNetworkManager.OnLoginCallback += OnFacebookLogin;
		SocialNetworkManager.OnUserPictureLoaded += OnUserPictureLoadedCallback;
	}

	private void CloseWindow() {
		if (null != m_popupController) {
			m_popupController.SendMessage("OnClose", SendMessageOptions.DontRequireReceiver);
		}
	}

	private void OnFacebookLogin(bool p_success) {
		SocialNetworkManager.OnLoginCallback -= OnFacebookLogin;
		// A failed login reuses the picture handler with false, which shows the not-connected
		// group and raises the error popup.
		if (!p_success) {
			OnUserPictureLoadedCallback(false);
		}
		else {
			if(null != m_loading) {
				m_loading.gameObject.SetActiveRecursively(true);
			}
			// Disable groups while trying to retrieve profile picture
			SetGroupActive(m_connectedGroup, false);
			SetGroupActive(m_disconnectedGroup, false);
		}
	}

	private void OnUserPictureLoadedCallback(bool p_success = false) {
		SocialNetworkManager.OnUserPictureLoaded -= OnUserPictureLoadedCallback;
		this.SetNameAndStatusDisplay(p_success);
		// The popup closes itself before the error appears; OnFailPopupClosed then reopens the
		// profile through MainMenu.
		if(!p_success && null != m_popupController) {
			m_popupController.SendMessage("OnClose", SendMessageOptions.DontRequireReceiver);
			m_popupController.ShowOKPopupMSG(
				"common_error",
				"facebook_login_failed",
				new PopupCallback(OnFailPopupClosed));
		}
	}

	private void OnFailPopupClosed() {
		MainMenu _mainMenu = MainMenu.Instance;
		if (null != _mainMenu) {
			_mainMenu.ShowPlayerProfilePopup();
		}
	}
}
