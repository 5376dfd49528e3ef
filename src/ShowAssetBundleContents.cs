/*
 * Loads Unity asset bundles through WWW, either from streaming assets as file URLs or from http
 * addresses, logs their contents and memory sizes, and builds characters from a database bundle, a
 * base bundle and one bundle per equipment part. Each load goes through Load, which stores a
 * callback in m_onLoaded and a URL in location, then LoadBundle waits on the shared www field and
 * passes it to the callback or, with no callback, to LoadContent. Callbacks start the next Load,
 * so a chain walks equipmentNames by index: the database at 0, the base at 1 and the parts from 2
 * on. Inspector booleans polled in Update act as one-shot triggers and are reset once handled. A
 * new Load should start only from a callback or after the previous one has finished, since it
 * replaces www and the m_onLoaded that the earlier coroutine reads at its end.
 */
using UnityEngine;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.IO;

//sniplets from
//http://unity3d.com/support/documentation/Manual/AssetBundles-Cache.html
//http://stackoverflow.com/questions/12226035/its-more-advanced-assetbundle-cache-tutorial-in-unity3d

public class ShowAssetBundleContents : MonoBehaviour
{
	/// <summary>
	/// Gates all drawing in OnGUI.
	/// </summary>
	public bool m_enableOnGUI;

	[Header("- Equipment Names")]
	public List<string> equipmentNames;
	/// <summary>
	/// Cursor into equipmentNames while loadAllNames is set: StartScript reads index 0,
	/// DownloadBase moves to 1, and StartEquipmentDownload restarts at 2.
	/// </summary>
	int equipmentIndex;

	[Header("- Equipments Prefab")]
	public Object[] m_equipments;
	/// <summary>
	/// Per-slot texture choice, indexed by equipmentIndex - 2 in LoadAllEquipment (slots 0 to 4)
	/// and by m_equipIdx in OnEquipmentLoaded (slots 0 to 5).
	/// </summary>
	public int[] m_textureIdx;
	public int[] m_maxTextureIdx;

	/// <summary>
	/// Used only when loadAllNames is false: copied into assignedAsset before a Load with an empty
	/// location.
	/// </summary>
	public Object m_CEDatabase;
	public Object m_characterBase;
	public Object assignedAsset;

	public bool showAssigned;
	public bool showAssignedAsMesh;
	public bool showSelected;

	public bool loadGameObjects;
	public bool instantiatePlayer;

	public MemoryInfo m_memoryInfo;

	/// <summary>
	/// Bundle names cycled by the "Load Assignee WWW" button and by loadAllWWW; m_index is the
	/// button's cursor.
	/// </summary>
	public List<string> m_assignList;
	List<WWW> m_wwwAssignList;
	int m_index;

	const string m_characterBundleLoc = "/assetbundles/characters/";
	const string m_commonBundleLoc = "/assetbundles/characters/common/";
	/// <summary>
	/// Resolves to "/assetbundles/characters/common/weapons/", relative to
	/// Application.streamingAssetsPath like the other locations.
	/// </summary>
	const string m_weaponBundleLoc = m_commonBundleLoc + "weapons/";

	const string m_maleBundleLoc = m_characterBundleLoc + "male/";
	/// <summary>
	/// Chooses between loading by path from equipmentNames and loading from the Object references
	/// set in the inspector.
	/// </summary>
	public bool loadAllNames = true;
	public bool m_autoLoadBase = true;

	public string assignName = string.Empty;

	public bool m_autoReleaseAfterLoad = true;
	public bool instantiteGO = true;
	public List<UIAtlas> m_atlasList = new List<UIAtlas>();

	[Header("- File To Download")]
	public string[] filesToDownload;
	int fileDownloadedIndex = 0;


	#region Load & Set

	/// <summary>
	/// Callback that receives the finished WWW once LoadBundle has checked it for errors.
	/// </summary>
	private delegate void OnLoaded(WWW www);

	#endregion

	/// <summary>
	/// Main asset of the base bundle, set by SetBase; AutoCreate and LoadSet do nothing while it is
	/// null.
	/// </summary>
	object m_characterBaseObj = null;


	WWW www;

	//This is an instance that may be reused as long as its asset bundle is currently loaded.
	//Note: Application memory will increase by the uncompressed size of the bundle,
	//even if this AssetBundle object instance is deleted, as long as there are GameObject instances alive which use assets from this AssetBundle.
	//Reloading this asset bundle object instance will reuse the memory in this case.
	//Example where this asset bundle would still be in memory: 
	//     AssetBundle ab = www.assetBundle;
	//     Instantiate(ab.mainAsset);
	//     DestroyImmediate(ab);
	//     GameObject.Destroy would work on the GameObject in this case, since the asset bundle was destroyed without unloading all objects.
	//Solution:
	//Use ab.Unload(true) to ensure that no assets are used before destroying the asset bundle, 
	//or instantiate all objects you need before destroying the object.
	public bool unloadeAllAssets = true;
	public bool m_nullWWW = true;
	public bool m_loadMainAsset = true;

	public bool unloadOnClear = true;
	public bool m_nullAtlasTexture = true;

	public bool overrideFromServer = true;

	public bool unloadAllWWW;
	public bool loadAllWWW;

	/// <summary>
	/// Elements gathered by one equipment chain; CreateCharacter hands them over and UnLoadAssets
	/// empties the list, so the stop counts in the callbacks start from zero each time.
	/// </summary>
	List<CharacterElement> m_equipmentsCE = new List<CharacterElement>();


	List<GameObject> tempLoadedGao;


	CharacterElementManager cem;

	/// <summary>
	/// Returns true if it is ready to call www.assetBundle.
	/// </summary>
	bool CanShow
	{
		get
		{
			return assignedAsset != null && ( www == null || www.isDone);
		}
	}

	string location = string.Empty;


	private void Load(OnLoaded _onLoaded = null, string _location = "")
	{
		m_onLoaded = _onLoaded;
		Dbg.Log(" --> Load Start <-- ", Dbg.NBLogType.COMMON_LOG);

		string prefix = "file:///";
		if (_location.Contains("http"))
		{
			location = _location;
		}
		else
		{
			location = prefix + _location;
		}

		Dbg.Log("Selected Asset Location : " + location, Dbg.NBLogType.COMMON_LOG);

		// Start time; LoadBundle turns it into the elapsed load time on success.
		loadingTime = Time.time;
		StartCoroutine(LoadBundle());
	}

	float loadingTime;
	OnLoaded m_onLoaded = null;
	#region Process Routines

	/// <summary>
	/// Lists are created and sets identified before StartScript can run, and cem is fetched first
	/// because every chain callback returns early without it.
	/// </summary>
	void Start()
	{
		m_wwwAssignList = new List<WWW>();
		m_equipmentsCE = new List<CharacterElement>();
		IdentifySets(ref m_setNames);
		cem = SingletonComponent<CharacterElementManager>.Instance;
		// Random mode also needs the database and base, so it forces the start.
		if (m_autoLoadBase || m_randomMode)
		{
			StartScript();
		}
	}

	void StartScript()
	{
		Dbg.Log(" Start loading all assetBundles.", Dbg.NBLogType.COMMON_LOG);
		if (loadAllNames)
		{
			// equipmentIndex is still 0 here, so the first entry of equipmentNames must name the
			// database bundle.
			string name = equipmentNames[equipmentIndex];

			string _location = Application.streamingAssetsPath + "/" + name + ".assetbundle";
			Load(OnCEDatabaseLoaded, _location);
		}
		else
		{
			if (m_CEDatabase != null)
			{
				assignedAsset = m_CEDatabase;
				Load(OnCEDatabaseLoaded, string.Empty);
			}
		}
	}

	/// <summary>
	/// Runs as the callback for each equipment bundle. selectIndex = equipmentIndex - 2 maps
	/// entries 2 to 6 to slots 0 to 4. The slot's texture index comes from m_textureOffset, checked
	/// against the count cem reports for that element. Once the last slot or five elements are
	/// reached, the character is built; otherwise the next entry is loaded with this method as the
	/// callback.
	/// </summary>
	private void LoadAllEquipment(WWW _www = null)
	{
		if (cem == null)
			return;
		string name = equipmentNames[equipmentIndex];
		string _location = Application.streamingAssetsPath + "/" + name + ".assetbundle";

		bool isLeg = false;

		const int offsetIndex = -2;
		int selectIndex = equipmentIndex + offsetIndex;


		// Only the last path segment names the element, so an entry such as "/x/y/a_b" is looked
		// up as "a_b".
		string elName = Path.GetFileName(name);
		m_maxTextureIdx[selectIndex] =  cem.GetMaxTexture(elName);
		 int maxT = m_maxTextureIdx[selectIndex];
		m_textureIdx[selectIndex] = m_textureOffset;
		int curIdx = m_textureIdx[selectIndex];

		// Out-of-range offsets wrap to 0 and m_textureOffset is reset as well. For example, with 3
		// textures an offset of 3 or -1 gives texture 0.
		if(curIdx < 0 || curIdx >= maxT)
		{
			m_textureOffset = 0;
			curIdx = 0;
			m_textureIdx[selectIndex] = 0;
		}
		
		CharacterElement ce = cem.GetCharacterElement(elName, curIdx, isLeg);
		
		if (ce != null)
		{
			ce.LoadSync(_www);
			m_equipmentsCE.Add(ce);
		}

		// The stop depends on selectIndex reaching 4 or on the element count, so the chain ends
		// after entry 6 even if some lookups returned null.
		if (selectIndex >= 4 || m_equipmentsCE.Count >= 5)
		{
			//After End;
			CreateCharacter();
		}
		else
		{
			equipmentIndex++;
			name = equipmentNames[equipmentIndex];
			_location = Application.streamingAssetsPath + "/" + name + ".assetbundle";
			Load(LoadAllEquipment, _location);
		}
	}

	/// <summary>
	/// Handles the database bundle. The main asset must be a CharacterElementHolder, or the cast
	/// throws before cem is filled.
	/// </summary>
	private void OnCEDatabaseLoaded(WWW _www)
	{
		if (cem == null)
			return;
		Object obj = _www.assetBundle.mainAsset;
		CharacterElementHolder cehObj = (CharacterElementHolder)(object)obj;
		cem.LoadCEDatabase(cehObj);

		// Starts the base load now. The rest of this method only uses obj and cem, not the www
		// field that the new load replaces.
		DownloadBase();
		float cehObjSize = NBProfiler.GetRuntimeMemorySizeInMB(obj);
		Dbg.LogWarn(" !!!! CharacterCEDatabase Size : " +  cehObjSize + " MB !!!!", Dbg.NBLogType.COMMON_WARNING);
		// The local reference is dropped before unloading unused assets and collecting, after the
		// holder has been handed to cem.
		obj = null;
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
		// Part lists keyed by the names in m_parts, which AutoCreate picks from.
		allMaleParts = cem.GetCharacterElements("male");

		if (m_randomMode)
		{
			// AutoCreate returns early while m_characterBaseObj is still null; the timer in Update
			// then retries.
			AutoCreate();
		}
	}

	void DownloadBase()
	{
		if (loadAllNames)
		{
			// Moves the cursor from the database entry to the base entry, index 1.
			equipmentIndex++;
			string name = equipmentNames[equipmentIndex];

			string _location = Application.streamingAssetsPath + "/" + name + ".assetbundle";
			Load(SetBase, _location);
		}
		else
		{
			assignedAsset = m_characterBase;
			Load(SetBase, string.Empty);
		}
	}

	/// <summary>
	/// Last step of the startup chain; no further Load is started.
	/// </summary>
	private void SetBase(WWW _www)
	{
		m_characterBaseObj = _www.assetBundle.mainAsset;
	}

	/// <summary>
	/// Self-chaining: a call with null only starts the first address, and each completed download
	/// is saved before the next one starts. It stops once fileDownloadedIndex reaches the array
	/// length.
	/// </summary>
	void DownloadGivenFiles(WWW _www = null)
	{
		if (filesToDownload == null)
			return;

		if (_www != null)
		{
			SaveToDisk(_www);
		}

		if (fileDownloadedIndex < filesToDownload.Length)
		{
			string location = filesToDownload[fileDownloadedIndex];
			Dbg.Log(" File to Load : " + location, Dbg.NBLogType.COMMON_LOG);
			Load(DownloadGivenFiles, location);
			fileDownloadedIndex++;
		}
	}

	void SaveToDisk(WWW _www)
	{
		if (_www == null)
			return;
		// The file name is the last segment of the URL, and an existing file of that name in
		// streaming assets is replaced.
		string fileName = Path.GetFileName(_www.url);
		string location = Application.streamingAssetsPath + "/" + fileName;

		if (File.Exists(location))
		{
			File.Delete(location);
		}

		Dbg.LogWarn("-- > Writing file: " + location, Dbg.NBLogType.COMMON_WARNING);
		File.WriteAllBytes(location, _www.bytes);
	}

	void ShowSelection()
	{

	}

	/// <summary>
	/// Rebuilds equipmentNames as database, base, then one random element per part in m_parts
	/// order, and starts the equipment chain. Every part key must exist in allMaleParts with at
	/// least one element.
	/// </summary>
	void AutoCreate()
	{
		if (cem == null)
			return;

		if (m_characterBaseObj == null)
		{
			Dbg.Log("The base was not loaded", Dbg.NBLogType.COMMON_LOG);
			return;
		}

		if (m_autoDelCharacter)
		{
			DeleteCharacters();
		}
		
		equipmentNames.Clear();

		equipmentNames.Add(m_defaultCEM);
		equipmentNames.Add(m_defaultBase);

		for (int i = 0; i < m_parts.Length; i++)
		{
			string key = m_parts[i];
			int maxCount = allMaleParts[key].Count;
			// Random.Range with int bounds excludes the maximum, so useIndex runs from 0 to
			// maxCount - 1.
			int useIndex = Random.Range(0, maxCount);

			// The extension is stripped because StartEquipmentDownload appends ".assetbundle"
			// again.
			string useItemName = allMaleParts[key][useIndex].bundleName.Replace(".assetbundle", string.Empty);

			string bundleTree = string.Empty;
			if (key == "weapon")
			{
				bundleTree = m_commonBundleLoc + useItemName;
			}
			else
			{
				bundleTree = m_characterBundleLoc + useItemName;
			}
			equipmentNames.Add(bundleTree);
		}

		m_equipIdx = 0;

		StartEquipmentDownload();
	}

	#endregion


	#region Anim
	List<string> m_animList = new List<string>();

	#endregion

	void Update()
	{
		#region AnimPlay
		// Next and previous only move m_animIdx. Any index that falls outside the list resets to
		// 0. For example, with 3 clips, next from 2 gives 0, and previous from 0 also gives 0.
		if (m_nextAnim || m_prevAnim || m_loopAnim)
		{
			WrapMode wrapMode = WrapMode.Once;
			if (m_nextAnim)
			{
				m_animIdx++;
				m_nextAnim = false;
			}

			if (m_prevAnim)
			{
				m_animIdx--;
				m_prevAnim = false;
			}

			if (m_loopAnim)
			{
				wrapMode = WrapMode.Loop;
			}

			if (m_characterList.Count > 0 && m_animList.Count > 0)
			{
				// Only the first created character is animated.
				GameObject gao = m_characterList[0];
				if (gao != null)
				{
					if (m_animIdx >= m_animList.Count || m_animIdx < 0)
						m_animIdx = 0;
					string animName = m_animList[m_animIdx];
					gao.animation[animName].wrapMode = wrapMode;
					gao.animation.Play(animName);
					Dbg.Log("Playing anim : " + animName, Dbg.NBLogType.COMMON_LOG);
				}
			}
		}


		#endregion

		#region Random

		if (m_randomMode)
		{
			// The timer stops adding while paused, but m_generateRandomly still forces an
			// immediate character.
			if (m_pauseTimer == false)
				m_currentTimer += Time.deltaTime;

			if (m_currentTimer >= m_timePerCharacter || m_generateRandomly)
			{
				AutoCreate();

				m_currentTimer = 0f;
				m_generateRandomly = false;
			}
		}

		#endregion

		#region EventBased
		if (loadAllWWW)
		{
			// Starts one WWW per name without waiting for any of them to finish.
			foreach (string maxN in m_assignList)
			{
				string location = Application.streamingAssetsPath + "/" + maxN + ".assetbundle";
				m_wwwAssignList.Add(new WWW(location));
				Dbg.Log("New WWW : " + location, Dbg.NBLogType.COMMON_LOG);
			}
			loadAllWWW = false;
		}
		
		if (unloadAllWWW)
		{
			foreach (WWW tempWWW in m_wwwAssignList)
			{
				www = null;
				Dbg.Log("null WWW : " + tempWWW.url, Dbg.NBLogType.COMMON_LOG);
			}
			m_wwwAssignList.Clear();
			unloadAllWWW = false;
		}

		if (showAssigned)
		{
			string fullLocation = Application.streamingAssetsPath + "/" + assignName + ".assetbundle" ;
			// A null callback makes LoadBundle fall back to LoadContent.
			Load(null, fullLocation);
			showAssigned = false;
		}

		if (showAssignedAsMesh)
		{
			string fullLocation = Application.streamingAssetsPath + "/" + assignName + ".assetbundle";
			Load(OnMeshLoaded, fullLocation);
			showAssignedAsMesh = false;
		}

		if (instantiatePlayer)
		{
			m_equipIdx = 0;
			StartEquipmentDownload();
			instantiatePlayer = false;
		}


		if (m_loadSelectedSet)
		{
			LoadSet();
			m_loadSelectedSet = false;
		}

		// Next and previous move the set index, and LoadSet(false) wraps any out-of-range index to
		// 0.
		if (m_loadNextSet)
		{
			m_currentSetIndex++;
			LoadSet(false);
			m_loadNextSet = false;
		}

		if (m_loadPreviousSet)
		{
			m_currentSetIndex--;
			LoadSet(false);
			m_loadPreviousSet = false;
		}

		// Texture changes only shift m_textureOffset and reload the set by name; LoadAllEquipment
		// applies the offset to every slot.
		if (m_loadNextTexture)
		{
			m_textureOffset ++;
			LoadSet();
			m_loadNextTexture = false;
		}

		if (m_loadPrevTexture)
		{
			m_textureOffset--;
			LoadSet();
			m_loadPrevTexture = false;
		}

		if (m_deleteCharacter)
		{
			DeleteCharacters();
			m_deleteCharacter = false;
		}
		#endregion
	}

	void OnGUI()
	{
		if (!m_enableOnGUI)
			return;

		if (GUILayout.Button("LoadAssetBundles", GUILayout.Width(100), GUILayout.Height(100)))
		{
			StartScript();
		}

		GUILayout.BeginHorizontal();
		if (GUILayout.Button("CreateCharacter", GUILayout.Width(100), GUILayout.Height(100)))
		{
			m_equipIdx = 0;

			StartEquipmentDownload();
			instantiatePlayer = false;
		}
		if (GUILayout.Button("DeleteCharacters", GUILayout.Width(100), GUILayout.Height(100)))
		{
			DeleteCharacters();
		}
		GUILayout.EndHorizontal();

		GUILayout.Label(" Heap Size : " + NBProfiler.HeapSize);

		GUILayout.BeginHorizontal();
		if (GUILayout.Button("PrintMemoryUsage", GUILayout.Width(100), GUILayout.Height(100)))
		{
			m_memoryInfo.m_PRINT_MEMORY_INFO = true;
		}
		if (GUILayout.Button("UnloadAllResources", GUILayout.Width(100), GUILayout.Height(100)))
		{
			Resources.UnloadUnusedAssets();
			Dbg.Log(" Resources.UnloadUnusedAssets(); ", Dbg.NBLogType.COMMON_LOG);
		}
		if (GUILayout.Button("GarbageCollect", GUILayout.Width(100), GUILayout.Height(100)))
		{
			System.GC.Collect();
			System.GC.WaitForPendingFinalizers();
			Dbg.Log(" System.GC.Collect(); ", Dbg.NBLogType.COMMON_LOG);
		}
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Load Assignee WWW", GUILayout.Width(100), GUILayout.Height(100)))
		{
			if (m_assignList.Count > 0)
			{
				// Past the end of the list, the cursor returns to 0 and the atlas and WWW lists
				// are emptied first. For example, with 3 names the fourth click clears everything
				// and loads the first name again.
				if (m_index < 0 || m_index >= m_assignList.Count)
				{
					m_index = 0;
					m_atlasList.Clear();
					m_wwwAssignList.Clear();
					
					Dbg.Log(" --- Reset List and index --- ", Dbg.NBLogType.COMMON_LOG);
					
					Resources.UnloadUnusedAssets();
					Dbg.Log(" --- Resources.UnloadUnusedAssets() On List Cleared! --- ", Dbg.NBLogType.COMMON_LOG);
				}
				assignName = m_assignList[m_index];

				// Picked up and reset by the next Update.
				showAssigned = true;
				m_index++;
			}
		}

		if (GUILayout.Button("Unload WWW", GUILayout.Width(100), GUILayout.Height(100)))
		{
			UnloadWWW();
		}

		GUILayout.BeginVertical();
		m_autoReleaseAfterLoad = GUILayout.Toggle(m_autoReleaseAfterLoad, "Auto Release");
		unloadeAllAssets = GUILayout.Toggle(unloadeAllAssets, "Unload all assets from bundle.");
		m_nullWWW = GUILayout.Toggle(m_nullWWW, "Null WWW");
		unloadOnClear = GUILayout.Toggle(unloadOnClear, "Unload WWW list on Clear");
		m_nullAtlasTexture = GUILayout.Toggle(m_nullAtlasTexture, "Null Texture from atlas");
		GUILayout.Label("assignName : " + assignName);
		GUILayout.EndVertical();
		GUILayout.EndHorizontal();
	}

	void StartEquipmentDownload()
	{
		if (loadAllNames)
		{
			// Entries 0 and 1 are the database and base, so equipment starts at 2.
			equipmentIndex = 2;
			string name = equipmentNames[equipmentIndex];
			string _location = Application.streamingAssetsPath + "/" + name + ".assetbundle";
			Load(LoadAllEquipment, _location);
		}
		else
		{
			assignedAsset = m_equipments[m_equipIdx];
			Load(OnEquipmentLoaded, string.Empty);
		}
	}

	/// <summary>
	/// Inspector-driven counterpart of LoadAllEquipment. Elements are named after the assigned
	/// Object, and names containing "belt" are looked up as legs. It stops after slot 5 or six
	/// elements, so m_equipments and m_textureIdx need six entries.
	/// </summary>
	void OnEquipmentLoaded(WWW _www = null)
	{
		if (cem == null)
			return;
		string elName = assignedAsset.name;
		bool isLeg = false;
		if (elName.ToLower().Contains("belt"))
		{
			isLeg = true;
			elName = elName.Replace("belt", "leg");
		}

		int curIdx = m_textureIdx[m_equipIdx];
		CharacterElement ce = cem.GetCharacterElement(elName, curIdx, isLeg);

		if (ce != null)
		{
			ce.LoadSync(_www);
			m_equipmentsCE.Add(ce);
		}

		if (m_equipIdx >= 5 || m_equipmentsCE.Count >= 6)
		{
			CreateCharacter();
		}
		else
		{
			m_equipIdx++;
			assignedAsset = m_equipments[m_equipIdx];
			Load(OnEquipmentLoaded, string.Empty);
		}
	}

	void UnloadWWW()
	{
		// Unload(true) also destroys objects loaded from the bundle.
		if (www != null && www.assetBundle != null)
		{
			www.assetBundle.Unload(true);
			Dbg.Log("Unlaod Selected WWW Successfuly", Dbg.NBLogType.COMMON_LOG);
		}
		if (m_nullWWW)
		{
			www = null;
			Dbg.Log("WWW null", Dbg.NBLogType.COMMON_LOG);
		}
		Dbg.Log("No need to unload Selected WWW",Dbg.NBLogType.COMMON_LOG);
	}

	void LoadContent(WWW _www,bool _showContent = true)
	{
		if (_www == null)
			return;
		StringBuilder sb = new StringBuilder();
		
		string mainContentName = string.Empty;
		if (m_loadMainAsset)
		{
			Object asset = www.assetBundle.mainAsset;

			if (asset == null)
			{
				www.assetBundle.Unload(true);
				Resources.UnloadUnusedAssets();
				Dbg.LogWarn("No Main assets found.", Dbg.NBLogType.COMMON_WARNING);
				return;
			}
			

			sb.AppendLine(asset.name + "\t\tType: " + asset.GetType() + "\t\tSize: " + NBProfiler.GetRuntimeMemorySizeInMB(asset) + "MB");

			if (asset.GetType() == typeof(GameObject))
			{
				GameObject gao = (GameObject)asset;
				UIAtlas atlas = gao.GetComponent<UIAtlas>();
				if (atlas != null)
				{
					m_atlasList.Add(atlas);

					m_wwwAssignList.Add(www);
					Dbg.Log("Assign WWW and Atlas to list : " + www.url, Dbg.NBLogType.COMMON_LOG);
				}
			}
		}
		else
		{
			Object[] assets = www.assetBundle.LoadAll();
			sb.AppendLine("Object Count in AssetBundles : " + assets.Length);
			if (_showContent)
			{
				foreach (Object item in assets)
				{
					sb.AppendLine(item.name + "\t\tType: " + item.GetType() + "\t\tSize: " + NBProfiler.GetRuntimeMemorySizeInMB(item) + "MB");

					if (item.GetType() == typeof(GameObject))
					{
						GameObject gao = (GameObject)item;
						UIAtlas atlas = gao.GetComponent<UIAtlas>();
						if (atlas != null)
						{
							m_atlasList.Add(atlas);

							m_wwwAssignList.Add(www);
							Dbg.Log("Assign WWW and Atlas to list : " + www.url, Dbg.NBLogType.COMMON_LOG);
						}
					}
				}
			}
		}

		Dbg.Log(sb.ToString(), Dbg.NBLogType.COMMON_LOG);
		sb = null;

		// Unloads the bundle with the chosen flag, disposes the WWW and clears the field before
		// asking Unity to drop unused assets.
		if (m_autoReleaseAfterLoad)
		{
			www.assetBundle.Unload(unloadeAllAssets);

			www.Dispose();
			www = null;

			Resources.UnloadUnusedAssets();
			Dbg.Log(" Resources.UnloadUnusedAssets() for www.assetBundle.Unload( " + unloadeAllAssets + " ); ", Dbg.NBLogType.COMMON_LOG);
		}
	}

	/// <summary>
	/// Logs the sprite names of a UIAtlas found on a GameObject, first instantiating it when
	/// instantiteGO is set; other object types are ignored.
	/// </summary>
	void ShowAtlas(Object _obj)
	{
		string txt = "Atlas Content :\n";
		System.Type t = _obj.GetType();
		if (t == typeof(GameObject))
		{
			GameObject gao = (GameObject)_obj;
			if (instantiteGO)
			{
				Instantiate((GameObject)_obj);
			}
			UIAtlas atlas = gao.GetComponent<UIAtlas>();
			if (atlas != null)
			{
				foreach (string txtIndx in atlas.GetListOfSprites())
				{
					txt += txtIndx + "\n";
				}
			}
			Dbg.Log(txt,Dbg.NBLogType.COMMON_LOG);
		}
	}

	int m_equipIdx = 0; 


	/// <summary>
	/// Passes the gathered elements and the base to the generator with OnCharacterCreated as the
	/// callback, then releases and clears the elements once that call returns.
	/// </summary>
	void CreateCharacter()
	{
		
		CharacterGenerator gn = Singleton<CharacterGenerator>.Instance;
		gn.CreateCharacter(m_equipmentsCE, m_characterBaseObj, new CharacterGenerator.CreatedCallBack(OnCharacterCreated), "male");
		UnLoadAssets();
	}

	void UnLoadAssets()
	{
		foreach (CharacterElement item in m_equipmentsCE)
		{
			item.UnLoad();
		}
		m_equipmentsCE.Clear();
	}

	int m_characterCreatedCounter = 0;
	void OnCharacterCreated(GameObject _gao)
	{
		Transform tf = _gao.transform;

		// Each new character is shifted one unit further along negative x: the first keeps its x,
		// the second moves by -1, and so on.
		tf.position = new Vector3(_gao.transform.position.x - m_characterCreatedCounter, _gao.transform.position.y, _gao.transform.position.z);
		m_characterCreatedCounter++;

		_gao.SetActiveRecursively(true);

		BoxCollider bc = NBComponentHelper.GetOrAddComponent<BoxCollider>(_gao);
		if (bc != null)
		{
			bc.size = new Vector3(0.6f, 1.5f, 0.8f);
			bc.center = new Vector3(0f, 0.85f, 0f);
		}
		SpinWithMouse spinMouse = NBComponentHelper.GetOrAddComponent<SpinWithMouse>(_gao);
		Dbg.Log(spinMouse.name,Dbg.NBLogType.COMMON_LOG);
		spinMouse.target = _gao.transform;
		m_characterList.Add(_gao);

		// The clip list is filled once, from the first character, and reused for every later
		// character.
		if (m_animList.Count < 1)
		{
			GameObject tempG = m_characterList[0];
			StringBuilder animDbg = new StringBuilder();
			foreach (AnimationState item in tempG.animation)
			{
				m_animList.Add(item.name);
				animDbg.AppendLine(item.name);
			}

			tempG.animation.Play(m_animList[m_animIdx]);
			Dbg.Log(animDbg.ToString(),Dbg.NBLogType.COMMON_LOG);
		}

		Dbg.Log(" -------> Character Created <-------- ",Dbg.NBLogType.COMMON_LOG);
	}

	/// <summary>
	/// Destroyed entries are removed from m_characterList, so the next created character becomes
	/// the first entry used when animations are played.
	/// </summary>
	void DeleteCharacters()
	{
		Dbg.Log(" DeleteCharacters(); ", Dbg.NBLogType.COMMON_LOG);

		for (int i = 0; i < m_characterList.Count; i++)
		{
			GameObject gao = m_characterList[i];
			if (gao != null)
			{
				Destroy(gao);
				gao = null;
			}
		}
		// Resetting the counter puts the next characters back at the starting x offset.
		m_characterList.Clear();
		m_characterCreatedCounter = 0;

		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}

	/// <summary>
	/// Loads every asset in the bundle. Each GameObject is instantiated inactive, the last one
	/// serves as a template, and one copy is made per texture, spaced 20 units apart on x. The
	/// template is then destroyed and the bundle unloaded. With instantiteGO off, nothing is listed
	/// and the total stays 0.
	/// </summary>
	void OnMeshLoaded(WWW _www)
	{
		Object[] assets = www.assetBundle.LoadAll();

		string objCountINAssetBundle = " --> Mesh Content Report for : " + _www.url + " <---\n";

		ClearTempGao();
		tempLoadedGao = new List<GameObject>();
		List<Texture> loadedTexture = new List<Texture>();
		GameObject tempGao = null;
		float totalSize = 0f;

		if (instantiteGO)
		{
			foreach (Object item in assets)
			{
				float itemSize = NBProfiler.GetRuntimeMemorySizeInMB(item);
				totalSize += itemSize;
				objCountINAssetBundle += item.name + "\t\t" + item.ToString() + "\t\t " + itemSize + "MB.\n";

				if (item.GetType() == typeof(GameObject))
				{
					tempGao = (GameObject)Instantiate(item);
					tempGao.SetActiveRecursively(false);
				}
				else if (item is Texture)
				{
					loadedTexture.Add((Texture)item);
				}
			}
		}

		if (tempGao != null)
		{
			int tSeries = 0;
			foreach (Texture tempTexture in loadedTexture)
			{
				GameObject newG = (GameObject)Instantiate(tempGao);
				newG.renderer.material.mainTexture = tempTexture;
				newG.transform.position = new Vector3(tempGao.transform.position.x + (tSeries * 20), tempGao.transform.position.y, tempGao.transform.position.z);
				tempLoadedGao.Add(newG);
				tSeries++;
			}
		}

		objCountINAssetBundle += " --> Total Size : " + totalSize + "\n";
		Dbg.LogWarn(objCountINAssetBundle,Dbg.NBLogType.COMMON_WARNING);
		Destroy(tempGao);
		tempGao = null;
		loadedTexture.Clear();
		www.assetBundle.Unload(unloadeAllAssets);
	}

	void ClearTempGao()
	{
		// Clones from the previous mesh report are destroyed before new ones are made.
		if (tempLoadedGao == null)
			return;
		foreach (GameObject tempGao in tempLoadedGao)
		{
			Destroy(tempGao);
		}
		tempLoadedGao.Clear();
		tempLoadedGao = null;
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}

	/// <summary>
	/// Polls once per frame until the download is done. On an error or a missing bundle, it logs
	/// and stops without calling the callback, so any chain ends there. The callback is read only
	/// at the end.
	/// </summary>
	public IEnumerator LoadBundle()
	{
		www = new WWW(location);

		while (!www.isDone)
		{
			yield return null;
		}

		if (www.error != null)
		{
			Dbg.LogError("Error : " + www.error, Dbg.NBLogType.COMMON_ERROR);
			yield break;
		}
		else if (www.assetBundle == null)
		{
			Dbg.LogError("Error No assetBundle loaded.", Dbg.NBLogType.COMMON_ERROR);
			yield break;
		}
		
		loadingTime = Time.time - loadingTime;

		Dbg.Log("--> Successfuly Loaded <--", Dbg.NBLogType.COMMON_LOG);

		if (m_onLoaded != null && www != null)
		{
			m_onLoaded(www);
		}
		else
		{
			LoadContent(www);
		}
	}
	#region Sets


	public List<string> m_setNames = new List<string>();
	public string m_setToLoad = string.Empty;
	public bool m_autoDelCharacter = true;
	public bool m_randomMode = true;

	/// <summary>
	/// A set name is the part of a file name before its first underscore, taken from the male
	/// folder; for example, "k3_body.assetbundle" gives "k3". Names without an underscore,
	/// duplicates, and names containing "meta", "altas" or "male" are skipped.
	/// </summary>
	void IdentifySets(ref List<string> _setNames)
	{
		string location = Application.streamingAssetsPath + m_maleBundleLoc;
		List<string> maleContent = new List<string>();
		FileListInFolder(location, ref maleContent);

		StringBuilder sb = new StringBuilder();
		sb.AppendLine("Sets found : ");

		foreach (string item in maleContent)
		{
			string nameOnly = Path.GetFileName(item);

			string[] names = nameOnly.Split('_');

			if (names.Length < 2)
				continue;
			string setName = names[0];
			
			if (!_setNames.Contains(setName) && !setName.Contains("meta") && !setName.Contains("altas") && !setName.Contains("male"))
			{
				_setNames.Add(setName);
				sb.AppendLine(setName);
			}
		}

		Dbg.Log(sb.ToString(), Dbg.NBLogType.COMMON_LOG);
	}

	private void LoadSet(bool _useSetName = true)
	{
		if (_useSetName)
		{
			// IndexOf returns -1 for an unknown name, which is reported below.
			m_currentSetIndex = m_setNames.IndexOf(m_setToLoad);
		}
		else
		{
			if(m_currentSetIndex < 0 || m_currentSetIndex >= m_setNames.Count)
			{
				m_currentSetIndex = 0;
			}
			 m_setToLoad = m_setNames[m_currentSetIndex];
		}



		if(m_currentSetIndex == -1)
		{
			Dbg.Log("This set was not found. ", Dbg.NBLogType.COMMON_LOG);
			return;
		}

		if (m_characterBaseObj == null)
		{
			Dbg.Log("The base was not loaded", Dbg.NBLogType.COMMON_LOG);
			return;
		}

		if (m_autoDelCharacter)
		{
			DeleteCharacters();
		}
		
		equipmentNames.Clear();
		equipmentNames.Add(m_defaultCEM);

		equipmentNames.Add(m_defaultBase);
		// A set name "setN" gives weapons at m_weaponBundleLoc + "weaponN_weapon" and other parts
		// at m_maleBundleLoc + "setN_body" and so on.
		foreach (string key in m_parts)
		{
			string finalName = string.Empty;
			if (key == "weapon")
			{
				string tempSet = m_setToLoad.Replace("set", "weapon");
				finalName = m_weaponBundleLoc + tempSet + "_" + key;
			}
			else
			{
				
				finalName = m_maleBundleLoc + m_setToLoad + "_" + key;
			}
			
			equipmentNames.Add(finalName);
		}

		m_equipIdx = 0;

		StartEquipmentDownload();
	}

	/// <summary>
	/// These two always fill indexes 0 and 1 of equipmentNames when a set or a random character is
	/// built.
	/// </summary>
	string m_defaultCEM = "/assetbundles/characters/character_element_database";
	string m_defaultBase = m_maleBundleLoc + "/male_characterbase";

	#endregion

	int m_currentSetIndex = 0;

	#region CEM System

	public bool m_loadSelectedSet;
	public bool m_loadNextSet;
	public bool m_loadPreviousSet;

	public int m_textureOffset;
	public bool m_loadNextTexture;
	public bool m_loadPrevTexture;

	List<GameObject> m_characterList = new List<GameObject>();
	public bool m_deleteCharacter;

	#endregion

	public bool m_loopAnim;
	public bool m_prevAnim;
	public bool m_nextAnim;
	public int m_animIdx;

	Dictionary<string, List<CharacterElement>> allMaleParts;
	public bool m_pauseTimer;
	public bool m_generateRandomly;

	float m_currentTimer = 0f;
	public float m_timePerCharacter = 5f;

	/// <summary>
	/// The order sets the load order of equipment, and the five entries match the five slots used
	/// by LoadAllEquipment.
	/// </summary>
	string[] m_parts = { "body", "head", "leg", "shoulder", "weapon" };

	/// <summary>
	/// Adds file paths not already present. With _includeSubFolder set, it goes one level down
	/// only, because the recursive call passes false.
	/// </summary>
	void FileListInFolder(string _folder, ref List<string> _fileList, bool _includeSubFolder = false)
	{
		string[] filePath = Directory.GetFiles(_folder);

		foreach (string item in filePath)
		{
			if (!_fileList.Contains(item))
				_fileList.Add(item);
		}

		if (_includeSubFolder)
		{
			string[] subFolders = Directory.GetDirectories(_folder);
			foreach (string subFolder in subFolders)
			{
				FileListInFolder(subFolder, ref _fileList, false);
			}
		}
	}
}
