using UnityEngine;

/// <summary>
/// Has no behaviour; the empty Unity callbacks do nothing.
/// </summary>
public class LeaderboardSelfCell : MonoBehaviour
{

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
