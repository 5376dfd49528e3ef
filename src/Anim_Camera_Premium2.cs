using UnityEngine;

public class Anim_Camera_Premium2 : MonoBehaviour
{

	// Use this for initialization
	void Start()
	{
		// Moves along the CAMERA_PREMIUM2 path over 3 seconds as soon as the object starts.
		iTween.MoveTo(this.gameObject, iTween.Hash("path", iTweenPath.GetPath("CAMERA_PREMIUM2"), "time", 3, "easetype", iTween.EaseType.easeOutCubic));
	}

	// Update is called once per frame
	void Update()
	{
	}
}
