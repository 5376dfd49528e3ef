/*
 * Loads one stage prefab at a time and manages the characters built for it: a player template, up
 * to two friend templates, the live player, the live friends and one enemy. Templates are built
 * asynchronously. A Create…Template method stores a callback and asks the character generator for
 * a character. The generator hands the result to SetPlayerTemplate or PrepareFriend, which copy it
 * into an inactive object that survives scene loads, destroy the source and fire the callback.
 * CreatePlayer and CreateFriend later clone those templates into active characters and add
 * gameplay components. UnloadStage destroys the level together with every tracked character and
 * template, and Awake must run before any friend method because it allocates the friend arrays.
 */
using System;
using UnityEngine;

public class StageManager : SingletonComponent<StageManager> {
    /// <summary>
    /// Takes no arguments, so a callback reads its result from PlayerTemplate or FriendTemplates.
    /// </summary>
    public delegate void PlayerTemplateCB();
    /// <summary>
    /// Compared with m_stageToSwitch in SetStage to decide whether a request really changes stage.
    /// </summary>
    private string m_currentStage		= string.Empty;
    private string m_stageToSwitch		= string.Empty;
    /// <summary>
    /// Set at the start of every load attempt and cleared by UnloadStage or a failed instantiate;
    /// it stays true when the prefab path is not found.
    /// </summary>
    private bool m_loaded				= false;
    private bool m_switching			= false;
    private GameObject m_levelGameObject		= null;
    /// <summary>
    /// Slot i holds the live friend made by CreateFriend(i); allocated in Awake with
    /// m_maxNumberOfFriends entries.
    /// </summary>
    public GameObject[] m_friendGameObjects  = null;

    /// <summary>
    /// Inactive, persistent clone kept by SetPlayerTemplate; CreatePlayer copies it.
    /// </summary>
    private GameObject m_playerGameObjectTemplate   = null;
    private GameObject[] m_friendGameObjectTemplates = null;
    private GameObject m_enemyGameObject        = null;
    private GameObject m_playerGameObject      = null;
    /// <summary>
    /// The player callback is cleared after it fires once, while the friend callback below is kept
    /// and fires on every PrepareFriend.
    /// </summary>
    private PlayerTemplateCB m_playerTemplateCB;
    private PlayerTemplateCB m_friendTemplateCB;
    /// <summary>
    /// The stage id is appended to this, so SetStage("Forest") loads "Environments/Prefabs/Forest"
    /// from Resources.
    /// </summary>
    private static string m_prefabRoot = "Environments/Prefabs/";
    
    /// <summary>
    /// Cloned by AttachShadow; while unassigned, characters get no shadow.
    /// </summary>
    public GameObject m_shadowPrefab;

    private string playerAnimConfig = "PlayerCharacter/Male_anim";

    /// <summary>
    /// Capacity of both friend arrays, so valid slots are 0 and 1; GetFriendData and CreateFriend
    /// check against it.
    /// </summary>
    private int m_maxNumberOfFriends = 2;
    /// <summary>
    /// When true, CreatePlayerMainMenuTemplate rebuilds the template even if one exists;
    /// StopCharacterGeneration sets it and a new generation request clears it.
    /// </summary>
    private bool m_needUpdatePlayerTemp = false;

    /// <summary>
    /// True from CreatePlayerMainMenuTemplate until SetPlayerTemplate finishes or
    /// StopCharacterGeneration runs; only while it is true does SetPlayerTemplate broadcast
    /// "player_generated".
    /// </summary>
    public bool IsGenerating { get; private set; }

    public GameObject PlayerObject {
        get { return m_playerGameObject; }
    }

    /// <summary>
    /// The setter swaps the reference without destroying the previous template.
    /// </summary>
    public GameObject PlayerTemplate {
        get {
            return m_playerGameObjectTemplate;
        }
        set {
            m_playerGameObjectTemplate = value;
        }
    }

    public GameObject[] FriendTemplates {
        get {
            return m_friendGameObjectTemplates;
        }
    }

    public GameObject[] FriendObjects {
        get {
            return m_friendGameObjects;
        }
    }

    public GameObject EnemyObject {
        get {
            return m_enemyGameObject;
        }
    }

    public bool NeedUpdatePlayerTemp {
        set {
            m_needUpdatePlayerTemp = value;
        }
        get {
            return m_needUpdatePlayerTemp;
        }
    }
    public void Awake()
    {
        // Every friend method indexes these arrays, so calls made before Awake would hit null.
        m_friendGameObjectTemplates = new GameObject[m_maxNumberOfFriends];
        m_friendGameObjects = new GameObject[m_maxNumberOfFriends];
    }

    /// <summary>
    /// Frees a generated character and the assets hanging off its root SkinnedMeshRenderer: the
    /// shared mesh, the main texture and the materials, then the object itself. DestroyImmediate
    /// releases them at once instead of at the end of the frame.
    /// </summary>
    static void DestroyPlayerTemplate(GameObject player)
    {
        if(player != null)
        {
            SkinnedMeshRenderer mesh = player.GetComponent<SkinnedMeshRenderer>();
            if(mesh != null)
            {
                if(mesh.sharedMesh != null)
                {
                    DestroyImmediate(mesh.sharedMesh);
                }

                if(mesh.material != null)
                {
                    if(mesh.material.mainTexture != null)
                    {
                        DestroyImmediate(mesh.material.mainTexture);
                    }
                    // Materials other than the one returned by material are destroyed here; that
                    // one is destroyed after the loop.
                    foreach(var mat in mesh.materials)
                    {
                        if(mat != mesh.material)
                        {
                            DestroyImmediate(mat);
                        }
                    }
                    DestroyImmediate(mesh.material);
                }
            }
            DestroyImmediate(player);
        }
    }
    
    /// <summary>
    /// Receives the generator's finished character. On null it still fires and clears the pending
    /// callback, broadcasts if generating, hides the loading popup and clears IsGenerating, so
    /// waiting UI is released either way. On success it replaces the old template with an inactive
    /// persistent clone of p_go, adds a collider and spin control, signals completion and finally
    /// destroys p_go.
    /// </summary>
    public void SetPlayerTemplate (GameObject p_go) {
        if (p_go == null) {
            Dbg.LogError("Cannot set Null template.", Dbg.NBLogType.COMMON_ERROR);
            if (m_playerTemplateCB != null) {
                m_playerTemplateCB();
                m_playerTemplateCB = null;
            }

            if (IsGenerating) {
                Messenger.Invoke("player_generated");
            }
            UIPopupController.Instance.HideLoadingPopup();
            IsGenerating = false;
            return;
        }
        // The old template is freed together with its mesh and material assets before it is
        // replaced.
        if (m_playerGameObjectTemplate != null) {
            DestroyPlayerTemplate(m_playerGameObjectTemplate);
            m_playerGameObjectTemplate = null;
        }
        
        // The clone keeps p_go's pose; a copy is needed because p_go is destroyed at the end of
        // this method.
        m_playerGameObjectTemplate = Instantiate(p_go, p_go.transform.position, p_go.transform.rotation) as GameObject;
        
        // The main player's derived values are recomputed with m_isMonster cleared every time a
        // template is set.
        PlayerData _playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData ();
        _playerData.m_isMonster = false;
        _playerData.ComputeFinalValues ();
        m_playerGameObjectTemplate.layer = p_go.layer;
        m_playerGameObjectTemplate.name = "PlayerTemplate";
        // Deactivated so the template never shows or runs in the scene; CreatePlayer activates its
        // clones.
        m_playerGameObjectTemplate.SetActiveRecursively (false);
        DontDestroyOnLoad (m_playerGameObjectTemplate);

        // This "Player" layer overrides the layer copied from p_go just above.
        m_playerGameObjectTemplate.layer = LayerMask.NameToLayer ("Player");
        BoxCollider p_collider = NBComponentHelper.GetOrAddComponent<BoxCollider> (m_playerGameObjectTemplate);
        
        if (p_collider != null) {
            // A box 2.1 tall centred at height 1.0 spans from 1.0 − 1.05 = −0.05 to 2.05, so its
            // bottom sits at the character's origin.
            p_collider.size = new Vector3 (0.6f, 2.1f, 0.77f);
            p_collider.center = new Vector3 (0, 1.0f, 0);
        }
        
        SpinWithMouse _sWM = NBComponentHelper.GetOrAddComponent<SpinWithMouse> (m_playerGameObjectTemplate);
        if (_sWM != null) {
            _sWM.target = m_playerGameObjectTemplate.transform;
        }
        
        Dbg.Log ("player Template Set successfully.", Dbg.NBLogType.CHARACTER_GENERATOR);

        // The callback fires before IsGenerating is cleared further down, so a callback that reads
        // IsGenerating still sees true.
        if (m_playerTemplateCB != null) {
            m_playerTemplateCB ();
            m_playerTemplateCB = null;
        }

        if (IsGenerating) {
            Messenger.Invoke ("player_generated");
        }
        UIPopupController.Instance.HideLoadingPopup();

        m_playerGameObjectTemplate.AddComponent<DebugPlayerTemplate>();

        // The template was deactivated above, so its active flag is false and the shadow starts
        // disabled.
        AttachShadow(m_playerGameObjectTemplate, "Male_ Pelvis", m_playerGameObjectTemplate.active);

        IsGenerating = false;
        // Only the clone survives; the generator's object is removed at the end of the frame.
        Destroy (p_go);
        p_go = null;
    }

    /// <summary>
    /// These bind fixed slots 0 and 1 for the generator, whose callback passes only the GameObject.
    /// </summary>
    void PrepareFirstFriend(GameObject _go)
    {
        PrepareFriend(_go, 0);
    }

    void PrepareSecondFriend(GameObject _go)
    {
        PrepareFriend(_go, 1);
    }

    /// <summary>
    /// Stores a generated friend as an inactive persistent template in slot p_index, which must be
    /// 0 or 1 or the array access throws. Unlike the player path, the friend callback stays stored
    /// after it fires.
    /// </summary>
    public void PrepareFriend ( GameObject p_go, int p_index ) {
        if (p_go == null) {
            Dbg.LogError("The given friend object is null. Do not instantiate the friend.", Dbg.NBLogType.COMMON_ERROR);
            if (m_friendTemplateCB != null) {
                m_friendTemplateCB();
            }
            return;
        }
        GameObject _friendGameObject = m_friendGameObjectTemplates[p_index];
        if (_friendGameObject != null) {
            // The previous template in this slot is freed with its assets before being
            // overwritten.
            DestroyPlayerTemplate(_friendGameObject);
        }
        
        _friendGameObject = Instantiate (p_go) as GameObject;
        // The source is destroyed right after cloning, and from here on only the clone is used.
        Destroy (p_go);
        _friendGameObject.name = "FriendTemplate_" + p_index;
        
        _friendGameObject.SetActiveRecursively (false);
        
        m_friendGameObjectTemplates[p_index] = _friendGameObject;

        DontDestroyOnLoad (m_friendGameObjectTemplates[p_index]);
        if (m_friendTemplateCB != null) {
            m_friendTemplateCB ();
            Dbg.Log ("Friend Template created!", Dbg.NBLogType.COMMON_LOG);
        }
    }

    /// <summary>
    /// Returns null, with a logged error, when the index is outside 0..1 or no PlayerDataManager
    /// exists.
    /// </summary>
    public PlayerData GetFriendData (int p_index) {
        if (p_index < 0 || p_index >= m_maxNumberOfFriends) {
            Dbg.LogError("Friend index out of ranged.", Dbg.NBLogType.COMMON_ERROR);
            return null;
        }
        if (SingletonComponent<PlayerDataManager>.Instance == null) {
            Dbg.LogError ("No player Data Manager Found.", Dbg.NBLogType.COMMON_ERROR);
            return null;
        }
        return SingletonComponent<PlayerDataManager>.Instance.GetAllyData(p_index);
    }

    public void SetStage (string p_stageId) {
        this.SetStage(p_stageId, false);
    }

    /// <summary>
    /// A forced reset makes LoadStage unload and reload even when the id matches the current stage.
    /// </summary>
    public void SetStage (string p_stageId, bool p_forceReset) {
        m_stageToSwitch = p_stageId;
        // With current stage "A", requesting "A" gives false and requesting "B" gives true.
        m_switching = (m_stageToSwitch != m_currentStage);
        if (p_forceReset) {
            m_switching = true;
        }
        LoadStage();
    }

    /// <summary>
    /// Three cases. When switching away from a loaded stage it unloads everything first. When the
    /// same stage is already loaded and instantiated it returns without doing anything. Otherwise,
    /// with nothing loaded or the flag set but no level object, it loads.
    /// </summary>
    void LoadStage () {
        if (m_switching && m_loaded) {
            UnloadStage ();
        } else if (m_loaded && m_levelGameObject != null) {
            return;
        }
        // Set before loading. When the prefab is missing, the method returns with m_loaded true
        // and m_levelGameObject null, so the next request for the same id skips the early return
        // and tries to load again.
        m_loaded = true;
        m_currentStage = m_stageToSwitch;

        Dbg.Log ("Creating level: " + m_currentStage, Dbg.NBLogType.COMMON_LOG);
        
        string resourcePath = m_prefabRoot + m_currentStage;
        UnityEngine.Object _levelObj = Resources.Load(resourcePath);
        if (_levelObj == null) {
            Dbg.LogWarn("The desired stage prefab cannot be found: " + resourcePath, Dbg.NBLogType.COMMON_WARNING);
            return;
        }
        // The level is placed at the world origin with no rotation.
        m_levelGameObject = Instantiate (_levelObj, Vector3.zero, Quaternion.identity) as GameObject;
        if (m_levelGameObject == null) {
            Dbg.LogError("The desired stage wasn't loaded due to instancing problem!", Dbg.NBLogType.COMMON_ERROR);
            // Cleared so the next call is treated as a fresh load.
            m_loaded = false;
            return;
        }
    }
    /// <summary>
    /// Tears down the level and every tracked character, including the persistent templates, then
    /// asks Unity to release unreferenced assets. Does nothing when no stage is flagged as loaded.
    /// </summary>
    public void UnloadStage () {
        if (!m_loaded) {
            return;
        }
        m_loaded = false;
        if (m_levelGameObject != null) {
            Destroy (m_levelGameObject);
            m_levelGameObject = null;
        }
        if (m_playerGameObject != null) {
            Destroy (m_playerGameObject);
            m_playerGameObject = null;
        }
        if (m_playerGameObjectTemplate != null) {
            Destroy (m_playerGameObjectTemplate);
            m_playerGameObjectTemplate = null;
        }
        if (m_enemyGameObject != null) {
            Destroy (m_enemyGameObject);
            m_enemyGameObject = null;
        }
        for (int i = 0; i < m_friendGameObjects.Length; ++i) {
            if (m_friendGameObjects [i] != null) {
                Destroy (m_friendGameObjects [i]);
                m_friendGameObjects [i] = null;
            }
        }
        for (int i= 0; i < m_friendGameObjectTemplates.Length; i++)
        {
            if (m_friendGameObjectTemplates [i] != null) {
                Destroy (m_friendGameObjectTemplates [i]);
                m_friendGameObjectTemplates [i] = null;
            }
        }
        // Called last, after every tracked reference above has been dropped.
        Resources.UnloadUnusedAssets ();
    }

    /// <summary>
    /// Builds the enemy through MonsterFactory from the struct's name, tags it and fills the
    /// opponent data from the struct. It then computes stats, resets HP and binds the data to the
    /// object's Monster component. On either null return, m_enemyGameObject still holds the created
    /// object.
    /// </summary>
    public Monster CreateMonster (DbPlayerDataStruct p_playerStruct) {
        Dbg.Log ("Creating Monster: " + p_playerStruct.id, Dbg.NBLogType.COMMON_LOG);
        PlayerDataManager _playerDataMng = SingletonComponent<PlayerDataManager>.Instance;
        m_enemyGameObject = Singleton<MonsterFactory>.Instance.CreateMonster (p_playerStruct.name);
        m_enemyGameObject.tag = "Enemy";
        
        PlayerData playerData = _playerDataMng.GetOpponentData ();
        if (playerData == null) {
            Dbg.LogError ("Failed to retreive enemy data.", Dbg.NBLogType.COMMON_ERROR);
            return null;    
        }
        playerData.m_isMonster = true;
        // The display name comes from a localization lookup of the spawned object's name.
        playerData.Name = SingletonComponent<NBLocalization>.Instance.Get (m_enemyGameObject.name);
        
        _playerDataMng.PlayerStructToData (p_playerStruct, playerData);
        // Final values are computed after the struct is copied in, and HP is reset only after
        // that.
        playerData.ComputeFinalValues ();
        playerData.ResetHp ();
        
        Monster monster = m_enemyGameObject.GetComponent<Monster> ();
        if (monster == null) {
            Dbg.LogError("No 'Monster' component attached to this game object.", Dbg.NBLogType.COMMON_ERROR);
            return null;
        }
        monster.Data = playerData;
        Dbg.Log ("Monster's data: " + playerData, Dbg.NBLogType.COMMON_LOG);

        return monster;
    }

    /// <summary>
    /// The tracked enemy is cleared only when it is this monster, while destruction itself always
    /// goes through the factory.
    /// </summary>
    public void DestroyMonster(Monster monster)
    {
        if(monster.gameObject == m_enemyGameObject)
        {
            m_enemyGameObject = null;
        }
        Singleton<MonsterFactory>.Instance.DestroyMonster(monster.gameObject);
    }

    /// <summary>
    /// Gameplay-character request whose result lands in SetPlayerTemplate; it neither sets
    /// IsGenerating nor shows the loading popup.
    /// </summary>
    public void CreatePlayerTemplate (PlayerTemplateCB _playerTemplateCB) {
        this.m_playerTemplateCB = _playerTemplateCB;
        Singleton<CharacterGenerator>.Instance.GenerateGamePlayCharacter(SetPlayerTemplate, SingletonComponent<PlayerDataManager>.Instance.GetPlayerData(), true);
    }

    public void CreatePlayerMainMenuTemplate (PlayerTemplateCB p_callback, bool p_showLoading) {
        CreatePlayerMainMenuTemplate(p_callback, null, true, p_showLoading);
    }

    /// <summary>
    /// Fires the callback and returns at once when a template exists and no refresh is pending.
    /// Otherwise it marks generation as running, falls back to the main player data when playerData
    /// is null, and can show a localized loading popup before requesting a main-menu character for
    /// SetPlayerTemplate.
    /// </summary>
    public void CreatePlayerMainMenuTemplate (PlayerTemplateCB _playerTemplateCB, PlayerData playerData = null, bool p_isMainChara = true, bool p_useLoading = true) {
        if (!m_needUpdatePlayerTemp && m_playerGameObjectTemplate != null) {
            if (_playerTemplateCB != null) {
                _playerTemplateCB();
            }
            return;
        }
        IsGenerating = true;
        m_playerTemplateCB = _playerTemplateCB;
        if (playerData == null) {
            playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
        }
        if (p_useLoading && UIPopupController.Instance != null) {
            UIPopupController.Instance.ShowLoadingPopup(SingletonComponent<NBLocalization>.Instance.Get("character_creation_header"), 
                                                        SingletonComponent<NBLocalization>.Instance.Get("character_creation_content"));
        }
        Singleton<CharacterGenerator>.Instance.GenerateMainMenuCharacter (SetPlayerTemplate, playerData, p_isMainChara);
        // Cleared after the request, so a StopCharacterGeneration during generation sets it back
        // to true and forces a rebuild on the next call.
        m_needUpdatePlayerTemp = false;
    }

    /// <summary>
    /// With the callback dropped and IsGenerating false, a later SetPlayerTemplate invokes no
    /// callback and broadcasts nothing, and the flag forces the next main-menu request to
    /// regenerate.
    /// </summary>
    public void StopCharacterGeneration () {
        m_playerTemplateCB = null;
        IsGenerating = false;
        m_needUpdatePlayerTemp = true;
    }

    /// <summary>
    /// A missing or dummy ally fires the callback instead of generating. Only indices 0 and 1 start
    /// generation.
    /// </summary>
    public void CreateFriendTempalte (PlayerTemplateCB _friendTemplateCB, int _friendIndex = 0) {
        m_friendTemplateCB = _friendTemplateCB;
        PlayerData _friendData = SingletonComponent<PlayerDataManager>.Instance.GetAllyData (_friendIndex);
        if (_friendData == null || _friendData.IsDummy) {
            // The early return happens only when a callback is set.
            if (m_friendTemplateCB != null) {
                m_friendTemplateCB();
                return;
            }
        }
        if (_friendIndex == 0) {
            Singleton<CharacterGenerator>.Instance.GenerateGamePlayCharacter (PrepareFirstFriend, _friendData, false);
        } else if (_friendIndex == 1) {
            Singleton<CharacterGenerator>.Instance.GenerateGamePlayCharacter (PrepareSecondFriend, _friendData, false);
        }
    }

    /// <summary>
    /// Clones the player template into an active "Player" object at the origin, poses it and adds
    /// components, binding the main player data with HP reset. A template must already exist. On a
    /// null return, m_playerGameObject is already set.
    /// </summary>
    public Player CreatePlayer () {
        DungeonManager _dungeonMng = SingletonComponent<DungeonManager>.Instance;
        Dbg.LogWarn(_dungeonMng.name, Dbg.NBLogType.COMMON_WARNING);

        GameObject _playerGameObject = Instantiate(m_playerGameObjectTemplate, Vector3.zero, Quaternion.identity) as GameObject;
        if (_playerGameObject == null) {
            Dbg.LogError("Unable to create player game-obect.", Dbg.NBLogType.COMMON_ERROR);
            return null;
        }
        // The template is inactive, so the clone has to be activated.
        _playerGameObject.SetActiveRecursively(true);
        _playerGameObject.name = "Player";
        _playerGameObject.tag = "Player";
        m_playerGameObject = _playerGameObject;
        
        NBAnimation _nbAnim = _playerGameObject.AddComponent<NBAnimation>();
        if (_nbAnim == null) {
            Dbg.LogError("Unable to create 'NBAnimation' component.", Dbg.NBLogType.COMMON_ERROR);
            return null;
        }
        _nbAnim.ParseConfig(playerAnimConfig);
        
        // Sample applies the first Idle frame at once, so the pose is set before the first update.
        m_playerGameObject.animation.Play("Idle");
        m_playerGameObject.animation.Sample();
        
        SkinnedMeshRenderer mr = _playerGameObject.GetComponent<SkinnedMeshRenderer>();
        mr.gameObject.layer = 9;
        mr.material.color = Color.white;
        
        Player _player = _playerGameObject.AddComponent<Player>();
        if (_player == null) {
            Dbg.LogError("Cannot create 'Player' component.", Dbg.NBLogType.COMMON_ERROR);
            return null;
        }
        PlayerData _playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
        _player.Data = _playerData;
        _playerData.ResetHp();
        
        PlayerController _playerController = _playerGameObject.AddComponent<PlayerController>();
        if (_playerController == null) {
            Dbg.LogError("Cannot create 'PlayerController' component.", Dbg.NBLogType.COMMON_ERROR);
            return null;
        }
        
        PlayerSpecialFx _playerSFx = _playerGameObject.AddComponent<PlayerSpecialFx> ();
        if (_playerSFx == null) {
            Dbg.LogError("Cannot create 'PlayerSpecialFx' component.", Dbg.NBLogType.COMMON_ERROR);
            return null;
        }
        
        PlayerHealFx pHealFx = _playerGameObject.AddComponent<PlayerHealFx>();
        PlayerDamageDisplay pDamageDisplay = _playerGameObject.AddComponent<PlayerDamageDisplay>();

        return _player;
    }

    /// <summary>
    /// Clones a friend template into a live "Friend_i" object tagged "Ally", adds its components
    /// and shadow, and returns it. Returns null with a warning when the slot is out of range or has
    /// no template.
    /// </summary>
    public GameObject CreateFriend (int p_index) {
        PlayerDataManager _playerDataMng = SingletonComponent<PlayerDataManager>.Instance;
        Dbg.Log(_playerDataMng.name + " -- Creating Friend: " + p_index, Dbg.NBLogType.COMMON_LOG);
        if (m_friendGameObjectTemplates == null || p_index < 0 || p_index >= this.m_maxNumberOfFriends || m_friendGameObjectTemplates[p_index] == null) {
            Dbg.LogWarn("Do not create friends.", Dbg.NBLogType.COMMON_WARNING);
            return null;
        }

        GameObject _friendGameObject = Instantiate (m_friendGameObjectTemplates[p_index]) as GameObject;
        _friendGameObject.name = "Friend_" + p_index;
        _friendGameObject.tag = "Ally";

        // Stopping, clearing the clip and disabling auto-play means nothing animates until other
        // code starts a clip.
        _friendGameObject.animation.Stop();
        _friendGameObject.animation.clip = null;
        _friendGameObject.animation.playAutomatically = false;

        m_friendGameObjects[p_index] = _friendGameObject;

        SkinnedMeshRenderer mr = _friendGameObject.GetComponent<SkinnedMeshRenderer>();
        mr.gameObject.layer = 9;
        mr.updateWhenOffscreen = true;

        // Ally stats are recomputed every time a friend is spawned.
        PlayerData friendData = this.GetFriendData(p_index);
        friendData.ComputeFinalValues();

        Friend _friend = _friendGameObject.AddComponent<Friend>();

        CharacterAmbientColor _charaAmbcolor = _friendGameObject.AddComponent<CharacterAmbientColor>();

        CharacterSoundFx charSfx = _friendGameObject.AddComponent<CharacterSoundFx>();

        AttachShadow(_friendGameObject, "Male_ Pelvis");
        
        // The friend starts at (0, 1000, 0), and callers move it into place.
        _friendGameObject.transform.position = Vector3.up * 1000;
        return _friendGameObject;
        
    }

    /// <summary>
    /// Clones the shadow prefab onto the character and points its projector at the transform named
    /// "Male_ Pelvis" in the character's hierarchy. The shadow's active state is set from
    /// p_activate. Does nothing while m_shadowPrefab is unset.
    /// </summary>
    void AttachShadow(GameObject p_character, string p_bone, bool p_activate = false) {
        if(m_shadowPrefab != null) {
            GameObject go = Instantiate(m_shadowPrefab) as GameObject;
            // Adding keeps the prefab's own offset relative to the character before it is
            // parented.
            go.transform.position += p_character.transform.position;
            go.transform.parent = p_character.transform;
            ShadowProjector projector = go.GetComponent<ShadowProjector>();
            projector.Reference = p_character.transform.FindInHierarchy("Male_ Pelvis");
            projector.gameObject.active = p_activate;
        }
    }
}
