using UnityEngine;

/// <summary>
/// Has no behaviour of its own; PointingHand holds the pointer logic.
/// </summary>
public class PointingFinger : MonoBehaviour {

	// Use this for initialization
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
}
