using UnityEngine;
using System.Collections;

/// <summary>
/// Particle system controller
/// </summary>
public class ParticleSystemController : MonoBehaviour
{	
	/// <summary>
	/// Play the particles automatically on start
	/// </summary>
	public bool playOnStart = false;
	
	/// <summary>
	/// particle systems from all the children
	/// </summary>
	private ParticleSystem[] m_ps;
	
	/// <summary>
	/// Legacy particle emitters
	/// </summary>
	private ParticleEmitter[] m_legacyEmitters;
	
	/// <summary>
	/// Unity's awake function.
	/// Get the children on awake
	/// </summary>
	private void Awake() 
	{
		// Passing true also collects systems on inactive children, so OnPlay can reactivate them
		// later. Legacy emitters are collected without that flag, so emitters on inactive children
		// are skipped.
		m_ps = gameObject.GetComponentsInChildren<ParticleSystem>(true);	
		m_legacyEmitters = gameObject.GetComponentsInChildren<ParticleEmitter>();
		// Update only runs while enabled. A controller that does not play on start stays disabled,
		// so its IsAlive check waits until Play.
		if(!playOnStart)
		{
			enabled = false;
		}
		else
		{
			enabled = true;
		}
	}
	
	/// <summary>
	/// Unity's start function
	/// Emit on start
	/// </summary>
	private void Start()
	{
		if(playOnStart)
		{
			Play();
		}
	}
	
	/// <summary>
	/// Play the particles
	/// </summary>
	public void Play() 
	{
		if(m_ps == null)
			return;
		
		if(!gameObject.active)
			gameObject.active = true;

		// Switching enabled from off to on raises OnEnable, so that handler runs before OnPlay is
		// started below.
		enabled = true;
		
		StartCoroutine(OnPlay());
	}
	
	/// <summary>
	/// Stop the particles
	/// </summary>
	public void Stop(bool p_smooth = true) 
	{
		if(m_ps == null)
			return;
		
		foreach (ParticleSystem p in m_ps)
		{
			if(p == null)
				continue;
			
			p.Stop();
			
			if( p.gameObject.animation != null )
				p.gameObject.animation.enabled = false;
			
			// A non-smooth stop deactivates the objects and cuts live particles at once. A smooth
			// stop leaves emitted particles to die out on their own.
			if(!p_smooth)
				p.gameObject.SetActiveRecursively(false);
		}
		
		foreach(ParticleEmitter e in m_legacyEmitters)
		{
			if(e == null)
				continue;
			
			e.emit = false;
			e.ClearParticles();
		}
		
		enabled = false;
	}
	
	/// <summary>
	/// Pause the particles
	/// </summary>
	public void Pause(bool p_pause) 
	{
		if(m_ps == null)
			return;
		
		foreach (ParticleSystem p in m_ps)
		{
			if(p == null)
				continue;
			
			if(p_pause)
				p.Pause();
			else
				p.Play();
			
			if( p.gameObject.animation != null )
				p.gameObject.animation.enabled = !p_pause;
		}
	}
	
	/// <summary>
	/// Check if the particles are playing or not
	/// </summary>
	/// <returns>
	/// A <see cref="System.Boolean"/>
	/// </returns>
	public bool IsPlaying()
	{
		if(m_ps == null)
			return false;
			
		foreach (ParticleSystem p in m_ps) 
		{
			if(p != null && p.isPlaying)
			{
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Check if the particles are paused or not
	/// </summary>
	/// <returns>
	/// A <see cref="System.Boolean"/>
	/// </returns>
	public bool IsPaused()
	{
		if(m_ps == null)
			return false;
		
		// This is true whenever no system is playing. That includes fully stopped systems and an
		// empty list, not only paused ones.
		foreach (ParticleSystem p in m_ps)
		{
			if(p != null && p.isPlaying) {
				return false;
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Check if the particle are done playing and fading out
	/// </summary>
	/// <returns>
	/// A <see cref="System.Boolean"/>
	/// </returns>
	public bool IsAlive()
	{
		if(m_ps == null)
			return false;
		
		foreach (ParticleSystem p in m_ps)
		{
			if(p != null && p.IsAlive()) {
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Unity's OnEnable function
	/// </summary>
	private void OnEnable()
	{
		if( playOnStart )
			Play();
	}
	
	/// <summary>
	/// Unity's OnDisable function
	/// </summary>
	private void OnDisable()
	{
		// Disabling always stops smoothly, and Update's own Stop(false) disables through here too.
		Stop();
	}
	
	/// <summary>
	/// Clear all particles immediately.
	/// </summary>
	public void Clear() 
	{	
		foreach (ParticleSystem p in m_ps) 
		{
			p.Clear();
		}
	}
	
	/// <summary>
	/// Simulate fast-forwards all particle systems by *time* seconds.
	/// </summary>
	/// <param name='p_t'>
	/// P_t.
	/// </param>
	public void Simulate(float p_t)
	{	
		foreach(ParticleSystem p in m_ps)
		{
			p.Simulate( p_t );
		}
	}
	
	/// <summary>
	/// Play particles
	/// </summary>
	/// <returns></returns>
	IEnumerator OnPlay()
	{
		foreach (ParticleSystem ps in m_ps)
		{
			if(ps == null)
				continue;
			
			ps.Play();
			// This reactivates objects that a non-smooth Stop deactivated.
			ps.gameObject.SetActiveRecursively(true);

			if( ps.gameObject.animation != null)
				ps.gameObject.animation.enabled = true;
		}
		
		foreach(ParticleEmitter e in m_legacyEmitters)
		{
			if(e == null)
				continue;
			
			e.emit = true;
			e.Emit();
		}
		
		yield break;
	}

	/// <summary>
	/// Update the instance.
	/// </summary>
	void Update()
	{
		// Once every system has finished, the controller stops itself, deactivates the objects and
		// disables this Update.
		if( IsAlive() == false )
		{
			Stop(false);
		}
	}
}
