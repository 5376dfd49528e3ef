// The start's boot scenes beside the managers (the device boot's label, the logo splash, the title's scene) and
// the tutorial and cut-scene prefabs the code loads by path.
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class GameStart
{
    // The device boot scene: AndroidStartupScene, the label it shows the copy's progress on and its UI camera.
    static void CreateAndroidStartup()
    {
        GameObject root = Root("AndroidStartup", typeof(AndroidStartupScene));
        root.GetComponent<AndroidStartupScene>().m_description = Label(root, "Description");
        Child(root, "UICamera", typeof(Camera));
    }

    // The scene the logo splash names: the manager check and the title (SystemInit_Prefab, kept across the next load,
    // with the title screen it shows and its Vallador ID and version labels).
    static void CreateSystemInit()
    {
        GameObject system = Root("SystemInit_Prefab", typeof(DontDestroy), typeof(SystemInitScene), typeof(ServerCheck), typeof(TitleScreenUiReceiver));
        SystemInitScene init = system.GetComponent<SystemInitScene>();
        TitleScreenUiReceiver title = system.GetComponent<TitleScreenUiReceiver>();
        Set(init, "m_serverCheck", system.GetComponent<ServerCheck>());
        Set(init, "m_titleScreenScript", title);
        GameObject screen = Child(system, "TitleScreen");
        Set(title, "m_valladorID", Label(screen, "ValladorID"));
        Set(title, "m_versionNumber", Label(screen, "VersionNumber"));
        screen.SetActive(false);
        Set(init, "m_titleScreen", screen);
        title.m_nextScreen = "GameInit";
        Root("EntryPoint", typeof(EntryPointScene), typeof(TitleScreenBackButtonMapping)).GetComponent<EntryPointScene>().m_systemInitScript = init;
    }

    // The tutorial prefabs: each tutorial (Tutorial/Prefabs/<ASSET_PATH of the Subtitle table>: the tutorial class of
    // that name on an object tagged "Tutorial"), the mascot, the subtitle (its text label, the mascot's place and the
    // overlay), the pointing hand, the instruction box, the second combat's invisible button, monster and battle logic,
    // and the label the power move hint copies.
    static void AddTutorialPrefabs()
    {
        List<KeyValuePair<string, GameObject>> prefabs = new List<KeyValuePair<string, GameObject>>();
        foreach (string name in new string[] { "FirstCombatTutorial", "GachaTutorial", "GachaPremiumTutorial", "InventoryTutorial", "SecondCombatPreTutorial",
            "SecondCombatTutorial", "FusionTutorial", "ThirdCombatTutorial", "FourthCombatTutorial", "AfterEnterNameTutorial", "FirstRewardsTutorial", "PetTutorial" })
        {
            Prefab(prefabs, "Tutorial/Prefabs/" + name, typeof(Tutorial).Assembly.GetType(name)).tag = "Tutorial";
        }
        Prefab(prefabs, "Mascot/TutorialMascot", typeof(Animation));

        GameObject subtitle = Prefab(prefabs, "UI/Prefabs/Generic/Ocha Subtitle", typeof(BoxCollider), typeof(SubtitlePopup));
        SubtitlePopup popup = subtitle.GetComponent<SubtitlePopup>();
        popup.m_subtitle = Child(subtitle, "Subtitle", typeof(UILabel), typeof(NBUILocalize)).GetComponent<NBUILocalize>();
        popup.m_offset = Child(subtitle, "Offset").transform;
        popup.m_anchor = Child(subtitle, "Anchor", typeof(UIAnchor)).GetComponent<UIAnchor>();
        popup.m_spriteOverlay = Child(subtitle, "Overlay", typeof(UISprite)).GetComponent<UISprite>();
        Child(popup.m_offset.gameObject, "Mascot", typeof(Animation)).GetComponent<Animation>().AddClip(new AnimationClip(), "Talk");

        GameObject hand = Prefab(prefabs, "Tutorial/Prefabs/Tutorial Pointing Hand", typeof(PointingHand));
        Child(hand, "Hand", typeof(UISprite));

        GameObject box = Prefab(prefabs, "Tutorial/Prefabs/Instruction Box", typeof(UIAnchor), typeof(InstructionBox));
        InstructionBox instruction = box.GetComponent<InstructionBox>();
        instruction.m_container = Child(box, "Container").transform;
        instruction.m_label = Child(instruction.m_container.gameObject, "Label", typeof(UILabel), typeof(NBUILocalize)).GetComponent<UILabel>();

        Prefab(prefabs, "Tutorial/Prefabs/Invisible Button", typeof(BoxCollider), typeof(UIButtonMessage));
        MonsterPrefab(prefabs, "Bull", "BullTutorial", typeof(Monster), typeof(TutorialMonsterAi), "AttackPoint_LHoof", "AttackPoint_RHoof", "AttackPoint_Horn");
        Prefab(prefabs, "Tutorial/Prefabs/SecondCombatTutorialLogic_Prefab", typeof(PlayerAttackLogic), typeof(CombatTutorialPlayerDamageLogic), typeof(SecondCombatTutorialMonsterDamageLogic), typeof(BlockSystem), typeof(DodgeSystem));
        Prefab(prefabs, "UI/Prefabs/Generic/UILabel", typeof(UILabel));
        foreach (KeyValuePair<string, GameObject> prefab in prefabs)
        {
            EngineLoop.AddPrefab(prefab.Key, prefab.Value);
        }
    }

    // The cut-scenes CutsceneController loads for the data's monsters (the bull's and shark's intro and death), the
    // friend assists of the items' assist skills, the wolf armour set's skill (the player's and a friend's) and the first
    // combat tutorial's opening; the monster looks on idle in those that are not its own.
    static void AddCutscenePrefabs(List<KeyValuePair<string, GameObject>> p_prefabs)
    {
        CutscenePrefab(p_prefabs, "Cutscenes/Monsters/Prefabs/Cutscene_BossIntro_Mob01_Bull", "Intro");
        CutscenePrefab(p_prefabs, "Cutscenes/Monsters/Prefabs/Cutscene_MobDeath_S_Bull", "Death");
        CutscenePrefab(p_prefabs, "Cutscenes/Monsters/Prefabs/Cutscene_BossIntro_Mob13_Shark", "Intro");
        CutscenePrefab(p_prefabs, "Cutscenes/Monsters/Prefabs/Cutscene_MobDeath_M_Shark", "Death");
        foreach (string path in new string[] { "FriendAssists/Cutscene_Attack_Damage", "FriendAssists/Cutscene_Buff_Critical", "FriendAssists/Cutscene_Buff_Damage",
            "FriendAssists/Cutscene_Heal", "FriendAssists/Cutscene_Buff_Stun", "Players/Cutscene_ ArmorAssit_Player (Wolf)", "FriendAssists/Cutscene_ ArmorAssit_Friend (Wolf)",
            "Tutorial/Cutscene_Tutorial01" })
        {
            CutscenePrefab(p_prefabs, "Cutscenes/" + path, "Idle_01");
        }
    }
}
