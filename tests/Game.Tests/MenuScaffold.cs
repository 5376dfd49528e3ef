using System;
using System.Collections.Generic;
using StandInServer;
using UnityEngine;

// Scaffolding of the main menu tests: a returning player at the home screen, the player's taps, screen switches and
// the popups the game asks for.
public static class MenuScaffold
{
    // A returning player at the home screen: p_setUp changes the account (and device) before the game starts; the
    // day's promotion the menu opens with is closed unless p_keepPromotion.
    public static Account Boot(string p_folder, Action<Account> p_setUp = null, bool p_keepPromotion = false)
    {
        Account account = GameStart.BeginReturningPlayer(p_folder);
        if (p_setUp != null)
        {
            p_setUp(account);
        }
        if (!(p_keepPromotion ? GameStart.RunUntil(AtHome, 900) : Home()))
        {
            throw new InvalidOperationException("The main menu was not reached");
        }
        return account;
    }

    public static bool AtHome()
    {
        return MainMenu.Instance != null && MainMenu.Instance.currScreen is HomeMenuScreen;
    }

    // Runs until the home screen is up and closes the day's promotion popup the menu opens on entering.
    public static bool Home()
    {
        bool home = GameStart.RunUntil(AtHome, 900);
        if (GameStart.RunUntil(() => Shown() != null, 30) && UIPopupController.Instance.currentPopup.m_popupName == UIPopupController.PopupName.PROMOTION_POPUP)
        {
            Press("BTN_OK");
        }
        return home;
    }

    public static void Click(Component p_button)
    {
        UICamera.Notify(p_button.gameObject, "OnClick", null);
    }

    public static void Click(GameObject p_button)
    {
        UICamera.Notify(p_button, "OnClick", null);
    }

    // The player taps a bottom-bar button and the game loads that screen and shows its first panel (whose Starts run a
    // frame later).
    public static bool Open(MainMenu.Menu p_menu)
    {
        Click(MainMenu.Instance.bottomBar.m_buttons[(int)p_menu]);
        bool opened = GameStart.RunUntil(() => MainMenu.Instance.currScreenIndex == (int)p_menu && MainMenu.Instance.currScreen.currentPanel != null, 300);
        EngineLoop.Step();
        return opened;
    }

    // The popups the game has asked for, the one on screen first.
    public static List<UIPopupController.Popup> Stack()
    {
        return GameStart.Get<List<UIPopupController.Popup>>(UIPopupController.Instance, "m_popupStack");
    }

    // The popup on screen, or null.
    public static GameObject Shown()
    {
        UIPopupController.Popup popup = UIPopupController.Instance.currentPopup;
        return popup == null ? null : popup.m_popupObj;
    }

    // The text key (or text) of the last popup the game asked for, or null when none is waiting.
    public static string PopupText()
    {
        List<UIPopupController.Popup> stack = Stack();
        Transform desc = stack.Count == 0 ? null : stack[stack.Count - 1].m_popupObj.transform.FindChild("DESC_TXT");
        return desc == null ? null : desc.GetComponent<NBUILocalize>().Key;
    }

    // The player presses a button of the popup on screen, once it shows.
    public static void Press(string p_button)
    {
        GameStart.RunUntil(() => Shown() != null && Shown().activeInHierarchy, 30);
        Click(Shown().transform.FindChild(p_button));
        EngineLoop.Step();
    }

    // Waits for the popup of that kind to show: the popup on screen then (or null).
    public static GameObject Shown(UIPopupController.PopupName p_popup)
    {
        GameStart.RunUntil(() => Shown() != null && UIPopupController.Instance.currentPopup.m_popupName == p_popup, 100);
        return Shown();
    }

    // Waits for the popup of that kind to show and presses its button.
    public static bool Answer(UIPopupController.PopupName p_popup, string p_button)
    {
        if (Shown(p_popup) == null || UIPopupController.Instance.currentPopup.m_popupName != p_popup)
        {
            return false;
        }
        Press(p_button);
        return true;
    }
}
