/*
 * Singleton that builds monsters and answers setup queries from the MonsterSetup parameter table,
 * with one row per monster name. CreateMonster loads and instantiates the row's prefab from
 * Resources, applies its diffuse texture and enables the damage display. The other methods read
 * camera lists, texture choices, species and element groupings, and audio names from the same
 * table, which each call fetches from the ParameterManager singleton.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class MonsterFactory : Singleton<MonsterFactory>
{
    // Debug data...
    public string m_debugMonster = string.Empty;
    public string m_debugMonsterID = string.Empty;
    public string m_debugLevel = string.Empty;
    public string m_debugCurrentMonsterPrefabPath = string.Empty;
    public string[] m_debugStageList = new string[] { "NatureLevel_Prefab_2", "FireLevel_Prefab_3",
            "WaterLevel_Prefab_3", "LightningLevel_Prefab_2", "NeutralLevel_Prefab_2",
            "NatureLevel_Prefab_3", "FireLevel_Prefab_1", "WaterLevel_Prefab_1",
            "LightningLevel_Prefab_3", "FireLevel_Prefab_2", "WaterLevel_Prefab_1",
            "NeutralLevel_Prefab_1", "NatureLevel_Prefab_1", "WaterLevel_Prefab_2",
            "FireLevel_Prefab_1", "LightningLevel_Prefab_1", "NeutralLevel_Prefab_3",
            "NatureLevel_Prefab_2", "LightningLevel_Prefab_2", "NeutralLevel_Prefab_3",
            "WaterLevel_Prefab_2", "FireLevel_Prefab_2", "LightningLevel_Prefab_1" };

    private string m_setupParam = "MonsterSetup";

	#region constructor - destructor
	protected MonsterFactory()
	{
	}
    #endregion

    #region Public functions
    /// <summary>
    /// Returns null if the row, the prefab or the instance is missing. A missing texture still
    /// returns the instantiated but untextured monster, so a non-null result does not mean setup
    /// finished.
    /// </summary>
    public GameObject CreateMonster(string p_name)
	{
		NBBinaryFormat database = SingletonComponent<ParameterManager>.Instance.GetParametersFor(m_setupParam);
		if (!database.ContainsRow(p_name)) {
			Dbg.LogError("Cannot find configuration data for: " + p_name);
			return null;
		} else {
			Dbg.LogWarn("Creating monster: " + p_name);
		}
		
		// Instantiate input monster object
		GameObject monster = null;
		string assetPath = database.GetData(p_name, "PREFAB");
        Dbg.LogWarn("Instantiating monster prefab: " + assetPath);

		Object prefab = Resources.Load(assetPath);
		if (prefab == null) {
			Dbg.LogError("Invalid prefab path: " + assetPath);
			return null;
		}

		monster = Object.Instantiate(prefab) as GameObject;

		if (monster == null) {
			Dbg.LogError("Cannot instantiate character game-object.");
			return null;
		}

		// Renaming the clone to the setup key drops Unity's "(Clone)" suffix, so the object name
		// matches its table row.
		monster.name = p_name;
		// Monster might have multiple sub-game-objects.
		SkinnedMeshRenderer[] renderers = monster.GetComponentsInChildren<SkinnedMeshRenderer>();
		
		if (renderers == null) {
			Dbg.LogError("Character does not have 'SkinnedMeshRenderer'!");
			return null;
		}

		// Setup textures of character
		assetPath = database.GetData(p_name, "DIFFUSE_MAP");

		Texture texture = Resources.Load(assetPath) as Texture;
		if (texture == null) {
			Dbg.LogError("Invalid texture parameter: " + assetPath);
			return monster;
		}

		foreach(SkinnedMeshRenderer renderer in renderers) {
			// Reading renderer.material gives each renderer its own material instance, so the
			// shared prefab material is left unchanged. updateWhenOffscreen keeps skinned bounds
			// updating while the monster is off camera.
			renderer.material.SetTexture("_MainTex", texture);
			renderer.updateWhenOffscreen = true;
		}

        // Enable damage display script...
        MonsterDamageDisplay damageDisplayScript = monster.GetComponent<MonsterDamageDisplay>();
        if (damageDisplayScript != null)
        {
            damageDisplayScript.enabled = true;
        }
        else
        {
            Dbg.LogWarn(monster + " doesn't have 'MonsterDamageDisplay' component attached");
        }

		return monster;
	}

	public void DestroyMonster(GameObject monster)
	{
		// Destroy monster object
        Object.DestroyImmediate(monster);
	}

	public string RandomCamera(string p_name, BattleCamera.CameraType p_camType)
	{
		NBBinaryFormat database = SingletonComponent<ParameterManager>.Instance.GetParametersFor(m_setupParam);
		if (!database.ContainsRow(p_name)) {
			Dbg.LogError("Cannot find configuration data for: " + p_name);
			return null;
		}
		
		string[] camType = {"CAMERA_MAIN", "CAMERA_INTRO"};
		ParameterManager pm = SingletonComponent<ParameterManager>.Instance;

		// The enum's integer value picks the column: 0 reads CAMERA_MAIN and 1 reads CAMERA_INTRO.
		string csvKey = camType[(int)p_camType];
		int count = pm.GetNumberItemInCell(m_setupParam, p_name, csvKey);
		// Integer Random.Range excludes the upper bound, so with 3 cameras the index is 0, 1 or 2.
		int randomIndex = Random.Range(0, count);
		
		return pm.GetParameter(m_setupParam, p_name, csvKey, randomIndex);
	}

	/// <summary>
	/// Returns every camera in the chosen column in table order. An unknown monster gives null.
	/// </summary>
	public string[] GetCameras(string p_name, BattleCamera.CameraType p_camType)
	{
		NBBinaryFormat database = SingletonComponent<ParameterManager>.Instance.GetParametersFor(m_setupParam);
		if (!database.ContainsRow(p_name)) {
			Dbg.LogError("Cannot find configuration data for: " + p_name);
			return null;
		}
		
		string[] camType = {"CAMERA_MAIN", "CAMERA_INTRO"};
		ParameterManager pm = SingletonComponent<ParameterManager>.Instance;
		
		string csvKey = camType[(int)p_camType];
		int count = pm.GetNumberItemInCell(m_setupParam, p_name, csvKey);
		string[] output = new string[count];

		for (int i = 0; i < count; i++) {
			output[i] = pm.GetParameter(m_setupParam, p_name, csvKey, i);
		}
		
		return output;
	}

	/// <summary>
	/// Unlike GetCameras, returns null both for an unknown monster and for an empty EXTRA_CAMERAS
	/// cell.
	/// </summary>
	public string[] GetExtraCameras(string p_name)
	{
		NBBinaryFormat database = SingletonComponent<ParameterManager>.Instance.GetParametersFor(m_setupParam);
		if (!database.ContainsRow(p_name)) {
			Dbg.LogError("Cannot find configuration data for: " + p_name);
			return null;
		}
		
		ParameterManager pm = SingletonComponent<ParameterManager>.Instance;
		string csvKey = "EXTRA_CAMERAS";
		int count = pm.GetNumberItemInCell(m_setupParam, p_name, csvKey);
		string[] output = null;

		if (count > 0) {
			output = new string[count];
			for (int i = 0; i < count; i++) {
				output[i] = pm.GetParameter(m_setupParam, p_name, csvKey, i);
			}
		}
		
		return output;
	}

	/// <summary>
	/// Lists the .png files in the folder of the monster's diffuse map, as paths usable with
	/// Resources.Load. It reads the project folder on disk, and on Android it returns null without
	/// touching the table.
	/// </summary>
	public string[] GetAvaiableTextures(string p_name)
	{
		string[] output = null;

		if (Application.platform != RuntimePlatform.Android) {
			NBBinaryFormat database = SingletonComponent<ParameterManager>.Instance.GetParametersFor(m_setupParam);
			if (!database.ContainsRow(p_name)) {
				Dbg.LogError("Cannot find configuration data for: " + p_name);
				return null;
			}

			string csvKey = "DIFFUSE_MAP";
			string animsDiffuseMap =  database.GetData(p_name, csvKey);

			// Joins Application.dataPath with the directory part of the Resources path; a map of
			// Monsters/ogre_1 points at <dataPath>/Resources/Monsters.
			string fullPath = Application.dataPath + Path.GetDirectoryName("/Resources/" + animsDiffuseMap);
			output = Directory.GetFiles(fullPath, "*.png");

			string tmp = "Resources/";
			int tmpLen = tmp.Length;
			// The cut point is found once, from the first file, and reused for all files, since
			// they share one folder. For example, <dataPath>/Resources/Monsters/ogre_2.png becomes
			// Monsters/ogre_2 after the slash and extension replacements.
			int startIndex = output[0].IndexOf(tmp) + tmpLen;
			for (int i = 0; i < output.Length; i++) {
				output[i] = output[i].Substring(startIndex);
				output[i] = output[i].Replace("\\", "/");
                output[i] = output[i].Replace(".png", string.Empty);
                output[i] = output[i].Replace(".tga", string.Empty);
			}
		}

		return output;
	}

	/// <summary>
	/// Returns null for an Unknown species or a None element. Otherwise it returns the names of
	/// every row whose SPECIES and ELEMENT both match, possibly none.
	/// </summary>
	public string[] GetMonsterLists(MonsterSpecies p_species, Element.Type p_element)
	{
		if (p_species == MonsterSpecies.Unknown || p_element == Element.Type.None) {
			return null;
		}

		List<string> output = new List<string>();
		NBBinaryFormat database = SingletonComponent<ParameterManager>.Instance.GetParametersFor(m_setupParam);

		for (int i = 0; i < database.RowsCount; i++) {
			string name = database.RowsNames[i];
			string species = database.GetData(name, "SPECIES");
			string element = database.GetData(name, "ELEMENT");

			if (SpeciesParser.Parse(species) == p_species && Element.FromString(element) == p_element) {
				output.Add(name);
			}
		}

		return output.ToArray();
	}

	/// <summary>
	/// Collects each element found among the species' rows once, in first-seen table order; the
	/// IndexOf check keeps duplicates out.
	/// </summary>
	public Element.Type[] GetMonsterElements(MonsterSpecies p_specie)
	{
		if (p_specie == MonsterSpecies.Unknown) {
			return null;
		}

		List<Element.Type> output = new List<Element.Type>();
		NBBinaryFormat database = SingletonComponent<ParameterManager>.Instance.GetParametersFor(m_setupParam);

		for (int i = 0; i < database.RowsCount; i++) {
			string name = database.RowsNames[i];
			string species = database.GetData(name, "SPECIES");
			
			if (SpeciesParser.Parse(species) == p_specie) {
				string element = database.GetData(name, "ELEMENT");
				Element.Type type = Element.FromString(element);
				if (output.IndexOf(type) < 0) {
					output.Add(type);
				}
			}
		}

		return output.ToArray();
	}

	/// <summary>
	/// Returns the raw PLAY_LIST cell without the ContainsRow check used by the methods above.
	/// </summary>
	public string GetPlayList(string p_name)
	{
		NBBinaryFormat database = SingletonComponent<ParameterManager>.Instance.GetParametersFor(m_setupParam);
		return database.GetData(p_name, "PLAY_LIST");
	}

    public string GetBgm(string p_name)
    {
        NBBinaryFormat database = SingletonComponent<ParameterManager>.Instance.GetParametersFor(m_setupParam);
        return database.GetData(p_name, "BGM");
    }
    #endregion
}
