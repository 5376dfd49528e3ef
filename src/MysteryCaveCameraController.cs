/*
 * Moves a camera rig along a named iTween path while playing its child animation forwards or
 * backwards, and Reset restores the pose captured in Awake. Start tunes any child shake and recoil
 * effects. Shake plays whichever effect shakeType selects, enabling it first if it is disabled.
 */
using UnityEngine;

/*
 * For mystery cave
 */
public class MysteryCaveCameraController : MonoBehaviour
{
	public enum ShakeType
	{
		SHAKE,	// Camera shake
		RECOIL	// Camera recoil
	}
	public ShakeType shakeType;	
	
	private Vector3 originalPosition;
	private Quaternion originalRotation;
	private Quaternion originalCameraRotation;
	
	public string pathName = "CAMERA_PREMIUM";
	public float time = 1.5f;
	public iTween.EaseType easeType = iTween.EaseType.easeInOutSine;
	
	void Awake()
	{
		originalPosition = transform.position;
		originalRotation = transform.rotation;
		// The child camera's world rotation is captured separately so that Reset can undo
		// rotations the animation applies to that camera.
		originalCameraRotation = GetComponentInChildren<Camera>().transform.rotation;

	}
	// Use this for initialization
	void Start ()
	{
		CameraShakeFx cameraShakeFx = GetComponentInChildren<CameraShakeFx>();
		if(cameraShakeFx)
		{
			cameraShakeFx.Amplitude = new Vector3(0.5f, 0.5f);
			cameraShakeFx.Frequency 	= 5f;
			cameraShakeFx.Duration 	= 0.5f;
		}		
		
		CameraRecoilFx cameraRecoilFx = GetComponentInChildren<CameraRecoilFx>();
		if(cameraRecoilFx)
		{
			cameraRecoilFx.Amplitude 	= 10f;
			cameraRecoilFx.Period 	= 0.25f;
		}
	}
	
	public void PlayAnimation()
	{
		Animation animation = gameObject.GetComponentInChildren<Animation>();
		if(animation != null)
		{
			string key = animation.clip.name;
			// Rewinding to zero with speed 1 restarts the default clip from its beginning, even if
			// it was left mid-play or reversed.
			animation[key].time = 0.0f;
			animation[key].speed = 1.0f;
			animation.Play();
		}

		iTween.MoveTo(this.gameObject, iTween.Hash(
			"path", iTweenPath.GetPath(pathName),
			"time", time,
			"easetype", easeType
		));
		
	} 
	
	public void PlayAnimationReverse()
	{
		Animation animation = gameObject.GetComponentInChildren<Animation>();
		if(animation != null)
		{
			string key = animation.clip.name;
			// Starting at the clip length with speed -1 plays the clip backwards, mirroring
			// PlayAnimation in the same way the reversed path mirrors the forward one.
			animation[key].time = animation.clip.length;
			animation[key].speed = -1.0f;
			animation.Play();
		}
		
		iTween.MoveTo(this.gameObject, iTween.Hash(
			"path", iTweenPath.GetPathReversed(pathName),
			"time", time,
			"easeType", easeType
		));
	}
	
	public void Reset()
	{
		// Tweens are stopped before the pose is restored, so a running MoveTo cannot overwrite the
		// restored pose on the next frame.
		iTween.Stop(this.gameObject);
		Animation animation = gameObject.GetComponentInChildren<Animation>();
		if(animation != null)
		{
			animation.Stop();
		}

		transform.position = originalPosition;
		transform.rotation = originalRotation;
		Camera camera = GetComponentInChildren<Camera>();
		if(camera != null)
		{
			camera.transform.rotation = originalCameraRotation;
		}
	}
	
	public void Shake()
	{
		CameraFx cameraFx = null;
		
		switch(shakeType)
		{
		case ShakeType.SHAKE:
			cameraFx = GetComponentInChildren<CameraShakeFx>();
			break;
		case ShakeType.RECOIL:
			cameraFx = GetComponentInChildren<CameraRecoilFx>();
			break;
		default:
			break;
		}

		if(cameraFx != null)
		{
			if(cameraFx.enabled == false)
			{
				cameraFx.enabled = true;
			}
			cameraFx.Play();
		}
	}
}
