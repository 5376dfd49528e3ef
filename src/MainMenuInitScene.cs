/*
 * Prepares the main menu after a battle or the intro. If the first combat tutorial step is not
 * complete, it shows a popup whose OK starts a new online dungeon session instead. Otherwise it
 * swaps battle sounds and atlases for the menu ones, may run the daily promotion, and builds the
 * player's main menu template. A chain of callbacks follows: template ready, inventory visuals
 * loaded, dungeon chest rewards added, announcements fetched, and finally nextScreen is loaded. If
 * dungeon preparation succeeds, a PreloadBattle object is created; if it fails, a popup retries
 * the same preparation.
 */
using UnityEngine;
using Models;

/// <summary>
/// Controller for the 'main menu init scene'.
/// </summary>
public class MainMenuInitScene : MonoBehaviour
{
    /// <summary>
    /// GoToMainMenu passes this scene name to LoadScene unchanged once announcements return; it is
    /// empty unless set on the component.
    /// </summary>
    public string nextScreen = string.Empty;

    void Start()
    {
        if (!SingletonComponent<TutorialManager>.Instance.IsCompleted(Tutorial.State.Combat1))
        {
            UIPopupController.Instance.ShowOKPopupMSG("common_info", "tutorial_firstcombat_incomplete",
                                                    GoToTutorial);
            // Returning here skips all unloading, loading and template creation below, and the
            // popup's OK leads towards battle instead of the menu.
            return;
        }

        NBProfiler.EndTask("[LOAD_MAINMENU_INIT]");
        NBProfiler.PrintUsedHeap("[MAINMENU_INIT]");
        NBProfiler.BeginTask("[MAINMENU_INIT][START]");

        // Battle sounds, the battle screen, the character cache and the battle atlases are
        // released before the menu playlist and atlases are loaded.
        UnloadBattle();

        LoadMenu();

        // The daily bonus runs only when a tutorial manager exists and is disabled.
        if (null != SingletonComponent<TutorialManager>.Instance
            && !SingletonComponent<TutorialManager>.Instance.enabled)//No daily login bonus in the tutorial.
        {
            CallDailyLoginBonus();
        }

        // InitItemVisual runs once the template exists and starts the callback chain that ends in
        // GoToMainMenu.
        SingletonComponent<StageManager>.Instance.CreatePlayerMainMenuTemplate(InitItemVisual);

        if (SingletonComponent<TutorialManager>.Instance)
        {
            SingletonComponent<TutorialManager>.Instance.EndSubtitle();
        }
    }

    private void OnPrepareBattlesSuccess(Services.ServiceHandle p_handle)
    {
        // A bare GameObject with PreloadBattle added; the battle loading happens in that
        // component's Start, so no reference to it is kept.
        GameObject obj = new GameObject();
        obj.AddComponent<global::PreloadBattle>();
    }

    private void OnPrepareBattlesFail(Services.ServiceHandle p_handle, string p_error)
    {
        UIPopupController.Instance.HideLoadingPopup(true);

        Dbg.LogError(" Failed to start Battle : " + ServiceCalls.ServiceCallUtils.GetErrorMessage(p_handle), Dbg.NBLogType.COMMON_ERROR);

        if (p_handle == null)
        {
            // A null handle gets the generic error with code 0. Every retry here calls
            // GoToTutorial, which makes a new session ID before calling the service again.
            UIPopupController.Instance.ShowServerGenericError(GoToTutorial, 0);
        }
        else if (p_handle.IsNoInternet())
        {
            UIPopupController.Instance.ShowNoNetMessage(GoToTutorial);
        }
        else
        {
            switch ((ServiceResponseCodes)p_handle.nReturnCode)
            {
                // Not enough stamina shows a plain OK popup with no retry, and refreshes the
                // stamina display when a main menu instance exists.
                case ServiceResponseCodes.EXCEPTION_DUNGEON_NOT_ENOUGH_STAMINA:
                    UIPopupController.Instance.ShowOKPopupMSG("common_info",
                                                            "dungeon_prompt_not_enough_stamina");
                    if (null != MainMenu.Instance)
                        MainMenu.Instance.RefreshStamina();
                    break;
                case ServiceResponseCodes.EXCEPTION_DUNGEON_NOT_ENOUGH_SHIELD:
                    UIPopupController.Instance.ShowInsufficientShield(GoToTutorial);
                    break;
                default:
                    UIPopupController.Instance.ShowServerGenericError(GoToTutorial, p_handle.nReturnCode);
                    break;
            }
        }
    }

    void GoToTutorial()
    {
        SingletonComponent<DungeonManager>.Instance.GenerateNewSessionID();
        SingletonComponent<DungeonManager>.Instance.StartDungeonEventOnline(OnPrepareBattlesSuccess,
                                                                            OnPrepareBattlesFail);
    }

    void UnloadBattle()
    {
        NBProfiler.BeginTask("[UNLOADING_BATTLE_MAINMENU_INIT]");

        //Unload battle sound
        SingletonComponent<SoundManager>.Instance.UnloadMonsterSoundsInList();
        SingletonComponent<SoundManager>.Instance.UnloadSoundsInList("PlayList_LevelGeneral");
        SingletonComponent<SoundManager>.Instance.UnloadSoundsInList("PlayList_Tutorial01");
        SingletonComponent<SoundManager>.Instance.UnloadTitleSounds();
        UIPopupController.Instance.UnloadBattleScreen();

        //Unload battle atlas
        Singleton<CharacterGenerator>.Instance.ClearCache();
        SingletonComponent<TexturesManager>.Instance.UnloadAllBattleAtlas();

        NBProfiler.EndTask("[UNLOADING_BATTLE_MAINMENU_INIT]");
    }

    void LoadMenu()
    {
        NBProfiler.BeginTask("[LOADING_MAINMENU_INIT]");
        //Loading Menu
        SingletonComponent<SoundManager>.Instance.LoadPlayList("PlayList_Menu");
        SingletonComponent<TexturesManager>.Instance.LoadAllMenuAtlas();

        NBProfiler.EndTask("[LOADING_MAINMENU_INIT]");
    }

    void InitItemVisual()
    {
        // Load the visuals for the player's inventory items now.
        SingletonComponent<InventoryManager>.Instance.LoadVisual(ItemVisualMgrCB);
    }
    void ItemVisualMgrCB(bool p_succeed)
    {
        // Rewards are added to the inventory before announcements are requested, so they are in
        // place before the next screen loads.
        AddNewItemsFromDungeon();
        SingletonComponent<AnnouncementManager>.Instance.GetAnnoucementsFromServer(GoToMainMenu);
    }

    void GoToMainMenu()
    {
        UIPopupController.Instance.DisableOtherUILayers();
		SingletonComponent<GameManager>.Instance.LoadScene(nextScreen, true, false);
    }

    void AddNewItemsFromDungeon()
    {
        DungeonManager dm = SingletonComponent<DungeonManager>.Instance;
        InventoryManager im = SingletonComponent<InventoryManager>.Instance;

        // Adds rewards only for a completed dungeon; each chest reward goes through
        // AddItemFromServer, and the new-item state is saved once after the loop.
        if (dm != null && dm.HasDungeonComplete() && im != null)
        {
            foreach (var reward in dm.ChestRewards)
            {
                im.AddItemFromServer(reward, true);
            }

            im.SaveNewItemsState();
        }
    }

    void CallDailyLoginBonus()
    {
        // LoginCounter is read through the type, so it outlives this scene. For example, the first
        // visit sees 0 and runs the promotion, while later visits see 1 or more and skip it.
        if (UIPopupController.LoginCounter == 0)
        {
            SingletonComponent<DailyManager>.Instance.DailyPromotion();
        }

        UIPopupController.LoginCounter++;
    }
}
