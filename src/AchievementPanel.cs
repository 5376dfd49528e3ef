/*
 * Full-screen achievement list. Enabling subscribes to "achievement_update", turns off the "UI"
 * popup layer, fades the overlay in, spawns a mascot and starts a coroutine that fills the grid.
 * Disabling unsubscribes, and Reset undoes each of those steps. Updates from the manager refresh
 * the matching cells and the completed count. A cell's claim callback removes that cell and adds
 * the manager's current item again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AchievementPanel : NBUIMenuPanel
{
	public AchievementGrid grid;
	public UIDraggablePanel scrollView;
	
	[SerializeField] GameObject mascotGameObj;
	private GameObject mascotGameObjRef;
	[SerializeField] NBUILocalize subtitleText;
	[SerializeField] UISprite gameCenterIcon;
	[SerializeField] NBUILocalize completedText;
	[SerializeField] UILabel completedNum;
	/// <summary>
	/// Local position of the most recently added cell, overwritten by every add.
	/// </summary>
	private Vector3 lastCellPosition = Vector3.zero;
	
	[SerializeField] UISprite m_overlay;
	
	void Start () {
	}
	
	void OnEnable()
	{
		// Subscribed on each enable and removed in OnDisable, so a disabled panel gets no updates.
		Messenger<AchievementManager.AchievementItem>.AddListener("achievement_update", OnAchievementUpdated);
		Init();
	}
	
	void OnDisable()
	{
		Messenger<AchievementManager.AchievementItem>.RemoveListener("achievement_update", OnAchievementUpdated);
		Reset();
	}
	
	private void OnAchievementUpdated(AchievementManager.AchievementItem p_item)
	{
		RefreshBtnAndProgressInfo(p_item);
		AchievementManager tempMgr = SingletonComponent<AchievementManager>.Instance;
		if(null != tempMgr)
		{
			SetSubtitleInfo(tempMgr.NumOfCompleted(), tempMgr.TotalNumAchievements());
		}
	}
	
	private void Init()
	{
		UIPopupController.SetEnableLayer("UI", false);
		if(m_overlay != null)
		{
			m_overlay.gameObject.active = true;
			m_overlay.SendMessage("FadeIn", null, SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			Dbg.LogWarn("[Warn] Unable to find \"Overlay\", please add the link to this prefab.", Dbg.NBLogType.COMMON_WARNING);
		}
		
		StartCoroutine(ShowAchievements());
		ShowMascotSubtitle();
		
	}
	
	/// <summary>
	/// Mirrors Init: destroys the mascot, clears the grid, fades the overlay out and re-enables the
	/// "UI" layer.
	/// </summary>
	public override void Reset()
	{
		// destroy mascot game object
		if(null != mascotGameObjRef)
		{
			DestroyImmediate(mascotGameObjRef);
			mascotGameObjRef = null;
		}
		
		// Clear the grid
		if(grid != null)
		{
			grid.Clear();
		}
		if(m_overlay != null)
		{
			m_overlay.SendMessage("FadeOut", null, SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			Dbg.LogWarn("[Warn] Unable to find \"Overlay\", please add the link to this prefab.", Dbg.NBLogType.COMMON_WARNING);
		}
		UIPopupController.SetEnableLayer("UI", true);
	}
	
	private IEnumerator ShowAchievements()
	{
		Dictionary<string, AchievementManager.AchievementItem> tempAchiItems = SingletonComponent<AchievementManager>.Instance.GetAchievements();
		int nCount = 0;

		bool bResetPosition = true;
		// nCount++ compares the old value, so the first four counted cells go in without yielding.
		// The fifth resets the scroll view once and yields, and every later cell yields a frame.
		// Example: with 10 cells, cells 1 to 5 appear in the first frame, then one per frame.
		// Pinned system cells are not counted.
		int numCellsToCreateFirst = 4;
		
		bool achieveSys1Added = false;
		bool achieveSys2Added = false;
		
		List<AchievementManager.AchievementItem> sortedList = CustomizedSortAchievement(tempAchiItems);
		
		// Find the "achievement_system_1" "achievement_system_2" and "achievement_system_3", only put them on the front if the reward is not claimed.
		foreach(AchievementManager.AchievementItem tempAchi in sortedList)
		{
			// system_1 and system_2 are pinned at the top only while unachieved and unclaimed;
			// otherwise they fall into the groups below.
			if(tempAchi.id == "achievement_system_1" && !achieveSys1Added)
			{
				if(!tempAchi.Achieved && !tempAchi.Claimed)
				{
					grid.AddData(tempAchi);
					AchievementCell tempAddedCell = grid.AddCell();
					lastCellPosition = tempAddedCell.transform.localPosition;
					achieveSys1Added = true;
				}
			}
			else if(tempAchi.id == "achievement_system_2" && !achieveSys2Added)
			{
				if(!tempAchi.Achieved && !tempAchi.Claimed)
				{
					grid.AddData(tempAchi);
					AchievementCell tempAddedCell = grid.AddCell();
					lastCellPosition = tempAddedCell.transform.localPosition;
					achieveSys2Added = true;
				}
			}
		}
		
		// Generate those "AchievedButNotClaimed" cells
		foreach(AchievementManager.AchievementItem tempAchi in sortedList)
		{
			// Only achieved, unclaimed cells get ClaimBtnClickedCb here.
			if(tempAchi.Achieved && !tempAchi.Claimed)
			{
				grid.AddData(tempAchi);
				AchievementCell tempAddedCell = grid.AddCell();
				lastCellPosition = tempAddedCell.transform.localPosition;
				tempAddedCell.m_ClaimBtnClickCb = ClaimBtnClickedCb;
				if(nCount++ >= numCellsToCreateFirst)
				{
					if(bResetPosition)	{scrollView.ResetPosition(); bResetPosition = false;}
					yield return null;
					// Stops building if the panel was disabled during the yielded frame.
					if(!enabled)	yield break;
				}
			}
		}
		
		// Then generate "UnachievedButNotClaimed" achievement cells
		foreach(AchievementManager.AchievementItem tempAchi in sortedList)
		{
			if(!tempAchi.Achieved && !tempAchi.Claimed)
			{
				// Skips the system items already pinned above so each appears once.
				if(tempAchi.id == "achievement_system_1" && achieveSys1Added)	{continue;}
				if(tempAchi.id == "achievement_system_2" && achieveSys2Added)	{continue;}
				grid.AddData(tempAchi);
				AchievementCell tempNotAchievedCell = grid.AddCell();
				lastCellPosition = tempNotAchievedCell.transform.localPosition;
				
				if (nCount++ >= numCellsToCreateFirst)
				{
					if (bResetPosition)	{scrollView.ResetPosition(); bResetPosition = false;}
					yield return null;
					if (!enabled) yield break;
				}
			}
		}
		
		// Then generate "ClaimedButNotUnlocked" achievement cells
		foreach(AchievementManager.AchievementItem tempAchi in sortedList)
		{
			// Items marked claimed but not achieved match none of the groups and get no cell.
			if(tempAchi.Achieved && tempAchi.Claimed)
			{
				grid.AddData(tempAchi);
				AchievementCell tempClaimedCell = grid.AddCell();
				lastCellPosition = tempClaimedCell.transform.localPosition;
				if(nCount++ >= numCellsToCreateFirst)
				{
					if(bResetPosition)	{scrollView.ResetPosition(); bResetPosition = false;}
					yield return null;
					if(!enabled)	break;
				}
			}
		}
	}
	
	/// <summary>
	/// Customized completed: Achieved and not claimed 
	/// </summary>
	/// <returns>The sorted achievement list.</returns>
	/// <param name="p_achiItems">P_achi items.</param>
	private List<AchievementManager.AchievementItem> CustomizedSortAchievement(Dictionary<string, AchievementManager.AchievementItem> p_achiItems)
	{
		// The order is system_1, system_2, then keys containing "achievement_city", then the rest.
		// Within each group the dictionary's enumeration order is kept. Keys containing either
		// system id or the city text are left out of the last group.
		List<AchievementManager.AchievementItem> sortedList = new List<AchievementManager.AchievementItem>();
		
		// For "achievement_system_1" and "achievement_system_2", put them on the first and then determinae whether to add it into the list
		if(p_achiItems.ContainsKey("achievement_system_1")) { sortedList.Add(p_achiItems["achievement_system_1"]); }
		if(p_achiItems.ContainsKey("achievement_system_2")) { sortedList.Add(p_achiItems["achievement_system_2"]); }
		
		// Put the city item on the front
		foreach(string tempStr in p_achiItems.Keys)
		{
			if(tempStr.Contains("achievement_city"))
			{
				sortedList.Add(p_achiItems[tempStr]);
			}
		}
		
		// Put others behind
		foreach(string tempStr in p_achiItems.Keys)
		{
			if(tempStr.Contains("achievement_city") || tempStr.Contains("achievement_system_1") || tempStr.Contains("achievement_system_2"))
			{
				continue;
			}
			else
			{
				sortedList.Add(p_achiItems[tempStr]);
			}
		}

		return sortedList;
	}
	
	private void ShowMascotSubtitle()
	{
		// The instance is kept so Reset can destroy it; a missing "Mascot" child only logs a
		// warning.
		mascotGameObjRef = Instantiate(mascotGameObj, Vector3.zero, Quaternion.identity) as GameObject;
		Transform tempMascotTrans = mascotGameObjRef.transform.FindChild("Mascot");
		if(null == tempMascotTrans)
		{
			Dbg.LogWarn("Cannot find \"Mascot\" tranform under game object: " + mascotGameObjRef.name, Dbg.NBLogType.COMMON_WARNING);
			return;
		}
	}
	
	public void SetSubtitleInfo(int p_completed, int p_total)
	{
		if(null != completedNum && null != completedText)
		{
			completedText.Key = "achievement_subtitle_completed";
			// Example: 7 completed of 20 shows "7/20".
			completedNum.text = p_completed.ToString() + "/" + p_total.ToString();
		}
		
		if(null != subtitleText && null != gameCenterIcon)
		{
			subtitleText.Key = "achievement_subtitle_not_ios";
			// The subtitle and the icon are hidden after the key is set.
			subtitleText.enabled = false;
			gameCenterIcon.enabled = false;
		}
	}
	
	public void RefreshBtnAndProgressInfo(AchievementManager.AchievementItem p_item)
	{
		foreach(var cell in grid.cells)
		{
			// Only matching cells get the new data, and only their button and progress are
			// rebuilt; name, description and rewards are not redrawn.
			if(cell.data.id == p_item.id)
			{
				cell.data = p_item;
				cell.SetupClaimBtnStatus();
				cell.SetupProgressStatus();
			}
		}
	}
	
	// The following functions are called within prefab GUI, don't delete it
	public void OnBackBtnClick()
	{
		if(null != MainMenu.Instance && null != MainMenu.Instance.currScreen)
		{
			Dbg.Log("[Info] Try to update achievement num in the option menu main panel", Dbg.NBLogType.COMMON_LOG);
			// The red-dot count is refreshed before the panel deactivates, and deactivation then
			// runs OnDisable and Reset.
			MainMenu.Instance.currScreen.UpdateRedIconNum();
		}
		SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_cancel", 0.5f);
		gameObject.SetActiveRecursively(false);
	}
	
	public void ClaimBtnClickedCb(AchievementCell p_cell)
	{
		// The cell and its data are removed, the manager's current item for that id is added again
		// through the same AddData and AddCell path, and then the scroll view is reset.
		grid.RemoveData(p_cell.data);
		grid.Remove(p_cell);	
		
		// Get achievement item
		Dictionary<string, AchievementManager.AchievementItem> tempAchiItems = SingletonComponent<AchievementManager>.Instance.GetAchievements();
		if(tempAchiItems.ContainsKey(p_cell.data.id))
		{
			AchievementManager.AchievementItem tempAchievedCell = tempAchiItems[p_cell.data.id];
			grid.AddData(tempAchievedCell);
			grid.AddCell();
		}

		scrollView.ResetPosition();
	}
}
