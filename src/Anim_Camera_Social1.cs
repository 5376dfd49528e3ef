/*
 * Records the rig's starting position, rotation and child camera rotation in Awake, so Reset can
 * put them back later. PlayAnimation plays the child Animation, if one exists, and moves the
 * object along the CAMERA_SOCIAL iTween path over 1.5 seconds with cubic ease-out.
 */
using UnityEngine;

public class Anim_Camera_Social1 : MonoBehaviour
{
	private Vector3 originalPosition;
	private Quaternion originalRotation;
	private Quaternion originalCameraRotation;

	void Awake()
	{
		originalPosition = this.transform.position;
		originalRotation = this.transform.rotation;
		originalCameraRotation = GetComponentInChildren<Camera>().transform.rotation;
	}

	// Use this for initialization
	void Start()
	{
	}

	public void PlayAnimation()
	{
		Animation animk = GetComponentInChildren<Animation>();
		// Uses Unity's object-to-bool test, so a missing Animation skips playback, but the camera
		// move below still runs.
		if (animk)
		{
			animk.Play();
		}

		// camera move
		iTween.MoveTo(this.gameObject, iTween.Hash("path", iTweenPath.GetPath("CAMERA_SOCIAL"), "time", 1.5, "easetype", iTween.EaseType.easeOutCubic)); 
	}

	public void Reset()
	{
		// Only the root transform and the child camera's rotation are restored from the Awake
		// snapshot.
		this.transform.position = originalPosition;
		this.transform.rotation = originalRotation;

		Camera camera = GetComponentInChildren<Camera>();
		if (camera != null)
			camera.gameObject.transform.rotation = originalCameraRotation;
	}
	// Update is called once per frame
	void Update()
	{

	}
}
