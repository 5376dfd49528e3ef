/*
 * Static profiling helpers whose state lives in static fields. Initialize switches the Unity
 * profiler off, and Enable reports its current state. The memory-size properties and
 * GetRuntimeMemorySize return zero, FindAllLoaded returns null, and the task and heap methods have
 * empty bodies.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public class NBProfiler
{
	static private int m_mbSize = 1024 * 1024;
	static MemoryInfo memoryInfo = null;
	static Dictionary<string, NBTask> taskTiming = new Dictionary<string, NBTask>();

	public static void Initialize()
	{
		UnityEngine.Profiler.enabled = false;
		Debug.Log("Profiler is disable.");
	}

	public static bool Enable
	{
		get{return UnityEngine.Profiler.enabled;  }
	}

	/// <summary>
	/// The int size from GetRuntimeMemorySize widens to long for the conversion.
	/// </summary>
	public static float GetRuntimeMemorySizeInMB(UnityEngine.Object _obj)
	{
		return BytesToMegaByte(GetRuntimeMemorySize(_obj));
	}

	public static int GetRuntimeMemorySize(UnityEngine.Object _obj)
	{
		return 0;
	}

	public static void PrintUsedHeap(string _header="")
	{

	}
	
	public static float HeapSize
	{
		get
		{
			return 0;
		}
	}
	
	public static float ObjectSize
	{
		get
		{
			return 0;
		}
	}
	
	public static float TextureSize
	{
		get
		{
			return 0;
		} 
	}
	
	public static float TextureCount
	{
		get
		{
			return 0;
		}
	}
	
	public static float MeshSize
	{
		get
		{

			return 0;
		}
	}
	
	public static float AudioSize
	{
		get
		{
			return 0;
		}
	}
	
	public static float AnimSize
	{
		get
		{
			return 0;
		}
	}
	
	public static List<T> FindAllLoaded<T>(bool _useSizeLimit=false) where T:UnityEngine.Object
	{
		return null;
	}

	public static void SearchMemoryUsage()
	{
		
	}

	public static void BeginTask(string _taskName)
	{

	}

	public static void  EndTask(string _taskName)
	{


	}
	
	/// <summary>
	/// Divides by 1024*1024, so 2,097,152 bytes gives 2.0 MB; the float cast keeps fractions such
	/// as 0.5 for 524,288 bytes.
	/// </summary>
	public static float BytesToMegaByte(long _size)
	{
		return ((float)_size) / ((float)m_mbSize);
	}
}
