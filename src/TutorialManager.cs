/*
 * Runs a scripted first-play tutorial based on a Tutorial.State progress value that is treated as
 * bit flags, and reacts to menu, battle, cutscene and dungeon messages that arrive through
 * Messenger while the component is enabled. InitManager has to run first, because it fills the
 * per-state row tables and prefab names from the "Subtitle" parameter sheet that CreateTutorial
 * relies on. LoadProgress reads the saved flags; the handlers then pick the next tutorial prefab
 * to spawn or the bottom-bar menus to lock. Each "tutorial_completed" message ORs in a flag, saves
 * it, and moves on to the next step or scene. The component also owns one reusable pointing hand,
 * instruction box, subtitle popup and mascot, which tutorial steps show and hide.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Only one object tagged "Tutorial" is tracked at a time: it is found by tag and matched to a step
/// by name.
/// </summary>
public class TutorialManager : SingletonComponent<TutorialManager> {
	
	public delegate void	TutorialMgrInitCB();
	/// <summary>
	/// Completed steps stored as OR-ed Tutorial.State flags; SaveProgress writes this back to save
	/// data as an int.
	/// </summary>
	private Tutorial.State 	m_tutorialProgress;
	public 	GameObject 		m_mascot;
	
	//////////////////////////////////////////////////////////////////////
	// Data Tables
	//////////////////////////////////////////////////////////////////////
	private Dictionary<Tutorial.State, TutorialData> m_tutorialDataMap = new Dictionary<Tutorial.State, TutorialData>();

	/// <summary>
	/// The step whose battle hooks apply. LoadProgress sets it to Combat1 when Combat1 is
	/// unfinished, and CreateTutorial sets it to any state that has both rows and a prefab name.
	/// </summary>
	private Tutorial.State m_currentState;
	public	Tutorial.State currentState { set { m_currentState = value ; } get { return m_currentState;} }
	
	/// <summary>
	/// For each state, the first non-empty AssetPath met while loading rows. It serves as the
	/// Resources path under Tutorial/Prefabs and as the substring used to recognise the live tagged
	/// object.
	/// </summary>
	private Dictionary<Tutorial.State, string>	m_tutorialPrefabNameMap	= new Dictionary<Tutorial.State , string>();

	public	Tutorial.State progress { get { return m_tutorialProgress; } }
	public string progressString
	{
		get
		{
			// Collects the names of single-bit states that are set in progress and joins them with
			// "|". Both enum arrays come back in the same value order, so index i pairs a value
			// with its name.
			List<string> 	completedStates = new List<string>();
			Tutorial.State	state 			= m_tutorialProgress;
			Tutorial.State[]states			= (Tutorial.State[])System.Enum.GetValues(typeof(Tutorial.State));
			string[]		stateNames		= System.Enum.GetNames( typeof(Tutorial.State) );
			for (int i = 0; i < states.Length; i++)
			{
				Tutorial.State cstate = states[i];
				// x & (x-1) is zero only for single bits and zero, so combined masks are skipped:
				// for 4, 4 & 3 is 0 and it is kept; for 6, 6 & 5 is 4 and it is skipped. A zero
				// value passes this test but never matches the progress check below.
				if ((cstate & (cstate-1)) != 0) {
					continue;
				}
				if ((state & (cstate)) != 0) {
					completedStates.Add(stateNames[i]);
					continue;
				}
			}
			return string.Join("|", completedStates.ToArray() );
		}
	}
	
	public bool NeedSpecificFriend( string p_dungeonId )
	{
		// True only for the dungeon id "TUTORIAL_2".
		return ( p_dungeonId == "TUTORIAL_2");
	} 

	public bool IsCompleted(Tutorial.State state)
	{
		// True when every bit of state is set, so passing a combined mask such as AllCombats
		// requires all of its member bits.
		return (m_tutorialProgress & state) == state;
	}
	
	public bool IsCompletedOnly(Tutorial.State state, Tutorial.State filter = Tutorial.State.All)
	{
		// Masks progress with filter and compares the result exactly. IsCompletedOnly(Combat1,
		// AllCombats) is true when Combat1 is the only filter bit set; bits outside the filter are
		// ignored.
		return (m_tutorialProgress & filter) == state;
	}
	
	public bool IsBattleCompleted
	{
		get
		{
			return IsCompleted(Tutorial.State.Combat3);
		}
	}

	public bool showDodgeInstructions = false;
	public bool	DelayShowOchaSaviorAchievement	= false;
	
	/////////////////////////////////////////////////////////////////////
	// Prefabs
	/////////////////////////////////////////////////////////////////////
	private	GameObject 	m_hint;
	private GameObject	m_handPrefab;
	private PointingHand	m_pointer;
	private GameObject	m_subtitlePrefab;
	private GameObject	m_instructionPrefab;
	private SubtitlePopup	m_subtitle;
	private InstructionBox	m_instruction;
	
	void Awake()
	{
		// Loads the three prefabs once. ShowPointer, ShowInstruction and ShowSubtitle instantiate
		// from them on first use.
		m_handPrefab 		= Resources.Load("Tutorial/Prefabs/Tutorial Pointing Hand") 	as GameObject;
		m_instructionPrefab = Resources.Load("Tutorial/Prefabs/Instruction Box") 			as GameObject;
		m_subtitlePrefab 	= Resources.Load("UI/Prefabs/Generic/Ocha Subtitle") 			as GameObject;
		
		Dbg.Assert(m_handPrefab, "Missing reference.");
		Dbg.Assert(m_instructionPrefab, "Missing reference.");
		Dbg.Assert(m_subtitlePrefab, "Missing reference.");
	}

	void OnEnable()
	{
		// Every listener added here has a matching RemoveListener in OnDisable with the same name
		// and handler. Setting enabled to false in LoadProgress or after AfterEnterName removes
		// them all through that path.
		Messenger<MainMenu.Menu		>	.AddListener("mainmenu_screen_enter"					, OnEnterScreen);
		Messenger<NBUIMenuPanel		>	.AddListener("mainmenu_show_panel"						, OnShowPanel);
		Messenger						.AddListener("mainmenu_start"							, OnMainMenuStart);
		Messenger						.AddListener("select_allies"							, OnSelectAllies);
		Messenger<CutsceneController.CutsceneType	>	.AddListener(CutsceneMessage.CUTSCENE_END	, OnCutsceneEnd);
		Messenger<Tutorial.State	>	.AddListener("tutorial_completed"						, OnTutorialCompleted);
		
		Messenger						.AddListener("battle_init"								, OnBattleInit);
		Messenger						.AddListener("battle_start"								, OnBattleStart);
		Messenger						.AddListener("dungeon_cleared_start"					, OnDungeonClearedStart);
		Messenger						.AddListener("dungeon_cleared_end"						, OnDungeonClearedEnd);
		
		Messenger<FriendCell>			.AddListener("dungeon_select_friend"					, OnFriendSelected );
		Messenger						.AddListener("dungeon_enter"							, OnEnterDungeon );
	}

	void OnDisable()
	{
		Messenger<MainMenu.Menu		>	.RemoveListener("mainmenu_screen_enter"					, OnEnterScreen);
		Messenger<NBUIMenuPanel		>	.RemoveListener("mainmenu_show_panel"					, OnShowPanel);
		Messenger						.RemoveListener("mainmenu_start"						, OnMainMenuStart);
		Messenger						.RemoveListener("select_allies"							, OnSelectAllies);
		Messenger<CutsceneController.CutsceneType	>	.RemoveListener(CutsceneMessage.CUTSCENE_END	, OnCutsceneEnd);
		Messenger<Tutorial.State	>	.RemoveListener("tutorial_completed"					, OnTutorialCompleted);
		
		Messenger						.RemoveListener("battle_init"							, OnBattleInit);
		Messenger						.RemoveListener("battle_start"							, OnBattleStart);
		Messenger						.RemoveListener("dungeon_cleared_start"					, OnDungeonClearedStart);
		Messenger						.RemoveListener("dungeon_cleared_end"					, OnDungeonClearedEnd);
		
		Messenger<FriendCell>			.RemoveListener("dungeon_select_friend"					, OnFriendSelected );
		Messenger						.RemoveListener("dungeon_enter"							, OnEnterDungeon );
	}
	
	private	bool IsCombatTutorial(Tutorial.State state)
	{
		// True when state shares any bit with AllCombats.
		return ((state & Tutorial.State.AllCombats) != 0);
	}
	
	
	private void OnFriendSelected( FriendCell p_cell )
	{
		// These analytics events are sent only after Fusion and before Combat3, and only while the
		// current dungeon is TUTORIAL_3.
		if (IsCompleted(Tutorial.State.Fusion) && !IsCompleted(Tutorial.State.Combat3))
		{
			DungeonEventStruct d = SingletonComponent<DungeonManager>.Instance.CurrentDungeonEvent;
			if (d.id == "TUTORIAL_3")
			{
				AnalyticsManager.FirstInstallEvents("tut_selectfriend2");
			}
		}
	}
	
	private void OnEnterDungeon()
	{
		if (IsCompleted(Tutorial.State.Fusion) && !IsCompleted(Tutorial.State.Combat3))
		{
			DungeonEventStruct d = SingletonComponent<DungeonManager>.Instance.CurrentDungeonEvent;
			if (d.id == "TUTORIAL_3")
			{
				AnalyticsManager.FirstInstallEvents("tut_battleloading2");
			}
		}
	}
	
	private void OnDungeonClearedStart()
	{
		// A clear before Combat2 goes through a different analytics call than a clear between
		// Combat2 and Combat3. Once Combat3 is done, nothing is sent.
		if (!IsCompleted(Tutorial.State.Combat2)) {
			Apsalar.NBSendEvent("tut_areaclear",true);
		}
		else if (!IsCompleted(Tutorial.State.Combat3)) {
			AnalyticsManager.FirstInstallEvents("tut_areaclear2");
		}
	}
	
	private void OnDungeonClearedEnd()
	{
		if (!IsCompleted(Tutorial.State.Combat2)) {
			AnalyticsManager.FirstInstallEvents("tut_areaclear_continue");
		}
		else if (!IsCompleted(Tutorial.State.Combat3)) {
			AnalyticsManager.FirstInstallEvents("tut_areaclear2_continue");
		}
	}
	
	private void OnBattleInit()
	{
		// m_currentState is chosen before the battle loads. Combat1 hides both fighters at init,
		// Combat2 spawns its tutorial at init, and Combat3 waits for OnBattleStart.
		if (IsCombatTutorial(m_currentState))
		{
			switch (m_currentState)
			{
			case Tutorial.State.Combat1:
				SingletonComponent<StageManager>.Instance.PlayerObject	.GetComponent<Player>()		.SetVisible(false);
				SingletonComponent<StageManager>.Instance.EnemyObject	.GetComponent<Monster>()	.SetVisible(false);
				break;
				
			case Tutorial.State.Combat2:
				CreateTutorial(Tutorial.State.Combat2);
				break;
			}	
		}
	}
	
	private void OnBattleStart()
	{
		if (IsCombatTutorial(m_currentState))
		{
			switch (m_currentState)
			{
			case Tutorial.State.Combat3:
				CreateTutorial(Tutorial.State.Combat3);
				break;
			}	
		}
	}
	
	public void LoadProgress()
	{
		// Save data holds the flags as an int, and the cast restores them bit for bit.
		m_tutorialProgress = (Tutorial.State)SingletonComponent<SaveData>.Instance.GameData.TutorialProgress;
		Dbg.Log("Load tutorial progress: " + SingletonComponent<SaveData>.Instance.GameData.TutorialProgress.ToString());
		
		// When every step is done the component disables itself, which runs OnDisable and removes
		// all message listeners.
		if (IsCompleted(Tutorial.State.All))
		{
			enabled = false;
		}
		else if (!IsCompleted(Tutorial.State.Combat1))
		{
			m_currentState = Tutorial.State.Combat1;
		}
	}

	public void SaveProgress()
	{
		SingletonComponent<SaveData>.Instance.GameData.TutorialProgress = (int)m_tutorialProgress;
		Dbg.Log("Save tutorial progress: " + SingletonComponent<SaveData>.Instance.GameData.TutorialProgress.ToString());
		
	}
	
	public void ClearProgress()
	{
		m_tutorialProgress = Tutorial.State.None;
	}
	
	public void AddCompletedState(Tutorial.State state)
	{
		// OR keeps earlier flags, so adding the same state twice changes nothing.
		m_tutorialProgress |= state;
	}
	
	private void OnTutorialCompleted(Tutorial.State state)
	{
		AddCompletedState(state);
		// Progress is saved before any scene load below, so the new flag survives the reload.
		SaveProgress();
		
		
		// Combat1 and Combat2 both go back to MainMenuInit; only Combat1 raises the delayed
		// achievement flag.
		if (state == Tutorial.State.Combat1) {
			DelayShowOchaSaviorAchievement = true;
			GameManager gm = SingletonComponent<GameManager>.Instance;
			if (null != gm) {
				gm.LoadScene ("MainMenuInit");
			}
		}
		else if (state == Tutorial.State.Combat2) {
			GameManager gm = SingletonComponent<GameManager>.Instance;
			if (null != gm) {
				gm.LoadScene ("MainMenuInit");
			}
		}
		else if (state == Tutorial.State.Inventory) {
			// The menu steps chain Gacha, then Gacha2, then Inventory, then PreCombat2. Each step
			// removes its own tagged object before creating the next.
			RemoveTutorial(Tutorial.State.Inventory);
			CreateTutorial(Tutorial.State.PreCombat2);
		}
		else if (state == Tutorial.State.Fusion) {
			RemoveTutorial(Tutorial.State.Fusion);
			// Fusion ends the menu steps: all menus open, TUTORIAL_3 is unlocked, and a popup
			// appears whose OK sends analytics and opens the event page.
			MainMenu.Instance.bottomBar.UnlockAllMenus();
			DungeonEventStruct d = SingletonComponent<DungeonManager>.Instance.FindDungeonEvent("TUTORIAL_3");
			if (d != null)
				d.locked = false;
			UIPopupController.Instance.ShowOKPopupMSG("tutorial_completed_header", "tutorial_completed", OnTutorialCompletedPopupOk, "tutorial_completed_button");
		}
		else if (state == Tutorial.State.Gacha) {
			RemoveTutorial(Tutorial.State.Gacha);
			CreateTutorial(Tutorial.State.Gacha2);
		}
		else if (state == Tutorial.State.Gacha2) {
			RemoveTutorial(Tutorial.State.Gacha2);
			CreateTutorial(Tutorial.State.Inventory);
		}
		else if (state == Tutorial.State.Combat3) {
			// Writes a fixed progress value straight into save data, overwriting what SaveProgress
			// just stored, and saves achievement data only when the stored value differs.
			// m_tutorialProgress in memory is left as is.
			if (SingletonComponent<SaveData>.Instance.GameData.TutorialProgress != 379)
			{
				SingletonComponent<SaveData>.Instance.GameData.TutorialProgress = 379;
				SingletonComponent<SaveData>.Instance.GameData.SaveAchievementData();
			}

			GameManager gm = SingletonComponent<GameManager>.Instance;
			if (null != gm) {
				AnalyticsManager.FirstInstallEvents("tut_openingmovie");
				gm.LoadScene ("IntroMovie");
			}
		}

		else if (state == Tutorial.State.AfterEnterName) {
			// Removing this step's object and disabling the component ends all tutorial handling
			// for the session; the player name check runs after that.
			RemoveTutorial(Tutorial.State.AfterEnterName);
			enabled = false;
			MainMenu mm = MainMenu.Instance;
			if( null != mm){
				MainMenu.Instance.CheckPlayerName();
			}
		}
	}
	
	private void OnTutorialCompletedPopupOk()
	{
		AnalyticsManager.FirstInstallEvents("tut_tutendpopup_ok");
		MainMenu.Instance.ShowEventPage();
	}
	
	// Tutorial flow after cutscene is ended.
	private void OnCutsceneEnd( CutsceneController.CutsceneType p_type )
	{
		if (p_type == CutsceneController.CutsceneType.TUTORIAL1) {
			AnalyticsManager.FirstInstallEvents("tut_ochaend");
			// When Combat1 has data and a prefab, creating it here also sets m_currentState to
			// Combat1.
			CreateTutorial(Tutorial.State.Combat1);
			
			// Resume time scale back to normal after tutorial cutscene.
			Time.timeScale = 1.0f;	
		}		
	}
	
	public void RemoveTutorial(Tutorial.State p_state)
	{
		// Does nothing for states without a prefab name. Otherwise it destroys the tagged object
		// only if its name contains that prefab name, so another step's object is left alone.
		if (!m_tutorialPrefabNameMap.ContainsKey(p_state))
			return;
		
		string 	assetName 			  = m_tutorialPrefabNameMap[p_state];
		GameObject currentTutorialObject  = GameObject.FindGameObjectWithTag("Tutorial");		
		if (currentTutorialObject && currentTutorialObject.name.Contains(assetName))
		{
			GameObject.Destroy(currentTutorialObject);
	
		}
	}

	public bool IsTutorialExisting(Tutorial.State p_state)
	{
		// Uses the same name match as RemoveTutorial. Instantiated copies carry the prefab name
		// plus a suffix, which Contains still matches.
		if (!m_tutorialPrefabNameMap.ContainsKey(p_state))
			return false;

		string 	assetName 			  = m_tutorialPrefabNameMap[p_state];
		GameObject currentTutorialObject  = GameObject.FindGameObjectWithTag("Tutorial");		
		if (currentTutorialObject && currentTutorialObject.name.Contains(assetName))
		{
			return true;
		}
		return false;
	}
	public bool IsAnyTutorialExisting()
	{
		// True for any object tagged "Tutorial", whichever step it belongs to.
		GameObject currentTutorialObject  = GameObject.FindGameObjectWithTag("Tutorial");		
		if (currentTutorialObject) {
			return true;
		}
		return false;
	}

	IEnumerator DoCreateTutorialAfterDelay(Tutorial.State p_state, float p_delay)
	{
		// Input stays off during the delay and for one frame after creation. WaitForSeconds runs
		// on scaled time, so a zero timeScale keeps the coroutine waiting here.
		UIPopupController.SetAllInputsEnabled(false);	
		
		yield return new WaitForSeconds(p_delay);
		
		CreateTutorial(p_state);
		
		yield return null;	
		
		// UI is re-enabled whether or not CreateTutorial produced a tutorial.
		UIPopupController.Instance.EnableUI();
	}
	
	public TutorialDataRow GetRandomRowFromParameterData(Tutorial.State p_state)
	{
		TutorialDataRow row = null;
		
		TutorialData data = GetParameterData(p_state);
		// Returns null when the state has no table or the table is empty.
		if( (object)data != null && data.Count > 0) 
		{
			//pick a random entry
			int choice = UnityEngine.Random.Range(0, data.Count);
			
			List<string> keys = new List<string>();
			foreach(string key in data.Keys)
			{
				keys.Add(key);	
			}
			
			row = data[keys[choice]];
		}
			
		return row;	
	}
	
	public TutorialData GetParameterData(Tutorial.State p_state)
	{
		// A missing state logs a warning and returns null instead of throwing.
		if ((object)m_tutorialDataMap != null && m_tutorialDataMap.ContainsKey(p_state))
		{
			return m_tutorialDataMap[p_state];
		}
		else
		{
			Dbg.LogWarn("There is no tutorial data with state: " + p_state, Dbg.NBLogType.TUTORIAL);
			return null;
		}
	}

	//////////////////////////////////////////////////////////////////////
	// Tutorials 
	//////////////////////////////////////////////////////////////////////

	public	Tutorial CreateTutorial(Tutorial.State p_state)
	{
		// Spawns the shared mascot the first time any tutorial is requested, even if the request
		// then fails.
		if (m_mascot == null)
		{
			LoadMascot("Mascot/TutorialMascot");
		}
		
		TutorialData data = null;
		if (m_tutorialDataMap.ContainsKey(p_state))
		{
			data = m_tutorialDataMap[p_state];
		}
		
		// With no rows or no prefab name, null is returned and m_currentState is left unchanged.
		if (data == null || data.Count == 0)
		{
			return null;
		}
		
		if (!m_tutorialPrefabNameMap.ContainsKey(p_state))
		{
			return null;
		}
		else
		{
			string 	assetName 			= m_tutorialPrefabNameMap[p_state];
			
			// m_currentState is set before the reuse check, so asking again for a live step still
			// updates it.
			m_currentState = p_state;
			
			GameObject currentTutorialObject  = GameObject.FindGameObjectWithTag("Tutorial");		
			// Only one tagged object is checked. If it belongs to this step it is returned as is,
			// without Init; otherwise it is destroyed, which takes effect at the end of the frame,
			// and the new prefab is spawned.
			if(currentTutorialObject)
			{
				if (currentTutorialObject.name.Contains(assetName))
				{
					return currentTutorialObject.GetComponent<Tutorial>();
				}
				else
				{
					GameObject.Destroy(currentTutorialObject);
				}
				
			}

			GameObject		prefab			= Resources.Load("Tutorial/Prefabs/" + assetName) 	as GameObject;
			Dbg.Assert(prefab, "Missing reference." );
			GameObject		tutorialObject	= Instantiate(prefab) as GameObject;
			Tutorial		newTutorial 	= tutorialObject.GetComponent<Tutorial>();
			
			if (newTutorial)
			{
				// Init receives every row loaded for this state. A prefab without a Tutorial
				// component returns null, but its instance stays in the scene.
				newTutorial.Init(data);	
			}
			
			return newTutorial;
		}
	}
	
	private void OnSelectAllies()
	{
	}
	
	private void OnMainMenuStart()
	{
		// Until Fusion every bottom-bar menu starts locked; the branches below reopen menus
		// according to combat progress.
		if (!IsCompleted(Tutorial.State.Fusion))
			MainMenu.Instance.bottomBar.LockAllMenus();
		
		// After Combat1 alone, Home opens. Character and Treasure stay shut until Gacha, Character
		// also stays shut until Inventory, and TUTORIAL_2 is locked until Inventory is done.
		if (IsCompletedOnly(Tutorial.State.Combat1, Tutorial.State.AllCombats))
		{
			MainMenu.Instance.bottomBar.UnlockMenu(MainMenu.Menu.Home);
			MainMenu.Instance.bottomBar.UnlockMenu(MainMenu.Menu.Character);
			MainMenu.Instance.bottomBar.UnlockMenu(MainMenu.Menu.Treasure);
			
			if (!IsCompleted(Tutorial.State.Gacha))
			{
				MainMenu.Instance.bottomBar.LockMenu(MainMenu.Menu.Character);
				MainMenu.Instance.bottomBar.LockMenu(MainMenu.Menu.Treasure);
			}
			
			if (!IsCompleted(Tutorial.State.Inventory))
			{
				MainMenu.Instance.bottomBar.LockMenu(MainMenu.Menu.Character);
				DungeonEventStruct d = SingletonComponent<DungeonManager>.Instance.FindDungeonEvent("TUTORIAL_2");
				if (d != null)
					d.locked = true;
			}
		}
		else if (IsCompletedOnly(Tutorial.State.Combat1 | Tutorial.State.Combat2, Tutorial.State.AllCombats))
		{
			// After Combat1 and Combat2, the three menus open and TUTORIAL_3 stays locked until
			// Fusion.
			MainMenu.Instance.bottomBar.UnlockMenu(MainMenu.Menu.Home);
			MainMenu.Instance.bottomBar.UnlockMenu(MainMenu.Menu.Character);
			MainMenu.Instance.bottomBar.UnlockMenu(MainMenu.Menu.Treasure);
			
			if (!IsCompleted(Tutorial.State.Fusion))
			{
				DungeonEventStruct d = SingletonComponent<DungeonManager>.Instance.FindDungeonEvent("TUTORIAL_3");
				if (d != null)
					d.locked = true;
			}
		}
		else if (IsCompleted(Tutorial.State.AllCombats))
		{
			MainMenu.Instance.bottomBar.UnlockAllMenus();
		}
	}

	void Start()
	{

	}
	
	/// <summary>
	/// Must run before CreateTutorial, which finds nothing until these tables are filled.
	/// </summary>
	public void InitManager(TutorialMgrInitCB p_completeCB = null)
	{
		NBProfiler.BeginTask("[TUTORIAL_MANAGER][INIT_MANAGER]");
		LoadTutorialData();	
		NBProfiler.EndTask("[TUTORIAL_MANAGER][INIT_MANAGER]");
	}
	
	private void LoadTutorialData()
	{
		// Each row of the "Subtitle" sheet is one tutorial line; columns 0 to 10 map in order to
		// the row fields below.
		NBBinaryFormat param = ParameterManager.Instance.GetParametersFor("Subtitle");
		
		string[] names = System.Enum.GetNames(typeof(Tutorial.State));
		// Set of enum names, so a Type that is not a state is skipped before Enum.Parse, which
		// would throw on it.
		Dictionary<string, string> typeMap = new Dictionary<string, string>();
		foreach( string n in names )
		{
			typeMap.Add(n, n);	
		}
		
		int rowCount 				= param.RowsCount;
		List<string> rowsNames 		= param.RowsNames;
		for( int rowIndex = 0 ; rowIndex < rowCount; ++rowIndex)
		{
			TutorialDataRow row 	= new TutorialDataRow();
			string key				= rowsNames[rowIndex];
			row.Id 					= key;
			row.Type 				= param.GetData(rowIndex, 0);	
			row.SubtitleKey 		= param.GetData(rowIndex, 1);	
			row.AssetPath 			= param.GetData(rowIndex, 2);	
			row.CallbackStr 		= param.GetData(rowIndex, 3);	
			row.NextId 				= param.GetData(rowIndex, 4);		
			row.MascotFacial 		= param.GetData(rowIndex, 5);	
			row.MascotAnim 			= param.GetData(rowIndex, 6);	
			row.Sound 				= param.GetData(rowIndex, 7);	
			row.Music 				= param.GetData(rowIndex, 8);
			row.TriggerKey			= param.GetData(rowIndex, 9);
			row.Arg					= param.GetData(rowIndex, 10);
			

			if(!typeMap.ContainsKey(row.Type))
			{
				continue;	
			}
			
			Tutorial.State state = (Tutorial.State)System.Enum.Parse(typeof(Tutorial.State), row.Type);
			
			// Only the first row of a state with a non-empty AssetPath sets its prefab; later
			// AssetPaths for that state are ignored.
			if (!m_tutorialPrefabNameMap.ContainsKey(state) && row.AssetPath != string.Empty)
			{
				m_tutorialPrefabNameMap.Add(state, row.AssetPath);	
			}

			// Rows are grouped per state and keyed by row Id.
			if (m_tutorialDataMap.ContainsKey(state))
			{
				TutorialData tutorialData = m_tutorialDataMap[state];
				tutorialData.Add(row.Id,row);
			}
			else
			{
				TutorialData tutorialData = new TutorialData();
				tutorialData.Add(row.Id,row);
				m_tutorialDataMap.Add(state, tutorialData);
			}
		}

		// The sheet is unloaded once its rows have been copied into the dictionaries.
		ParameterManager.Instance.UnloadParametersFor("Subtitle");
		param = null;
	}
	
	
	public void ShowInstruction(string p_text, InstructionBox.Anchor p_anchor=InstructionBox.Anchor.Top)
	{
		// The box is created once, placed on PopUpLayer under the popup panel, and reused; later
		// calls only change its anchor and text.
		if (!m_instruction)
		{
			GameObject go = Instantiate(m_instructionPrefab) as GameObject;

			Dbg.Assert(go, "Missing reference.");
			if (!go)
			{
				return;
			}
			
			go.transform.SetLayerRecursively(LayerMask.NameToLayer("PopUpLayer"));
			
			go.transform.parent = UIPopupController.Instance.Panel;
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
			
			UIAnchor 	uianchor = go.transform.GetComponentInChildren<UIAnchor>();
			if (uianchor)
			{
				// The anchor gets the camera that renders the box's layer, which is why it is set
				// after the layer change.
				uianchor.uiCamera = NGUITools.FindCameraForLayer(go.layer);
			}
			
			m_instruction = go.GetComponent<InstructionBox>();
			Dbg.Assert(m_instruction, "Missing reference.");
		}
		
		if (m_instruction)
		{
			m_instruction.anchor = p_anchor;
			m_instruction.text = p_text;
			m_instruction.Show();
		}
	}
	
	public void HideInstruction()
	{
		if(!m_instruction)
		{
			return;		
		}

		m_instruction.Hide();
	}
	
	
	public void ShowSubtitle(string p_text, bool p_showMascot = true, string p_mascotAnimName = "", string p_mascotFace="", string p_soundName="", PopupCallback p_onClose = null, bool p_isTutorial=false, bool p_behindUIBar = false, bool p_blockUIBar = true)
	{
		// The popup is created once and reused. Each call re-parents and re-layers it, because an
		// earlier call may have placed it elsewhere.
		if (!m_subtitle)
		{
			GameObject go = Instantiate(m_subtitlePrefab) as GameObject;
			
			Dbg.Assert(go, "Missing reference.");
			if (!go)
			{
				return;
			}

			m_subtitle = go.GetComponent<SubtitlePopup>();
			Dbg.Assert(m_subtitle, "Missing reference.");
		}
		
		if (m_subtitle)
		{
			// Behind the UI bar, the popup sits under the main menu's subtitle panel on
			// MascotLayer, raised 165 units. If that panel is missing, the popup keeps its
			// previous parent.
			if (p_behindUIBar)
			{
				if (MainMenu.Instance.m_panelSubtitle)
				{
					m_subtitle.transform.SetLayerRecursively(LayerMask.NameToLayer("MascotLayer"));
					
					m_subtitle.transform.parent = MainMenu.Instance.m_panelSubtitle.transform;
					m_subtitle.transform.localScale = Vector3.one;
					
					if (m_subtitle.m_offset)
					{
						m_subtitle.m_offset.localPosition = Vector3.up * 165f;
					}
					
					// Blocking locks the "UI_Bar" camera and stretches the collider to 1000 units
					// tall around the centre. Otherwise the collider becomes a 200-unit strip
					// centred at -170.
					if (p_blockUIBar)
					{
						UIPopupController.LockUICamera("UI_Bar", true); 
						
						BoxCollider box = m_subtitle.collider as BoxCollider;
						if (box)
						{
							box.center = new Vector3(box.center.x, 0, box.center.z);
							box.size = new Vector3(box.size.x, 1000, box.size.z);
						}
					}
					else
					{
						BoxCollider box = m_subtitle.collider as BoxCollider;
						if (box)
						{
							box.center = new Vector3(box.center.x, -170, box.center.z);
							box.size = new Vector3(box.size.x, 200, box.size.z);
						}
					}
				}
			}
			else
			{
				// Default placement: under the popup panel, on PopUpLayer, offset 82 units up.
				m_subtitle.transform.SetLayerRecursively(LayerMask.NameToLayer("PopUpLayer"));
				m_subtitle.transform.parent = UIPopupController.Instance.Panel;
				m_subtitle.transform.localScale = Vector3.one;
				
				if (m_subtitle.m_offset)
				{
					m_subtitle.m_offset.localPosition = Vector3.up * 82.0f;
				}
			}
			
			if (m_subtitle.m_spriteOverlay)
			{
				// The overlay follows p_blockUIBar in both placements.
				m_subtitle.m_spriteOverlay.enabled = p_blockUIBar;
			}
			
			m_subtitle.transform.localPosition = Vector3.zero;
			
			UIAnchor 	uianchor = m_subtitle.m_anchor;
			if (uianchor)
			{
				uianchor.uiCamera = NGUITools.FindCameraForLayer(m_subtitle.gameObject.layer);
			}
			
			m_subtitle.Show(p_text, p_showMascot, p_mascotAnimName, p_mascotFace, p_soundName, p_onClose, p_isTutorial);
		}
	}
	
	public void EndSubtitle()
	{
		if (m_subtitle)
		{
			m_subtitle.Hide();
		}
		
		// Unlocks the UI_Bar camera even if this subtitle never locked it.
		UIPopupController.LockUICamera("UI_Bar", false); 
	}
	
	public void ShowMascot(bool p_enable)
	{
		if(m_mascot == null)
		{
			return;
		}
		if (!p_enable)
		{
			// The animation is stopped before the mascot is deactivated.
			Animation 	anim 	= m_mascot.GetComponentInChildren<Animation>();
			
			if (anim)
			{
				anim.Stop();
			}
		}
		
		m_mascot.SetActiveRecursively(p_enable);
	}
	
	public void LoadMascot(string p_mascotPath)
	{
		// Instantiates the mascot and hides it. On a failed load m_mascot keeps its previous
		// value, so CreateTutorial tries again on its next call while it is null.
		Object o = Resources.Load(p_mascotPath);
		if( o != null )
		{
			GameObject mascot = GameObject.Instantiate(o) as GameObject;
			
			if(mascot != null)
			{
				m_mascot = mascot;
				
				if(m_mascot == null)
				{
					Dbg.LogError("[Error] Unable to find mascot in path: " + p_mascotPath);
				}
				else
				{
					m_mascot.SetActiveRecursively(false);
				}
			}
			else
			{
				Dbg.LogError("[Error] Unable to find mascot in path: " + p_mascotPath);
			}
		}
		else
		{
			Dbg.LogError("[Error] Unable to find mascot model in path: " + p_mascotPath);
		}
	}
	
	//////////////////////////////////////////////////////////////////////
	// Menu Panels
	//////////////////////////////////////////////////////////////////////
	private void OnShowPanel(NBUIMenuPanel panel)
	{
		// The home panel starts the next menu step for the current progress after 0.5 seconds.
		// After Combat1 alone the order is Gacha, Gacha2 (switching to Treasure first), Inventory,
		// then PreCombat2, each only if its object is not already up; after Combat2 it is Fusion,
		// and after all combats it is AfterEnterName.
		if (panel is HomePanel)
		{
			if (IsCompletedOnly(Tutorial.State.Combat1, Tutorial.State.AllCombats))
			{
				if (!IsCompleted(Tutorial.State.Gacha))
				{
					if (!IsTutorialExisting(Tutorial.State.Gacha))
					{
						StartCoroutine(DoCreateTutorialAfterDelay(Tutorial.State.Gacha, 0.5f));
					}
				}
				else if (!IsCompleted(Tutorial.State.Gacha2))
				{
					if (!IsTutorialExisting(Tutorial.State.Gacha2))
					{
						StartCoroutine(MainMenu.Instance.SwitchToNextScreen(MainMenu.Menu.Treasure));
						StartCoroutine(DoCreateTutorialAfterDelay(Tutorial.State.Gacha2, 0.5f));
					}
				}
				else if (!IsCompleted(Tutorial.State.Inventory))
				{
					if (!IsTutorialExisting(Tutorial.State.Inventory))
					{
						StartCoroutine(DoCreateTutorialAfterDelay(Tutorial.State.Inventory, 0.5f));
					}
				}
				else if (!IsTutorialExisting(Tutorial.State.PreCombat2))
				{
					StartCoroutine(DoCreateTutorialAfterDelay(Tutorial.State.PreCombat2, 0.5f));
				}
			}
			else if (IsCompletedOnly(Tutorial.State.Combat1 | Tutorial.State.Combat2, Tutorial.State.AllCombats))
			{
				if (!IsCompleted(Tutorial.State.Fusion))
				{
					if (!IsTutorialExisting(Tutorial.State.Fusion))
					{
						StartCoroutine(DoCreateTutorialAfterDelay(Tutorial.State.Fusion, 0.5f));
					}
				}
			}
			else if (IsCompleted(Tutorial.State.AllCombats))
			{
				if (!IsCompleted(Tutorial.State.AfterEnterName))
				{
					StartCoroutine(DoCreateTutorialAfterDelay(Tutorial.State.AfterEnterName, 0.5f));
				}
					
				
			}
		}
		
		// Panel analytics are sent only between Fusion and Combat3.
		if (IsCompleted(Tutorial.State.Fusion) && !IsCompleted(Tutorial.State.Combat3))
		{
			if (panel is EventSelectPanel)
			{
				AnalyticsManager.FirstInstallEvents("tut_hunt2");
			}
			else if (panel is FriendSelectPanel)
			{
				AnalyticsManager.FirstInstallEvents("tut_dungeon3");
			}
		}
		
		// Between Inventory and Combat2, opening the character panel from the dungeon screen hides
		// the pointer.
		if (!IsCompleted(Tutorial.State.Combat2)
			&& IsCompleted(Tutorial.State.Inventory) 
			&& panel is CharacterInfoPanel)
		{
			Dbg.Assert(MainMenu.Instance && MainMenu.Instance.currScreen, "Missing reference." );
			if (MainMenu.Instance.currScreen is DungeonMenuScreen)
			{
				HidePointer();
			}
		}
	}
	
	private void OnEnterScreen(MainMenu.Menu menu)
	{
		Dbg.Log("Entering screen: " + menu);
		// Any screen change hides the pointer and cancels a pending delayed one.
		HidePointer();
	}
	
	public IEnumerator DoShowPointer(Pointer p_pointer)
	{
		if (p_pointer == null)
		{
			yield break;
		}
		
		// Waits in real time, so the delay still runs when timeScale is 0.
		float 	nextTime = Time.realtimeSinceStartup + p_pointer.delay;
		while (Time.realtimeSinceStartup < nextTime)
		{
			yield return null;
		}
		
		ShowPointer(p_pointer.location, p_pointer.direction, p_pointer.parent);
	}
	
	public void ShowPointerWithDelay(Vector3 p_location, PointingHand.Direction p_direction, Transform p_parent, float p_delay)
	{
		Pointer pointer 	= new Pointer();
		pointer.location 	= p_location;
		pointer.direction 	= p_direction	;
		pointer.parent 		= p_parent	;
		pointer.delay 		= p_delay		;
		
		// Started by name so that HidePointer can cancel it with StopCoroutine("DoShowPointer").
		// The string form passes only one argument, so the request is wrapped in a Pointer.
		StartCoroutine("DoShowPointer", pointer);
	}
	
	public void ShowPointerAtBottomMenu(MainMenu.Menu menu, float p_delay=0f)
	{
		// The index must be 0 to 7 to address the button array; any other value does nothing.
		if ((int)menu < 0  || (int)menu >= 8)
		{
			return;
		}
		
		Transform		button 		= MainMenu.Instance.bottomBar.m_buttons[(int)menu].transform;
		Vector3			location	= button.localPosition;
		
		// The button's local y is added to the bar's original y: a bar at -300 with a button at 10
		// gives -290. z is fixed at -5.
		location.y = MainMenu.Instance.bottomBarOriginalPos.y + button.localPosition.y;
		location.z = -5;
		Dbg.Assert(MainMenu.Instance.bottomBar, "Missing reference.");
		UIPanel 		panel 		= NGUITools.FindInParents<UIPanel>(MainMenu.Instance.bottomBar.gameObject);
		Dbg.Assert(panel, "Missing reference.");
		// A delay of zero shows the pointer at once, a positive delay goes through DoShowPointer,
		// and a negative delay shows nothing.
		if (p_delay == 0)
		{
			ShowPointer(location, PointingHand.Direction.Down, panel.transform);
		}
		else if (p_delay > 0)
		{
			Pointer pointer 	= new Pointer();
			
			pointer.location 	= location;
			pointer.direction 	= PointingHand.Direction.Down;
			pointer.parent 		= panel.transform;
			pointer.delay 		= p_delay;
			
			StartCoroutine("DoShowPointer", pointer);
		}
	}

	public void ShowPointer(Vector3 p_location, PointingHand.Direction p_direction, Transform p_parent)
	{
		// A single hand is created on first use and reused after that.
		if (!m_pointer)
		{
			GameObject	go	= Instantiate(m_handPrefab) as GameObject;
			Dbg.Assert(go, "Missing reference.");
			m_pointer 		= go.GetComponent<PointingHand>();
		}
		
		Dbg.Assert(m_pointer, "Missing reference.");
		Transform oldparent = m_pointer.transform.parent;
		m_pointer.transform.parent = p_parent;
		// When the parent changes, the hand takes the new parent's layer, and toggling the sprite
		// makes it redraw there.
		if (p_parent && p_parent != oldparent)
		{
			m_pointer.transform.SetLayerRecursively(p_parent.gameObject.layer);
			if (m_pointer.sprite)
			{
				// force update
				m_pointer.sprite.enabled = false;
				m_pointer.sprite.enabled = true;
			}
		}
		
		// Scale and active state are reset on every call before the hand is aimed.
		m_pointer.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
		m_pointer.gameObject.SetActiveRecursively(true);		
		m_pointer.PointTo(p_location, p_direction);
	}
	
	public void HidePointer()
	{
		// Stops any pending delayed show first, so it cannot bring the hand back after this hide.
		StopCoroutine("DoShowPointer");
		if (!m_pointer)
		{
			return;
		}

		m_pointer.gameObject.SetActiveRecursively(false);
		// Parking the hand under the popup panel means it is not destroyed along with the panel it
		// last pointed in.
		m_pointer.transform.parent = UIPopupController.Instance.Panel;
	}
	
	/// <summary>
	/// Holds one delayed pointer request: location, direction, parent and delay, read by
	/// DoShowPointer.
	/// </summary>
	public class Pointer
	{
		public Vector3 			location;
		public PointingHand.Direction	direction;
		public Transform		parent;
		public float			delay;
	} 
}
