/*
 * Turns loading steps into a 0–1 progress fraction. Each distinct LoadProgress value reported
 * counts once toward 36, the number of members before End. Reporting End jumps straight to 1, and
 * after that the value stays at 1.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LoadingProgressManager : SingletonComponent<LoadingProgressManager>
{
    private float m_currentProgress;

    private List<LoadingProgressManager.LoadProgress> m_progressData = new List<LoadingProgressManager.LoadProgress>();

    public float UpdateProgress(LoadingProgressManager.LoadProgress p)
    {
        if (p == LoadingProgressManager.LoadProgress.End)
        {
            // End is not added to the list, because reaching 1 skips the counting branch.
            this.m_currentProgress = 1f;
        }
        if (this.m_currentProgress < 1f)
        {
            if (!this.m_progressData.Contains(p))
            {
                this.m_progressData.Add(p);
            }
            // Duplicates are ignored, so nine different steps give 9 / 36 = 0.25 no matter how
            // often each is reported.
            this.m_currentProgress = (float)this.m_progressData.Count / 36f;
        }
        return this.m_currentProgress;
    }

    public enum LoadProgress
    {
        Start,
        CameraConfig,
        ItemManagerInit,
        LocalizationInit,
        InventoryInit,
        ParameterManager,
        PlayerDataManager,
        AchievementDataLoad,
        StartInit,
        EndFirstInit,
        NBPSuccess,
        NewInstallationSuccess,
        ValladorAccountRegisterSuccess,
        LoadDataFromPref,
        DailyManagerInit,
        NotifyManagerInit,
        SoundManagerInit,
        NBCacheManagerInit,
        GameNetInit,
        DLCInit,
        InventoryCreate,
        PetManager,
        LeaderBoardManagerInit,
        TutorialManager,
        DungeonManager,
        AchievementManager,
        LoadTitleSounds,
        LoadPlaylist,
        ItemVisualManager,
        OnPushManager,
        SoundManager,
        InitPlayerData,
        StoreManager,
        GachaManager,
        AchievementDataInit,
        AnnouncementDataInit,
        End
    }
}
