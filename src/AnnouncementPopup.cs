/*
 * Fills a plain announcement popup with the title framed by markers, the body text and the start
 * date cut at its first space, then points the close button at OnClose.
 */
using UnityEngine;

public class AnnouncementPopup : MonoBehaviour
{
	[SerializeField]
	private UILabel m_title;
	
	[SerializeField]
	private UILabel m_descBody;
	
	[SerializeField]
	private UILabel m_date;
	
	[SerializeField]
	private UIButtonMessage m_closeBtnMsg;
	
	public void SetInfo(Models.AnnouncementData p_data)
	{
		m_title.text = "[*] " + p_data.AnnounceMessage.Title + " [*]";
		m_descBody.text = p_data.AnnounceMessage.Body;
		// "day time" shows as "day"; a date with no space is kept whole.
		int spaceIndex = p_data.StartDate.IndexOf(' ');
		m_date.text = spaceIndex >= 0 ? p_data.StartDate.Substring(0, spaceIndex) : p_data.StartDate;
		
		m_closeBtnMsg.target = gameObject;
		m_closeBtnMsg.functionName = "OnClose";
	}
	
	private void OnClose()
	{
		UIPopupController.Instance.CloseCurrentPopup();
	}
}
