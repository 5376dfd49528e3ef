using UnityEngine;
using Xunit;

// The tutorial on screen and its subtitle.
public static class DungeonTutorialScaffold
{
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
