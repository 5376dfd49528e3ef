/*
 * Shows one leaderboard, global or social as m_showGlobal selects, as a scrolling grid. Next to it
 * sit the rank-1 player's 3D character and pet, the reward amounts and a countdown to the period's
 * end. OnEnable fills the grid from LeaderboardManager's dictionaries and starts building the top
 * character. Its SetupCharacter callback then positions the character and fills the two fake
 * columns that repeat the local player's row. OnDisable destroys those models and clears the grid.
 * Clicking another player's row asks for confirmation, then hands that player to the menu screen
 * through LeaderboardManager's stored reference.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LeaderboardRankPanel : NBUIMenuPanel
{
    [SerializeField]
    private Camera m_mainUICamera;

    [SerializeField]
    private LeaderboardGrid m_grid;

    [SerializeField]
    private UIDraggablePanel m_scrollView;

    /// <summary>
    /// Bottom and top copies of the local player's row, drawn by m_fakeColumnCamera; ShowFakeColumn
    /// keeps only one of them active.
    /// </summary>
    [SerializeField]
    private LeaderboardFakeColumn m_fakeColumn;

    [SerializeField]
    private LeaderboardFakeColumn m_fakeColumnTop;

    [SerializeField]
    private Camera m_fakeColumnCamera;

    // Rank 1 Screentshot
    [SerializeField]
    private UILabel m_top1Name;

    [SerializeField]
    private UILabel m_top1Title;

    [SerializeField]
    private UILabel m_top1RankLabel;

    [SerializeField]
    private GameObject m_headerObj;

    [SerializeField]
    private GameObject m_spShopBtnObj;

    [SerializeField]
    private UILabel m_remainTimeText;

    private long m_remainTime;

    private GameObject m_top1CharaObj;

    private GameObject m_top1PetModel;

    private PlayerData m_tempPlayerData;

    private int m_tempPlayerRank;

    public UILabel m_Top1RewardAmount;
    public UILabel m_Top10RewardAmount;
    public UILabel m_Top100RewardAmount;
    public UILabel m_Top1000RewardAmount;

    public UISprite m_Top1RewardIcon;
    public UISprite m_Top10RewardIcon;
    public UISprite m_Top100RewardIcon;
    public UISprite m_Top1000RewardIcon;

    public Transform m_topBlocker;
    public Transform m_bottomBlocker;

    private bool m_bottomFakeColumnShow = false;
    private bool m_topFakeColumnShow = false;

    /// <summary>
    /// The grid shows ranks 1 to c_showTopX plus c_showRange ranks on each side of the local
    /// player.
    /// </summary>
    private readonly int c_showRange = 3;
    private readonly int c_showTopX = 10;

    private bool m_showGlobal = true;

    /// <summary>
    /// Setting this moves the bottom blocker to y -414 while the bottom column is shown and to -365
    /// otherwise.
    /// </summary>
    public bool m_BottomFakeColumnShow
    {
        get
        {
            return m_bottomFakeColumnShow;
        }
        set
        {
            m_bottomFakeColumnShow = value;
            if (m_bottomFakeColumnShow)
            {
                m_bottomBlocker.transform.localPosition = new Vector3(m_bottomBlocker.transform.localPosition.x, -414, m_bottomBlocker.transform.localPosition.z);
            }
            else
            {
                m_bottomBlocker.transform.localPosition = new Vector3(m_bottomBlocker.transform.localPosition.x, -365, m_bottomBlocker.transform.localPosition.z);
            }
        }
    }

    /// <summary>
    /// Setting this moves the top blocker to y 300 while the top column is shown and to 350
    /// otherwise.
    /// </summary>
    public bool m_TopFakeColumnShow
    {
        get
        {
            return m_topFakeColumnShow;
        }
        set
        {
            m_topFakeColumnShow = value;
            if (m_topFakeColumnShow)
            {
                m_topBlocker.transform.localPosition = new Vector3(m_topBlocker.transform.localPosition.x, 300, m_topBlocker.transform.localPosition.z);
            }
            else
            {
                m_topBlocker.transform.localPosition = new Vector3(m_topBlocker.transform.localPosition.x, 350, m_topBlocker.transform.localPosition.z);
            }
        }
    }

    /// <summary>
    /// The camera is toggled only when its state differs. Enabling shows exactly one column, the
    /// top one when show_top is set and the bottom one otherwise, and moves the matching blocker.
    /// Disabling leaves the column objects active and restores both blockers.
    /// </summary>
    public void ShowFakeColumn(bool p_enable, bool show_top = false)
    {
        if (m_fakeColumnCamera.gameObject.active != p_enable)
        {
            m_fakeColumnCamera.gameObject.SetActiveRecursively(p_enable);
        }

        if (p_enable)
        {
            if (show_top)
            {
                m_fakeColumn.gameObject.SetActiveRecursively(false);
                m_fakeColumnTop.gameObject.SetActiveRecursively(true);
                m_TopFakeColumnShow = true;
                m_BottomFakeColumnShow = false;
            }
            else
            {
                m_fakeColumnTop.gameObject.SetActiveRecursively(false);
                m_fakeColumn.gameObject.SetActiveRecursively(true);
                m_BottomFakeColumnShow = true;
                m_TopFakeColumnShow = false;
            }
        }
        else
        {
            m_TopFakeColumnShow = false;
            m_BottomFakeColumnShow = false;
        }
    }

    /// <summary>
    /// The first panel to enable registers itself with LeaderboardManager; later ones leave that
    /// reference alone.
    /// </summary>
    private void OnEnable()
    {
        SetHeaderPosBasedOnRes();
        if (null == SingletonComponent<LeaderboardManager>.Instance.m_LeaderboardRankPanelRef)
        {
            SingletonComponent<LeaderboardManager>.Instance.m_LeaderboardRankPanelRef = this;
        }

        // Rank 1 is looked up by dictionary key, so a leaderboard with no key 1 leaves topPlayer
        // null.
        LeaderPlayer topPlayer = null;
        if (m_showGlobal)
        {
            ShowRewardsForGlobal();

            ShowLeaderboard(SingletonComponent<LeaderboardManager>.Instance.m_Leaderboard, SingletonComponent<LeaderboardManager>.Instance.m_player);
            if (SingletonComponent<LeaderboardManager>.Instance.m_Leaderboard.ContainsKey(1))
            {
                topPlayer = SingletonComponent<LeaderboardManager>.Instance.m_Leaderboard[1];
            }
            else
            {
                Dbg.LogWarn("[Warn] There's no rank 1 player! Possible reason, there's no player join the ranking.", Dbg.NBLogType.COMMON_WARNING);
            }
        }
        else
        {
            ShowRewardsForSocial();

            ShowLeaderboard(SingletonComponent<LeaderboardManager>.Instance.m_socialLeaderboard, SingletonComponent<LeaderboardManager>.Instance.m_socialPlayer);
            if (SingletonComponent<LeaderboardManager>.Instance.m_socialLeaderboard.ContainsKey(1))
            {
                topPlayer = SingletonComponent<LeaderboardManager>.Instance.m_socialLeaderboard[1];
            }
            else
            {
                Dbg.LogWarn("[Warn] There's no rank 1 player! Possible reason, there's no friend player join the ranking.", Dbg.NBLogType.COMMON_WARNING);
            }
        }

        // Set camera pos
        if (MenuBackground3D.Instance != null)
        {
            MenuBackground3D.Instance.ShowDefaultBackGround(false);
        }

        // This popup stays up until SetupCharacter hides it.
        UIPopupController.Instance.ShowLoadingPopup(SingletonComponent<NBLocalization>.Instance.Get("character_creation_header"), SingletonComponent<NBLocalization>.Instance.Get("character_creation_content"), true);

        PlayerData data = null;
        // Without a rank-1 entry the local player's own data fills the top slot, while the rank
        // label below still reads #1.
        if (topPlayer == null)
        {
            topPlayer = new LeaderPlayer(0, string.Empty, 0);
            data = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
        }
        else
        {
            data = SingletonComponent<SocialManager>.Instance.ServerCharaToPlayerData(topPlayer.CharaAccountData);
            // Cache the top1 player for displaying at main menu.
            SingletonComponent<StageManager>.Instance.NeedUpdatePlayerTemp = true;
        }

        m_top1Name.text = data.Name;
        m_top1Title.text = SingletonComponent<NBLocalization>.Instance.Get("common_level") + " " + data.Level.ToString();

        m_top1RankLabel.text = SingletonComponent<NBLocalization>.Instance.Get("leaderboard_rank_label") + " #1";

        m_remainTime = SingletonComponent<LeaderboardManager>.Instance.GetRemainingTime();

        // SetupCharacter is passed as the callback that uses the built template.
        // SetCharacterPosition also runs right away, possibly before m_top1CharaObj is set.
        SingletonComponent<StageManager>.Instance.CreatePlayerMainMenuTemplate(SetupCharacter, data, false, true);

        m_top1PetModel = SingletonComponent<PetManager>.Instance.CreateMainMenuPet(data);

        SetCharacterPosition();
        if (MainMenu.Instance != null)
        {
            m_fakeColumnCamera.transform.localScale = MainMenu.Instance.transform.localScale;
            m_fakeColumnCamera.transform.parent.localScale = new Vector3(0.003125f, 0.003125f, 0.003125f);
        }
    }

    /// <summary>
    /// DestroyImmediate removes the rank-1 models at once, so the next enable creates fresh ones.
    /// The grid is cleared because OnEnable only appends rows.
    /// </summary>
    private void OnDisable()
    {
        if (m_top1CharaObj != null)
        {
            DestroyImmediate(m_top1CharaObj);
        }

        if (m_top1PetModel != null)
        {
            DestroyImmediate(m_top1PetModel);
        }

        m_grid.Clear();

        if (MenuBackground3D.Instance != null)
        {
            MenuBackground3D.Instance.HideBackground();
            MenuBackground3D.Instance.m_camera.gameObject.SetActiveRecursively(false);
        }

        m_fakeColumnCamera.gameObject.SetActiveRecursively(false);
    }

    private float timer = 0f;

    /// <summary>
    /// Counts down one second per second of frame time, carrying the remainder forward. Example:
    /// timer 0.98 plus a 0.05 frame gives 1.03, so timer becomes 0.03 and m_remainTime goes from
    /// 120 to 119. The counting stops once m_remainTime reaches 0.
    /// </summary>
    private void Update()
    {
        if (timer < 1f && m_remainTime > 0)
        {
            timer += Time.deltaTime;
            if (timer > 1f)
            {
                timer--;
                m_remainTime--;
                SetRemainTimeText(m_remainTime);
            }
        }

        // When the camera tween is about to end, turn off the fade immediately in case that it has null reference problem
        if (MainMenu.Instance.GetFaderAlpha() >= 1f)
        {
            MainMenu.Instance.FadeOutOnly(null);
        }
    }

    /// <summary>
    /// Rows follow the dictionary's key enumeration order, not a sort. Example: local rank 50 gives
    /// the window 47 to 53, so the rows are 1 to 10, a spacer, then 47 to 53. Odd rowCount values
    /// alternate the background.
    /// </summary>
    private void ShowLeaderboard(Dictionary<int, LeaderPlayer> p_players, LeaderPlayer p_selfPlayer)
    {
        int rowCount = 0;
        // An unranked player (rank 0) gets the window 0 to 3 after clamping.
        int lowRange = p_selfPlayer.Rank - c_showRange;
        int highRange = p_selfPlayer.Rank + c_showRange;
        if (lowRange < 0)
        {
            lowRange = 0;
        }

        bool selfPlayerCreated = false;

        foreach (int rank in p_players.Keys)
        {
            if ((rank > 0 && rank <= c_showTopX) || (rank >= lowRange && rank <= highRange))
            {
                LeaderPlayer data = p_players[rank];
                m_grid.AddData(data);

                LeaderboardCell cell = m_grid.AddCell(0f, 0f);
                if (data.Score <= 0)
                {
                    cell.SetScoreText("0");
                }
                else
                {
                    cell.SetScoreText(data.Score.ToString());
                }
                cell.SetRankText(data.Rank.ToString());
                cell.SetNameText(data.CharaName);
                // The local player's row is highlighted and gets no click handler, so only other
                // players open the details prompt.
                if (rank == p_selfPlayer.Rank)
                {
                    selfPlayerCreated = true;
                    cell.SetPlayerBackground();
                }
                else
                {
                    cell.SetBackground(rowCount % 2 == 1);

                    UIButtonMessage buttonMessage = cell.GetComponent<UIButtonMessage>();
                    buttonMessage.target = this.gameObject;
                    buttonMessage.functionName = "OnRankPlayerCellClicked";
                }

                rowCount++;

                // Add a empty space row between top 10 and others
                if (rowCount == c_showTopX && p_selfPlayer.Rank > c_showTopX + c_showRange + 1)
                {
                    LeaderPlayer emptyPlayer = new LeaderPlayer(0, string.Empty, 0);
                    m_grid.AddData(emptyPlayer);
                    LeaderboardCell emptyCell = m_grid.AddCell(0f, 0f);
                    emptyCell.SetBackground(rowCount % 2 == 1);
                    emptyCell.SetEmpty();
                    rowCount++;
                }
            }
        }

        // For no score or unable to find top player case, just show local player
        if (!selfPlayerCreated)
        {
            // The fallback row carries rank 0 in its data but shows "-" and score 0.
            PlayerData playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
            LeaderPlayer data = new LeaderPlayer(0, playerData.Name, 0);
            m_grid.AddData(data);

            LeaderboardCell cell = m_grid.AddCell(0f, 0f);
            cell.SetRankText("-");
            cell.SetScoreText("0");
            cell.SetNameText(data.CharaName);
            cell.SetPlayerBackground();
            selfPlayerCreated = true;
        }
        // Scroll and layout are reset after all rows exist, so the list starts at the top.
        m_scrollView.ResetPosition();
        m_grid.Reposition(false);
    }

    private void OnButtonClick()
    {
    }

    private void OnSpShopBtnClick()
    {
        Dbg.LogWarn("[Info] OnSpShopBtnClick()", Dbg.NBLogType.COMMON_WARNING);
        SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_secondary_ui_tap", 0.5f);
    }

    private void SetupCharacter()
    {
        // With no template, the loading popup opened in OnEnable is hidden and a notice is shown.
        GameObject templateGO = SingletonComponent<StageManager>.Instance.PlayerTemplate;
        if (null == templateGO)
        {
            UIPopupController.Instance.HideLoadingPopup(true);
            UIPopupController.Instance.ShowOKPopupMSG("common_info", "character_not_found", null, null);
            return;
        }

        // The template becomes the displayed rank-1 object, which OnDisable later destroys.
        m_top1CharaObj = templateGO;
        m_top1CharaObj.SetActiveRecursively(true);

        // The idle clip loops so the character keeps animating while shown.
        string aniName = CharacterInfoPanel.s_idleAnimation;
        m_top1CharaObj.animation.CrossFade(aniName);
        m_top1CharaObj.animation[aniName].wrapMode = WrapMode.Loop;

        UIPopupController.Instance.HideLoadingPopup(true);

        SetCharacterPosition();

        SetupFakeColumn();
    }

    /// <summary>
    /// Aspect ratios above 1.5 use the wide roots. For example 1920x1080 (1.78) is wide, and
    /// 1024x768 (1.33) uses the normal ones.
    /// </summary>
    private void SetCharacterPosition()
    {
        CharacterSetting3D playerEdit = FindObjectOfType(typeof(CharacterSetting3D)) as CharacterSetting3D;

        float cRatioK = 1.5f;
        float curScreenRatio = (float)Screen.width / Screen.height;
        bool wideScreen = curScreenRatio > cRatioK;
        string pRoot = wideScreen ? "LeaderboardPlayerRoot_Wide" : "LeaderboardPlayerRoot";
        string petRoot = wideScreen ? "LeaderboardPetRoot_Wide" : "LeaderboardPetRoot";

        // Without a CharacterSetting3D in the scene nothing is attached.
        if (playerEdit != null)
        {
            playerEdit.AttachObject(m_top1CharaObj, pRoot);
            playerEdit.AttachObject(m_top1PetModel, petRoot);
            playerEdit.AttachCamera("MainMenuCameraRoot");
        }

    }

    /// <summary>
    /// Both columns read LeaderboardManager.m_player, and a rank of 0 or below shows "-". The
    /// camera turns on only for ranks above 8 (rank 9 or 120, say). This does not move the blockers
    /// as ShowFakeColumn does.
    /// </summary>
    private void SetupFakeColumn()
    {
        if (SingletonComponent<LeaderboardManager>.Instance != null && SingletonComponent<LeaderboardManager>.Instance.m_player != null)
        {
            if (SingletonComponent<LeaderboardManager>.Instance.m_player.Rank <= 0)
                m_fakeColumn.SetRankText("-");
            else
                m_fakeColumn.SetRankText(SingletonComponent<LeaderboardManager>.Instance.m_player.Rank.ToString());
            m_fakeColumn.SetScoreText(SingletonComponent<LeaderboardManager>.Instance.m_player.Score.ToString());
            m_fakeColumn.SetNameText(SingletonComponent<LeaderboardManager>.Instance.m_player.CharaName);

            if (SingletonComponent<LeaderboardManager>.Instance.m_player.Rank <= 0)
                m_fakeColumnTop.SetRankText("-");
            else
                m_fakeColumnTop.SetRankText(SingletonComponent<LeaderboardManager>.Instance.m_player.Rank.ToString());
            m_fakeColumnTop.SetScoreText(SingletonComponent<LeaderboardManager>.Instance.m_player.Score.ToString());
            m_fakeColumnTop.SetNameText(SingletonComponent<LeaderboardManager>.Instance.m_player.CharaName);

            if (SingletonComponent<LeaderboardManager>.Instance.m_player.Rank > 8)
            {
                m_fakeColumnCamera.gameObject.SetActiveRecursively(true);
            }
            else
            {
                m_fakeColumnCamera.gameObject.SetActiveRecursively(false);
            }
        }
    }

    private void OnHelpBtnClick()
    {
        UIPopupController.Instance.ShowLbHelpPopup(null);
        SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_secondary_ui_tap", 0.5f);
    }

    /// <summary>
    /// Wired only on other players' rows by ShowLeaderboard. The chosen player and rank are kept
    /// until the popup is confirmed.
    /// </summary>
    private void OnRankPlayerCellClicked(GameObject sender)
    {
        LeaderboardCell panel = sender.GetComponent<LeaderboardCell>();
        Dbg.Log("[Info] Click on : " + panel.data.CharaName);

        m_tempPlayerData = SingletonComponent<SocialManager>.Instance.ServerCharaToPlayerData(panel.data.CharaAccountData);
        m_tempPlayerRank = panel.data.Rank;

        string see_rank_player_details = SingletonComponent<NBLocalization>.Instance.Get("see_rank_player_details");
        // The localized text is formatted with name and rank only if it holds both placeholders;
        // otherwise it is shown as is.
        if (see_rank_player_details.Contains("{0") && see_rank_player_details.Contains("{1"))
        {
            see_rank_player_details = string.Format(see_rank_player_details, panel.data.CharaName, panel.data.Rank);
        }
        UIPopupController.Instance.ShowSmallPopupMSG
            (see_rank_player_details, OnCharacterSelected, null, null);

        SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_ok", 0.5f);
    }

    /// <summary>
    /// Clearing m_tempPlayerData after use makes a repeated confirm do nothing.
    /// </summary>
    private void OnCharacterSelected()
    {
        if (m_tempPlayerData != null)
        {
            SingletonComponent<LeaderboardManager>.Instance.m_LeaderboardMenuScreenRef.ShowRankPlayerDetails(m_tempPlayerData, m_tempPlayerRank);
            m_tempPlayerData = null;
        }
    }

    public void SetShowGlobal(bool p_showGlobal)
    {
        m_showGlobal = p_showGlobal;
    }

    /// <summary>
    /// Seconds left go through a TimeSpan and show as days, hours and minutes, dropping the
    /// seconds. Example: 90061 is 86400 + 3600 + 60 + 1, which shows 1 day, 1 hour, 1 minute.
    /// </summary>
    public void SetRemainTimeText(long p_sec)
    {
        m_remainTime = p_sec;
        if (m_remainTimeText != null)
        {
            TimeSpan remain = new TimeSpan(0, 0, (int)m_remainTime);
            string day = SingletonComponent<NBLocalization>.Instance.Get("leaderboard_timer_day");
            string hour = SingletonComponent<NBLocalization>.Instance.Get("leaderboard_timer_hour");
            string minute = SingletonComponent<NBLocalization>.Instance.Get("leaderboard_timer_minute");

            m_remainTimeText.text = string.Format("{0}{1} {2}{3} {4}{5}", remain.Days, day, remain.Hours, hour, remain.Minutes, minute);
        }
        else
        {
            Dbg.LogWarn("[Warn] The \"m_remainTimeText\" is null, please fix the link in the prefab.", Dbg.NBLogType.COMMON_WARNING);
        }
    }

    /// <summary>
    /// Amounts come from GAME_SETTINGS, and all four tiers use the same icon sprite.
    /// </summary>
    private void ShowRewardsForGlobal()
    {
        m_Top1RewardAmount.text = GLOBAL.GAME_SETTINGS.global_lb_top1_reward_pgc.ToString();
        m_Top10RewardAmount.text = GLOBAL.GAME_SETTINGS.global_lb_top10_reward_pgc.ToString();
        m_Top100RewardAmount.text = GLOBAL.GAME_SETTINGS.global_lb_top100_reward_pgc.ToString();
        m_Top1000RewardAmount.text = GLOBAL.GAME_SETTINGS.global_lb_top1000_reward_social.ToString();

        m_Top1RewardIcon.spriteName = "icon_reward_diamond";
        m_Top10RewardIcon.spriteName = "icon_reward_diamond";
        m_Top100RewardIcon.spriteName = "icon_reward_diamond";
        m_Top1000RewardIcon.spriteName = "icon_reward_diamond";
    }

    private void ShowRewardsForSocial()
    {
    }

    /// <summary>
    /// Screen widths that are a multiple of 1024 (such as 1024 or 2048) put the header at y 325.5;
    /// any other width, such as 1920, uses 286.
    /// </summary>
    private void SetHeaderPosBasedOnRes()
    {
        if(Screen.width % 1024 == 0)   //iPad 4:3
        {
            m_headerObj.transform.localPosition = new Vector3(m_headerObj.transform.localPosition.x, 325.5f, m_headerObj.transform.localPosition.z);
        }
        else   //NexusPhone 16:9
        {
            m_headerObj.transform.localPosition = new Vector3(m_headerObj.transform.localPosition.x, 286f, m_headerObj.transform.localPosition.z);
        }
    }
}
