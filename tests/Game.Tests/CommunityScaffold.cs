using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using StandInServer;
using UnityEngine;

// Shared by the friends, network, leaderboard, achievement, announcement and daily tests: a returning player at the
// main menu, the popup prefabs with the header and text labels the popup controller fills, and requests another
// player's client would send.
public static class CommunityScaffold
{
    // Boots the returning player to the home screen, closing the day's promotion popup the menu opens unless
    // p_keepPromotion; p_setup runs before the game starts (server and device state, popup prefabs).
    public static Account Boot(string p_folder, Action<Account> p_setup = null, bool p_keepPromotion = false)
    {
        Account account = GameStart.BeginReturningPlayer(p_folder);
        for (UIPopupController.PopupName name = 0; name < UIPopupController.PopupName.MAX; name++)
        {
            GameObject prefab = GameStart.Prefab(name.ToString());
            foreach (string child in new string[] { "HEADER_TXT", "DESC_TXT" })
            {
                GameStart.Child(prefab, child, typeof(UILabel), typeof(NBUILocalize));
            }
            EngineLoop.AddPrefab("UI/Prefabs/POPUPS/" + name, prefab);
        }
        if (p_setup != null)
        {
            p_setup(account);
        }
        if (!GameStart.RunUntil(() => MainMenu.Instance != null && MainMenu.Instance.currScreen is HomeMenuScreen, 600))
        {
            throw new InvalidOperationException("The main menu was not reached");
        }
        if (!p_keepPromotion && GameStart.RunUntil(() => Popups().Any(p => p.m_popupName == UIPopupController.PopupName.PROMOTION_POPUP), 30))
        {
            Press("OnClose");
        }
        return account;
    }

    // A popup prefab as it is built: its root holds the popup's component, p_fields its editor references.
    public static T Popup<T>(UIPopupController.PopupName p_name, params string[] p_fields) where T : Component
    {
        GameObject prefab = GameStart.Prefab(p_name.ToString(), typeof(T));
        GameStart.Fields(prefab.GetComponent<T>(), p_fields);
        EngineLoop.AddPrefab("UI/Prefabs/POPUPS/" + p_name, prefab);
        return prefab.GetComponent<T>();
    }

    public static List<UIPopupController.Popup> Popups()
    {
        return GameStart.Get<List<UIPopupController.Popup>>(UIPopupController.Instance, "m_popupStack");
    }

    // The text key (or text) of the last popup the game asked for, or null when none is waiting.
    public static string ShownPopupText()
    {
        List<UIPopupController.Popup> stack = Popups();
        Transform desc = stack.Count == 0 ? null : stack[stack.Count - 1].m_popupObj.transform.FindChild("DESC_TXT");
        return desc == null ? null : desc.GetComponent<NBUILocalize>().Key;
    }

    // Presses the popup's button whose click reaches the popup controller (OnYes, OnNo, OnClose), once it is shown.
    public static void Press(string p_function)
    {
        GameStart.RunUntil(() => UIPopupController.Instance.currentPopup != null && UIPopupController.Instance.currentPopup.m_popupObj.active, 30);
        UIPopupController.Instance.SendMessage(p_function);
        EngineLoop.Step();
    }

    // A signed request from another player's client, with that player's session key.
    public static string PostAs(Account p_account, string p_path, params string[] p_fields)
    {
        if (p_account.SecretKey == string.Empty)
        {
            p_account.SecretKey = "key-" + p_account.ValladorId;
            p_account.KeyExpiry = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3600;
        }
        List<KeyValuePair<string, string>> form = new List<KeyValuePair<string, string>>();
        form.Add(new KeyValuePair<string, string>("vallador_id", p_account.ValladorId));
        form.Add(new KeyValuePair<string, string>("device_id", p_account.DeviceId));
        for (int i = 0; i < p_fields.Length; i += 2)
        {
            form.Add(new KeyValuePair<string, string>(p_fields[i], p_fields[i + 1]));
        }
        string ts = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
        string checksum = GameServer.Checksum(string.Join("|", form.Select(f => f.Value)) + "|" + ts, p_account.SecretKey);
        form.Add(new KeyValuePair<string, string>("ts", ts));
        form.Add(new KeyValuePair<string, string>("checksum", checksum));
        using (HttpClient client = new HttpClient())
        {
            return client.PostAsync(GameStart.Server.ServiceUrl + p_path, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
        }
    }
}
