/*
 * Drives the popup shown when an area is not completed, which suggests either an upgrade or the
 * treasure (gacha) page. Start asks DungeonManager whether the weapon's element and level suit the
 * current dungeon and hides the suggestion that does not apply. OnButtonClick then maps the sender
 * to a MainMenu page, and Escape returns home.
 */
using UnityEngine;

public class AreaIncompletePrompt : MonoBehaviour 
{
    public UIButton m_buttonHome;
    public UIButton m_buttonUpgrade;
    public UIButton m_buttonTreasure;
    public UILabel m_labelUpgrade;
    public UILabel m_labelTreasure;
    
	private void Awake()
    {
        // The treasure button and both labels are not asserted; SetWidgetEnabled accepts them
        // being null.
        Dbg.Assert( m_buttonHome, "Missing reference." );
        Dbg.Assert( m_buttonUpgrade, "Missing reference." );
    }
    
    private void Start()
    {
        DungeonManager dgm = SingletonComponent<DungeonManager>.Instance;
        bool debug = false;
        if ( null != dgm )
        {
            // The element check comes first: a bad element hides Upgrade and leaves Treasure,
            // while a good element with a bad level hides Treasure and leaves Upgrade.
            if ( !dgm.IsPlayerWeaponGoodElementForCurrentDungeon )
            {
                SetWidgetEnabled( m_buttonUpgrade, false );
                SetWidgetEnabled( m_labelUpgrade, false );
            }
            else if ( !dgm.IsPlayerWeaponGoodLevelForCurrentDungeon )
            {
                SetWidgetEnabled( m_buttonTreasure, false );
                SetWidgetEnabled( m_labelTreasure, false );
            }
            else
            {
                // The weapon passes both checks, so neither suggestion applies and both are hidden
                // below, as they are when DungeonManager is missing.
                debug = true;
            }
        }
        else
        {
            debug = true;
        }
        
        if ( debug )
        {
            SetWidgetEnabled( m_buttonTreasure, false );
            SetWidgetEnabled( m_buttonUpgrade, false );
            SetWidgetEnabled( m_labelTreasure, false );
            SetWidgetEnabled( m_labelUpgrade, false );
        }
    }
    
    /// <summary>
    /// Turns the widget's whole GameObject tree on or off; a null widget is ignored.
    /// </summary>
    private void SetWidgetEnabled( Component p_widget, bool p_enabled )
    {
        if ( null != p_widget )
            p_widget.gameObject.SetActiveRecursively( p_enabled );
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
        
        if ( null != m_buttonHome && p_source == m_buttonHome.gameObject )
        {
            SingletonComponent<SoundManager>.Instance.PlayPlaylist( "list_ui_popup_cancel", 0.5f );
            menu.StartHomePage();
        }
        else if ( null != m_buttonUpgrade && p_source == m_buttonUpgrade.gameObject )
        {
            SingletonComponent<SoundManager>.Instance.PlayPlaylist( "list_ui_popup_ok", 0.5f );
            // The bottom bar is shown before the page opens, as in the treasure branch.
            menu.ShowBottomBar( true );
            menu.ShowUpgradePage();
        }
        else if ( null != m_buttonTreasure && p_source == m_buttonTreasure.gameObject )
        {
            SingletonComponent<SoundManager>.Instance.PlayPlaylist( "list_ui_popup_ok", 0.5f );
            menu.ShowBottomBar( true );
            menu.ShowGachaPage( false );
        }
    }
    
    private void Update()
    {
        MainMenu menu = MainMenu.Instance;
        if ( null == menu )
        {
            return;
        }
        
        if ( Input.GetKeyDown( KeyCode.Escape ) )
        {
            menu.StartHomePage();
        }
    }
}
