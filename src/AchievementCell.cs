/*
 * Renders one achievement row: localized title and description, a progress bar, up to two reward
 * slots, and a claim button whose look and click target depend on whether the item is achieved and
 * claimed. Start fills the row through ShowAchievementInfo, which runs SetupClaimBtnStatus and
 * SetupProgressStatus. DefineClaimBtn then may repurpose the button for unachieved items that have
 * an entry in the manager's action map. The owning panel runs the two Setup methods again when an
 * item changes. A claim click snapshots player data and asks AchievementManager to claim; on
 * success the button is greyed and the cell is handed to m_ClaimBtnClickCb.
 */
using UnityEngine;
using System;

public class AchievementCell : NBUIGridCell<AchievementManager.AchievementItem>
{
	[SerializeField] InventoryCell[] m_invCells;
	[SerializeField] UISprite m_igcIcon;
	[SerializeField] UISprite m_pgcIcon;
	[SerializeField] UISprite m_xpIcon;
	[SerializeField] UILabel[] m_rewardItemAmountTexts;
	[SerializeField] UISprite m_medalIcon;
	[SerializeField] UILabel m_medalNum;
	[SerializeField] UISlider m_progressBar;
	[SerializeField] UILabel m_progressText;
	[SerializeField] UILabel m_achiName;
	[SerializeField] UILabel m_achiDesc;
	/// <summary>
	/// Title color for achieved items; unachieved titles get a fixed light grey instead.
	/// </summary>
	[SerializeField] Color m_enableToClaimTextColor = new Color(1, 241 / 255f, 147 / 255f, 1);
	
	private AchievementClaimBtn m_ClaimBtn;
	
	public delegate void AchievementClaimBtnClickCb(AchievementCell p_cell);
	/// <summary>
	/// Called with this cell after a successful claim. If it is still null when an achieved,
	/// unclaimed button is set up, SetupClaimBtnStatus fills it with the main menu achievement
	/// panel's handler.
	/// </summary>
	public AchievementClaimBtnClickCb m_ClaimBtnClickCb;
	
	public void OnEnable()
	{
	}
	
	public void OnDisable()
	{
		
	}

	protected override void Awake()
	{
		base.Awake();
		// The cell's own UIPanel is destroyed at once, after the base setup, so its widgets fall
		// under a panel higher up the hierarchy.
		DestroyImmediate(GetComponent<UIPanel>());
		
		// The button is found by the child name "ClaimBtn". m_ClaimBtn stays null if that child
		// has no AchievementClaimBtn, and SetupClaimBtnStatus then does nothing.
		GameObject tempClaimBtn = this.transform.FindChild("ClaimBtn").gameObject;
		if(null != tempClaimBtn)
		{
			m_ClaimBtn = tempClaimBtn.GetComponent<AchievementClaimBtn>();
		}
	}

	// Use this for initialization
	protected override void Start()
	{
		base.Start();
		// The order matters. ShowAchievementInfo greys the button of every unachieved item, and
		// DefineClaimBtn then re-enables it for those with a mapped action.
		ShowAchievementInfo();
		DefineClaimBtn();
	}
	
	public void Update()
	{
	}
	
	public void OnClaimButtonClick()
	{
		// save old player data
		SingletonComponent<AchievementManager>.Instance.m_OldPlayerData = SingletonComponent<PlayerDataManager>.Instance.GetCopyOfPlayerData();
		// The snapshot is taken before the claim, so the pre-claim values stay on the manager.
		// ComputeFinalValues runs only when a copy was returned.
		if(null != SingletonComponent<AchievementManager>.Instance.m_OldPlayerData)
		{
			SingletonComponent<AchievementManager>.Instance.m_OldPlayerData.ComputeFinalValues();
		}
		
		// OnClaimSuccess runs only when the manager calls back through this delegate.
		SingletonComponent<AchievementManager>.Instance.ClaimAchievement(data, OnClaimSuccess);
		SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_ok", 0.5f);
		Dbg.Log("[Info] OnClaimButtonClick", Dbg.NBLogType.COMMON_LOG);
	}
	
	private void OnClaimSuccess()
	{
		// Greys the button and relabels it as claimed before notifying the listener; the panel's
		// listener removes this cell and adds the item again.
		m_ClaimBtn.SetEnable(false);
		m_ClaimBtn.SetBtnText(SingletonComponent<NBLocalization>.Instance.Get("achievement_claimed"));
		if(null != m_ClaimBtnClickCb)
		{
			m_ClaimBtnClickCb(this);
		}
	}
	
	private void OnFbLikeUsClick()
	{
		// Records the like in saved game data, then opens the page through Application.OpenURL.
		SingletonComponent<SaveData>.Instance.GameData.FbLikedUs = true;
		Application.OpenURL("https://social.example/pages/official-page");
	}
	
	private void OnRateUsClick()
	{
		SingletonComponent<SaveData>.Instance.GameData.AppStoreRateUs = true;
		Application.OpenURL(GLOBAL.APP_STORE_LINK);
	}
	
	private void DefineClaimBtn()
	{
		// Applies only to unachieved items whose id has an action-map entry. The button is
		// enabled, its UIButtonMessage is pointed at the mapped function name, and its label
		// becomes the localized mapped text. The description turns white, as it does for achieved
		// items.
		if (SingletonComponent<AchievementManager>.Instance != null && !data.Achieved && 
			SingletonComponent<AchievementManager>.Instance.m_ActionMap.ContainsKey(data.id))
		{
			m_ClaimBtn.SetEnable(true);
			m_ClaimBtn.SetBtnMessageFunc(SingletonComponent<AchievementManager>.Instance.m_ActionMap[data.id].m_Action);
			m_ClaimBtn.SetBtnText(SingletonComponent<NBLocalization>.Instance.Get(SingletonComponent<AchievementManager>.Instance.m_ActionMap[data.id].m_Text));
			m_achiDesc.color = Color.white;
		}
	}
	
	public void SetupClaimBtnStatus()
	{
		// There are three visual states. Achieved and claimed: greyed, labeled claimed, background
		// hidden. Achieved and unclaimed: enabled and routed to OnClaimButtonClick. Unachieved:
		// greyed, with a locked shield and dimmed text.
		if(m_ClaimBtn != null)
		{
			if(data.Achieved)
			{
				if(data.Claimed)
				{
					m_ClaimBtn.SetBtnText(SingletonComponent<NBLocalization>.Instance.Get("achievement_claimed"));
					m_ClaimBtn.SetEnable(false);
					m_ClaimBtn.SetBtnBackgroundTexEnable(false);
				}
				else
				{
					m_ClaimBtn.SetEnable(true);
					m_ClaimBtn.SetBtnText(SingletonComponent<NBLocalization>.Instance.Get("achievement_claim"));
					m_ClaimBtn.SetFunctionToClaimBtn();
					// A callback that is already set, such as the one the panel assigns while
					// building the grid, is kept.
					if(null == m_ClaimBtnClickCb)
					{
						m_ClaimBtnClickCb = MainMenu.Instance.m_AchievementPanel.ClaimBtnClickedCb;
					}
				}
				m_achiName.color = m_enableToClaimTextColor;
				m_achiDesc.color = Color.white;
				m_medalIcon.spriteName = "icon/icon_shield";
			}
			else
			{
				m_ClaimBtn.SetEnable(false);
				m_ClaimBtn.SetBtnText(SingletonComponent<NBLocalization>.Instance.Get("achievement_claim"));
				m_achiName.color = new Color(0.75f, 0.75f, 0.75f, 1f);
				m_achiDesc.color = Color.grey;
				m_medalIcon.spriteName = "icon/icon_shield_locked";
			}
		}
	}
	
	/// <summary>
	/// The two special ids may zero data.progress first, so the bar below shows the reset value.
	/// </summary>
	public void SetupProgressStatus()
	{
		// This is a hacking method to work around the tricky "achievement_event_2" event in the config file
		if("achievement_event_2" == data.id)
		{
			HandleWeekendEventDisplayLogic();
		}
		
		// Hacking logic for "achievement_event_3" display logic
		if("achievement_event_3" == data.id)
		{
			HandleWeekdayWeeklyMonthlyInOneWeekDisplayLogic();
		}
		
		// Guards the division. With progress 3 and target 4 the text is "3/4" and the bar 0.75;
		// the float casts keep 3/4 from becoming integer 0. A target of 0 or less logs a warning
		// and shows an empty, zeroed bar.
		if(data.targetProgress > 0)
		{
			m_progressText.text = data.progress.ToString() + "/" + data.targetProgress.ToString();
			m_progressBar.sliderValue = (float)data.progress / (float)data.targetProgress;
		}
		else
		{
			Dbg.LogWarn("[Warn] The target progress is zero", Dbg.NBLogType.COMMON_WARNING);
			m_progressBar.sliderValue = 0.0f;
			m_progressText.text = string.Empty;
		}
	}
	
	public void ShowAchievementInfo()
	{
		// Every reward icon is hidden and every amount text cleared first, so only the slots
		// filled below show.
		m_igcIcon.gameObject.SetActiveRecursively(false);
		m_pgcIcon.gameObject.SetActiveRecursively(false);
		m_xpIcon.gameObject.SetActiveRecursively(false);
		foreach(UILabel label in m_rewardItemAmountTexts) { label.text = string.Empty; }
		
		SetupClaimBtnStatus();
		
		m_achiName.text = SingletonComponent<NBLocalization>.Instance.Get(data.title);
		m_achiDesc.text = SingletonComponent<NBLocalization>.Instance.Get(data.description);
		// When the laid-out description is taller than 1.8 in relative size, the label is scaled
		// down to 20 and the text is assigned again.
		if(m_achiDesc.relativeSize.y > 1.8f)
		{
			m_achiDesc.transform.localScale = new Vector3(20, 20, 1);
			m_achiDesc.text = SingletonComponent<NBLocalization>.Instance.Get(data.description);
		}
		
		// This is a hacking method to work around the tricky "achievement_event_2" event in the config file
		SetupProgressStatus();
		

		int nCounter = 0;
		
		// Only cells already parented to this row are hidden. Entries parented elsewhere act as
		// templates and are cloned below.
		foreach(InventoryCell invCell in m_invCells)
		{
			if(invCell.transform.parent == this.transform)
			{
				invCell.gameObject.SetActiveRecursively(false);
			}
		}

		// Rewards fill at most two slots, in this order: item ids, premium currency, in-game
		// currency, then XP. Empty ids use no slot, and the method returns as soon as two slots
		// are filled. Example: one item plus premium 50 and igc 100 puts the item in slot 0 and
		// "50" in slot 1, and the igc is not shown.
		foreach(string rewardItemId in data.rewards.rewardItemIds)
		{
			if(!string.IsNullOrEmpty(rewardItemId))
			{
				ItemDetails item = SingletonComponent<InventoryManager>.Instance.CreateItem(rewardItemId);
				InventoryCell tempInvCell = m_invCells[nCounter];

				if(tempInvCell.transform.parent != this.transform)
				{
					// The clone replaces the template in m_invCells, so later calls reuse this
					// row's own copy instead of cloning again.
					GameObject tempInvCellGameObj = (GameObject)(GameObject.Instantiate(m_invCells[nCounter].gameObject));
					tempInvCellGameObj.transform.parent = this.transform;
					tempInvCellGameObj.transform.localRotation = Quaternion.identity;
					tempInvCellGameObj.transform.localScale = Vector3.one;
					
					tempInvCell = tempInvCellGameObj.GetComponent<InventoryCell>();
					m_invCells[nCounter] = tempInvCell;
				}
				
				tempInvCell.data = item;
				tempInvCell.gameObject.SetActiveRecursively(true);
				m_rewardItemAmountTexts[nCounter].gameObject.SetActiveRecursively(true);
				// Item rewards always show an amount of 1.
				m_rewardItemAmountTexts[nCounter].text = "1";
				tempInvCell.transform.localPosition = DefineIconPosition(nCounter);
				
				nCounter++;
			}
			if(nCounter >= 2) { return; }
		}
		
		// if pgc != 0, display pgc
		if(data.rewards.rewardPrem > 0)
		{
			m_pgcIcon.gameObject.SetActiveRecursively(true);
			m_rewardItemAmountTexts[nCounter].gameObject.SetActiveRecursively(true);
			if(data.rewards.rewardPrem > 0)
			{
				m_rewardItemAmountTexts[nCounter].text = data.rewards.rewardPrem.ToString();
			}
			else
			{
				m_rewardItemAmountTexts[nCounter].text = string.Empty;
			}
			// The amount label moves to x = -85 and keeps its y and z.
			m_rewardItemAmountTexts[nCounter].transform.localPosition = new Vector3(-85, m_rewardItemAmountTexts[nCounter].transform.localPosition.y, m_rewardItemAmountTexts[nCounter].transform.localPosition.z);
			m_pgcIcon.transform.localPosition = DefineIconPosition(nCounter);
			nCounter++;
			if(nCounter >= 2) { return; }
		}
		
		// if igc != 0, display igc
		if(data.rewards.rewardIgc > 0)
		{
			m_igcIcon.gameObject.SetActiveRecursively(true);
			m_rewardItemAmountTexts[nCounter].gameObject.SetActiveRecursively(true);
			if(data.rewards.rewardIgc > 0)
			{
				m_rewardItemAmountTexts[nCounter].text = data.rewards.rewardIgc.ToString();
			}
			else
			{
				m_rewardItemAmountTexts[nCounter].text = string.Empty;
			}
			m_rewardItemAmountTexts[nCounter].transform.localPosition = new Vector3(-85, m_rewardItemAmountTexts[nCounter].transform.localPosition.y, m_rewardItemAmountTexts[nCounter].transform.localPosition.z);
			m_igcIcon.transform.localPosition = DefineIconPosition(nCounter);
			nCounter++;
			if(nCounter >= 2) { return; }
		}
		
		// if xp != 0, display xp
		if(data.rewards.rewardXP > 0)
		{
			m_xpIcon.gameObject.SetActiveRecursively(true);
			m_rewardItemAmountTexts[nCounter].gameObject.SetActiveRecursively(true);
			if(data.rewards.rewardXP > 0)
			{
				m_rewardItemAmountTexts[nCounter].text = data.rewards.rewardXP.ToString();
			}
			else
			{
				m_rewardItemAmountTexts[nCounter].text = string.Empty;
			}
			m_xpIcon.transform.localPosition = DefineIconPosition(nCounter);
			nCounter++;
			if(nCounter >= 2) {	return;	}
		}
	}

	// Define the position for reward icon
	private Vector3 DefineIconPosition(int p_index)
	{
		// Slot 0 sits at x = -105 and any other index at x = -5, both at y = -30 and z = -1.
		if(p_index == 0)
		{
			return new Vector3(-105, -30, -1);
		}
		else
		{
			return new Vector3(-5, -30, -1);
		}
	}
	
	// This method is to handle the display logic for "Achievement_event_2"
	private void HandleWeekendEventDisplayLogic()
	{
		// Monday to Thursday always resets. Friday to Sunday resets when a stored Friday, Saturday
		// or Sunday stamp is set and is older than 518400, 432000 or 345600 (6, 5 or 4 × 86400,
		// days if the stamps are in seconds). Example: on a Saturday with LatestWeekFriday 604800
		// back, 604800 > 518400, so progress resets. Achieved items are left as they are.
		if(!data.Achieved)
		{
			bool bResetCounter = false;
			long tempCurrLocalTime = TimeUtil.GetUnixEpochTime();
			DayOfWeek tempCurrWeekday = TimeUtil.GetDayOfTheWeek(tempCurrLocalTime);
			
			// Monday to Thursday
			if(tempCurrWeekday == DayOfWeek.Monday || tempCurrWeekday == DayOfWeek.Tuesday ||
			  tempCurrWeekday == DayOfWeek.Wednesday || tempCurrWeekday == DayOfWeek.Thursday)
			{
				bResetCounter = true;
			}
			else if(tempCurrWeekday == DayOfWeek.Friday || tempCurrWeekday == DayOfWeek.Saturday
			        || tempCurrWeekday == DayOfWeek.Sunday)
			{
				if(SingletonComponent<SaveData>.Instance.GameData.LatestWeekFriday > 0 &&
			   	(tempCurrLocalTime - SingletonComponent<SaveData>.Instance.GameData.LatestWeekFriday) > 518400)
				{
					bResetCounter = true;
				}
				
				if(SingletonComponent<SaveData>.Instance.GameData.LatestWeekSaturday > 0 &&
				   	(tempCurrLocalTime - SingletonComponent<SaveData>.Instance.GameData.LatestWeekSaturday) > 432000)
				{
					bResetCounter = true;
				}
		
				if(SingletonComponent<SaveData>.Instance.GameData.LatestWeekSunday > 0 &&
				   	(tempCurrLocalTime - SingletonComponent<SaveData>.Instance.GameData.LatestWeekSunday) > 345600)
				{
						bResetCounter = true;
				}
			}
			
			if(bResetCounter)
			{
				// The manager clears stored progress only when there is progress to clear; the
				// displayed progress is zeroed either way.
				if(SingletonComponent<AchievementManager>.Instance != null && data.progress > 0)
				{
					SingletonComponent<AchievementManager>.Instance.ClearWeekendEventProgress();
				}
				data.progress = 0;
			}
		}
	}
	
	// This method is to handle the display logic for "Achievement_event_3"
	private void HandleWeekdayWeeklyMonthlyInOneWeekDisplayLogic()
	{
		// Progress shows as 0 when any of the weekday, weekly or monthly stamps is set and more
		// than 604800 (7 × 86400) old. Only data.progress changes; nothing is cleared in the
		// manager.
		if(!data.Achieved)
		{
			
			long tempCurrLocalTime = TimeUtil.GetUnixEpochTime();
			
			if(SingletonComponent<SaveData>.Instance.GameData.LatestWeekdayEvent > 0 &&
					(tempCurrLocalTime - SingletonComponent<SaveData>.Instance.GameData.LatestWeekdayEvent) > 604800)
			{
				data.progress = 0;
			}
			
			
			if(SingletonComponent<SaveData>.Instance.GameData.LatestWeeklyEvent > 0 &&
					   (tempCurrLocalTime - SingletonComponent<SaveData>.Instance.GameData.LatestWeeklyEvent) > 604800)
			{
				data.progress = 0;
			}
			
			
			if(SingletonComponent<SaveData>.Instance.GameData.LatestMonthlyEvent > 0 &&
					   (tempCurrLocalTime - SingletonComponent<SaveData>.Instance.GameData.LatestMonthlyEvent) > 604800)
			{
				data.progress = 0;
			}
		}
	}
}
