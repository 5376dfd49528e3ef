/*
 * Drives one subtitle popup and its mascot. The offset setters move the popup and the mascot.
 * ShowNext advances pages and, once ShowPage reports none left, points the popup's button at Hide
 * by name. Hide closes the popup and mascot, then runs the stored close callback with its stored
 * parameters. GetParameters fills the shared SubtitleData from the Subtitle table in
 * ParameterManager, one key per field.
 */
using UnityEngine;

public class SubtitleManager : SingletonComponent<SubtitleManager>
{
	// Data
	private class SubtitleData
	{
		public string				m_title			= string.Empty;
		public string				m_desc			= string.Empty;
		public string				m_mascotModelPath = string.Empty;
		public string				m_mascotAnim	= string.Empty;
		public string				m_sound			= string.Empty;
		public string				m_music			= string.Empty;
	}
	
	// Variable
	[SerializeField]
	private MascotPopup				m_popupTemplate		= null;
	
	/// <summary>
	/// The popup every view method acts on; only SetOffset checks it for null first.
	/// </summary>
	private MascotPopup				m_popup				= null;
	private CloseSubtitleCallback	m_onCloseSubtitle	= null;
	private object[]				m_onCloseSubtitleParams	= null;
	
	private SubtitleData			m_subtitleData		= new SubtitleData();
	
	/*************************
	/* PRIVATE METHODS
	/*************************/
	
	private void GetParameters(string p_id)
	{
		m_subtitleData.m_title = SingletonComponent<ParameterManager>.Instance.GetParameter("Subtitle", p_id, "TITLE");
		m_subtitleData.m_desc = SingletonComponent<ParameterManager>.Instance.GetParameter("Subtitle", p_id, "DESC");
		m_subtitleData.m_mascotModelPath = SingletonComponent<ParameterManager>.Instance.GetParameter("Subtitle", p_id, "MASCOT_MODEL");
		m_subtitleData.m_mascotAnim = SingletonComponent<ParameterManager>.Instance.GetParameter("Subtitle", p_id, "MASCOT_ANIM");
		m_subtitleData.m_sound = SingletonComponent<ParameterManager>.Instance.GetParameter("Subtitle", p_id, "SOUND");
		m_subtitleData.m_music = SingletonComponent<ParameterManager>.Instance.GetParameter("Subtitle", p_id, "MUSIC");
	}
	
	// Debug point
	public void Show(string p_id)
	{
		Dbg.Log("[Enter] SubtitleManager::Show()", Dbg.NBLogType.COMMON_LOG);
		Dbg.Log("[Leave] SubtitleManager::Show()", Dbg.NBLogType.COMMON_LOG);
	}
	
	/*************************
	/* PUBLIC METHODS
	/*************************/
	
	public void SetOffset(Vector2 p_offset)
	{
		if(m_popup != null)
		{
			m_popup.transform.Translate(new Vector3(p_offset.x, p_offset.y, 0));
		}
	}
	
	public void SetMascotOffset(Vector3 p_offset)
	{
		m_popup.SetMascotOffset(p_offset);
	}
	
	/// <summary>
	/// A null argument leaves the previously stored value in place, so a callback set earlier
	/// survives a later call that passes only new parameters.
	/// </summary>
	public void SetHideCallback(CloseSubtitleCallback p_onCloseSubtitle = null, object[] p_onCloseSubtitleParams = null)
	{
		if(p_onCloseSubtitle != null)
		{
			m_onCloseSubtitle = p_onCloseSubtitle;
		}
		
		if(p_onCloseSubtitleParams != null)
		{
			m_onCloseSubtitleParams = p_onCloseSubtitleParams;
		}
    }
	
	/******************
	/* VIEW INTERFACE
	/******************/
	
	private void ShowNext()
	{
		// When ShowPage returns false, the button is rebound to call Hide on this object instead.
		if(m_popup.ShowPage() == false)
		{
			m_popup.SetBtnCallback(gameObject, "Hide");
		}
	}
    
	private void Hide()
	{
		Dbg.Log("[Enter] SubtitleManager::Hide()", Dbg.NBLogType.COMMON_LOG);
		
		m_popup.Hide();
		m_popup.HideMascot();
		
		// The callback runs only after both popup and mascot are hidden, and it receives whatever
		// parameter array was last stored, which may be null.
		if(m_onCloseSubtitle != null)
		{
			m_onCloseSubtitle(m_onCloseSubtitleParams);
		}
		
		Dbg.Log("[Leave] SubtitleManager::Hide()", Dbg.NBLogType.COMMON_LOG);
    }
    
    /*************************
	/* LIFECYCLE METHODS
	/*************************/
	
	private void Start()
	{
	}
	
	private void Update()
	{
	}
}
