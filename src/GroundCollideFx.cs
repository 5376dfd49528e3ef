/*
 * Reacts to trigger contact from colliders tagged MonsterFoot. It spawns a dust prefab at that
 * collider's centre unless quality is Low, and plays a step-sound playlist. Awake caches the
 * SoundManager and disables the component, which does not stop Unity from sending trigger
 * messages.
 */
using System;
using UnityEngine;

public class GroundCollideFx : MonoBehaviour
{
	public GameObject m_fxFootDustPrefab;

	protected SoundManager m_sounMgr;

	public string m_stepSoundFx = "list_mob12_dust";

	public GroundCollideFx()
	{
	}

	protected void Awake()
	{
		this.m_sounMgr = SingletonComponent<SoundManager>.Instance;
		base.enabled = false;
	}

	protected virtual void OnTriggerEnter(Collider p_other)
	{
		if (p_other.tag == "MonsterFoot")
		{
			this.OnMonsterStep(p_other);
		}
	}

	protected void OnMonsterStep(Collider p_other)
	{
		if (this.m_fxFootDustPrefab != null && GameManager.qualitySetting != GameManager.QualitySetting.Low)
		{
			GameObject dust = (GameObject)UnityEngine.Object.Instantiate(this.m_fxFootDustPrefab);
			if (dust != null)
			{
				// The dust is placed at the foot collider's bounds centre and is not parented, so
				// it stays where the step landed.
				dust.transform.position = p_other.bounds.center;
			}
		}
		if (this.m_sounMgr != null && !string.IsNullOrEmpty(this.m_stepSoundFx))
		{
			this.m_sounMgr.PlayPlaylist(this.m_stepSoundFx, 0.5f);
		}
	}
}
