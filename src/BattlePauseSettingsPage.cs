/*
 * Keeps sound and vibration options in sync between this page's controls, SoundManager,
 * PlayerPrefs and the saved game data. Start loads the mute state and volumes from PlayerPrefs and
 * labels the vibrate button. Slider handlers push each change to SoundManager and save it at once,
 * and OnDisable writes the slider values and mute flag back.
 */
using UnityEngine;

/// <summary>
/// Battle pause setting page.
/// </summary>
public class BattlePauseSettingsPage : MonoBehaviour 
{
	[SerializeField]
	private UILabel m_muteBtnText;
	[SerializeField]
	private UISprite m_muteBtnTex;
	[SerializeField]
	private UILabel m_vibrateBtnText;
	[SerializeField]
	private UISlider m_musicSlider;
	[SerializeField]
	private UISlider m_sfxSlider;
	
	// Use this for initialization
	void Start () 
	{
		LoadLocalVolumeSetting();
		
		ChangeVibrateBtnText();
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	public void Show()
	{
		gameObject.SetActiveRecursively(true);
	}
	
	public void Hide()
	{
		gameObject.SetActiveRecursively(false);
	}

	public void SetMute()
    {
        // A stored value above 0 means muted; the label then shows the off text, and both volumes
        // drop to 0 without the sliders moving.
        SingletonComponent<SoundManager>.Instance.IsMute = PlayerPrefs.GetInt("MS:IsMute", 0) > 0 ? true : false;
        m_muteBtnText.text = SingletonComponent<NBLocalization>.Instance.Get(SingletonComponent<SoundManager>.Instance.IsMute?"ui_settings_mute_off":"ui_settings_mute_on");
        if (SingletonComponent<SoundManager>.Instance.IsMute)
        {
            SingletonComponent<SoundManager>.Instance.MusicVolume= 0.0f;
            SingletonComponent<SoundManager>.Instance.SfxVolume = 0.0f;
        }
    }
	
	public void OnVibrateBtnClick()
	{
		// Vibration lives in the saved game data, so the toggle is skipped with a warning when
		// that data is not loaded.
		if (null == SingletonComponent<SaveData>.Instance || null == SingletonComponent<SaveData>.Instance.GameData)
		{
			Dbg.LogWarn("SaveData.Instance or SaveData.Instance.GameData is null, cannot set vibratation", Dbg.NBLogType.COMMON_WARNING);
			return;
		}
		
		SingletonComponent<SaveData>.Instance.GameData.NeedVibrate = !SingletonComponent<SaveData>.Instance.GameData.NeedVibrate;
		ChangeVibrateBtnText();
	}
	
	public void OnMuteBtnClick()
	{
		
		SingletonComponent<SoundManager>.Instance.IsMute = !SingletonComponent<SoundManager>.Instance.IsMute;

        // The refs let SoundManager update this page's label and sliders after the mute state
        // flips.
        SingletonComponent<SoundManager>.Instance.ChangeMuteBtnText(ref m_muteBtnText);

        SingletonComponent<SoundManager>.Instance.SetSliders(ref m_musicSlider, ref m_sfxSlider);
	}	
	
	public void OnMusicSliderChange(float p_val)
	{
		SingletonComponent<SoundManager>.Instance.OnMusicSliderChange(p_val, ref m_musicSlider, ref m_sfxSlider, ref m_muteBtnText, ref m_muteBtnTex);

        // Saved here as well as in OnDisable, so a change is stored even before the page is
        // disabled.
        PlayerPrefs.SetFloat("MS:MusicVolume", p_val);
	}
	
	public void OnSfxSliderChange(float p_val)
	{
		SingletonComponent<SoundManager>.Instance.OnSfxSliderChange(p_val, ref m_musicSlider, ref m_sfxSlider, ref m_muteBtnText, ref m_muteBtnTex);
		
        PlayerPrefs.SetFloat("MS:SfxVolume", p_val);
	}
	
    /// <summary>
    /// Runs when Hide deactivates the page, so switching tabs also saves the settings.
    /// </summary>
    void OnDisable()
	{
        PlayerPrefs.SetFloat("MS:MusicVolume", m_musicSlider.sliderValue);
        PlayerPrefs.SetFloat("MS:SfxVolume", m_sfxSlider.sliderValue);
        PlayerPrefs.SetInt("MS:IsMute", SingletonComponent<SoundManager>.Instance.IsMute?1: 0);
	}
	
	private void LoadLocalVolumeSetting()
	{
        // A missing key reads as 0, so a first run starts unmuted; volumes default to 0.5 when
        // unset.
        int mute = PlayerPrefs.GetInt("MS:IsMute");
        SingletonComponent<SoundManager>.Instance.IsMute = mute > 0 ? true : false;
        m_musicSlider.sliderValue = PlayerPrefs.GetFloat("MS:MusicVolume", 0.5f);
        m_sfxSlider.sliderValue = PlayerPrefs.GetFloat("MS:SfxVolume", 0.5f);
        if (SingletonComponent<SoundManager>.Instance.IsMute)
        {
            // Muting deactivates both sliders, and unmuting reactivates them.
            m_musicSlider.SetActive(false);
            m_sfxSlider.SetActive(false);
        }
        else
        {
            m_musicSlider.SetActive(true);
            m_sfxSlider.SetActive(true);
        }
		
        SingletonComponent<SoundManager>.Instance.ChangeMuteBtnText(ref m_muteBtnText);
	}
	
	private void ChangeVibrateBtnText()
	{
		// Reads SaveData and its GameData without the null check that OnVibrateBtnClick makes.
		m_vibrateBtnText.text = SingletonComponent<NBLocalization>.Instance.Get( SingletonComponent<SaveData>.Instance.GameData.NeedVibrate? "ui_settings_vibrate_on" : "ui_settings_vibrate_off");
	}
}
