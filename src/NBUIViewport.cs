/*
 * Each frame, maps the screen-space corners tl and br to a normalized camera viewport rect, scaled
 * by screen-to-base-resolution ratios taken once in Start, and sets the orthographic size to
 * fullSize times that rect's height.
 */
using UnityEngine;

/// <summary>
/// Add this camera's viewport field of view to the NGUI's anchor system.
/// </summary>

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[AddComponentMenu("NGUI/UI/NBViewport Camera")]
public class NBUIViewport : MonoBehaviour
{
	Camera mCam;

	public Vector3  tl = new Vector3 (0.0f, 640.0f, 0.0f);
	public Vector3  br = new Vector3 (960.0f, 0.0f, 0.0f); 
	public float 	fullSize 	= 320.0f;
	private float 	mWidthRatio = 1;
	private float 	mHeightRatio = 1;


	void Start ()
	{
		mCam = camera;
		mWidthRatio = Screen.width / GLOBAL.BASE_WIDTH;
		mHeightRatio = Screen.height / GLOBAL.BASE_HEIGHT;
	}

	void LateUpdate ()
	{
		Rect rect = new Rect (tl.x / Screen.width * mWidthRatio, br.y / Screen.height * mHeightRatio, 
			(br.x - tl.x) / Screen.width * mWidthRatio, (tl.y - br.y) / Screen.height * mHeightRatio);

		float newOrthoSize = fullSize * rect.height;

		// Assigns only when a value has changed, so an unchanged layout causes no camera writes
		// each frame.
		if (rect != mCam.rect) mCam.rect = rect;
		if (mCam.orthographicSize != newOrthoSize) mCam.orthographicSize = newOrthoSize;
	}
}
