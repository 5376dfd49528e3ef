/*
 * Swaps menu resources for battle resources and then loads the BattleView scene. Start loads the
 * battle playlists, shows a loading popup, and releases inventory visuals, the character cache and
 * the menu atlases. It then loads the battle atlases and asks StageManager for the player
 * template. Completion is counted: the player template callback adds one and requests friend
 * template 0, whose callback adds the second and calls LoadBattle.
 */
using UnityEngine;

/// <summary>
/// Pre loads the battle.
/// </summary>
public class PreloadBattle : MonoBehaviour
{
    int createdCharacter = 0;
    /// <summary>
    /// Two templates are awaited, the player's and the first friend's.
    /// </summary>
    int characterToCreate = 2;
    // Use this for initialization
    void Start()
    {
        SingletonComponent<CameraConfiguration>.Instance.InitManager();

        LoadSound();

        if (UIPopupController.Instance != null)
        {
            UIPopupController.Instance.ShowLoadingPopup(SingletonComponent<NBLocalization>.Instance.Get("character_creation_header"),
                SingletonComponent<NBLocalization>.Instance.Get("character_creation_content"));
            UIPopupController.Instance.LoadBattlePopups();
        }

        SingletonComponent<InventoryManager>.Instance.UnloadAllVisual();

        Singleton<CharacterGenerator>.Instance.ClearCache();
        SingletonComponent<TexturesManager>.Instance.UnloadAllMenuAtlas();
        SingletonComponent<TexturesManager>.Instance.LoadAllBattleAtlas();
        SingletonComponent<StageManager>.Instance.CreatePlayerTemplate(PlayerTemplateCreated);

        UIPopupController.Instance.LoadBattleClearScreen();
    }

    void FirstFriendTemplateCreated()
    {
        createdCharacter++;
        // For example, the player callback brings the count to 1 and the friend callback to 2,
        // which reaches characterToCreate and loads the battle.
        if (createdCharacter >= characterToCreate)
            LoadBattle();
    }

    void PlayerTemplateCreated()
    {
        createdCharacter++;
        SingletonComponent<StageManager>.Instance.CreateFriendTempalte(FirstFriendTemplateCreated, 0);
    }

    void LoadBattle()
    {
        if (UIPopupController.Instance != null)
        {
            UIPopupController.Instance.HideLoadingPopup(true);
        }

        SingletonComponent<GameManager>.Instance.LoadScene("BattleView", true, false);
        Singleton<CharacterGenerator>.Instance.UnloadPreviousConfiguration(true);
    }

    /// <summary>
    /// Loads the sound.
    /// </summary>
    void LoadSound()
    {
        SingletonComponent<SoundManager>.Instance.UnloadSoundsInList("PlayList_Menu");
        SingletonComponent<SoundManager>.Instance.LoadPlayList("PlayList_LevelGeneral");
        
		int count = SingletonComponent<DungeonManager>.Instance.GetBattleCount();
        // Loads one playlist per dungeon battle, found through the battle's monster ID, then that
        // monster's database name, then MonsterFactory.
        for (int i = 0; i < count; i++)
        {
            BattleStruct battle = SingletonComponent<DungeonManager>.Instance.GetBattleData(i);
            DbPlayerDataStruct monsterStrut = SingletonComponent<PlayerDataManager>.Instance.GetMonsterDbData(battle.monsterId);
            string playlist = Singleton<MonsterFactory>.Instance.GetPlayList(monsterStrut.name);
            SingletonComponent<SoundManager>.Instance.LoadPlayList(playlist);
        }
    }
}
