/*
 * A debug viewer for enemy prefabs. Pressing Load Mob turns the mob, element and tier combo boxes
 * into a Resources path and instantiates that prefab in front of the camera. If the prefab has an
 * NBAnimation, a fourth combo box lists its animations for playing. Start builds the combo boxes
 * that OnGUI shows each GUI event, and it finds the object named Main Camera. Update orbits and
 * zooms that camera around the mob with mouse drag and wheel, or with touch drag and pinch when
 * useMouse is off. It does nothing until both the camera and the mob exist.
 */
using UnityEngine;
using System.Collections.Generic;

public class MonsterSelector : MonoBehaviour
{										
	[SerializeField]
	private GameObject defaultWolf;
	
    /// <summary>
    /// Set on the first frame with exactly two touches, so the pinch baseline is taken only once.
    /// It is cleared on any frame without two touches.
    /// </summary>
    private bool twoFingerTap;
    private float currentMouseWheel;
	
	
	
	/// <summary>
	/// Set to the attempted path before loading, so it keeps a path even when the load fails.
	/// Unload Mob clears it only when a mob was loaded.
	/// </summary>
	public string currentMonsterPrefabPath = string.Empty; 
	
    /// <summary>
    /// Each name is both the folder under Enemies and the prefab file stem, so Mob03 leads to
    /// Enemies/Mob03/Prefabs/Mob03 plus suffixes.
    /// </summary>
    private  GUIContent[] mobComboBoxList = 
    {
        new GUIContent("Mob01"),
        new GUIContent("Mob02"),
        new GUIContent("Mob03"),
        new GUIContent("Mob05"),
        new GUIContent("Mob06"),
        new GUIContent("Mob08"),
        new GUIContent("Mob09"),
        new GUIContent("Mob10"),
        new GUIContent("Mob11"),
        new GUIContent("Mob12"),
        new GUIContent("Mob13"),
        new GUIContent("Mob14"),
        new GUIContent("Mob15")
    };
	
	private GUIContent[] tierComboBoxList = 
	{ 
		new GUIContent("T1"),
		new GUIContent("T2"),
		new GUIContent("T3"),
		new GUIContent("None")
	};
	
	/// <summary>
	/// Choosing None leaves the element out of the path. Any other entry is appended as an
	/// underscore suffix, ahead of the tier.
	/// </summary>
	private GUIContent[] elementComboBoxList = 
	{ 
		new GUIContent("Fire"),
		new GUIContent("Lightning"),
		new GUIContent("Metal"),
		new GUIContent("Nature"),
		new GUIContent("Water"),
		new GUIContent("None")
	};
    private GUIStyle listStyle = new GUIStyle();
	private string msg = string.Empty;
	
    private ComboBox mobComboBoxControl;
    private ComboBox tierComboBoxControl;
    private ComboBox elementComboBoxControl;
    private bool showAnimationComboBox = false;
	private GUIContent[] animationComboBoxList;
	private ComboBox animationComboBoxControl;
	
	private GameObject currentMobGo;
	private NBAnimation currentNbAnim;
	
	public bool useMouse = true;
	/// <summary>
	/// Pointer position from the previous drag frame. Update overwrites it after each rotation, so
	/// a drag delta covers only that frame's movement.
	/// </summary>
	private Vector2 initialMousePos = Vector2.zero;
	private Vector2 currentMousePos = Vector2.zero; 
	/// <summary>
	/// Finger separation from the previous pinch frame, compared with the current separation to
	/// size the zoom step.
	/// </summary>
	private Vector2 initFingerPosDelta = Vector2.zero;
	
	private Vector3 cameraToMob = Vector3.zero;
	private Camera mainCamera;
	
	private bool mouseDown = false;
	
	private Dictionary<string,string> mobVsCameraNameMap = new Dictionary<string, string>();
	
	private string[] mobObjNames = {
		"Mob01",
		"Mob02",
		"Mob03",
		"Mob04",
		"Mob05",
		"Mob06",
		"Mob07",
		"Mob08",
		"Mob09",
		"Mob10",
		"Mob11",
		"Mob12",
		"Mob13",
		"Mob14",
		"Mob15",
		"Mob16",
	};
	
	/// <summary>
	/// Paired by index with mobObjNames. GenerateMobCameraMap reads one entry per mob name, so this
	/// array needs at least as many entries.
	/// </summary>
	private string[] mobCameraNames = {
		"Bull Camera",
		"Rhino 1 Camera",
		"Wolf 1 Camera",
		string.Empty,
		"Hydra Cam",
		"Land Dragon Camera",
		string.Empty,
		"Wing Dragon 1 Camera",
		"Raptor Camera",
		"Winged Serpent Camera",
		"Dodobo 1 Camera",
		"Lizard 1 Camera",
		"Shark 1 Camera",
		"Rhino 2 Camera",
		"Lizard 1 Camera",
		"Winged Serpent 1 Camera"
	};
	
    void OnGUI()
    {
		mobComboBoxControl.Show();
		tierComboBoxControl.Show();
		elementComboBoxControl.Show();

		if (showAnimationComboBox)
		{
			animationComboBoxControl.Show();
			
			if (GUI.Button(new Rect(Screen.width - 450, 0, 150, 40), "Play Anim"))
			{
				if (currentNbAnim != null){
					currentNbAnim.Play(animationComboBoxList[animationComboBoxControl.SelectedItemIndex].text);
				}
			}
		}
		
		GUI.Label(new Rect(Screen.width - 300,42,300,50), msg);
		
		if (GUI.Button(new Rect(Screen.width - 300, 0, 150, 40), "Load Mob"))
		{
			// Hides the default wolf and destroys the previous mob, so only the newly loaded one
			// is on screen.
			if (defaultWolf != null)
			{
				defaultWolf.SetActiveRecursively(false);
			}
			
			if (currentMobGo != null)
			{
				DestroyImmediate(currentMobGo);
			}
			
			// The element suffix comes before the tier suffix. Mob03 with Fire and T2 gives
			// Enemies/Mob03/Prefabs/Mob03_Fire_T2_Prefab, and with both set to None gives
			// Enemies/Mob03/Prefabs/Mob03_Prefab.
			string mobName = "Enemies/" +  mobComboBoxList[mobComboBoxControl.SelectedItemIndex].text + "/Prefabs/" + mobComboBoxList[mobComboBoxControl.SelectedItemIndex].text;
			
			if (elementComboBoxList[elementComboBoxControl.SelectedItemIndex].text != "None")
			{	
				mobName = mobName + "_" + elementComboBoxList[elementComboBoxControl.SelectedItemIndex].text;
			}
			
			if (tierComboBoxList[tierComboBoxControl.SelectedItemIndex].text != "None")
			{
				mobName = mobName + "_" + tierComboBoxList[tierComboBoxControl.SelectedItemIndex].text;
			}
			
			mobName = mobName + "_Prefab";
			
			currentMonsterPrefabPath = mobName;
			
			Object tempGameObject = Resources.Load(mobName);

			// Retries with the bare path without suffixes, and sets both the element and tier
			// combo boxes to their LastIndex.
			if (tempGameObject == null)
			{
				Debug.LogWarning("The mob might have no element and tier");
				mobName = "Enemies/" +  mobComboBoxList[mobComboBoxControl.SelectedItemIndex].text + "/Prefabs/" + mobComboBoxList[mobComboBoxControl.SelectedItemIndex].text + "_Prefab";
				
				elementComboBoxControl.SelectedItemIndex = elementComboBoxControl.LastIndex;
				tierComboBoxControl.SelectedItemIndex = tierComboBoxControl.LastIndex;
				
				currentMonsterPrefabPath =  mobName;
				
				tempGameObject = Resources.Load(mobName);
			}
			
			
			if (tempGameObject == null){
				Debug.LogWarning("Unable to find : " + mobName);	
				msg = "Unable to find : " + mobName;
				showAnimationComboBox = false;
			}
			else{
				
				// The as cast yields null when the loaded asset is not a GameObject, and the next
				// check catches that.
				currentMobGo = Instantiate(tempGameObject) as GameObject;
				
				if (currentMobGo != null)
				{
					// Places the mob 7 units along z, the same distance at which Update's zoom
					// behaviour switches.
					currentMobGo.transform.localPosition = new Vector3(0,0,7.0f);
					Debug.Log("Load game object from : " + mobName);					
					msg = "Load game object from : " + mobName;

					currentNbAnim = currentMobGo.GetComponent<NBAnimation>();

					if (currentNbAnim != null){
						Debug.Log("Get NBAnimation!");	
						
						// Copies each animation name into a GUIContent. The first name becomes the
						// initial selection, so AnimationList needs at least one entry here.
						animationComboBoxList = new GUIContent[currentNbAnim.AnimationList.Length];
						int index = 0;
						
						foreach (string animName in currentNbAnim.AnimationList)
						{
							animationComboBoxList[index] = new GUIContent(animName);
							index++;
						}
						
						showAnimationComboBox = true;
						
						animationComboBoxControl = new ComboBox(new Rect(Screen.width - 450, 80, 150, 30), animationComboBoxList[0], animationComboBoxList, "button", "box", listStyle);
					}	
				}	
			}
		}

		// Acts only when a mob exists. It hides the animation combo box and clears the path and
		// the animation list.
		if	(GUI.Button(new Rect(Screen.width - 150, 0, 150, 40), "Unload Mob"))
		{
			if (currentMobGo != null)
			{	
				DestroyImmediate(currentMobGo);

				showAnimationComboBox = false;
				
				currentMonsterPrefabPath = string.Empty;
				
				animationComboBoxList = null;
			}
		}
    }
	
    // Use this for initialization
	void Start ()
	{
	    // Builds the combo boxes that OnGUI dereferences every GUI event, so this must happen
	    // before the first OnGUI.
	    InitialComboListUi();
		GenerateMobCameraMap();
		
		// Found by name. If it is absent, mainCamera stays null and Update skips all camera
		// control.
		GameObject tempMainCamera = GameObject.Find("Main Camera");
		
		if(tempMainCamera != null){
			mainCamera = tempMainCamera.GetComponent<Camera>();
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (mainCamera != null)
		{
			if (currentMobGo != null)
			{
				// On the press frame, the camera is aimed at the mob once and the drag start point
				// is recorded.
				if(Input.GetMouseButtonDown(0))
				{					
					if (!mouseDown)
					{
						if (mainCamera != null)
						{
							mainCamera.transform.LookAt(currentMobGo.transform.position);
						}
						
						initialMousePos = (Vector2)Input.mousePosition;	
						mouseDown = true;
					}
				}
				else if(Input.GetMouseButtonUp(0))
				{
					mouseDown = false;
					initialMousePos = Vector2.zero;	
					currentMousePos = Vector2.zero;
				}
					
				// A mouse drag or a one-finger drag orbits the camera around the mob, about world
				// up and world right. A 20 px move right turns 5 degrees, and a 10 px move up
				// turns -1 degree. The mouse drag takes precedence when both are active.
				if (Input.touchCount == 1 || (useMouse && mouseDown))
				{
					currentMousePos = (Vector2)Input.mousePosition;

					Vector2 draggingDelta = Vector2.zero;
				
					if (mouseDown){
						draggingDelta = currentMousePos - initialMousePos;
					}
					else if(Input.touchCount == 1){
						draggingDelta = Input.GetTouch(0).deltaPosition;
					}
						
					mainCamera.transform.RotateAround(currentMobGo.transform.position, Vector3.up, draggingDelta.x*0.25f);
					mainCamera.transform.RotateAround(currentMobGo.transform.position, Vector3.right, draggingDelta.y*-0.1f);
					
					initialMousePos = (Vector2)Input.mousePosition;
				}
				
				if (useMouse)
				{
					// Wheel zoom: farther than 7 units, a wheel value of 0.1 moves the camera 0.3
					// units toward the mob. At 7 units or closer the sign flips, and the same
					// wheel value moves it 0.6 units away.
					currentMouseWheel = Input.GetAxis("Mouse ScrollWheel");		
					
					cameraToMob = currentMobGo.transform.position - mainCamera.transform.position;
					
					if (cameraToMob.magnitude > 7f)
					{
						mainCamera.transform.localPosition += cameraToMob.normalized*currentMouseWheel*3.0f;
					}else{
						mainCamera.transform.localPosition -= cameraToMob.normalized*currentMouseWheel*6.0f;
					}
				}
				else
				{
					// Pinch zoom: the first two-finger frame stores the finger separation. Later
					// frames move the camera along cameraToMob by the change times 0.005, so
					// spreading the fingers 100 px moves it 0.5 units closer. Within 7 units the
					// camera instead backs off 0.03 per frame.
					if (Input.touchCount == 2)
					{
						if (!twoFingerTap)
						{
							twoFingerTap = true;
							initFingerPosDelta = Input.GetTouch(0).position - Input.GetTouch(1).position;	
						}
						
						if (twoFingerTap)
						{	
							cameraToMob = currentMobGo.transform.position - mainCamera.transform.position;
							
							if (cameraToMob.magnitude > 7f)
							{
								Vector2 curPosDelta = Input.GetTouch(0).position - Input.GetTouch(1).position;	
						
								mainCamera.transform.localPosition += cameraToMob.normalized*(curPosDelta.magnitude - initFingerPosDelta.magnitude)*0.005f;
						
								initFingerPosDelta = Input.GetTouch(0).position - Input.GetTouch(1).position;	
							}
							else{
								Debug.Log("toooooo near");
								mainCamera.transform.localPosition -= cameraToMob.normalized*0.03f;
							}
						}
					}
					else
					{
						twoFingerTap = false;	
						initFingerPosDelta = Vector2.zero;	
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Gives the shared list style white text, padding and a 2x2 hover texture. It then places the
	/// mob, tier and element boxes side by side in 100 px slots along the right edge at y 80.
	/// </summary>
	private void InitialComboListUi()
	{
        listStyle.normal.textColor = Color.white; 
        listStyle.hover.background = new Texture2D(2, 2);
        listStyle.padding.top = 8; 
        listStyle.padding.left = 8;
        listStyle.padding.right = 4;
        listStyle.padding.bottom = 8;
	
        mobComboBoxControl = new ComboBox(new Rect(Screen.width - 300, 80, 100, 30), mobComboBoxList[0], mobComboBoxList, "button", "box", listStyle);
		tierComboBoxControl = new ComboBox(new Rect(Screen.width - 200, 80, 100, 30), tierComboBoxList[0], tierComboBoxList, "button", "box", listStyle);
		elementComboBoxControl = new ComboBox(new Rect(Screen.width - 100, 80, 100, 30), elementComboBoxList[0], elementComboBoxList, "button", "box", listStyle);
	}
	
	/// <summary>
	/// Dictionary.Add throws on a key already present, so this must run only once, from Start, and
	/// mobObjNames must hold no duplicates.
	/// </summary>
	private void GenerateMobCameraMap()
	{
		for(int index = 0; index < mobObjNames.Length; index++)
		{
			mobVsCameraNameMap.Add(mobObjNames[index], mobCameraNames[index]);
		}
	}
}
