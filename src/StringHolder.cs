/*
 * A ScriptableObject asset whose only data is a public string array.
 */
using UnityEngine;

public class StringHolder : ScriptableObject 
{
	public string[] content;
}
