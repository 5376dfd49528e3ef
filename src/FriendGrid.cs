using UnityEngine;

/// <summary>
/// Two-dimensional grid of FriendCell filled from PlayerData.
/// </summary>
public class FriendGrid : NBUIGrid2D<FriendCell, PlayerData>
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
