public class BattleCamera : UnityEngine.MonoBehaviour
{
	public delegate void Callback();

	public enum CameraType
	{
		Main,
		Intro,

		Max,
	}

	private string m_currentCamera = string.Empty;
	private string m_previousCamera = string.Empty;

	public static readonly string s_battleCameraName = "Fighting Camera";
	public static readonly string s_introCameraName = "Intro Camera";

	public					string					CurrentCamera		{ get { return m_currentCamera; } }
	public					string					PreviousCamera		{ get { return m_previousCamera; } }
	public static			string					DefaultCamera		{ get { return "Main Camera"; } }
	public					UnityEngine.Transform	Root				{ get { return m_root; } }
	public					UnityEngine.Transform	MainCameraNode		{ get { return m_mainCamera; } }
	public					ShakeFx					ShakeNode			{ get { return m_shakeRoot; } }
	public					bool					Lock				{ get; set; }

	/* private variables */
	[UnityEngine.SerializeField] private	UnityEngine.Transform m_root		= null;
	[UnityEngine.SerializeField] private	UnityEngine.Transform m_mainCamera	= null;
	[UnityEngine.SerializeField] private	ShakeFx	m_shakeRoot					= null;

	private UnityEngine.Vector3		m_startPos		= UnityEngine.Vector3.zero;
	private UnityEngine.Vector3		m_targetPos		= UnityEngine.Vector3.zero;
	private UnityEngine.Quaternion	m_startRot		= UnityEngine.Quaternion.identity;
	private UnityEngine.Quaternion	m_targetRot		= UnityEngine.Quaternion.identity;
	private float					m_startFov		= 0.0f;
	private float					m_targetFov		= 0.0f;
	private float					m_lerp			= 0.0f;
	private float					m_step			= 0.0f;
	private Callback				m_interpolateCallback;

	private bool m_interpolating = false;
	
	/// <summary>
	/// Look at logic of main camera
	/// </summary>
	private LookAt m_lookAtScript = null;

	/* private methods */
	private bool DisableCamera(UnityEngine.Transform p_cameraTransform, object p_param)
	{
		if(p_cameraTransform.camera != null)
		{
			p_cameraTransform.camera.enabled = false;
		}

		// Returning false lets Iterate go on visiting every child.
		return false; // No intended return
    }

	/* virtual functions */
	void Awake()
	{
		// Disable all cameras.
		transform.Iterate(DisableCamera, null);

		// Enable main camera only.
		m_mainCamera.camera.enabled = true;

		// Reset shaking node.
		m_shakeRoot.transform.localPosition = UnityEngine.Vector3.zero;
		m_shakeRoot.transform.localRotation = UnityEngine.Quaternion.identity;

		if(null != m_mainCamera)
		{
			m_lookAtScript = m_mainCamera.GetComponent<LookAt>();
		}
		
		Lock = false;
		enabled = true;
		m_interpolating = false;
		Messenger<bool>.AddListener("battle_pause", OnPause);
	}

	void OnDestroy()
	{
		Messenger<bool>.RemoveListener("battle_pause", OnPause);
	}
	
	void OnDisable()
	{
		// Force reset camera position
		transform.localPosition = UnityEngine.Vector3.zero;
		transform.localRotation = UnityEngine.Quaternion.identity;
	}

	/// <summary>
	/// Get the camera of a specifc bone in the battle camera.
	/// </summary>
	/// <param name="p_target">Bone name, such as "Main Camera", "Intro Camera", etc.</param>
	/// <returns>The camera component of the given bone.</returns>
	public UnityEngine.Camera GetCamera(string p_target)
	{
		// Find battle camera node which has given name.
		UnityEngine.Transform cameraNode = transform.FindInHierarchy(p_target);
		if(cameraNode == null)
		{
			return null;
		}

		if(cameraNode.camera == null)
		{
			Dbg.LogWarn("There's no 'Camera' component attached to " + p_target + ".");
		}

		return cameraNode.camera;
	}

	/// <summary>
	/// Initialize the battle camera for a given stage.
	/// This method would randomly select the camera setup parameter for current stage from "CameraConfData"
	/// and remove exhaustive Camera Bones.
	/// </summary>
	public void InitForCurrentBattle()
	{
		// Choose camera setup parameters to apply.
		string[] cameraTransformNames = new string[]
		{
			s_battleCameraName,
			s_introCameraName,
		};

		string key = StageManager.Instance.EnemyObject.name;
		// Index i selects both the CameraType and the bone name, so the name array must follow the
		// enum order.
		for(int i = 0; i < (int)CameraType.Max; ++i)
		{
			string confName = Singleton<MonsterFactory>.Instance.RandomCamera(key, (CameraType)i);
			Dbg.LogEx("Selected camera setup parameter for '{0}' is '{1}'.", Dbg.NBLogType.COMMON_LOG, cameraTransformNames[i], confName);
			SetCameraTransform(cameraTransformNames[i], confName);
		}

		// Disable Extra camera bones.
		for(int i = 0; i < transform.GetChildCount(); ++i)
		{
			UnityEngine.Transform child = transform.GetChild(i);
			// Only the battle and intro bones and m_root survive; any other child is destroyed, so
			// new fixed bones must be added to this list.
			if(System.Array.Exists(cameraTransformNames, k => k == child.name) || child == m_root)
				continue;

			Destroy(child.gameObject);
		}

		// add cameras like skill camera.
		string[] extraCameras = Singleton<MonsterFactory>.Instance.GetExtraCameras(key);
		
		if( null != extraCameras )
		{
			for( int i = 0 ; i < extraCameras.Length ; i++ )
			{
				// Extra names missing from the configuration are skipped silently.
				var cameraConfData = global::SingletonComponent<CameraConfiguration>.Instance.GetCamera(extraCameras[i]);
				if(cameraConfData == null)
				{
					continue;
				}
				
				var cameraBone = new UnityEngine.GameObject(extraCameras[i]);
				var cameraTransform = cameraBone.transform;
				
				cameraTransform.parent = this.transform;
				cameraTransform.localPosition = cameraConfData.Position;
				cameraTransform.localRotation = cameraConfData.Rotation;
				
				cameraBone.AddComponent<UnityEngine.Camera>();
				cameraTransform.camera.fov = cameraConfData.Fov;
				cameraTransform.camera.enabled = false;
				// New extra cameras start disabled and never render the PopUpLayer.
				cameraTransform.camera.cullingMask &= ~(1 << (UnityEngine.LayerMask.NameToLayer("PopUpLayer")));
			}
		}
	}

	/// <summary>
	/// Set the position, rotation and FOV angle of a specific bone with new data.
	/// </summary>
	/// <param name="p_target">Bone name, such as "Main Camera", "Intro Camera", etc.</param>
	/// <param name="p_confName">Bone setting data name, such as "Intro01", "Skill01", etc.</param>
	public void SetCameraTransform(string p_target, string p_confName)
	{
		// Get camera bone setting data with given parameter.
		CameraConfiguration.ConfData data = CameraConfiguration.Instance.GetCamera(p_confName);
		// Unknown setup names fall back to the "Main Camera" configuration.
		if(data == null)
		{
			// Set it default.
			data = CameraConfiguration.Instance.GetCamera(DefaultCamera);
		}

		// Find camera bone.
		UnityEngine.Transform child = transform.FindChild(p_target);
		if(child != null && child != transform)
		{
			// Apply new parameter.
			child.localPosition = data.Position;
			child.localRotation = data.Rotation;
			// This assumes the bone has a Camera component.
			child.camera.fov = data.Fov;
		}
		else
		{
			Dbg.LogError("Could not modify target : " + p_target + " " + p_confName);
		}
	}
	
	/// <summary>
	/// Set root object and main camera's transform with new data.
	/// </summary>
	/// <param name="p_confName">Bone setting data name, such as "Intro01", "Skill01", etc.</param>
	public void SetMainCameraTransform(string p_confName)
	{
		if(!m_root || !m_mainCamera)
		{
			return;
		}

		// Get camera bone setting data with given parameter.
		CameraConfiguration.ConfData data = CameraConfiguration.Instance.GetCamera(p_confName);
		if(data == null)
		{
			// Set it default.
			data = CameraConfiguration.Instance.GetCamera(DefaultCamera);
		}
		
		// Apply new parameter.
		m_root.localPosition = data.Position;
		m_root.localRotation = data.Rotation;
		m_mainCamera.transform.localPosition = UnityEngine.Vector3.zero;
		m_mainCamera.transform.localRotation = UnityEngine.Quaternion.identity;
		m_mainCamera.camera.fov = data.Fov;
	}

	/// <summary>
	/// Change current camera to the camera of a given bone.
	/// </summary>
	/// <param name="p_target">Bone name, such as "Main Camera", "Intro Camera", etc.</param>
	/// <seealso cref="SetCameraTransform"/>
	public void ChangeCamera(string p_target)
	{
		// While Lock is set, camera switches and blends are ignored entirely.
		if(Lock)
			return;
		
		UnityEngine.Camera newCamera = GetCamera(p_target);

		// The bone's pose is copied onto m_root and the main camera is reset beneath it, so the
		// main camera is the one that renders.
		if(newCamera == null || transform == m_root || transform == m_mainCamera)
		{
			Dbg.LogError("Wrong Parameter set for ChangeCamera");
			return;
		}

		Dbg.Log("Camera is changing from " + m_currentCamera + " to " + p_target);
		// Running camera effects are stopped so they do not continue on the new view.
		CameraFx.StopPlayingEffects();

		// Set transform
		m_root.localPosition = newCamera.transform.localPosition;
		m_root.localRotation = newCamera.transform.localRotation;
		m_mainCamera.transform.localPosition = UnityEngine.Vector3.zero;
		m_mainCamera.transform.localRotation = UnityEngine.Quaternion.identity;
		m_mainCamera.camera.fov = newCamera.fov;

		// Set camera name.
		m_previousCamera = m_currentCamera;
		m_currentCamera = p_target;

		// A hard switch cancels any running blend, and its end callback is not called.
		m_interpolating = false;
	}	

	/// <summary>
	/// Interpolate from current camera to the camera of a given bone with transforming from root.
	/// </summary>
	/// <param name="p_target">Bone name, such as "Main Camera", "Intro Camera", etc.</param>
	/// <param name="p_time">Interpolation time.</param>
	/// <param name="p_endCallback">The method which would be called when interpolation end.</param>
	public void InterpolateCamera(string p_target, float p_time, bool p_transformLocal, Callback p_endCallback = null)
	{
		if(Lock)
			return;
		
		// Get camera node.
		UnityEngine.Camera newCamera = GetCamera(p_target);
		if(newCamera == null)
		{
			return;
		}

		// Change immediately if given time is less equal than 0.
		if(p_time <= 0.0f)
		{
			ChangeCamera(p_target);
			if(p_endCallback != null)
				p_endCallback();

			return;
		}

		Dbg.Log("Camera is interpolating from " + m_currentCamera + " to " + p_target);

		// Set transform and parameters.
		m_startPos = m_root.localPosition;
		m_startRot = m_root.localRotation;
		m_startFov = m_mainCamera.camera.fov;
		m_targetPos = newCamera.transform.localPosition;
		m_targetRot = newCamera.transform.localRotation;
		m_targetFov = newCamera.fov;
		// The blend runs from 0 to 1 at 1/p_time per second; p_time 0.5 gives a step of 2, so
		// about 0.5 s.
		m_step = 1.0f / p_time;
		m_lerp = 0.0f;
		m_interpolateCallback = p_endCallback;

		// Set camera name.
		m_previousCamera = m_currentCamera;
		m_currentCamera = p_target;

		m_interpolating = true;
	}

	/// <summary>
	/// Stop interpolating and change into the camera of a target camera bone.
	/// </summary>
	public void StopInterpolating()
	{
		// This snaps to the target and runs the callback once, even when the blend stops early.
		m_root.localPosition = m_targetPos;
		m_root.localRotation = m_targetRot;
		m_mainCamera.camera.fov = m_targetFov;

		Callback callback = m_interpolateCallback;
		m_interpolateCallback = null;
		m_interpolating = false;

		if(callback != null)
		{
			callback();
		}
	}

	/// <summary>
	/// Do shake.
	/// </summary>
	/// <param name="p_shakeData">Shake intensity data.<seealso cref="CameraShakeData"/></param>
	public void ShakeCamera(CameraShakeData p_shakeData)
	{
		if(m_shakeRoot == null)
		{
			Dbg.LogWarn("Shake Root hasn't been specified.");
			return;
		}

		m_shakeRoot.Duration		= p_shakeData.duration;
		m_shakeRoot.Frequency		= p_shakeData.frequency;
		m_shakeRoot.Amplitude		= p_shakeData.amplitude;
		m_shakeRoot.SmoothFade		= p_shakeData.smoothFade;
		m_shakeRoot.Play();
	}
	
	public void SetLookAtTarget(UnityEngine.Transform p_target)
	{
		if(null != m_lookAtScript)
		{
			m_lookAtScript.target = p_target;
		}
	}
	
	private void OnPause(bool p_pause)
	{
	}
	
	// Update is called once per frame
	void Update()
	{
		// Set position for safe. bugfix.
		transform.localPosition = UnityEngine.Vector3.zero;
		transform.localRotation = UnityEngine.Quaternion.identity;

		if(m_interpolating)
		{
			// Increase lerp factor.
			m_lerp += m_step * UnityEngine.Time.deltaTime;

			// Apply transform.
			m_root.localPosition	= UnityEngine.Vector3.Lerp(m_startPos, m_targetPos, m_lerp);
			m_root.localRotation	= UnityEngine.Quaternion.Slerp(m_startRot, m_targetRot, m_lerp);
			m_mainCamera.camera.fov	= UnityEngine.Mathf.Lerp(m_startFov, m_targetFov, m_lerp);

			// m_lerp can go past 1 in the final frame, and StopInterpolating then snaps exactly to
			// the target.
			if(m_lerp >= 1.0f)
			{
				StopInterpolating();
			}
		}
	}
}
