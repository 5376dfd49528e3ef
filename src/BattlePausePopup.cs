/*
 * Drives the pause or options popup, which has two tabs: combo hints and settings. Each page is
 * created from its template on first use, then shown or hidden. Start opens the default tab, then
 * adapts the buttons to the mode: battle pause relabels exit and resume, while the option menu
 * removes the exit button and centres resume. OnEnable only restores which tab button looks
 * selected, and SetButtonCallbackTarget must be called before the tab buttons can reach the click
 * handlers.
 */
using UnityEngine;

public class BattlePausePopup : MonoBehaviour
{
    public enum Mode
    {
        OPTION_MENU,
        BATTLE_PAUSE,
    }
    
    public enum PauseTab
    {
        COMBOS,
        SETTINGS,
    }

    [SerializeField]
    private GameObject m_comboHintPageTemplate;
    /// <summary>
    /// Created by OnComboHintTabBtnClick and null until that tab is first opened.
    /// </summary>
    private BattlePauseComboHintPage m_comboHintPage;

    [SerializeField]
    private GameObject m_settingPageTemplate;
    private BattlePauseSettingsPage m_settingPage;

    [SerializeField]
    private PauseTabBtn m_settingsTabBtn;
    [SerializeField]
    private PauseTabBtn m_comboTabBtn;

    [SerializeField]
    private UILabel m_exitBtnText;
    [SerializeField]
    private UILabel m_resumeBtnText;
    [SerializeField]
    private UILabel m_title;

    public UIButton m_exitBtn;
    public UIButton m_resumeBtn;

    public PauseTab m_defaultShowingTab = PauseTab.COMBOS;

    public Mode m_Mode = Mode.BATTLE_PAUSE;

    void Awake()
    {
        // Checks that both public buttons are assigned before Start relies on them.
        Dbg.Assert(m_exitBtn, "Missing reference.");
        Dbg.Assert(m_resumeBtn, "Missing reference.");
    }

    // Use this for initialization
    void Start() 
    {
        // Opening the default tab here creates its page; the other page stays uncreated until its
        // tab is clicked.
        if (PauseTab.COMBOS == m_defaultShowingTab)
        {
            OnComboHintTabBtnClick();
        }
        else if (PauseTab.SETTINGS == m_defaultShowingTab)
        {
            OnSettingsTabBtnClick();
        }
        else
        {
            Dbg.LogWarnEx("Unknown default tab type : {0}", Dbg.NBLogType.COMMON_WARNING, new string[]{m_defaultShowingTab.ToString()});
        }

        if (Mode.BATTLE_PAUSE == m_Mode)
        {
            NBUILocalize text = null;
            if (null != m_exitBtnText)
            {
                text = m_exitBtnText.GetComponent<NBUILocalize>();
                if (null != text)
                {
                    text.Key = "gamehud_prompt_exit_button";
                }
                // The resume label is relabelled only when the exit label exists, because both
                // lookups sit inside that null check.
                text = m_resumeBtnText.GetComponent<NBUILocalize>();
                if (null != text)
                {
                    text.Key = "gamehud_prompt_resume_button";
                }
            }
        }
        else if (Mode.OPTION_MENU == m_Mode)
        {
            // Destroyed immediately so the exit button is gone before the resume button is moved
            // to x = 0 to stand centred alone.
            DestroyImmediate(m_exitBtn.gameObject);
            NBUILocalize text = m_resumeBtnText.GetComponent<NBUILocalize>();
            if (null != text)
            {
                text.Key = "common_ok";
            }
            m_resumeBtn.transform.localPosition = new Vector3(0.0f, m_resumeBtn.transform.localPosition.y, m_resumeBtn.transform.localPosition.z);
        }
    }

    void OnEnable()
    {
        // Only the highlight flags are reset to the default tab; page visibility is left as it
        // was.
        if (PauseTab.COMBOS == m_defaultShowingTab)
        {
            m_comboTabBtn.m_Tabbed = true;
            m_settingsTabBtn.m_Tabbed = false;
        }
        else if (PauseTab.SETTINGS == m_defaultShowingTab)
        {
            m_comboTabBtn.m_Tabbed = false;
            m_settingsTabBtn.m_Tabbed = true;
        }
    }
    
    public void SetTitle(string p_text)
    {
        m_title.text = p_text;
    }

	// Update is called once per frame
	void Update () 
    {
	
	}

    public void OnSettingsTabBtnClick()
    {
        if (null != m_settingsTabBtn && null != m_comboTabBtn)
        {
            // On the first click the template is instantiated and parented to the popup with zero
            // local position and unit scale so it sits inside it; then it is shown and the combo
            // page, if any, is hidden.
            if (null == m_settingPage)
            {
                GameObject go = GameObject.Instantiate(m_settingPageTemplate, Vector3.zero, Quaternion.identity) as GameObject;
                if (null != go)
                {
                    m_settingPage = go.GetComponent<BattlePauseSettingsPage>();
                    if (null != m_settingPage)
                    {
                        m_settingPage.transform.parent = transform;
                        m_settingPage.transform.localPosition = Vector3.zero;
                        m_settingPage.transform.localScale = Vector3.one;
                        m_settingPage.Show();
                        if (null != m_comboHintPage)
                        {
                            m_comboHintPage.Hide();
                        }
                    }
                    else
                    {
                        Dbg.LogWarnEx("Unable to get component from game obj: {0}", Dbg.NBLogType.COMMON_WARNING, new string[]{go.name});
                    }
                }
                else
                {
                    Dbg.LogWarn("Unable to create game object", Dbg.NBLogType.COMMON_WARNING);
                }
            }
            else
            {
                // On later clicks the pages swap only when the combo page exists; the tab flags
                // below are set either way.
                if (null != m_comboHintPage)
                {
                    m_comboHintPage.Hide();
                    m_settingPage.Show();
                }
            }
            m_settingsTabBtn.m_Tabbed = true;
            m_comboTabBtn.m_Tabbed = false;
        }
        else
        {
            Dbg.LogWarn("m_settingsTabBtn or m_comboTabBtn is null", Dbg.NBLogType.COMMON_WARNING);
        }

    }
    
    public void OnComboHintTabBtnClick()
    {
        if (null != m_settingsTabBtn && null != m_comboTabBtn)
        {
            // Mirrors the settings tab: the hint page is built on the first click and reused
            // afterwards.
            if (null == m_comboHintPage)
            {
                GameObject go = GameObject.Instantiate(m_comboHintPageTemplate, Vector3.zero, Quaternion.identity) as GameObject;
                if (null != go)
                {
                    m_comboHintPage = go.GetComponent<BattlePauseComboHintPage>();
                    if (null != m_comboHintPage)
                    {
                        m_comboHintPage.transform.parent = transform;
                        m_comboHintPage.transform.localPosition = Vector3.zero;
                        m_comboHintPage.transform.localScale = Vector3.one;
                        m_comboHintPage.Show();
                        if (null != m_settingPage)
                        {
                            m_settingPage.Hide();
                        }
                    }
                    else
                    {
                        Dbg.LogWarnEx("Unable to get component from game obj: {0}", Dbg.NBLogType.COMMON_WARNING, new string[]{go.name});
                    }
                }
                else
                {
                    Dbg.LogWarn("Unable to create game object", Dbg.NBLogType.COMMON_WARNING);
                }
            }
            else
            {
                if (null != m_settingPage)
                {
                    m_settingPage.Hide();
                    m_comboHintPage.Show();
                }
            }
            m_settingsTabBtn.m_Tabbed = false;
            m_comboTabBtn.m_Tabbed = true;
        }
        else
        {
            Dbg.LogWarn("m_settingsTabBtn or m_comboTabBtn is null", Dbg.NBLogType.COMMON_WARNING);
        }
    }

    public void SetButtonCallbackTarget()
    {
        // UIButtonMessage invokes the handler by name on the target, so these strings must match
        // the method names exactly.
        UIButtonMessage settingsTabCurrentButton = m_settingsTabBtn.GetComponent<UIButtonMessage>();
        settingsTabCurrentButton.target = gameObject;
        settingsTabCurrentButton.functionName = "OnSettingsTabBtnClick";
        UIButtonMessage comboTabCurrentButton = m_comboTabBtn.GetComponent<UIButtonMessage>();
        comboTabCurrentButton.target = gameObject;
        comboTabCurrentButton.functionName = "OnComboHintTabBtnClick";
    }
}
