/*
 * Flame effect that stays hidden until Burn shows it, plays its child particle systems and tints
 * the _Color of targetRenderers with m_color. OnBurnOut stops the particles and sets that colour
 * to white. Awake clears targetRenderers and deactivates the hierarchy, so callers assign
 * targetRenderers after Awake and before Burn. FindOrCreateFlameFx reuses an effect found under a
 * root or instantiates one from a prefab.
 */
using System;
using UnityEngine;

public class FlameFx : MonoBehaviour
{
	protected ParticleSystem[] m_flameParticles;

	public Color m_color = Color.white;

	public FlameFx()
	{
	}

	/// <summary>
	/// Writable from outside but read only by Burn and OnBurnOut.
	/// </summary>
	public Renderer[] targetRenderers
	{
		private get;
		set;
	}

	private void Awake()
	{
		this.targetRenderers = null;
		this.m_flameParticles = base.gameObject.GetComponentsInChildren<ParticleSystem>(true);
		for (int i = 0; i < this.m_flameParticles.Length; i++)
		{
			this.m_flameParticles[i].Stop();
			// With playOnAwake off, activating the hierarchy in Burn does not start the particles
			// by itself.
			this.m_flameParticles[i].playOnAwake = false;
		}
		base.enabled = false;
		base.gameObject.SetActiveRecursively(false);
	}

	public virtual void Burn()
	{
		base.gameObject.SetActiveRecursively(true);
		for (int i = 0; i < this.m_flameParticles.Length; i++)
		{
			this.m_flameParticles[i].Play();
		}
		if (this.targetRenderers != null)
		{
			for (int j = 0; j < this.targetRenderers.Length; j++)
			{
				// .material gives each renderer its own instance, so the tint does not spread to
				// other objects that share the asset.
				Material material = this.targetRenderers[j].material;
				if (material.HasProperty("_Color"))
				{
					material.SetColor("_Color", this.m_color);
				}
			}
		}
		base.enabled = true;
	}

	public virtual void OnBurnOut()
	{
		for (int i = 0; i < this.m_flameParticles.Length; i++)
		{
			this.m_flameParticles[i].Stop();
		}
		if (this.targetRenderers != null)
		{
			for (int j = 0; j < this.targetRenderers.Length; j++)
			{
				Material material = this.targetRenderers[j].material;
				if (material.HasProperty("_Color"))
				{
					// Sets white, not whatever colour the material had before Burn.
					material.SetColor("_Color", Color.white);
				}
			}
		}
		base.enabled = false;
	}

	/// <summary>
	/// Returns the first T under p_root. Otherwise it instantiates p_prefab, without parenting it
	/// to p_root, and returns its T. If the prefab has no T, the instance is destroyed and null is
	/// returned.
	/// </summary>
	public static T FindOrCreateFlameFx<T>(GameObject p_root, GameObject p_prefab) where T : FlameFx
	{
		T flameFx = p_root.GetComponentInChildren<T>();
		if (null == flameFx)
		{
			GameObject instance = (GameObject)UnityEngine.Object.Instantiate(p_prefab);
			flameFx = instance.GetComponent<T>();
			if (null == flameFx)
			{
				UnityEngine.Object.Destroy(instance);
			}
		}
		return flameFx;
	}
}
