using UnityEngine;

public class Anim_Camera_Premium1 : MonoBehaviour 
{




	// Use this for initialization
	void Start () 
	{
		// Moves along the CAMERA_PREMIUM1 path over 1.5 seconds as soon as the object starts.
		iTween.MoveTo(this.gameObject, iTween.Hash("path", iTweenPath.GetPath("CAMERA_PREMIUM1"), "time", 1.5, "easetype", iTween.EaseType.easeOutCubic));
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}
	
}
