/*
 * Drives the social menu as a stack of panels whose indexes follow ScreenState. Button clicks
 * arrive in OnButtonClick and become pushes, pops, friend-invite calls or gift checks. Each
 * assignment to currState reconfigures the header, the top and bottom bars and the back button. At
 * HOME it also refreshes the gift, Facebook and pending-request badges. m_playerData carries the
 * chosen friend from OnFriendDetailsClick into the FRIEND_DETAILS state and is cleared on disable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SocialMenuScreen : NBUIMenuScreen
{
	/// <summary>
	/// Values index menuPanels, and PopState casts the current panel index back to this enum, so
	/// the order of menuPanels must match this declaration.
	/// </summary>
	public enum ScreenState
	{
		HOME = 0,
		FRIENDLIST,
		FRIENDREQUESTLIST,
		GIFTFRIENDLIST,
		FRIEND_DETAILS,
		MESSAGELIST
	};

	/// <summary>
	/// Matched against each button's UIButtonMessage id in OnButtonClick. SocialMenuPanel compares
	/// FBCONNECT with its buttons array index, so both must follow this order.
	/// </summary>
	public enum Choice
	{
		FRIENDLIST = 0,
		FRIENDREQUEST,
		GIFT,
		ADDFRIEND,
		FBCONNECT,
	};
	
	private ScreenState _currState;
	public ScreenState currState
	{
		get { return _currState;}
		private set 
		{ 
			// Every assignment starts from defaults: the social header, bars shown and back button
			// at y -101. Only HOME and FRIEND_DETAILS change anything.
			_currState = value;

			backButton.SetActiveRecursively(!(_currState == ScreenState.HOME));
			
			string key = "social_header";
			bool showHeader = true;
			bool showTopBotBar = true;
			float backButtonLocalY = -101;
			if(_currState == ScreenState.HOME)
			{
				// The badges are only shown while the home panel is enabled, so they are refreshed
				// whenever HOME is entered.
				UpdateRedIconNum();
				UpdatePendingFriendRequestNum();
			}else if (_currState == ScreenState.FRIEND_DETAILS)
			{
				key = "slayer_profile_header";

				showTopBotBar = false;
				// SetData is skipped when m_playerData is null, for example after Reset has run on
				// disable.
				CharacterInfoPanel infoPanel = menuPanels[(int)ScreenState.FRIEND_DETAILS] as CharacterInfoPanel;
				if (null != infoPanel && m_playerData != null)
				{
					infoPanel.SetData(m_playerData);					
				}
				//edit back Button location
				backButtonLocalY = -46;
			}


			// Header, bars and back-button height are applied only when MainMenu exists: -46 for
			// friend details and -101 for every other state.
			if (MainMenu.Instance != null)
			{
				MainMenu.Instance.EnableHeader(showHeader, key);
				MainMenu.Instance.ShowTopAndBottomBar(showTopBotBar);
				MainMenu.Instance.MoveHeaderToTop(showTopBotBar);
				if (null != backButton)
				{
					backButton.transform.SetLocalY(backButtonLocalY);
				}
			}
		}
	}
	
	public UILabel m_gachaGift;
	public UILabel m_notificationOnFbBtn;
	public UILabel m_pendingFriendRequestCounter;
	public SocialMenuPanel m_socialPanel = null;
	
	private PlayerData m_playerData = null;
	/// <summary>
	/// Level step used for the gift level check. A value of 0 makes MeetLevelRequirement return
	/// false before it divides.
	/// </summary>
	private int m_levelForGift = 15;
	public override void OnEnable()
	{
		base.OnEnable();

		// Without PlayerDataManager the back-button wiring and background change below are
		// skipped.
		if (SingletonComponent<PlayerDataManager>.Instance == null)
		{
			return;
		}

		// If this screen has no back button, it takes MainMenu's shared one, storing both the
		// GameObject and the component.
		if (MainMenu.Instance != null && backButton == null
		    && MainMenu.Instance.m_sharedBackButton != null)
		{
			backButton = MainMenu.Instance.m_sharedBackButton.gameObject;
			m_backButton = MainMenu.Instance.m_sharedBackButton;
		}

		if (backButton)
		{
			// Retargets the back button's UIButtonMessage to this screen's GameObject so its click
			// reaches this screen.
			UIButtonMessage message = backButton.GetComponent<UIButtonMessage>();
	        message.target = gameObject;
		}

		if (MenuBackground3D.Instance != null)
		{
			MenuBackground3D.Instance.ShowDefaultBackGround(false);
			MenuBackground3D.Instance.CurrentBackground.EnableRolling(false);
		}
	}
    public override void OnDisable()
    {
        base.OnDisable();
		// Clearing m_playerData means FRIEND_DETAILS is only filled after a fresh
		// OnFriendDetailsClick.
		Reset();
    }
    protected override void Reset()
    {
		m_playerData = null;
    }

    protected override void Init()
    {
        PushState(ScreenState.HOME);
    }

	private void PushState(ScreenState nextState)
    {
        int index = (int)nextState;
        // Out-of-range states are ignored. currState is assigned before PushPanel, so the header
        // and badge updates run before the push.
        if (index < 0 || index >= menuPanels.Length)
        {
            return;
        }
		currState = nextState;
		PushPanel(menuPanels[index]);
    }

    private void PopState()
    {
        PopPanel(true);
        // The new state is read back from the panel index after popping.
        ScreenState nextState = (ScreenState)GetCurrentPanelIndex();
        currState = nextState;
    }
		
	private void FacebookLoginCallback(ServiceResponseCodes p_code)
	{
		// SUCCESS shows the network-wait popup and FAILED hides it. Any other code leaves the
		// popup as it is.
		if(p_code == ServiceResponseCodes.SUCCESS)
		{
			UIPopupController.Instance.ShowLoadingPopupNetWait(true);
		}
		else if(p_code == ServiceResponseCodes.FAILED)
		{
			UIPopupController.Instance.HideLoadingPopup(true);
		}
	}

	private void FacebookInviteFriendLoginCallback(ServiceResponseCodes p_code)
	{
		UIPopupController.Instance.HideLoadingPopup(true);
	}
	
	private void OnButtonClick(GameObject source)
	{
		// The back button is recognised by reference. Every other source must carry a
		// UIButtonMessage whose id is a Choice.
		if (source == backButton)
		{
			OnBack();
			
			SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_cancel", 0.5f);
		}
		else
		{
			UIButtonMessage m = source.GetComponent<UIButtonMessage>();
			SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_secondary_ui_tap", 0.5f);
			switch ((Choice)m.id)
	        {

		        case Choice.FRIENDLIST: 
					// The cell type is set on the target panel before PushState, so it is already
					// in place when the panel is pushed.
					FriendSelectPanel friendListPanel = menuPanels[(int)ScreenState.FRIENDLIST] as FriendSelectPanel;
					friendListPanel.m_friendCellType = FriendCell.CellType.FRIEND_LIST;
			        PushState(ScreenState.FRIENDLIST);
			        break;
		        case Choice.FRIENDREQUEST:
					FriendSelectPanel friendRequestPanel = menuPanels[(int)ScreenState.FRIENDREQUESTLIST] as FriendSelectPanel;
					friendRequestPanel.m_friendCellType = FriendCell.CellType.FRIEND_REQUEST;
			        PushState(ScreenState.FRIENDREQUESTLIST);
		        break;
				case Choice.ADDFRIEND: 
					if (SingletonComponent<SocialManager>.Instance != null)
					{
						// FacebookLoginCallback manages the loading popup, and
						// FacebookInviteFriendLoginCallback hides it.
						SingletonComponent<SocialManager>.Instance.InviteFriend(null, new SocialManager.SocialCallback(FacebookLoginCallback), new SocialManager.SocialCallback(FacebookInviteFriendLoginCallback));
					}
					else
					{
						Dbg.LogError("SocialManager.Instance is null!", Dbg.NBLogType.COMMON_ERROR );
					}
					break;
				case Choice.GIFT: 
					EnterGiftScreen();
					break;
				// Let player login by facebook in social page
				case Choice.FBCONNECT:
					// The only callback given is UpdatePanelButtons, which re-evaluates the
					// buttons and badges for the new login state.
					SingletonComponent<SocialManager>.Instance.InviteFriend(null, null, new SocialManager.SocialCallback(UpdatePanelButtons));				
					break;
				default: break;
	        }
		}
	}
	
	private void UpdatePanelButtons(ServiceResponseCodes p_code)
	{
		if (m_socialPanel == null)
			return;
		
		m_socialPanel.EnableButtonsByFBLoginStatus();
		UpdateRedIconNum();
	}
	/// <summary>
	/// Hides the loading popup, then compares the friend count with m_FriendLimit. With a limit of
	/// 50, 50 friends shows the exceed-limit message and 49 opens the add-friend popup.
	/// </summary>
	public void AddFriendRequestFriendListSuccess(ServiceResponseCodes p_code)
	{
		UIPopupController.Instance.HideLoadingPopup(true);

		if (SingletonComponent<SocialManager>.Instance != null)
		{
			System.Collections.Generic.List<Models.FriendAccountDetails> friends = SingletonComponent<SocialManager>.Instance.GetFriendsList();
			PlayerData playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();		
			if (playerData != null)
			{
				Dbg.Log(string.Format("User has {0} friend(s), limit number is {1}", friends.Count, playerData.m_FriendLimit));
				if (UIPopupController.Instance != null)
				{
					if (friends.Count >= playerData.m_FriendLimit)
					{
						UIPopupController.Instance.ShowOKPopupMSG("common_info", "exceed_friend_limit", null, null);
					}
					else
					{
						UIPopupController.Instance.ShowAddFriendPopup();					
					}
				}
				else
				{
					Dbg.LogError("UIPopupController.Instance is null!!");
				}
			}
			else
			{
				Dbg.LogError("Unable to get player data");
			}
		}
		else
		{
			Dbg.LogError("SocialManager.Instance is null!!");
		}
	}
	public void AddFriendRequestFriendListFailed(ServiceResponseCodes p_code)
	{
		UIPopupController.Instance.HideLoadingPopup(true);
	}
	
	/// <summary>
	/// Rounds Level up to the next multiple of m_levelForGift strictly above it and checks that
	/// MaxLevel reaches it. With a step of 15, Level 20 gives (20/15+1)*15 = 30, and Level 30 gives
	/// 45.
	/// </summary>
	private bool MeetLevelRequirement
	{
		get
		{
			if (null == SingletonComponent<PlayerDataManager>.Instance || m_levelForGift == 0)
				return false;
			
			PlayerData playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
			int integral_part = playerData.Level/m_levelForGift + 1;
			int limit = integral_part * m_levelForGift;
			return limit <= playerData.MaxLevel;
		}
	}
	
	/// <summary>
	/// True only when giftGacha is above zero and IsSNSLogin returns true, because isLogin is
	/// compared with the constant true.
	/// </summary>
	private bool MeetGiftRequirement
	{
		get
		{
			bool NO_GIFT_FROM_PLAYER = true;
			
			if (null == SingletonComponent<PlayerDataManager>.Instance || 
				null == SingletonComponent<SocialManager>.Instance)
				return false;
			
			PlayerData playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
			
			//determine if user is logged in
			bool isLogin = SingletonComponent<SocialManager>.Instance.IsSNSLogin();
			return playerData.m_userData.giftGacha>0 && (isLogin==NO_GIFT_FROM_PLAYER);
		}
	}

	/// <summary>
	/// Falls back to the level popup when MeetLevelRequirement holds. Otherwise it shows the
	/// cannot-send popup.
	/// </summary>
	private void EnterGiftScreen()
    {
		//steps to determine if player can send further gift, 
		//if the player is not logged in, he cannot gift others, and vice versa
        if (MeetGiftRequirement)
		{
			FriendSelectPanel friendGiftPanel = menuPanels[(int)ScreenState.GIFTFRIENDLIST] as FriendSelectPanel;
			friendGiftPanel.m_friendCellType = FriendCell.CellType.FRIEND_GIFT;
			PushState(ScreenState.GIFTFRIENDLIST);
		}
		else
		{
			//inform user about level up requirement
			if (MeetLevelRequirement)
			{
				PlayerData playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
				// Recomputes the limit from MeetLevelRequirement, which fills the localized text's
				// first placeholder, for example 30 for Level 20.
				int integral_part = playerData.Level/m_levelForGift + 1;
				int limit = integral_part * m_levelForGift;
				
				string text = SingletonComponent<NBLocalization>.Instance.Get("social_no_gift_point");
				string returnText = string.Format(text, limit);

				UIPopupController.Instance.ShowOKPopupMSG("social_no_gift_point_header", returnText, null, null);
			}
			//inform user about login requirement
			else
			{
				UIPopupController.Instance.ShowOKPopupMSG("social_no_gift_point_header", "social_cannot_send_gift", null, null);
				return;
			}
		}
    }
		
	private void OnFriendDetailsClick(PlayerData data)
	{
		// Stored before PushState so the FRIEND_DETAILS branch of the setter can hand it to the
		// info panel.
		m_playerData = data;
		PushState(ScreenState.FRIEND_DETAILS);
	}
	
	private void OnBack()
    {
        PopState();
    }
	
	public override void UpdateRedIconNum()
	{
		Dbg.Log("UpdateRedIconNum");
		PlayerData playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
		bool isLogin = SingletonComponent<SocialManager>.Instance.IsSNSLogin();
		if (m_gachaGift != null && playerData.m_userData != null)
		{
			Dbg.Log("Showing number of gift: " + playerData.m_userData.giftGacha);
			// Hidden with no gifts or when logged out. It is shown with the count only while the
			// home panel is enabled, and is otherwise left unchanged.
			if(playerData.m_userData.giftGacha <= 0 || !isLogin)
			{
				m_gachaGift.cachedTransform.parent.gameObject.SetActiveRecursively(false);
			}
			//update red icon for the button if the current panel is home panel
			else if (menuPanels[(int)ScreenState.HOME] != null && menuPanels[(int)ScreenState.HOME].enabled)
			{
				m_gachaGift.cachedTransform.parent.gameObject.SetActiveRecursively(true);
				m_gachaGift.text = playerData.m_userData.giftGacha.ToString();
			}
		}
		else
		{
			Dbg.LogWarn("m_gachaGift or playerData.m_userData is null, unable to update gift red icon number");
			if(m_gachaGift != null && m_gachaGift.transform.parent != null)
			{
				m_gachaGift.transform.parent.gameObject.SetActiveRecursively(false);
			}	
		}
		
		//Hide red icon number of gift button when there is no gift.
		if (m_gachaGift != null && playerData.m_userData != null && playerData.m_userData.giftGacha <= 0)
		{
			m_gachaGift.cachedTransform.parent.gameObject.SetActiveRecursively(false);
		}
		
		
		//update the FB connect button's number
		if (m_notificationOnFbBtn != null)
		{
			Dbg.LogWarn("Showing FB notification button.");
			// The Facebook button's badge shows the gift count in the logged-out case, where the
			// gift badge is hidden.
			if (isLogin == false && playerData.m_userData.giftGacha > 0)
			{
				m_notificationOnFbBtn.cachedTransform.parent.gameObject.SetActiveRecursively(true);
				m_notificationOnFbBtn.text = playerData.m_userData.giftGacha.ToString();		
			}
			else
			{
				m_notificationOnFbBtn.cachedTransform.parent.gameObject.SetActiveRecursively(false);
			}
		}
		
		//update red icon number for received pending friend requests
		UpdatePendingFriendRequestNum();

		// Update social button on main menu
		if (null != MainMenu.Instance
		    && null != MainMenu.Instance.m_gachaGiftCounter)
			MainMenu.Instance.UpdateFreeTicketsCounter(MainMenu.Instance.m_gachaGiftCounter,
			                                           playerData.m_userData.giftGacha);
	}
	
	public void UpdatePendingFriendRequestNum()
	{
		Dbg.Log("UpdatePendingFriendRequestNum");
		if (SingletonComponent<SocialManager>.Instance != null
		    && SingletonComponent<PlayerDataManager>.Instance != null)
		{
			PlayerData playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
			int tempPendingNum = 0;
			// Uses the larger of the stored count and the pending list size. A stored 3 with 1
			// listed shows 3, and a stored 0 with 2 listed shows 2.
			if(playerData.m_PendingFriendRequest > SingletonComponent<SocialManager>.Instance.GetPendingFriendsList().Count)
			{
				tempPendingNum = playerData.m_PendingFriendRequest;
			}
			else
			{
				tempPendingNum = SingletonComponent<SocialManager>.Instance.GetPendingFriendsList().Count;
			}
			Dbg.Log("tempPendingNum: " + tempPendingNum);

			// Zero hides the badge whichever panel is showing. A positive count is written only
			// while the home panel is enabled.
			if (tempPendingNum <= 0)
			{
				m_pendingFriendRequestCounter.cachedTransform.parent.gameObject.SetActiveRecursively(false);
			}
			else if (menuPanels[(int)ScreenState.HOME] != null && menuPanels[(int)ScreenState.HOME].enabled)
			{
				//update red icon for the button if the current panel is home panel
				m_pendingFriendRequestCounter.cachedTransform.parent.gameObject.SetActiveRecursively(true);
				m_pendingFriendRequestCounter.text = tempPendingNum.ToString();
			}
		}
		else
		{
			Dbg.LogWarn("SocialManager.Instance is null, unable to update the number of friend request pending");
		}		
	}
}
