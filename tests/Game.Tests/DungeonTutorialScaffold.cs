using UnityEngine;
using Xunit;

// The tutorial prefabs of the tutorial jobs, built as the assets hold them, and the tutorial on screen.
public static class DungeonTutorialScaffold
{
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

    static UISprite Sprite(GameObject p_parent, string p_name)
    {
        return GameStart.Child(p_parent, p_name, typeof(UISprite)).GetComponent<UISprite>();
    }
}
