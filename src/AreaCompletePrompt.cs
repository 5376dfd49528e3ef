/*
 * Drives the popup shown after an area is completed. On start it hides the buttons that do not fit
 * the player's situation, then routes button clicks and the Escape key to MainMenu pages. Start
 * reads the PlayerDataManager and DungeonManager singletons to decide what is visible.
 * OnButtonClick matches the sender against the three buttons and, for Replay or Next, writes the
 * dungeon selection into DungeonManager before asking MainMenu to show a page.
 */
using UnityEngine;

public class AreaCompletePrompt : MonoBehaviour 
{
    public UIButton m_buttonHome;
    public UIButton m_buttonReplay;
    public UIButton m_buttonNextDungeon;
    
	private void Awake()
    {
        // Start and OnButtonClick also check each button for null before using it.
        Dbg.Assert( m_buttonHome, "Missing reference." );
        Dbg.Assert( m_buttonReplay, "Missing reference." );
        Dbg.Assert( m_buttonNextDungeon, "Missing reference." );
    }
    
    private void Start()
    {
        PlayerDataManager pdm = SingletonComponent<PlayerDataManager>.Instance;
        PlayerData playerData = null;
        
        // Hide the Replay button for a High Level Dungeon.
        if ( null != pdm && null != m_buttonReplay )
        {
            playerData = pdm.GetPlayerData();
            // Replay is hidden only when player data exists and flags the player as outside the
            // current dungeon's level range; missing data leaves it visible.
            if ( null != playerData && !playerData.m_isInLevelRangeForCurrentDungeon )
            {
                m_buttonReplay.gameObject.SetActiveRecursively(false);
            }
        }
        
        DungeonManager dgm = SingletonComponent<DungeonManager>.Instance;
        if ( null != dgm )
        {
            bool isEventDungeon = dgm.IsPlayingEventDungeon;
            
            // Hide the Next button, as next area is limited.
            if ( isEventDungeon && null != m_buttonNextDungeon )
            {
                m_buttonNextDungeon.gameObject.SetActiveRecursively(false);
            }
        }
    }
    
    private void OnButtonClick( GameObject p_source )
    {
        if ( null == p_source )
        {
            return;
        }
        
        MainMenu menu = MainMenu.Instance;
        if ( null == menu )
        {
            Dbg.LogError( "There is no instance of MainMenu.", Dbg.NBLogType.COMMON_ERROR );
            return;
        }
        
        // A button is found by comparing the sender with its GameObject; a sender that matches
        // none of them does nothing.
        if ( null != m_buttonHome && p_source == m_buttonHome.gameObject )
        {
            SingletonComponent<SoundManager>.Instance.PlayPlaylist( "list_ui_popup_cancel", 0.5f );
            menu.StartHomePage();
        }
        else if ( null != m_buttonReplay && p_source == m_buttonReplay.gameObject )
        {
            SingletonComponent<SoundManager>.Instance.PlayPlaylist( "list_ui_popup_cancel", 0.5f );
            DungeonManager dgm = SingletonComponent<DungeonManager>.Instance;
            // Defaults to false, so without a DungeonManager the replay falls back to the regular
            // dungeon page.
            bool isEventDungeon = false;
            if ( null != dgm )
            {
                isEventDungeon = dgm.IsPlayingEventDungeon;
                // Copies the current dungeon or event into the matching Next slot, then the same
                // flag chooses the event page or the dungeon page.
                if ( isEventDungeon )
                {
                    dgm.NextDungeonEvent = dgm.CurrentDungeonEvent;
                }
                else
                {
                    dgm.NextDungeon = dgm.CurrentDungeon;
                }
            }
            
            menu.ShowBottomBar( true );
            if ( isEventDungeon )
            {
                menu.ShowEventPage();
            }
            else
            {
                menu.ShowDungeonPage();
            }
        }
        else if ( null != m_buttonNextDungeon && p_source == m_buttonNextDungeon.gameObject )
        {
            SingletonComponent<SoundManager>.Instance.PlayPlaylist( "list_ui_popup_ok", 0.5f );
            DungeonManager dgm = SingletonComponent<DungeonManager>.Instance;
            if ( null != dgm )
            {
                // The last entry of the unlocked cities list becomes the current city, so the list
                // must not be empty or indexing Count - 1 throws; NextDungeon is then cleared to
                // null.
                var cities = dgm.GetAllUnlockedCities();
                var city = cities[cities.Count - 1];
                dgm.CurrentCity = city.city;
                dgm.NextDungeon = null;
            }
            menu.ShowBottomBar( true );
            menu.ShowDungeonPage();
        }
    }
    
    private void Update()
    {
        MainMenu menu = MainMenu.Instance;
        if ( null == menu )
        {
            return;
        }
        
        // GetKeyDown is true only on the frame the key goes down, so holding Escape starts the
        // home page once.
        if ( Input.GetKeyDown( KeyCode.Escape ) )
        {
            menu.StartHomePage();
        }
    }
}
