using UnityEngine;
using Xunit;

// The event difficulty popup, built as the asset holds it, and the tutorial on screen.
public static class DungeonTutorialScaffold
{
    // The event difficulty popup: the text popup with its EventDifficultySelectionPopup, the easy, normal and hard buttons and
    // their texts.
    public static void EventDifficultyPopup()
    {
        GameObject prefab = GameStart.TextPopup(UIPopupController.PopupName.EVENT_DIFFICULTY_POPUP, typeof(EventDifficultySelectionPopup));
        EventDifficultySelectionPopup difficulty = prefab.GetComponent<EventDifficultySelectionPopup>();
        GameStart.Set(difficulty, "m_buttonMessages", new UIButtonMessage[] { Button(prefab, "BTN_EASY", "OnEasyClick"), Button(prefab, "BTN_NORMAL", "OnNormalClick"), Button(prefab, "BTN_HARD", "OnHardClick") });
        GameStart.Set(difficulty, "m_easy_btn_desc", GameStart.Label(prefab, "EASY_TXT"));
        GameStart.Set(difficulty, "m_normal_btn_desc", GameStart.Label(prefab, "NORMAL_TXT"));
        GameStart.Set(difficulty, "m_hard_btn_desc", GameStart.Label(prefab, "HARD_TXT"));
        MenuScaffold.Add(difficulty);
    }

    static UIButtonMessage Button(GameObject p_popup, string p_name, string p_function)
    {
        UIButton button = GameStart.Child(p_popup, p_name, typeof(UIButton), typeof(BoxCollider)).GetComponent<UIButton>();
        GameStart.Message(button, null, p_function);
        return button.GetComponent<UIButtonMessage>();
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
}
