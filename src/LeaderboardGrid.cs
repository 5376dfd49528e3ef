using UnityEngine;

/// <summary>
/// Grid of LeaderboardCell filled from LeaderPlayer data.
/// </summary>
public class LeaderboardGrid : NBUIGrid2D<LeaderboardCell, LeaderPlayer> 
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
