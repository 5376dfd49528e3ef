using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Plays the game's sound lists. A list ("list_ui_popup_ok", "VALLADOR_MUSIC" ...) is one clip at
/// Resources/Sounds/&lt;list&gt;; a playlist ("PlayList_Menu" ...) is a text file at
/// Resources/Sounds/&lt;playlist&gt; naming one list per line, loaded and unloaded together. Lists
/// whose name holds "music" or "ambience" loop on the single music source; the others play on a
/// pool of sources per list. Volumes and mute come from PlayerPrefs; the settings screens save
/// them.
/// </summary>
public class SoundManager : SingletonComponent<SoundManager>
{
	private const string SOUND_PATH = "Sounds/";
	private const string TITLE_PLAYLIST = "PlayList_Title";
	private const string TITLE_MUSIC_ID = "TitleMusic";
	private const string TITLE_MUSIC = "list_e_maintheme_music";
	private const string TITLE_TAP_SOUND = "list_ui_mm_button_tap";
	private const string MONSTER_PLAYLIST_PREFIX = "PlayList_Mob";
	private const int SFX_SOURCE_COUNT = 3;
	private const float MUSIC_FADE_TIME = 0.5f;
	/// <summary>
	/// RequestUnloadResources drops the lists not played for this many seconds.
	/// </summary>
	private const float UNUSED_TIME = 30.0f;

	private Dictionary<string, AudioClip> m_clips = new Dictionary<string, AudioClip>();
	private Dictionary<string, SfxSubBuffer> m_buffers = new Dictionary<string, SfxSubBuffer>();
	private Dictionary<string, List<string>> m_playLists = new Dictionary<string, List<string>>();
	private List<string> m_monsterPlayLists = new List<string>();
	private Dictionary<string, AudioSource> m_independentSources = new Dictionary<string, AudioSource>();

	private AudioSource m_musicSource;
	private string m_musicName = string.Empty;
	private float m_musicVolumeScale = 1.0f;
	private bool m_musicFading = false;
	private float m_musicFadeTimer = 0.0f;

	private bool m_isMute = false;
	private float m_musicVolume = 0.5f;
	private float m_sfxVolume = 0.5f;

	public bool IsMute
	{
		get { return m_isMute; }
		set
		{
			m_isMute = value;
			ApplyMusicVolume();
		}
	}

	public float MusicVolume
	{
		get { return m_musicVolume; }
		set
		{
			m_musicVolume = value;
			ApplyMusicVolume();
		}
	}

	public float SfxVolume
	{
		get { return m_sfxVolume; }
		set { m_sfxVolume = value; }
	}

	void Awake()
	{
		GameObject music = new GameObject("Music");
		music.transform.parent = transform;
		m_musicSource = music.AddComponent<AudioSource>();
		m_musicSource.playOnAwake = false;
		m_musicSource.loop = true;
	}

	void Update()
	{
		if (!m_musicFading)
		{
			return;
		}

		m_musicFadeTimer += Time.deltaTime;
		if (m_musicFadeTimer >= MUSIC_FADE_TIME)
		{
			m_musicFading = false;
			m_musicSource.Stop();
		}
		else
		{
			m_musicSource.volume = GetMusicVolume() * (1.0f - m_musicFadeTimer / MUSIC_FADE_TIME);
		}
	}

	/// <summary>
	/// Reads the saved mute flag and volumes; a muted game keeps both volumes at zero, as the
	/// settings screens do. The callback, when given, is told the manager is ready.
	/// </summary>
	public void InitManager(Action<bool> p_callback)
	{
		m_isMute = PlayerPrefs.GetInt("MS:IsMute", 0) > 0;
		m_sfxVolume = m_isMute ? 0.0f : PlayerPrefs.GetFloat("MS:SfxVolume", 0.5f);
		MusicVolume = m_isMute ? 0.0f : PlayerPrefs.GetFloat("MS:MusicVolume", 0.5f);

		if (p_callback != null)
		{
			p_callback(true);
		}
	}

	public GameObject GetGameObj()
	{
		return gameObject;
	}

	#region Playlists

	public void LoadPlayList(string p_playList)
	{
		if (m_playLists.ContainsKey(p_playList))
		{
			return;
		}

		List<string> lists = new List<string>();
		m_playLists.Add(p_playList, lists);
		if (p_playList.StartsWith(MONSTER_PLAYLIST_PREFIX) && !m_monsterPlayLists.Contains(p_playList))
		{
			m_monsterPlayLists.Add(p_playList);
		}

		TextAsset listFile = Resources.Load(SOUND_PATH + p_playList, typeof(TextAsset)) as TextAsset;
		if (listFile == null)
		{
			Dbg.LogWarn("Playlist not found: " + p_playList, Dbg.NBLogType.SOUND);
			return;
		}

		foreach (string line in listFile.text.Split('\n'))
		{
			string list = line.Trim();
			if (list.Length == 0)
			{
				continue;
			}

			lists.Add(list);
			if (!IsMusic(list))
			{
				GetBuffer(list);
			}
			else
			{
				GetClip(list);
			}
		}
	}

	public void LoadMonsterSoundPlayList(string p_playList)
	{
		LoadPlayList(p_playList);
		if (!m_monsterPlayLists.Contains(p_playList))
		{
			m_monsterPlayLists.Add(p_playList);
		}
	}

	public void UnloadSoundsInList(string p_playList)
	{
		List<string> lists;
		if (!m_playLists.TryGetValue(p_playList, out lists))
		{
			return;
		}

		m_playLists.Remove(p_playList);
		m_monsterPlayLists.Remove(p_playList);
		foreach (string list in lists)
		{
			UnloadList(list);
		}
	}

	public void UnloadMonsterSoundsInList()
	{
		foreach (string playList in m_monsterPlayLists.ToArray())
		{
			UnloadSoundsInList(playList);
		}
	}

	public void LoadTitleSounds()
	{
		LoadPlayList(TITLE_PLAYLIST);
		AudioSource titleSource = GetIndependentSource(TITLE_MUSIC_ID);
		if (titleSource.GetComponent<TitleMusic>() == null)
		{
			titleSource.gameObject.AddComponent<TitleMusic>();
		}
	}

	public void UnloadTitleSounds()
	{
		UnloadSoundsInList(TITLE_PLAYLIST);

		AudioSource titleSource;
		if (m_independentSources.TryGetValue(TITLE_MUSIC_ID, out titleSource))
		{
			m_independentSources.Remove(TITLE_MUSIC_ID);
			if (titleSource != null)
			{
				Destroy(titleSource.gameObject);
			}
		}
	}

	/// <summary>
	/// Drops every list not played for UNUSED_TIME seconds; a later play loads it again.
	/// </summary>
	public void RequestUnloadResources()
	{
		List<string> unused = new List<string>();
		foreach (KeyValuePair<string, SfxSubBuffer> buffer in m_buffers)
		{
			if (Time.time - buffer.Value.GetLastTimeUsed() > UNUSED_TIME)
			{
				unused.Add(buffer.Key);
			}
		}

		foreach (string list in unused)
		{
			UnloadList(list);
		}
	}

	#endregion

	#region Play

	/// <summary>
	/// p_volume scales the music or sfx volume, e.g. 0.5 plays at half the slider volume. A music
	/// list that is already playing goes on without restarting.
	/// </summary>
	public void PlayPlaylist(string p_list, float p_volume = 1.0f)
	{
		if (string.IsNullOrEmpty(p_list))
		{
			return;
		}

		if (IsMusic(p_list))
		{
			PlayMusic(p_list, p_volume);
			return;
		}

		SfxSubBuffer buffer = GetBuffer(p_list);
		if (buffer == null)
		{
			return;
		}

		AudioSource source = buffer.Play(Time.time);
		source.volume = m_isMute ? 0.0f : m_sfxVolume * p_volume;
	}

	public void PlaySoundFx(string p_list)
	{
		PlayPlaylist(p_list);
	}

	/// <summary>
	/// Plays on a source of its own, named p_identifier, which StopMusic does not touch.
	/// </summary>
	public AudioSource PlayMusicIndependently(string p_identifier, string p_list, bool p_loop)
	{
		AudioSource source = GetIndependentSource(p_identifier);
		source.clip = GetClip(p_list);
		source.loop = p_loop;
		source.volume = GetMusicVolume();
		source.Play();
		return source;
	}

	/// <summary>
	/// With p_fade the music fades out over MUSIC_FADE_TIME seconds before it stops.
	/// </summary>
	public void StopMusic(bool p_fade)
	{
		m_musicName = string.Empty;
		if (p_fade && m_musicSource.isPlaying)
		{
			m_musicFading = true;
			m_musicFadeTimer = 0.0f;
		}
		else
		{
			m_musicFading = false;
			m_musicSource.Stop();
		}
	}

	public void PlayTitleMusic()
	{
		StopMusic(false);
		PlayMusicIndependently(TITLE_MUSIC_ID, TITLE_MUSIC, true);
	}

	public void StopTitleMusic()
	{
		AudioSource titleSource;
		if (m_independentSources.TryGetValue(TITLE_MUSIC_ID, out titleSource) && titleSource != null)
		{
			TitleMusic titleMusic = titleSource.GetComponent<TitleMusic>();
			if (titleMusic != null)
			{
				titleMusic.StartFadeOut();
			}
			else
			{
				titleSource.Stop();
			}
		}
	}

	public void PlayTitleTapSound()
	{
		PlayPlaylist(TITLE_TAP_SOUND);
	}

	#endregion

	#region Settings widgets

	/// <summary>
	/// Sliders are usable only while sound is on. Muting sets both volumes to zero; unmuting takes
	/// them back from the sliders.
	/// </summary>
	public void SetSliders(ref UISlider p_musicSlider, ref UISlider p_sfxSlider)
	{
		p_musicSlider.SetActive(!m_isMute);
		p_sfxSlider.SetActive(!m_isMute);
		if (m_isMute)
		{
			SfxVolume = 0.0f;
			MusicVolume = 0.0f;
		}
		else
		{
			SfxVolume = p_sfxSlider.sliderValue;
			MusicVolume = p_musicSlider.sliderValue;
		}
	}

	/// <summary>
	/// A slider moved while muted leaves the volume at zero. p_changeTexture also refreshes the mute
	/// button sprite, for screens whose button shows its state.
	/// </summary>
	public void OnMusicSliderChange(float p_value, ref UISlider p_musicSlider, ref UISlider p_sfxSlider, ref UILabel p_muteText, ref UISprite p_muteButton, bool p_changeTexture = false)
	{
		if (!m_isMute)
		{
			MusicVolume = p_value;
		}
		ChangeMuteBtnText(ref p_muteText);
		if (p_changeTexture)
		{
			ChangeOptionBtnTexture(ref p_muteButton, m_isMute);
		}
	}

	public void OnSfxSliderChange(float p_value, ref UISlider p_musicSlider, ref UISlider p_sfxSlider, ref UILabel p_muteText, ref UISprite p_muteButton, bool p_changeTexture = false)
	{
		if (!m_isMute)
		{
			SfxVolume = p_value;
		}
		ChangeMuteBtnText(ref p_muteText);
		if (p_changeTexture)
		{
			ChangeOptionBtnTexture(ref p_muteButton, m_isMute);
		}
	}

	public void ChangeMuteBtnText(ref UILabel p_label)
	{
		p_label.text = SingletonComponent<NBLocalization>.Instance.Get(m_isMute ? "ui_settings_mute_off" : "ui_settings_mute_on");
	}

	/// <summary>
	/// An option button is grey while its option is off and green while it is on.
	/// </summary>
	public void ChangeOptionBtnTexture(ref UISprite p_button, bool p_isOff)
	{
		p_button.spriteName = p_isOff ? "buttons/grey_btn" : "buttons/green_btn";
	}

	#endregion

	private static bool IsMusic(string p_list)
	{
		string lowerCase = p_list.ToLower();
		return lowerCase.Contains("music") || lowerCase.Contains("ambience");
	}

	private float GetMusicVolume()
	{
		return m_isMute ? 0.0f : m_musicVolume;
	}

	private void ApplyMusicVolume()
	{
		if (m_musicSource != null && !m_musicFading)
		{
			m_musicSource.volume = GetMusicVolume() * m_musicVolumeScale;
		}
	}

	private void PlayMusic(string p_list, float p_volume)
	{
		if (p_list == m_musicName && m_musicSource.isPlaying && !m_musicFading)
		{
			return;
		}

		AudioClip clip = GetClip(p_list);
		if (clip == null)
		{
			return;
		}

		m_musicFading = false;
		m_musicName = p_list;
		m_musicVolumeScale = p_volume;
		m_musicSource.clip = clip;
		ApplyMusicVolume();
		m_musicSource.Play();
	}

	private AudioClip GetClip(string p_list)
	{
		AudioClip clip;
		if (!m_clips.TryGetValue(p_list, out clip))
		{
			clip = Resources.Load(SOUND_PATH + p_list, typeof(AudioClip)) as AudioClip;
			if (clip == null)
			{
				Dbg.LogWarn("Sound not found: " + p_list, Dbg.NBLogType.SOUND);
				return null;
			}
			m_clips.Add(p_list, clip);
		}
		return clip;
	}

	private SfxSubBuffer GetBuffer(string p_list)
	{
		SfxSubBuffer buffer;
		if (!m_buffers.TryGetValue(p_list, out buffer))
		{
			AudioClip clip = GetClip(p_list);
			if (clip == null)
			{
				return null;
			}
			buffer = new SfxSubBuffer(p_list, SFX_SOURCE_COUNT, clip);
			m_buffers.Add(p_list, buffer);
		}
		return buffer;
	}

	/// <summary>
	/// The clip is only dropped here; Resources.UnloadUnusedAssets frees it once nothing uses it.
	/// </summary>
	private void UnloadList(string p_list)
	{
		SfxSubBuffer buffer;
		if (m_buffers.TryGetValue(p_list, out buffer))
		{
			buffer.CollectGarbage();
			m_buffers.Remove(p_list);
		}
		m_clips.Remove(p_list);
	}

	private AudioSource GetIndependentSource(string p_identifier)
	{
		AudioSource source;
		if (!m_independentSources.TryGetValue(p_identifier, out source) || source == null)
		{
			GameObject sourceObject = new GameObject(p_identifier);
			sourceObject.transform.parent = transform;
			source = sourceObject.AddComponent<AudioSource>();
			source.playOnAwake = false;
			m_independentSources[p_identifier] = source;
		}
		return source;
	}
}
