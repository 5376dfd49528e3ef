/*
 * Plays a full-screen intro movie through the MobileMovieTexture on this object, together with a
 * music clip, timed subtitles and a fade-out. Awake sizes the render plane and subtitle label from
 * the camera, then calls Play. Play loads the subtitles, assigns the clip and starts both texture
 * and audio. Once the texture stops, Update calls Stop, and UpdateFade runs the fade until audio
 * stops and m_isPlaying clears. Update also picks the current subtitle into m_currString, which
 * OnGUI copies to the label.
 */
using UnityEngine;
using System.Linq;

public class MovieManager : MonoBehaviour
{
	protected struct SubtitleTime
	{
		public SubtitleTime( float start, float end, string name )
		{
			startTime = start;
			endTime = end;
			subtitleString = name;
		}
		public float startTime;
		public float endTime;
		public string subtitleString;
	}

	private string m_movieName = string.Empty;
	private string m_subtitleName = string.Empty;
	public GameObject m_renderPlane = null;
	public Callback m_endCallBack = null;
	public UILabel m_subtitleLabel = null;

	private bool m_isLoaded = false;
	private MobileMovieTexture m_movieTexture = null;
	private bool m_isPlaying = false;
	private AudioSource m_audioSource = null;

	public float m_fadeoutTime = 1f;

	private bool m_isFadeout = false;
	public Material m_fadeScreenMaterial;

	private float m_currFadeTime = 0f;

	protected float m_time;
	protected string m_currString = string.Empty;
	protected SubtitleTime[] m_subtitleList = null;
	/// <summary>
	/// Index of the next subtitle whose start has not yet passed. The entry shown is the one before
	/// it, so 0 means no subtitle has started.
	/// </summary>
	protected int m_subtitleIndex;

	string m_movieSound = "Sounds/bgm/maintheme_music_1";

	public bool IsMoviePlaying()
	{
		return m_isPlaying;
	}

	public bool IsLoaded
	{
		get { return m_isLoaded; }
	}

	void Awake()
	{
		if (null != m_renderPlane)
		{
			m_renderPlane.SetActiveRecursively(false);
		}

		if (null != m_fadeScreenMaterial)
		{
			// The tint alpha starts at 0 so the fade overlay stays invisible until UpdateFade
			// raises it.
			Color c = m_fadeScreenMaterial.GetColor("_TintColor");
			c.a = 0;
			m_fadeScreenMaterial.SetColor("_TintColor", c);
		}

		m_isLoaded = false;
		m_movieTexture = GetComponent<MobileMovieTexture>();
		// Without the texture component, Awake returns here: the plane is not sized, no audio
		// source is added and playback never starts.
		if (null == m_movieTexture)
		{
			Dbg.LogError( "MovieManager: m_movieTexture is null", Dbg.NBLogType.COMMON_ERROR );
			return;
		}
		m_movieTexture.onFinished += OnFinished;
		
		Vector2 renderSize = new Vector2( camera.aspect * camera.orthographicSize * 2, camera.orthographicSize * 2 );
		if (null != m_renderPlane)
		{			
			float aspect = 1.775f;
			float width = 0;
			float height = 0;
			// The plane is fitted to a 1.775 aspect. Screens wider than that are sized by height,
			// narrower ones by width. Example: aspect 2 with orthographicSize 5 gives renderSize
			// (20, 10), height (10 + 5) * 0.1 = 1.5 and width 2.6625, so Ceil and Floor give a
			// scale of (3, 1, 1).
			if (camera.aspect > (aspect))
			{
				height= (renderSize.y + 5 ) * 0.1f;
				width = height * aspect;

			}
			else
			{
				width = (renderSize.x + 5 ) * 0.1f;
				height = width / aspect;
			}
			m_renderPlane.transform.localScale = new Vector3( Mathf.Ceil( width ),1, Mathf.Floor( height ) );
		}

		if (null != m_subtitleLabel)
		{
			Vector3 v = m_subtitleLabel.transform.localPosition;
			v.x = 0;
			// The label is lifted by half the gap between the view height and the plane height
			// (scale.z times 10), plus 12. In the example above, (10 - 10) * 0.5 = 0, so y is 12
			// and lineWidth is 3 * 9 = 27.
			v.y = Mathf.Max( 0f, (renderSize.y - m_renderPlane.transform.localScale.z * 10f) * 0.5f );
			v.y += 12;
			m_subtitleLabel.transform.localPosition = v;
			m_subtitleLabel.lineWidth = (int)(m_renderPlane.transform.localScale.x * 9);
		}

		// The audio source must exist before Play, because Play assigns its clip and
		// PlayIntroMovie starts it.
		m_audioSource = gameObject.AddComponent<AudioSource>();
		//Since there's something strange when playing the iPad clips, low quality clips are only used on this platform
		if( GameManager.qualitySetting == GameManager.QualitySetting.Low )
		{
			Play( "OP_Low" );
		}
		else
		{
			Play( "OP" );
		}
	}

	// Use this for initialization
	void Start()
	{
	}

	void OnFinished( MobileMovieTexture sender )
	{
		if( null != m_endCallBack )
		{
			m_endCallBack();
		}
		
		if( null != sender )
		{
			Dbg.Log( sender.Path + " has finished ", Dbg.NBLogType.COMMON_LOG );
		}
	}

	/// <summary>
	/// Loads the subtitle.
	/// </summary>
	/// <returns><c>true</c>, if subtitle was loaded, <c>false</c> otherwise.</returns>
	/// <param name="filename">Filename.</param>
	public bool LoadSubtitle( string filename )
	{
		// Store the file name
		m_subtitleName = filename;

		// Get subtitle parameters
		NBBinaryFormat task = SingletonComponent<ParameterManager>.Instance.GetParametersFor(m_subtitleName);
		if (Dbg.Assert(task != null, "LoadSubtitle:" + m_subtitleName + " is not exist!" ))
		{
			return false;
		}

		// Initialize storages
		m_subtitleList = new SubtitleTime[ task.RowsNames.Count ];

		// Read parameters
		foreach( string name in task.RowsNames )
		{
			float start = task.GetDataGeneric<float>(name, "STARTTIME");
			float end = task.GetDataGeneric<float>(name, "ENDTIME");
			string value = task.GetData(name, "WORDS");
			string str = SingletonComponent<NBLocalization>.Instance.Get(value);
			var st = new SubtitleTime(start, end, str);
			// Rows are stored at the index given by their name, so names must run from "0" to
			// count - 1. Any other name makes int.Parse or the array index throw. WORDS holds a
			// localization key that is translated here.
			m_subtitleList[ int.Parse( name ) ] = st;
		}

		//Success
		return true;
	}

	public bool Play( string filename )
	{
		m_movieName = filename;

		string moviePath = GetMoviePath(filename);
		bool isExist = true;
		if (!isExist)
		{
			Dbg.LogError( "PlayMove fail: " + moviePath + " is not exist!", Dbg.NBLogType.COMMON_ERROR );//LOC_SWN
			OnFinished( null );
			return false;
		}

		if( null != SingletonComponent<ParameterManager>.Instance )
		{
			LoadSubtitle( filename );//LOC_SWN
		}
		m_audioSource.clip = Resources.Load( m_movieSound ) as AudioClip;
		PlayIntroMovie();
		return true;
	}

	string GetMoviePath(string p_fileName)
	{
        return "Movies/" + p_fileName + ".ogg";
	}

	void PlayIntroMovie()
	{
		m_movieTexture.Path = GetMoviePath( m_movieName );
		m_movieTexture.Play();
		m_audioSource.Play();

		m_isLoaded = true;
		m_isPlaying = true;
		m_time = 0;
		m_subtitleIndex = 0;
		if (null != m_renderPlane)
		{
			m_renderPlane.SetActiveRecursively(true);
		}
	}

	/// <summary>
	/// With fade, audio and m_isPlaying are left running so Update can drive UpdateFade. Without
	/// fade, both stop at once.
	/// </summary>
	public void Stop(bool fade = true)
	{
		m_movieTexture.Stop();
		m_isFadeout = fade;

		if( !fade )
		{
			if( m_audioSource )
			{
				m_audioSource.Stop();
			}
		
			m_isPlaying = false;
		}
	}

	// Update is called once per frame
	void Update()
	{
		//if done movie auto stop
		if( m_movieTexture && m_isLoaded )
		{
			if( !m_movieTexture.isPlaying )
			{
				Stop();
			}
		}

		if( !m_isPlaying )
		{
			return;
		}

		if( m_isFadeout )
		{
			UpdateFade();
		}

		m_time += Time.deltaTime;

		if( null==m_subtitleList )
		{
			m_currString = "No Subtitle loaded.";
			return;
		}

		// Display subtitle
		if( 0==m_subtitleIndex || m_time>=m_subtitleList[ m_subtitleIndex-1 ].endTime )
		{
			m_currString = string.Empty;
		}
		else
		{
			m_currString = m_subtitleList[ m_subtitleIndex-1 ].subtitleString;
		}

		if( m_subtitleIndex >= m_subtitleList.Length )
		{
			return;
		}

		// Advances past each entry whose start has passed. Example with entries 0 (1–3 s) and 1
		// (4–6 s): at 1.5 s the index goes from 0 to 1 and breaks at Length - 1, so entry 0 shows
		// until 3 s. At 4.5 s the index becomes 2, entry 1 then shows until 6 s, and the Length
		// check above skips this search from then on.
		while( m_time > m_subtitleList[ m_subtitleIndex ].startTime )
		{
			m_subtitleIndex++;
			if( m_subtitleIndex >= m_subtitleList.Length-1 )
			{
				break;
			}
		}
	}

	void UpdateFade()
	{
		if( !m_isFadeout )
		{
			return;
		}

		// Example with m_fadeoutTime 1: after 0.25 s the tint alpha is 0.25 and the volume 0.75.
		// The end check comes before the division, so a fade time of 0 ends the movie on the first
		// frame.
		m_currFadeTime += Time.deltaTime;
		if( m_currFadeTime >= m_fadeoutTime )
		{
			m_currFadeTime = m_fadeoutTime;
			if( m_audioSource )
			{
				m_audioSource.Stop();
			}
			m_isPlaying = false;
			return;
		}

		if( null == m_fadeScreenMaterial )
		{
			return;
		}

		float ratio = m_currFadeTime / m_fadeoutTime;
		if (ratio > 1)
		{
			ratio = 1;
		}
		Color c = m_fadeScreenMaterial.GetColor("_TintColor");
		c.a = ratio;
		m_fadeScreenMaterial.SetColor("_TintColor", c);
		if( m_audioSource )
		{
			m_audioSource.volume = 1f - ratio;
		}
	}

	/// <summary>
	/// The label is written here rather than in Update. Without a movie texture, nothing is
	/// written.
	/// </summary>
	void OnGUI()
	{
		if (null == m_movieTexture)
		{
			return;
		}
		
		if (null != m_subtitleLabel)
		{
			m_subtitleLabel.text = m_currString;
		}
	}
}
