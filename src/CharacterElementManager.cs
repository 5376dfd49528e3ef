/*
 * Builds and serves an in-memory index of every CharacterElement stored in a database asset
 * bundle. InitManager asks the DLC singleton for that bundle once. On arrival, LoadCEDatabase
 * sorts the bundle's main asset, a CharacterElementHolder, into a map from character name to
 * category to element list, and the caller's completion callback reports success or failure. The
 * lookup methods then walk that map by exact name, by substring pattern and index, or by character
 * and category, and IsLoaded reports whether the map exists yet.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Serialized container whose list is the main asset of the database bundle.
/// </summary>
public class CharacterElementHolder : ScriptableObject
{
    public List<CharacterElement> content;
}

public class CharacterElementManager : SingletonComponent<CharacterElementManager>
{
	public delegate void CompletedCB (bool _succeed);

    private string m_CEDatabase = GLOBAL.CHARACTER_ELEMENT_DATABASE;


	public static int   CategoryIndexInName = 1;


    /// <summary>
    /// Maps character name to category to elements; every character's weapon entry is the same
    /// shared list instance.
    /// </summary>
    private Dictionary<string, Dictionary<string, List<CharacterElement>>> elementDatabase;
	private List<CharacterElement> weaponsCategory;

	CompletedCB m_completedCB;

    void OnCEDatabaseDownloaded(BundleDownloadHandle _handle)
    {
        // Indexing must finish before the handle's assets are unloaded on the next line.
        LoadCEDatabase((CharacterElementHolder)_handle.LoadMainAsset());
        _handle.UnloadAssets(true);
    }

    public void LoadCEDatabase(CharacterElementHolder _ceh)
    {
        var characterElementHolder = _ceh;

		// Both collections are rebuilt from scratch on every call.
		elementDatabase = new Dictionary<string, Dictionary<string, List<CharacterElement>>>();
		weaponsCategory = new List<CharacterElement>();

        foreach(var ce in characterElementHolder.content)
        {
        	// Elements whose bundle name contains the weapon marker are not tied to one character;
        	// they are collected once and shared by all characters below.
        	if (ce.bundleName.Contains(Equipment.Weapon)) {
				if (!weaponsCategory.Contains(ce)) {
					weaponsCategory.Add(ce);
				}
			} else {
	            // The character key is the first segment of the bundle path, e.g. "hero/body"
	            // gives "hero".
	            var characterName = ce.bundleName.Split('/')[0];
	            var category      = ce.category;

	            if(!elementDatabase.ContainsKey(characterName)) {
	                elementDatabase.Add(characterName, new Dictionary<string, List<CharacterElement>>());
	            }

	            if(!elementDatabase[characterName].ContainsKey(category)) {
	                elementDatabase[characterName].Add(category, new List<CharacterElement>());
	            }

	            elementDatabase[characterName][category].Add(ce);
	        }
        }

        foreach (string character in elementDatabase.Keys) {
        	// Runs after all characters are known, so each one gets the same weapon list,
        	// including characters first seen after some weapons were read.
        	elementDatabase[character].Add(Equipment.Weapon, weaponsCategory);
        }

        NBProfiler.EndTask("[CHARACTER_ELEMENT_MANAGER][INIT_MANAGER]");

        if (m_completedCB != null) {
        	m_completedCB(true);
        }
    }
    
    void OnCEDatabaseDownloadedFailed(BundleDownloadHandle _handle)
    {
        Dbg.LogError("could not Load the Character Element Database.", Dbg.NBLogType.COMMON_ERROR);

        if (m_completedCB != null) {
        	m_completedCB(false);
        }

        _handle.UnloadAssets(true);
    }

    public void InitManager(CharacterElementManager.CompletedCB _completedCB = null)
    {
        NBProfiler.BeginTask("[CHARACTER_ELEMENT_MANAGER][INIT_MANAGER]");

        // Returns early when the database is already built or no DLC exists; neither case calls
        // _completedCB.
        if (elementDatabase != null)
        {
            return;
        }
        
        var dlc = SingletonComponent<DLC>.Instance;
        if (dlc == null)
        {
            return;
        }
        m_completedCB = _completedCB;

        dlc.GetAssetBundle(m_CEDatabase, m_CEDatabase, new WWWCallback(OnCEDatabaseDownloaded), new WWWCallback(OnCEDatabaseDownloadedFailed));
    }

    public Dictionary<string, List<CharacterElement>> GetCharacterElements(string _character)
    {
        Dictionary<string, List<CharacterElement>> target = null;

        // Logs and returns null for an unknown character. Unlike GetElements, this method does not
        // check that the database has been built.
        if (!elementDatabase.TryGetValue(_character, out target))
        {
            Dbg.LogError("Could not find Character : "+_character+" in the CharacterElement Database.", Dbg.NBLogType.COMMON_ERROR);
        }
        
        return target;
    }

    public List<CharacterElement> GetElements(string _character, string _category)
    {
        // Returns null when the database is not built, the character is unknown, or the category
        // is missing; the last two cases are logged.
        Dictionary<string, List<CharacterElement>> possibleElements = elementDatabase != null ? GetCharacterElements(_character) : null;
        if(elementDatabase == null || possibleElements == null)
        {
            return null;
        }

        List<CharacterElement> elements = null;

        if(!possibleElements.TryGetValue(_category, out elements))
        {
            Dbg.LogError("This character : "+_character+" doesn't contains this category : "+_category, Dbg.NBLogType.COMMON_ERROR);
        }

        return elements;
    }

    public CharacterElement GetCharacterElement(string _key) 
    {


		// Case-insensitive exact name match across all characters and categories, skipping belts;
		// because weapons appear under every character, the first hit is returned.
		foreach (string character in elementDatabase.Keys) {
			foreach (string category in elementDatabase[character].Keys) {
				foreach(CharacterElement target in elementDatabase[character][category]) {
                    if(target.category != Equipment.Belt && string.Compare(target.name, _key, true) == 0)
                    {
                        return target;
                    }
				}
			}
		}

        Dbg.LogWarn("-------------> BIG WARNING <------------ MISSING ITEM : " + _key, Dbg.NBLogType.CHARACTER_GENERATOR);
        return null;
    }


	public CharacterElement GetCharacterElement(string _pattern, int _index, bool _lookForBelt = false) 
	{

		CharacterElement element = null;

		int j = 0;

		foreach (string character in elementDatabase.Keys) {
				foreach (string category in elementDatabase[character].Keys) {
					foreach(CharacterElement target in elementDatabase[character][category]) {
						// Counts the matching substrings that are not skipped, in dictionary
						// order, and returns the one at _index. For example, with matches A, B and
						// C, index 1 returns B. Index 5 exhausts them and, despite the warning
						// text, returns C, the last match kept in element.
						if(target.name.ToLower().Contains(_pattern.ToLower())) {

							if (target.category == Equipment.Belt && !_lookForBelt) {
							    continue;
							}

							element = target;

							if(_index == j)
								return target;
							
							j++;
						
						}
					}
				}
			}

		if (element == null) 
		{
			Dbg.LogError("Could not find the CharacterElement for key : " + _pattern + " and index : " + _index,Dbg.NBLogType.COMMON_ERROR);
		} 
		else 
		{
			Dbg.LogWarn("Could not find the CharacterElement for key : " + _pattern + " and index : " + _index + ". Return the first found!",Dbg.NBLogType.COMMON_WARNING);
			return element;
		}

		return null;
	}

	public int GetMaxTexture(string _pattern) 
	{

		int j = 0;

		foreach (string character in elementDatabase.Keys) {
			foreach (string category in elementDatabase[character].Keys) {
				foreach(CharacterElement target in elementDatabase[character][category]) {
					// Counts every substring match, belts included, and counts each matching
					// weapon once per character, since every character holds the shared weapon
					// list.
					if(target.name.ToLower().Contains(_pattern.ToLower())) {
						j++;
					
					}
				}
			}
		}

		return j;
	}


	public bool IsLoaded {
		get {
			// True once LoadCEDatabase has built the map; a failed download leaves it false.
			return (elementDatabase != null);
		}
	}

}
