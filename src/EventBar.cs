/*
 * Shows the player's dragon battle points in a label and opens the points exchange panel from its
 * "+" button. OnEnable subscribes to "exchange_update_points" and runs Init, which enables the
 * battle points component, greys the button by tutorial state and refreshes the label. OnDisable
 * unsubscribes and disables the component again.
 */
using UnityEngine;

public class EventBar : MonoBehaviour {
	
	/// <summary>
	/// Component that handles display and update of battlePoints
	/// </summary>
	[SerializeField] BattlePointsDisplay m_battlePoints = null;

	/// <summary>
	/// Label to update dragon battlePoints quantity
	/// </summary>
	[SerializeField] UILabel m_dragonPointsLabel = null;
	
	/// <summary>
	/// "+" Button to buy BP
	/// </summary>
	[SerializeField] UIButton m_dragonPointsExchangeButton = null;

	void OnEnable()
	{
		// Added on each enable and removed in OnDisable, so subscriptions stay paired.
		Messenger<int>.AddListener("exchange_update_points", OnUpdateDragonPoints);
		
		Init();
	}

	void OnDisable()
	{
		Messenger<int>.RemoveListener("exchange_update_points", OnUpdateDragonPoints);
		
		Reset();
	}

	void OnUpdateDragonPoints(int p_points)
	{
		// The value sent with the message is ignored; the label rereads player data instead.
		RefreshDisplay();
	}

	void Reset()
	{
		if (null != m_battlePoints)
		{
			m_battlePoints.enabled = false;
		}
	}

	void Init()
	{
		if (null != m_battlePoints)
		{
			m_battlePoints.enabled = true;
		}

		// Get player data.
		PlayerData playerData = null != SingletonComponent<PlayerDataManager>.Instance ? SingletonComponent<PlayerDataManager>.Instance.GetPlayerData() : null;
		TutorialManager  tutorialManager = SingletonComponent<TutorialManager>.Instance;

		if (null != playerData && null != tutorialManager && null != m_dragonPointsExchangeButton)
		{
			// The button is grey whenever the tutorial manager is enabled. The call is skipped
			// when player data, the manager or the button is missing.
			m_dragonPointsExchangeButton.SetButtonGrey(tutorialManager.enabled);
		}
		
		RefreshDisplay();
	}
	
	void RefreshDisplay()
	{
		if (null == SingletonComponent<PlayerDataManager>.Instance)
			return;
		
		// Update dragon battlePoints display.
		PlayerData playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
		if (null != playerData && null != playerData.details && null != m_dragonPointsLabel)
		{
			// Appending string.Empty turns the number into its text form.
			m_dragonPointsLabel.text = playerData.details.currencies.dragonPoints + string.Empty;
		}
	}
	
	void OnButtonClick(GameObject p_sender)
	{
		// Reacts only to clicks from the exchange button; any other sender is ignored.
		if (null != m_dragonPointsExchangeButton && m_dragonPointsExchangeButton.gameObject == p_sender)
		{
			SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_secondary_ui_tap",0.5f);

			MainMenu mainMenu = MainMenu.Instance;

			if (null != mainMenu)
			{
				mainMenu.ShowDragonPointsExchangePanel();
			}
		}
	}
	
}
