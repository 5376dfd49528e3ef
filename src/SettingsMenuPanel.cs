/*
 * Sound and vibration settings popup, backed by PlayerPrefs keys shared with the options screen
 * and by the SoundManager and SaveData singletons. LoadLocalVolumeSetting restores the mute flag
 * and both slider values, and locks the sliders while muted. The click and slider handlers hand
 * button text, textures and slider state over to SoundManager. OnClose writes the settings back
 * before closing the popup. Vibration is kept in save data rather than in PlayerPrefs.
 */
using UnityEngine;

public class SettingsMenuPanel : NBUIMenuPanel {
	
	[SerializeField]
	private UISlider m_musicSlider;
	[SerializeField]
	private UISlider m_sfxSlider;
	[SerializeField]
	private UILabel m_muteOnOffBtnText;
	[SerializeField]
	private UISprite m_muteBtnTex;
	[SerializeField]
	private UILabel m_vibrateBtnText;
	[SerializeField]
	private UISprite m_vibrateBtnTex;
	
	void OnEnable()
	{
	}
	
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update () {	
	}
	
	public void LoadLocalVolumeSetting()
	{		
		// A missing key reads as 0, so sound starts unmuted; both volumes default to 0.5 when
		// nothing is saved.
		int isMute = PlayerPrefs.GetInt("MS:IsMute");
		SingletonComponent<SoundManager>.Instance.IsMute = isMute > 0 ? true : false;
		
		m_musicSlider.sliderValue = PlayerPrefs.GetFloat("MS:MusicVolume", 0.5f);
		m_sfxSlider.sliderValue = PlayerPrefs.GetFloat("MS:SfxVolume", 0.5f);
		
		// If true, should set slider inactive.
		if (SingletonComponent<SoundManager>.Instance.IsMute)
		{
			m_musicSlider.SetActive(false);
			m_sfxSlider.SetActive(false);
		}
		else
		{
			m_musicSlider.SetActive(true);
			m_sfxSlider.SetActive(true);
		}
		
		// Set txt to mute or unmute.
		SingletonComponent<SoundManager>.Instance.ChangeMuteBtnText(ref m_muteOnOffBtnText);
		SingletonComponent<SoundManager>.Instance.ChangeOptionBtnTexture(ref m_muteBtnTex, SingletonComponent<SoundManager>.Instance.IsMute);
	}
	
	public void SetVibrateBtnState()
	{
		ChangeVibrateBtnText();
		// The texture flag is the negated vibrate setting, matching how the mute button passes
		// IsMute: it is true when the feature is off.
		SingletonComponent<SoundManager>.Instance.ChangeOptionBtnTexture(ref m_vibrateBtnTex, !SingletonComponent<SaveData>.Instance.GameData.NeedVibrate);
	}

	public void OnClose()
	{		
		// Same save rule as the options screen: volumes persist only when both are above zero, so
		// dragging one to zero and closing keeps the previous pair.
		if(SingletonComponent<SoundManager>.Instance.MusicVolume <= 0.0f || SingletonComponent<SoundManager>.Instance.SfxVolume <= 0.0f)
		{ // If mute is on, PlayerPrefs dosen't change
		}
		else
		{
			PlayerPrefs.SetFloat("MS:MusicVolume", SingletonComponent<SoundManager>.Instance.MusicVolume);
			PlayerPrefs.SetFloat("MS:SfxVolume", SingletonComponent<SoundManager>.Instance.SfxVolume);
		}
		PlayerPrefs.SetInt("MS:IsMute", SingletonComponent<SoundManager>.Instance.IsMute ? 1 : 0);

		UIPopupController.Instance.CloseCurrentPopup();
	}
	
	public void OnMuteClick()
	{	
		SingletonComponent<SoundManager>.Instance.IsMute = !SingletonComponent<SoundManager>.Instance.IsMute;
		SingletonComponent<SoundManager>.Instance.ChangeMuteBtnText(ref m_muteOnOffBtnText);
		SingletonComponent<SoundManager>.Instance.ChangeOptionBtnTexture(ref m_muteBtnTex, SingletonComponent<SoundManager>.Instance.IsMute);
		
		// SetSliders runs after the toggle so the sliders reflect the new mute state.
		SingletonComponent<SoundManager>.Instance.SetSliders(ref m_musicSlider, ref m_sfxSlider);
	}
	
	public void OnMusicSliderChange(float p_val)
	{
		SingletonComponent<SoundManager>.Instance.OnMusicSliderChange(p_val, ref m_musicSlider, ref m_sfxSlider, ref m_muteOnOffBtnText, ref m_muteBtnTex, true);
	}
	
	public void OnSfxSliderChange(float p_val)
	{
		SingletonComponent<SoundManager>.Instance.OnSfxSliderChange(p_val, ref m_musicSlider, ref m_sfxSlider, ref m_muteOnOffBtnText, ref m_muteBtnTex, true);
	}
	
	public void OnVibrateClick()
	{
		// Without save data, the vibrate flag is neither toggled nor redrawn.
		if(null == SingletonComponent<SaveData>.Instance || null == SingletonComponent<SaveData>.Instance.GameData)
		{
			Dbg.LogWarn("SaveData.Instance or SaveData.Instance.GameData is null, cannot set vibratation", Dbg.NBLogType.COMMON_WARNING);
			return;
		}
		SingletonComponent<SaveData>.Instance.GameData.NeedVibrate = !SingletonComponent<SaveData>.Instance.GameData.NeedVibrate;
		ChangeVibrateBtnText();
		SingletonComponent<SoundManager>.Instance.ChangeOptionBtnTexture(ref m_vibrateBtnTex, !SingletonComponent<SaveData>.Instance.GameData.NeedVibrate);
	}
	
	/// <summary>
	/// Changes the vibrate button text.
	/// </summary>
	private void ChangeVibrateBtnText()
	{
		// The localization key is picked from the current flag, so this call must run after the
		// toggle to show the new state.
		m_vibrateBtnText.text = SingletonComponent<NBLocalization>.Instance.Get(SingletonComponent<SaveData>.Instance.GameData.NeedVibrate ? "ui_settings_vibrate_on" : "ui_settings_vibrate_off");
	}
}
