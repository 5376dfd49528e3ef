/*
 * Shows the player's battle points as a row of icons with a countdown to the next point, and opens
 * the battle point shop on request. The display refreshes from PlayerData after each full second
 * of frame time, and also on every battlepoints_update_points message while enabled. OnEnable
 * subscribes and refreshes at once; OnDisable unsubscribes.
 */
using UnityEngine;
using System;

public class BattlePointsDisplay : MonoBehaviour 
{    
    /// <summary>
    /// One sprite per point slot; SetPoints indexes it up to m_maxBp - 1.
    /// </summary>
    [SerializeField] private UISprite[] m_bpIcons;
    [SerializeField] private UILabel m_timerText;

    float timer;

    /// <summary>
    /// Replaced by maxShield on each refresh that finds player data.
    /// </summary>
    private int m_maxBp = 3;
    /// <summary>
    /// Set to -1 so that the first SetPoints call with any non-negative count repaints the icons.
    /// </summary>
    private int m_lastPoints = -1;
	
	void SetPoints(int p_points)
    {
        // Returns when the count is unchanged, even if m_maxBp has changed since the last paint.
        if (p_points == m_lastPoints)
            return;

        // The first p_points icons are lit and the rest up to m_maxBp are grey; for example, max 3
        // and 1 point lights icon 0 and greys icons 1 and 2.
        for (int i = 0; i < p_points; i++)
            m_bpIcons[i].spriteName = "Icon_battlepoint";

        for (int i = p_points; i < m_maxBp; i++)
            m_bpIcons[i].spriteName = "Icon_battlepoint_grey";

        m_lastPoints = p_points;
    }

    string SecondsToTimeString(long p_time)
    {
        // Converts seconds to ticks, so 3725 gives 01:02:05 after zero padding.
        System.TimeSpan span = new TimeSpan( p_time * TimeSpan.TicksPerSecond );

        string hours = (span.Hours < 10) ? "0" + span.Hours.ToString() : span.Hours.ToString();
        string minutes = (span.Minutes < 10) ? "0" + span.Minutes.ToString() : span.Minutes.ToString();
        string seconds = (span.Seconds < 10) ? "0" + span.Seconds.ToString() : span.Seconds.ToString();

        // A zero span returns an empty string, which blanks the timer label.
        if (span.Hours <= 0 && span.Minutes <= 0 && span.Seconds <= 0)
            return string.Empty;
        else
            return hours + ":" + minutes + ":" + seconds;
    }

    void RefreshDisplay()
    {
        PlayerData playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
        if (playerData != null)
        {
            // The max is stored before SetPoints so that the grey loop uses the new slot count.
            m_maxBp = playerData.m_userData.maxShield;
            SetTimer(playerData.m_userData.timeNextShield);
            SetPoints(playerData.m_userData.shield);
        }
    }

    void Update()
    {
        timer += Time.deltaTime;
        if (timer >= 1.0f)
        {
            // Subtracting 1 instead of resetting to 0 keeps the leftover fraction, so refreshes
            // average one per second.
            timer -= 1.0f;
            RefreshDisplay();
        }
    }

    void SetTimer(long p_time)
    {
        if (null != m_timerText)
        {
            m_timerText.text = SecondsToTimeString(p_time);
        }
    }

    void OnEnable()
    {
        Messenger.AddListener("battlepoints_update_points", RefreshDisplay);
        RefreshDisplay();
    }

    void OnDisable()
    {
        Messenger.RemoveListener("battlepoints_update_points", RefreshDisplay);
    }

    public void OnAddBpBtnClick()
    {
        SingletonComponent<SoundManager>.Instance.PlayPlaylist ("list_ui_secondary_ui_tap", 0.5f);
        
        // The tap sound plays whether or not a StoreManager exists; the shop opens only if one
        // exists.
        if(SingletonComponent<StoreManager>.Instance != null)
        {
            SingletonComponent<StoreManager>.Instance.ShowBattlePointShop(null);
        }
    }
}
