using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;

//==========================================================================
// Summary: Reads checksummed binary table data files.
//
// [Usage example]
//     NBBinaryFormat bin = new NBBinaryFormat();
//     string fileName = "body_10.bin";
//     bool bSuccess = bin.ReadFile(fileName);
//     if (bSuccess == false)
//     {
//        Debug.LogError ("file parse error!");
//     }
//     string data;
//     //
//     // read row 3, col 0
//     // to read from col index by name, use GetColumnIndex
//
//     data = bin.GetData (3, 0);        
//     print(data);
//==========================================================================
public class NBBinaryFormat
{
	#region -----------------------define variable------------------------
	/// 
	/// Enum for binary file type's data type
	/// 
	public enum DataType : int
	{
		INT	  = 0,
		UINT  = 1,
		SHORT = 2,
		USHORT= 3,
		CHAR  = 4,
		BYTE  = 5,
		STRING= 6,
		FLOAT = 7
	}

	/// 
	/// Class that holds binary file's column info
	/// 
	public class NBBinColumnInfo
	{
		private string m_szName;		// store column name
		private DataType m_eType;	// store column data type

		public string szName
		{
			set{ m_szName = value;	}
			get{ return m_szName;	}
		}

		public DataType eDataType
		{
			set{ m_eType = value;	}
			get{ return m_eType;	}
		}
	}
	
	//data type string for messages only
	string[] DataTypeString = {"INT", "UINT", "SHORT", "USHORT", "CHAR", "BYTE", "STRING", "FLOAT"};

	Dictionary<string,int> 					m_dictColumnNameMap;
	List<string>							m_listRowName;
	Dictionary<string,int> 					m_dictRowNameMap;
	List< List<ArrayList> >					m_listTableData;
	List<NBBinColumnInfo>					m_listColumnInfo;

	#endregion
	#region -----------------------define constructor------------------------
	public NBBinaryFormat()
	{
		m_listRowName = new List<string>();
		m_dictRowNameMap = new Dictionary<string, int>();
		m_dictColumnNameMap = new Dictionary<string, int>();
		m_listTableData = new List< List<ArrayList> >();
		m_listColumnInfo = new List<NBBinColumnInfo>();
	}
	#endregion
	#region -----------------------define functions------------------------
	/// 
	/// Number of Row count in the table
	/// 
	public int RowsCount
	{
		get{	return m_listRowName.Count;	}		
	}
	public List<string> RowsNames
	{
		// This returns the internal list, not a copy. Changing it changes what RowsCount and
		// RowName report.
		get{	return m_listRowName;	}
	}

	/// 
	/// Number of Column count in the table
	/// 
	public int ColumnsCount
	{
		get{	return m_listColumnInfo.Count;	}
	}

	public Dictionary<string,int> ColumnsNames
	{
		get{	return m_dictColumnNameMap;	}
	}


	public List<string> RowNameWithPattern(string _pattern)
	{
		// The search ignores case on both sides and is a substring match. An empty pattern matches
		// every row.
		string lowerStr = _pattern.ToLower();
		List<string> returnResult = new List<string>();
		if(m_listRowName != null)
		{
			foreach (string row in m_listRowName) {
				if(row.ToLower().Contains(lowerStr))
				{
					returnResult.Add(row);
				}
			}
			return returnResult; 
		}
		
		
		return returnResult;
	}

	/// 
	/// Check if the table contains a specified row .
	/// 
	/// P_row name.
	public bool ContainsRow(string p_rowName)
	{
		// This is a linear search through the row names. ContainsColumn uses a hash lookup.
		return m_listRowName.Contains(p_rowName);
	}

	/// 
	/// Check if the table contains a specified column .
	/// 
	/// P_column name.
	public bool ContainsColumn(string p_columnName)
	{
		return m_dictColumnNameMap.ContainsKey(p_columnName);
	}

	/// 
	/// Gets all the rows with specified column.
	/// 
	/// P_column name.
	/// P_columns.
	public void GetColumn(string p_columnName, ref List<ArrayList> p_columns)
	{
		if (null == m_dictColumnNameMap || null == m_listTableData)
		{
			Dbg.LogError("[NBBinaryFormat::GetColumn] data is not initialised or not initialise properly", Dbg.NBLogType.COMMON_ERROR);
			return; 
		}

		int columnIndex = -1;
		if(m_dictColumnNameMap.ContainsKey(p_columnName))
		{
			columnIndex = m_dictColumnNameMap[p_columnName];
		}
		if (-1 == columnIndex || null == p_columns)
		{
			Dbg.LogError("[NBBinaryFormat::GetColumn] This parameter does not exist with column name : " + p_columnName  + " Or given input is null.", Dbg.NBLogType.COMMON_ERROR);
			return;
		}
		// Read rows and get particular column
		for (int i=0; i<m_listTableData.Count; ++i)
		{
			if (m_listTableData[i].Count <= columnIndex) 
			{
				Dbg.LogError("[NBBinaryFormat::GetColumn] row " + i + " have less columns than specified:" + columnIndex, Dbg.NBLogType.COMMON_ERROR);
				// This only replaces the caller's reference. Anything already added to the list
				// the caller passed in stays in that list.
				p_columns = new List<ArrayList>();
				return;
			}
			// These are the stored cell lists themselves, so if a caller changes them, the table
			// changes too.
			p_columns.Add(m_listTableData[i][columnIndex]);
		}
	}
	
	/// 
	/// Gets the specified row name
	/// 
	/// P_row index.
	public string RowName(int p_rowIndex)
	{
		if (null == m_listRowName)
		{
			Dbg.LogError("[NBBinaryFormat::RowName] data is not initialised or not initialise properly", Dbg.NBLogType.COMMON_ERROR);
			return string.Empty;
		}
		if (p_rowIndex < 0 || p_rowIndex >= m_listRowName.Count)
		{
			Dbg.LogError("[NBBinaryFormat::RowNum] Wrong Row Index " + p_rowIndex, Dbg.NBLogType.COMMON_ERROR);
			return string.Empty;
		}
		return m_listRowName[p_rowIndex];
	}

	/// 
	/// Gets the specified column name.
	/// 
	/// P_column index.
	public string ColumnName(int p_columnIndex)
	{
		if (null == m_listColumnInfo)
		{
			Dbg.LogError("[NBBinaryFormat::ColumnName] data is not initialised or not initialise properly", Dbg.NBLogType.COMMON_ERROR);
			return string.Empty; 
		}
		
		if (p_columnIndex < 0 || p_columnIndex >= m_listColumnInfo.Count) {
			Dbg.LogError("[NBBinaryFormat::ColumnName] column index is invalid. requested " + p_columnIndex + " out of [0 - " + m_listColumnInfo.Count + "]", Dbg.NBLogType.COMMON_ERROR);
			return string.Empty;
		}
			 
		return m_listColumnInfo[p_columnIndex].szName;
	}

	/// 
	/// Get column index from column name
	/// 
	/// P_column name.
	public int GetColumnIndex(string p_columnName)
	{
		if (m_dictColumnNameMap.ContainsKey(p_columnName))
		{
			return m_dictColumnNameMap[p_columnName];
		}
		return -1;
	}
	
	/// 
	/// Gets the data in string format seperated by "," to extract use string.Split as per need
	/// 
	/// P_row index.
	/// P_column index.
	public string GetData(int p_rowIndex, int p_columnIndex)
	{
		if (null == m_listColumnInfo || null == m_listTableData)
		{
			Dbg.LogError("[NBBinaryFormat::GetData] data is not initialised or not initialise properly", Dbg.NBLogType.COMMON_ERROR);
			// This returns null when the data is not initialised but an empty string when an index
			// is bad. Callers that need to tell these apart should check for both.
			return null; 
		}
		
		if (p_columnIndex < 0 || p_columnIndex >= m_listColumnInfo.Count || p_rowIndex < 0 || p_rowIndex >= m_listTableData.Count)
		{
			Dbg.LogError("[NBBinaryFormat::GetData] invalid row/col index: [" + p_rowIndex + "," + p_columnIndex + "]", Dbg.NBLogType.COMMON_ERROR);
			return string.Empty; 
		}
		
		ArrayList al = m_listTableData[p_rowIndex][p_columnIndex];
		// A cell with no values gives an empty string. Cells with several values are joined with commas.
		// For example, values 1, 2 and 3 give "1,2,3".
		string szRet = al.Count > 0 ? Convert.ToString(al[0], System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
		for (int i = 1; i < al.Count; i++) {
			szRet += "," + Convert.ToString(al[i], System.Globalization.CultureInfo.InvariantCulture);
		}
		
		return szRet;
	}

	/// 
	/// Gets the data as array list.
	/// 
	/// the array list.
	/// N row.
	/// N col.
	public ArrayList GetDataAsArrayList(int nRow, int nCol)
	{
		if (null == m_listColumnInfo || null == m_listTableData)
		{
			Dbg.LogError("[NBBinaryFormat::GetDataAsArrayList] data is not initialised or not initialise properly", Dbg.NBLogType.COMMON_ERROR);
			return null; 
		}
		
		if (nCol < 0 || nCol >= m_listColumnInfo.Count || nRow < 0 || nRow >= m_listTableData.Count)
		{
			Dbg.LogError("[NBBinaryFormat::GetDataAsArrayList] invalid row/col index: [" + nRow + "," + nCol + "]", Dbg.NBLogType.COMMON_ERROR);
			return null; 
		}
		
		return m_listTableData[nRow][nCol];
	}

	/// 
	/// Gets the data.
	/// 
	/// the data.
	/// P_row name.
	/// P_column name.
	public string GetData(string p_rowName,string p_columnName)
	{
		if (null == m_dictRowNameMap || null == m_dictColumnNameMap)
		{
			Dbg.LogError("[NBBinaryFormat::GetData] data is not initialised or not initialise properly", Dbg.NBLogType.COMMON_ERROR);
			return null; 
		}
		int rowIndex = -1;
		int columnIndex = -1;
		if(m_dictColumnNameMap.ContainsKey(p_columnName))
		{
			columnIndex = m_dictColumnNameMap[p_columnName];
		}
		if(m_dictRowNameMap.ContainsKey(p_rowName))
		{
			rowIndex = m_dictRowNameMap[p_rowName];
		}

		if (-1 == rowIndex || -1 == columnIndex)
		{
			Dbg.LogError("[NBBinaryFormat::GetData] This parameter does not exist with row : " + p_rowName + " (" + rowIndex + ")  and column : (" + p_columnName + ") " + columnIndex, Dbg.NBLogType.COMMON_ERROR);
			// A missing row or column gives back the text "-1" instead of null or an empty string.
			return "-1"; 
		}
		
		return GetData(rowIndex, columnIndex);
	}

	/// 
	/// Gets the data.
	/// 
	/// the data.
	/// P_row index.
	/// P_column name.
	public string GetData(int p_rowIndex,string p_columnName)
	{
		int columnIndex = GetColumnIndex(p_columnName);
		// An unknown column name gives -1, which the index check then rejects.
		return GetData(p_rowIndex, columnIndex);
	}
	
	
	/// 
	/// Get number of elements in the specified colum of specified row
	/// 
	/// P_row name.
	/// P_column name.
	public int GetDataNumber(string p_rowName,string p_columnName)
	{
		if (null == m_dictRowNameMap || null == m_dictColumnNameMap)
		{
			Dbg.LogError("[NBBinaryFormat::GetDataNumber] data is not initialised or not initialise properly", Dbg.NBLogType.COMMON_ERROR);
			return -1; 
		}
		int rowIndex = -1;
		int columnIndex = -1;
		if(m_dictColumnNameMap.ContainsKey(p_columnName))
		{
			columnIndex = m_dictColumnNameMap[p_columnName];
		}
		if(m_dictRowNameMap.ContainsKey(p_rowName))
		{
			rowIndex = m_dictRowNameMap[p_rowName];
		}
		
		if (-1 == rowIndex || -1 == columnIndex)
		{
			Dbg.LogWarn("[NBBinaryFormat::GetDataNumber] This parameter does not exist with row : " + p_rowName + " (" + rowIndex + ")  and column : (" + columnIndex + ") " + p_columnName, Dbg.NBLogType.COMMON_WARNING);
			return -1; 
		}
		
		// This indexes without a range check. It relies on the name maps and the table coming from
		// the same successful ReadFile.
		return m_listTableData[rowIndex][columnIndex].Count;
	}
	
	
	/// 
	/// Gets the data generic.
	/// 
	/// the data generic.
	/// P_row index.
	/// P_column index.
	/// <summary>
	/// GetDataGeneric<int>(0,0) for integer type, GetDataGeneric<string>(0,0) for string type
	/// </summary>
	public T GetDataGeneric<T>(int p_rowIndex, int p_columnIndex)
	{	
		// This check covers null rows and cells and also catches the -1 index that a failed name
		// lookup passes in.
		if (p_rowIndex < 0 || p_columnIndex < 0 || null == m_listTableData || p_rowIndex >= m_listTableData.Count || null == m_listTableData[p_rowIndex] || p_columnIndex >= m_listTableData[p_rowIndex].Count || null == m_listTableData[p_rowIndex][p_columnIndex] || 0 == m_listTableData[p_rowIndex][p_columnIndex].Count) 
		{
			Dbg.LogError("[NBBinaryFormat::GetDataGeneric<T>] data is not initialised or not initialise properly Or wrong indexes row: " + p_rowIndex + " column: " + p_columnIndex, Dbg.NBLogType.COMMON_ERROR);
			return default(T); 
		}

		if (p_rowIndex < 0 || p_columnIndex < 0 || p_rowIndex >= m_listTableData.Count || p_columnIndex >= m_listColumnInfo.Count) 
		{
			Dbg.LogError("[NBBinaryFormat::GetDataGeneric<T>] Wrong indices to acces this data.(" + p_rowIndex + "," + p_columnIndex + ")", Dbg.NBLogType.COMMON_ERROR);
			return default(T); 
		}

		ArrayList a = m_listTableData[p_rowIndex][p_columnIndex];
		// The values are stored boxed as their exact CLR type: int, uint, short, ushort, sbyte,
		// byte, string or float. T has to match exactly. For example, a SHORT column read as int
		// returns default.
		if (a[0].GetType() != typeof(T)) 
		{
			// The type name is taken from the enum value used as an index, so DataTypeString has
			// to stay in the same order as DataType.
			Dbg.LogError("[NBBinaryFormat::GetGeneric<T>] Wrong type requested. Column of type " + this.DataTypeString[(int)m_listColumnInfo[p_columnIndex].eDataType] + " requested as " + typeof(T), Dbg.NBLogType.COMMON_ERROR);
			return default(T); 
		}
		
		// Only the first value in the cell is returned, even when it holds more.
		return (T)m_listTableData[p_rowIndex][p_columnIndex][0];
	}
	
	/// 
	/// Gets the data generic.
	/// 
	/// the data generic.
	/// P_row name.
	/// P_column name.
	/// <summary>
	/// GetDataGeneric<int>("PHYNAME2","NAME") for integer type, GetDataGeneric<string>(0,0) for string type
	/// </summary>
	public T GetDataGeneric<T>(string p_rowName,string p_columnName)
	{	
		if (null == m_dictRowNameMap || null == m_dictColumnNameMap)
		{
			Dbg.LogError("[NBBinaryFormat::GetDataGeneric<T>] data is not initialised or not initialise properly", Dbg.NBLogType.COMMON_ERROR);
			return default(T); 
		}
		int rowIndex = -1;
		int columnIndex = -1;
		if(m_dictColumnNameMap.ContainsKey(p_columnName))
		{
			columnIndex = m_dictColumnNameMap[p_columnName];
		}
		if(m_dictRowNameMap.ContainsKey(p_rowName))
		{
			rowIndex = m_dictRowNameMap[p_rowName];
		}
		
		if (-1 == rowIndex || -1 == columnIndex)
		{
			Dbg.LogError("[NBBinaryFormat::GetData] This parameter does not exist with row : " + p_rowName + " (" + rowIndex + ")  and column : (" + p_columnName + ") " + columnIndex, Dbg.NBLogType.COMMON_ERROR);
			return default(T); 
		}
		
		return GetDataGeneric<T>(rowIndex, columnIndex);
	}

	/// 
	/// Gets the data generic.
	/// 
	/// the data generic.
	/// P_row index.
	/// P_column name.
	/// <summary>
	/// GetDataGeneric<int>(0,"NAME") for integer type, GetDataGeneric<string>(0,"NAME") for string type
	/// </summary>
	public T GetDataGeneric<T>(int p_rowIndex,string p_columnName)
	{
		int columnIndex = GetColumnIndex(p_columnName);
		return GetDataGeneric<T>(p_rowIndex, columnIndex);
	}

	/// 
	/// Gets the data as string array.
	/// 
	/// the data as string array.
	/// P_row.
	/// P_column.
	public string[] GetDataAsStringArray(int p_row, int p_column)
	{
		ArrayList al = this.GetDataAsArrayList(p_row, p_column);
		if (null == al)
		{
			return null;
		}
		
		string[] sz = new string[al.Count];
		for (int i = 0; i < al.Count; i++)
		{
			sz[i] = al[i].ToString();
		}
		
		return sz;
	}

	/// 
	/// Gets the data as string array.
	/// 
	/// the data as string array.
	/// P_row name.
	/// P_column name.
	public string[] GetDataAsStringArray(string p_rowName,string p_columnName)
	{
		// Unlike the other name lookups, this does not check the maps for null, so calling it
		// after Unload throws.
		int rowIndex = -1;
		int columnIndex = -1;
		if(m_dictColumnNameMap.ContainsKey(p_columnName))
		{
			columnIndex = m_dictColumnNameMap[p_columnName];
		}
		if(m_dictRowNameMap.ContainsKey(p_rowName))
		{
			rowIndex = m_dictRowNameMap[p_rowName];
		}
		
		if (-1 == rowIndex || -1 == columnIndex)
		{
			Dbg.LogWarn("[NBBinaryFormat::GetDataNumber] This parameter does not exist with row : " + p_rowName + " (" + rowIndex + ")  and column : (" + columnIndex + ") " + p_columnName, Dbg.NBLogType.COMMON_WARNING);
			return null; 
		}
		
		return GetDataAsStringArray(rowIndex, columnIndex);
	}
	
	/// 
	/// Gets the data as string array.
	/// 
	/// the data as string array.
	/// P_row index.
	/// P_column name.
	public string[] GetDataAsStringArray(int p_rowIndex, string p_columnName)
	{
		int columnIndex = GetColumnIndex(p_columnName);
		return GetDataAsStringArray(p_rowIndex, columnIndex);
	}

	/// 
	/// Gets the data as vector3.
	/// 
	/// the data as vector3.
	/// P_row index.
	/// P_column index.
	public Vector3 GetDataAsVector3(int p_rowIndex, int p_columnIndex)
	{		
		ArrayList al = this.GetDataAsArrayList(p_rowIndex, p_columnIndex);
		if (null == al)
		{
			Dbg.LogError("[NBBinaryFormat::GetDataAsVector3] Wrong indexes to acces this data.(" + p_rowIndex + "," + p_columnIndex + ")", Dbg.NBLogType.COMMON_ERROR);
			return Vector3.zero;
		}
		
		if (3 != al.Count)
		{
			Dbg.LogError("[NBBinaryFormat::GetDataAsVector3] Error when parsing Vector3 DataType.", Dbg.NBLogType.COMMON_ERROR);
			return Vector3.zero;
		}

		// The value count is checked before the column type, so a FLOAT cell with the wrong number
		// of values reports a parse error and not a type error.
		if (DataType.FLOAT != m_listColumnInfo[p_columnIndex].eDataType) {
			Dbg.LogError("[NBBinaryFormat::GetDataAsVector3] Column data type is not float.", Dbg.NBLogType.COMMON_ERROR);
			return Vector3.zero;
		}
		
		// The casts unbox to float, which only works because the cell came from a FLOAT column.
		return new Vector3((float)al[0], (float)al[1], (float)al[2]);
	}
	
	/// 
	/// Gets the data as vector4.
	/// 
	/// the data as vector4.
	/// P_row index.
	/// P_column index.
	public Vector4 GetDataAsVector4(int p_rowIndex, int p_columnIndex)
	{
		ArrayList al = this.GetDataAsArrayList(p_rowIndex, p_columnIndex);
		if (null == al)
		{
			Dbg.LogError("[NBBinaryFormat::GetDataAsVector4] Wrong indexes to acces this data.(" + p_rowIndex + "," + p_columnIndex + ")", Dbg.NBLogType.COMMON_ERROR);
			return Vector4.zero;
		}
		
		if (4 != al.Count)
		{
			Dbg.LogError("[NBBinaryFormat::GetDataAsVector4] Error when parsing Vector4 DataType.", Dbg.NBLogType.COMMON_ERROR);
			return Vector4.zero;
		}
		if (DataType.FLOAT != m_listColumnInfo[p_columnIndex].eDataType) {
			Dbg.LogError("[NBBinaryFormat::GetDataAsVector4] Column data type is not float.", Dbg.NBLogType.COMMON_ERROR);
			return Vector4.zero;
		}
		
		return new Vector4((float)al[0], (float)al[1], (float)al[2], (float)al[3]);
	}
	
	/// 
	/// Gets the data as quaternion.
	/// 
	/// the data as quaternion.
	/// P_row index.
	/// P_column index.
	public Quaternion GetDataAsQuaternion(int p_rowIndex, int p_columnIndex)
	{
		ArrayList al = this.GetDataAsArrayList(p_rowIndex, p_columnIndex);
		if (null == al)
		{
			Dbg.LogError("[NBBinaryFormat::GetDataAsQuaternion] Wrong indexes to acces this data.(" + p_rowIndex + "," + p_columnIndex + ")", Dbg.NBLogType.COMMON_ERROR);
			return Quaternion.identity;
		}
		
		if (4 != al.Count)
		{
			Dbg.LogError("[NBBinaryFormat::GetDataAsQuaternion] Error when parsing Vector4 DataType.", Dbg.NBLogType.COMMON_ERROR);
			return Quaternion.identity;
		}
		
		if (DataType.FLOAT != m_listColumnInfo[p_columnIndex].eDataType) {
			Dbg.LogError("[NBBinaryFormat::GetDataAsQuaternion] Column data type is not float.", Dbg.NBLogType.COMMON_ERROR);
			return Quaternion.identity;
		}
		
		// The file values are used in order as x, y, z, w without normalising them.
		return new Quaternion((float)al[0], (float)al[1], (float)al[2], (float)al[3]);
	}
	
	/// 
	/// Unload all the reffernces
	/// 
	public void Unload()
	{
		// Setting the fields to null leaves the object unusable until ReadFile rebuilds it. Most
		// getters check for null and log an error, but RowsCount, ContainsRow and GetColumnIndex
		// throw instead.
		if(m_dictColumnNameMap != null)
		{
			m_dictColumnNameMap.Clear();
			m_dictColumnNameMap = null;
		}
		if(m_listRowName != null)
		{
			m_listRowName.Clear();
			m_listRowName = null;
		}
		if(m_dictRowNameMap != null)
		{
			m_dictRowNameMap.Clear();
			m_dictRowNameMap = null;
		}
		if(m_listColumnInfo != null)
		{
			m_listColumnInfo.Clear();
			m_listColumnInfo = null;
		}
		if(m_listTableData != null)
		{
			for (int i = 0; i < m_listTableData.Count; ++i)
			{
				List<ArrayList> row = m_listTableData[i];
				if (null != row)
				{
					for (int j = 0; j < row.Count; j++)
					{
						if (null != row[j])
						{
							// The cell lists are cleared in place, so any list handed out earlier
							// through GetColumn or GetDataAsArrayList becomes empty too.
							row[j].Clear();
							row[j] = null;
						}
					}
					row.Clear();
					m_listTableData[i] = null;
				}
			}
			m_listTableData.Clear();
			m_listTableData = null;
		}
	}
	
	public bool SaveFile (string p_fileName)
	{
		// Writing is not supported. This always reports failure.
		return false; 
	}

	public bool ReadFile (string p_fileName, GameObject p_requestor = null)
	{
		// Unload sets every collection to null, so they are all created again before parsing. If
		// the read fails later, some of them may stay null or half filled.
		Unload();

		m_listRowName = new List<string>();
		m_dictRowNameMap = new Dictionary<string, int>();
		m_dictColumnNameMap = new Dictionary<string, int>();
		m_listTableData = new List< List<ArrayList> >();
		m_listColumnInfo = new List<NBBinColumnInfo>();

		byte[] bytes = null;
		bytes = SingletonComponent<DLC>.Instance.GetFileData(p_requestor, p_fileName);
		
		if (null == bytes) 
		{
			Dbg.LogError("[NBBinaryFormat::ReadFile] Unable to read " + p_fileName, Dbg.NBLogType.COMMON_ERROR);
			return false; 
		}
		
		// There must be more than 32 bytes: the 32-byte checksum plus at least one byte of
		// payload. A file of exactly 32 bytes would hash an empty payload, so it is turned away
		// here.
		if (bytes.Length <= 32) 
		{
			Dbg.LogError("[NBBinaryFormat::ReadFile] Invalid file length for " + p_fileName, Dbg.NBLogType.COMMON_ERROR);
			return false; 
		}
		
		HMACSHA256 hasher = new HMACSHA256(Encoding.ASCII.GetBytes("HMAC_KEY_PLACEHOLDER")); 
		// The last 32 bytes of the file are the HMAC-SHA256 of everything before them. Only
		// bytes.Length - 32 bytes are hashed, so the stored checksum is not part of its own input.
		byte[] computedHash = hasher.ComputeHash(bytes, 0, bytes.Length - 32);
		if (computedHash.Length != 32) 
		{
			Dbg.LogError("[NBBinaryFormat::ReadFile] computedHash array's length is not 32", Dbg.NBLogType.COMMON_ERROR);
			return false; 
		}
		
		int hashOffset = bytes.Length - 32;
		// The comparison stops at the first differing byte. On a mismatch both hashes are logged
		// in hex, and the read fails before any payload is parsed.
		for (int i = 0; i < 32; i++) 
		{
			if (computedHash[i] != bytes[hashOffset + i]) 
			{
				StringBuilder sb = new StringBuilder();
				sb.AppendLine("[NBBinaryFormat::ReadFile] incorrect checksum:");
				sb.Append("    Computed: 0x");
				for (int ii = 0; ii < computedHash.Length; ++ii) 
				{
					sb.Append(computedHash[ii].ToString("x2"));
				}
				sb.AppendLine();
				sb.Append("    File: 0x");
				for (int ii = 0; ii < 32; ++ii) 
				{
					sb.Append(bytes[hashOffset + ii].ToString("x2"));
				}
				Dbg.LogError(sb.ToString(), Dbg.NBLogType.COMMON_ERROR);
				Dbg.LogError("[NBBinaryFormat::ReadFile] hash mis-matched", Dbg.NBLogType.COMMON_ERROR);
				return false; 
			}
		}
		
		// The payload layout is a 4-byte row count, then a 1-byte column count, then the column
		// headers, then the rows. Because of the single byte, there can be at most 255 columns,
		// and that count includes the row-name column.
		int offset = 0;
		// BitConverter reads in the machine's byte order, so the file's multi-byte values must
		// match the platform's byte order.
		int rowsCount = BitConverter.ToInt32(bytes, offset); 
		offset += 4;
		int columnsCount = bytes[offset++];
		
		// Read headers: type, #chars, name 
		for (int i = 0; i < columnsCount; ++i) 
		{
			NBBinColumnInfo column = new NBBinColumnInfo();
			column.eDataType = (DataType)bytes[offset++];
			int strLen = bytes[offset++];
			
			// Clear the high bit of each name byte
			for (int j = 0; j < strLen; ++j) 
			{
				// This writes back into the bytes array itself. It runs after the checksum check,
				// so the changed bytes are never hashed. With the high bit cleared, every byte is
				// below 0x80 and decodes as a single UTF-8 character.
				bytes[offset + j] = (byte)(bytes[offset + j] & ~0x80);
			}
			column.szName = Encoding.UTF8.GetString(bytes, offset, strLen);
			offset += strLen;
			
			m_listColumnInfo.Add(column);
			
			if (i > 0)
			{
				// Column 0 is the row-name column and gets no name entry. The data column after it
				// is stored at index i-1 to match row data that leaves out column 0. A repeated
				// column name throws here, because Dictionary.Add does not accept a duplicate key.
				m_dictColumnNameMap.Add(column.szName,i-1);	
			}
		}
		// Every header pass adds exactly one entry, so this only fails if the loop stops early.
		if (m_listColumnInfo.Count != columnsCount) 
		{
			Unload();
			Dbg.LogError("[NBBinaryFormat::ReadFile] Discrepancy encountered when reading " + p_fileName + ". Aborting read.", Dbg.NBLogType.COMMON_ERROR);
			return false; 
		}

	   // This replaces the list created above. Both lists are empty at this point.
	   m_listTableData = new List< List<ArrayList> >();

		// Read rows and separate each property of each row
		for (int i = 0; i < rowsCount; ++i)
		{	
			List<ArrayList> row = new List<ArrayList>();
			m_listTableData.Add(row);
			
			for (int j = 0; j < columnsCount; ++j) 
			{
				// Each cell starts with a 1-byte value count, 0 to 255, and then that many values
				// of the column's type. A count of 0 leaves an empty list.
				int valueCount = bytes[offset++];
				ArrayList values = new ArrayList();
				
				for (int k = 0; k < valueCount; ++k) 
				{
					switch (m_listColumnInfo[j].eDataType) 
					{
					case DataType.BYTE:
						byte vByte = bytes[offset++];
						values.Add(vByte);
						break;
					case DataType.CHAR:
						sbyte vChar = (sbyte)bytes[offset++];
						values.Add(vChar);
						break;
					// FLOAT, INT and UINT values take 4 bytes each, and SHORT and USHORT take 2.
					// Every read moves the offset forward by the size of its type, so an
					// unexpected type byte throws off the reading of every cell after it.
					case DataType.FLOAT:
						float vFloat = BitConverter.ToSingle(bytes, offset);
						values.Add(vFloat);
						offset += 4;
						break;
					case DataType.INT:
						int vInt = BitConverter.ToInt32(bytes, offset);
						values.Add(vInt);
						offset += 4;
						break;
					case DataType.UINT:
						uint vUInt = BitConverter.ToUInt32(bytes, offset);
						values.Add(vUInt);
						offset += 4;
						break;
					case DataType.SHORT:
						Int16 vShort = BitConverter.ToInt16(bytes, offset);
						values.Add(vShort);
						offset += 2;
						break;
					case DataType.USHORT:
						ushort vUShort = BitConverter.ToUInt16(bytes, offset);
						values.Add(vUShort);
						offset += 2;
						break;
					case DataType.STRING:
						// Text values carry their own 1-byte length, so one string can hold at
						// most 255 bytes.
						byte textLength = bytes[offset++];
						
						// Clear the high bit of each text byte
						for (int l = 0; l < textLength; ++l) 
						{
							bytes[offset + l] = (byte)(bytes[offset + l] & ~0x80);
						}

						values.Add(Encoding.UTF8.GetString(bytes, offset, textLength));
						offset += textLength;
						break;
					// A type byte outside the enum ends the read and clears all the tables. This
					// can only happen for a column that has at least one value.
					default:
						Unload();
						Dbg.LogError("[NBBinaryFormat::ReadFile] unknow and invalid type:" + m_listColumnInfo[j].eDataType, Dbg.NBLogType.COMMON_ERROR);
						
						return false;
					}
				} // valueCount
				
				// Only the first value of column 0 becomes the row name, and the other values in
				// that cell are dropped. If a cell in column 0 has no values, values[0] throws.
				if (j == 0)
				{
					string key = values[0].ToString();
					m_listRowName.Add(key);
					// When a row name repeats, only its first row can be found by name.
					// m_listRowName still keeps every row, so RowsCount and RowName still count
					// the duplicates.
					if (!m_dictRowNameMap.ContainsKey(key))
					{
						m_dictRowNameMap.Add(key, i);
					}
				}
				else
				{
					row.Add(values);
				}
			} // columnsCount
		}//rowsCount
		// Column 0 holds the row names and is never stored in the row data, so its header is
		// dropped here. After this, m_listColumnInfo lines up with the indices in
		// m_dictColumnNameMap and with each row's value lists: a file with 5 columns gives 4 data
		// columns, numbered 0 to 3.
		m_listColumnInfo.RemoveAt(0);
		return true;
	}

	public void PrintData()
	{
	}
	#endregion
}
