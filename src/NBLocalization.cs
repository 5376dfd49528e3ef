/*
 * Holds the active translation table and UI font for the game's languages. InitializeLocalization
 * must run first. It reads configText lines of four '^'-separated fields into three tables keyed
 * by language name: partial text path, full text path and font path. LoadPartialLanguage loads the
 * font and the partial table from Resources. SetCurrentLanguage loads the full table from the DLC
 * cache, plus the font. Get translates keys through whichever table was loaded last.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[AddComponentMenu("Vallador/Localization")]
public class NBLocalization : SingletonComponent<NBLocalization>
{
	Dictionary<string, string> m_textAssetInfoPartial = new Dictionary<string, string>();
	Dictionary<string, string> m_textAssetInfo = new Dictionary<string, string>();
	Dictionary<string, string> m_fontInfo = new Dictionary<string, string>();
	Dictionary<string, string> m_dictionary = new Dictionary<string, string>();
	public static string[] s_supportedLanguage = new string[] { "English", "Chinese_s", "Chinese_t", "Japanese", "Korean" };

	public TextAsset configText;

	UIFont m_currentFont;

	public void InitializeLocalization()
	{
		ByteReader reader = new ByteReader(configText);
		char [] charSplit = new char[] {'^'};
		
		// Read until there's nothing left
		while (reader.canRead)
		{
			string line = reader.ReadLine();
			if (line == null)
				break;
			
			// Empty fields are dropped before counting, so a line qualifies only with exactly four
			// non-empty fields. A language listed twice makes Dictionary.Add throw.
			string[] strArr = line.Split(charSplit, System.StringSplitOptions.RemoveEmptyEntries) ;
			if (strArr.Length == 4)
			{
				m_textAssetInfoPartial.Add( strArr[0].Trim(), strArr[1].Trim() );
				m_textAssetInfo.Add( strArr[0].Trim(), strArr[2].Trim() );
				m_fontInfo.Add( strArr[0].Trim(), strArr[3].Trim() );
			}
		}
	}

	public void LoadPartialLanguage( string p_language )
	{
        // An unknown language makes these indexers throw KeyNotFoundException. SetCurrentLanguage
        // checks the key first instead.
        string path = m_fontInfo[p_language];
        LoadFontAtlas(path);
        string path2 = m_textAssetInfoPartial[p_language];
        path2 = path2.Replace(p_language, p_language);
        m_dictionary.Clear();
        Load(path2);
	}


	void LoadFontAtlas( string path )
	{
		//Store font name globally
		GameObject go = (GameObject)Resources.Load( path, typeof( GameObject ) );
		m_currentFont = go.GetComponent<UIFont>();

		if (Debug.isDebugBuild && null == m_currentFont )
		{
			Dbg.LogError( path + " is a Invalid Font Atlas name!", Dbg.NBLogType.COMMON_ERROR );
		}
	}

	/// <summary>
	/// Gets the current font.
	/// </summary>
	/// <value>The current font.</value>
	public UIFont currentFont
	{
		get { return m_currentFont; }
	}

	//===================================================================================
	/// <summary>
	/// Set the active language and load the specified dictionary.
	/// </summary>
	public bool SetCurrentLanguage( string languageKey )
	{
		NBProfiler.BeginTask( "[NB_LOCALIZATION][SET_CURRENT_LANGUAGE]" );
        if (m_textAssetInfo.ContainsKey(languageKey))
		{
			string path = m_textAssetInfo[languageKey];
            // The stored path begins with "Resources/", and that prefix is swapped for the DLC
            // cache base path. The method returns true for any known language, even when
            // LoadFromDLC finds no file and keeps the old table.
            path = path.Replace("Resources/", DLC.CacheAssetsBasePath);

			//This is a dangerous operation until the fonts are completely loaded on the bundles.
			string fontPath = m_fontInfo[languageKey];
            LoadFromDLC(path, null);
            LoadFontAtlas(fontPath);

			NBProfiler.EndTask( "[NB_LOCALIZATION][SET_CURRENT_LANGUAGE]" );
			return true;
		}
		else
		{
			if( Debug.isDebugBuild )
			{
				Dbg.LogError( languageKey + " is a Invaild Language name!", Dbg.NBLogType.COMMON_ERROR );
			}
		}

		NBProfiler.EndTask( "[NB_LOCALIZATION][SET_CURRENT_LANGUAGE]" );
		return false;
	}

	/// <summary>
	/// Load a localization file (a binary dictionary).
	/// </summary>
	void Load (string path)
	{
		TextAsset asset = (TextAsset)Resources.Load(path, typeof(TextAsset));
        ByteReader reader = new ByteReader(asset);                
        m_dictionary = reader.ReadDictionary('^');

        // Listeners get "OnLocalize" only after m_dictionary has been replaced, so they read the
        // new table.
        NGUITools.Broadcast("OnLocalize", this);
    }

    private void LoadFromDLC(string p_path, GameObject p_requestor = null)
    {
        char[] charSplit = new char[] {'\r', '\n'};
        string file = SingletonComponent<DLC>.Instance.GetFile(p_requestor, p_path);
        // A null file returns before the table is replaced and before any broadcast.
        if (file == null)
        {
            Dbg.LogWarn("Localization file is empty, sticking with the partial", Dbg.NBLogType.COMMON_WARNING);
            return;
        }

        List<string> lines = new List<string>(
                file.Split(charSplit, System.StringSplitOptions.RemoveEmptyEntries));

        // Clear the dictionary and allocate memory for all the new values
        m_dictionary = new Dictionary<string, string>();
        char[] lineSplit = new char[] {'^'};

        foreach (string line in lines)
        {
            string[] key_value = line.Split(lineSplit, System.StringSplitOptions.RemoveEmptyEntries);
            // Example: "title^Hello" gives key "title" and value "Hello". A line whose value
            // contains '^' splits into more than two parts and is dropped. A repeated key keeps
            // the later value.
            if (key_value.Length == 2)
            {
                string key = key_value[0].Trim();
                string val = key_value[1].Trim();
                m_dictionary[key] = val;
            }
        }

        // Notify all listeners that the localization dictionary has changed
        NGUITools.Broadcast("OnLocalize", this);
    }

	/// <summary>
	/// Localize the specified value.
	/// </summary>
	public string Get( string p_key )
	{
		// Falls back to the key itself when no table exists or the key is absent, so untranslated
		// keys show up as their own text.
		if( m_dictionary == null || p_key == null )
		{
			return p_key;
		}

		string newValue;
		if( m_dictionary.TryGetValue(p_key, out newValue) )
		{
			return newValue;
		}
		return p_key;
	}

	/// <summary>
	/// A label with an NBUILocalize component gets the key assigned to that component. Otherwise
	/// the raw key is written as the label text, with no lookup.
	/// </summary>
	public void SetLabelKey( UILabel p_label, string p_key )
	{
		NBUILocalize localizeComponent = p_label.GetComponent<NBUILocalize>();
		if( localizeComponent != null )
		{
			localizeComponent.Key = p_key;
		}
		else
		{
			p_label.text = p_key;
		}
	}

	/// <summary>
	/// Matching is an ordinal, case-sensitive substring test, so an empty p_partialKey returns
	/// every key.
	/// </summary>
	public List<string> GetKeysContaining( string p_partialKey )
	{
		List<string> keysList = new List<string>();
		foreach( string key in m_dictionary.Keys )
		{
			if( key.Contains( p_partialKey ) )
			{
				keysList.Add( key );
			}
		}
		return keysList;
	}
}
