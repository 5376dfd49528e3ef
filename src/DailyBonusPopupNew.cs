/*
 * Fixed-slot version of the daily bonus calendar that also sends the claim request. SetupDisplay
 * fills parallel arrays of widgets by list position from DailyManager.DailyBonuses, dimming and
 * stamping days before TodayIndex. OnClose asks Services to claim the bonus. On success, the
 * reward is applied locally to currency or inventory, today's stamp animates, and then the popup
 * closes and the main menu refreshes. On failure, the popup closes and a retry dialog appears.
 * IsAnimatingStamp blocks further claims once the animation has begun.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Models;

/// <summary>
/// DailyBonusPopup is the main controller to control the whole dialy bonus popup. 
/// </summary>
public class DailyBonusPopupNew : MonoBehaviour
{
  [SerializeField]
  private UISprite[] m_rewardSprites;
  [SerializeField]
  private NBUILocalize[] m_rewardAmountTexts;
  [SerializeField]
  private UISprite[] m_stampSprites;
  [SerializeField]
  private UILabel[] m_dayTexts;
  [SerializeField]
  private UISprite[] m_backgroundFrames;
  /// <summary>
  /// Set only after a successful claim and never cleared in this class, so OnClose does nothing
  /// from then on.
  /// </summary>
  private bool IsAnimatingStamp = false;
  
  void Start()
  {
  }
  
  public void SetupDisplay()
  {
    // All stamps are hidden first, so only past days end up stamped.
    foreach (UISprite s in m_stampSprites)
    {
      s.enabled = false;
    }
    
    int i = 0;
    foreach (DailyBonusData item in SingletonComponent<DailyManager>.Instance.DailyBonuses)
    {
      // Slots are matched by list position, not Sequence. The day text, frame and stamp arrays
      // must be at least as long as m_rewardSprites.
      SingletonComponent<DailyManager>.Instance.DisplayReward(item, ref m_rewardSprites[i], ref m_rewardAmountTexts[i]);
      
      // Slot indices start at 0. With TodayIndex 3, slots 0, 1 and 2 are halved in brightness and
      // stamped.
      if (i < SingletonComponent<DailyManager>.Instance.TodayIndex)
      {
        DarkerColor(ref m_rewardSprites[i], 0.5f);
        
        // The amount label is found on the NBUILocalize object and is dimmed only if one is
        // present.
        UILabel amountLabel = m_rewardAmountTexts[i].GetComponent<UILabel>();
        if (amountLabel != null)
        {
          DarkerColor(ref amountLabel, 0.5f);
        }
        
        DarkerColor(ref m_dayTexts[i], 0.5f);
        DarkerColor(ref m_backgroundFrames[i], 0.5f);
        m_stampSprites[i].enabled = true;
      }
      
      i++;
      // The loop stops once i reaches the number of reward sprites, so later bonuses are not
      // shown.
      if (i >= m_rewardSprites.Length)
      {
        Dbg.LogWarn(
          "The number of daily bonus data is " + i + " , but we have only " +
          m_rewardSprites.Length + " of sprites",
          Dbg.NBLogType.COMMON_WARNING);
        break;
      }
    }
  }
  
  ///<summary>Use for handling the event of closing the popup</summary>
  public void OnClose()
  {
    if (!IsAnimatingStamp)
    {
      OnClaim();
    }
  }

  #region Services

  /// <summary>Call back when the service of claiming the bonus of the daily login returns successfully.</summary>
  /// <param name="p_handle">The service handle of Services.DailyBonusClaim.</param>
  private void OnClaimSuccess(Services.ServiceHandle p_handle)
  {
    // The loading popup opened in OnClaim is hidden before any early return.
    UIPopupController.Instance.HideLoadingPopup();
    
    if (p_handle == null)
    {
      return;
    }
    
    // Without a PlayerDataManager, no reward is applied locally, but the stamp still animates.
    if (null != PlayerDataManager.Instance)
    {
      Models.DailyBonusData data = p_handle.returnValue as Models.DailyBonusData;
      // A return value of another type ends here without any animation or closing.
      if (data == null)
      {
        return;
      }
      
      Dbg.Log("YOU GOT DAILY BONUS = " + data.Item, Dbg.NBLogType.UI_POPUP);

      #region [Add Currency]
      Models.DailyBonusData.Type t = (Models.DailyBonusData.Type)data.TypeId;
      Models.CurrencyDetails diff = null;
      Models.CurrencyDetails c = null;
      int amount = 0;
      switch (t)
      {
      case Models.DailyBonusData.Type.Item:
        string itemId = string.Empty;
        // These defaults apply only when MyItemData is null. In that case itemId stays empty and
        // no item is added.
        int itemTier = 1;
        string dbId = string.Empty;
        string itemType = string.Empty;
        int itemLevel = -1;
        
        if (data.MyItemData != null) {
          itemId = data.MyItemData.ItemId;
          itemTier = data.MyItemData.ItemTier;
          dbId = data.MyItemData.dbId;
          itemType = data.MyItemData.ItemType;
          itemLevel = data.MyItemData.ItemLevel;
        }
        
        // The trailing zeros and empty string are passed as given to the item constructor.
        if (!string.IsNullOrEmpty(itemId))
        {
          Models.ServerInventoryItem item = new Models.ServerInventoryItem(
            itemId, itemTier, dbId, itemType, itemLevel, 
            0, string.Empty, 0
            );
          AddItem(item);
        }
        break;
      case Models.DailyBonusData.Type.IGC:
        c = new Models.CurrencyDetails();
        // Item must parse as an int. If it does not, a default CurrencyDetails is still added
        // below.
        if (int.TryParse(data.Item, out amount))
        {
          c.ingame = amount;
        }
        break;
      case Models.DailyBonusData.Type.SC:
        c = new Models.CurrencyDetails();
        if (int.TryParse(data.Item, out amount))
        {
          c.social = amount;
        }
        break;
      case Models.DailyBonusData.Type.PC:
        c = new Models.CurrencyDetails();
        if (int.TryParse(data.Item, out amount))
        {
          c.premium = amount;
        }
        break;
      case Models.DailyBonusData.Type.SocialGacha:
        c = new Models.CurrencyDetails();
        if (int.TryParse(data.Item, out amount))
        {
          c.freeSocialGacha = amount;
        }
        break;
      case Models.DailyBonusData.Type.PremiumGacha:
        c = new Models.CurrencyDetails();
        if (int.TryParse(data.Item, out amount))
        {
          c.freeGacha = amount;
        }
        break;
      // DoubleXP and DoubleLoot change no currency here.
      case Models.DailyBonusData.Type.DoubleXP:
        break;
      case Models.DailyBonusData.Type.DoubleLoot:
        break;
      default:
        break;
      }
      if (c != null)
      {
        // Reads the current currency, adds the granted amounts and writes the result back.
        diff = SingletonComponent<PlayerDataManager>.Instance.GetCurrency();
        diff = diff + c;
        SingletonComponent<PlayerDataManager>.Instance.SetCurrency(diff);
      }
      #endregion
    }

    IsAnimatingStamp = true;
    // TodayIndex is used directly as the stamp slot, which is the first slot not stamped by
    // SetupDisplay.
    StartCoroutine(AnimStamp(SingletonComponent<DailyManager>.Instance.TodayIndex, ClosePopupAndShowClaimReward));
  }
  
  private void OnClaimFail(Services.ServiceHandle p_handle, string p_errorMessage)
  {
    UIPopupController.Instance.HideLoadingPopup();
    UIPopupController.Instance.CloseCurrentPopup();
    
    // A null handle gets the generic claim-failure dialog with error code 0.
    if (p_handle == null)
    {
      UIPopupController.Instance.ShowServerErrorRetry(
        "dailybonus_claim_fail", 
        OnRetryClaim,
        OnFailPopupClosed,
        0);
    }
    else if (p_handle.result == Services.ConnectionResults.Timeout)
    {
      UIPopupController.Instance.ShowTimeoutForceRetry(OnRetryClaim);
    }
    else if (p_handle.IsNoInternet())
    {
      UIPopupController.Instance.ShowNoNetRetry(OnRetryClaim, null);
    }
    else
    {
      // Passes the server's return code through to the error dialog.
      int errorNumber = p_handle == null ? 0 : p_handle.nReturnCode; //default value

      UIPopupController.Instance.ShowServerErrorRetry(
        "dailybonus_claim_fail", 
        OnRetryClaim,
        OnFailPopupClosed,
        errorNumber);
    }
    
    // Brings the retry dialog to the front.
    UIPopupController.Instance.MakeFirstPriority();
  }

  void OnRetryClaim()
  {
    // Unity's overloaded == treats a destroyed object as null. The daily bonus popup is therefore
    // reopened only after this instance was destroyed, for example after CloseCurrentPopup.
    if (this == null && null != UIPopupController.Instance)
    {
      UIPopupController.Instance.ShowDailyBonus();
      UIPopupController.Instance.MakeFirstPriority();
    }
  }


  void OnClaim()
  {
    Services services = SingletonComponent<Services>.Instance;
    if (null != services)
    {
      // The loading popup is hidden by both the success and the failure callbacks.
      UIPopupController.Instance.ShowLoadingPopupNetWait();
      
      services.DailyBonusClaim(services.ValladorId, services.DeviceId, OnClaimSuccess, OnClaimFail);
    }
  }
  
  void OnLockedInTown()
  {
  }


  void OnFailPopupClosed()
  {
  }

  #endregion // Services

  void AddItem(Models.ServerInventoryItem p_item)
  {
    InventoryManager inv_mgr = SingletonComponent<InventoryManager>.Instance;
    if (null != inv_mgr)
    {
      Models.ServerInventoryItem item = p_item;
      // The second argument is true for every item added from a daily bonus.
      inv_mgr.AddItemFromServer(item, true);
    }
    
    // Add userdata of InventoryUsedSize locally
    if (null != PlayerDataManager.Instance)
    {
      PlayerData data = PlayerDataManager.Instance.GetPlayerData();
      // The used inventory size goes up by one for each added item, even when no InventoryManager
      // exists.
      data.m_userData.inventoryUsedSize++;
    }
    
    MainMenu.Instance.inventory.SetDirty(); // Force inventory to be refreshed
  }

  public void ClosePopupAndShowClaimReward(){
    UIPopupController.Instance.CloseCurrentPopup();
    
    MainMenu mainmenu = MainMenu.Instance;
    if (null != mainmenu) {
      mainmenu.Refresh(10000);
    }
  }
  
  public IEnumerator AnimStamp(int p_index, PopupCallback p_callback)
  {
    // p_index must be within m_stampSprites.
    UISprite stamp = m_stampSprites[p_index];
    stamp.enabled = true;
    Vector3 s = stamp.transform.localScale;
    // The stamp starts at 6× scale and shrinks to 0.5× over 0.9 s with an ease-in. It then snaps
    // to 1.5× and bounces back to 1× while the popup shakes 10 units for 0.5 s. The callback runs
    // 2.0 s later, about 2.9 s after the start.
    stamp.transform.localScale = 6*s;
    iTween.ScaleTo(stamp.gameObject, iTween.Hash("scale", 0.5f*s, "time", 0.9f, "easetype", "easeInCubic"));
    
    yield return new WaitForSeconds(0.9f);
    
    stamp.transform.localScale = 1.5f * s;
    iTween.ScaleTo(stamp.gameObject, iTween.Hash("scale", s, "time", 0.5f, "easetype", "easeOutBounce"));
    
    iTween.ShakePosition(this.gameObject, iTween.Hash("amount", Vector3.one * 10.0f, "time", 0.5f));
    
    yield return new WaitForSeconds(2.0f);
    
    if (p_callback != null)
    {
      p_callback();
    }
  }
  
  private void DarkerColor(ref UISprite p_uiSprite, float p_colorMag)
  {
    // Scales the RGB channels by the factor and forces alpha to 1. For example, 0.5 turns (1, 0.8,
    // 0.6) into (0.5, 0.4, 0.3).
    p_uiSprite.color = new Color(
      p_uiSprite.color.r * p_colorMag,
      p_uiSprite.color.g * p_colorMag,
      p_uiSprite.color.b * p_colorMag,
      1.0f);
  }
  
  private void DarkerColor(ref UILabel p_uiLabel, float p_colorMag)
  {
    p_uiLabel.color = new Color(
      p_uiLabel.color.r * p_colorMag,
      p_uiLabel.color.g * p_colorMag,
      p_uiLabel.color.b * p_colorMag,
      1.0f);
  }
}
