/*
 * Flips every referenced NGUI atlas between its HD and SD replacement with an on-screen button.
 */
using UnityEngine;
using System.Collections.Generic;

public class TestAtlasResolution : MonoBehaviour
{
	public UIAtlas[] refs;
	public UIAtlas[] hd;
	public UIAtlas[] sd;

	bool isHD = false;
	Dictionary<string, UIAtlas> hdMap = new Dictionary<string, UIAtlas>();
	Dictionary<string, UIAtlas> sdMap = new Dictionary<string, UIAtlas>();
	string buttonLabel = "Switch to HD";

	void Awake()
	{
		// Atlas names are dictionary keys, so a duplicate name in either array makes Add throw.
		foreach(UIAtlas a in hd)
			hdMap.Add(a.name, a);

		foreach(UIAtlas a in sd)
			sdMap.Add(a.name, a);
	}

	// Use this for initialization
	void Start () 
	{

	}

	void OnGUI()
	{
		if(GUI.Button(new Rect(300, 300, 250, 50), buttonLabel))
		{
			isHD = !isHD;
			buttonLabel = isHD ? "Switch to SD" : "Switch to HD";

			Dictionary<string, UIAtlas> resolutionMap = isHD ? hdMap : sdMap;
			// Looked up by the current replacement's name, so every name must exist in both maps.
			foreach(UIAtlas a in refs)
				a.replacement = resolutionMap[a.replacement.name];
		}
	}
}
