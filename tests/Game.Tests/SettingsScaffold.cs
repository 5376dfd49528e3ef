using System;
using System.IO;
using System.Text.Json.Nodes;
using UnityEngine;

// The popup prefabs of the settings jobs as their assets hold them, the game's next start on the device, a changed
// server catalog, and the back key.
public static class SettingsScaffold
{
    // The volume popup: its sliders, mute and vibrate buttons (label and sprite) and close button, all answered by its panel.
    public static void VolumePopup()
    {
        SettingsMenuPanel panel = MenuScaffold.Popup<SettingsMenuPanel>(UIPopupController.PopupName.VOLUME_SETTING_POPUP);
        GameObject popup = panel.gameObject;
        GameObject mute = Button(popup, "MuteButton", popup, "OnMuteClick");
        GameObject vibrate = Button(popup, "VibrateButton", popup, "OnVibrateClick");
        GameStart.Set(panel, "m_muteOnOffBtnText", Label(mute));
        GameStart.Set(panel, "m_muteBtnTex", GameStart.Child(mute, "Background", typeof(UISprite)).GetComponent<UISprite>());
        GameStart.Set(panel, "m_vibrateBtnText", Label(vibrate));
        GameStart.Set(panel, "m_vibrateBtnTex", GameStart.Child(vibrate, "Background", typeof(UISprite)).GetComponent<UISprite>());
        GameStart.Set(panel, "m_musicSlider", Slider(popup, "MusicSlider", "OnMusicSliderChange"));
        GameStart.Set(panel, "m_sfxSlider", Slider(popup, "SfxSlider", "OnSfxSliderChange"));
        Button(popup, "CloseButton", popup, "OnClose");
        MenuScaffold.Add(panel);
    }

    // The popup root shows the volume popup (no screen in the game asks for it) and the player sees it.
    public static SettingsMenuPanel ShowVolumePopup()
    {
        UIPopupController.Instance.ShowVolumeSettingPopup();
        GameStart.RunUntil(() => MenuScaffold.Shown() != null, 30);
        return MenuScaffold.Shown().GetComponent<SettingsMenuPanel>();
    }

    static UISlider Slider(GameObject p_page, string p_name, string p_function)
    {
        UISlider slider = GameStart.Child(p_page, p_name, typeof(UISlider), typeof(BoxCollider)).GetComponent<UISlider>();
        slider.eventReceiver = p_page;
        slider.functionName = p_function;
        return slider;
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
    static GameObject Button(GameObject p_parent, string p_name, GameObject p_target, string p_function)
    {
        GameObject button = GameStart.Child(p_parent, p_name, typeof(UIButton), typeof(BoxCollider));
        GameStart.Message(button.transform, p_target, p_function);
        GameStart.Child(button, "Label", typeof(UILabel), typeof(NBUILocalize));
        return button;
    }

    static UILabel Label(GameObject p_button)
    {
        return p_button.transform.Find("Label").GetComponent<UILabel>();
    }

    public static void PressBack()
    {
        Input.SetKey(KeyCode.Escape, true);
        EngineLoop.Step();
        Input.SetKey(KeyCode.Escape, false);
    }
}
