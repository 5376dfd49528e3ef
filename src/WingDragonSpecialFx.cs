/*
 * Plays the wing dragon fireball's effects in response to four named Messenger events, each
 * carrying the Transform at which to place the effect. Hit and delayed explosions each reuse one
 * instance created in Start, while ground explosions and shock-wave lights create a new object per
 * event. OnDestroy destroys the reused instances and removes the same four listeners that Start
 * added.
 */
using UnityEngine;

/// <summary>
/// Special fx for WingDragon include shock light, ground fire.
/// </summary>
public class WingDragonSpecialFx : MonsterSpecialFx {
	public GameObject			m_GroundExplosion_Prefab;
	public GameObject			m_HitExplosion_Prefab;
	public SelfDestroy			m_FlyShockWaveLight_Prefab;
	public GameObject			m_DelayExplosion_Prefab;
	
	private GameObject			m_HitExplosionInstance;
	private GameObject			m_DelayExplosionInstance;
	
	protected override void Start()
	{
		base.Start();
		m_HitExplosionInstance = Instantiate( m_HitExplosion_Prefab ) as GameObject;
		m_DelayExplosionInstance = Instantiate( m_DelayExplosion_Prefab ) as GameObject;
		
		// The reused instances wait far below the scene origin until their first event moves them.
		m_HitExplosionInstance.transform.position = new Vector3(0, -10000, 0);
		m_DelayExplosionInstance.transform.position = new Vector3(0, -10000, 0);
		
		Messenger<Transform>.AddListener("fireball_PlayGroundExplosion", PlayGroundExplosion);
		Messenger<Transform>.AddListener("fireball_PlayHitExplosion", PlayHitExplosion);
		Messenger<Transform>.AddListener("fireball_PlayDelayExplosion", PlayDelayExplosion);
		Messenger<Transform>.AddListener("fireball_PlayShockWaveLight", PlayShockWaveLight);
	}
	
	protected override void OnDestroy()
    {
        base.OnDestroy();
		
		Destroy(m_HitExplosionInstance);
		Destroy(m_DelayExplosionInstance);
		
		// Removal uses the same event names and handlers as Start, so the messenger no longer
		// calls into this destroyed object.
		Messenger<Transform>.RemoveListener("fireball_PlayGroundExplosion", PlayGroundExplosion);
		Messenger<Transform>.RemoveListener("fireball_PlayHitExplosion", PlayHitExplosion);
		Messenger<Transform>.RemoveListener("fireball_PlayDelayExplosion", PlayDelayExplosion);
		Messenger<Transform>.RemoveListener("fireball_PlayShockWaveLight", PlayShockWaveLight);
    }
	
	public void PlayHitExplosion(Transform trans)
	{
		if (Dbg.Assert(m_HitExplosionInstance != null , "WingDragonSpecialFx.PlayHitExplosion() don't have FXInstance"))
		{
			return;
		}
		// Detached first so that localPosition equals world position; a later call simply moves
		// the same instance again.
		m_HitExplosionInstance.transform.parent = null;
		m_HitExplosionInstance.transform.localPosition = trans.position;
		m_HitExplosionInstance.GetComponent<ParticleSystemController>().Play();
	}
	
	public void PlayDelayExplosion(Transform trans)
	{
		if (Dbg.Assert(m_DelayExplosionInstance != null , "WingDragonSpecialFx.PlayDelayExplosion() don't have FXInstance"))
		{
			return;
		}
		// Placed one unit above the target and parented to it, so the effect follows the target as
		// it moves.
		m_DelayExplosionInstance.transform.position = trans.position + new Vector3(0,1,0); 
		m_DelayExplosionInstance.transform.parent = trans;
		if (Dbg.Assert(m_DelayExplosionInstance.GetComponent<ParticleSystemController>() != null , "WingDragonSpecialFx.PlayDelayExplosion() can't get ParticleSystemController"))
		{
			return;
		}
		m_DelayExplosionInstance.GetComponent<ParticleSystemController>().Play();
	}
	
	public void PlayGroundExplosion(Transform trans )
	{
		if (Dbg.Assert(m_GroundExplosion_Prefab != null , "WingDragonSpecialFx.PlayGroundExplosion(): m_GroundExplosion_Prefab is null"))
		{
			return;
		}
		// A new instance is made on every call, and it is not destroyed here.
		GameObject		groundExplosion = Instantiate(m_GroundExplosion_Prefab) as GameObject;
		
		if (groundExplosion != null)
		{
			groundExplosion.transform.parent = null;
			groundExplosion.transform.localPosition = trans.position;
		}
	}
	
	public void PlayShockWaveLight( Transform trans )
	{
		if (Dbg.Assert(m_FlyShockWaveLight_Prefab != null , "WingDragonSpecialFx.PlayShockWaveLight() don't have FXInstance"))
		{
			return ;
		}
		GameObject 			ShockWaveLight = (Instantiate( m_FlyShockWaveLight_Prefab ) as SelfDestroy).gameObject;
		// Attached to this dragon's own transform rather than to the event's Transform, which this
		// method does not use.
		ShockWaveLight.transform.AttachTo( transform, TransformAttachMode.PARENT_ORIGIN );
	}
	
	public void PlayIntroShockWave()
	{
		if (Dbg.Assert(m_FlyShockWaveLight_Prefab != null , "WingDragonSpecialFx.PlayIntroShockWave() don't have FXInstance"))
		{
			return ;
		}
		
		SelfDestroy ShockWave = Instantiate( m_FlyShockWaveLight_Prefab ) as SelfDestroy;
		// NOTE: play this FX at its pelvis instead of its position in the scene
		Vector3 pos = transform.FindInHierarchy("Mob08 Pelvis").position;
		// Keeps the pelvis's horizontal position but drops the effect to y = 0.
		pos.y = 0;
		ShockWave.gameObject.transform.position = pos;
	}
}
