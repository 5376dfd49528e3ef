using System;
using System.Collections.Generic;
using StandInServer;
using UnityEngine;

// Shared steps of the battle tests: a returning player enters a dungeon the way the dungeon screen does
// (the ally chosen from the allies list, DungeonManager's DungeonStart on the server, then the PreloadBattle
// scene), taps the monster, slashes.
public static class BattleScaffold
{
    public static BattleManager Battle { get { return SingletonComponent<BattleManager>.Instance; } }
    public static Player Player { get { return SingletonComponent<StageManager>.Instance.PlayerObject.GetComponent<Player>(); } }
    public static Monster Monster { get { return SingletonComponent<StageManager>.Instance.EnemyObject.GetComponent<Monster>(); } }

    public static Account EnterDungeon(string p_folder, string p_dungeonId, Action<Account> p_account = null)
    {
        Account account = GameStart.BeginReturningPlayer(p_folder);
        if (p_account != null)
        {
            p_account(account);
        }
        GameStart.RunUntil(() => MainMenu.Instance != null && MainMenu.Instance.currScreen is HomeMenuScreen && CurrentPopup != null, 1500);
        if (CurrentPopup != null)
        {
            Click("BTN_OK");
            GameStart.RunUntil(() => CurrentPopup == null, 100);
        }
        ChooseAlly();
        DungeonManager dungeons = SingletonComponent<DungeonManager>.Instance;
        dungeons.CurrentDungeon = dungeons.GetDungeonData(p_dungeonId);
        dungeons.StartDungeonOnline(p_handle => SingletonComponent<GameManager>.Instance.LoadScene("PreloadBattle"), null);
        EngineLoop.RunUntil(() => Application.loadedLevelName == "BattleView" && Battle != null && Battle.state == BattleManager.State.Intro, 600);
        return account;
    }

    // The ally choice of the friend select panel: the allies list from the server, its first ally handed to the battle
    // as the player's tap on its cell does (none when the list is empty).
    static void ChooseAlly()
    {
        SocialManager social = SingletonComponent<SocialManager>.Instance;
        ServiceResponseCodes? code = null;
        social.RefreshAlliesList(p_code => code = p_code, p_code => code = p_code);
        GameStart.RunUntil(() => code != null, 100);
        List<Models.FriendAccountDetails> allies = social.GetAlliesList(3);
        if (allies.Count > 0)
        {
            SingletonComponent<PlayerDataManager>.Instance.SetFriendDataFromServer(social.ServerFriendToPlayerData(allies[0]), null);
        }
    }

    public static UIPopupController.Popup CurrentPopup
    {
        get { return UIPopupController.Instance.currentPopup; }
    }

    // A button of the popup on show, clicked.
    public static void Click(string p_button)
    {
        UICamera.Notify(CurrentPopup.m_popupObj.transform.FindChild(p_button).gameObject, "OnClick", null);
    }

    // The monster hits hard until the player is down and the battle offers its retry popup.
    public static bool Die()
    {
        Monster.Data.MinAttack = Monster.Data.MaxAttack = 100000f;
        return EngineLoop.RunUntil(() => CurrentPopup != null && CurrentPopup.m_popupName == UIPopupController.PopupName.DEATHRETRY_POPUP, 900);
    }

    // The player taps the monster on the encounter panel; the battle starts after its announcement.
    public static bool Engage()
    {
        EngineLoop.RunUntil(() => GameObject.Find("TapMonster") != null, 600);
        UICamera.Notify(GameObject.Find("TapMonster"), "OnClick", null);
        return EngineLoop.RunUntil(() => Battle.state == BattleManager.State.Battle, 300);
    }

    // A strong player wins the fight, taps through the results and presses continue.
    public static void WinBattle()
    {
        Engage();
        Player.Data.MinAttack = Player.Data.MaxAttack = 2000f;
        SlashUntilOver(40);
        EngineLoop.RunUntil(() => Battle.state == BattleManager.State.PostBattle, 900);
        Continue();
    }

    // The player taps through the results and presses continue.
    public static void Continue()
    {
        UICamera.Notify(Results().m_continueBtn, "OnClick", null);
    }

    // The player taps through the results until their buttons show.
    public static BattleCompleteScreen Results()
    {
        BattleCompleteScreen results = (BattleCompleteScreen)UnityEngine.Object.FindObjectOfType(typeof(BattleCompleteScreen));
        EngineLoop.Run(5);
        Input.SetMouseButton(0, true);
        EngineLoop.Step();
        Input.SetMouseButton(0, false);
        EngineLoop.RunUntil(() => results.m_continueBtn.activeInHierarchy, 300);
        return results;
    }

    // A HUD button (dodge, block) is pressed for a few frames and let go.
    public static void Tap(string p_button)
    {
        Input.SetMouseButton(0, true);
        UICamera.Notify(GameObject.Find(p_button), "OnPress", true);
        EngineLoop.Run(3);
        Input.SetMouseButton(0, false);
        UICamera.Notify(GameObject.Find(p_button), "OnPress", false);
        EngineLoop.Run(3);
    }

    // A key goes down for one frame (the keyboard slash PlayerController reads), then p_frames pass.
    public static void Press(KeyCode p_key, int p_frames)
    {
        Input.SetKey(p_key, true);
        EngineLoop.Step();
        Input.SetKey(p_key, false);
        EngineLoop.Run(p_frames);
    }

    // Slashes until the battle leaves the fight or the cap of slashes is reached.
    public static void SlashUntilOver(int p_maxSlashes)
    {
        for (int i = 0; i < p_maxSlashes && Battle.state == BattleManager.State.Battle; i++)
        {
            Press(KeyCode.W, 9);
        }
    }

    // The damage events of one kind, recorded while the action runs.
    public static List<DamageData> Record(string p_message, Action p_action)
    {
        List<DamageData> list = new List<DamageData>();
        Callback<DamageData> record = p_damage => list.Add(new DamageData { rawDamage = p_damage.rawDamage, finalDamage = p_damage.finalDamage, damageType = p_damage.damageType });
        Messenger<DamageData>.AddListener(p_message, record);
        p_action();
        Messenger<DamageData>.RemoveListener(p_message, record);
        return list;
    }
}
