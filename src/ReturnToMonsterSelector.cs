/*
 * A persistent Return button that starts disabled. Once enabled, a click destroys the Core, Game,
 * ItemAndUIManagers and UIPopupRoot objects, starts loading TestScene asynchronously, and removes
 * its own object.
 */
using UnityEngine;

public class ReturnToMonsterSelector : MonoBehaviour {

 	private void Awake () {
		// Keeps this object across scene loads. While the component is disabled, OnGUI is not
		// called.
		DontDestroyOnLoad(this);
		enabled = false;
	}
	
	private void OnGUI () {
		if (GUI.Button(new Rect(Screen.width - Screen.width * 0.1f, 0, Screen.width * 0.1f, Screen.height * 0.1f), "Return"))
		{
			Debug.LogWarning("return");
			
			GameObject coreGo = GameObject.Find("Core");
			GameObject gameGo = GameObject.Find("Game");
			GameObject itemAndUIgGo = GameObject.Find("ItemAndUIManagers");
			GameObject uiPopUpRootGo = GameObject.Find("UIPopupRoot");
			
			DestroyImmediate(coreGo);
			DestroyImmediate(gameGo);
			DestroyImmediate(itemAndUIgGo);
			DestroyImmediate(uiPopUpRootGo);
			
			Application.LoadLevelAsync("TestScene");
			Destroy(this.gameObject);
		}
	}
	
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
}
