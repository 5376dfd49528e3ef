/*
 * Shows one promotion as a grid cell whose banner, action button and item list depend on the
 * promotion's type string. Start wires the action button to one of four click handlers and hides
 * the item widgets for gacha or unknown types. LoadBackgroundTexture then fetches the banner
 * through the cache manager, and its callback applies the texture and calls SetupVisualByType.
 * That method enables the button and, for gacha, fills the inventory cells and the item info
 * panel. Item cell clicks move the selection and the shown item info, and the click handlers lead
 * to the shop, gacha, an event or a URL.
 */
using UnityEngine;
using System.Collections;

public class PromotionWindow : NBUIGridCell<PromotionData>
{
    public UITexture Background;
    public InventoryCell [] InvCells;
    public PromoItemInfo PromoItemInformation;
    public UISprite ItemSetIcon;
    public UILabel ItemSetTitle;
    public UILabel ItemSetDesc;
    public UIButtonMessage ActionBtn;
    public EventCountdownTimer m_countdownTimer;

    /// <summary>
    /// Helper component read from ActionBtn in Awake; it sets the button's icon, localized text,
    /// text offset and visibility.
    /// </summary>
    private PromotionActionBtn PromoActionBtn;
    private BoxCollider m_collider;

    protected override void Awake()
    {
        base.Awake();

        UIPanel panel = GetComponent<UIPanel>();

        PromoActionBtn = ActionBtn.GetComponent<PromotionActionBtn>();

        // DestroyImmediate removes the panel within this call rather than at the end of the frame,
        // so it is already gone when Start configures the widgets.
        if (panel != null) {
            DestroyImmediate(panel);
        }
        // Resized by ExtendCollider; if the object has no BoxCollider this stays null and
        // ExtendCollider does nothing.
        m_collider = GetComponent<BoxCollider>();
    }


    protected override void Start ()
    {
        base.Start();

        // Button setup runs only when both the message component and its helper exist; the
        // countdown below runs either way.
        if (ActionBtn != null && PromoActionBtn != null) {
            // The type is lowercased first, so "Shop" and "SHOP" reach the same case.
            switch (data.PromoType.ToLower()) {
                case "shop":
                    // functionName is the method name the button message sends; each name set here
                    // matches a public handler in this class.
                    ActionBtn.functionName = "OnGotoShopClick";
                    PromoActionBtn.SetButtonIconShop();
                    PromoActionBtn.SetBtnTextL10nKey("promotion_shop_sale");
                    PromoActionBtn.OffsetBtnText(false);
                    break;
                case "event":
                    ActionBtn.functionName = "OnJointEvent";
                    PromoActionBtn.EnableButtonIcon(false);
                    PromoActionBtn.SetBtnTextL10nKey("promotion_join_event");
                    PromoActionBtn.OffsetBtnText(false);
                    break;
                case "url":
                    ActionBtn.functionName = "OnUrlClick";
                    PromoActionBtn.EnableButtonIcon(false);
                    PromoActionBtn.SetBtnTextL10nKey("promotion_url");
                    PromoActionBtn.OffsetBtnText(false);
                    break;
                // Unknown types fall through to the gacha setup here, but SetupVisualByType's
                // default case does nothing for them, so their button is configured but not
                // enabled there.
                case "gacha":
                default:
                    ActionBtn.functionName = "OnGetItClick";
                    PromoActionBtn.SetButtonIconGacha();
                    PromoActionBtn.SetBtnTextL10nKey("promotion_get_it");
                    PromoActionBtn.OffsetBtnText(false);
                    // Item widgets start hidden; SetInventoyCells switches back on only the cells
                    // that receive an item once the banner has loaded.
                    foreach(InventoryCell invCell in InvCells) {
                        if(null != invCell) {
                            invCell.gameObject.SetActiveRecursively(false);
                        }
                    }

                    if(null != PromoItemInformation) {
                        PromoItemInformation.gameObject.SetActiveRecursively(false);
                    }

                    if(null != ItemSetIcon) {
                        ItemSetIcon.gameObject.SetActiveRecursively(false);
                    }

                    if(null != ItemSetTitle) {
                        ItemSetTitle.gameObject.SetActiveRecursively(false);
                    }

                    if(null != ItemSetDesc) {
                        ItemSetDesc.gameObject.SetActiveRecursively(false);
                    }

                    break;
            }
        }

        // Skipped when no timer is assigned or no data is set; the end time is passed through
        // unchanged.
        if(null != m_countdownTimer && null != m_data) {
            long endTime = m_data.endTime;
            m_countdownTimer.SetEndTime(endTime);
            m_countdownTimer.StartTimer();
        }
    }

    public void EnablePromoItemInfo(bool p_enable)
    {
        if(null != PromoItemInformation) {
            PromoItemInformation.gameObject.SetActiveRecursively(p_enable);
        }
    }

    /// <summary>
    /// Only width and height come from the caller; the depth is fixed at 1.
    /// </summary>
    public void ExtendCollider(float p_width, float p_height)
    {
        if(m_collider != null) {
            m_collider.size = new Vector3(p_width, p_height, 1.0f);
        }
    }

    public void HideInventoryCells()
    {
        // HideChildren runs before the cell itself is deactivated.
        foreach(InventoryCell invCell in InvCells) {
            if(null != invCell) {
                invCell.HideChildren();
                invCell.gameObject.SetActiveRecursively(false);
            }
        }
    }

    public void LoadBackgroundTexture()
    {
        // A URL ending in a backslash is rejected. Otherwise the filename is the text after the
        // last '/', e.g. "a/b/banner.png" gives "banner.png". That filename goes to the cache
        // manager with the URL, the "promo" group, ImgMd5 and the callback below.
        if(!data.ImgUrl.Trim().EndsWith("\\")) {
            int filenamePos = data.ImgUrl.LastIndexOf('/');
            // A slash at index 0, or no slash at all (LastIndexOf returns -1), is logged as a
            // missing filename and nothing is requested.
            if(filenamePos > 0) {
                string filename = data.ImgUrl.Substring(filenamePos + 1);
                NBCacheManager.Instance.GetFile(
                    data.ImgUrl,
                    "promo",
                    filename,
                    data.ImgMd5,
                    DownloadPromoTextureCallback
                );
            } else {
                Dbg.LogError("filename not found in " + data.ImgUrl, Dbg.NBLogType.COMMON_ERROR);
            }
		}
		else {
            Dbg.LogError("url ends with no filename: " + data.ImgUrl, Dbg.NBLogType.COMMON_ERROR);
		}
    }

    /// <summary>
    /// Any failure before the texture is loaded closes the current popup, so the promotion is not
    /// left showing without its banner.
    /// </summary>
    public void DownloadPromoTextureCallback(bool p_bSuccessful, string p_szStatusMsg, byte[] p_byData, object p_arg1, object p_arg2)
    {
        if(!p_bSuccessful || p_byData == null) {
            Dbg.LogError("Unable to get promotion banner image", Dbg.NBLogType.COMMON_ERROR);
            UIPopupController.Instance.CloseCurrentPopup();
            return;
        }

        // LoadImage replaces the size given here with the decoded image's own size; the last
        // argument creates the texture with linear colour data.
        Texture2D tex = new Texture2D(GLOBAL.PROMOTION_UI_WIDTH, GLOBAL.PROMOTION_UI_HEIGHT, TextureFormat.RGBA32, false, true);

        if(tex == null) {
            Dbg.LogError("unable to allocate memory for texture", Dbg.NBLogType.COMMON_ERROR);
            UIPopupController.Instance.CloseCurrentPopup();
            return;
        }

        if(!tex.LoadImage(p_byData)) {
            Dbg.LogError("unable to load texture from byte[]", Dbg.NBLogType.COMMON_ERROR);
            UIPopupController.Instance.CloseCurrentPopup();
            return;
        }
        
        // Each call builds a new material around the banner texture; if the shader cannot be found
        // the method returns early and SetupVisualByType is skipped.
        if(Background != null) {
            Shader shader = Shader.Find("Unlit/Transparent Colored");
            if(shader == null) {
                return;
            }
            Material material = new Material(shader);
            if(material == null) {
                return;
            }
            material.mainTexture = tex;
            Background.material = material;
        }
        
        // Runs only after a successful download, so the action button and gacha items appear
        // together with the banner.
        SetupVisualByType();
    }

    // generate UI by the type
    private void SetupVisualByType()
    {
        // Only the four known types change anything; event and url hide the button icon again
        // after enabling the button.
        switch(data.PromoType.ToLower()) {
        case "shop":
            EnablePromoActionBtn(true);
            break;
        case "event":
            EnablePromoActionBtn(true);
            PromoActionBtn.EnableButtonIcon(false);
            break;
        case "url":
            EnablePromoActionBtn(true);
            PromoActionBtn.EnableButtonIcon(false);
            break;
        case "gacha":
            // Title and description text come from localization keys in the promotion data.
            if(null != ItemSetTitle) {
                ItemSetTitle.text = SingletonComponent<NBLocalization>.Instance.Get(data.ItemSetTitleL10NKey);
            }
            if(null != ItemSetDesc) {
                ItemSetDesc.text = SingletonComponent<NBLocalization>.Instance.Get(data.ItemSetDescL10NKey);
            }
            SetInventoyCells();             
            EnablePromoActionBtn(true);
            break;
        default:
            break;
        }
    }


    public void HideSetItemIcon()
    {
        if(null != ItemSetIcon) {
            ItemSetIcon.enabled = false;
        }
    }

    /// <summary>
    /// Fills InvCells in order from data.PromoItems, one item per cell, and stops with a warning
    /// when there are more items than cells; e.g. five items and four cells show the first four.
    /// </summary>
    public void SetInventoyCells()
    {
        int i = 0;
        foreach(PromoItemData promoItemData in data.PromoItems) {
            if(i >= InvCells.Length) {
                Dbg.LogWarn("Try to show more items than the available slots.", Dbg.NBLogType.COMMON_WARNING);
                break;
            }

            Dbg.Log("[Info] SetInventoyCells(), itemid: " + promoItemData.ItemId, Dbg.NBLogType.COMMON_LOG);
            ItemDetails itemDetails = null;

            // An item with an empty ItemId still uses up a slot index but leaves that cell
            // untouched and hidden.
            if(!string.IsNullOrEmpty(promoItemData.ItemId)) {
                itemDetails = SingletonComponent<ItemManager>.Instance.CreateItemDetails(promoItemData.ItemId);
                // The cell is deactivated with all its children before its data is assigned, and
                // only its root object is switched back on afterwards.
                InvCells[i].gameObject.SetActiveRecursively(false);
                InvCells[i].data = itemDetails;
                InvCells[i].gameObject.active = true;

                if(null != PromoItemInformation) {
                    // Removing an existing key first makes a repeated ItemId replace the earlier
                    // entry instead of calling Add with a key already present.
                    if(PromoItemInformation.PromoItemMap.ContainsKey(promoItemData.ItemId)) {
                        PromoItemInformation.PromoItemMap.Remove(promoItemData.ItemId);
                    }
                    PromoItemInformation.PromoItemMap.Add(promoItemData.ItemId, itemDetails);
                    Dbg.Log("[Info] Add item : " + promoItemData.ItemId + " to PromoItemInformation.PromoItemMap", Dbg.NBLogType.COMMON_LOG);
                }
            }

            // if this is the first item then show it the panel by default 
            if(i == 0) {
                // The info panel is asked to show the first item even when its ItemId is empty;
                // the set icon and the selection need created details.
                if(null != PromoItemInformation) {
                    PromoItemInformation.ShowItemInfo(promoItemData.ItemId);
                }
                if(itemDetails != null) {
                    SetItemSetIcon(itemDetails);
                    InvCells[i].Selected = true;
                }
            }

            i++;
        } 
    }

	/// <summary>
	/// Waits up to 5 seconds of scaled frame time for data.TextureDownloaded, then applies
	/// data.TexFromWeb if it is set, whether or not the flag arrived in time.
	/// </summary>
	IEnumerator AssignBackgroundTexture()
    {
        float timeout = 5.0f;
        while (timeout > 0.0f && !data.TextureDownloaded)
		{
            timeout -= Time.deltaTime;
            yield return null;
        }
        
        if(data.TexFromWeb != null)
		{
			Shader shader = Shader.Find("Unlit/Transparent Colored");
			if(shader == null)
			{
				yield break;
			}
			Material material = new Material(shader);
            if(material == null)
			{
                yield break;
            }
            material.mainTexture = data.TexFromWeb;
            Background.material = material;
        }
    }
    
    /// <summary>
    /// Copies the item's background atlas and sprite name into the set icon; a missing icon or null
    /// details leave it unchanged.
    /// </summary>
    public void SetItemSetIcon(ItemDetails p_itemDetails)
    {
        if(null == ItemSetIcon || p_itemDetails == null)
        {
            return;
        }

        ItemSetIcon.atlas = p_itemDetails.BGAtlas;
        ItemSetIcon.spriteName = p_itemDetails.BGSpriteName;
    }
    
    /// <summary>
    /// Clears Selected on every cell, selects the clicked cell and shows its item in the info
    /// panel; clicks from objects without an InventoryCell are ignored.
    /// </summary>
    public void OnItemCellClick(GameObject p_sender)
    {
        InventoryCell invCell = p_sender.GetComponent<InventoryCell>();
        if(invCell != null) {
            foreach(InventoryCell item in InvCells) {
                item.Selected = false;
            }
            invCell.Selected = true;

            if(null != PromoItemInformation) {
                PromoItemInformation.ShowItemInfo(invCell.data.ItemID);
            }
        }         
    }

    public void OnGetItClick()
    {
        // The popup is closed before the excess-item check, so a true result from CheckExcessItem2
        // leaves the player on the current screen with the popup gone.
        UIPopupController.Instance.CloseCurrentPopup();
        if(MainMenu.Instance.CheckExcessItem2()) {
            return;
        }
        if(SingletonComponent<GachaManager>.Instance != null && MainMenu.Instance != null) {
            // The flag is set on GachaManager before the Treasure screen starts loading.
            SingletonComponent<GachaManager>.Instance.IsFromPromotion = true;
            MainMenu.Instance.StartLoadNextScreenWithFadeout(MainMenu.Menu.Treasure);
            MainMenu.Instance.ShowTopAndBottomBar(true);
        }
    }

    /// <summary>
    /// Acts only when the current screen is a GachaScreen: it shows the network-wait popup and
    /// refreshes gacha events with the screen's own success and failure handlers.
    /// </summary>
    void GotoEpicDirectly()
    {
        if(MainMenu.Instance.currScreen is GachaScreen) {
            GachaScreen gachaScreen = (MainMenu.Instance.currScreen as GachaScreen);
            if(gachaScreen != null) {
                UIPopupController.Instance.ShowLoadingPopupNetWait(true);
                SingletonComponent<GachaManager>.Instance.RefreshGachaEvents(
                    gachaScreen.OnRefreshPremiumGachaSuccess,
                    gachaScreen.OnRefreshPremiumGachaFail);
            }
        }
    }

    public void OnJointEvent()
    {
        UIPopupController.Instance.CloseCurrentPopup();
        if(MainMenu.Instance.CheckExcessItem2()) {
            return;
        }
        Dbg.LogEx("Try to go to dungeon event directly from promotion window", Dbg.NBLogType.COMMON_LOG);
        // The event id and the entered flag are stored on DailyManager before switching to the
        // dungeon event selection panel.
        SingletonComponent<DailyManager>.Instance.UserJoinEventFromPromo = data.EventId;
        SingletonComponent<DailyManager>.Instance.EnteredEventScreen = true;
        MainMenu.Instance.GotoDungeonEventSelectionPanel();
    }

    public void OnGotoShopClick()
    {
        UIPopupController.Instance.CloseCurrentPopup();
        if(MainMenu.Instance.CheckExcessItem2()) {
            return;
        }
        MainMenu.Instance.StartLoadNextScreenWithFadeout(MainMenu.Menu.Shop);
    }

    /// <summary>
    /// Unlike the other handlers, this leaves the popup open and skips the excess-item check; an
    /// empty Url is only logged.
    /// </summary>
    public void OnUrlClick()
    {
        Dbg.LogEx("Open URL :{0}", Dbg.NBLogType.COMMON_LOG, data.Url);
        if(!string.IsNullOrEmpty(data.Url)) {
            Application.OpenURL(data.Url);
        }
    }

    /// <summary>
    /// Turns the button's visuals on or off through its helper; does nothing if the helper was not
    /// found.
    /// </summary>
    public void EnablePromoActionBtn(bool p_enable)
    {
        if(PromoActionBtn != null) {
            PromoActionBtn.EnableBtnVisual(p_enable);
        }
    }
}
