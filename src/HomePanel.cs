/*
 * Drives the main-menu home screen: it shows the player's character and pet in the 3D menu scene,
 * keeps achievement, announcement and promo badges current, loads the current dungeon event's
 * image onto the event button, and sends button taps to other menu pages. OnEnable adds the
 * message listeners, takes the current player template, spawns a hidden pet and asks StageManager
 * to build the character. SetupCharacter then shows and places both models, and it runs again on
 * "player_generated". OnDisable removes the same listeners, hides the models and sends the active
 * pet choice to the server, so each OnEnable must be matched by OnDisable.
 */
using UnityEngine;
using System;
using Models;

public class HomePanel : NBUIMenuPanel
{

	public UIButton m_announcementButton;
	public UIButton m_achievementButton;
	public UIButton m_promoCodeButton;
	public UIButton m_switchPetButton;

	[SerializeField]
	private UILabel	m_labelAchievements;

	[SerializeField]
	private UILabel m_labelAnnouncements;

	[SerializeField]
	private UILabel m_labelRank;

	[SerializeField]
	private UILabel m_labelName;

	[SerializeField]
	private UILabel m_labelScore;

	[SerializeField]
	private UILabel m_labelEventTimeLeft;

	[SerializeField]
	private UISprite m_spriteHunt;

	[SerializeField]
	private UISprite m_spriteEvent;

	[SerializeField]
	private UITexture m_textureEvent;

	[SerializeField]
	private UISprite m_arrowSprite;

	[SerializeField]
	private SimplifiedLeaderboard m_simplifiedLeaderboard;

	/// <summary>
	/// Taken from StageManager in OnEnable and SetupCharacter, so OnDisable can hide whichever
	/// model is current.
	/// </summary>
	private GameObject m_character = null;
	/// <summary>
	/// Replaced whenever the player cycles pets, and null when the player has no pet; ShowPet and
	/// SetCharacterPosition act on whichever instance is current.
	/// </summary>
	private GameObject m_pet = null;

	public UIButton m_huntButton;
	public UIButton m_upgradeButton;
	public EventBtnEx m_eventButton;

	/// <summary>
	/// Cached in Awake and toggled to stop the event button from firing again while an event
	/// request is pending.
	/// </summary>
	private UIButtonMessage m_eventBtnMsg;

	[SerializeField]
	private GameObject m_leftAnchor;

	[SerializeField]
	private GameObject m_rightAnchor;

	private void OnAchievementUpdated(AchievementManager.AchievementItem p_item)
	{
		RefreshAchievementButtonState();
	}

	/// <summary>
	/// Shared tap handler for the achievement, announcement and promo buttons, matched by sender
	/// object; the tap sound plays even when the sender matches none of them.
	/// </summary>
	private void OnButtonClick(GameObject p_sender)
	{
		// Taps are ignored while the panel's own animation is playing, as in every click handler
		// here.
		if (animation && animation.isPlaying) return;

		if (null != m_achievementButton && p_sender == m_achievementButton.gameObject)
		{
			// Skips a second request while one is already running.
			if(!SingletonComponent<AchievementManager>.Instance.m_IsGettingAchievementInfo) {
				SingletonComponent<AchievementManager>.Instance.GetAchievementsFromServer( true );
			}
		}
		else if(null != m_announcementButton && p_sender == m_announcementButton.gameObject)
		{
			MainMenu.Instance.ShowAnnouncementPanel();
		}
		else if(null != m_promoCodeButton && p_sender == m_promoCodeButton.gameObject)
		{
			MainMenu.Instance.ShowPromoCodePopup();
		}

		SingletonComponent<SoundManager>.Instance.PlayPlaylist ("list_ui_secondary_ui_tap", 0.5f);
	}

	/// <summary>
	/// Also used as the "mainmenu_hide_panel" listener, which is why it takes an unused panel
	/// argument; closing any panel refreshes the announcement count.
	/// </summary>
	void UpadateAnnouncementCounter (NBUIMenuPanel p_panel = null)
	{
		if (null != m_announcementButton && null != SingletonComponent<PlayerDataManager>.Instance)
		{
			PlayerData data = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData ();
			SetBadgeCount (m_announcementButton, data.m_AnnouncementCount);
		}
	}

	void OnPromoCodePopupClosed ()
	{
		SetBadgeCount (m_promoCodeButton, 0);
	}

	/// <summary>
	/// Mirrors OnEnable's listener registrations exactly, so a panel that is enabled again does not
	/// receive each message twice.
	/// </summary>
	void OnDisable ()
	{
		Messenger<AchievementManager.AchievementItem>.RemoveListener ("achievement_update", OnAchievementUpdated);
		Messenger.RemoveListener ("promocode_update_badge", OnPromoCodePopupClosed);
		Messenger<NBUIMenuPanel>.RemoveListener ("mainmenu_hide_panel", UpadateAnnouncementCounter);

		Messenger.RemoveListener("player_generated", SetupCharacter);
		ShowCharacter (false);
		ShowPet(false);
		// The active pet chosen with OnPetButtonClick is sent to the server only here, when the
		// panel is disabled.
		SavePetOnServer();

	}

	void OnEnable ()
	{
		// Registered before the template is built below, so a "player_generated" message sent
		// during the build also reaches SetupCharacter.
		Messenger.AddListener("player_generated", SetupCharacter);

		Messenger<AchievementManager.AchievementItem>.AddListener ("achievement_update", OnAchievementUpdated);

		Messenger.AddListener("promocode_update_badge", OnPromoCodePopupClosed);
		Messenger<NBUIMenuPanel>.AddListener ("mainmenu_hide_panel", UpadateAnnouncementCounter);
		UpdateBadges ();

		m_character = SingletonComponent<StageManager>.Instance.PlayerTemplate;

		if (MenuBackground3D.Instance != null)
		{
			MenuBackground3D.Instance.ShowDefaultBackGround(false);
		}

		Transform tLeftTime = base.transform.FindInHierarchy("TimeLeft");
		//if event exp time is already passed
		if(tLeftTime)
			tLeftTime.gameObject.SetActiveRecursively(false);

		if(m_leftAnchor != null)
		{
			UIAnchor uiAnchor = m_leftAnchor.GetComponent<UIAnchor>();
			if(uiAnchor != null)
			{
				uiAnchor.uiCamera = MainMenu.Instance.GetMainMenuCamera();
			}
		}

		if(m_rightAnchor != null)
		{
			UIAnchor uiAnchor = m_rightAnchor.GetComponent<UIAnchor>();
			if(uiAnchor != null)
			{
				uiAnchor.uiCamera = MainMenu.Instance.GetMainMenuCamera();
			}
		}

		CharacterSetting3D characterSetting = FindObjectOfType (typeof(CharacterSetting3D)) as CharacterSetting3D;
		if (null != characterSetting)
			characterSetting.AttachCamera("MainMenuCameraRoot");

		// pet
		var playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
		if (playerData.HasPet)
		{
			m_pet = SingletonComponent<PetManager>.Instance.CreateMainMenuPet( playerData );
			// The pet stays hidden until SetupCharacter shows it together with the character.
			ShowPet(false);
		}

		SingletonComponent<StageManager>.Instance.CreatePlayerMainMenuTemplate(SetupCharacter);

		if (SingletonComponent<AchievementManager>.Instance != null)
		{
			// Badge number is completed minus claimed achievements; for example 5 completed and 3
			// claimed shows 2.
			SetNotificationAchievements(SingletonComponent<AchievementManager>.Instance.NumOfCompleted()
			                            - SingletonComponent<AchievementManager>.Instance.NumOfClaimed());
		}
		else
		{
			Dbg.LogWarn("AchievementManager.Instance is null, unable to update the display of the number of Achievements", Dbg.NBLogType.COMMON_WARNING);
		}

		if (m_simplifiedLeaderboard != null)
		{
			m_simplifiedLeaderboard.SetInfo();
		}
		else
		{
			Dbg.LogWarn("The m_simplifiedLeaderboard is null, please assign it", Dbg.NBLogType.COMMON_WARNING);
		}

		var dungeonEvent = SingletonComponent<DungeonManager>.Instance.FindDungeonEvent(SingletonComponent<DungeonManager>.Instance.MainEventID);
		if(dungeonEvent != null)
		{
			// The file name is everything after the last '/', and an index of 0 or less (no slash,
			// or a slash only at the start) is rejected; the image is cached under "event" and
			// checked against the event's MD5.
			if(!dungeonEvent.imageUrl.Trim().EndsWith("\\"))
			{
				int fileNameIndex = dungeonEvent.imageUrl.LastIndexOf('/');
				if(fileNameIndex > 0)
				{
					string fileName = dungeonEvent.imageUrl.Substring(fileNameIndex+1);
					NBCacheManager.Instance.GetFile(dungeonEvent.imageUrl, "event", fileName, dungeonEvent.imageMD5, DownloadEventTextureCallback, null, null, 14);
				}
				else
				{
					Dbg.LogError("filename not found in " + dungeonEvent.imageUrl, Dbg.NBLogType.COMMON_ERROR);
				}
			}
			else
			{
				Dbg.LogError("url ends with no filename: " + dungeonEvent.imageUrl, Dbg.NBLogType.COMMON_ERROR);
			}
		}

		// The event button stays locked until the Inventory tutorial step is completed.
		if (SingletonComponent<TutorialManager>.Instance != null &&
			! SingletonComponent<TutorialManager>.Instance.IsCompleted(Tutorial.State.Inventory))
		{
			m_eventButton.Lock = true;
		}
		else
		{
			m_eventButton.Lock = false;
		}

		//Enable event button here because if the event is unlocked after disabled, the click event can't be handled correctly.
		if (m_eventBtnMsg != null)
			m_eventBtnMsg.enabled = true;

		// Pet switching is hidden when there is at most one unlocked pet.
		if (null != m_switchPetButton && playerData.details.unlockedPets.Count <= 1)
			m_switchPetButton.gameObject.SetActiveRecursively(false);

		if (SingletonComponent<DailyManager>.Instance.NeedToShowDialyBonusAfterTutorial)
		{
			// The flag is cleared before the popup is shown, so the daily bonus appears only once.
			SingletonComponent<DailyManager>.Instance.NeedToShowDialyBonusAfterTutorial = false;
			UIPopupController.Instance.ShowDailyBonus();
		}

		MainMenu.Instance.ShowPromotionPopup();
	}

	void UpdateBadges ()
	{
		UpadateAnnouncementCounter ();
		UpdatePromoCodesButtonBadge ();
	}

	void UpdatePromoCodesButtonBadge ()
	{
		if (null != m_promoCodeButton)
			m_promoCodeButton.gameObject.SetActiveRecursively (false); // badges have no use in this... yet
	}

	/// <summary>
	/// Only the first UIBadge under the button is used, including inactive ones. With a count of 3
	/// the badge shows 3 and is activated; with 0 it is deactivated, or the whole button is hidden
	/// when p_hideButtonWhenZeroCount is true.
	/// </summary>
	void SetBadgeCount (UIButton p_button, int p_count, bool p_hideButtonWhenZeroCount = false)
	{
		if (null != p_button)
		{
			UIBadge[] badges = p_button.GetComponentsInChildren<UIBadge>(true);
			UIBadge badge = badges.Length > 0 ? badges[0] : null;
			if (null != badge)
			{
				Component comp = badge;
				if (p_hideButtonWhenZeroCount)
				{
					comp = p_button;
				}

				if(p_count > 0)
				{
					badge.SetNumber(p_count);
					comp.gameObject.SetActiveRecursively(true);
				}
				else
				{
					comp.gameObject.SetActiveRecursively(false);
				}
			}
		}
	}


	void Awake ()
	{
		m_eventBtnMsg = m_eventButton.GetComponent<UIButtonMessage>();
	}

	/// <summary>
	/// Shows the count on the label and activates or hides the label's parent object as a badge;
	/// zero or a negative number hides it.
	/// </summary>
	public void SetNotificationAchievements(int p_number = 0)
	{
		if(m_labelAchievements == null)
			return;

		if(p_number > 0)
		{
			m_labelAchievements.text = p_number.ToString();
			if( m_labelAchievements.gameObject.transform.parent )
				( m_labelAchievements.gameObject.transform.parent as Transform ).gameObject.SetActiveRecursively(true);
		}
		else
		{
			if( m_labelAchievements.gameObject.transform.parent )
				( m_labelAchievements.gameObject.transform.parent as Transform ).gameObject.SetActiveRecursively(false);
		}
	}

	void SetCharacterPosition()
	{
		CharacterSetting3D characterSetting = FindObjectOfType (typeof(CharacterSetting3D)) as CharacterSetting3D;
		if (null != characterSetting)
		{
			characterSetting.AttachObject(m_character, "MainMenuPlayerRoot");
			characterSetting.AttachObject(m_pet, "MainMenuPetRoot");
			characterSetting.AttachCamera("MainMenuCameraRoot");
		}
	}

	void ShowPet( bool p_show )
	{
		if (null != m_pet )
		{
			m_pet.SetActiveRecursively( p_show );
		}
	}

	/// <summary>
	/// Restarts the idle animation at once and sets it to loop each time the character is shown or
	/// hidden.
	/// </summary>
	void ShowCharacter (bool p_show)
	{
		if (m_character == null)
			return;

		m_character.SetActiveRecursively( p_show );
		m_character.animation.CrossFade( CharacterInfoPanel.s_idleAnimation, 0 );
		m_character.animation[ CharacterInfoPanel.s_idleAnimation ].wrapMode = WrapMode.Loop;
	}

	/// <summary>
	/// Runs as the build callback from OnEnable and on "player_generated"; it does nothing until
	/// StageManager has a template.
	/// </summary>
	void SetupCharacter ()
	{
		if (SingletonComponent<StageManager>.Instance.PlayerTemplate == null)
			return;

		m_character = SingletonComponent<StageManager>.Instance.PlayerTemplate;
		ShowCharacter (true);
		ShowPet( true );
		SetCharacterPosition();

		//Hide LoadingPopup here
		UIPopupController.Instance.HideLoadingPopup(true);

		// Leaderboard results are never shown while the tutorial is unfinished.
		if(SingletonComponent<TutorialManager>.Instance != null &&
		   !SingletonComponent<TutorialManager>.Instance.IsCompleted(Tutorial.State.All))
		{
			SingletonComponent<LeaderboardManager>.Instance.m_NeedToShowResult = false;
		}

		if(SingletonComponent<LeaderboardManager>.Instance.m_NeedToShowResult)
		{
			//check the timestamp for "result" collection
			long timeStampLocal = SingletonComponent<SaveData>.Instance.GameData.LoadPreviousLbdTimeStamp();
			Dbg.LogEx("Previous leaderboard, Local time stamp : {0}, time stamp from server: {1}", Dbg.NBLogType.COMMON_LOG, new string[] {timeStampLocal.ToString(), SingletonComponent<LeaderboardManager>.Instance.LastResultTimeStamp.ToString()});

			// The popup appears only when the server's result is newer than the saved one. For
			// example, local 100 and server 200 shows the popup and saves 200, so the next check
			// finds them equal and shows nothing.
			if(timeStampLocal < SingletonComponent<LeaderboardManager>.Instance.LastResultTimeStamp)
			{
				//Show LeaderBoard Result popup and reset the rank to 0
				UIPopupController.Instance.ShowLbResultPopup();
				SingletonComponent<LeaderboardManager>.Instance.SetLastRankInLocal(0);
			}
				SingletonComponent<SaveData>.Instance.GameData.SavePreviousLbdTimeStamp(SingletonComponent<LeaderboardManager>.Instance.LastResultTimeStamp);
				SingletonComponent<LeaderboardManager>.Instance.m_NeedToShowResult = false;
		}
	}

	void OnEventButtonClick()
	{
		if (animation && animation.isPlaying) return;

		SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_ok", 0.5f);

		if(UIPopupController.Instance != null)
		{
			//Disable the Event Button, After retrieving infomation from server, the button should be enabled when the user go to the event page
			if (m_eventBtnMsg != null)
			{
				Dbg.Log("Disable the event button to prevent user click twice.", Dbg.NBLogType.COMMON_LOG);
				// Turned back on in OnUpdateEventsFailed or in the next OnEnable.
				m_eventBtnMsg.enabled = false;
			}
			UIPopupController.Instance.ShowLoadingPopup(string.Empty, string.Empty, true);

			SingletonComponent<DungeonManager>.Instance.UpdateEvents(OnUpdateEventsSuccess, OnUpdateEventsFailed);
		}
		else
		{
			Dbg.LogWarn("UIPopupController is null!, Should shut down the game", Dbg.NBLogType.COMMON_WARNING);
		}
	}

	void OnUpdateEventsSuccess(Services.ServiceHandle p_handle)
	{
		MainMenu.Instance.ShowEventPage();
	}

	void OnUpdateEventsFailed(Services.ServiceHandle p_handle)
	{
		//////////////  error popup /////
		if (m_eventBtnMsg != null)
		{
			m_eventBtnMsg.enabled = true;
		}
		UIPopupController.Instance.HideLoadingPopup(true);
		UIPopupController.Instance.ShowServerGenericError();
	}

	void OnHuntButtonClick()
	{
		if (animation && animation.isPlaying) return;

		SingletonComponent<SoundManager>.Instance.PlayPlaylist ("list_ui_popup_ok", 0.5f);
		MainMenu.Instance.ShowHuntPage();
	}

	void OnUpgradeButtonClick()
	{
		if (animation && animation.isPlaying) return;
		SingletonComponent<SoundManager>.Instance.PlayPlaylist ("list_ui_secondary_ui_tap", 0.5f);
		Messenger.Invoke("homepanel_upgrade");
		MainMenu.Instance.ShowUpgradePage();
	}

	/// <summary>
	/// Cycles the active pet in the enumeration order of unlockedPets, wrapping around at the end.
	/// With keys A, B, C: active A becomes B, and active C becomes A. If the active pet is not
	/// among the keys, next stays empty and nothing changes.
	/// </summary>
	void OnPetButtonClick()
	{
		if( (animation && animation.isPlaying) || null == SingletonComponent<PlayerDataManager>.Instance)
			return;

		SingletonComponent<SoundManager>.Instance.PlayPlaylist ("list_ui_secondary_ui_tap", 0.5f);

		var playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();

		if(playerData.details == null || playerData.details.unlockedPets == null)
			return;

		var unlocked = playerData.details.unlockedPets;

		if( unlocked.Count <= 1)
			return;

		var d = unlocked.GetEnumerator();

		string first = string.Empty;
		string next = string.Empty;

		string currentActive = playerData.details.activePet;

		while( d.MoveNext())
		{
			if( d.Current.Key != null )
			{
				if( string.IsNullOrEmpty(first) )
					first = d.Current.Key;
			}

			if( d.Current.Key == currentActive )
			{
				next = first;

				if(d.MoveNext())
					next = d.Current.Key;

				break;
			}
		}

		if( !string.IsNullOrEmpty(next) )
		{
			playerData.details.activePet = next;

			if( null != SingletonComponent<PetManager>.Instance )
			{
				// A new main-menu pet is created for the new choice and then moved to the pet
				// root.
				m_pet = SingletonComponent<PetManager>.Instance.CreateMainMenuPet( playerData );
				SetCharacterPosition();
			}
		}
	}

	void SavePetOnServer()
	{
		var playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();

		if(playerData.details == null || playerData.details.activePet == string.Empty)
			return;

		Services s = SingletonComponent<Services>.Instance;
		if(null == s)
			return;

		s.SwitchActivePet(s.ValladorId, SingletonComponent<Services>.Instance.DeviceId, playerData.details.activePet);
	}

	void OnLeaderboardButtonClick()
	{
		if (animation && animation.isPlaying) return;

		SingletonComponent<SoundManager>.Instance.PlayPlaylist ("list_ui_secondary_ui_tap", 0.5f);
		MainMenu.Instance.ShowLeaderboard();
	}

	/// <summary>
	/// Download callback for the event image: the bytes are decoded into a texture, and any failure
	/// only logs an error and leaves the button's current texture in place.
	/// </summary>
	public void DownloadEventTextureCallback (bool p_bSuccessful, string p_szStatusMsg, byte[] p_byData, System.Object p_arg1, System.Object p_arg2)
	{
		if(!p_bSuccessful || p_byData == null)
		{
			Dbg.LogError("Unable to get event image", Dbg.NBLogType.COMMON_ERROR);
			return;
		}

		// The 4x4 size is only a starting value, because LoadImage resizes the texture to the
		// decoded image.
		Texture2D tex = new Texture2D (4, 4, TextureFormat.RGBA32, false, true);
		if (null == tex)
		{
			Dbg.LogError("unable to allocate memory for texture", Dbg.NBLogType.COMMON_ERROR);
			return;
		}
		
		if (!tex.LoadImage( p_byData ))
		{
			Dbg.LogError("unable to load texture from byte[]", Dbg.NBLogType.COMMON_ERROR);
			return;
		}
		
		SetEventButtonTexture( tex );
	}

	/// <summary>
	/// Builds a new material around the texture so the event image is drawn with an unlit
	/// transparent shader.
	/// </summary>
	void SetEventButtonTexture (Texture p_tex)
	{
		if (m_textureEvent == null)
			return;

		Shader shader = Shader.Find( "Unlit/Transparent Colored" );
		if (shader == null)
			return;

		Material material = new Material( shader );
		if (material == null)
			return;

		material.mainTexture = p_tex;
		m_textureEvent.material = material;
	}

	/// <summary>
	/// Called on every "achievement_update" message to update both the button's shine and the
	/// pending-claim badge.
	/// </summary>
	public void RefreshAchievementButtonState()
	{
		if(m_achievementButton != null)
		{
			AchievementBtn btn = m_achievementButton.GetComponent<AchievementBtn>();
			if( null != btn )
				btn.CheckShining();
		}
		SetNotificationAchievements(SingletonComponent<AchievementManager>.Instance.NumOfCompleted()
		                            - SingletonComponent<AchievementManager>.Instance.NumOfClaimed());
	}

}
