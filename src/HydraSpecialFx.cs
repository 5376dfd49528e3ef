/*
 * Renders the Hydra's per-head visual state in response to head messages. A head losing health is
 * tinted, a cut-off head turns into a fading wisp with a spiral effect, and a recovered head fades
 * back in on its original material. Awake finds the head meshes, neck bones, trails and HydraHead
 * components by hierarchy name, filling each array in left, right, middle order to match
 * HydraHead.HeadEnum. Start caches each head's default material, and LateUpdate compares against
 * it every frame to tell whether a head is still on its normal material.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HydraSpecialFx : MonsterSpecialFx
{
	// Editor Properties
	public Material m_wispMaterial;
	public GameObject m_fxSpiralPrefab;
	public Shader m_headWispFadeShader;
	
	public Shader m_headDefaultShader;
	public Shader m_headFadeShader;


	// Private Properties
	private enum Part
	{
		/// <summary>
		/// These values index m_partRenderers; the head values match HydraHead.HeadEnum, and the
		/// body sits last.
		/// </summary>
		HEAD_LEFT = 0,
		HEAD_RIGHT = 1,
		HEAD_MIDDLE = 2,
		BODY = 3,
	}

	/// <summary>
	/// Guards PlayExplosionEffect against running twice at once.
	/// </summary>
	bool m_coroutineRunning;

	/// <summary>
	/// Only the three heads are cached; the body keeps whatever material it has.
	/// </summary>
	Material[] m_defaultMaterials = new Material[3];

	Transform[] m_headMeshTransforms = new Transform[3];
	Transform[] m_headBoneTransforms = new Transform[3];
	TrailRenderer[] m_headTrails = new TrailRenderer[3];

	SkinnedMeshRenderer[] m_partRenderers = new SkinnedMeshRenderer[4];
	/// <summary>
	/// Per-head tint colors, rewritten in LateUpdate from each head's health.
	/// </summary>
	Color[] m_headColors = new Color[]{ Color.white, Color.white, Color.white };
	HydraHead[] m_heads = new HydraHead[3];
	ModelFader[] m_headFaders = new ModelFader[3];

	protected override void Awake()
	{
		base.Awake();

		Transform headFirst = transform.FindInHierarchy("Mob05_LHead");
		Transform headSecond = transform.FindInHierarchy("Mob05_RHead");
		Transform headThird = transform.FindInHierarchy("Mob05_MHead");
		Transform body = transform.FindInHierarchy("Mob05_Body");

		m_headMeshTransforms[0] = headFirst;
		m_headMeshTransforms[1] = headSecond;
		m_headMeshTransforms[2] = headThird;

		m_headBoneTransforms[0] = transform.FindInHierarchy("Mob05 Neck Left");
		m_headBoneTransforms[1] = transform.FindInHierarchy("Mob05 Neck Right");
		m_headBoneTransforms[2] = transform.FindInHierarchy("Mob05 Neck1");

		m_partRenderers[0] = headFirst.GetComponent<SkinnedMeshRenderer>();
		m_partRenderers[1] = headSecond.GetComponent<SkinnedMeshRenderer>();
		m_partRenderers[2] = headThird.GetComponent<SkinnedMeshRenderer>();
		m_partRenderers[3] = body.GetComponent<SkinnedMeshRenderer>();

		m_heads[0] = headFirst.GetComponent<HydraHead>();
		m_heads[1] = headSecond.GetComponent<HydraHead>();
		m_heads[2] = headThird.GetComponent<HydraHead>();

		for (int i = 0; i < 3; ++ i)
		{
			m_headTrails[i] = m_headBoneTransforms[i].GetComponentInChildren<TrailRenderer>();
		}

		Messenger<HydraHead.HeadEnum>.AddListener("hydra_head_hit", OnHeadHit);
		Messenger<HydraHead.HeadEnum>.AddListener("hydra_head_cut_off", OnHeadCuttOff);
		Messenger<HydraHead.HeadEnum>.AddListener("hydra_head_recover", OnHeadRecovered);
	}
	

	protected override void Start()
	{
		base.Start();

		for (int i = 0; i < 3; ++ i)
		{
			if (m_headMeshTransforms[i] != null)
			{
				// Heads fade as wisps through the wisp fade shader and its tint color until a
				// death cutscene or death switches them.
				m_headFaders[i] = m_headMeshTransforms[i].GetComponent<ModelFader>();
				if (m_headFaders[i] != null)
				{
					m_headFaders[i].fadeShader = m_headWispFadeShader;
					m_headFaders[i].colorPropertyName = "_TintColor";
				}
			}
			
			if (m_partRenderers[i] != null)
			{
				// Reading material gives each renderer its own instance; keeping that reference
				// lets LateUpdate detect when a head has been switched to the wisp material.
				m_defaultMaterials[i] = m_partRenderers[i].material;
			}
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		Messenger<HydraHead.HeadEnum>.RemoveListener("hydra_head_hit", OnHeadHit);
		Messenger<HydraHead.HeadEnum>.RemoveListener("hydra_head_cut_off", OnHeadCuttOff);
		Messenger<HydraHead.HeadEnum>.RemoveListener("hydra_head_recover", OnHeadRecovered);
	}

	public override void EnableTrailRenderer(string p_name)
	{
		// Find the head trail whose object name matches the requested name.
		int index = System.Array.FindIndex(m_headTrails, p_trail => p_trail != null && p_trail.name == p_name);
		// Names that match no head trail enable nothing, and a cut-off head's trail stays off.
		if (index >= 0)
		{
			if (!m_heads[index].IsCutOff)
			{
				base.EnableTrailRenderer(p_name);	
			}
		}
	}
	
	void OnHeadCuttOff(HydraHead.HeadEnum p_head)
	{
		// Swap Material
		SkinnedMeshRenderer renderer = m_partRenderers[(int) p_head];
		// The cut-off sequence applies the wisp material, scrolling UVs, a spiral effect on the
		// neck bone and a half-second fade to invisible, and turns the head's trail off.
		renderer.material = m_wispMaterial;
		
		// Reflesh to apply new material instantly, or the model will still rendered with the old material
		renderer.enabled = false;
		renderer.enabled = true;
		
		// Fade out head
		AnimatedUVs animatedUVs = m_headMeshTransforms[(int) p_head].GetComponent<AnimatedUVs>();
		animatedUVs.enabled = true;

		GameObject fxSpiral = Object.Instantiate(m_fxSpiralPrefab) as GameObject;
		fxSpiral.transform.parent = m_headBoneTransforms[(int) p_head];
		fxSpiral.transform.localPosition = new Vector3(-2.1f, 0.7f, 0.8f);
		fxSpiral.transform.localRotation = Quaternion.Euler(347f, 278f, 350f);

		m_headFaders[(int) p_head].Fade(1f, 0f, 0.5f, OnFadeOutDone);

		m_headTrails[(int) p_head].enabled = false;

		SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_mob5_head_death", 0.5f);
	}
	
	void OnHeadRecovered(HydraHead.HeadEnum p_head)
	{
		Transform head = m_headMeshTransforms[(int) p_head];
		ModelFader headFader = head.GetComponent<ModelFader>();
		AnimatedUVs animatedUVs = head.GetComponent<AnimatedUVs>();
		// Scrolling restarts from a zero offset while the head fades from invisible to opaque over
		// half a second; OnFadeInDone then restores the normal material.
		animatedUVs.uvOffset = Vector3.zero;
		animatedUVs.enabled = true;
		headFader.Fade(0f, 1f, 0.5f, OnFadeInDone);
		
		SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_mob5_head_recovery", 0.5f);
	}

	void OnFadeOutDone(Renderer p_renderer)
	{
		// Stops the UV scroll once the head has faded out, leaving it invisible.
		AnimatedUVs animatedUVs = p_renderer.GetComponent<AnimatedUVs>();
		animatedUVs.uvOffset = Vector3.zero;
		animatedUVs.enabled = false;
	}
	
	void OnFadeInDone(Renderer p_renderer)
	{
		AnimatedUVs animatedUVs = p_renderer.GetComponent<AnimatedUVs>();
		animatedUVs.uvOffset = Vector3.zero;
		animatedUVs.enabled = false;
		
		// The head's enum selects which cached default material to restore.
		HydraHead.HeadEnum headEnum = p_renderer.GetComponent<HydraHead>().m_head;
		p_renderer.material = m_defaultMaterials[(int) headEnum];
		p_renderer.material.color = Color.white;
		
		// Refresh
		p_renderer.enabled = false;
		p_renderer.enabled = true;
		
		// Reset shader before edit the alpha. So the head will be fade in smoothly
		p_renderer.material.shader = m_headDefaultShader;

		// Copy some color from body to fade in head
		Color color = m_partRenderers[(int) Part.BODY].material.GetColor("_Color");
		if (p_renderer.material.HasProperty("_Color"))
		{
			p_renderer.material.SetColor("_Color", color);
		}
		
		if (p_renderer.material.HasProperty("_FlashColor"))
		{
			p_renderer.material.SetColor("_FlashColor", Color.black);
		}
	}
	
	protected override void OnCleanHit()
	{
		// Flashes the screen white, from transparent to 30 percent, over a quarter second.
		Color dim = Color.white;
		Color medium = Color.white;
		dim.a = 0f;
		medium.a = 0.3f;
		SingletonComponent<BattleScreenUI>.Instance.FlashScreen(dim, medium, 0.25f);

		DisableAllTrailRenderers();

		Hydra p_monster = (Hydra) m_monster;
		// The body flashes only when no head is left to take the hit.
		if (p_monster.IsAllHeadCutOff())
		{
			FlashPart(m_partRenderers[(int) Part.BODY], m_cleanHitColor);
		}

		if (SingletonComponent<SoundManager>.Instance != null)
		{
			SingletonComponent<SoundManager>.Instance.PlayPlaylist(m_woundSounds, 0.5f);
		}
	}				
	
	protected override void OnExitAttack()
	{
		base.OnExitAttack();
		
		DisableParticle("FX_WaterBreath");
	}
	
	protected override void OnCutsceneStart(CutsceneController.CutsceneType p_cutscene)
	{
		base.OnCutsceneStart(p_cutscene);
		
		// For the death cutscene, the faders switch to the standard fade shader driving _Color.
		if (p_cutscene == CutsceneController.CutsceneType.DEATH_HYDRA)
		{
			for (int i = 0 ; i < 3 ; ++ i)
			{
				m_headFaders[i].fadeShader = m_headFadeShader;
				m_headFaders[i].colorPropertyName = "_Color";
			}
		}
	}

	protected override void OnDead()
	{
		base.OnDead();

		for (int i = 0 ; i < 3 ; ++ i)
		{
			// Heads still attached fade out at the monster's fade speed; cut-off heads are already
			// invisible.
			if (!m_heads[i].IsCutOff)
			{
				m_headFaders[i].fadeShader = m_headFadeShader;
				m_headFaders[i].colorPropertyName = "_Color";

				m_headFaders[i].Fade(1f, 0f, m_monster.m_fadeSpeed, null);
			}
		}

		StopCoroutine("PlayExplosionEffect");
	}
	
	void OnHeadHit(HydraHead.HeadEnum p_head)
	{
		FlashPart(m_partRenderers[(int) p_head], m_cleanHitColor);
	}

	private void FlashPart(SkinnedMeshRenderer p_renderer, Color p_color)
	{
		// Materials without a _FlashColor property are left untouched.
		if (!p_renderer.material.HasProperty("_FlashColor"))
		{
			return;
		}

		// The renderer's position in m_partRenderers picks its flash timer, so the heads use 0 to
		// 2 and the body uses 3.
		int index = System.Array.IndexOf(m_partRenderers, p_renderer);

		p_renderer.material.SetColor("_FlashColor", p_color);
		m_flashTimers[index].CountDown(m_flashTime, OnFlashEnded);
	}

	public IEnumerator PlayExplosionEffect()
	{
		if (m_coroutineRunning)
		{
			yield break;
		}
		
		m_coroutineRunning = true;

		if (m_monster.IsDead())
		{
			yield break;
		}

		EnableParticle("FX_ImplodeExplode");
		
		Waiter waiter = new Waiter();
		// The implode effect plays for five seconds before being switched off, unless the monster
		// died in the meantime.
		yield return StartCoroutine(waiter.WaitUntil(5f));

		if (m_monster.IsDead())
		{
			yield break;
		}

		DisableParticle("FX_ImplodeExplode");
		m_coroutineRunning = false;
	}

	protected void LateUpdate()
	{
		if (m_monster.IsDead())
		{
			return;
		}

		float t = 0f;

		// While the monster has fallen, head tinting is skipped.
		bool isFallen = m_monster.CurrentState == Monster.State.Fall;

		for (int i = 0 ; i < 3 ; ++ i)
		{
			if (null == m_heads[i] || null == m_partRenderers[i])
			{
				continue;
			}

			// Tinting applies only to attached heads still on their cached material. At half
			// health with a white main color, the color becomes (1, 0.5, 0.5), growing redder as
			// health drops.
			if (!m_heads[i].IsCutOff && !isFallen && m_defaultMaterials[i] == m_partRenderers[i].material)
			{
				t = m_heads[i].HpPercent;
				m_headColors[i].r = mainColor.r;
				m_headColors[i].g = mainColor.g * t;
				m_headColors[i].b = mainColor.b * t;
				
				m_partRenderers[i].material.SetColor("_Color", m_headColors[i]);
			}
			else if (m_heads[i].IsCutOff)
			{
				// Cut-off heads are forced onto the wisp fade shader every frame.
				if (m_partRenderers[i].material.shader != m_headWispFadeShader)
				{
					m_partRenderers[i].material.shader = m_headWispFadeShader;
				}

				Color color = m_partRenderers[i].material.GetColor(m_headFaders[i].colorPropertyName);

				// No Fade
				if (!m_headFaders[i].enabled)
				{
					// Once the fader is idle, alpha is pinned at zero so the wisp stays invisible
					// until the head recovers.
					if (color.a != 0f)
					{
						color.a = 0f;
						m_partRenderers[i].material.SetColor(m_headFaders[i].colorPropertyName, color);
					}
				}
			}
		}
	}
}
