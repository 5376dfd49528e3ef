using System;
using System.IO;
using System.Text.Json.Nodes;
using UnityEngine;

// What the popup root and the popup prefabs of the settings, exit and notification jobs hold, built as a scene and
// its prefabs would hold them.
public static class SettingsScaffold
{
    // The text popups: header, text and the buttons whose clicks the popup root answers (OnYes, OnNo, OnClose).
    public static void TextPopups()
    {
        foreach (UIPopupController.PopupName name in new UIPopupController.PopupName[] { UIPopupController.PopupName.INFO_POPUP, UIPopupController.PopupName.OK_POPUP })
        {
            GameObject prefab = GameStart.Prefab(name.ToString());
            GameStart.Child(prefab, "HEADER_TXT", typeof(UILabel), typeof(NBUILocalize));
            GameStart.Child(prefab, "DESC_TXT", typeof(UILabel), typeof(NBUILocalize));
            Button(prefab, "BTN_YES", null, "OnYes");
            Button(prefab, "BTN_NO", null, "OnNo");
            Button(prefab, "BTN_OK", null, "OnClose");
            EngineLoop.AddPrefab("UI/Prefabs/POPUPS/" + name, prefab);
        }
    }

    // The pause popup (settings and combo tabs, exit and resume buttons sending OnNo and OnYes, their labels, the title)
    // and the settings page it creates: the music and effect sliders telling the page of a change, mute and vibrate.
    public static void PausePopup()
    {
        GameObject page = GameStart.Prefab("SettingsPage", typeof(BattlePauseSettingsPage));
        BattlePauseSettingsPage settings = page.GetComponent<BattlePauseSettingsPage>();
        GameObject mute = Button(page, "MuteButton", page, "OnMuteBtnClick");
        GameStart.Set(settings, "m_muteBtnText", Label(mute));
        GameStart.Set(settings, "m_muteBtnTex", GameStart.Child(mute, "Background", typeof(UISprite)).GetComponent<UISprite>());
        GameStart.Set(settings, "m_vibrateBtnText", Label(Button(page, "VibrateButton", page, "OnVibrateBtnClick")));
        GameStart.Set(settings, "m_musicSlider", Slider(page, "MusicSlider", "OnMusicSliderChange"));
        GameStart.Set(settings, "m_sfxSlider", Slider(page, "SfxSlider", "OnSfxSliderChange"));

        GameObject popup = GameStart.Prefab(UIPopupController.PopupName.BATTLE_PAUSE_POPUP.ToString(), typeof(BattlePausePopup));
        BattlePausePopup pause = popup.GetComponent<BattlePausePopup>();
        GameStart.Set(pause, "m_settingPageTemplate", GameStart.Asset<BattlePauseSettingsPage>(page).gameObject);
        GameStart.Set(pause, "m_settingsTabBtn", GameStart.Child(popup, "SettingsTab", typeof(PauseTabBtn), typeof(UIButtonMessage), typeof(BoxCollider)).GetComponent<PauseTabBtn>());
        GameStart.Set(pause, "m_comboTabBtn", GameStart.Child(popup, "ComboTab", typeof(PauseTabBtn), typeof(UIButtonMessage), typeof(BoxCollider)).GetComponent<PauseTabBtn>());
        pause.m_exitBtn = Button(popup, "BTN_EXIT", null, "OnNo").GetComponent<UIButton>();
        pause.m_resumeBtn = Button(popup, "BTN_RESUME", null, "OnYes").GetComponent<UIButton>();
        GameStart.Set(pause, "m_exitBtnText", Label(pause.m_exitBtn.gameObject));
        GameStart.Set(pause, "m_resumeBtnText", Label(pause.m_resumeBtn.gameObject));
        GameStart.Set(pause, "m_title", GameStart.Label(popup, "Title"));
        EngineLoop.AddPrefab("UI/Prefabs/POPUPS/" + UIPopupController.PopupName.BATTLE_PAUSE_POPUP, popup);
    }

    // The volume popup: its sliders, mute and vibrate buttons (label and sprite) and close button, all answered by its panel.
    public static void VolumePopup()
    {
        GameObject popup = GameStart.Prefab(UIPopupController.PopupName.VOLUME_SETTING_POPUP.ToString(), typeof(SettingsMenuPanel));
        SettingsMenuPanel panel = popup.GetComponent<SettingsMenuPanel>();
        GameObject mute = Button(popup, "MuteButton", popup, "OnMuteClick");
        GameObject vibrate = Button(popup, "VibrateButton", popup, "OnVibrateClick");
        GameStart.Set(panel, "m_muteOnOffBtnText", Label(mute));
        GameStart.Set(panel, "m_muteBtnTex", GameStart.Child(mute, "Background", typeof(UISprite)).GetComponent<UISprite>());
        GameStart.Set(panel, "m_vibrateBtnText", Label(vibrate));
        GameStart.Set(panel, "m_vibrateBtnTex", GameStart.Child(vibrate, "Background", typeof(UISprite)).GetComponent<UISprite>());
        GameStart.Set(panel, "m_musicSlider", Slider(popup, "MusicSlider", "OnMusicSliderChange"));
        GameStart.Set(panel, "m_sfxSlider", Slider(popup, "SfxSlider", "OnSfxSliderChange"));
        Button(popup, "CloseButton", popup, "OnClose");
        EngineLoop.AddPrefab("UI/Prefabs/POPUPS/" + UIPopupController.PopupName.VOLUME_SETTING_POPUP, popup);
    }

    // The popup root shows the volume popup (no screen in the game asks for it) and the player sees it.
    public static SettingsMenuPanel ShowVolumePopup()
    {
        UIPopupController.Instance.ShowVolumeSettingPopup();
        GameStart.RunUntil(() => ShownPopup() != null, 30);
        return ShownPopup().GetComponent<SettingsMenuPanel>();
    }

    // The main menu scene's back-key mapping, and the popup root's camera it reads when it wakes.
    public static BackButtonMapping BackKeyMapping()
    {
        UIPopupController popups = UIPopupController.Instance;
        GameStart.Set(popups, "m_popupCamera", GameStart.Child(popups.gameObject, "PopupCamera", typeof(Camera), typeof(UICamera)).GetComponent<Camera>());
        GameObject go = new GameObject("BackButtonMapping");
        go.SetActive(false);
        BackButtonMapping mapping = go.AddComponent<BackButtonMapping>();
        mapping.m_mainMenuObject = MainMenu.Instance;
        mapping.m_backButtons = new GameObject[0];
        go.SetActive(true);
        return mapping;
    }

    static UISlider Slider(GameObject p_page, string p_name, string p_function)
    {
        UISlider slider = GameStart.Child(p_page, p_name, typeof(UISlider), typeof(BoxCollider)).GetComponent<UISlider>();
        slider.eventReceiver = p_page;
        slider.functionName = p_function;
        return slider;
    }

    // The diamonds-received popup and the label it fills.
    public static void DiamondPopup()
    {
        GameObject prefab = GameStart.Prefab(UIPopupController.PopupName.DIAMOND_OK_POPUP.ToString());
        GameStart.Child(prefab, "NumOfDiamond", typeof(UILabel));
        Button(prefab, "BTN_OK", null, "OnClose");
        EngineLoop.AddPrefab("UI/Prefabs/POPUPS/" + UIPopupController.PopupName.DIAMOND_OK_POPUP, prefab);
    }

    // The offer-wall bridge a scene holds.
    public static Metaps Metaps()
    {
        return new GameObject("Metaps").AddComponent<Metaps>();
    }

    // A copy of the server stand-in's catalog with one game setting changed.
    public static string Catalog(string p_folder, string p_setting, int p_value)
    {
        JsonNode catalog = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "catalog.json")));
        catalog["game_settings"][p_setting] = p_value;
        string path = Path.Combine(p_folder, "catalog.json");
        File.WriteAllText(path, catalog.ToJsonString());
        return path;
    }

    // The game's next start on this device: a new process finds the same files, while the files the old objects still
    // hold open (DLC keeps loaded files open) stay with the old one; so the next start runs on a copy of the data folder.
    public static string NextStart(string p_folder)
    {
        GameStart.End();
        EngineLoop.Reset();
        string next = Path.Combine(p_folder, "next");
        foreach (string file in Directory.GetFiles(p_folder, "*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(next, Path.GetRelativePath(p_folder, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        return next;
    }

    // A button with its label; its click sends p_function to p_target.
    public static GameObject Button(GameObject p_parent, string p_name, GameObject p_target, string p_function)
    {
        GameObject button = GameStart.Child(p_parent, p_name, typeof(UIButton), typeof(UIButtonMessage), typeof(BoxCollider));
        button.GetComponent<UIButtonMessage>().target = p_target;
        button.GetComponent<UIButtonMessage>().functionName = p_function;
        GameStart.Child(button, "Label", typeof(UILabel), typeof(NBUILocalize));
        return button;
    }

    static UILabel Label(GameObject p_button)
    {
        return p_button.transform.Find("Label").GetComponent<UILabel>();
    }

    // The player closes the popups the menu shows on arrival (the day's promotions).
    public static void ClosePopups()
    {
        while (GameStart.RunUntil(() => ShownPopup() != null, 5))
        {
            UIPopupController.Instance.CloseCurrentPopup();
        }
    }

    // The popup the popup root shows now, or null.
    public static GameObject ShownPopup()
    {
        UIPopupController.Popup popup = UIPopupController.Instance.currentPopup;
        return popup == null ? null : popup.m_popupObj;
    }

    public static void Click(GameObject p_popup, string p_button)
    {
        UICamera.Notify(p_popup.transform.FindChild(p_button).gameObject, "OnClick", null);
    }

    public static void PressBack()
    {
        Input.SetKey(KeyCode.Escape, true);
        EngineLoop.Step();
        Input.SetKey(KeyCode.Escape, false);
    }
}
