/*
 * Downloads UI atlas asset bundles through the DLC singleton, registers each loaded UIAtlas under
 * its lower-cased name, and answers atlas and sprite lookups with a fallback to the global icons
 * atlas and an error sprite. PreloadAssetBundles or InitManager first cache the singletons through
 * CheckInput, fetch the bundle list matching m_atlasPattern, and call LoadAllAtlas, which requests
 * every bundle. OnAtlasDownloaded counts the callbacks and, once the count reaches the expected
 * total, sets the loaded flag and fires the stored callback. On application pause, textures of
 * atlases that no UIDrawCall material uses are destroyed, and on resume the bundles are fetched
 * again so that OnAtlasReloaded can put textures back into the registered atlases.
 */
using UnityEngine;
using System.Collections.Generic;

public class ItemVisualManager : SingletonComponent<ItemVisualManager>
{
	/// <summary>
	/// Receives true when a batch of atlas callbacks has all come in, and false as soon as any
	/// bundle download fails.
	/// </summary>
	public delegate void CompletedCB(bool _succeed);

	private string m_atlasPattern = "atlas";
	/// <summary>
	/// Also reused by ReloadAssetBundles, which does nothing until one of the init paths has set
	/// it.
	/// </summary>
	private List<string> m_atlasBundles;
	/// <summary>
	/// Keys are lower-cased atlas names, and GetAtlas and GetVisual lower-case their argument to
	/// match.
	/// </summary>
	private Dictionary<string, UIAtlas> m_atlasMap = new Dictionary<string, UIAtlas>(15);
	private Dictionary<string, string> m_atlasNameToBundle = new Dictionary<string, string>();
	private int m_downloaded;

	public UIAtlas m_elementAtlas;
	public UIAtlas m_globalIcons;

	public string m_errorSpriteName = string.Empty;
	public string m_releaseErrorSprite = string.Empty;

	private const string m_elementSpritePrefix = "frame";
	/// <summary>
	/// Null until FindElementsSpriteName builds it once; GetElementSprite reads it directly.
	/// </summary>
	private Dictionary<Element.Type, string>	m_elementToSpriteName;

	private InventoryManager m_inventoryManager;
	private ItemManager		 m_itemManager;
	private DLC				 m_dlc;

	private int				m_atlasToDownload;
	private bool			m_loaded;
	private bool			m_equipLoaded;
	private CompletedCB		m_completedCB;
	private bool			m_bCancelPreload;
	/// <summary>
	/// While this is set, InitManager only attaches its callback instead of starting a new load.
	/// </summary>
	private bool			m_bPreload;

	/// <summary>
	/// Returns false at the first missing singleton, and the public callers then disable this
	/// component.
	/// </summary>
	private bool CheckInput()
	{
		m_inventoryManager = SingletonComponent<InventoryManager>.Instance;
		if (m_inventoryManager == null)
		{
			return false;
		}

		m_itemManager = SingletonComponent<ItemManager>.Instance;
		if (m_itemManager == null)
		{
			return false;
		}

		m_dlc = SingletonComponent<DLC>.Instance;
		if (m_dlc == null)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Registers the global icons atlas only once, under its object name, and switches the error
	/// sprite to the release one at that moment.
	/// </summary>
	private void AddDefaulfAtlas()
	{
		if (m_atlasMap.ContainsKey(m_globalIcons.name))
		{
			return;
		}

		m_atlasMap.Add(m_globalIcons.name, m_globalIcons);
		m_errorSpriteName = m_releaseErrorSprite;
	}

	/// <summary>
	/// Asks the DLC to unload the bundle right after loading its main asset. The asset is added
	/// only if it is a GameObject with a UIAtlas whose lower-cased name is not registered yet, and
	/// its bundle filename is kept for ContainInBundle.
	/// </summary>
	private void UpdateAtlasMap(BundleDownloadHandle _handle)
	{
		object mainAsset = _handle.LoadMainAsset();

		if (m_dlc != null)
		{
			m_dlc.Unload(_handle.filename, _handle.filename, false);
		}

		if (mainAsset == null)
		{
			return;
		}

		GameObject atlasGO	= (GameObject)mainAsset;
		string atlasName	= atlasGO.name.ToLower();
		if (mainAsset.GetType() != typeof(GameObject))
		{
			return;
		}

		if (m_atlasMap.ContainsKey(atlasName) == true)
		{
			return;
		}

		UIAtlas newAtlas = atlasGO.GetComponent<UIAtlas>();

		if (newAtlas == null)
		{
			return;
		}

		m_atlasMap.Add(atlasName, newAtlas);
		m_atlasNameToBundle.Add(atlasName, _handle.filename);
	}

	private void OnAtlasDownloaded(BundleDownloadHandle _handle)
	{	
		UpdateAtlasMap(_handle);

		// Every callback counts, even when UpdateAtlasMap adds nothing; for example, 3 bundles
		// where one has a duplicate name still reach 3 of 3 and complete.
		m_downloaded++;
		if (m_downloaded >= m_atlasToDownload)
		{
			NBProfiler.EndTask("[ITEM_VISUAL_MANAGER][LOAD_ALL_ATLAS]");
			NBProfiler.EndTask("[ITEM_VISUAL_MANAGER][INIT_MANAGER]");
			m_loaded = true;
			if (m_completedCB != null)
				m_completedCB(true);
		}
	}

	/// <summary>
	/// Reports failure at once and resets the counter. During a preload it also sets the cancel
	/// flag that LoadAtlasList checks before each request.
	/// </summary>
	private void OnAtlasDownloadedFailed(BundleDownloadHandle _handle)
	{
		if (m_completedCB != null)
			m_completedCB(false);
		m_downloaded = 0;

		if (m_bPreload)
		{
			CancelPreload();
		}
	}

	/// <summary>
	/// Keeps sprites whose names split on '_' into at least two parts, start with "frame", contain
	/// "actual" and do not contain "pet". The second part selects the type, so "frame_fire_actual"
	/// maps to whatever Element.FromString returns for "fire". The first match for each type wins.
	/// </summary>
	private void FindElementsSpriteName()
	{
		if (m_elementToSpriteName != null)
			return;
		
		if (m_elementAtlas == null)
		{
			Dbg.LogError("No Elemental Atlas given.", Dbg.NBLogType.COMMON_ERROR);
			return;
		}
		
		List<string> spriteNames = m_elementAtlas.GetListOfSprites();
		m_elementToSpriteName	 = new Dictionary<Element.Type, string>();

		foreach (string name in spriteNames)
		{
			string [] splittedString = name.Split('_');
			
			if (splittedString.Length < 2)
				continue;

            if (name.Contains("pet") || !name.Contains("actual"))
                continue;

			if (splittedString[0] == m_elementSpritePrefix &&
				splittedString[0] != "generic")
			{
				Element.Type elementType	= Element.FromString(splittedString[1]);
				if (m_elementToSpriteName.ContainsKey(elementType) == false)
					m_elementToSpriteName.Add(elementType, name);
			}
		}
		
		// Every type still missing gets an empty string, so later lookups return "" rather than
		// failing.
		if (m_elementToSpriteName.Count != (int)Element.Type.Max)
		{
			for(int e	 = 0; e < (int)Element.Type.Max; e++)
			{
				Element.Type elementType = (Element.Type)e;
				if (m_elementToSpriteName.ContainsKey(elementType) == false)
				{
					Dbg.LogWarn("No icon for this type : " + elementType, Dbg.NBLogType.COMMON_WARNING);
					m_elementToSpriteName.Add(elementType, string.Empty);
				}
			}
		}
		Dbg.Log(" NULL ELEMENT ATLAS ", Dbg.NBLogType.COMMON_LOG);
		// The atlas is released after the scan. The early return on an already built map keeps
		// later calls from reaching the null-atlas error.
		m_elementAtlas = null;
	}

	private void IsIconDisable()
	{
	}

	/// <summary>
	/// Starts loading with no callback; a later InitManager call attaches one through
	/// m_completedCB.
	/// </summary>
	public void PreloadAssetBundles()
	{
		if (!CheckInput())
		{
			enabled = false;
			return;
		}

		m_bPreload			= true;
		m_bCancelPreload	= false;
		m_loaded			= false;
		m_equipLoaded		= false;

		NBProfiler.BeginTask("[ITEM_VISUAL_MANAGER][INIT_MANAGER]");

		FindElementsSpriteName();

		m_atlasBundles		= m_dlc.GetAssetBundleList(m_atlasPattern);
		m_atlasToDownload	= m_atlasBundles.Count;
		LoadAllAtlas(null);
	}

	public void CancelPreload()
	{
		m_bPreload			= false;
		m_bCancelPreload	= true;
		Dbg.Log(" ItemVisualManager preload canceled ", Dbg.NBLogType.COMMON_LOG);
	}

	/// <summary>
	/// During a preload, the callback fires at once if loading has finished, and is otherwise
	/// stored for OnAtlasDownloaded. Outside a preload, both maps and flags are cleared and
	/// everything loads again with the given callback.
	/// </summary>
	public void InitManager(CompletedCB _completedCB = null)
	{
		Dbg.Log(" ItemVisualManager INIT ", Dbg.NBLogType.COMMON_LOG);

		if (!CheckInput())
		{
			enabled = false;
			return;
		}

		if (m_bPreload)
		{
			if (_completedCB != null)
			{
				if (m_loaded)
				{
					_completedCB(true);
				} 
				else
				{
					m_completedCB = _completedCB;
				}
			}

			return;
		}

		NBProfiler.BeginTask("[ITEM_VISUAL_MANAGER][INIT_MANAGER]");

		m_bCancelPreload		= false;
		m_atlasMap.Clear();
		m_atlasNameToBundle.Clear();
		m_loaded				= false;
		m_equipLoaded			= false;

		FindElementsSpriteName();

		m_atlasBundles			= m_dlc.GetAssetBundleList(m_atlasPattern);
		m_atlasToDownload		= m_atlasBundles.Count;
		LoadAllAtlas(_completedCB);
	}

	private void OnApplicationPause(bool p_pause)
	{
		if (m_atlasMap != null)
		{
			if (p_pause == true)
			{
				// Collected once, then each atlas is compared against these draw calls by main
				// texture.
				UIDrawCall[] drawCalls = (UIDrawCall[])GameObject.FindObjectsOfType(typeof(UIDrawCall));
				foreach (UIAtlas atlas in m_atlasMap.Values)
				{
					// The global icons atlas never loses its texture.
					if (atlas != m_globalIcons)
					{
						bool atlasBeingUsed = false;
						foreach (UIDrawCall drawNow in drawCalls)
						{
							if (drawNow.renderer != null)
							{
								if (drawNow.renderer.sharedMaterial != null)
								{
									if (drawNow.renderer.sharedMaterial.mainTexture == atlas.spriteMaterial.mainTexture)
									{
										atlasBeingUsed = true;
									}
								}
							}
						}

						if (atlasBeingUsed == false)
						{
							// Passing true lets DestroyImmediate destroy a texture asset.
							GameObject.DestroyImmediate(atlas.spriteMaterial.mainTexture, true);
							atlas.spriteMaterial.mainTexture = null;
						}
					}
				}
			}
			else
			{
				ReloadAssetBundles();
			}
		}
	}

	/// <summary>
	/// Requests every known bundle again with no failure handler; OnAtlasReloaded processes each
	/// one.
	/// </summary>
	public void ReloadAssetBundles()
	{
        if (m_atlasBundles == null)
            return;

        foreach (string atlasName in m_atlasBundles)
        {
            m_dlc.GetAssetBundle(atlasName, atlasName, OnAtlasReloaded, null);
        }
	}

	/// <summary>
	/// Loads the asset as UpdateAtlasMap does, but only restores the texture of an atlas already in
	/// the map; names that are not registered are ignored.
	/// </summary>
	private void OnAtlasReloaded(BundleDownloadHandle _handle)
	{
		object mainAsset = _handle.LoadMainAsset();
		
		if (m_dlc != null)
		{
            m_dlc.Unload(_handle.filename, _handle.filename, false);
		}
		
		if (mainAsset == null)
		{
			return;
		}
		
		GameObject atlasGO = (GameObject)mainAsset;
		string atlasName = atlasGO.name.ToLower();
		if (mainAsset.GetType() != typeof(GameObject))
		{
			return;
		}

		UIAtlas newAtlas = atlasGO.GetComponent<UIAtlas>();
		
		if (newAtlas == null)
		{
			return;
		}

        UIAtlas atlas;
        if (m_atlasMap.TryGetValue(atlasName, out atlas))
        {
            if (atlas.spriteMaterial.mainTexture != newAtlas.spriteMaterial.mainTexture)
            {
                atlas.spriteMaterial.mainTexture = newAtlas.spriteMaterial.mainTexture;
            }

            // The loaded copy drops its texture reference before the copy is destroyed, leaving
            // the texture with the registered atlas.
            newAtlas.spriteMaterial.mainTexture = null;
            GameObject.DestroyImmediate(newAtlas, true);
        }
	}
	
	/// <summary>
	/// Unknown names fall back to the global icons atlas instead of returning null.
	/// </summary>
	public UIAtlas GetAtlas(string _atlasName)
	{
		UIAtlas result = null;
		if(m_atlasMap.TryGetValue(_atlasName.ToLower(), out result) == false)
		{
			result = m_globalIcons;
		}
		
		return result;
	}
	
	/// <summary>
	/// Falls back to the global icons atlas and the error sprite when the atlas is unknown, loading
	/// has not finished, or the sprite is missing. Only the last case is logged.
	/// </summary>
	public bool GetVisual(string _atlasName, string _spriteName, out UIAtlas _outAtlas, out string _outSpriteName)
	{
		if (m_atlasMap.TryGetValue(_atlasName.ToLower(), out _outAtlas) == false || !m_loaded)
		{
			_outAtlas		= m_globalIcons;
			_outSpriteName	= m_errorSpriteName;
			return false;
		}
		
		if (!_outAtlas.Contains(_spriteName))
		{
			Dbg.LogError("Could not find sprite name : " + _spriteName + " in atlas " + _outAtlas.name, Dbg.NBLogType.COMMON_ERROR);
			_outAtlas		= m_globalIcons;
			_outSpriteName	= m_errorSpriteName;
			return false;
		}
		
		_outSpriteName = _spriteName;
		
		return true;
	}

	public void GetVisualError(out UIAtlas _outAtlas, out string _outSpriteName)
	{
		_outAtlas = m_globalIcons;
		_outSpriteName = m_errorSpriteName;
	}

	public string GetElementSprite(Element.Type _type)
	{
		string result = string.Empty;
		// On a miss, TryGetValue sets result to null, so null is returned rather than the empty
		// string.
		if(m_elementToSpriteName.TryGetValue(_type, out result) == false)
		{
			Dbg.LogError("Could not find Sprite for this element : " + _type, Dbg.NBLogType.COMMON_ERROR);
		}

		return result;
	}

	public bool IsLoaded
	{
		get { return m_loaded; }
	}

	public bool IsEquipmentLoaded
	{
		get { return m_equipLoaded; }
	}

	/// <summary>
	/// Returns success at once if a full or equipment load has already happened.
	/// </summary>
	public void LoadAtlasList(List<string> _atlases, CompletedCB _completedCB)
	{
		if (IsLoaded || IsEquipmentLoaded)
		{
			_completedCB(true);
			return;
		}

		AddDefaulfAtlas();
		m_completedCB	= _completedCB;
		m_downloaded	= 0;

		string atlasList = string.Empty;
		m_atlasToDownload = _atlases.Count;
		foreach (string atlasName in _atlases)
		{
			if (m_bCancelPreload)
			{
				return;
			}
				
			atlasList += atlasName + "\n";
			m_dlc.GetAssetBundle(atlasName, atlasName, OnAtlasDownloaded, OnAtlasDownloadedFailed);
		}

		Dbg.Log(" --> Atlas List to Download from DLC <--\n" + atlasList, Dbg.NBLogType.COMMON_LOG);

		// Set once all requests are issued, not when they complete. A cancel returns earlier and
		// leaves it false.
		m_equipLoaded = true;
	}

	public void LoadAllAtlas(CompletedCB _completedCB)
	{
		// An already loaded manager reports success without fetching anything.
		if (IsLoaded)
		{
			_completedCB(true);
			return;
		}

		AddDefaulfAtlas();
		m_completedCB				= _completedCB;
		m_downloaded				= 0;

		NBProfiler.BeginTask("[ITEM_VISUAL_MANAGER][LOAD_ALL_ATLAS]");

		m_atlasToDownload			= m_atlasBundles.Count;
		foreach (string atlasName in m_atlasBundles)
		{
			m_dlc.GetAssetBundle(atlasName, atlasName, OnAtlasDownloaded, OnAtlasDownloadedFailed);
		}
	}

	public string ContainInBundle(string _atlasName)
	{
		string bundle = string.Empty;

		// Stored keys are lower-cased and this lookup does not lower-case its argument.
		if (m_atlasNameToBundle.TryGetValue(_atlasName, out bundle) == false)
		{
			return string.Empty;
		}

		return bundle;
	}

	/// <summary>
	/// Acts only after a completed load. Clearing the map also removes the global icons atlas, and
	/// AddDefaulfAtlas registers it again on the next load.
	/// </summary>
	public void UnloadAllAtlas()
	{
        if (!m_loaded)
        {
            return;
        }

		m_atlasMap.Clear();
		m_atlasNameToBundle.Clear();
		
		Resources.UnloadUnusedAssets();
		System.GC.Collect();

		m_loaded	= false;
		m_equipLoaded	= false;
	}
}
