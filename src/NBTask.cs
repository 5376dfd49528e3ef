/*
 * Records a named timing sample. The constructor snapshots real time, heap size from
 * NBProfiler.HeapSize and frame count, and EndTask snapshots them again to derive duration, heap
 * change and average frame rate. ToString then formats the result with a dash prefix that shows
 * the nesting level. Until EndTask is called, the derived values stay 0.
 */
using UnityEngine;
using System.Text;


public class NBTask
{
	public float	startTime				= 0;
	public float	endTime					= 0;
	public float	duration				= 0;
	public float	startHeap				= 0;
	public float	endHeap					= 0;
	public float	heapDiff				= 0;
	public int		startFrameCount			= 0;
	public int		endFrameCount			= 0;
	public float	averageFPS				= 0;

	public int		level					= 0; // for building the indent level
	public string	name					= string.Empty;
	public static string levelHeader		= "-"; // for building the indent level

	public NBTask(string _name, int _level = 0)
	{
		name			= _name;
		startTime		= Time.realtimeSinceStartup;
		endTime			= startTime;
		duration		= 0;
		startHeap		= NBProfiler.HeapSize;
		endHeap			= startHeap;
		heapDiff		= 0;
		startFrameCount	= Time.frameCount;
		endFrameCount	= Time.frameCount;
		averageFPS		= 0;
		level			= _level;
	}

	public void EndTask()
	{

		endTime			= Time.realtimeSinceStartup;
		endHeap			= NBProfiler.HeapSize;
		endFrameCount	= Time.frameCount;

		heapDiff		= endHeap - startHeap;
		duration		= endTime - startTime;

		// If EndTask runs in the same instant as the constructor, duration is 0 and averageFPS
		// stays 0 instead of dividing by zero; for example, 30 frames over 0.5 s gives 60.
		if (duration > 0)
		{
			averageFPS = ((endFrameCount - startFrameCount) / duration);
		}
	}

	public override string ToString()
	{
		// building level header for each level
		var headerBuilder = new StringBuilder();
		for(int i = 0; i < level+1; i++)
		{
			headerBuilder.Append(levelHeader);
		}

		string display =	headerBuilder.ToString() + ">" +  name +
							"\n\t\tduration : "	+	string.Format("{0:0.00} sec",	duration)+ 
							"\n\t\tHeapDiff : "	+	string.Format("{0:0.00} MB",	heapDiff)+ 
							"\n\t\tEndHeap  : "	+	string.Format("{0:0.00} MB",	endHeap)+ 
							"\n\t\tAvFPS  \t : "	+	string.Format("{0:0.00} FPS",	averageFPS);

		headerBuilder = null;

		return display;
	}
}
