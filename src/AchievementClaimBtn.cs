/*
 * Wraps the claim button's NGUI parts. Awake caches the UIButton and UIButtonMessage so that later
 * setters can grey the button, change its label, hide its background or choose which message
 * function a click sends. Most setters log a warning when a part is missing; SetBtnMessageFunc
 * silently does nothing.
 */
using UnityEngine;

public class AchievementClaimBtn : MonoBehaviour {
	[SerializeField] UILabel m_btnText;
	[SerializeField] UISprite m_btnBackground;
	private UIButton m_uiBtn;
	private UIButtonMessage m_uiBtnMsg;
	
	void Awake () {
		m_uiBtn = GetComponent<UIButton>();
		m_uiBtnMsg = GetComponent<UIButtonMessage>();
	}
	
	void Start () {
	
	}
	
	void Update () {
	
	}
	
	public void SetEnable(bool p_enable)
	{
		if(null != m_uiBtn)
		{
			// SetButtonGrey takes the inverse value, so enabling means not grey.
			m_uiBtn.SetButtonGrey(!p_enable);
		}
		else
		{
			Dbg.LogWarn("[Warn] The UIButton is null in GameObject: " + gameObject.name, Dbg.NBLogType.COMMON_WARNING);
		}
	}
	
	public void SetBtnBackgroundTexEnable(bool p_enable)
	{
		if(null != m_btnBackground)
		{
			m_btnBackground.gameObject.SetActiveRecursively(p_enable);
		}
		else
		{
			Dbg.LogWarn("[Warn] The m_btnBackground is null in GameObject: " + gameObject.name, Dbg.NBLogType.COMMON_WARNING);
		}
	}
	
	public void SetBtnText(string p_str)
	{
		if(null != m_btnText)
		{
			m_btnText.text = p_str;
		}
		else
		{
			Dbg.LogWarn("[Warn] Unable to find \"Label\" in game object: " + gameObject.name, Dbg.NBLogType.COMMON_WARNING);
		}
	}
	
	public void SetBtnMessageFunc(string p_function)
	{
		if(null != m_uiBtnMsg)
		{
			m_uiBtnMsg.functionName = p_function;
		}
	}
	
	public void SetFunctionToClaimBtn()
	{
		SetBtnMessageFunc("OnClaimButtonClick");
	}
}
