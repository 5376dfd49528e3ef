/*
 * Saves the object's position and rotation, and the child camera's rotation, in Awake. Reset puts
 * them back later. PlayAnimation plays the child Animation when present and moves the object along
 * the CAMERA_SOCIAL_2 iTween path over 6 seconds with cubic ease-out.
 */
using UnityEngine;

public class Anim_Camera_Social2 : MonoBehaviour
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
		Animation anim = GetComponentInChildren<Animation>();
		// A missing Animation only skips playback. The path move runs either way.
		if (anim)
		{
			anim.Play();
		}
		iTween.MoveTo(this.gameObject, iTween.Hash("path", iTweenPath.GetPath("CAMERA_SOCIAL_2"), "time", 6, "easetype", iTween.EaseType.easeOutCubic));
	}

	public void Reset()
	{
		// Restores the values captured in Awake, but only for the root and the camera.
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
