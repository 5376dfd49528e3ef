/*
 * Holds scene references for the premium and social cave setups (cave, effects, chest, two
 * cameras, chest transform) plus a slash emitter. They are reached through a static Instance that
 * the first Awake claims and OnDestroy clears.
 */
using UnityEngine;

public class MysteryCave : MonoBehaviour
{
    public GameObject premiumCave;
	public GameObject premiumDoor;
    public GameObject premiumFx;
    public GameObject premiumChest;    
    public GameObject premiumCamera1;
    public GameObject premiumCamera2;

    public Transform premiumChestTransform;
	
    public GameObject socialCave;
    public GameObject socialFx;
    public GameObject socialChest;    
    public GameObject socialCamera1;
    public GameObject socialCamera2;
    public Transform socialChestTransform;

	public SlashEffectEmitter slashEmitter;

	private static MysteryCave s_instance = null;
	public static MysteryCave Instance
	{
		get
		{
			return s_instance;
		}
	}
		
	/// <summary>
	/// Instance reads null once this object is destroyed, so callers check it before use.
	/// </summary>
	void OnDestroy()
	{
		s_instance = null;
	}
	
	void Awake()
	{
		if(s_instance == null)
		{
			s_instance = this;
		}
		
		if(Instance == null)
		{
			Debug.LogError("No Mystery Cave found.");
		}
	}
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
