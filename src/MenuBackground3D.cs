/*
 * Keeps at most one 3D menu background alive, loaded by element type from Resources, and publishes
 * itself through a static instance that the first Awake claims. ShowBackground reuses the current
 * background when the type matches; otherwise it destroys that background and instantiates the
 * prefab whose path is m_backgrounds indexed by the enum value. The two Show helpers pick Earth,
 * or the element saved under the last-visited-dungeon preference, with Fire when nothing is saved.
 * HideBackground disables the camera and the background without destroying them.
 */
using UnityEngine;

public class MenuBackground3D : MonoBehaviour
{
	public string[] m_backgrounds;
	private Background3D m_currBackground = null;
	
	private Element.Type m_currBackgroundType;
	
	public UnityEngine.Camera m_camera;
	
	private static MenuBackground3D s_instance = null;
	public static MenuBackground3D Instance
	{
		get
		{
			return s_instance;
		}
	}
	
	public Background3D CurrentBackground
	{
		get
		{
			return m_currBackground;
		}
	}
	
	void OnDestroy()
	{
		s_instance = null;
		if(null != m_currBackground)
		{
			DestroyImmediate(m_currBackground);
		}
	}
	
	void Awake()
	{
		if(s_instance == null)
		{
			s_instance = this;
		}
		
		if(Instance == null)
		{
			Debug.LogError("No Menu Background 3D found.");
		}
	}
		
	public void ShowDefaultBackGround(bool scrolling = false)
	{
		Dbg.Log( "[Info] ShowDefaultBackGround.", Dbg.NBLogType.COMMON_LOG );
		Element.Type type = Element.Type.Earth;
		ShowBackground(type, scrolling);
		m_camera.gameObject.SetActiveRecursively(true);
	}
	
	public void ShowLastVisitedDungeonBg(bool scrolling)
	{
		string elementInString = PlayerPrefs.GetString("Ms:LastVisitDungeon");
		Dbg.Log( "[Info] The element of Last visited dungeon: " + elementInString, Dbg.NBLogType.COMMON_LOG );
		
		Element.Type type = Element.Type.Fire;
		if(string.IsNullOrEmpty(elementInString) == false)
		{
			// Enum.Parse throws if the stored string is not an Element.Type name.
			type = (Element.Type) System.Enum.Parse(typeof(Element.Type), elementInString);
		}
		
		ShowBackground(type, scrolling);
	}
	
	public void ShowBackground(Element.Type type, bool scrolling = true)
	{
		if (((m_currBackground != null) && (type != m_currBackgroundType)))
		{
			DestroyImmediate(m_currBackground.gameObject);
			m_currBackground = null;
		}
		if (m_currBackground==null)
		{
			// m_backgrounds must hold one Resources path per Element.Type value, in enum order,
			// because the cast enum value is used as the index.
			GameObject background = Instantiate(Resources.Load(m_backgrounds[(int)type])) as GameObject;
			m_currBackground = background.GetComponent<Background3D>();
		}
        if (m_currBackground)
        {
            m_currBackgroundType = type;
		    m_camera.gameObject.active = true;
			m_currBackground.EnableRolling(scrolling);			
			m_currBackground.gameObject.SetActiveRecursively(true);
		}
	}
	
	public void HideBackground()
	{
		if(null != m_camera)
		{
			m_camera.gameObject.active = false;
		}
		
		if(null != m_currBackground)
		{
			m_currBackground.gameObject.SetActiveRecursively(false);
		}
	}
}
