using System.Collections.Generic;
using UnityEngine;

// The popups the shop and treasure tests see shown, by kind and text.
public static class ShopScaffold
{
    // The queued popups, each as its kind and text key (or its diamond count), first shown first.
    public static List<string> Popups()
    {
        List<string> popups = new List<string>();
        foreach (UIPopupController.Popup popup in MenuScaffold.Stack())
        {
            Transform desc = popup.m_popupObj.transform.FindChild("DESC_TXT");
            string text = desc == null ? string.Empty : desc.GetComponent<NBUILocalize>().Key;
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
