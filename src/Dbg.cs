/*
 * Logging support component whose inspector settings decide which log categories are enabled.
 * Awake copies the per-instance category flags into the static s_enableTypes array and points the
 * log folder at the temporary cache path. The static writers for the profiler and log files are
 * closed and cleared when the component is destroyed. The log, warning and error entry points are
 * static, so callers need no instance.
 */
using System.IO;
using System;
using System.Text;
using UnityEngine;

[ExecuteInEditMode]
public class Dbg : SingletonComponent<Dbg>
{
	/// <summary>
	/// MAX is not a category; its value sizes the flag arrays, so new categories must go before it.
	/// </summary>
	public enum NBLogType
	{
		COMMON_LOG,
		COMMON_WARNING,
		COMMON_ERROR,
		SYSTEM_INIT,
		MEMORY_INFO,
		INVENTORY,
		DLC,
		SERVICES,
		SOUND,
		PROFILER,
		TEXTURES_MANAGER,
		STORE,
		UI_POPUP,
		UI_SETTINGS,
		CHARACTER_GENERATOR,
		CHARACTER_INFO_PANEL,
		GACHA,
		PET,
		SNS,
		SOCIAL_FRIEND_SELECT,
		SOCIAL_FRIEND_LIST,
		SOCIAL_FRIEND_REQUEST,
		SOCIAL_FRIEND_GIFT,
		TUTORIAL,
		MAX,
	}
	
	public bool m_previousEnable = true;
	public bool m_enableLogging = true;
	
	public bool[] m_enableTypes = new bool[(int)NBLogType.MAX];

	public static bool[] s_enableTypes = new bool[(int)NBLogType.MAX];
	
	public static bool s_saveProfilerFile = false;
	
	public static bool s_writeToLogFile = false;
	
	// StreamWriter for NBProfiler() file
	private static StreamWriter profilerSW = null;

	// StreamWriter for all logs file
	private static StreamWriter logFileSW = null;
	
	// Folder where log files are stored
	private static string s_logLocation = string.Empty;
	
	// Global file pattern used to delete old profiler files.
	private static string s_allLogsPattern = "AllLogs-";
	private static string s_profilerPattern = "Profiler";
	
	private static int s_maxLogCount = 5;
	
	private void Awake()
	{
		s_logLocation = Application.temporaryCachePath + "/";
		
		// Rebuilt from the serialized array so the static flags match this instance's inspector
		// settings; m_enableTypes must hold at least MAX entries.
		s_enableTypes = new bool[(int)NBLogType.MAX];
		for(int i=0; i<(int)NBLogType.MAX; ++i)
		{
			s_enableTypes[i] = m_enableTypes[i];
		}
	}
	
	private void DeleteOldLogs()
	{
		// Files are sorted by name and those that sort first are removed, keeping the last
		// s_maxLogCount; with 7 AllLogs files, the first 2 are deleted. Profiler files are trimmed
		// only when the AllLogs count reaches the limit.
		string[] allLogsFilePaths = (Directory.GetFiles(s_logLocation, s_allLogsPattern + "*"));
		string[] profilerLogsFilePaths = (Directory.GetFiles(s_logLocation, s_profilerPattern + "*"));

		Array.Sort(allLogsFilePaths);
		Array.Sort(profilerLogsFilePaths);		
		
		StringBuilder filesDeleted = new StringBuilder();
		
		if(allLogsFilePaths.Length >= s_maxLogCount)
		{
			for(int i=0; i<allLogsFilePaths.Length - s_maxLogCount; ++i)
			{
				string path = allLogsFilePaths[i];
				filesDeleted.AppendLine(path);
				File.Delete(path);
			}
			
			for(int i=0; i<profilerLogsFilePaths.Length - s_maxLogCount; ++i)
			{
				string path = profilerLogsFilePaths[i];
				filesDeleted.AppendLine(path);
				File.Delete(path);				
			}
		}
		
		Debug.Log("Logs Deleted :\n" + filesDeleted.ToString());
	}
	
	/// <summary>
	/// With logging off, every category flag is cleared. When logging has turned from off to on
	/// since the last call, every flag is set back to true; otherwise the flags keep their values.
	/// </summary>
	public void EnableAll()
	{
		for(int i=0; i<(int)NBLogType.MAX; ++i)
		{
			m_enableTypes[i] &= m_enableLogging;
			
			if(!m_previousEnable && m_enableLogging)
			{
				m_enableTypes[i] = m_enableLogging;
			}
		}
		
		m_previousEnable = m_enableLogging;
	}
	
	public static void LogEx(string p_string, NBLogType _type = NBLogType.COMMON_LOG, params string[] p_otherStrings)
	{
	}
	public static void Log(string p_string, NBLogType _type = NBLogType.COMMON_LOG)
	{
	}
	public static void LogWarnEx(string p_string, NBLogType _type = NBLogType.COMMON_WARNING, params string[] p_otherStrings)
	{
	}
	public static void LogWarn(string p_string, NBLogType _type = NBLogType.COMMON_WARNING)
	{
	}
	public static void LogErrorEx(string p_string, NBLogType _type = NBLogType.COMMON_ERROR, params string[] p_otherStrings)
	{
	}
	public static void LogError(string p_string, NBLogType _type = NBLogType.COMMON_ERROR)
	{
	}

	public static bool Assert(bool condition, string message = "Missing reference.")
	{
		return !condition;
	}

	//======================================================================

	private void OnDestroy()
	{
		if (profilerSW != null)
		{
			profilerSW.Close();
			profilerSW = null;
		}
		
		if (logFileSW != null)
		{
			logFileSW.Close();
			logFileSW = null;
		}
	}
}
