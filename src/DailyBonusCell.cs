/*
 * Drives one day cell of a daily login bonus calendar. SetDailyBonusData stores a DailyBonusData
 * in m_data and sets the cell's sprites and labels from its sequence number, marked state and type
 * id. OnCellBtnClick later reads the same m_data to decide which detail popup to open. AnimStamp
 * is a coroutine that plays a scale bounce on the stamp and reports completion through
 * IsAnimatingStamp and a callback, while SetBrightness tints the widgets. Awake captures the atlas
 * used for the double XP and double loot popups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Models;
using UnityEngine;

public class DailyBonusCell : MonoBehaviour
{
    public UISprite Background; // BG block
    public UISprite DailyItem; // icon
    public UILabel DateIndex; // day index
    public UILabel ItemAmount; // item amount
    public UISprite SelectedFrame; // today marker
    public UISprite Stamp; // stamped stamp
    public UISprite SmallStamp; // weekend stamp
    public UILabel LoginedNum; // Weekend X/6
    public UISprite DoubleLootTextPic; // double loot pic

    /// <summary>
    /// Null until SetDailyBonusData runs, and a click before then only logs a warning.
    /// </summary>
    public Models.DailyBonusData m_data; // data
    /// <summary>
    /// Must be set before a click on a type 5 or type 6 day, because those popups take its treasure
    /// atlas.
    /// </summary>
    public DailyBonusPopup m_DailyBonusWinRef; // reference to its owner
    /// <summary>
    /// True from the start of AnimStamp until after its closing half-second wait.
    /// </summary>
    public bool IsAnimatingStamp = false;
    public UIAtlas m_DailyBonusAtlas = null;

    void Awake()
    {
        // Takes the atlas of the first UISprite found on this object or its children.
        var l_sprite = this.GetComponentInChildren<UISprite>();
        m_DailyBonusAtlas = l_sprite.atlas;
    }
	// Use this for initialization
	void Start () 
    {
	}
	
	// Update is called once per frame
	void Update () 
    {
	}

    /// <summary>
    /// 模拟NGUI的ＯｎＣｌｉｃｋ
    /// </summary>
    public void OnCellBtnClick()
    {
        if (m_data != null)
        {
            Dbg.Log("[Info] Click on cell, data: " + m_data.ToString(), Dbg.NBLogType.COMMON_LOG);

            int l_diamondAmount = 0;

            // There are three paths: an empty Item opens a popup chosen by type id, a numeric Item
            // such as 500 is shown as a diamond amount, and any other Item is treated as an item
            // id and shown with its stats.
            if (string.IsNullOrEmpty(m_data.Item))
            {
                switch (m_data.TypeId)
                {
                    case 5: // mystery item
                        // Once the day is marked and MyItemData carries an item id, the actual
                        // item's stats are shown; otherwise ShowSocialOrPremGacha opens with the
                        // owner's treasure atlas.
                        if (m_data.Marked && m_data.MyItemData != null && !string.IsNullOrEmpty(m_data.MyItemData.ItemId))
                        {
                            var l_stampedItem = SingletonComponent<ItemManager>.Instance.CreateItemDetails(m_data.MyItemData.ItemId, m_data.MyItemData.ItemTier, m_data.MyItemData.ItemLevel);
                            UIPopupController.Instance.ShowItemStats(l_stampedItem, null, true, true);
                        }
                        else
                        {
                            UIPopupController.Instance.ShowSocialOrPremGacha(true, m_DailyBonusWinRef.m_TreasureAtlas, null);
                        }
                        break;
                    case 6: // golden treasure
                        UIPopupController.Instance.ShowSocialOrPremGacha(false, m_DailyBonusWinRef.m_TreasureAtlas, null);
                        break;
                    case 7: // double XP
                        UIPopupController.Instance.ShowDoubleXpOrLoot(true, m_DailyBonusAtlas, null);
                        break;
                    case 8: // double loot
                        UIPopupController.Instance.ShowDoubleXpOrLoot(false, m_DailyBonusAtlas, null);
                        break;
                    // Type ids 1 to 4 land here when Item is empty, because only ids 5 to 8 have
                    // popups.
                    default:
                        Dbg.LogWarnEx("[Warn] Unexpected type id: {0}", Dbg.NBLogType.COMMON_WARNING, new string[] { m_data.TypeId.ToString() });
                        break;
                }
            }
            else if (int.TryParse(m_data.Item, out l_diamondAmount))
            {
                UIPopupController.Instance.ShowHuntingIgc(l_diamondAmount, null);
            }
            else
            {
                var l_item = SingletonComponent<InventoryManager>.Instance.CreateItem(m_data.Item, -1, -1);
                UIPopupController.Instance.ShowItemStats(l_item, null, true, true);
            }
        }
        else
        {
            Dbg.LogWarn("[Warn] No data on this cell", Dbg.NBLogType.COMMON_WARNING);
        }
    }

    /// <summary>
    /// Has to be driven with StartCoroutine. The stamp starts at 6 times its scale and shrinks at 9
    /// per second to below 0.8, which takes about 0.58 s for the 5.2 drop. It then grows at 4 per
    /// second past 1.1 and shrinks at 5 per second back to 1.
    /// </summary>
    public IEnumerator AnimStamp(PopupCallback p_callback)
    {
        // Show the Stamped Item
        Stamp.gameObject.SetActiveRecursively(true);
        ItemAmount.gameObject.SetActiveRecursively(false);

        IsAnimatingStamp = true;

        Vector3 l_ori_localScale = Stamp.transform.localScale;
        float l_tempScale = 6.0f;
        Stamp.transform.localScale = l_ori_localScale * l_tempScale;

        while (l_tempScale > 0.8f)
        {
            l_tempScale -= Time.deltaTime * 9f;
            Stamp.transform.localScale = l_ori_localScale * l_tempScale;
            yield return null;
        }

        while (l_tempScale < 1.1f)
        {
            l_tempScale += Time.deltaTime * 4f;
            Stamp.transform.localScale = l_ori_localScale * l_tempScale;
            yield return null;
        }

        while (l_tempScale > 1f)
        {
            l_tempScale -= Time.deltaTime * 5f;
            Stamp.transform.localScale = l_ori_localScale * l_tempScale;
            yield return null;
        }

        // Per-frame steps overshoot the thresholds, so the original scale is restored exactly
        // before the pause.
        Stamp.transform.localScale = l_ori_localScale;

        yield return new WaitForSeconds(0.5f);

        IsAnimatingStamp = false;
        
        // The callback runs only after the flag is cleared, so it sees the cell as idle.
        if (p_callback != null)
        {
            p_callback();
        }
    }

    public void SetDailyBonusData(DailyBonusData p_data)
    {
        m_data = p_data;

        // A marked day shows the stamp in place of the amount; the today branch below overrides
        // this and always shows the amount.
        Stamp.gameObject.SetActiveRecursively(p_data.Marked);
        ItemAmount.gameObject.SetActiveRecursively(!p_data.Marked);

        // Set State: Today
        if (p_data.Sequence == SingletonComponent<DailyManager>.Instance.TodayIndex)
        {
            Stamp.gameObject.SetActiveRecursively(false);
            SelectedFrame.gameObject.SetActiveRecursively(true);
            Background.spriteName = "selected_day_bg";
            ItemAmount.gameObject.SetActiveRecursively(true);
        }
        else
        {
            SelectedFrame.gameObject.SetActiveRecursively(false);
        }

        // Check Saturday or Sunday,
        if (p_data.Sequence % 7 == 0)
        {
            // Sequences 7, 14, 21 and so on are weekend cells; this branch runs after the today
            // branch, so a weekend day that is also today ends with weekend_bg.
            Background.spriteName = "weekend_bg";

            DoubleLootTextPic.gameObject.SetActiveRecursively(true);

            LoginedNum.gameObject.SetActiveRecursively(true);
            // Shows login progress such as 3/6, and the text turns green once progress is above
            // zero.
            LoginedNum.text = p_data.Progress.ToString() + "/" + p_data.RequireLogins.ToString();

            if(p_data.Progress>0)
                LoginedNum.color = new Color(0, 0.6745098f, 0);
            
            SmallStamp.gameObject.SetActiveRecursively(true);
            SmallStamp.transform.localPosition = new Vector3(38, 33, -4);
            SmallStamp.transform.localScale = new Vector3(30, 28, 1);
        }
        else
        {
            SmallStamp.gameObject.SetActiveRecursively(false);
            LoginedNum.gameObject.SetActiveRecursively(false);
            DoubleLootTextPic.gameObject.SetActiveRecursively(false);
        }

        DateIndex.text = p_data.Sequence.ToString();

        // Runs last, so the type-specific choices win over the weekend setup; type 6 hides the
        // double loot text that the weekend branch may have shown.
        switch (p_data.TypeId)
        {
            case 1: // item
                if (!string.IsNullOrEmpty(p_data.Item))
                {
                    DailyItem.spriteName = p_data.Item;
                    ItemAmount.text = "1";
                }
                break;
            case 2: // diamond
                int l_diamond = 0;
                // Diamond amounts pick a sprite by bracket: up to 500, 501 to 750, 751 to 1000,
                // and above 1000; 600 gives 750_coin with the text 600. An unparsable Item leaves
                // the sprite as it was and writes 0.
                if (int.TryParse(p_data.Item, out l_diamond))
                {
                    if (l_diamond <= 500)
                    {
                        DailyItem.spriteName = "500_coin";
                    }
                    else if (l_diamond > 500 && l_diamond <= 750)
                    {
                        DailyItem.spriteName = "750_coin";
                    }
                    else if (l_diamond > 750 && l_diamond <= 1000)
                    {
                        DailyItem.spriteName = "1000_coin";
                    }
                    else
                    {
                        DailyItem.spriteName = "1250";
                    }
                }

                ItemAmount.text = l_diamond.ToString();
                break;
            // Types 3 and 4 leave DailyItem and ItemAmount untouched.
            case 3: // lapis
                break;
            case 4: // chest
                break;
            case 5: // mystery item
                DailyItem.spriteName = "mystery_item";
                ItemAmount.text = string.Empty;
                break;
            case 6:
                DailyItem.spriteName = "double_loot";
                DoubleLootTextPic.gameObject.SetActiveRecursively(false);
                ItemAmount.text = string.Empty;
                break;
            case 7: // double XP
                DailyItem.spriteName = "double_xp";
                ItemAmount.text = string.Empty;
                break;
            case 8: // double loot
                DailyItem.spriteName = "double_loot";
                ItemAmount.text = string.Empty;
                break;
            default:
                // Unknown types hide the whole icon object.
                DailyItem.gameObject.SetActiveRecursively(false);
                break;
        }
    }

    /// <summary>
    /// Multiplies each widget's current RGB, so calls compound: 0.5 applied twice leaves a quarter
    /// of the original. Alpha is forced to 1, and DateIndex and LoginedNum keep their colors.
    /// </summary>
    public void SetBrightness(float p_bright)
    {
        Background.color = new Color(Background.color.r * p_bright, Background.color.g * p_bright, Background.color.b * p_bright, 1);
        DailyItem.color = new Color(DailyItem.color.r * p_bright, DailyItem.color.g * p_bright, DailyItem.color.b * p_bright, 1);
        SelectedFrame.color = new Color(SelectedFrame.color.r * p_bright, SelectedFrame.color.g * p_bright, SelectedFrame.color.b * p_bright, 1);
        Stamp.color = new Color(Stamp.color.r * p_bright, Stamp.color.g * p_bright, Stamp.color.b * p_bright, 1);
        SmallStamp.color = new Color(SmallStamp.color.r * p_bright, SmallStamp.color.g * p_bright, SmallStamp.color.b * p_bright, 1);
        DoubleLootTextPic.color = new Color(DoubleLootTextPic.color.r * p_bright, DoubleLootTextPic.color.g * p_bright, DoubleLootTextPic.color.b * p_bright, 1);
        ItemAmount.color = new Color(ItemAmount.color.r * p_bright, ItemAmount.color.g * p_bright, ItemAmount.color.b * p_bright, 1);
    }
}
