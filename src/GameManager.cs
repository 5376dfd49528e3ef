using UnityEngine;
using System;

/// <summary>
/// Game manager.
/// </summary>
public class GameManager : SingletonComponent<GameManager>
{
    /// <summary>
    /// The quality setting levels.
    /// </summary>
    public enum QualitySetting 
    {   /// The highest quality. The most effects, highest draw distance and detail.
        High = 0,
        /// Mid quality. The mid draw distance and detail.
        Mid = 1,
        /// The lowest quality. Do not display any effects, low draw distance and detail.
        Low = 2
    }

    /// <summary>
    /// Gets the quality setting.
    /// </summary>
    /// <value>The quality setting.</value>
    public static QualitySetting qualitySetting {get;set;}
    /// <summary>
    /// Gets a value indicating whether we should to detect device type and apply the correct quality setting.
    /// </summary>
    /// <value><c>true</c> if auto detect quality setting; otherwise, <c>false</c>.</value>
    public static bool autoDetectQualitySetting {get;set;}

    /// <summary>
    /// These flags keep Quit, Pause and Resume idempotent.
    /// </summary>
    private bool m_paused = false;
    private bool m_quit = false;

    /// <summary>
    /// The states run in order: NewSceneRequest, FadingIn, Loading, Finished, then back to Nothing.
    /// FadingIn is only left when OnCleanUpEnd runs.
    /// </summary>
    private enum LoadSceneStates
    {
        Nothing = 0,
        NewSceneRequest,
        FadingIn,
        Loading,
        Finished,
        Max,
    };

    private LoadSceneStates m_sceneLoaderState = LoadSceneStates.Nothing;
    private string m_currentScene = string.Empty;
    private string m_sceneLoading = string.Empty;
    private AsyncOperation m_asyncOp = null;
    private bool m_async = true;
    private bool m_additive = false;
    private bool m_restartingApp = false;
    private NBTimer m_staminaTimer;
    private PlayerData m_playerData;


    public static bool IsDeviceSupported{ get; private set; }

    // UNITY CALLBACK

    /// <summary>
    /// Awake callback. Use to initialize the settings and the stamina timer.
    /// </summary>
    void Awake()
    {
        IsDeviceSupported = true;

        autoDetectQualitySetting = false;

        m_staminaTimer = this.GetComponent<NBTimer>();
    }

    private void SuggestTargetFrameRate(int p_frameRate)
    {
        Application.targetFrameRate = p_frameRate;
    }

    /// <summary>
    /// Quit the game
    /// </summary>
    private void Quit()
    {
        if (!m_quit)
        {
            m_quit = true;
            Application.Quit();
        }
    }

    private bool IsQuit()
    {
        return m_quit;
    }

    /// <summary>
    /// Pause the game
    /// </summary>
    public void Pause()
    {
        if (m_paused)
        {
            return;
        }

        Dbg.Log("Game is paused.", Dbg.NBLogType.COMMON_LOG);
        m_paused = true;
        Time.timeScale = 0f;
    }

    /// <summary>
    /// Resume the game after pausing
    /// </summary>
    public void Resume()
    {
        if (!m_paused) 
        {
            return;
        }

        // Asset bundles are reloaded only when the main menu is present.
        if (null != ItemVisualManager.Instance && null != MainMenu.Instance)
        {
            ItemVisualManager.Instance.ReloadAssetBundles();
        }

        Dbg.Log("Game is unpaused.", Dbg.NBLogType.COMMON_LOG);
        m_paused = false;
        Time.timeScale = 1f;
    }

    private bool IsPaused()
    {
        return m_paused;
    }

    /// <summary>
    /// Gets the name of the current scene.
    /// </summary>
    /// <value>The name of the current.</value>
    public string CurrentScene
    {
        get { return m_currentScene; }
    }

    /// <summary>
    /// Determines whether this instance is loading scene.
    /// </summary>
    /// <returns><c>true</c> if this instance is loading scene; otherwise, <c>false</c>.</returns>
    public bool IsLoadingScene()
    {
        return m_sceneLoaderState != LoadSceneStates.Nothing;
    }

    /// <summary>
    /// Update the level loader.
    /// </summary>
    void Update()
    {
        // Each frame moves forward at most through the states checked below, in this order.
        if (m_sceneLoaderState == LoadSceneStates.Nothing)
            return;

        if (m_sceneLoaderState == LoadSceneStates.NewSceneRequest)
        {
            SendMessage("OnLoadSceneBegin", m_sceneLoading, SendMessageOptions.DontRequireReceiver);
            // Update stays in FadingIn until a listener calls OnFadeOutEnd; without that call, the
            // load never moves on.
            m_sceneLoaderState = LoadSceneStates.FadingIn;
        }

        if (m_sceneLoaderState == LoadSceneStates.Loading)
        {
            // A synchronous load, or an async load whose operation is null, is treated as finished
            // at once.
            if (m_async && m_asyncOp != null)
            {
                if (m_asyncOp.isDone)
                    m_sceneLoaderState = LoadSceneStates.Finished;
            }
            else
            {
                m_sceneLoaderState = LoadSceneStates.Finished;
            }
        }

        if (m_sceneLoaderState == LoadSceneStates.Finished)
        {
			if (m_sceneLoading == "MainMenu" || m_sceneLoading == "NameInput")
			{
                UIPopupController.Instance.HideFullScreenLoading();
			}
            Dbg.Log("Scene Load Complete: " + m_sceneLoading, Dbg.NBLogType.COMMON_LOG);
            m_currentScene = m_sceneLoading;
            m_sceneLoading = string.Empty;
            m_sceneLoaderState = LoadSceneStates.Nothing;

            // For BattleView, OnLoadSceneEnd is not sent.
            if(m_currentScene == "BattleView")
                return;

            SendMessage("OnLoadSceneEnd", m_currentScene, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Loads the scene.
    /// </summary>
    /// <param name="p_levelname">P_levelname.</param>
    public void LoadScene(string p_levelname)
    {
        LoadScene(p_levelname, true, false);
    }

    /// <summary>
    /// Loads the scene.
    /// </summary>
    /// <returns><c>true</c>, if scene was loaded, <c>false</c> otherwise.</returns>
    /// <param name="p_levelname">P_levelname.</param>
    /// <param name="p_async">If set to <c>true</c> p_async.</param>
    /// <param name="p_additive">If set to <c>true</c> p_additive.</param>
    public bool LoadScene(string p_levelname, bool p_async, bool p_additive)
    {
        Dbg.Log("Try loading scene: " + p_levelname, Dbg.NBLogType.COMMON_LOG);

        // Only one load can run at a time; a request made during a load is rejected, not queued.
        if (m_sceneLoaderState != LoadSceneStates.Nothing)
        {
            Dbg.LogWarn("Is already loading this scene : " + m_sceneLoading, Dbg.NBLogType.COMMON_WARNING);
            return false;
        }

        m_sceneLoaderState = LoadSceneStates.NewSceneRequest;
        m_sceneLoading = p_levelname;
        m_asyncOp = null;
        m_async = p_async;
        m_additive = p_additive;
        return true;
    }

    public float GetSceneLoadingProgress()
    {
        if (m_asyncOp != null)
            return m_asyncOp.progress;
        return 0f;
    }

    /// <summary>
    /// Raises the fade out end event.
    /// </summary>
    public void OnFadeOutEnd()
    {
        // This guards against a fade-out end that arrives when no load is pending.
        if (m_sceneLoading == string.Empty)
            return;

        // Memory is freed before the next scene loads so that the old and new scenes are not held
        // at the same time.
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
        System.GC.WaitForPendingFinalizers();

        DestroyPopupWhenRestart();
        OnCleanUpEnd();
    }

    /// <summary>
    /// Raises the clean up end event.
    /// </summary>
    public void OnCleanUpEnd()
    {
		UIPopupController.Instance.ShowFullScreenLoading();

        // The four branches cover async/sync combined with additive/single.
        if (m_async && m_additive)
            m_asyncOp = Application.LoadLevelAdditiveAsync(m_sceneLoading);
        else if (!m_async && m_additive)
            Application.LoadLevelAdditive(m_sceneLoading);
        else if (m_async && !m_additive)
            m_asyncOp = Application.LoadLevelAsync(m_sceneLoading);
        else
            Application.LoadLevel(m_sceneLoading);

        m_sceneLoaderState = LoadSceneStates.Loading;
    }

    /// <summary>
    /// Gets the stamina timer.
    /// </summary>
    /// <returns>The stamina timer.</returns>
    public NBTimer GetStaminaTimer()
    {
        return m_staminaTimer;
    }

    /// <summary>
    /// Stops the stamina timer.
    /// </summary>
    public void StopStaminaTimer()
    {
        if (m_staminaTimer == null)
        {
            Dbg.LogWarn("Unable to get stamina timer in GameManager", Dbg.NBLogType.COMMON_WARNING);
            return;
        }

        m_staminaTimer.Stop();
    }
    /// <summary>
    /// Starts the stamina timer base on m_userData.timeNextStamina. This also called upon initialization when PlayerDataManager is ready (after loading).
    /// </summary>
    public void StartStaminaTimer()
    {
        if (GLOBAL.GAME_SETTINGS == null || SingletonComponent<PlayerDataManager>.Instance == null)
        {
            Dbg.LogWarn("game settings or player data manager is null",Dbg.NBLogType.COMMON_WARNING);
            return;
        }
        m_playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();

        if (m_playerData == null)
        {
            Dbg.LogWarn("PlayerData is null",Dbg.NBLogType.COMMON_WARNING);
            return;
        }
        
        // A value of 0 or less means no regeneration is pending, so the timer is stopped.
        float timer = m_playerData.m_userData.timeNextStamina;
        if (m_staminaTimer == null)
        {
            Dbg.LogWarn("Unable to get stamina timer in GameManager", Dbg.NBLogType.COMMON_WARNING);
            return;
        }
        if (timer > 0)
        {
            m_staminaTimer.CountDown(timer, "StaminaTick");
        }
        else
        {
            m_staminaTimer.Stop();
        }

        Dbg.Log("GameManager.StartStaminaTimer called, timer : " + timer, Dbg.NBLogType.COMMON_LOG);
    }

    /// <summary>
    /// Starts the stamina timer with specified amount of time (in seconds). This resets the current timer if it was already set.
    /// </summary>
    /// <param name="p_timer">Timer (seconds)</param>
    public void StartStaminaTimer(float p_timer)
    {
        if (m_staminaTimer == null)
        {
            Dbg.LogWarn("Unable to get stamina timer in GameManager", Dbg.NBLogType.COMMON_WARNING);
            return;
        }

        if (p_timer > 0)
        {
            m_staminaTimer.CountDown(p_timer, "StaminaTick");
        }
        else
        {
            m_staminaTimer.Stop();
        }
        Dbg.Log("GameManager.StartStaminaTimer called, timer : " + p_timer, Dbg.NBLogType.COMMON_LOG);
    }

    /// <summary>
    /// Raises the next stamina event. This is called when the existing stamina timer countdown is finished so we redo the timer.
    /// </summary>
    private void StaminaTick()
    {
        if (m_staminaTimer == null)
        {
            Dbg.LogWarn("Unable to get stamina timer in GameManager", Dbg.NBLogType.COMMON_WARNING);
            return;
        }

        if (m_playerData == null)
        {
            m_playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
        }

        // When stamina is already full, nothing is added, but the timer still restarts, so ticks
        // keep coming.
        if (MainMenu.Instance != null && 
            m_playerData != null && 
            m_playerData.m_userData != null && 
            m_playerData.m_userData.stamina < m_playerData.m_userData.maxStamina)
        {
            MainMenu.Instance.IncreaseStaminaValue(1);
            MainMenu.Instance.Refresh(10000f);
        }
        
        // After the first countdown, each following interval comes from the game settings rather
        // than from the player data.
        m_staminaTimer.CountDown(GLOBAL.GAME_SETTINGS.stamina_reset_time, "StaminaTick");
    }


    /// <summary>
    /// Raises the application did receive memory warning event.
    /// </summary>
    void ApplicationDidReceiveMemoryWarning()
    {
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
        SingletonComponent<SoundManager>.Instance.RequestUnloadResources();
    }

    /// <summary>
    /// Destroies the popup when we are restarting the application.
    /// </summary>
    private void DestroyPopupWhenRestart()
    {
        if (m_restartingApp)
        {
            GameObject popupObject = UIPopupController.Instance != null ? UIPopupController.Instance.gameObject : null;

            // Need to destroy popup explicitly. Currently there is nobody destroy the object.
            if (null != popupObject) 
            {
                GameObject.Destroy(popupObject);
				popupObject = null;
            }
        }
    }

    /// <summary>
    /// Raises the level was loaded event.
    /// </summary>
    void OnLevelWasLoaded()
    {
        // After a restart, the new scene creates a new manager, so this one destroys itself once
        // loading completes.
        if (m_restartingApp && Application.loadedLevelName == "Startup")
        {
            GameObject.Destroy(this.gameObject);
            m_restartingApp = false;
        }
    }


    /// <summary>
    /// When we back from facebook login and then having touch lock issue, we will unlock them.
    /// </summary>
    public void applicationWillEnterForeground()
    {
        Dbg.Log("applicationWillEnterForeground  BattleScreenUI.disableInputsAfterFB : " + BattleScreenUI.disableInputsAfterFB, Dbg.NBLogType.COMMON_LOG);
        if (BattleScreenUI.disableInputsAfterFB)
        {
            UIPopupController.SetEnableLayer ("PopUpLayer", true);
            BattleScreenUI.disableInputsAfterFB = false;
        }

        UIPopupController.PrintCameraAndLayers();
    }

    public void RestartApplication()
    {
        if (m_restartingApp)
        {
            Dbg.Log("The application is already restarting.", Dbg.NBLogType.COMMON_LOG);
            return;
        }

        // This is set before the loads so that DestroyPopupWhenRestart and OnLevelWasLoaded act on
        // this restart.
        m_restartingApp = true;

        SingletonComponent<DLC>.Instance.UnloadAll();


        GameObject[] dontDestroyObjects = GameObject.FindGameObjectsWithTag("DontDestroy");
        if (dontDestroyObjects != null)
        {
            GameObject uiPopupController = UIPopupController.Instance != null ? UIPopupController.Instance.gameObject : null;
            for(int ii = 0; ii < dontDestroyObjects.Length; ++ii)
            {
                GameObject objToDestroy = dontDestroyObjects[ii];
                // The manager and the popup controller are spared here: the manager has to drive
                // the Startup load, and the popup is destroyed later during fade-out.
                if (null != objToDestroy
                    && this.gameObject != objToDestroy
                    && uiPopupController != objToDestroy)
                {
                    GameObject.Destroy(objToDestroy);
					objToDestroy = null;
                }
            }
        }
        m_sceneLoaderState = LoadSceneStates.Nothing;
        this.LoadScene("Startup", true, false);
    }

}
