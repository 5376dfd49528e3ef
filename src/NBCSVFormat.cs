/*
 * Holds one parsed CSV table in memory: a list of row names, a map from column name to column
 * index, and a grid of cell strings indexed [row][column]. ReadFile fills it by passing text from
 * the DLC singleton to CSVParser.Parse. Lookups take indices, names or a row index with a column
 * name; the mixed overloads turn the column name into an index, so an unknown name fails the index
 * range check. Text getters return "-1" on a bad lookup, and the vector getters split a cell on
 * the in-cell delimiter and convert each part. Unload drops every collection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NBCSVFormat
{
    private string m_commentChar = "#"; // so that we can ignore some part of CSV

    private string m_fieldDelim = "^"; // to distinguish parameter column from the others
    private string m_stringDelim = "\""; // when we want to carry strings

    /// <summary>
    /// String.Split gets this as a char array, so every character of it acts as a separator on its
    /// own, not the whole string as one sequence.
    /// </summary>
    private string m_inCellDelim = ParameterManager.m_delimInCell; // in case of one column should carry multiple values
    /// <summary>
    /// Gives each column name its position inside every inner list of m_parameters; ColumnsCount is
    /// its size, so it also bounds every column index check.
    /// </summary>
    private Dictionary<string, int> m_columnNameMap;
    /// <summary>
    /// Row names in table order: entry i names row i of m_parameters. ReadFile replaces this list
    /// with the one CSVParser.Parse returns.
    /// </summary>
    private List<string> m_rowName;
    /// <summary>
    /// Name-to-index lookup used by GetData(string, string); ContainsRow scans m_rowName instead,
    /// so both must stay in step.
    /// </summary>
    private Dictionary<string, int> m_rowNameMap;

    //[m_rowName][m_columnNameMap]
    private List<List<string>> m_parameters;

    /// <summary>
    /// Starts with empty collections, so before ReadFile every count is zero and every index lookup
    /// fails its range check rather than throwing.
    /// </summary>
    public NBCSVFormat ()
    {
        m_rowName = new List<string>();
        m_rowNameMap = new Dictionary<string, int>();
        m_columnNameMap = new Dictionary<string, int>();
        m_parameters = new List<List<string>>();
    }

    public int RowsCount
    {
        get { return m_rowName.Count; }
    }

    /// <summary>
    /// Returns the live list, not a copy, so a caller that edits it changes the row count every
    /// range check uses.
    /// </summary>
    public List<string> RowsNames
    {
        get { return m_rowName; }
    }

    public int ColumnsCount
    {
        get { return m_columnNameMap.Count; }
    }

    public Dictionary<string, int> ColumnsNames
    {
        get { return m_columnNameMap; }
    }

    /// <summary>
    /// Replaces the cell grid only; the row names and the column map stay as they are, so the new
    /// grid has to match their sizes and order for index lookups to stay in range.
    /// </summary>
    public List<List<string>> SetParameters
    {
        set { this.m_parameters = value; }
    }

    /// <summary>
    /// Case-insensitive substring match over row names, in table order: "sword" matches "IronSword"
    /// and "SWORD_2". An empty pattern matches every row, and a null pattern throws on ToLower.
    /// </summary>
    public List<string> RowNameWithPattern( string _pattern)
    {
        string pattern = _pattern.ToLower();
        List<string> list = new List<string>();
        if ( m_rowName == null )
        {
            return list;
        }

        foreach ( string a in m_rowName )
        {
            if ( a.ToLower().Contains( pattern ) )
            {
                list.Add( a );
            }
        }
        return list;
    }

    public bool ContainsRow( string p_rowName )
    {
        return m_rowName.Contains( p_rowName );
    }

    public bool ContainsColumn( string p_columnName )
    {
        return m_columnNameMap.ContainsKey( p_columnName );
    }

    /// <summary>
    /// Retrieving the entire column.
    /// </summary>
    public void GetColumn( string p_columnName, ref List<string> p_columns )
    {
        // Adds one value per row to the caller's list without clearing it, so reusing a list
        // stacks columns. An unknown column or a null list logs an error and leaves the list as it
        // is.
        int column = -1;
        if ( m_columnNameMap.ContainsKey( p_columnName ) )
        {
            column = m_columnNameMap[p_columnName];
        }
        if ( (column == -1) || (p_columns == null) )
        {
            Dbg.LogError( "This parameter does not exist with column name : " + p_columnName + " Or given input is null.", Dbg.NBLogType.COMMON_ERROR );
            return;
        }

        // Loops by the row-name count, so each inner list of m_parameters has to reach this column
        // index or the loop throws.
        for ( int i = 0; i < m_rowName.Count; i++ )
        {
            p_columns.Add( this.m_parameters[i][column] );
        }
    }

    /// <summary>
    /// Get a row name from given row index
    /// </summary>
    /// <param name="p_rowIndex">a row index</param>
    /// <returns>a row name</returns>
    public string RowName( int p_rowIndex )
    {
        // A bad index logs an error and returns an empty string instead of throwing.
        if ( p_rowIndex < 0 || p_rowIndex >= m_rowName.Count )
        {
            Dbg.LogError( "Wrong Row Index " + p_rowIndex, Dbg.NBLogType.COMMON_ERROR );
            return string.Empty;
        }
        return m_rowName[p_rowIndex];
    }

    /// <summary>
    /// Get column name from given column index
    /// </summary>
    /// <param name="p_columnIndex">a column index</param>
    /// <returns>a column name</returns>
    public string ColumnName( int p_columnIndex )
    {
        // There is no reverse map, so this first checks that some column holds the index and then
        // scans the whole dictionary for the key that has it.
        if ( p_columnIndex > m_columnNameMap.Count || !m_columnNameMap.ContainsValue( p_columnIndex ) )
        {
            Dbg.LogError( "Wrong Row Index " + p_columnIndex, Dbg.NBLogType.COMMON_ERROR );
            return string.Empty;
        }
        foreach ( KeyValuePair<string, int> pair in m_columnNameMap )
        {
            if ( pair.Value == p_columnIndex )
            {
                return pair.Key;
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Returns -1 for an unknown name; the mixed overloads pass that on, and the negative-index
    /// check in the index overloads logs the error.
    /// </summary>
    public int GetColumnIndex( string p_columnName )
    {
        if ( m_columnNameMap.ContainsKey( p_columnName ) )
        {
            return m_columnNameMap[p_columnName];
        }
        else
        {
            return -1;
        }
    }

    /// <summary>
    /// Retreiving the data asking with indexes
    /// </summary>
    public string GetData( int p_rowIndex, int p_columnIndex )
    {
        // Both indices are checked against the name collections, not against m_parameters. A bad
        // index returns the text "-1", the same text a cell holding -1 would return.
        if ( p_rowIndex < 0 || p_columnIndex < 0 || p_rowIndex >= m_rowName.Count || p_columnIndex >= m_columnNameMap.Count )
        {
            Dbg.LogError( "Wrong indexes to acces this data.(" + p_rowIndex + "," + p_columnIndex + ")", Dbg.NBLogType.COMMON_ERROR );
            return "-1";
        }

        return this.m_parameters[p_rowIndex][p_columnIndex];
    }

    /// <summary>
    /// Retrieving the data asking with names
    /// </summary>
    public string GetData( string p_rowName, string p_columnName )
    {
        int row = -1;
        int column = -1;

        if ( m_columnNameMap.ContainsKey( p_columnName ) )
        {
            column = m_columnNameMap[p_columnName];
        }
        if ( m_rowNameMap.ContainsKey( p_rowName ) )
        {
            row = m_rowNameMap[p_rowName];
        }
        // A missing row or column logs a warning, not an error. The message shows both resolved
        // indices, with -1 on the side that was not found.
        if ( row == -1 || column == -1 )
        {
            Dbg.LogWarn( "This parameter does not exist with row : " + p_rowName + " (" + row + ")  and column : (" + column + ") " + p_columnName, Dbg.NBLogType.COMMON_WARNING );
            return "-1";
        }
        return this.m_parameters[row][column];
    }

    /// <summary>
    /// Retrieving the data asking with a row index and a column name
    /// </summary>
    public string GetData( int p_rowIndex, string p_columnName )
    {
        // Example: an unknown column gives -1, so GetData(int, int) logs its range error and
        // returns "-1".
        int index = GetColumnIndex( p_columnName );

        return this.GetData( p_rowIndex, index );
    }

    /// <summary>
    /// Counts the parts of the cell after splitting on the in-cell delimiter. A cell without the
    /// delimiter counts as 1, and so does a missing cell, because its "-1" text splits into one
    /// part.
    /// </summary>
    public int GetDataNumber( string p_rowName, string p_columnName )
    {
        return this.GetDataAsStringArray( p_rowName, p_columnName ).Length;
    }

    /// <summary>
    /// Retrieving the generic data.
    /// </summary>
    public T GetDataGeneric<T>( int p_rowIndex, int p_columnIndex )
    {
        if ( p_rowIndex < 0 || p_columnIndex < 0 || p_rowIndex >= m_rowName.Count || p_columnIndex >= m_columnNameMap.Count )
        {
            Dbg.LogError( "Wrong indexes to acces this data.(" + p_rowIndex + "," + p_columnIndex + ")", Dbg.NBLogType.COMMON_ERROR );
            return default(T);
        }

        // output starts as default(T), and only the out value of NBGeneric.TryParse is used, so
        // the caller gets whatever that call leaves in it.
        string value = this.m_parameters[p_rowIndex][p_columnIndex];
        T output = default(T);
        NBGeneric.TryParse( value, out output );

        return output;
    }

    /// <summary>
    /// Retrieving the generic data asking with names.
    /// </summary>
    public T GetDataGeneric<T>( string p_rowName, string p_columnName )
    {
        // A missing row or column does not stop here: its "-1" text is passed to the parser like
        // any other cell.
        string value = this.GetData( p_rowName, p_columnName );
        T output = default(T);
        NBGeneric.TryParse( value, out output );

        return output;
    }

    /// <summary>
    /// Retrieving the generic data with a row index and a column name
    /// </summary>
    public T GetDataGeneric<T>( int p_rowIndex, string p_columnName )
    {
        // An unknown column becomes -1, so the index overload logs its range error and returns
        // default(T).
        int index = this.GetColumnIndex( p_columnName );
        return this.GetDataGeneric<T>( p_rowIndex, index );
    }

    /// <summary>
    /// Retrieving a parameter value as a String Array
    /// </summary>
    public string[] GetDataAsStringArray( int p_row, int p_column )
    {
        // Unlike the name overload, a bad index returns null here rather than an array.
        if ( p_row < 0 || p_column < 0 || p_row >= m_rowName.Count || p_column >= m_columnNameMap.Count )
        {
            Dbg.LogError( "Wrong indexes to acces this data.(" + p_row + "," + p_column + ")", Dbg.NBLogType.COMMON_ERROR );
            return null;
        }

        // The range was already checked above, so this call never takes the "-1" error path of
        // GetData.
        string value = GetData( p_row, p_column );

        string[] stringValues = value.Split( this.m_inCellDelim.ToCharArray() );

        return stringValues;
    }

    /// <summary>
    /// Retrieving a parameter value as a String Array
    /// </summary>
    public string[] GetDataAsStringArray( string p_rowName, string p_columnName )
    {
        // A missing cell gives the one-element array {"-1"} rather than null.
        string value = GetData( p_rowName, p_columnName );

        string[] stringValues = value.Split( this.m_inCellDelim.ToCharArray() );

        return stringValues;
    }

    /// <summary>
    /// Retrieving the string array data with a row index and a column name.
    /// </summary>
    public string[] GetDataAsStringArray( int p_rowIndex, string p_columnName )
    {
        // An unknown column becomes -1, so the index overload logs an error and returns null.
        int index = GetColumnIndex( p_columnName );

        return this.GetDataAsStringArray( p_rowIndex, index );
    }

    /// <summary>
    /// Retrieving a parameter value as a Vector3
    /// </summary>
    public Vector3 GetDataAsVector3( int p_rowIndex, int p_columnIndex )
    {
        if ( p_rowIndex < 0 || p_columnIndex < 0 || p_rowIndex >= m_rowName.Count || p_columnIndex >= m_columnNameMap.Count )
        {
            Dbg.LogError( "Wrong indexes to acces this data.(" + p_rowIndex + "," + p_columnIndex + ")", Dbg.NBLogType.COMMON_ERROR );
            return Vector3.zero;
        }

        // Reads the grid directly after its own range check. Exactly three parts are needed, so a
        // trailing delimiter, which adds an empty fourth part, fails the count check.
        string value = this.m_parameters[p_rowIndex][p_columnIndex];

        string[] stringValues = value.Split( this.m_inCellDelim.ToCharArray() );

        if ( stringValues.Length != 3 )
        {
            Dbg.LogError( "Error when parsing Vector3 DataType.", Dbg.NBLogType.COMMON_ERROR );
            return Vector3.zero;
        }

        // Convert.ToSingle parses with the current culture. A part that is not a number, including
        // an empty one, throws FormatException, which is caught below and turned into Vector3.zero
        // after two warnings.
        try
        {
            float x = Convert.ToSingle( stringValues[0] );
            float y = Convert.ToSingle( stringValues[1] );
            float z = Convert.ToSingle( stringValues[2] );
            return new Vector3( x, y, z );
        }
        catch ( Exception e )
        {
            Dbg.LogWarn( "Unable to parse parameter value at row: " + p_rowIndex + ", column: " + p_columnIndex + ", value: " + value, Dbg.NBLogType.COMMON_WARNING );
            Dbg.LogWarn( e.ToString(), Dbg.NBLogType.COMMON_WARNING );
            return Vector3.zero;
        }
    }

    /// <summary>
    /// Retrieving a parameter value as a Vector4
    /// </summary>
    public Vector4 GetDataAsVector4( int p_rowIndex, int p_columnIndex )
    {
        if ( p_rowIndex < 0 || p_columnIndex < 0 || p_rowIndex >= m_rowName.Count || p_columnIndex >= m_columnNameMap.Count )
        {
            Dbg.LogError( "Wrong indexes to acces this data.(" + p_rowIndex + "," + p_columnIndex + ")", Dbg.NBLogType.COMMON_ERROR );
            return Vector4.zero;
        }

        string value = this.m_parameters[p_rowIndex][p_columnIndex];

        string[] stringValues = value.Split( this.m_inCellDelim.ToCharArray() );

        // Needs exactly four parts; a wrong count or a bad number returns Vector4.zero.
        if ( stringValues.Length != 4 )
        {
            Dbg.LogError( "Error when parsing Vector4 DataType.", Dbg.NBLogType.COMMON_ERROR );
            return Vector4.zero;
        }

        try
        {
            float x = Convert.ToSingle( stringValues[0] );
            float y = Convert.ToSingle( stringValues[1] );
            float z = Convert.ToSingle( stringValues[2] );
            float w = Convert.ToSingle( stringValues[3] );
            return new Vector4( x, y, z, w );
        }
        catch ( Exception e )
        {
            Dbg.LogWarn( "Unable to parse parameter value at row: " + p_rowIndex + ", column: " + p_columnIndex + ", value: " + value, Dbg.NBLogType.COMMON_WARNING );
            Dbg.LogWarn( e.ToString(), Dbg.NBLogType.COMMON_WARNING );
            return Vector4.zero;
        }
    }

    /// <summary>
    /// Retrieving a parameter value as a Quaternion
    /// </summary>
    public Quaternion GetDataAsQuaternion( int p_rowIndex, int p_columnIndex )
    {
        // Same four-part parsing as GetDataAsVector4, but every failure returns
        // Quaternion.identity. The four values go into x, y, z and w as given, with no
        // normalisation.
        if ( p_rowIndex < 0 || p_columnIndex < 0 || p_rowIndex >= m_rowName.Count || p_columnIndex >= m_columnNameMap.Count )
        {
            Dbg.LogError( "Wrong indexes to acces this data.(" + p_rowIndex + "," + p_columnIndex + ")", Dbg.NBLogType.COMMON_ERROR );
            return Quaternion.identity;
        }

        string value = this.m_parameters[p_rowIndex][p_columnIndex];

        string[] stringValues = value.Split( this.m_inCellDelim.ToCharArray() );

        if ( stringValues.Length != 4 )
        {
            Dbg.LogError( "Error when parsing Vector4 DataType.", Dbg.NBLogType.COMMON_ERROR );
            return Quaternion.identity;
        }

        try
        {
            float x = Convert.ToSingle( stringValues[0] );
            float y = Convert.ToSingle( stringValues[1] );
            float z = Convert.ToSingle( stringValues[2] );
            float w = Convert.ToSingle( stringValues[3] );
            return new Quaternion( x, y, z, w );
        }
        catch ( Exception e )
        {
            Dbg.LogWarn( "Unable to parse parameter value at row: " + p_rowIndex + ", column: " + p_columnIndex + ", value: " + value, Dbg.NBLogType.COMMON_WARNING );
            Dbg.LogWarn( e.ToString(), Dbg.NBLogType.COMMON_WARNING );
            return Quaternion.identity;
        }
    }

    /// <summary>
    /// Reset data
    /// </summary>
    public void Unload()
    {
        // Each collection is cleared and then set to null. After this, members that use them throw
        // NullReferenceException; RowNameWithPattern is the only one that checks for a null row
        // list.
        this.m_parameters.Clear();
        this.m_parameters = null;
        this.m_columnNameMap.Clear();
        this.m_columnNameMap = null;
        this.m_rowName.Clear();
        this.m_rowName = null;
        this.m_rowNameMap.Clear();
        this.m_rowNameMap = null;
    }

    /// <summary>
    /// Saving is not supported outside the editor; always reports failure.
    /// </summary>
    /// <param name="p_fileName">the path and csv filename that we want to save</param>
    public bool SaveFile( string p_fileName )
    {
        Dbg.LogError( "We are not in Editor mode, we cannot save Parameters for now.", Dbg.NBLogType.COMMON_ERROR );
        return false;
    }

    /// <summary>
    /// Read csv in a real file.
    /// </summary>
    /// <param name="p_fileName">csv filename that we want to read</param>
    public bool ReadFile( string p_fileName, GameObject p_requestor = null )
    {
        string ss = string.Empty;

        // The text comes from the DLC singleton, with the optional requesting object passed along.
        // A null result means nothing was read, and the current table is left as it was.
        ss = SingletonComponent<DLC>.Instance.GetFile( p_requestor, p_fileName );

        if ( ss == null )
        {
            Dbg.LogWarn( "There are no contents in last read file.", Dbg.NBLogType.COMMON_WARNING );
            return false;
        }

        // Parse returns the row names and receives the grid and both maps by ref, so it can fill
        // or replace them. A result with at least one row counts as success.
        this.m_rowName = CSVParser.Parse( ss, ref m_parameters, ref m_rowNameMap, ref m_columnNameMap );

        return this.m_rowName.Count > 0;
    }

    /// <summary>
    /// To check with Debug.Log that data has been correctly parsed;
    /// </summary>
    public void PrintData()
    {
        string log = "\t";
        // If building the text fails, for example on a short inner list, the error is logged and
        // the text built so far is still printed below.
        try
        {
            foreach ( string key in this.m_columnNameMap.Keys )
            {
                log += key + " ";
            }
            log += "\n";

            for ( int i = 0; i < m_rowName.Count; i++ )
            {
                log += m_rowName[i] + " ";
                for ( int j = 0; j < m_columnNameMap.Count; j++ )
                {
                    log += m_parameters[i][j] + " ";
                }
                log += "\n";
            }
        }
        catch ( Exception e )
        {
            Dbg.LogError( "Could not print data : " + e.Message, Dbg.NBLogType.COMMON_ERROR );
        }
        Dbg.Log( log, Dbg.NBLogType.COMMON_LOG );
    }
}
