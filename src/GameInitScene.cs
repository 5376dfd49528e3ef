using UnityEngine;

public class GameInitScene : MonoBehaviour {
	/// <summary>
	/// Hands off to the persistent SystemInit object if it exists; otherwise the scene does
	/// nothing.
	/// </summary>
	void Start() {
		GameObject system = GameObject.Find("SystemInit_Prefab");
		if(null != system) system.GetComponent<SystemInitScene>().DoInitialize();
	}
	
	// Update is called once per frame
	void Update () {
	}
}
