/*
 * Test harness for the gacha result animation. It instantiates the prefab under a UIPanel and
 * draws IMGUI buttons that switch the backgrounds, header and footer sprites, item info,
 * particles, FPS display and memory display on and off independently. Each button flips a flag,
 * rebuilds its own label and applies the flag to its target. Hide GUI removes the buttons until a
 * touch ends.
 */
using UnityEngine;

public class TestGachaResultAnim : MonoBehaviour 
{
	public AnimatedUVs uvBackground;
	public GameObject particles;
	public GameObject particles2;
	public GameObject background1;
	public GameObject spriteHeader;
	public UISprite spriteFooter;
	public UISprite spriteStats;
	public UISprite spriteResistance;
	public ItemInfo itemInfo;
	public FrameRateGui fpsGui;
	public MemoryInfo memInfo;
	public GameObject m_attachGachaHere = null;

	/// <summary>
	/// While true, OnGUI draws nothing. Update clears it again when a touch ends.
	/// </summary>
	public bool hideGui = false;
	/// <summary>
	/// Makes Update ignore one frame after Hide GUI is pressed, so that press itself cannot bring
	/// the buttons back.
	/// </summary>
	public bool skipTouch = false;
	
	private string _uvBackgroundStr;
	private string _background1Str;
	private string _headerFooterStr;
	private string _itemInfoStr;
	private string _particlesStr;
	private string _particles2Str;
	private string _fpsGuiStr;
	private string _memInfoStr;
	private GameObject m_gachaObject = null;
	
	/// <summary>
	/// All flags start true, matching objects assumed visible at start, so the labels begin as
	/// "On".
	/// </summary>
	private bool _uvBackgroundFlag = true;
	private bool _background1Flag = true;
	private bool _headerFooterFlag = true;
	private bool _itemInfoFlag = true;
	private bool _particlesFlag = true;
	private bool _particles2Flag = true;
	private bool _fpsGuiFlag = true;
	private bool _memInfoFlag = true;
	
	// Use this for initialization
	void Start () 
	{
		SetUpGachaAnimation();
		
		_uvBackgroundStr = "UV Background " + (_uvBackgroundFlag ? "On" : "Off");
		_background1Str = "Background " + (_background1Flag ? "On" : "Off");
		_headerFooterStr = "Header/Footer " + (_headerFooterFlag ? "On" : "Off");
		_itemInfoStr = "Item Info " + (_itemInfoFlag ? "On" : "Off");
		_particlesStr = "Element Particles " + (_particlesFlag ? "On" : "Off");
		_particles2Str = "Common Particles " + (_particles2Flag ? "On" : "Off");
		_fpsGuiStr = "Fps GUI " + (_fpsGuiFlag ? "On" : "Off");
		_memInfoStr = "Memory Info " + (_memInfoFlag ? "On" : "Off");
	}
	
	private void SetUpGachaAnimation()
	{
		// Destroying the previous instance lets Reset rebuild the animation without stacking
		// copies.
		if(null != m_gachaObject)
		{
			Destroy(m_gachaObject);
			m_gachaObject = null;
		}
		
		if( m_attachGachaHere != null )
		{
			//Load Prefabs
			GameObject gachaObjectPrefab = Resources.Load(GLOBAL.GACHA_RESULT_ANIM_PATH) as GameObject;
			if( gachaObjectPrefab != null )
			{
				//Instantiate
				m_gachaObject = (GameObject)GameObject.Instantiate(gachaObjectPrefab, Vector3.zero, Quaternion.identity);
				// The instance is parented under the UIPanel's transform, with its scale and
				// position reset relative to that panel.
				m_gachaObject.transform.parent = m_attachGachaHere.GetComponent<UIPanel>().transform;
				m_gachaObject.transform.localScale = Vector3.one;
				m_gachaObject.transform.localPosition = Vector3.zero;
				
				//BG_EnergyFX
				Transform tBG_EnergyFX = m_gachaObject.transform.FindChild("BG_EnergyFX");
				if(tBG_EnergyFX)
				{
					// uvBackground is rebound to the new instance's BG_EnergyFX. If that child is
					// missing, it keeps its inspector value.
					uvBackground = tBG_EnergyFX.GetComponent<AnimatedUVs>();
				}
			}
		}
	}
	
	private void OnGUI()
	{
		if (hideGui)
			return;
		
		// The buttons are 250 by 40 pixels with 10 pixels between them, stacked in an 800 by 500
		// area at (50, 50).
		GUILayout.BeginArea(new Rect(50, 50, 800, 500));
		GUILayout.BeginVertical();
		if(GUILayout.Button("Reset", GUILayout.Width(250), GUILayout.Height(40)))
		{
			SetUpGachaAnimation();
		}
		GUILayout.Space(10);
		if(GUILayout.Button(_uvBackgroundStr, GUILayout.Width(250), GUILayout.Height(40)))
		{
			_uvBackgroundFlag = !_uvBackgroundFlag;
			_uvBackgroundStr = "UV Background " + (_uvBackgroundFlag ? "On" : "Off");
			// The active property switches only this GameObject, while SetActiveRecursively below
			// also switches its children.
			uvBackground.gameObject.active = _uvBackgroundFlag;
		}
		GUILayout.Space(10);
		if(GUILayout.Button(_background1Str, GUILayout.Width(250), GUILayout.Height(40)))
		{
			_background1Flag = !_background1Flag;
			_background1Str = "Background " + (_background1Flag ? "On" : "Off");				
			background1.gameObject.active = _background1Flag;
		}
		GUILayout.Space(10);
		if(GUILayout.Button(_headerFooterStr, GUILayout.Width(250), GUILayout.Height(40)))
		{
			_headerFooterFlag = !_headerFooterFlag;
			_headerFooterStr = "Header/Footer " + (_headerFooterFlag ? "On" : "Off");				
			spriteHeader.gameObject.active = _headerFooterFlag;
			spriteFooter.gameObject.active = _headerFooterFlag;
			spriteResistance.gameObject.active = _headerFooterFlag;
			spriteStats.gameObject.active = _headerFooterFlag;
		}
		GUILayout.Space(10);
		if(GUILayout.Button(_itemInfoStr, GUILayout.Width(250), GUILayout.Height(40)))
		{
			_itemInfoFlag = !_itemInfoFlag;
			_itemInfoStr = "Item Info " + (_itemInfoFlag ? "On" : "Off");				
			itemInfo.gameObject.SetActiveRecursively(_itemInfoFlag);
		}
		GUILayout.Space(10);
		if(GUILayout.Button(_particlesStr, GUILayout.Width(250), GUILayout.Height(40)))
		{
			_particlesFlag = !_particlesFlag;
			_particlesStr = "Element Particles " + (_particlesFlag ? "On" : "Off");				
			particles.gameObject.SetActiveRecursively(_particlesFlag);
		}
		GUILayout.Space(10);
		if(GUILayout.Button(_particles2Str, GUILayout.Width(250), GUILayout.Height(40)))
		{
			_particles2Flag = !_particles2Flag;
			_particles2Str = "Common Particles " + (_particles2Flag ? "On" : "Off");				
			particles2.gameObject.SetActiveRecursively(_particles2Flag);
		}
		GUILayout.Space(10);
		if(GUILayout.Button(_fpsGuiStr, GUILayout.Width(250), GUILayout.Height(40)))
		{
			_fpsGuiFlag = !_fpsGuiFlag;
			_fpsGuiStr = "Fps GUI " + (_fpsGuiFlag ? "On" : "Off");				
			// These two toggles switch the components, not their GameObjects.
			fpsGui.enabled = _fpsGuiFlag;
		}
		GUILayout.Space(10);

		if(GUILayout.Button(_memInfoStr, GUILayout.Width(250), GUILayout.Height(40)))
		{
			_memInfoFlag = !_memInfoFlag;
			_memInfoStr = "Memory Info " + (_memInfoFlag ? "On" : "Off");				
			memInfo.enabled = _memInfoFlag;
		}
		GUILayout.Space(10);

		if (GUILayout.Button("Hide GUI", GUILayout.Width(250), GUILayout.Height(40)))
		{
			hideGui = true;
			skipTouch = true;
		}
		GUILayout.Space(10);

		GUILayout.EndVertical();
		GUILayout.EndArea();
	}

	// Update is called once per frame
	void Update () 
	{
		if (hideGui)
		{
			// The frame right after Hide GUI is skipped.
			if(skipTouch)
			{
				skipTouch = false;
				return;
			}

			if (Input.touchCount > 0)
			{
				// Only the first touch is checked. Its Ended phase brings the GUI back.
				if (Input.GetTouch(0).phase == TouchPhase.Ended)
				{
					hideGui = false;
				}
			}
		}
	}
}
