/*
 * Shows one announcement as a row in the announcement grid and handles its view and delete
 * buttons. ShowAnnouncementInfo fills the labels and icon from the bound data and sets, by type,
 * which handler method the view button's UIButtonMessage calls by name. The view handlers open a
 * popup, then View marks the item viewed and refreshes the panel's new tags and the manager's
 * count of new announcements. Delete asks for confirmation first; ConfirmDelete then removes the
 * announcement from the manager, the local dictionary, the player's unviewed count and the grid.
 */
using UnityEngine;
using System.Collections.Generic;
using Models;

public class AnnouncementCell : NBUIGridCell<AnnouncementData>
{
	[SerializeField]
	private UILabel		m_date;

	[SerializeField]
	private UILabel		m_title;

	[SerializeField]
	private UILabel		m_description;

	[SerializeField]
	private UISprite	m_typeIcon;

	[SerializeField]
	private UISprite	m_new;
	
	[SerializeField]
	private NBUILocalize		m_viewOrClaimBtnText;
	
	[SerializeField]
	private UIButtonMessage		m_viewOrClaimBtnMsg;
	
	[SerializeField]
	private UIButtonMessage		m_deleteBtnMsg;

	/// <summary>
	/// Removes any UIPanel on the cell at once, so NGUI draws its widgets through the panel above
	/// it; base Awake is not called.
	/// </summary>
	protected override void Awake()
	{
		UIPanel panel = GetComponent<UIPanel>();
		if( null != panel )
		{
			DestroyImmediate( panel );
		}
	}
	
	public void UpdateNewTag()
	{
		if( null != m_new )
		{
			// The new tag shows only while the announcement is unviewed; a missing sprite
			// reference is skipped.
			m_new.enabled = !data.IsViewed;
		}
	}
	
	public void ShowAnnouncementInfo()
	{
		m_date.text = data.StartDate;
		m_title.text = data.AnnounceMessage.Title;
		
		// The type id minus one indexes the manager's icon array, so an id with integer value 1
		// picks m_CellIcons[0].
		m_typeIcon.spriteName = AnnouncementManager.Instance.m_CellIcons[(int)data.AnnTypeId - 1];
		m_typeIcon.MakePixelPerfect();
		
		//process the body content of the announcement to change the display size.
		m_description.text = PreProcessMsgBody( data.AnnounceMessage.Body, 20 );
		
		UpdateNewTag();
		
		// The view button's target method is chosen here by name as a string, so renaming a
		// handler below silently breaks its button.
		switch( data.AnnTypeId )
		{
			case AnnoucementTypeId.EVENT:
			{
				m_viewOrClaimBtnText.Key = "announcement_view";
				m_viewOrClaimBtnMsg.functionName = "OnViewForEventClick";
				break;
			}
			case AnnoucementTypeId.CLAIM:
			{
				// we don't support Claim temporary.
				m_viewOrClaimBtnText.Key = "announcement_view";
				m_viewOrClaimBtnMsg.functionName = "OnViewForTextAndItemClick";
				break;
			}
			case AnnoucementTypeId.TEXT:
			{
				m_viewOrClaimBtnText.Key = "announcement_view";
				m_viewOrClaimBtnMsg.functionName = "OnViewForTextAndItemClick";
				break;
			}
			// SOCIAL and TREASURE leave the button label and handler untouched, so they keep
			// whatever they held before this call.
			case AnnoucementTypeId.SOCIAL:
			{
				// reserved for social type.
				break;
			}
			case AnnoucementTypeId.TREASURE:
			{
				break;
			}
			default:
			{
				// disable the ceil.
				m_date.enabled = false;
				m_title.enabled = false;
				m_description.enabled = false;
				m_typeIcon.enabled = false;
				break;
			}
		}
	}
	
	public void OnViewForEventClick()
	{
		SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_ok", 0.5f);
		UIPopupController.Instance.ShowAnnouncementItemPopup( m_data );
		View();
	}
	
	public void OnViewForTextAndItemClick()
	{
		SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_ok", 0.5f);
		UIPopupController.Instance.ShowAnnouncementItemPopup( m_data );
		View();
	}
	
	/// <summary>
	/// Same as the handlers above but opens the plain announcement popup instead of the item popup.
	/// </summary>
	public void OnViewForTextClick()
	{
		SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_ok", 0.5f);
		UIPopupController.Instance.ShowAnnouncementPopup( m_data );
		View();
	}
	
	void View()
	{
		// IsViewed must be set before UpdateNewFlags runs, because each cell's UpdateNewTag reads
		// it to hide the tag.
		m_data.IsViewed = true;
		
		if( null != MainMenu.Instance.m_AnnouncementPanel )
		{
			MainMenu.Instance.m_AnnouncementPanel.UpdateNewFlags();
		}
		
		// To update the number in red circle at Home Panel.
		if( null != AnnouncementManager.Instance )
		{
			AnnouncementManager.Instance.GetNewAnnouncements();
		}
	}
	
	string PreProcessMsgBody( string p_str, int p_cutNum )
	{
		// A 25-character body becomes its first 20 characters plus "..."; a body of exactly 20 is
		// returned unchanged.
		if( p_str.Length > p_cutNum )
			return p_str.Substring( 0, p_cutNum ) + "...";
		else
			return p_str;
	}

	
	public void OnDeleteButtonClick( GameObject p_go )
	{
		SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_secondary_ui_tap", 0.5f);

		// With no manager only a warning is logged and no confirmation popup appears;
		// ConfirmDelete is passed as the popup's callback.
		if( null != AnnouncementManager.Instance )
		{
			if( null != UIPopupController.Instance )
			{
				UIPopupController.Instance.ShowGenericPopupMSG( "delete_msg_confirm", "common_ok", "common_cancel", ConfirmDelete, null );
			}
		}
		else
		{
			Dbg.LogWarn( "AnnouncementManager.Instance is null when try to send DeleteAnnouncementMessage()" , Dbg.NBLogType.COMMON_WARNING );
		}
	}
	
	public void ConfirmDelete()
	{			
		Dbg.Log( "[Info] Try to delete announcement message id: " + data.DbId , Dbg.NBLogType.COMMON_LOG );
		
		AnnouncementManager.Instance.DeleteAnnouncementMessage( data.DbId );
		
		// NOTE: Because we delete the msg at the local side and also at the sever side, so that player don't need to re-get the deleted msg 
		// 		easily unless she needs to log in the game again. So for the first implementation, we finally delete it at the local.
		if( AnnouncementManager.Instance.Data.Annoucements.ContainsKey( data.DbId ) )
		{
			AnnouncementManager.Instance.Data.Annoucements.Remove( data.DbId );
		}
		
		if( null != MainMenu.Instance.m_AnnouncementPanel )
		{
			MainMenu.Instance.m_AnnouncementPanel.UpdateMsgNumText();
		}
		
		if( null != transform.parent )
		{
			AnnouncementGrid grid = transform.parent.GetComponent<AnnouncementGrid>();
			if( null != grid )
			{
				PlayerData playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
				if( playerData != null )
				{
					// Only an unviewed announcement is subtracted, since viewing one already
					// refreshes the count through GetNewAnnouncements in View.
					if( !data.IsViewed )
					{
						playerData.m_AnnouncementCount--;
					}
					Dbg.LogEx( "Decrease the announcement number in the red circle to : {0}", Dbg.NBLogType.COMMON_LOG, playerData.m_AnnouncementCount.ToString() );
				}
	
				// The data is removed before the cell; if the parent has no AnnouncementGrid the
				// cell stays on screen even though its data is gone.
				grid.RemoveData( data );
				grid.Remove( this );
			}
		}
	}
}
