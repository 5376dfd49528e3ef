/*
 * Lists every announcement held by AnnouncementManager in a grid of AnnouncementCell rows, with a
 * message count and an empty-state label. While the panel is enabled the popup "UI" layer is
 * disabled and an overlay fades in; disabling clears the grid, recounts new announcements and
 * restores both. Cells call back into UpdateNewFlags and UpdateMsgNumText after a view or delete.
 */
using UnityEngine;
using Models;

public class AnnouncementPanel : NBUIMenuPanel 
{
	[SerializeField]
	private UILabel						m_numOfMsg;
	[SerializeField]
	private UILabel						m_noMsg;
	[SerializeField]
	private UISprite					m_overlay;
	public AnnouncementGrid 			grid;
	
	public UIDraggablePanel				scrollView;
	
	void OnEnable()
	{
		UIPopupController.SetEnableLayer( "UI", false );
		
		if( null != m_overlay )
		{
			m_overlay.gameObject.active = true;
			m_overlay.SendMessage( "FadeIn", null, SendMessageOptions.DontRequireReceiver );
		}
		else
		{
			Dbg.LogWarn( "[Warn] Unable to find \"Overlay\", please add the link to this prefab." , Dbg.NBLogType.COMMON_WARNING );
		}
	}
	
	void OnDisable()
	{
		if( null != grid )
		{
			grid.Clear();
		}
		
		// Recounting here keeps the home panel's new-announcement number in step with what was
		// viewed or deleted while the panel was open.
		AnnouncementManager.Instance.GetNewAnnouncements();
		
		if( null != m_overlay )
		{
			m_overlay.SendMessage( "FadeOut", null, SendMessageOptions.DontRequireReceiver );
		}
		else
		{
			Dbg.LogWarn( "[Warn] Unable to find \"Overlay\", please add the link to this prefab." , Dbg.NBLogType.COMMON_WARNING );
		}
		
		// Restores the layer disabled in OnEnable; the two calls must stay paired.
		UIPopupController.SetEnableLayer( "UI", true );
	}
	
	void ShowAnnouncenments()
	{
		// we don't copy the data, so don't try to change it, you will disatisfy other functions.
		AnnounceAndFriendNotifyData cloneData = AnnouncementManager.Instance.Data;
		
		if( null != grid && cloneData != null )
		{			
			foreach( AnnouncementData ann in cloneData.Annoucements.Values )
			{
				// Data is added before its cell is created, and ShowAnnouncementInfo reads that
				// cell's data, so the three calls keep this order.
				grid.AddData( ann );
				AnnouncementCell cell = grid.AddCell();

				cell.ShowAnnouncementInfo();
			}
		}
		
		UpdateMsgNumText();
	}
	
	public void UpdateCells()
	{
		if( null != grid )
		{
			foreach( AnnouncementCell cell in grid.cells )
			{
				cell.ShowAnnouncementInfo();
			}
		}
	}
	
	public void UpdateMsgNumText()
	{
		// Nothing happens unless the count label is linked; then a null manager Data shows the
		// empty-state label and leaves the count text as it was.
		if( null != m_numOfMsg )
		{
			if( AnnouncementManager.Instance.Data == null )
			{
				m_noMsg.gameObject.SetActiveRecursively( true );
				return;
			}
				
			// With three announcements this reads "3 " followed by the localized suffix.
			m_numOfMsg.text = AnnouncementManager.Instance.Data.Annoucements.Count + " " + SingletonComponent<NBLocalization>.Instance.Get("announcement_msg_num");
			if( AnnouncementManager.Instance.Data.Annoucements.Count > 0 )
			{
				m_noMsg.gameObject.SetActiveRecursively( false );
			}
			else
			{
				m_noMsg.gameObject.SetActiveRecursively( true );
			}
		}
	}
	
	public void UpdateNewFlags()
	{
		if( null == grid )
			return;
		
		foreach( AnnouncementCell cell in grid.cells )
		{
			cell.UpdateNewTag();
		}
	}
	
	// on/off the panel will call this function automatically
	public override void PostShowPanel()
	{
		ShowAnnouncenments();
		
		if( null != scrollView )
		{
			scrollView.ResetPosition();
		}
	}
	
	public void OnCloseButtonClick()
	{
		// The home panel refresh needs both the main menu and a current screen; the panel is
		// hidden either way.
		if( null != MainMenu.Instance && null != MainMenu.Instance.currScreen )
		{
			// to make sure updating the announcement num in the home panel.
			Dbg.Log( "[Info] Try to update announcement num in the home panel" , Dbg.NBLogType.COMMON_LOG );
			MainMenu.Instance.Refresh();
		}		
		SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_cancel", 0.5f);
		show = false;
	}
}
