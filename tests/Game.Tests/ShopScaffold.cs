using System;
using System.Collections.Generic;
using StandInServer;
using UnityEngine;

// What the shop and treasure tests build beside the scenes: the popups with a list or a component of their own (the
// diamond shop's list, the holy shop's warning), and the popups shown, by kind and text.
public static class ShopScaffold
{
    // A returning player at the home screen, with the shop's popups.
    public static Account Boot(string p_folder, Action<Account> p_setUp = null)
    {
        return MenuScaffold.Boot(p_folder, a =>
        {
            ShopPopups();
            if (p_setUp != null)
            {
                p_setUp(a);
            }
        });
    }

    static void ShopPopups()
    {
        GameObject holy = GameStart.TextPopup(UIPopupController.PopupName.HOLY_DIAMOND_POPUP, typeof(HolyDiamondsPopup));
        GameStart.Set(holy.GetComponent<HolyDiamondsPopup>(), "m_infoLabel", holy.transform.FindChild("DESC_TXT").GetComponent<UILabel>());
        MenuScaffold.Add(holy.transform);

        GameObject list = GameStart.TextPopup(UIPopupController.PopupName.SHOP_LIST_POPUP, typeof(ShopListPopup));
        GameObject scroll = GameStart.Child(list, "ScrollView", typeof(UIPanel), typeof(UIDraggablePanel));
        list.GetComponent<ShopListPopup>().m_scrollPanel = scroll.GetComponent<UIDraggablePanel>();
        ShopGrid grid = GameStart.Child(scroll, "Grid", typeof(ShopGrid)).GetComponent<ShopGrid>();
        grid.maxRow = 1;
        GameObject cell = GameStart.Prefab("ShopCell", typeof(ShopCell), typeof(UIButtonMessage), typeof(BoxCollider));
        GameStart.Fields(cell.GetComponent<ShopCell>(), "m_label", "m_labelPrice", "m_labelDiamonds", "m_uiSprite");
        grid.cellPrefab = GameStart.Asset<ShopCell>(cell);
        MenuScaffold.Add(list.transform);
    }

    // The queued popups, each as its kind and text key (or its diamond count), first shown first.
    public static List<string> Popups()
    {
        List<string> popups = new List<string>();
        foreach (UIPopupController.Popup popup in MenuScaffold.Stack())
        {
            string text = popup.m_popupObj.transform.FindChild("DESC_TXT").GetComponent<NBUILocalize>().Key;
            if (popup.m_popupName == UIPopupController.PopupName.DIAMOND_OK_POPUP)
            {
                text = popup.m_popupObj.transform.FindChild("NumOfDiamond").GetComponent<UILabel>().text;
            }
            popups.Add(popup.m_popupName + " " + text);
        }
        return popups;
    }

    // How Popups() lists a popup of that kind showing the text key, or the game's "[Error:code] " and the key's text.
    public static string Shown(UIPopupController.PopupName p_popup, string p_key, int p_error = 0)
    {
        return p_popup + " " + (p_error == 0 ? p_key : "[Error:" + p_error + "] " + SingletonComponent<NBLocalization>.Instance.Get(p_key));
    }
}
