/*
 * Loads binary parameter tables into memory and serves cell lookups from them. InitManager creates
 * the two dictionaries and then reads a list file whose rows map a key (the row name) to a file
 * name (column 0). Each listed file is read from the parameters folder with a .bin suffix and
 * stored under its key. Getters find a table by key and split comma-separated cells, and the save
 * methods write tables into a Saved subfolder. Setting m_reload or m_reloadAll makes Update reread
 * one table or all of them on the next frame, and the class also runs in edit mode.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class will parse all the parameters files.
/// </summary>
[ExecuteInEditMode]
public class ParameterManager : SingletonComponent<ParameterManager>
{
    /// <summary>
    /// Update polls these flags, and each one triggers a single reload and is then cleared;
    /// InitManager also clears both.
    /// </summary>
    public bool m_reloadAll = false;
    public bool m_reload = false;

    /// <summary>
    /// Null until InitManager runs, and IsDataInitialized and every getter test it for that state.
    /// Its keys are the row names from the list file.
    /// </summary>
    private Dictionary<string, NBBinaryFormat> m_csvParametersData = null;
    /// <summary>
    /// Maps each key to the file name without ".bin"; LoadCSV and both save methods take file names
    /// from here.
    /// </summary>
    private Dictionary<string, string> m_parameterMap = null;

    /// <summary>
    /// Prefixed to every load and save path. Changing it after InitManager affects later LoadCSV
    /// and save calls, but not m_ParametersMapFile, which was built at init.
    /// </summary>
    private string m_ParametersLocation = @"Parameters/binary/client/";
    private string m_saveFolder = @"Saved/";
    private string m_parameterConfig = @"_clientFilesList.bin";
    /// <summary>
    /// Stays empty until InitManager builds it, and ReloadAllCSV treats empty as not initialized.
    /// </summary>
    private string m_ParametersMapFile = string.Empty;
    /// <summary>
    /// Key that Update reloads when m_reload is set; LoadCSV's error message prints this, whatever
    /// key was requested.
    /// </summary>
    public string m_selectedFileType = string.Empty;

    /// <summary>
    /// Static, so the separator for multi-value cells is shared by every lookup.
    /// </summary>
    public static string m_delimInCell = ",";
    public string ParameterLocation { 
        get { return m_ParametersLocation; }
        set { m_ParametersLocation = value; }
    }
    public string ConfigFile { get { return m_parameterConfig; } }

    public Dictionary<string, string> ParameterMap { get { return m_parameterMap; } }

    public bool IsDataInitialized { get { return m_csvParametersData != null; } }

    /// <summary>
    /// This method must be called before doing some parsings.
    /// </summary>
    public void InitManager()
    {
        NBProfiler.BeginTask("[PARAMETER_MANAGER][INIT_MANAGER]");
        m_reload = false;
        m_reloadAll = false;
        m_parameterMap = new Dictionary<string, string>();
        m_csvParametersData = new Dictionary<string, NBBinaryFormat>();
        // The dictionaries and this path must exist before ReloadAllCSV runs, since it checks them
        // and bails out otherwise.
        m_ParametersMapFile = m_ParametersLocation + m_parameterConfig;
        ReloadAllCSV();
        NBProfiler.EndTask("[PARAMETER_MANAGER][INIT_MANAGER]");
    }

    #region exposed
    private void ReloadAllCSV()
    {
        NBBinaryFormat file = new NBBinaryFormat();
        
        if (m_ParametersMapFile == string.Empty || file == null || m_csvParametersData == null)
        {
            Dbg.LogError("Parameter Manager was not initialized correctly: start initialization ... Initialize should be called first.", Dbg.NBLogType.COMMON_ERROR);
            return;
        }

        bool isMapLoadingSucceed = file.ReadFile(m_ParametersMapFile);
        if (isMapLoadingSucceed)
        {
            // Example: a row named "Monsters" with value "monster_params" loads
            // Parameters/binary/client/monster_params.bin under the key "Monsters".
            for (int i = 0; i < file.RowsCount; ++i)
            {
                string value = file.GetData(i, 0);
                string key = file.RowName(i);
                // Must come before LoadCSV, which reads the file name for the key from
                // m_parameterMap.
                UpdateDictionary(key, value, ref m_parameterMap);
                LoadCSV(key);
            }
        }
        else
        {
            Dbg.LogError("Could not load the config file for parameters.", Dbg.NBLogType.COMMON_ERROR);
        }
    }

    private void LoadCSV(string p_parameterType)
    {
        // Only keys listed in the map file can be loaded, so GetParametersFor cannot load anything
        // that is not listed.
        if (!m_parameterMap.ContainsKey(p_parameterType))
        {
            Dbg.LogError("Could not find " + m_selectedFileType + " in parameterMap.", Dbg.NBLogType.COMMON_ERROR);
            return;
        }

        string csvLocation = m_ParametersLocation + m_parameterMap[p_parameterType] + ".bin";

        // Read file
        NBBinaryFormat newCSV = new NBBinaryFormat();
        bool IsReadLoaded = newCSV.ReadFile(csvLocation);
        // On a failed read nothing changes, so any table loaded earlier for this key stays in
        // place.
        if (IsReadLoaded)
        {
            UpdateDictionary(p_parameterType, newCSV, ref m_csvParametersData);
        }
    }

    /// <summary>
    /// Adds or overwrites, so a reload replaces the old table, and duplicate rows in the list file
    /// leave the last value.
    /// </summary>
    private void UpdateDictionary<T>(string p_key, T p_value, ref Dictionary<string, T> p_dictionary)
    {
        if (!p_dictionary.ContainsKey(p_key))
            p_dictionary.Add(p_key, p_value);
        else
            p_dictionary[p_key] = p_value;
    }

    /// <summary>
    /// Writes to location + "Saved/" + mapped file name, with no ".bin" appended. Returns
    /// SaveFile's result, or false when the key is not loaded.
    /// </summary>
    public bool SaveParameter(string p_key)
    {
        if (m_csvParametersData.ContainsKey(p_key))
        {
            Dbg.Log("Saving parameters : " + p_key, Dbg.NBLogType.COMMON_LOG);
            return m_csvParametersData[p_key].SaveFile(m_ParametersLocation + m_saveFolder + m_parameterMap[p_key]);
        }
        return false;
    }

    /// <summary>
    /// Writes every loaded table the same way, ignores each SaveFile result, and returns true.
    /// </summary>
    public bool SaveParameters()
    {
        foreach (string i_key in m_csvParametersData.Keys)
        {
            m_csvParametersData[i_key].SaveFile(m_ParametersLocation + m_saveFolder + m_parameterMap[i_key]);
        }
        return true;
    }

    /// <summary>
    /// Returns item 0, which is the whole cell when the cell has no comma.
    /// </summary>
    public string GetParameter(string p_key, string p_row, string p_column)
    {
        return GetParameter(p_key, p_row, p_column, 0);
    }






    /// <summary>
    /// Looks up the cell by row and column names. Example: cell "a, b, c" with index 1 gives "b",
    /// and with index 3 gives an empty string. Returns empty when the data is uninitialized or the
    /// key is missing.
    /// </summary>
    public string GetParameter(string p_key, string p_row, string p_column, int p_dataIndex)
    {
        if( m_csvParametersData == null )
        {
            Dbg.LogWarn("Data was not initialized", Dbg.NBLogType.COMMON_WARNING );
            return string.Empty;
        }

        if (!m_csvParametersData.ContainsKey(p_key))
        {
            Dbg.LogWarn("Could not find " + p_key + " in the data.", Dbg.NBLogType.COMMON_WARNING );
            return string.Empty;
        }
        NBBinaryFormat file = m_csvParametersData[p_key];
        string unformattedData = file.GetData(p_row, p_column);
        if (unformattedData.Contains(m_delimInCell))
        {
            string[] splittedData = unformattedData.Split(m_delimInCell.ToCharArray());
            if (splittedData.Length <= p_dataIndex)
                return string.Empty;
            return splittedData[p_dataIndex].Trim(' ');
        }
        
        // A cell with no comma is returned untrimmed for any p_dataIndex.
        return unformattedData;
    }

    /// <summary>
    /// Counts comma-separated items: "1,2,3" gives 3, an empty cell gives 0, and it returns -1 when
    /// uninitialized or the key is missing.
    /// </summary>
    public int GetNumberItemInCell(string p_key, string p_row, string p_column)
    {
        if (m_csvParametersData == null)
        {
            Dbg.LogWarn("Data was not initialized", Dbg.NBLogType.COMMON_WARNING);
            return -1;
        }

        if (!m_csvParametersData.ContainsKey(p_key))
        {
            Dbg.LogWarn("Could not find " + p_key + " in the data.", Dbg.NBLogType.COMMON_WARNING);
            return -1;
        }

        NBBinaryFormat file = m_csvParametersData[p_key];
        string data = file.GetData(p_row, p_column);

        int itemNum = 0;
        if (data != string.Empty)
        {
            string[] splittedData = data.Split(m_delimInCell.ToCharArray());
            itemNum = splittedData.Length;
        }
        return itemNum;
    }

    /// <summary>
    /// Converts the indexes to row and column names first, then counts exactly like the name-based
    /// overload.
    /// </summary>
    public int GetNumberItemInCell(string p_key, int p_row, int p_column)
    {        
        if ( m_csvParametersData == null )
        {
            Dbg.LogWarn("Data was not initialized", Dbg.NBLogType.COMMON_WARNING );
            return -1;
        }

        if( !m_csvParametersData.ContainsKey( p_key ) )
        {
            Dbg.LogWarn("Could not find " + p_key + " in the data.", Dbg.NBLogType.COMMON_WARNING );
            return -1;
        }

        NBBinaryFormat file = m_csvParametersData[ p_key ];
        string rowNames = file.RowName( p_row );
        string colNames = file.ColumnName( p_column );
        string data = file.GetData( rowNames, colNames );

        int itemNum = 0;
        if( data != string.Empty )
        {
            string[] splittedData = data.Split( m_delimInCell.ToCharArray() );
            itemNum = splittedData.Length;
        }
        return itemNum;
    }

    /// <summary>
    /// A missing key gets one load attempt through LoadCSV, then a recursive retry. Trace: on the
    /// first miss the flag is false, so it loads, sets the flag and recurses; a second miss sees
    /// the flag, clears it, logs and returns null. A hit clears the flag.
    /// </summary>
    public NBBinaryFormat GetParametersFor(string p_key)
    {
        if (m_csvParametersData == null)
        {
            Dbg.LogWarn("Data was not initialized", Dbg.NBLogType.COMMON_WARNING);
            return null;
        }

        if (!m_csvParametersData.ContainsKey(p_key))
        {
            Dbg.LogWarn("Could not find " + p_key + " in the data. Try to load it!", Dbg.NBLogType.COMMON_WARNING);
            if (m_triedGetParameter)
            {
                m_triedGetParameter = false;
                Dbg.LogError("Abort : The parameter file you try to load cannot be found.", Dbg.NBLogType.COMMON_ERROR);
                return null;
            }
            LoadCSV(p_key);
            m_triedGetParameter = true;
            return GetParametersFor(p_key);
        }
        m_triedGetParameter = false;
        return m_csvParametersData[p_key];
    }
    /// <summary>
    /// Static, so it is shared across instances; it limits the retry in GetParametersFor to one
    /// level of recursion.
    /// </summary>
    static private bool m_triedGetParameter = false;

    public List<string> GetRowsNamesFor(string p_key)
    {
        if (m_csvParametersData == null)
        {
            Dbg.LogWarn("Data was not initialized", Dbg.NBLogType.COMMON_WARNING);
            return null;
        }

        if (!m_csvParametersData.ContainsKey(p_key))
        {
            Dbg.LogWarn("Could not find " + p_key + " in the data.", Dbg.NBLogType.COMMON_WARNING);
            return null;
        }
        // Returns the table's own RowsNames value, as is.
        return m_csvParametersData[p_key].RowsNames;
    }

    public void UnloadParametersFor(string p_key)
    {
        if (m_csvParametersData == null)
        {
            Dbg.LogWarn("Data was not initialized", Dbg.NBLogType.COMMON_WARNING);
            return;
        }

        if( !m_csvParametersData.ContainsKey(p_key) )
        {
            Dbg.LogWarn("Could not find " + p_key + " in the data. It never loaded.", Dbg.NBLogType.COMMON_WARNING);
            return;
        }
        // Unload runs before Remove; a later GetParametersFor call can load the table again.
        m_csvParametersData[p_key].Unload();
        m_csvParametersData.Remove(p_key);

    }
    #endregion

    private void Update()
    {
        // The single reload runs before the full one, so if both flags are set in the same frame,
        // that file is read twice.
        if (m_reload)
        {
            Dbg.Log("Reload " + m_selectedFileType, Dbg.NBLogType.COMMON_LOG);
            LoadCSV(m_selectedFileType);
            m_reload = false;
        }
        if (m_reloadAll)
        {
            Dbg.Log("Reload all Parameters files", Dbg.NBLogType.COMMON_LOG);
            ReloadAllCSV();
            m_reloadAll = false;
        }
    }
}
