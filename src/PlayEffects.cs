/*
 * On each left mouse button release, activates every object in allEffects along with its children.
 */
using UnityEngine;

public class PlayEffects : MonoBehaviour {
	
	public GameObject[] allEffects;
	
	void Awake()
	{

	}
	
	void Start()
	{
	}
	
	// Update is called once per frame
	void Update () {
			if(Input.GetMouseButtonUp(0))
			{
				foreach(GameObject obj in allEffects)
				{
					obj.SetActiveRecursively(true);
				}
			}
	}
}
