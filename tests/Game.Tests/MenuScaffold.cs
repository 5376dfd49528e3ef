using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// Scaffolding of the main menu tests: clicks, screen switches, and the popups as their prefabs hold them.
public static class MenuScaffold
{
    public static void Click(Component p_button)
    {
        UICamera.Notify(p_button.gameObject, "OnClick", null);
    }

    public static void Click(GameObject p_button)
    {
        UICamera.Notify(p_button, "OnClick", null);
    }

    public static bool AtHome()
    {
        return MainMenu.Instance != null && MainMenu.Instance.currScreen is HomeMenuScreen;
    }

    // Runs until the home screen is up, closing the day's promotion popup the menu opens on entering (its
    // close button sends OnClose to the popup controller).
    public static bool Home()
    {
        bool home = GameStart.RunUntil(AtHome, 600);
        if (GameStart.RunUntil(() => UIPopupController.Instance.currentPopup != null, 5) && UIPopupController.Instance.currentPopup.m_popupName == UIPopupController.PopupName.PROMOTION_POPUP)
        {
            UIPopupController.Instance.SendMessage("OnClose");
        }
        return home;
    }

    // The player taps a bottom-bar button and the game loads that screen (whose Starts run a frame later).
    public static bool Open(MainMenu.Menu p_menu)
    {
        Click(MainMenu.Instance.bottomBar.m_buttons[(int)p_menu]);
        bool opened = GameStart.RunUntil(() => MainMenu.Instance.currScreenIndex == (int)p_menu, 300);
        EngineLoop.Step();
        return opened;
    }

    // Every popup prefab with the texts and buttons the popup code finds: HEADER_TXT and DESC_TXT labels, the
    // BTN_YES / BTN_NO / BTN_OK buttons sending OnYes / OnNo / OnClose to the popup controller.
    public static void Popups()
    {
        for (UIPopupController.PopupName name = 0; name < UIPopupController.PopupName.MAX; name++)
        {
            GameObject prefab = GameStart.Prefab(name.ToString());
            GameStart.Child(prefab, "HEADER_TXT", typeof(UILabel), typeof(NBUILocalize));
            GameStart.Child(prefab, "DESC_TXT", typeof(UILabel), typeof(NBUILocalize));
            GameStart.Child(prefab, "BTN_YES", typeof(UIButton), typeof(UIButtonMessage), typeof(BoxCollider)).GetComponent<UIButtonMessage>().functionName = "OnYes";
            GameStart.Child(prefab, "BTN_NO", typeof(UIButton), typeof(UIButtonMessage), typeof(BoxCollider)).GetComponent<UIButtonMessage>().functionName = "OnNo";
            GameStart.Child(prefab, "BTN_OK", typeof(UIButton), typeof(UIButtonMessage), typeof(BoxCollider)).GetComponent<UIButtonMessage>().functionName = "OnClose";
            EngineLoop.AddPrefab("UI/Prefabs/POPUPS/" + name, prefab);
        }
    }

    // The evolve result popup: the success mark, the item's info box, a close button, and one effect per material
    // count (its animation clip, the base's and each material's sprite and frame).
    public static EvolveLevelup EvolveLevelupPopup()
    {
        GameObject prefab = GameStart.Prefab(UIPopupController.PopupName.EVOLVE_LEVELUP.ToString(), typeof(EvolveLevelup));
        EvolveLevelup levelup = prefab.GetComponent<EvolveLevelup>();
        GameStart.Fields(levelup, "m_spriteSuccess");
        levelup.m_itemInfo = GameStart.ItemInfoOn(GameStart.Child(prefab, "ItemInfo", typeof(ItemInfo)));
        GameStart.Child(prefab, "BTN_OK", typeof(UIButton), typeof(UIButtonMessage), typeof(BoxCollider)).GetComponent<UIButtonMessage>().functionName = "OnClose";
        for (int i = 0; i < levelup.m_fxPrefabs.Length; i++)
        {
            GameObject fx = GameStart.Prefab("FusionFX" + i, typeof(FusionFX), typeof(Animation));
            fx.GetComponent<Animation>().clip = new AnimationClip();
            FusionFX effect = fx.GetComponent<FusionFX>();
            GameStart.Fields(effect, "baseSprite", "baseFrame");
            for (int j = 0; j <= i; j++)
            {
                effect.otherSprites[j] = GameStart.Child(fx, "Material" + j, typeof(UISprite)).GetComponent<UISprite>();
                effect.otherFrames[j] = GameStart.Child(fx, "Frame" + j, typeof(UISprite)).GetComponent<UISprite>();
            }
            levelup.m_fxPrefabs[i] = GameStart.Asset<FusionFX>(fx);
        }
        EngineLoop.AddPrefab("UI/Prefabs/POPUPS/" + prefab.name, prefab);
        return levelup;
    }

    static List<UIPopupController.Popup> Stack
    {
        get { return (List<UIPopupController.Popup>)typeof(UIPopupController).GetField("m_popupStack", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(UIPopupController.Instance); }
    }

    // The text key of the popup on screen (the first one waiting), or null.
    public static string PopupText()
    {
        if (Stack.Count == 0)
        {
            return null;
        }
        return Stack[0].m_popupObj.transform.FindChild("DESC_TXT").GetComponent<NBUILocalize>().Key;
    }

    // The player presses a button of the popup on screen.
    public static void Press(string p_button)
    {
        GameStart.RunUntil(() => UIPopupController.Instance.currentPopup != null, 30);
        Click(UIPopupController.Instance.currentPopup.m_popupObj.transform.FindChild(p_button).gameObject);
    }
}
