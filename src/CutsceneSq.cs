/*
 * Base for timed cutscene sequences: PlayNextSequence fires once per m_sequenceTime entry as
 * elapsed time passes it. Play, or the CUTSCENE_PLAYER_BEGIN message, resets the clock and enables
 * the component. Update advances time and index, and OnDisable rewinds both. Subclasses override
 * the virtual hooks; the enable and disable event hooks are empty here.
 */
using UnityEngine;

public class CutsceneSq : MonoBehaviour
{
	public bool m_loop;

	/// <summary>
	/// Threshold times in seconds, expected in ascending order because the index only moves
	/// forward.
	/// </summary>
	public float[] m_sequenceTime;

	protected int m_index;

	protected float m_time;

	public CutsceneSq()
	{
	}

	public virtual void Awake()
	{
		Messenger.AddListener(CutsceneMessage.CUTSCENE_PLAYER_BEGIN, new Callback(this.OnBeginPlay));
		Messenger<GameObject>.AddListener(CutsceneMessage.CUTSCENE_EVENT_ENABLED, new Callback<GameObject>(this.OnCutsceneEnabled));
		Messenger<GameObject>.AddListener(CutsceneMessage.CUTSCENE_EVENT_DISABLED, new Callback<GameObject>(this.OnCutsceneDisabled));
	}

	protected virtual void OnDestroy()
	{
		Messenger.RemoveListener(CutsceneMessage.CUTSCENE_PLAYER_BEGIN, new Callback(this.OnBeginPlay));
		Messenger<GameObject>.RemoveListener(CutsceneMessage.CUTSCENE_EVENT_ENABLED, new Callback<GameObject>(this.OnCutsceneEnabled));
		Messenger<GameObject>.RemoveListener(CutsceneMessage.CUTSCENE_EVENT_DISABLED, new Callback<GameObject>(this.OnCutsceneDisabled));
	}

	protected virtual void OnEnable()
	{
		// A component left enabled without sequence times turns itself off right away.
		if (!this.CanPlay())
		{
			base.enabled = false;
		}
	}

	protected virtual void OnDisable()
	{
		// Rewinding here makes the next enable start from the first entry.
		this.m_index = 0;
		this.m_time = 0f;
	}

	protected virtual void OnBeginPlay()
	{
		this.Play();
	}

	protected virtual void OnCutsceneEnabled(GameObject p_obj)
	{
	}

	protected virtual void OnCutsceneDisabled(GameObject p_obj)
	{
	}

	public virtual bool CanPlay()
	{
		return this.m_sequenceTime != null;
	}

	public void Play()
	{
		if (!this.CanPlay())
		{
			Dbg.LogWarn("There's some invalid parameter.", Dbg.NBLogType.COMMON_WARNING);
			base.enabled = false;
			return;
		}
		this.m_time = 0f;
		this.m_index = 0;
		base.enabled = true;
		this.OnBeginSequence();
	}

	protected virtual void OnBeginSequence()
	{
	}

	protected virtual void PlayNextSequence(int p_index)
	{
	}

	protected virtual void Update()
	{
		if (!this.CanPlay())
		{
			base.enabled = false;
			return;
		}
		this.m_time += Time.deltaTime;
		// After the last entry, when not looping, the clock keeps running but nothing more fires.
		if (this.m_index >= this.m_sequenceTime.Length)
		{
			return;
		}
		// The while loop lets several entries fire in one long frame. For example, times {0.1,
		// 0.2} and a first frame of 0.25 s fire indices 0 and 1 together.
		while (this.m_time > this.m_sequenceTime[this.m_index])
		{
			this.PlayNextSequence(this.m_index);
			if (++this.m_index >= this.m_sequenceTime.Length)
			{
				// Looping restarts at index 0 with time 0, and the break leaves the next pass to a
				// later frame.
				if (this.m_loop)
				{
					this.m_time = 0f;
					this.m_index = 0;
				}
				break;
			}
		}
	}

	/// <summary>
	/// This handler and the ones below have empty bodies, so calling them does nothing.
	/// </summary>
	private void OnWindUp(string p_param)
	{
	}

	private void OnDamageWindow()
	{
	}

	private void OnWindDown()
	{
	}

	private void OnPerfectDodgeWindowStart()
	{
	}

	private void OnDodgeWindowStart()
	{
	}

	private void OnDodgeWindowEnd()
	{
	}

	private void EnableTrailRenderer()
	{
	}

	private void OnAttackEnd()
	{
	}

	private void OnTrailStart()
	{
	}

	private void OnTrailEnd()
	{
	}
}
