/*
 * Builds character models from a config string of the form character|key|name|key|name, resolving
 * each pair to a CharacterElement through CharacterElementManager. A request stores its callback,
 * parses the string in PrepareConfig, fetches the base model from DLC or reuses the cached one,
 * loads every element bundle, and once all succeed instantiates the base and merges the parts into
 * one skinned mesh with a packed texture atlas. Most failure paths end by invoking the stored
 * callback with null. Instance fields hold one request at a time, so a new request replaces the
 * callback, configuration and part counter. CopySMR rebinds a skinned renderer onto another
 * hierarchy by bone name.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class CharacterGenerator : Singleton<CharacterGenerator>
{
	private CharacterGenerator(){}
	
	/// <summary>
	/// When false, GenerateMainMenuCharacter answers a given callback with null, and the base
	/// loaders pick the gameplay base instead of the main-menu one.
	/// </summary>
	public static bool s_mainMenuCharacter_enable = true;
	private static string s_mainMenuBase = "mainmenu_characterbase";
	private static string s_gameplayBase = "characterbase";
	/// <summary>
	/// Base name used by DownloadCharacter and the DLC unload calls; GenerateMainMenuCharacter and
	/// GenerateGamePlayCharacter set it before each request, and it starts as the gameplay base.
	/// </summary>
	private static string s_baseCharacterName = s_gameplayBase;
	
	/// <summary>
	/// First token of the config string; it also becomes the name of the instantiated character
	/// GameObject.
	/// </summary>
	string m_currentCharacter = string.Empty;
    
	private CharacterElementManager cem;
	
	private string m_config;
	
	/// <summary>
	/// Parts of the request being built, keyed by category; m_previousConfiguration is a copy taken
	/// after the last successful parse and decides which assets get released next time.
	/// </summary>
	private Dictionary<string, CharacterElement> m_currentConfiguration;
	private Dictionary<string, CharacterElement> m_previousConfiguration;
	
	public delegate void CreatedCallBack(GameObject _character);
	/// <summary>
	/// Callback of the current request; receives the finished GameObject, or null on failure.
	/// </summary>
	private CreatedCallBack m_onCharacterCreated = null;
	
	/// <summary>
	/// Name of the bundle m_characterBase came from; a request reuses the cached base only when
	/// this equals the requested base name.
	/// </summary>
	private string m_characterBaseName;
	private GameObject m_characterBase;
	private GameObject m_characterGO = null;
	
	string m_textureSaveLocation = "Assets/AssetBundles/_DEBUG/";
	
	/// <summary>
	/// Atlas order for part textures: SortCurrentConfiguration moves the first key containing each
	/// label to the front, in this order.
	/// </summary>
	public static string[] m_textureOrder = new string[] { Equipment.Leg, Equipment.Shoulder, Equipment.Weapon, Equipment.Body, Equipment.Head };
	/// <summary>
	/// Number of element bundles that loaded successfully for the current request; reset in
	/// DownloadCharacter.
	/// </summary>
	private int m_loadedPart;
		
	private static bool s_oneMaterialPerPart = false;
	/// <summary>
	/// Switches Generate between one submesh and material copy per part (true) and merging
	/// everything under the shared base material (false).
	/// </summary>
	public static void SetOneMaterialPerPart(bool p_enable)
	{
		s_oneMaterialPerPart = p_enable;
		
		Dbg.Log("SetOneMaterialPerPart " + p_enable, Dbg.NBLogType.COMMON_LOG);
	}
	
	private Dictionary<Equipment.Part, bool> m_hasEquipment;
	
	public GameObject CharacterModelGameObject
	{
		get { return m_characterGO; }
		set { m_characterGO = value; }
	}
	
	float m_startTime;
	bool m_saveTextureToDisk = false;
		
	/// <summary>
	/// Example: previous {Head: h1, Body: b1} and current {Head: h2, Body: b1} have equal counts,
	/// so only h1 is released; with five previous keys and four current ones, all five previous
	/// elements are released. Resources.UnloadUnusedAssets runs only if at least one element was
	/// released.
	/// </summary>
	public void UnloadPreviousConfiguration(bool _force = false)
	{
		bool bUnload = false;
		// With equal key counts, only parts whose name changed are released. A previous key that
		// is missing from m_currentConfiguration counts as changed.
		// _force releases everything.
		if ( m_currentConfiguration != null &&
			 m_previousConfiguration != null && 
			 m_currentConfiguration.Keys.Count == m_previousConfiguration.Keys.Count &&
			!_force )
		{
			foreach (string bundleKey in m_previousConfiguration.Keys)
			{
				CharacterElement previousCE = m_previousConfiguration[bundleKey];
				CharacterElement currentCE;
				if (!m_currentConfiguration.TryGetValue(bundleKey, out currentCE) || previousCE.name != currentCE.name)
				{
					previousCE.ReleaseAssets();
					bUnload = true;
				}                
			}	
		}
		else if (m_previousConfiguration != null && m_previousConfiguration.Values != null) 
		{
			bUnload = true;		
			foreach (CharacterElement ce in m_previousConfiguration.Values)
			{
                ce.ReleaseAssets();
            }
        }		
		
		if(bUnload)
			Resources.UnloadUnusedAssets();
	}	
		
	/// <summary>
	/// Token 0 is the character, then key/name pairs. Example "c|A|a1|B|b1": i=1 reads key A and
	/// name a1 (i becomes 2), the loop's i++ moves to 3, which reads B and b1. Names match
	/// case-insensitively against the elements listed for that character and key; a repeated key
	/// keeps its first element. Returns false on an unknown key or name, before the previous
	/// configuration is touched.
	/// </summary>
	private bool PrepareConfig(string _config)
	{
		cem = SingletonComponent<CharacterElementManager>.Instance;

        string[] results = _config.Split('|');

		m_currentCharacter = results[0];
		
		//Get Dictionary
        m_currentConfiguration = new Dictionary<string, CharacterElement>();
        for(int i=1; i<results.Length; i++)
        {
			string key = results[i++];
			string val = results[i];
			
            CharacterElement ce = null;
			List<CharacterElement> ces = cem.GetElements(m_currentCharacter, key);
			if(ces == null)
			{
				return false;
			}
			string valLower = val.ToLower();
			foreach(CharacterElement characterElement in ces)
			{
				if( characterElement.name.ToLower() != valLower)
				{
					continue;
				}
				
				ce = characterElement;
				break;
			}
			
			if(ce == null)
			{
				return false;
			}
			
			if(!m_currentConfiguration.ContainsKey(key))
				m_currentConfiguration.Add(key, ce);			
        }		
		
		// Runs only after m_currentConfiguration is complete, since it compares against it; the
		// copy on the next line then becomes the baseline for the following request.
		UnloadPreviousConfiguration();
				
		m_previousConfiguration = new Dictionary<string, CharacterElement>(m_currentConfiguration);

        return true;
	}

	/// <summary>
	/// Loads element bundles directly when the cached base matches the requested one; otherwise
	/// clears the cache and fetches the base first, and OnDownloadCharacterBase starts the element
	/// loads. Returns without any callback when no DLC instance exists.
	/// </summary>
	private void DownloadCharacter()
	{
		DLC dlc = SingletonComponent<DLC>.Instance;
		if(dlc == null)
		{
			return;
		}

        // Reset before any element load starts, because OnBundleDowloaded compares this counter
        // with the part count.
        m_loadedPart = 0;

        // use the prev
        if (m_characterBaseName == s_baseCharacterName && m_characterBase != null)
        {
            // Download Assets
			foreach (CharacterElement ce in m_currentConfiguration.Values)
			{
                ce.LoadBundle(OnBundleDowloaded, OnBundleDowloadedFailed);
            }
        }
        else
        {
            m_characterBaseName = s_baseCharacterName;
            m_characterBase = null;

            string location = dlc.GetCharacterBase(s_baseCharacterName);
            Dbg.Log(" Load Character Base from DLC : " + location, Dbg.NBLogType.COMMON_LOG);

            BundleDownloadHandle handle = dlc.GetAssetBundle(location, location, OnDownloadCharacterBase, OnDownloadCharacterBaseFailed);
            // A null handle means the download never started, so neither handler will run; the
            // callback is answered here instead.
            if (handle == null && m_onCharacterCreated != null)
            {
                m_onCharacterCreated(null);
            }
        }

	}

	/// <summary>
	/// Polls the WWW request once per frame and routes an error or a missing bundle to the base
	/// failure handler.
	/// </summary>
	IEnumerator LoadBundleDEBUG(string location)
	{
		wwwTest = new WWW(location);
		while (!wwwTest.isDone)
		{
			yield return null;
		}
		
		if (wwwTest.error != null)
		{
			OnDownloadCharacterBaseFailed(null);
			yield break;
		}
		if (wwwTest.assetBundle == null)
		{
			OnDownloadCharacterBaseFailed(null);
			yield break;
		}

		OnDownloadCharacterBase(null);
	}
	WWW wwwTest = null;

	/// <summary>
	/// Reads the five equipment slots by casting indices 0 to 4 to Equipment.Part and hands their
	/// item details to ItemToConfig.
	/// </summary>
	private string ServerToConfig(string _gender, PlayerData _playerData)
	{
		List<ItemDetails> items = new List<ItemDetails>();
        for (int i = 0; i < 5; i++)
        {
            Equipment.Data equipmentData = _playerData.GetEquipmentData((Equipment.Part)i);
            items.Add(equipmentData.itemDetails);
        }
		return ItemToConfig(_gender, items);
	}
	
	/// <summary>
	/// Emits one key/name pair per slot after the gender token. A slot whose item is null, the null
	/// marker, not equipment, or without an element falls back to the part name and
	/// GLOBAL.DEFAULT_PARTS at the same index, so the result always has five pairs, eleven tokens
	/// in all.
	/// </summary>
	private string ItemToConfig(string _gender, List<ItemDetails> _items)
	{
		string config = _gender;
		
		for (int i = 0; i < 5; i++)
		{
			ItemDetails item = _items[i];

			if( item == null || 
				item == ItemManager.s_NULL_DATA || 
				false == item.IsEquipment ||
				item.equipment.characterElement == null)
			{
				config = config + "|" + Equipment.ToString((Equipment.Part)i) + "|" + GLOBAL.DEFAULT_PARTS[i];
			}
			else
			{
				CharacterElement ce = item.equipment.characterElement;
				config = config + "|" + ce.category + "|" +  ce.name;
			}
		}
		
		return config;
	}
	
	/// <summary>
	/// Rebuilds a config string in the form PrepareConfig reads, skipping null elements.
	/// </summary>
	private string ConvertConfigDictToString()
	{
        string config = m_currentCharacter;
		foreach (KeyValuePair<string, CharacterElement> kvp in m_currentConfiguration)
		{
			if (kvp.Value == null) continue;
			config = config + "|" + kvp.Key + "|" + kvp.Value.name;
		}
		return config;
	}
	
	/// <summary>
	/// Returns the dictionary reference itself; SortCurrentConfiguration later assigns a new
	/// dictionary, which an earlier returned reference does not follow.
	/// </summary>
	private Dictionary<string, CharacterElement> GetCurrentConfig()
	{
		return m_currentConfiguration;
	}
	
	/// <summary>
	/// Each successful element load counts once, and generation starts when the count equals the
	/// number of parts. A failed load never counts, so after any failure this path does not reach
	/// GenerateCharacter.
	/// </summary>
	private void OnBundleDowloaded(CharacterElement ce)
	{		
		m_loadedPart++;
		if (m_loadedPart == m_currentConfiguration.Keys.Count)
		{
			GenerateCharacter();
		}
	}
	
	/// <summary>
	/// Reports failure for the whole character as soon as one element fails; other elements may
	/// still finish loading afterwards.
	/// </summary>
	private void OnBundleDowloadedFailed(CharacterElement ce)
	{
		if (m_onCharacterCreated != null)
		{
			m_onCharacterCreated(null);
		}
	}
	
	/// <summary>
	/// The main asset is kept in m_characterBase before the bundle is unloaded with false, and only
	/// then are the element bundles requested.
	/// </summary>
	private void OnDownloadCharacterBase(BundleDownloadHandle _handle)
	{	
		m_characterBase = (GameObject)_handle.LoadMainAsset();
		
		DLC dlc = SingletonComponent<DLC>.Instance;
		if(dlc != null)
		{
			string location = dlc.GetCharacterBase(s_baseCharacterName);
            dlc.Unload(location, location, false);
        }

        // Download Assets
		foreach (CharacterElement ce in m_currentConfiguration.Values)
		{	
            ce.LoadBundle(OnBundleDowloaded, OnBundleDowloadedFailed);
        }
	}
	
	/// <summary>
	/// Unloads the base bundle with true here, while the success paths pass false.
	/// </summary>
	private void OnDownloadCharacterBaseFailed(BundleDownloadHandle _handle)
	{
		DLC dlc = SingletonComponent<DLC>.Instance;
		if(dlc != null)
		{
			string location = dlc.GetCharacterBase(s_baseCharacterName);
			dlc.Unload(location, location, true);
		}
		
		if (m_onCharacterCreated != null)
		{
			m_onCharacterCreated(null);
		}
	}
	
	/// <summary>
	/// Takes a caller-provided base object; the cast throws if it is not a GameObject.
	/// </summary>
	private void OnCharacterBaseLoadedDebug(object _asset)
	{		
		m_characterBase = (GameObject)_asset;
	}
	
	/// <summary>
	/// Rebuilds m_currentConfiguration with prioritized keys first. Example with one key containing
	/// the Head label, one containing Body and one containing neither: the leg, shoulder and weapon
	/// passes find nothing, Body then Head are added, and the third key follows in the second loop.
	/// Generate fills its texture array in this enumeration order.
	/// </summary>
	private void SortCurrentConfiguration()
	{
		Dictionary<string, CharacterElement> orderCurrentConfiguration = new Dictionary<string, CharacterElement>();
		
		//Prioritized
		for (int p = 0; p < m_textureOrder.Length; p++)
		{
			foreach (string label in m_currentConfiguration.Keys)
			{
				// Only the key is lowercased before the substring check; the labels are used as
				// stored.
				if (label.ToLower().Contains(m_textureOrder[p]))
				{
					orderCurrentConfiguration.Add(label, m_currentConfiguration[label]);
					break;
				}
			}
		}
		
		//Not Prioritized
		foreach (string label in m_currentConfiguration.Keys)
		{
			if (!orderCurrentConfiguration.ContainsKey(label))
			{
				orderCurrentConfiguration.Add(label, m_currentConfiguration[label]);
				continue;
			}
		}
		DLC dlc = SingletonComponent<DLC>.Instance;
		if(dlc != null)
		{
			string location = dlc.GetCharacterBase(s_baseCharacterName);
			dlc.Unload(location, location, false);
		}
				
		m_currentConfiguration = new Dictionary<string, CharacterElement>(orderCurrentConfiguration);
		orderCurrentConfiguration = null;
	}
		
	/// <summary>
	/// Merges all parts into the root's SkinnedMeshRenderer: every submesh becomes a
	/// CombineInstance, non-belt diffuse textures fill a five-slot array for the atlas, and each
	/// part's bone names are resolved against the root hierarchy. Each part's renderer GameObject
	/// is destroyed once its data is taken. Returns null if an element, its renderer, its bone
	/// names or the root renderer is missing.
	/// </summary>
	private GameObject Generate(GameObject root)
	{
		List<CombineInstance> combine = new List<CombineInstance>();
		List<Material> mtl = new List<Material>();
		List<Transform> bones = new List<Transform>();
		Transform[] t = root.GetComponentsInChildren<Transform>();
		
		Material matMain =  root.renderer.material;
		// Fixed 1024x1024 atlas; PackTextures below uses the same maximum size.
		Texture2D combinedTexture = new Texture2D(1024, 1024, TextureFormat.ETC_RGB4, false);
		Texture2D[] texture2DArray = new Texture2D[5]{null,null,null,null,null};
		int count = 0;
		
		SortCurrentConfiguration();
		ClearDebugTexture();
		
		foreach (CharacterElement ce in m_currentConfiguration.Values)
		{			
			if(ce == null)
			{
				return null;
			}
			SkinnedMeshRenderer r = ce.GetSkinnedMeshRenderer();
			if(r == null)
			{
				return null;
			}
			for(int i=0; i < r.sharedMesh.subMeshCount; ++i)
			{
				CombineInstance c = new CombineInstance();
				c.mesh = r.sharedMesh;
				c.subMeshIndex = i;
				combine.Add(c);
			}	
			
			if(false == ce.bundleName.Contains(Equipment.Belt))
			{
				//belt texture is skin so pass it to prepare.
				if(count < texture2DArray.Length && count >= 0)
				{
					texture2DArray[count] = (Texture2D)ce.GetDiffuseTexture();
					++count;		
				}
			}
			
			if (s_oneMaterialPerPart == true)
			{
				mtl.Add(new Material(matMain));
			}
			else
			{
				mtl.Add(matMain);
			}
			
			string[] boneNames = ce.GetBoneNames(false);
			if(boneNames == null)
			{
				return null;
			}
			// Each name adds the first same-named transform in the root hierarchy; a name with no
			// match adds no bone.
			foreach (string str in ce.GetBoneNames(false))
			{
				foreach (Transform subT in t)
				{
					if (subT == null || subT.name != str)
						continue;
					
					bones.Add(subT);
					break;
				}				
			}
			
			if(r.gameObject != null)
			{
				GameObject.Destroy(r.gameObject);
			}
		}		
		
		SkinnedMeshRenderer wholeBody = root.GetComponent<SkinnedMeshRenderer>();
		if (wholeBody == null)
		{
			return null;
		}
		// The combine writes into this new mesh rather than into the base model's existing shared
		// mesh.
		wholeBody.sharedMesh = new Mesh();
		
		bool makeNoLongerReadable = true;
		makeNoLongerReadable = false;

		// Submeshes are merged into one unless one material per part is wanted; the last argument
		// makes the per-instance matrices be ignored.
		wholeBody.sharedMesh.CombineMeshes(combine.ToArray(), !s_oneMaterialPerPart, false);
		if (s_oneMaterialPerPart == true)
		{
			wholeBody.materials = mtl.ToArray();
			wholeBody.material = matMain;
		}
		else
		{
			wholeBody.material = matMain;
		}
		
		Dbg.Log("Material on gameObject : " + wholeBody.material.name +
								" shader Name : " + wholeBody.material.shader.name,
								Dbg.NBLogType.CHARACTER_GENERATOR);

		wholeBody.bones = bones.ToArray();
		
		// Packs with zero padding; the atlas becomes _MainTex on the shared material and, when
		// enabled, on every per-part copy.
		combinedTexture.PackTextures(texture2DArray, 0, 1024, makeNoLongerReadable);
		matMain.SetTexture("_MainTex", combinedTexture);
			
		if (s_oneMaterialPerPart == true)
		{
			for(int i = 0; i < mtl.Count; i++)
			{
				mtl[i].SetTexture("_MainTex", combinedTexture);
			}
		}
		
		SaveTexture(combinedTexture, "CombinedTexture");
		
        for (int i = 0; i < (int)texture2DArray.Length; i++)
        {
            texture2DArray[i] = null;
        }
		texture2DArray = null;		
		combinedTexture = null;
		
		combine.Clear();	combine = null;
		mtl.Clear();		mtl = null;
		return root;
	}
	
	/// <summary>
	/// Keeps parts as separate renderers: each is parented under the root with its own material
	/// instance, bound to the root's bones and placed on the Player layer.
	/// </summary>
	private GameObject Generate2(GameObject root)
	{
		Dbg.Log("Material on gameObject : " + root.renderer.material.name, 
			Dbg.NBLogType.CHARACTER_GENERATOR);
		
		Material matMain =  root.renderer.material;
		
		foreach (CharacterElement ce in m_currentConfiguration.Values)
		{	
			if(ce == null)
			{
				return null;
			}
			SkinnedMeshRenderer r = ce.GetSkinnedMeshRenderer();
			if(r == null)
			{
				return null;
			}
			r.transform.parent = root.transform;
			r.material = (Material)GameObject.Instantiate(matMain);
                                    
			SetupSkinnedMeshRenderer(r, root, ce, false);
            r.gameObject.layer = LayerMask.NameToLayer("Player");		
		}
		
		return root;
	}
	
	private void SaveTexture(Texture2D _texture, string _name = "")
	{
	}
	
	private void ClearDebugTexture()
	{
	
	}
	
	/// <summary>
	/// Destroys at once rather than at the end of the frame.
	/// </summary>
	public void DestroyCharacter(GameObject obj)
	{
		GameObject.DestroyImmediate(obj);
	}
	
	/// <summary>
	/// Last step of the download path: instantiates the base, names it after the character token,
	/// merges the parts and hands the result to the callback. The object is deactivated before the
	/// callback, and m_characterGO is null when Generate failed. Closes the profiler task opened in
	/// CreateCharacter.
	/// </summary>
	private void GenerateCharacter()
	{
		if (m_characterBase == null)
		{
			if (m_onCharacterCreated != null)
			{
				m_onCharacterCreated(null);
			}
			return;
		}
		
		GameObject go = GameObject.Instantiate(m_characterBase) as GameObject;
		go.name = m_currentCharacter;
		
		m_characterGO = Generate(go);	
		go.SetActiveRecursively(false);
		
		if (m_onCharacterCreated != null)
		{
			m_onCharacterCreated(m_characterGO);
		}
		
		NBProfiler.EndTask("[CREATE_CHARACTER]");
	}

	#region Mainmenu
	/// <summary>
	/// Builds the config from the player's equipment with the gender fixed to "male"; a null player
	/// answers the callback with null at once.
	/// </summary>
	private void GenerateCharacter(CreatedCallBack _onCharacterCreated, PlayerData _playerData, bool _mainCharacter)
	{
        m_startTime = Time.realtimeSinceStartup;

        if (_playerData == null)
        {
			if( _onCharacterCreated != null )
			{
				_onCharacterCreated(null);
			}
			return;
        }

        string config = ServerToConfig("male", _playerData);
		CreateCharacter(_onCharacterCreated, config);
    }
	
	/// <summary>
	/// Entry of the download path. The element manager must exist and be loaded; the callback is
	/// stored only after that check, so early failures use the argument directly.
	/// </summary>
	private void CreateCharacter(CreatedCallBack _onCharacterCreated, string _config)
	{
        m_startTime = Time.realtimeSinceStartup;

		NBProfiler.BeginTask("[CREATE_CHARACTER]");

		cem = SingletonComponent<CharacterElementManager>.Instance;
        if (cem == null || cem.IsLoaded == false)
        {
			if( _onCharacterCreated != null )
			{
				_onCharacterCreated(null);
			}
			return;
        }

		m_onCharacterCreated = _onCharacterCreated;
		bool prepared = PrepareConfig(_config);

		if(prepared == false)
		{
			if (m_onCharacterCreated != null)
			{
				m_onCharacterCreated(null);
			}
			return;
		}

		DownloadCharacter();
	}

    /// <summary>
    /// Bone names resolve under the model's first child, and the bone array is replaced only when
    /// names exist. Reading r.materials gives per-renderer material instances, each of which gets
    /// the element's diffuse texture, scale and bilinear filtering. updateWhenOffscreen keeps
    /// bounds updated while off screen.
    /// </summary>
    private static void SetupSkinnedMeshRenderer(SkinnedMeshRenderer r, GameObject baseModel, CharacterElement _ce, bool bGachaModel)
    {
        Transform root = baseModel.transform.GetChild(0);

        // bone
        string[] boneNames = _ce.GetBoneNames(bGachaModel);
        if (boneNames != null)
        {
            Transform[] bones = new Transform[boneNames.Length];
            for (int k = 0; k < boneNames.Length; k++)
            {
                bones[k] = TransformExtension.FindInHierarchy(root, boneNames[k]);
            }

            r.bones = bones;
        }

        // mesh
        r.sharedMesh = _ce.GetMesh(bGachaModel);

        // material( textrue )
        foreach (Material material in r.materials)
        {
            material.mainTexture = _ce.GetDiffuseTexture();
            material.mainTextureScale = _ce.GetTextureScale();
            material.mainTexture.filterMode = FilterMode.Bilinear;
        }
        
        r.updateWhenOffscreen = true;
    }

    /// <summary>
    /// Applies the element to the base model's own renderer instead of adding a new one.
    /// </summary>
    private static void CreateCharacterEmelentModel(GameObject baseModel, CharacterElement _ce)
    {
        SkinnedMeshRenderer r = baseModel.renderer as SkinnedMeshRenderer;

        SetupSkinnedMeshRenderer(r, baseModel, _ce, true);
    }
	#endregion
	
	/// <summary>
	/// Selects the main-menu base before running the shared generation path.
	/// </summary>
	public void GenerateMainMenuCharacter(CreatedCallBack _onCharacterCreated, PlayerData _playerData, bool _mainCharacter)
	{
        if (s_mainMenuCharacter_enable == false && _onCharacterCreated != null)
        {
            _onCharacterCreated(null);
            return;
        }

        s_baseCharacterName = s_mainMenuBase;

        GenerateCharacter(_onCharacterCreated, _playerData, _mainCharacter);
    }

    public void GenerateGamePlayCharacter(CreatedCallBack _onCharacterCreated, PlayerData _playerData, bool _mainCharacter)
    {
        s_baseCharacterName = s_gameplayBase;
        GenerateCharacter(_onCharacterCreated, _playerData, _mainCharacter);
    }

    /// <summary>
    /// Hands the callback a fresh instance of the base: from the cached one when its name matches,
    /// otherwise after downloading it. The base choice follows s_mainMenuCharacter_enable.
    /// </summary>
    public void LoadMainMenuCharacterBase(CharacterGenerator.CreatedCallBack _onCharacterCreated)
    {
        DLC dlc = SingletonComponent<DLC>.Instance;
        if (dlc == null)
            return;

        string baseName;
        if (s_mainMenuCharacter_enable)
        {
            baseName = s_mainMenuBase;
        }
        else
        {
            baseName = s_gameplayBase;
        }

        if (m_characterBase == null || m_characterBaseName != baseName)
        {
            m_characterBaseName = baseName;
            m_characterBase = null;

            string location = dlc.GetCharacterBase(baseName); ;

            BundleDownloadHandle handle = dlc.GetAssetBundle(location, location,
                                    delegate (BundleDownloadHandle h)
                                    {
                                        m_characterBase = (GameObject)h.LoadMainAsset();
                                        GameObject go = GameObject.Instantiate(m_characterBase) as GameObject;
                                        dlc.Unload(location, location, false);
                                        if (_onCharacterCreated != null)
                                        {
                                            _onCharacterCreated(go);
                                        }
                                    },
                                    delegate (BundleDownloadHandle h)
                                    {
                                        // CRITICAL ERROR
                                        dlc.Unload(location, location, true);

                                        if (_onCharacterCreated != null)
                                        {
                                            _onCharacterCreated(null);
                                        }
                                    });

            if (handle == null)
            {
                // didn't download
                if (_onCharacterCreated != null)
                {
                    Dbg.LogError(" Could not get the base from DLC. ", Dbg.NBLogType.COMMON_ERROR);
                    _onCharacterCreated(null);
                }
            }
        }
        else
        {
            GameObject go = GameObject.Instantiate(m_characterBase) as GameObject;
            if (_onCharacterCreated != null)
            {
                _onCharacterCreated(go);
            }
        }
    }

    /// <summary>
    /// GoldenWeapon Logic 입니다. 해당 character model 의 메쉬만 바꾸어서 보내줍니다.
    /// </summary>
    public static void GenerateCharacterElementModel(GameObject baseModel, CharacterGenerator.CreatedCallBack _onCharacterCreated, CharacterElement ce)
    {
        // Once the element's bundle loads, its renderer gets an instance of the base's shared
        // material in every slot, is parented under baseModel and bound with the alternate mesh;
        // the callback receives the part's GameObject, not the base. On failure the base model is
        // destroyed.
        ce.LoadBundle((_ce) =>
        {
            // instantiate
            SkinnedMeshRenderer newSkinnedMeshRenderer = _ce.GetSkinnedMeshRenderer();

            newSkinnedMeshRenderer.material = GameObject.Instantiate(baseModel.GetComponent<SkinnedMeshRenderer>().sharedMaterial) as Material;


            Material[] sharedMats = newSkinnedMeshRenderer.sharedMaterials;
            // Slot 0 already holds the new instance; the loop copies it into the other slots.
            for (int i = 1; i < sharedMats.Length; ++i)
            {
                sharedMats[i] = newSkinnedMeshRenderer.sharedMaterial;
            }
            newSkinnedMeshRenderer.sharedMaterials = sharedMats;
			
            GameObject startObject = newSkinnedMeshRenderer.gameObject;
            startObject.transform.parent = baseModel.transform;

            SetupSkinnedMeshRenderer(newSkinnedMeshRenderer, baseModel, _ce, true);

            if (_onCharacterCreated != null)
            {
                _onCharacterCreated(startObject);
            }
        },
        (_ce) =>
        {
            // load failure..
            GameObject.DestroyObject(baseModel);
            if (_onCharacterCreated != null)
            {
                _onCharacterCreated(null);
            }
        });
    }

    /// <summary>
    /// Downloads and instantiates a base, then loads the element and applies it to the base's
    /// renderer; the callback receives the whole base model. With no DLC instance or a null element
    /// it returns without any callback.
    /// </summary>
    public static void GenerateCharacterElementModel(CharacterGenerator.CreatedCallBack _onCharacterCreated, CharacterElement ce)
    {
        DLC dlc = SingletonComponent<DLC>.Instance;
        if (dlc == null)
            return;

        if (ce == null)
        {
            Dbg.Assert(ce != null, "null character element");
            return;
        }

        string baseLocation;
        if (s_mainMenuCharacter_enable)
        {
            baseLocation = dlc.GetCharacterBase(s_mainMenuBase);
        }
        else
        {
            baseLocation = dlc.GetCharacterBase(s_gameplayBase);
        }

        BundleDownloadHandle handle = dlc.GetAssetBundle(baseLocation, baseLocation,
                                        (h) =>
                                        {
                                            GameObject baseModel = (GameObject)GameObject.Instantiate((GameObject)h.LoadMainAsset());
                                            dlc.Unload(baseLocation, baseLocation, false);

                                            ce.LoadBundle((_ce) =>
                                            {
                                                // instantiate
                                                CreateCharacterEmelentModel(baseModel, ce);
                                                

												if (_onCharacterCreated != null)
												{
													_onCharacterCreated(baseModel);
												}
                                            },
                                            (_ce) =>
                                            {
                                                // load failure..
                                                GameObject.DestroyObject(baseModel);
                                                if (_onCharacterCreated != null)
                                                {
                                                    _onCharacterCreated(null);
                                                }
                                            });
                                        },
                                        (h) =>
                                        {
                                            // basemodel load failure..
                                            dlc.Unload(baseLocation, baseLocation, true);

                                            if (_onCharacterCreated != null)
                                            {
                                                _onCharacterCreated(null);
                                            }
                                        });

        if (handle == null && _onCharacterCreated != null)
        {
            _onCharacterCreated(null);
        }
    }
		
    
    /// <summary>
    /// Builds the config from the given elements, takes the base object directly and calls
    /// GenerateCharacter without DownloadCharacter, so no element bundle is requested here.
    /// </summary>
    public void CreateCharacter(List<CharacterElement> _charactereElement, object _characterBase, CreatedCallBack _onCharacterCreated = null, string _gender = "male")
    {
        m_startTime = Time.realtimeSinceStartup;

        string tempConfig = _gender;

        foreach (CharacterElement ce in _charactereElement)
        {
            tempConfig += "|" + ce.category + "|" + ce.name;
        }

		OnCharacterBaseLoadedDebug(_characterBase);
        m_onCharacterCreated = _onCharacterCreated;

        bool prepared = PrepareConfig(tempConfig);
      
        if (prepared == false)
        {
            if (m_onCharacterCreated != null)
            {
                m_onCharacterCreated(null);
            }
            return;
        }

        GenerateCharacter();
    }
	
	/// <summary>
	/// Drops the cached base so the next request downloads it again, destroys the last generated
	/// character and force-releases the previous configuration's assets.
	/// </summary>
	public void ClearCache()
	{
		if(m_characterBase != null)
		{
            m_characterBase = null;
			m_characterBaseName = null;
		}
		
		if(m_characterGO != null)
		{
            GameObject.DestroyImmediate(m_characterGO);
            m_characterGO = null;
		}

        UnloadPreviousConfiguration(true);
	}
}

public static class CopySMR
{
    /// <summary>
    /// Adds a renderer to target sharing the source mesh and materials, then maps each source bone
    /// to the first same-named transform in target, inactive children included. Throws on a bone
    /// name with no match, after the component has been added.
    /// </summary>
    public static void SetSMRenderer(SkinnedMeshRenderer renderer, GameObject target)
    {
        SkinnedMeshRenderer newSmr = (SkinnedMeshRenderer)target.AddComponent(typeof(SkinnedMeshRenderer));
        newSmr.sharedMesh = renderer.sharedMesh;
        newSmr.sharedMaterials = renderer.sharedMaterials;

        Transform[] bones = new Transform[renderer.bones.Length];
        for (int i = 0; i < renderer.bones.Length; i++)
        {
            Transform fetched = null;
            foreach (Transform target_transform in target.GetComponentsInChildren(typeof(Transform), true))
            {
                if (target_transform.name == renderer.bones[i].name)
                {
                    fetched = target_transform;
                    break;
                }
            }
            if (fetched == null)
            {
                throw new System.Exception("Bone not found: " + renderer.bones[i].name);
            }
            bones[i] = fetched;
        }
        newSmr.bones = bones;
    }
}
