using System;
using System.Collections.Generic;
using System.Reflection;
using StandInServer;
using UnityEngine;
using Xunit;

// What the popup and tutorial prefabs of the dungeon, event and tutorial jobs hold, built as the start builds a scene.
public static class DungeonTutorialScaffold
{
    // Boots a returning player (with the popup prefabs; p_setup changes the account first)
    // to the home screen; the player closes the promotion the menu may open with.
    public static Account BeginAtMainMenu(string p_folder, Action<Account> p_setup = null)
    {
        Account account = GameStart.BeginReturningPlayer(p_folder);
        Popups();
        if (p_setup != null)
        {
            p_setup(account);
        }
        Assert.True(GameStart.RunUntil(() => MainMenu.Instance != null && MainMenu.Instance.currScreen is HomeMenuScreen && !SingletonComponent<GameManager>.Instance.IsLoadingScene(), 900));
        if (GameStart.RunUntil(() => UIPopupController.Instance.currentPopup != null, 30))
        {
            Assert.Equal(UIPopupController.PopupName.PROMOTION_POPUP, UIPopupController.Instance.currentPopup.m_popupName);
            ClickPopup("BTN_OK");
            Assert.True(GameStart.RunUntil(() => UIPopupController.Instance.currentPopup == null, 100));
        }
        return account;
    }

    // The popup prefabs (UI/Prefabs/POPUPS/<PopupName>), each with the header and text labels the popup controller
    // fills; register them right after Begin, before the popup root loads any.
    public static void Popups()
    {
        for (UIPopupController.PopupName name = 0; name < UIPopupController.PopupName.MAX; name++)
        {
            GameObject prefab = GameStart.Prefab(name.ToString());
            foreach (string child in new string[] { "HEADER_TXT", "DESC_TXT" })
            {
                GameStart.Child(prefab, child, typeof(UILabel), typeof(NBUILocalize));
            }
            Button(prefab, "BTN_YES", null, "OnYes");
            Button(prefab, "BTN_NO", null, "OnNo");
            Button(prefab, "BTN_OK", null, "OnClose");
            if (name == UIPopupController.PopupName.EVENT_DIFFICULTY_POPUP)
            {
                EventDifficultySelectionPopup difficulty = prefab.AddComponent<EventDifficultySelectionPopup>();
                GameStart.Set(difficulty, "m_buttonMessages", new UIButtonMessage[] { Button(prefab, "BTN_EASY", null, "OnEasyClick").GetComponent<UIButtonMessage>(),
                    Button(prefab, "BTN_NORMAL", null, "OnNormalClick").GetComponent<UIButtonMessage>(), Button(prefab, "BTN_HARD", null, "OnHardClick").GetComponent<UIButtonMessage>() });
                GameStart.Set(difficulty, "m_easy_btn_desc", GameStart.Label(prefab, "EASY_TXT"));
                GameStart.Set(difficulty, "m_normal_btn_desc", GameStart.Label(prefab, "NORMAL_TXT"));
                GameStart.Set(difficulty, "m_hard_btn_desc", GameStart.Label(prefab, "HARD_TXT"));
            }
            EngineLoop.AddPrefab("UI/Prefabs/POPUPS/" + name, prefab);
        }
    }

    // The tutorial prefabs (Tutorial/Prefabs/<ASSET_PATH of the Subtitle table>: the tutorial class of that name on an
    // object tagged "Tutorial"), the subtitle with its text label, the pointing hand and the instruction box.
    public static void TutorialPrefabs()
    {
        foreach (string name in new string[] { "FirstCombatTutorial", "GachaTutorial", "GachaPremiumTutorial", "InventoryTutorial", "SecondCombatPreTutorial",
            "SecondCombatTutorial", "FusionTutorial", "ThirdCombatTutorial", "FourthCombatTutorial", "AfterEnterNameTutorial", "FirstRewardsTutorial", "PetTutorial" })
        {
            GameObject tutorial = GameStart.Prefab(name, typeof(Tutorial).Assembly.GetType(name));
            tutorial.tag = "Tutorial";
            EngineLoop.AddPrefab("Tutorial/Prefabs/" + name, tutorial);
        }

        GameObject subtitle = GameStart.Prefab("Ocha Subtitle", typeof(BoxCollider), typeof(SubtitlePopup));
        SubtitlePopup popup = subtitle.GetComponent<SubtitlePopup>();
        popup.m_subtitle = GameStart.Child(subtitle, "Subtitle", typeof(UILabel), typeof(NBUILocalize)).GetComponent<NBUILocalize>();
        popup.m_offset = GameStart.Child(subtitle, "Offset").transform;
        popup.m_anchor = GameStart.Child(subtitle, "Anchor", typeof(UIAnchor)).GetComponent<UIAnchor>();
        popup.m_spriteOverlay = Sprite(subtitle, "Overlay");
        EngineLoop.AddPrefab("UI/Prefabs/Generic/Ocha Subtitle", subtitle);

        GameObject hand = GameStart.Prefab("Tutorial Pointing Hand", typeof(PointingHand));
        Sprite(hand, "Hand");
        EngineLoop.AddPrefab("Tutorial/Prefabs/Tutorial Pointing Hand", hand);

        GameObject box = GameStart.Prefab("Instruction Box", typeof(UIAnchor), typeof(InstructionBox));
        InstructionBox instruction = box.GetComponent<InstructionBox>();
        instruction.m_container = GameStart.Child(box, "Container").transform;
        instruction.m_label = GameStart.Child(instruction.m_container.gameObject, "Label", typeof(UILabel), typeof(NBUILocalize)).GetComponent<UILabel>();
        EngineLoop.AddPrefab("Tutorial/Prefabs/Instruction Box", box);
    }

    // The tutorial on screen (the object tagged "Tutorial"), or null.
    public static Tutorial CurrentTutorial()
    {
        GameObject go = GameObject.FindGameObjectWithTag("Tutorial");
        return go == null ? null : go.GetComponent<Tutorial>();
    }

    // The text the tutorial's subtitle shows; a first tap completes the typing, a second one closes it.
    public static string TapSubtitle()
    {
        SubtitlePopup subtitle = null;
        Assert.True(GameStart.RunUntil(() => (subtitle = UnityEngine.Object.FindObjectOfType(typeof(SubtitlePopup)) as SubtitlePopup) != null, 60));
        UICamera.Notify(subtitle.gameObject, "OnPress", true);
        UICamera.Notify(subtitle.gameObject, "OnPress", false);
        GameStart.RunUntil(() => false, 5);
        string text = subtitle.m_subtitle.GetComponent<UILabel>().text;
        UICamera.Notify(subtitle.gameObject, "OnPress", true);
        UICamera.Notify(subtitle.gameObject, "OnPress", false);
        GameStart.RunUntil(() => false, 1);
        return text;
    }

    // Clicks a button (BTN_YES, BTN_NO or BTN_OK) of the popup on screen.
    public static void ClickPopup(string p_button)
    {
        UICamera.Notify(UIPopupController.Instance.currentPopup.m_popupObj.transform.FindChild(p_button).gameObject, "OnClick", null);
    }

    // The text key of the popup the game asked for last, or null when none is waiting.
    public static string ShownPopupText()
    {
        List<UIPopupController.Popup> stack = (List<UIPopupController.Popup>)typeof(UIPopupController).GetField("m_popupStack", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(UIPopupController.Instance);
        if (stack.Count == 0)
        {
            return null;
        }
        return stack[stack.Count - 1].m_popupObj.transform.FindChild("DESC_TXT").GetComponent<NBUILocalize>().Key;
    }

    public static GameObject Button(GameObject p_parent, string p_name, GameObject p_target, string p_function)
    {
        GameObject button = GameStart.Child(p_parent, p_name, typeof(UIButton), typeof(UIButtonMessage), typeof(BoxCollider));
        button.GetComponent<UIButtonMessage>().target = p_target;
        button.GetComponent<UIButtonMessage>().functionName = p_function;
        return button;
    }

    static UISprite Sprite(GameObject p_parent, string p_name)
    {
        return GameStart.Child(p_parent, p_name, typeof(UISprite)).GetComponent<UISprite>();
    }
}
