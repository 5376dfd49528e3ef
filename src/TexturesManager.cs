/*
 * Groups UI atlases into named categories and moves their textures in and out of memory. Each
 * category maps to AtlasData entries built from atlas names. The names come from the serialized
 * lists for the three global categories, or from the sprites under a registered screen object.
 * LoadCategory loads every entry of a category and, by default, unloads the category tracked in
 * previousCategory; additive loads leave that tracking alone. Initialize must run first so that
 * the global categories exist.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

public class TexturesManager : SingletonComponent<TexturesManager>
{
	/// <summary>
	/// Tracks one atlas: a reference atlas prefab, the replacement atlas it points to, and the
	/// texture that atlas's material draws.
	/// </summary>
	[System.Serializable]
	public class AtlasData
	{
		public static string m_resourcesRefLoc = "UI/REF_ATLAS/";
		
		public GameObject atlasRefGAO;
		public UIAtlas realAtlas;
		public Texture atlasTexture;
		
		public string m_resourcesLoc = "UI/Atlas/";
		
		public string name = string.Empty;
		public string category = string.Empty;
		public string textureName = string.Empty;

		public AtlasData(string _name,string _category = "DK")
		{
			name = _name;
			category = _category;
		}
		
		/// <summary>
		/// True only when a texture name has been resolved and the texture is currently held.
		/// </summary>
		public bool IsLoaded
		{
			get { return textureName != string.Empty && atlasTexture != null; }
		}
		
		/// <summary>
		/// Resolves the texture name on first use, then loads the texture from m_resourcesLoc. If
		/// that fails, it tries each possible subdirectory in order. For example, texture name T
		/// with the entry "D/" gives UI/Atlas/D/T, so each entry needs its own trailing slash. The
		/// result, found or null, is then set on the real atlas's material.
		/// </summary>
		public void Load()
		{
			GetTextureName();
			
			if(IsLoaded || textureName == string.Empty)
				return;
			
			string path = m_resourcesLoc + textureName;
			
			atlasTexture = Resources.Load(path, typeof(Texture)) as Texture;
			
			if(atlasTexture == null && SingletonComponent<TexturesManager>.Instance.m_possibleSubDir != null)
			{			
				Dbg.LogWarn("This texture is null : "+path,Dbg.NBLogType.COMMON_WARNING);
				for(int i=0;i < SingletonComponent<TexturesManager>.Instance.m_possibleSubDir.Length;i++)
				{
					path = m_resourcesLoc + SingletonComponent<TexturesManager>.Instance.m_possibleSubDir[i] + textureName;
					atlasTexture = Resources.Load(path, typeof(Texture)) as Texture;
					if(atlasTexture!=null)
						break;
					Dbg.LogWarn("This texture is null : "+path,Dbg.NBLogType.COMMON_WARNING);
				}
			}
			
			if(atlasTexture == null)
				Dbg.LogWarn("This texture is null : "+path,Dbg.NBLogType.COMMON_WARNING);
			
			realAtlas.spriteMaterial.SetTexture("_MainTex", atlasTexture);
			Dbg.Log("Load : " + path + "\tfrom Atlases : "+atlasRefGAO.name+" \t"+realAtlas.name,Dbg.NBLogType.TEXTURES_MANAGER);
		}
		
		/// <summary>
		/// Releases only the texture; textureName and the atlas references stay, so a later Load
		/// skips the reference lookup.
		/// </summary>
		public void Unload()
		{
			if(!IsLoaded)
				return;
			
			Resources.UnloadAsset(atlasTexture);
			Dbg.Log("Unload : "+textureName,Dbg.NBLogType.TEXTURES_MANAGER);
			atlasTexture = null;
		}
		
		/// <summary>
		/// Runs the lookup once per entry: loads the prefab at UI/REF_ATLAS/ plus the atlas name,
		/// takes its UIAtlas, and uses that atlas's replacement as the real atlas. Any failed step
		/// logs a warning and leaves textureName empty.
		/// </summary>
		void GetTextureName()
		{
			if(textureName != string.Empty)
				return;
			
			string path = m_resourcesRefLoc + name;
			atlasRefGAO = Resources.Load(path, typeof(GameObject)) as GameObject;
			if(atlasRefGAO == null)
			{
				Dbg.LogWarn("Fail to load : " + path + " " + category,Dbg.NBLogType.TEXTURES_MANAGER);	
				return;
			}
			
			UIAtlas refAtlas = atlasRefGAO.GetComponent<UIAtlas>();
			
			if(refAtlas == null)
			{
				Dbg.LogWarn("This atlas doesn't have a UIAtlas component." + name + " " + category,Dbg.NBLogType.TEXTURES_MANAGER);
				return;
			}
			
			realAtlas = refAtlas.replacement;
			if(realAtlas == null)
			{
				Dbg.LogWarn("This atlas is not a Reference atlas ?" + name + " " + category,Dbg.NBLogType.TEXTURES_MANAGER);
				return;
			}
			
			textureName = (realAtlas != null && realAtlas.texture != null) ? realAtlas.texture.name : string.Empty;

		}
	}
	
	
	//PUBLIC MEMBERS
	public List<string> m_globalGameAtlas;
	public List<string> m_globalMainMenuAtlas;
	public List<string> m_globalBattleAtlas;
	
	[SerializeField]
	private string[] m_possibleSubDir;
	public bool printCategories;
	
	//PRIVATE MEMBERS
	private string m_globalGameTag = "GLOBAL_GAME";
	private string m_globalMenuTag = "GLOBAL_MENU";
	private string m_globalBattleTag = "GLOBAL_BATTLE";
	
	private Dictionary<string, List<AtlasData>> m_allAtlas = new Dictionary<string, List<AtlasData>>();
	/// <summary>
	/// The category last loaded with unloading on; additive loads never set it.
	/// </summary>
	private string previousCategory = string.Empty;
	
	#region INITIALISATION
	/// <summary>
	/// Builds the three global categories from the serialized lists, replacing any earlier ones. It
	/// then loads the game-wide category additively, so a later category switch never unloads it.
	/// </summary>
	public void Initialize()
	{
		NBProfiler.BeginTask("[TEXTURE_MANAGER][INITIALIZE]");
		
		Init(ref m_globalGameAtlas,m_globalGameTag);
		Init(ref m_globalMainMenuAtlas,m_globalMenuTag);
		Init(ref m_globalBattleAtlas,m_globalBattleTag);
		
		LoadCategory(m_globalGameTag,false);
		
		NBProfiler.EndTask("[TEXTURE_MANAGER][INITIALIZE]");
	}
	
	public void RegisterAndLoad(GameObject p_gao, string p_category, bool p_override = false)
	{
		SingletonComponent<TexturesManager>.Instance.RegisterCategory(p_gao, p_category, p_override);
		SingletonComponent<TexturesManager>.Instance.LoadCategory(p_category);
	}

	/// <summary>
	/// An empty category takes the object's name. An existing category is kept unless _override is
	/// set. Otherwise the atlas names are gathered from the object's sprites, excluding any named
	/// in the global lists, and Init rebuilds the category.
	/// </summary>
	public void RegisterCategory(GameObject _gao,string _category = "", bool _override = false)
	{
		if(_category == string.Empty)
			_category = _gao.name;
			
		if(m_allAtlas.ContainsKey(_category) && _override == false)
		{
			Dbg.Log("This category is already register, it won't be overriden.", Dbg.NBLogType.TEXTURES_MANAGER);
			return;
		}

		List<string> atlasInCurrScreen = FindAtlasInScreen(_gao);
		
		Init(ref atlasInCurrScreen,_category);
		atlasInCurrScreen.Clear();
		atlasInCurrScreen = null;
	}
	
	public void LoadCategory(string _category, bool _unloadPrevious = true)
	{
		if(!m_allAtlas.ContainsKey(_category))
		{
			Dbg.LogWarn("This Category was not registered : " + _category, Dbg.NBLogType.TEXTURES_MANAGER);
			return;
		}
		
		// Returns early whenever _category equals the tracked category, whether or not its
		// textures are still in memory.
		if(previousCategory == _category)
		{
			Dbg.Log("There is nothing to do, this category is the same as the previous one. " + _category, Dbg.NBLogType.TEXTURES_MANAGER);
			return;
		}
		
		if(_unloadPrevious && previousCategory != string.Empty)
			UnloadCategory(previousCategory);
		
		List<AtlasData> atlasToLoad = m_allAtlas[_category];
		
		foreach(AtlasData at in atlasToLoad)
		{
			at.Load();
		}
		// Only non-additive loads are tracked. For example, loading A, then B additively, then C
		// unloads A but not B.
		if(_unloadPrevious)
			previousCategory = _category;
	}
	
	public void UnloadCategory(string _category)
	{
		if(!m_allAtlas.ContainsKey(_category))
		{
			Dbg.LogWarn("This Category was not registered : " + _category, Dbg.NBLogType.TEXTURES_MANAGER);
			return;
		}
		
		List<AtlasData> atlasToLoad = m_allAtlas[_category];
		
		foreach(AtlasData at in atlasToLoad)
		{
			at.Unload();
		}
		
		// After the per-atlas releases, unused assets are swept and a full garbage collection
		// runs.
		Resources.UnloadUnusedAssets();
		GC.Collect();
	}
	#endregion
	
	#region ALL_GLOBAL_ATLAS_FUNCTIONS
	
	public void LoadAllMenuAtlas()
	{
		LoadCategory(m_globalMenuTag, false);
	}
	public void LoadAllBattleAtlas()
	{
		LoadCategory(m_globalBattleTag, false);
	}
	public void UnloadAllMenuAtlas()
	{
		UnloadCategory(m_globalMenuTag);
	}
	public void UnloadAllBattleAtlas()
	{
		UnloadCategory(m_globalBattleTag);
	}
	
	#endregion
	
	#region DEBUG
	void PrintAtlasPerCategory()
	{
		StringBuilder str = new StringBuilder();
		str.AppendLine("--- PrintAtlasPerCategory ---");
		
		foreach(string cat in m_allAtlas.Keys)
		{
			str.AppendLine("\n" + cat + " Contains :");

			List<AtlasData> atlasToLoad = m_allAtlas[cat];
		
			foreach(AtlasData at in atlasToLoad)
			{
				str.AppendLine(at.textureName);
			}
		}
		
		Dbg.Log(str.ToString(),Dbg.NBLogType.TEXTURES_MANAGER);
		str = null;
	}
	#endregion
	
	#region PRIVATE MEMBERS
	/// <summary>
	/// Replaces any existing entry for the category with a fresh list, one AtlasData per name; a
	/// repeated name gives a repeated entry.
	/// </summary>
	private void Init(ref List<string> _atlasList, string _category)
	{

		if(m_allAtlas.ContainsKey(_category))
		{
			m_allAtlas[_category].Clear();
			m_allAtlas.Remove(_category);
		}
		
		m_allAtlas.Add(_category,new List<AtlasData>());
		
		foreach(string atlasName in _atlasList)
		{
			AtlasData atlasData = new AtlasData(atlasName, _category);
			
			m_allAtlas[_category].Add(atlasData);
		}
	}

	private bool ContainsInGlobal(string _atlasName)
	{
		return 	m_globalGameAtlas.Contains(_atlasName) ||
				m_globalMainMenuAtlas.Contains(_atlasName) ||
				m_globalBattleAtlas.Contains(_atlasName);
	}
	
	/// <summary>
	/// Collects distinct atlas names from UISprites under the object, inactive ones included. It
	/// skips sprites without an atlas and, by default, atlases named in any global list. A null
	/// object yields an empty list.
	/// </summary>
	private List<string> FindAtlasInScreen(GameObject _obj,bool _ignoreGlobal = true)
	{
		List<string> usedAtlases = new List<string>();
		
		if(_obj == null)
		{
			Dbg.LogWarn("The given obj is null. Cannot Find Atlas use in null objects.", Dbg.NBLogType.TEXTURES_MANAGER);	
			return usedAtlases;
		}
		
		UISprite[] uiSprites = _obj.GetComponentsInChildren<UISprite>(true);
		foreach(UISprite uiSprt in uiSprites)
		{
			if(uiSprt.atlas == null)
				continue;

			string atlasName = uiSprt.atlas.name;
			
			if(_ignoreGlobal && ContainsInGlobal(atlasName))
				continue;
			
			if(!usedAtlases.Contains(atlasName))
				usedAtlases.Add(atlasName);
		}

		return usedAtlases;	
	}
	
	/// <summary>
	/// Releases the game-wide category, which Initialize loaded additively and no category switch
	/// unloads.
	/// </summary>
	void OnDestroy()
	{
		UnloadCategory(m_globalGameTag);
	}
	#endregion
}
