using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class is a game object handler class that player the timeline script event, such anim playback, partile play, show or hide a game object
/// </summary>
public class CutscenePlayer : MonoBehaviour 
{
	/// <summary>
	/// Reference to the cutscene event scripts
	/// </summary>
	[SerializeField]
	public List<CutsceneEvent>		m_events = new List<CutsceneEvent>();
	
	/// <summary>
	/// List of animation states that are currently playing
	/// </summary>
	private List<AnimationState>	m_playingAnimations = new List<AnimationState>();

	// Cached global variables
	private float					m_time;
	/// <summary>
	/// Index into m_events of the first event not yet fired; only moves forward, so each event
	/// fires at most once per Play.
	/// </summary>
	private int						m_nextEvent;
	
	/// <summary>
	/// Maximum duration time of the cutscene
	/// </summary>
	public float					totalPlayTime;

	private bool					m_pause;
	
	/// <summary>
	/// Cutscene's background object reference
	/// </summary>
	private GameObject				m_cutsceneBg;
	private GameObject[]			m_backgrounds;
	private bool					m_canFadeOut = true;
	private float					m_fadeTime = 1.0f;
	
	public List<CutsceneEvent>		Events	{ get { return m_events; } }
	/// <summary>
	/// Determines the playback is paused
	/// </summary>
	public bool						Pause
	{
		get { return m_pause; }
		set 
		{ 
			// Pausing sets every tracked animation state to speed 0 and resuming sets it back to
			// 1, so any other speed set on them is lost.
			float speed = value ? 0.0f : 1.0f;
			for (int i = 0; i < m_playingAnimations.Count; ++i)
			{
				if (m_playingAnimations[i] != null)
				{
					m_playingAnimations[i].speed = speed;
				}
			}
			for (int i = 0; i < transform.childCount; ++i)
			{
				// Children handle pausing through a "Pause" message; children without a receiver
				// are skipped.
				transform.GetChild(i).gameObject.BroadcastMessage("Pause", value, SendMessageOptions.DontRequireReceiver);
			}
			m_pause = value; 
		}
	}
	
	/// <summary>
	/// Add new event into the event list. The events always sorted automatically
	/// </summary>
	/// <param name="p_event">
	/// The new event to be added <see cref="CutsceneEvent"/>
	/// </param>
	public void AddEvent(CutsceneEvent p_event)
	{
		int index = 0;
		// Scans from the end and inserts before the last event that the new one sorts below, which
		// keeps the list ordered when it already was.
		for (index = m_events.Count - 1; index >= 0; --index)
		{
			if (p_event.CompareTo(m_events[index]) < 0)
			{
				m_events.Insert(index, p_event);
				break;
			}
		}
		// The index only reaches -1 when no insert happened, in which case the event is appended
		// to the end.
		if (index < 0)
		{
			m_events.Add(p_event);
		}
	}
	
	/// <summary>
	/// Remove the event from event list
	/// </summary>
	/// <param name="p_event">
	/// The event to be removed <see cref="CutsceneEvent"/>
	/// </param>
	public void RemoveEvent(CutsceneEvent p_event)
	{
		m_events.Remove(p_event);
	}
	
	/// <summary>
	/// Play the cutscene
	/// </summary>
	public void Play()
	{
		if (enabled)
		{
			// Restarting a running cutscene first hides its children and removes any
			// CutsceneTimeScaleSq.
			Stop();
		}
		m_nextEvent = 0;
		m_time = 0.0f;
		m_playingAnimations.Clear();			
		
		this.FadeIn();
		
		ShowCinematicBar(true);
		m_canFadeOut = true;
		
		// With no events the player stays disabled, so FixedUpdate never runs, the fade-out never
		// starts and the finish message is never sent.
		if (m_events.Count > 0)
		{
			// Sorting here keeps the time scan in FixedUpdate correct even when m_events was
			// edited directly rather than through AddEvent.
			m_events.Sort();
			enabled = true;
			Time.timeScale = 1.0f;
			
			Messenger.Invoke(CutsceneMessage.CUTSCENE_PLAYER_BEGIN);
		}
	}
	
	/// <summary>
	/// Stop the cutscene
	/// </summary>
	public void Stop()
	{
		for (int i = 0; i < transform.childCount; ++i)
		{
			GameObject child = transform.GetChild(i).gameObject;
			child.SetActiveRecursively(false);
		}		
		CutsceneTimeScaleSq timeScaleSq = gameObject.GetComponent<CutsceneTimeScaleSq>();
		if (timeScaleSq != null)
		{
			Destroy(timeScaleSq);
		}
		enabled = false;
	}

	/// <summary>
	/// Hide every other background object except the cutscene background
	/// </summary>
	private void OnEnable()
	{ 
		// The player's own background is the first transform under it tagged "Background"; all
		// other objects with that tag are hidden while it plays.
		Func<Transform, object, bool> p_backgroundCondition = (Transform current, object param) =>
		{
			return current.tag == "Background";
		};
		
		Transform cutsceneBgTrans = gameObject.transform.Iterate(p_backgroundCondition);
		
		if(null != cutsceneBgTrans)
		{
			m_cutsceneBg = cutsceneBgTrans.gameObject;
			m_backgrounds = GameObject.FindGameObjectsWithTag("Background");
					
			for(int i=0; i<m_backgrounds.Length; i++)
			{
				if(m_cutsceneBg != m_backgrounds[i])
				{
					m_backgrounds[i].SetActiveRecursively(false);
				}
			}
		}
	}
	
	/// <summary>
	/// Show every other background after the cutscene is done
	/// </summary>
	private void OnDisable()
	{
		// m_backgrounds is only filled when a cutscene background was found, so this null check
		// also covers the array.
		if(null != m_cutsceneBg)
		{
			for(int i=0; i<m_backgrounds.Length; i++)
			{
				if(m_cutsceneBg != m_backgrounds[i] && null != m_backgrounds[i])
				{
					m_backgrounds[i].SetActiveRecursively(true);
				}
			}			
		}
	}

	/// <summary>
	/// Initialize Cutscene Player automatically when the Start() callback is invoked
	/// </summary>
	private void Start()
	{
		Play();	
	}
	
	/// <summary>
	/// Playback update per frame
	/// </summary>
	private void FixedUpdate()
	{
		if (m_pause) { return; }

		// Time.deltaTime inside FixedUpdate returns the fixed step, so the cutscene clock advances
		// in fixed steps scaled by Time.timeScale.
		m_time += Time.deltaTime;
		
		for (int i = 0; i < m_playingAnimations.Count; ++i)
		{
			if (m_playingAnimations[i] == null || m_playingAnimations[i].normalizedTime >= 1.0f)
			{
				m_playingAnimations.RemoveAt(i);
			}
		}
		// Fires every event whose time has been reached this step; several events with the same
		// time all fire in one step, in list order.
		for (int i = m_nextEvent; i < m_events.Count; ++i)
		{
			CutsceneEvent e = m_events[m_nextEvent];
			if (e.time > m_time) { break; }
			
			// Events whose actor is not a direct child by that name are skipped but still counted
			// as fired.
			Transform actor = transform.FindChild(e.actor);
			ParticleSystemController[] pSystems = null;			
			if (actor != null)
			{
				switch (e.action)
				{
				case CutsceneEvent.Action.Acitvate:
					actor.gameObject.SetActiveRecursively(true);					
					Messenger<GameObject>.Invoke(CutsceneMessage.CUTSCENE_EVENT_ENABLED, actor.gameObject);
					
					// Particle controllers under a newly activated actor are stopped, so they only
					// play through an explicit PlayParticle event.
					pSystems = actor.GetComponentsInChildren<ParticleSystemController>();
					for (int j = 0; j < pSystems.Length; ++j) { pSystems[j].Stop(true); }					
					
					Dbg.Log("Cutscene Enabled: " + actor.gameObject.name, Dbg.NBLogType.COMMON_LOG);
					break;
				case CutsceneEvent.Action.Deacitvate:
					Messenger<GameObject>.Invoke(CutsceneMessage.CUTSCENE_EVENT_DISABLED, actor.gameObject);					
					actor.gameObject.SetActiveRecursively(false);
					Dbg.Log("Cutscene Disabled: " + actor.gameObject.name, Dbg.NBLogType.COMMON_LOG);
					break;
				case CutsceneEvent.Action.PlayAnim:
					m_playingAnimations.Add(actor.animation.CrossFadeQueued(e.stringParam, 0.0f, QueueMode.PlayNow));
					break;
				case CutsceneEvent.Action.PlayParticle:
					// Passing true also finds inactive controllers, so a PlayParticle event can
					// reach effects under hidden children.
					pSystems = actor.GetComponentsInChildren<ParticleSystemController>(true);
					for (int j = 0; j < pSystems.Length; ++j)
					{
						if (pSystems[j].name == e.stringParam)
						{
							pSystems[j].Play();
						}
					}
					break;
				case CutsceneEvent.Action.StopParticle:
					pSystems = actor.GetComponentsInChildren<ParticleSystemController>();
					for (int j = 0; j < pSystems.Length; ++j)
					{
						if (pSystems[j].name == e.stringParam)
						{
							pSystems[j].Stop(true);
						}
					}
					break;
				}
			}
			
			m_nextEvent++;
		}
		
		// Fade-out starts m_fadeTime before the end, e.g. at 9 s of a 10 s cutscene with the
		// default 1 s fade, so the screen is covered when playback ends.
		if(m_canFadeOut && m_time > (totalPlayTime - m_fadeTime))
		{
			FadeOut();
			ShowCinematicBar(false);
			
			m_canFadeOut = false;
		}
		
		if (m_time >= totalPlayTime)
		{
			// The finish message goes out before Stop so listeners run while the cutscene children
			// are still active.
			Messenger.Invoke(CutsceneMessage.CUTSCENE_PLAYER_FINISH);
			Stop();
			this.FadeIn();
			m_canFadeOut = true;
		}
	}
	
	/// <summary>
	/// Fade in animation to hide the screen before starting cutscene playback
	/// </summary>
	protected void FadeIn()
	{
		if(SingletonComponent<FaderGui>.Instance && m_fadeTime != 0.0f)
		{
			SingletonComponent<FaderGui>.Instance.FadeIn(new Color(0.0f, 0.0f, 0.0f, 1.0f), m_fadeTime);
		}
	}
	
	/// <summary>
	/// Show the screen (fade out this screen) after cutscene stops playing
	/// </summary>
	protected void FadeOut()
	{
		if(SingletonComponent<FaderGui>.Instance && m_fadeTime != 0.0f)
		{
			SingletonComponent<FaderGui>.Instance.FadeOut(new Color(0.0f, 0.0f, 0.0f, 1.0f), m_fadeTime);
		}
	}
	
	/// <summary>
	/// Show the cinematic bar (black bar) or not
	/// </summary>
	protected void ShowCinematicBar(bool p_show)
	{
		if(BattleScreenUI.Instance != null)
		{
			BattleScreenUI.Instance.EnableCinematicBar(p_show, m_fadeTime);
		}	
	}
}
