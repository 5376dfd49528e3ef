using System;
using System.Collections.Generic;
using System.Reflection;
using StandInServer;
using UnityEngine;

// What the shop and treasure tests build beside the scenes: the popup prefabs these jobs show, as the assets hold
// them (header and text, the picture, the diamond count, buttons sending OnYes/OnNo/OnClose, the diamond list of the
// shop popup), the popup root's shop pictures, and the player's taps.
public static class ShopScaffold
{
    // A returning player at the home screen, on a fresh start.
    public static Account Boot(string p_folder, Action<Account> p_setUp = null)
    {
        End();
        Account account = GameStart.BeginReturningPlayer(p_folder);
        if (p_setUp != null)
        {
            p_setUp(account);
        }
        for (UIPopupController.PopupName name = 0; name < UIPopupController.PopupName.MAX; name++)
        {
            EngineLoop.AddPrefab("UI/Prefabs/POPUPS/" + name, PopupPrefab(name));
        }
        GameStart.RunUntil(() => MainMenu.Instance != null && MainMenu.Instance.currScreen is HomeMenuScreen, 600);
        UIPopupController popups = UIPopupController.Instance;
        popups.m_staminaSprite = GameStart.Child(popups.gameObject, "StaminaPicture", typeof(UISprite)).GetComponent<UISprite>();
        popups.m_battlePointSprite = GameStart.Child(popups.gameObject, "BattlePointPicture", typeof(UISprite)).GetComponent<UISprite>();
        popups.m_bagSlotsSprite = GameStart.Child(popups.gameObject, "BagSlotsPicture", typeof(UISprite)).GetComponent<UISprite>();
        // The main menu scene's back-key mapping, which the treasure screen and panels hand the key to while they
        // animate, and the popup root's camera it reads when it wakes.
        GameStart.Set(popups, "m_popupCamera", GameStart.Child(popups.gameObject, "PopupCamera", typeof(Camera), typeof(UICamera)).GetComponent<Camera>());
        GameStart.Child(MainMenu.Instance.gameObject, "BackButtonMapping", typeof(BackButtonMapping)).GetComponent<BackButtonMapping>().m_mainMenuObject = MainMenu.Instance;
        // The main menu's opening popups (today's promotion) are closed as the player would.
        while (GameStart.RunUntil(() => popups.currentPopup != null, 10))
        {
            Tap(popups.currentPopup.m_popupObj.transform.FindChild("BTN_OK"));
        }
        return account;
    }

    // Ends the run and clears what it left in statics, which a new process would not have: billing as the device
    // leaves it (unpaid, nothing asked or confirmed), and the asset bundle slot a chest's model load holds until its
    // unload coroutine runs.
    public static void End()
    {
        GameStart.End();
        ValladorPlatformBinding.PaymentSupportedForTest = false;
        ValladorPlatformBinding.RequestedPurchases.Clear();
        ValladorPlatformBinding.ConfirmedPurchases.Clear();
        typeof(BundleDownloadHandle).GetField("s_nAssetBundleCount", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0);
    }

    static GameObject PopupPrefab(UIPopupController.PopupName p_name)
    {
        GameObject prefab = GameStart.Prefab(p_name.ToString());
        GameStart.Child(prefab, "HEADER_TXT", typeof(UILabel), typeof(NBUILocalize));
        GameStart.Child(prefab, "DESC_TXT", typeof(UILabel), typeof(NBUILocalize));
        GameStart.Child(prefab, "ITEM_SPRITE", typeof(UISprite));
        GameStart.Child(prefab, "NumOfDiamond", typeof(UILabel));
        foreach (string[] button in new string[][] { new string[] { "BTN_OK", "OnClose" }, new string[] { "BTN_YES", "OnYes" }, new string[] { "BTN_NO", "OnNo" } })
        {
            GameStart.Message(GameStart.Child(prefab, button[0], typeof(UIButton), typeof(BoxCollider)).transform, null, button[1]);
        }
        if (p_name == UIPopupController.PopupName.HOLY_DIAMOND_POPUP)
        {
            GameStart.Set(prefab.AddComponent<HolyDiamondsPopup>(), "m_infoLabel", prefab.transform.FindChild("DESC_TXT").GetComponent<UILabel>());
        }
        if (p_name == UIPopupController.PopupName.SHOP_LIST_POPUP)
        {
            GameObject scroll = GameStart.Child(prefab, "ScrollView", typeof(UIPanel), typeof(UIDraggablePanel));
            prefab.AddComponent<ShopListPopup>().m_scrollPanel = scroll.GetComponent<UIDraggablePanel>();
            ShopGrid grid = GameStart.Child(scroll, "Grid", typeof(ShopGrid)).GetComponent<ShopGrid>();
            grid.maxRow = 1;
            GameObject cell = GameStart.Prefab("ShopCell", typeof(ShopCell), typeof(UIButtonMessage), typeof(BoxCollider));
            GameStart.Fields(cell.GetComponent<ShopCell>(), "m_label", "m_labelPrice", "m_labelDiamonds", "m_uiSprite");
            grid.cellPrefab = GameStart.Asset<ShopCell>(cell);
        }
        return prefab;
    }

    public static void Tap(Component p_button)
    {
        UICamera.Notify(p_button.gameObject, "OnClick", null);
    }

    public static void Tap(GameObject p_button)
    {
        UICamera.Notify(p_button, "OnClick", null);
    }

    // Taps a bottom bar button and waits for its screen.
    public static bool Open(MainMenu.Menu p_menu, Type p_screen)
    {
        Tap(MainMenu.Instance.bottomBar.m_buttons[(int)p_menu]);
        return GameStart.RunUntil(() => MainMenu.Instance.currScreen != null && MainMenu.Instance.currScreen.GetType() == p_screen, 300);
    }

    static List<UIPopupController.Popup> Stack()
    {
        return (List<UIPopupController.Popup>)typeof(UIPopupController).GetField("m_popupStack", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(UIPopupController.Instance);
    }

    // The queued popups, each as its kind and text key (or its diamond count), first shown first.
    public static List<string> Popups()
    {
        List<string> popups = new List<string>();
        foreach (UIPopupController.Popup popup in Stack())
        {
            Transform desc = popup.m_popupObj.transform.FindChild("DESC_TXT");
            string text = desc.GetComponent<NBUILocalize>().Key;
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

    // Waits for the popup of that kind to show and taps its button.
    public static bool Answer(UIPopupController.PopupName p_popup, string p_button)
    {
        UIPopupController popups = UIPopupController.Instance;
        if (!GameStart.RunUntil(() => popups.currentPopup != null && popups.currentPopup.m_popupName == p_popup, 100))
        {
            return false;
        }
        Tap(popups.currentPopup.m_popupObj.transform.FindChild(p_button));
        return true;
    }
}
