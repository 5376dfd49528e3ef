using UnityEngine;

public class Anim_Camera_Social : MonoBehaviour
{

	// Use this for initialization
	void Start()
	{
		// Moves along the CAMERA_SOCIAL path over 3 seconds as soon as the object starts.
		iTween.MoveTo(this.gameObject, iTween.Hash("path", iTweenPath.GetPath("CAMERA_SOCIAL"), "time", 3, "easetype", iTween.EaseType.easeOutCubic));
	}

	// Update is called once per frame
	void Update()
	{
	}
}
