/*
 * Shows one announcement in a popup and wires its buttons to the matching action. SetInfo stores
 * the data and starts an optional image download whose callback applies the texture later. It also
 * switches the layout between a text-only panel and a picture panel with an action button, and
 * picks the button label and handler from the announcement type. The handlers are reached through
 * UIButtonMessage, which calls them by the method name SetInfo stores, and they read m_data, so
 * SetInfo must run before any button is pressed.
 */
using UnityEngine;

public class AnnouncementItemPopup : MonoBehaviour
{
	[SerializeField]
	private UILabel m_title;
	
	[SerializeField]
	private UITexture m_itemIcon;
	
	/// <summary>
	/// Not serialized: it points at either _descTex or _descPic, chosen by SetNoGreenBtn on each
	/// SetInfo call.
	/// </summary>
	private UILabel m_descBody;
	
	[SerializeField]
	private NBUILocalize m_buttonText;
	
	[SerializeField]
	private UIButton m_huntOrClaimBtn;

	[SerializeField]
	private UIButtonMessage m_huntOrClaimBtnMsg;

	[SerializeField]
	private UIButtonMessage m_closeBtnMsg;
	
	[SerializeField]
	private UISprite m_huntOrClaimSprite;
	
	private Models.AnnouncementData m_data;

	public Transform _DescPanelTex;
	public UILabel _descTex;

	public Transform _DescPanelPic;
	public UILabel _descPic;

	public Transform _backGndTitle;

	/// <summary>
	/// Hides a control by pushing its local x to 100000 instead of deactivating it, and shows it by
	/// setting x back to 0, so any other x offset from the scene is replaced.
	/// </summary>
	void ShowCtrol(Transform t, bool show)
	{
		Vector3 p = t.localPosition;
		p.x = show? 0: 100000;
		t.localPosition = p;
	}
	/// <summary>
	/// Text-only announcements show the text panel and push the action button and picture panel
	/// away; every other type gets the reverse.
	/// </summary>
	void SetNoGreenBtn(bool NoGreenBtn)
	{
		// _DescPanelTex
		ShowCtrol(_DescPanelTex,		 NoGreenBtn);
		ShowCtrol(m_huntOrClaimBtn.transform, !NoGreenBtn );
		ShowCtrol(_DescPanelPic, 		!NoGreenBtn);

		// _descTex
		m_descBody = NoGreenBtn? _descTex: _descPic;

	}

	public void SetInfo(Models.AnnouncementData p_data)
	{
		m_data = p_data;
		// The download runs through AnnouncementManager and reports back later; the image appears
		// only if DownloadPromoTextureCallback succeeds, which may be after the rest of the popup
		// is filled.
		if (!string.IsNullOrEmpty(p_data.AnnounceMessage.ImgUrl) && null != SingletonComponent<AnnouncementManager>.Instance)
		{
		    SingletonComponent<AnnouncementManager>.Instance.DownloadTexture(p_data.AnnounceMessage.ImgUrl,
		                                                    p_data.AnnounceMessage.ImgMd5,
		                                                    DownloadPromoTextureCallback);
		}

		// Must come before m_descBody is written below, because that field is only assigned inside
		// SetNoGreenBtn.
		SetNoGreenBtn(p_data.AnnTypeId == Models.AnnoucementTypeId.TEXT);

		m_closeBtnMsg.target = gameObject;
		m_closeBtnMsg.functionName = "OnClose";

		// Only the target is set here; the function name comes from the type switch below.
		m_huntOrClaimBtnMsg.target = gameObject;

	    m_title.text = p_data.AnnounceMessage.Title;
		m_descBody.text = p_data.AnnounceMessage.Body;

		switch (p_data.AnnTypeId)
		{
            case Models.AnnoucementTypeId.GACHA:
                m_buttonText.Key = "announcement_gacha";
                m_huntOrClaimBtnMsg.functionName = "GoToGacha";
                break;
            case Models.AnnoucementTypeId.EVENT:
                m_buttonText.Key = "announcement_hunt";
                m_huntOrClaimBtnMsg.functionName = "GoToEvent";
                break;
            case Models.AnnoucementTypeId.CLAIM:// claim
            case Models.AnnoucementTypeId.TEXT:
			// A reward is claimable when the announcement carries at least one reward and the
			// manager reports it unclaimed; otherwise the button turns grey, is disabled and reads
			// as claimed. For TEXT the button is off screen, so this only sets its state.
			if (null != p_data.AnnouncementRewards && p_data.AnnouncementRewards.Count > 0 && 
                 	false == SingletonComponent<AnnouncementManager>.Instance.HasClaimed(p_data))
                {
                    if (null != m_huntOrClaimSprite)
                    {
    	            	m_huntOrClaimSprite.spriteName = "buttons/green_btn";
                    }
                    if (null != m_huntOrClaimBtn)
                    {
    	            	m_huntOrClaimBtn.isEnabled = true;
                    }
	                m_buttonText.Key = "achievement_claim";
                    m_huntOrClaimBtnMsg.functionName = "ClaimReward";
	            }
	            else
	            {
					m_buttonText.Key = "achievement_claimed";
                    if (null != m_huntOrClaimSprite)
                    {
    	            	m_huntOrClaimSprite.spriteName = "buttons/grey_btn";
                    }
                    if (null != m_huntOrClaimBtn)
                    {
    	            	m_huntOrClaimBtn.isEnabled = false;
                    }
	            }
                break;
            // SOCIAL and TREASURE only log an error, so the button keeps whatever label and
            // function name it had before.
            case Models.AnnoucementTypeId.SOCIAL:
                Dbg.LogError("Should no this type yet, type: "+p_data.AnnTypeId, Dbg.NBLogType.COMMON_ERROR);
                break;
             case Models.AnnoucementTypeId.TREASURE:
                Dbg.LogError("Should no this type yet, type: "+p_data.AnnTypeId, Dbg.NBLogType.COMMON_ERROR);
                break;
        }
	}
	
	private void GoToGacha()
	{
		UIPopupController.Instance.CloseCurrentPopup();
		SingletonComponent<DailyManager>.Instance.EnteredEventScreen = true;

        if (null != MainMenu.Instance.m_AnnouncementPanel)
        {
			MainMenu.Instance.m_AnnouncementPanel.OnCloseButtonClick();
        }
		MainMenu.Instance.StartLoadNextScreenWithFadeout(MainMenu.Menu.Treasure, null);
	}

	private void GoToEvent()
	{
        // The event id is stored on DailyManager before the popup closes and the event selection
        // panel opens.
        SingletonComponent<DailyManager>.Instance.UserJoinEventFromPromo = m_data.EventId;

		UIPopupController.Instance.CloseCurrentPopup();
		SingletonComponent<DailyManager>.Instance.EnteredEventScreen = true;
		
        if (null != MainMenu.Instance)
        {
            if (null != MainMenu.Instance.m_AnnouncementPanel)
            {
                MainMenu.Instance.m_AnnouncementPanel.OnCloseButtonClick();
            }
            MainMenu.Instance.GotoDungeonEventSelectionPanel();
        }
	}
	
	private void ClaimReward()
	{
		if (null != SingletonComponent<AnnouncementManager>.Instance)
		{
		    Dbg.LogEx("Try to claim the item of announcement, id: {0}", Dbg.NBLogType.COMMON_LOG, m_data.DbId.ToString());
		    SingletonComponent<AnnouncementManager>.Instance.ClaimAnnouncementReward(m_data);
		}
	}

	private void OnClose()
	{
		UIPopupController.Instance.CloseCurrentPopup();
	}

	/// <summary>
	/// Download the promo texture. Icon place global banner.
	/// </summary>
	/// <param name="p_bSuccessful">If set to <c>true</c> p_b successful.</param>
	/// <param name="p_szStatusMsg">P_sz status message.</param>
	/// <param name="p_byData">P_by data.</param>
	/// <param name="p_arg1">P_arg1.</param>
	/// <param name="p_arg2">P_arg2.</param>
	private void DownloadPromoTextureCallback(bool p_bSuccessful, string p_szStatusMsg, byte[] p_byData, object p_arg1, object p_arg2)
	{
		// p_arg1 and p_arg2 are not used.
		if(!p_bSuccessful || p_byData == null)
		{
			Dbg.LogError("Unable to get image", Dbg.NBLogType.COMMON_ERROR);
			return;
		}
		
		// LoadImage below replaces this size with the decoded image's own dimensions; the final
		// true asks for a linear colour space texture.
		Texture2D newPromoTex = new Texture2D(GLOBAL.PROMOTION_UI_WIDTH, GLOBAL.PROMOTION_UI_HEIGHT, TextureFormat.ARGB32, false, true);
		
		if(null == newPromoTex)
		{
			Dbg.LogError("unable to allocate memory for texture", Dbg.NBLogType.COMMON_ERROR);
			return;
		}
		
		if(!newPromoTex.LoadImage(p_byData))
		{
			Dbg.LogError("unable to load texture from byte[]", Dbg.NBLogType.COMMON_ERROR);
			return;
		}
		
		// With no icon target the decoded texture is dropped; otherwise a new material on the
		// unlit transparent shader carries it to the UITexture.
		if(null != m_itemIcon)
		{
			Shader shader = Shader.Find("Unlit/Transparent Colored");
			if (null == shader)
			{
				return;
			}
			Material material = new Material(shader);
			if (null == material)
			{
				return;
			}
			material.mainTexture = newPromoTex;
			m_itemIcon.material = material;
		}
	}
}
