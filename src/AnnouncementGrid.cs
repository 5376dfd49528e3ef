using UnityEngine;

/// <summary>
/// Grid of announcement cells; all behaviour comes from NBUIGrid2D.
/// </summary>
public class AnnouncementGrid : NBUIGrid2D<AnnouncementCell, Models.AnnouncementData>
{
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
