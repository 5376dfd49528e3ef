/*
 * Displays one dragon-point shop entry in a grid and passes its clicks on. Assigning data fills
 * the name, description and price labels, then picks the icon by reward type: an inventory cell
 * for items, a fixed sprite for gacha, and a pet icon with a frame for pets. While enabled, the
 * cell listens for the "exchange_update_points" message. On each message it recolours the price
 * against the broadcast balance and re-checks the pet exchange button. After
 * SetExchangeButtonMessageTarget, clicks on the exchange button or the item cell arrive at
 * OnButtonClick and are sent on to the stored target.
 */
using UnityEngine;

public class DragonPointsExchangeCell : NBUIGridCell<Models.ShopData>
{
    [SerializeField] private InventoryCell m_inventoryCellPrefab;
    [SerializeField] private UIAtlas m_customAtlas;
    [SerializeField] private UILabel m_nameLabel;
    [SerializeField] private UILabel m_descLabel;
    [SerializeField] private UILabel m_priceLabel;
    [SerializeField] private UIButton m_exchangeButton;
    [SerializeField] private UISprite m_customSprite;
    [SerializeField] private UISprite m_frame;
    [SerializeField] private UISprite m_blackSprite;
    [SerializeField] private Transform m_itemSlot; // for inventory cell only
    /// <summary>
    /// Receiver of forwarded clicks, set by SetExchangeButtonMessageTarget; while it is null,
    /// OnButtonClick forwards nothing.
    /// </summary>
    private GameObject m_eventTarget;
    /// <summary>
    /// Inventory cell created on the first SetItem call and reused for every later item.
    /// </summary>
    private InventoryCell m_cell;

    public override Models.ShopData data
    {
        get
        {
            return m_data;
        }
        set
        {
            m_data = value;
            // Null data returns early, so the previous labels and images stay as they were.
            if (m_data == null)
            {
                return;
            }
            SetName(m_data.Title);
            SetDescription(m_data.Description);
            // Passing the price as its own base makes the label green until OnDragonPointsUpdated
            // compares it with the real balance.
            SetPrice(m_data.Price, m_data.Price);

            if (m_data.Reward == Models.RewardsType.ITEM)
            {
                Models.ShopDataItem l_shopDataItem = m_data as Models.ShopDataItem;
                if (null != l_shopDataItem && null != l_shopDataItem.ServerItem)
                {
                    ItemManager l_itemManager = SingletonComponent<ItemManager>.Instance;
                    if (null != l_itemManager)
                    {
                        // Hides the custom sprite, frame and black sprite so that only the
                        // inventory cell shows the item.
                        ShowCustomSprite(false, false);
                        string l_itemId = l_shopDataItem.ServerItem.item_id;
                        // Weapons and armour without a skill get GLOBAL.DEFAULT_ITEM_SKILL_PREFIX
                        // appended to their id before the details are created.
                        if (l_shopDataItem.ServerItem.IsWeaponOrArmor() && false == l_shopDataItem.ServerItem.HasSkill())
                        {
                            l_itemId += GLOBAL.DEFAULT_ITEM_SKILL_PREFIX;
                        }
                        ItemDetails l_itemDetails = l_itemManager.CreateItemDetails(l_itemId, l_shopDataItem.ServerItem.tier, -1);
                        SetItem(l_itemDetails);
                    }
                }
            }
            else if (m_data.Reward == Models.RewardsType.GACHA)
            {
                Models.ShopDataGacha l_shopDataGacha = m_data as Models.ShopDataGacha;
                if (null != l_shopDataGacha)
                {
                    ShowCustomSprite(true, false);
                    // The empty frame name leaves the frame sprite untouched, and the frame stays
                    // hidden because ShowCustomSprite was given false for it.
                    SetCustomImage("Icon_treasure_pressed", string.Empty);
                }
            }
            else if (m_data.Reward == Models.RewardsType.PET)
            {
                Models.ShopDataPet l_shopDataPet = m_data as Models.ShopDataPet;
                if (null != l_shopDataPet)
                {
                    Models.PetDetails l_petDetails = Singleton<PetSetup>.Instance.GetPetDetails(l_shopDataPet.PetID);
                    if (null != l_petDetails)
                    {
                        // Only this branch greys the button at assignment time;
                        // EnableExchangeButton itself ignores every reward type except PET.
                        EnableExchangeButton();
                        ShowCustomSprite(true, true);
                        // The looked-up details are stored on the shop entry before the icon and
                        // frame are applied.
                        l_shopDataPet.SetPetDetails(l_petDetails);
                        SetCustomImage(l_petDetails.PetIconPath, l_petDetails.PetFrameName);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Greys the exchange button when StoreManager rejects the pet entry and un-greys it otherwise;
    /// null data and non-pet entries leave the button as it is.
    /// </summary>
    private void EnableExchangeButton()
    {
        if (null == m_data)
        {
            return;
        }

        if (m_data.Reward != Models.RewardsType.PET)
        {
            return;
        }

        Models.ShopDataPet l_shopDataPet = m_data as Models.ShopDataPet;
        if (null != m_exchangeButton)
        {
            bool l_valid = SingletonComponent<StoreManager>.Instance.IsValidPetShopData(l_shopDataPet);
            m_exchangeButton.SetButtonGrey(!l_valid);
        }
    }

    private void OnEnable()
    {
        // The panel broadcasts the current balance under this key; the matching removal in
        // OnDisable stops inactive cells from being called.
        Messenger<int>.AddListener("exchange_update_points", OnDragonPointsUpdated);
        // Re-checks the pet button on every enable, since the balance may have changed while the
        // cell was inactive.
        EnableExchangeButton();
    }

    private void OnDisable()
    {
        Messenger<int>.RemoveListener("exchange_update_points", OnDragonPointsUpdated);
    }

    private void OnDragonPointsUpdated(int p_points)
    {
        if (null != data)
        {
            // Example: a price of 500 with 300 points turns the label red, and with 600 points
            // turns it green.
            SetPrice(data.Price, p_points);
            EnableExchangeButton();
        }
    }

    /// <summary>
    /// Sets the inventory cell.
    /// </summary>
    /// <param name="p_item">
    /// Item details.
    /// </param>
    public void SetItem(ItemDetails p_item)
    {
        if (null == p_item)
        {
            return;
        }

        // The inventory cell is instantiated only once, parented to the slot's parent and given
        // the slot's scale and local position, so it stands in place of the slot.
        if (null == m_cell && null != m_inventoryCellPrefab)
        {
            m_cell = Instantiate(m_inventoryCellPrefab) as InventoryCell;
            if (null != m_itemSlot)
            {
                m_cell.transform.parent = m_itemSlot.transform.parent;
                m_cell.transform.localScale = m_itemSlot.transform.localScale;
                m_cell.transform.localPosition = (null == m_itemSlot ? Vector3.zero : m_itemSlot.transform.localPosition);
            }
        }

        if (null != m_cell)
        {
            // Later calls only swap the data shown by the same cell.
            m_cell.data = p_item;
        }
    }

    public UISprite GetCustomSprite()
    {
        return m_customSprite;
    }

    /// <summary>
    /// Shows the custom sprite.
    /// </summary>
    /// <param name="p_show">
    /// Show (or hide) the custom sprite.
    /// </param>
    public void ShowCustomSprite(bool p_show, bool p_showFrame)
    {
        if (null != m_customSprite)
        {
            m_customSprite.enabled = p_show;
        }

        // Frame and black sprite are toggled together, and only when both are assigned.
        if (null != m_frame && null != m_blackSprite)
        {
            m_frame.enabled = p_showFrame;
            m_blackSprite.enabled = p_showFrame;
        }
    }

    /// <summary>
    /// Sets custom image.
    /// </summary>
    /// <param name="p_spriteName">Sprite name</param>
    public void SetCustomImage(string p_spriteName, string p_frameName = "")
    {
        if (null != m_customSprite && null != m_customAtlas)
        {
            m_customSprite.atlas = m_customAtlas;
            m_customSprite.spriteName = p_spriteName;
            // Resizes the sprite to the pixel size of the newly chosen image.
            m_customSprite.MakePixelPerfect();
        }

        // The frame is changed only for a non-empty frame name, so callers that pass nothing keep
        // the current frame image.
        if (null != m_frame && null != m_customAtlas && string.Empty != p_frameName)
        {
            m_frame.atlas = m_customAtlas;
            m_frame.spriteName = p_frameName;
        }
    }

    /// <summary>
    /// Sets the name.
    /// </summary>
    /// <param name="p_name">
    /// Name to set.
    /// </param>
    public void SetName(string p_name)
    {
        if (null != m_nameLabel)
        {
            m_nameLabel.text = p_name;
        }
    }

    /// <summary>
    /// Sets the descriptio.
    /// </summary>
    /// <param name="p_text">
    /// Description to set.
    /// </param>
    public void SetDescription(string p_text)
    {
        if (null != m_descLabel)
        {
            m_descLabel.text = p_text;
        }
    }

    /// <summary>
    /// Sets the price.
    /// </summary>
    /// <param name="p_price">
    /// Price.
    /// </param>
    /// <param name='p_base'>
    /// Points the price is compared with.
    /// </param>
    public void SetPrice(int p_price, int p_base = 0)
    {
        if (null != m_priceLabel)
        {
            Color l_col = Color.white;
            // Green when the price is at most the compared points and red otherwise; with the
            // default base of 0, any positive price shows red.
            if (p_price <= p_base)
            {
                l_col = Color.green;
            }
            else if (p_price > p_base)
            {
                l_col = Color.red;
            }
            m_priceLabel.color = l_col;

            // Appending the empty string turns the number into label text.
            m_priceLabel.text = p_price + string.Empty;
        }
    }

    /// <summary>
    /// Sets the exchange button message target.
    /// </summary>
    /// <param name="p_target">
    /// Target GameObject that will receive the message.
    /// </param>
    public void SetExchangeButtonMessageTarget(GameObject p_target)
    {
        m_eventTarget = p_target;
        if (null != m_exchangeButton)
        {
            // The exchange button and the inventory cell are both pointed at this cell, so their
            // clicks pass through OnButtonClick below.
            UIButtonMessage l_message = m_exchangeButton.GetComponent<UIButtonMessage>();
            if (null != l_message)
            {
                l_message.target = this.gameObject;
            }
        }

        // The inventory cell is rewired only if SetItem has already created it, so item data must
        // be set before this call.
        if (null != m_cell)
        {
            UIButtonMessage l_message = m_cell.GetComponent<UIButtonMessage>();
            if (null != l_message)
            {
                l_message.target = this.gameObject;
            }
        }
    }

    private void OnButtonClick(GameObject p_sender)
    {
        if (null == p_sender || null == m_eventTarget)
        {
            return;
        }

        // Exchange clicks are reported as coming from this cell's GameObject, so the receiver can
        // get this DragonPointsExchangeCell from the sender; other senders, such as the inventory
        // cell, pass through unchanged.
        if (p_sender == m_exchangeButton.gameObject)
        {
            p_sender = this.gameObject;
        }

        if (null != m_exchangeButton)
        {
            // With DontRequireReceiver, a target without an OnButtonClick method raises no error.
            m_eventTarget.SendMessage("OnButtonClick", p_sender, SendMessageOptions.DontRequireReceiver);
        }
    }
}
