/*
 * Drives a monster's hit feedback and effects. Awake gathers the child skinned mesh renderers,
 * particle controllers and trail renderers, plus the camera shake data on this object. It stops
 * every effect, adds one NBTimer per renderer, spawns hidden impact prefabs and subscribes to the
 * damage, cutscene-start and attack-end messages. A damage message runs OnHit, which tints each
 * renderer's "_FlashColor" by damage type, starts that renderer's timer, plays an impact effect at
 * the damage point and shakes the monster; OnFlashEnded clears the tint. Particles and trails are
 * switched by name from outside, and the idle, recover, exit-attack and wait hooks turn them all
 * off.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(MonsterShakeScript))]
public class MonsterSpecialFx : MonoBehaviour
{
	//references assigned in Awake
	protected Monster m_monster;
	protected SkinnedMeshRenderer[] m_renderers;
	/// <summary>
	/// Parallel to m_renderers: timer i times the flash of renderer i, so both arrays must keep the
	/// same length and order.
	/// </summary>
	protected NBTimer[] m_flashTimers;
	protected MonsterShakeScript m_shakeScript;
	protected BattleCamera m_battleCamera;
	protected GameObject m_cameraObject;
	/// <summary>
	/// Clean colour goes into "_FlashColor" for clean and critical hits, the guard colour for
	/// blocked hits.
	/// </summary>
	public Color m_cleanHitColor = new Color32(150, 150, 150, 255);
	public Color m_grazeHitColor = new Color32(25, 25, 25, 255);
	public Color m_guardHitColor = new Color32(160, 144, 32, 255);
	/// <summary>
	/// Seconds each flash timer counts before OnFlashEnded may reset the tint.
	/// </summary>
	public float m_flashTime = 0.085f;
	public Vector3 m_grazeShakeStrength = new Vector3(0.0f, 0.05f, 0.0f);
	public CameraShakeData[] m_shakeData;
	public ParticleSystemController[] m_particleSystems;
	public TrailRenderer[] m_trailRenderers;
	//sounds
	protected AudioSource m_playingSfx;
	public string m_attackSounds = string.Empty;
	public string m_woundSounds = string.Empty;
	
	/// <summary>
	/// Scene copies of the impact prefabs, kept inactive from Awake until PlayRandomHitFX moves and
	/// plays one.
	/// </summary>
	private GameObject[] m_NormalHitFX;
	private Transform m_HitFXTransform;
	/// <summary>
	/// Number of impact prefabs loaded; with 2 these are FX_WeaponImpact_Med1 and
	/// FX_WeaponImpact_Med2.
	/// </summary>
	private int m_NormalHitFXCount = 2;
	
	//slow motion
	private float m_slomoTime = 0.65f; // second
	/// <summary>
	/// Both slow-motion values go to SlowMotionSystem.SlowTheTime on a critical hit.
	/// </summary>
	private float m_slomoScale = 1.0f; // original time scale
	
	private Color m_mainColor = Color.white;
	private bool needUpdate = true;
	/// <summary>
	/// The setter writes the colour into "_Color" of each renderer material that has that property,
	/// then stores it; while m_renderers is still null only the stored value changes.
	/// </summary>
	public Color mainColor
	{
		get
		{
			return m_mainColor;
		}
		set
		{
			if (m_renderers != null)
			{
				for (int i = 0; i < m_renderers.Length; ++i)
				{
					Material material = m_renderers[i].material;
					if (material.HasProperty("_Color"))
					{
						material.SetColor("_Color", value);
					}
				}
			}
			m_mainColor = value;
		}
	}

	protected virtual void Awake()
	{
		// Runs before m_renderers is filled, so it only stores white and touches no material.
		mainColor = Color.white;

		m_monster = gameObject.GetComponent<Monster>();
		m_renderers = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
		m_cameraObject = GameObject.Find("Main Camera");
		m_shakeScript = gameObject.GetComponent<MonsterShakeScript>();
		
		// Shake data is read from this object itself, not its children; ShakeCamera looks entries
		// up by referenceName.
		m_shakeData = gameObject.GetComponents<CameraShakeData>();
		foreach (CameraShakeData i in m_shakeData)
		Dbg.Log(i.name);
		
		m_particleSystems = gameObject.GetComponentsInChildren<ParticleSystemController>();
		foreach (ParticleSystemController i in m_particleSystems)
		{
			Dbg.Log("Particle System: "+i.name);
			i.Stop(true); // disable all effects by default
		}
		
		m_trailRenderers = gameObject.GetComponentsInChildren<TrailRenderer>();
		foreach (TrailRenderer i in m_trailRenderers)
		Dbg.Log(i.name);
		
		// Without a Camera_Root object m_battleCamera stays null and ShakeCamera falls back to the
		// main camera's CameraShakeFx. When it exists, the "Main Camera" object must exist and
		// carry CameraRecoilFx, as both are used unchecked.
		GameObject cameraRoot = GameObject.Find("Camera_Root");
		if (cameraRoot != null)
		{
			m_battleCamera = cameraRoot.GetComponent<BattleCamera>();

			// change camera shake-related settings
			CameraRecoilFx recoilFx = m_cameraObject.GetComponent<CameraRecoilFx>();
			recoilFx.Amplitude = 10.0f;
			recoilFx.Period = 0.25f;
		}

		// One timer component per renderer, so OnFlashEnded can check each renderer's own Counter.
		m_flashTimers = new NBTimer[m_renderers.Length];
		for (int i = 0; i < m_renderers.Length; ++i)
		{
			m_flashTimers[i] = gameObject.AddComponent<NBTimer>();
		}

		// normal hit fx
		m_NormalHitFX = new GameObject[m_NormalHitFXCount];
		GameObject newfx;
		for (int i = 0; i < m_NormalHitFXCount;i++)
		{
			// Each prefab is instantiated with no parent, so it lives at the scene root, apart
			// from the monster.
			string fxName = "FX/Prefabs/FX_WeaponImpact_Med"+(i+1);
			newfx = Resources.Load(fxName) as GameObject;
			m_NormalHitFX[i] = Instantiate(newfx) as GameObject;
			m_NormalHitFX[i].SetActiveRecursively(false);
		}

		DisableAllParticles(false);
		DisableAllTrailRenderers();

        // Handlers are registered on the static Messenger, so OnDestroy must remove these same
        // three.
        Messenger<DamageData>.AddListener("monster_receive_dmg", OnHit);
        Messenger<CutsceneController.CutsceneType>.AddListener(CutsceneMessage.CUTSCENE_START, OnCutsceneStart);
        Messenger.AddListener("monster_end_atk", DisableAllEffects);
	}
	
	protected virtual void OnDestroy()
	{
		// The impact copies have no parent, so they are not destroyed with the monster unless
		// destroyed here.
		for (int i = 0; i < m_NormalHitFXCount; i++)
		{
			Destroy(m_NormalHitFX[i]);
		}
        Messenger<DamageData>.RemoveListener("monster_receive_dmg", OnHit);
        Messenger<CutsceneController.CutsceneType>.RemoveListener(CutsceneMessage.CUTSCENE_START, OnCutsceneStart);
        Messenger.RemoveListener("monster_end_atk", DisableAllEffects);	
	}
	
	protected virtual void Start()
	{
		// The damage point is found by name in the whole scene; if it is missing PlayRandomHitFX
		// returns at once.
		GameObject hitFxObject = GameObject.Find("EnemyDamagePoint");
		if (hitFxObject) m_HitFXTransform = hitFxObject.transform;
		// Apply level-based ambient color changes
		if (LevelSetting.Instance != null)
		{
			// Ambient colour from the level setting goes into every renderer material's
			// "_AmbientColor".
			foreach (SkinnedMeshRenderer smRend in m_renderers)
			{
				smRend.material.SetColor ("_AmbientColor", LevelSetting.Instance.ambientLight);
			}
		}
	}

	protected virtual void OnAttackBegin(MonsterAttack p_attack)
	{
		// attack sfx
		if (SoundManager.Instance != null)
			SoundManager.Instance.PlayPlaylist(m_attackSounds, 0.5f);
	}

	protected virtual void OnCutsceneStart(CutsceneController.CutsceneType p_cutscene)
	{
		Dbg.Log("MonsterSpecialFX.OnCutsceneStart");
		DisableAllParticles(true);
		Dbg.Log("MonsterSpecialFX.OnCutsceneStart:DisableAllTrailRenderers");
		DisableAllTrailRenderers();
	}

	protected virtual void OnDead()
	{
		DisableAllTrailRenderers();
	}

	protected virtual void OnHit(DamageData p_damage)
	{
		// Critical hits also get the clean-hit flash through OnCriticalHit; Block gets only the
		// guard tint, with no trail disabling or wound sound; any other type is treated as a clean
		// hit.
		switch (p_damage.damageType)
		{
		case DamageType.Critical:
			OnCriticalHit();
			break;
		case DamageType.Block:
			OnGuardHit();
			break;
		default:
			OnCleanHit();
			break;
		}
		PlayRandomHitFX();
		
		// These values are written on every hit, replacing whatever the shake script held before.
		m_shakeScript.m_amplitude = 0.025f;
		m_shakeScript.m_duration = 0.2f;
		m_shakeScript.m_frequency = 4.0f;
		m_shakeScript.Shake();
	}
	
	public void PlayRandomHitFX()
	{
		if (null == m_HitFXTransform)
			return;
		
		// use one of the NormalHitEffect
		int toUse = Random.Range(0, 2);
		if (null == m_NormalHitFX[toUse])
			return;
		
		m_NormalHitFX[toUse].transform.localPosition = Vector3.zero; // need to do this before unparenting or prefab settings will be lost
		m_NormalHitFX[toUse].transform.localEulerAngles = Vector3.zero;
		// Position follows the damage point, and its world Euler angles are written as local
		// angles, which match world angles for an object with no parent.
		m_NormalHitFX[toUse].transform.position = m_HitFXTransform.position;
		m_NormalHitFX[toUse].transform.localEulerAngles = m_HitFXTransform.eulerAngles;
		m_NormalHitFX[toUse].GetComponent<ParticleSystemController>().Play();
	}
	
	protected virtual void OnCriticalHit()
	{
		OnCleanHit();
		
		//slow motion
		if ((null != m_monster) && (m_monster.CurrentState == Monster.State.Hit)) {

			SlowMotionSystem.Instance.SlowTheTime(m_slomoScale,m_slomoTime);

		}
		
		// Vibration depends on the player's saved setting.
		if (SaveData.Instance.GameData.NeedVibrate)
		{
			Handheld.Vibrate();
		}
	}
	
	protected virtual void OnCleanHit()
	{
		for (int i = 0; i < m_renderers.Length; ++i)
		{
			m_renderers[i].material.SetColor("_FlashColor", m_cleanHitColor);
			// Every timer calls the same OnFlashEnded, which then checks all renderers.
			m_flashTimers[i].CountDown(m_flashTime, OnFlashEnded);
		}

		DisableAllTrailRenderers();
		
		// wounded sfx
		if (SoundManager.Instance != null)
			SoundManager.Instance.PlayPlaylist(m_woundSounds, 0.5f);
	}
	
	protected virtual void OnGuardHit()
	{
		for (int i = 0; i < m_renderers.Length; ++i)
		{
			m_renderers[i].material.SetColor("_FlashColor", m_guardHitColor);
			m_flashTimers[i].CountDown(m_flashTime, OnFlashEnded);
		}
	}

	protected virtual void OnIdle()
	{
		DisableAllEffects();
	}

	protected virtual void OnRecover()
	{
		DisableAllEffects();
	}

	protected virtual void OnExitAttack()
	{
		DisableAllEffects();
	}

	protected virtual void OnWait()
	{
		DisableAllEffects();
	}

	protected virtual void DisableAllEffects()
	{
		DisableAllTrailRenderers();
		DisableAllParticles(true);
	}

    protected void OnFlashEnded()
    {
        // Resets "_FlashColor" to black only on renderers whose timer Counter is 0, so a renderer
        // whose flash is still counting keeps its tint; materials without that property are
        // skipped.
        for (int i = 0; i < m_renderers.Length; ++i)
        {
            SkinnedMeshRenderer rend = m_renderers[i];
            if (!rend.material.HasProperty("_FlashColor"))
                continue;

            if (m_flashTimers[i].Counter == 0)
            {
                rend.material.SetColor("_FlashColor", Color.black);
            }
        }
    }	

	// for playing a sfx clip in the middle using the monster's anim event
	public virtual void PlaySoundFx(string p_sfx)
	{
		if (SoundManager.Instance != null)
			SoundManager.Instance.PlayPlaylist(p_sfx, 0.5f);
	}
	
	public void ShakeCamera(string p_shakeDataName)
	{
		// find out which shake type we are talking about
		CameraShakeData shakeData = null;
		// The first entry whose referenceName matches wins.
		foreach (CameraShakeData i in m_shakeData)
		{
			if (i.referenceName == p_shakeDataName)
			{
				shakeData = i;
				break; // we found it
			}
		}
		
		if (shakeData == null)
		{
			Debug.LogWarning("Invalid shake data: "+p_shakeDataName);
			return;
		}
		
		// The battle camera handles the shake when present; otherwise the shake data's settings
		// are copied onto the main camera's CameraShakeFx and played.
		if (m_battleCamera != null)
		{
			m_battleCamera.ShakeCamera(shakeData);
		}
		else
		{
			CameraShakeFx shakeFx = null;
			if (Camera.mainCamera)
			{
				shakeFx = Camera.mainCamera.GetComponent<CameraShakeFx>();
			}

			if (shakeFx == null)
				return;
			
			// set shake-related properties
			shakeFx.Amplitude = shakeData.amplitude;
			shakeFx.Frequency = shakeData.frequency;
			shakeFx.Duration = shakeData.duration;
			shakeFx.SmoothFade = shakeData.smoothFade;

			// play it
			shakeFx.Play();
		}
		
		// Vibration follows either camera path, but not the early returns for unknown shake data
		// or a missing CameraShakeFx.
		if (SaveData.Instance.GameData.NeedVibrate)
		{
			Handheld.Vibrate();
		}
	}

	public void EnableParticle(string p_name)
	{
		Dbg.Log("Playing particle effect: "+p_name);		
		// Every controller with the name is restarted: a live one is stopped first, a dead one has
		// its object reactivated, then each is played.
		ParticleSystemController[] results = GetParticles(p_name);
		foreach (ParticleSystemController i in results)
		{
			if (i.IsAlive())
			        i.Stop(true); 
			else
				i.gameObject.SetActiveRecursively(true);
			i.Play(); // might be dead, so we have to reactivate
		}
	}
	
	public void DisableParticle(string p_name)
	{
		ParticleSystemController[] results = GetParticles(p_name);
		foreach (ParticleSystemController i in results)
		{
			i.Stop(true);
		}
	}
	
	/// <summary>
	/// Smooth by default; Awake passes false.
	/// </summary>
	public void DisableAllParticles(bool p_smooth = true)
	{
		foreach (ParticleSystemController i in m_particleSystems)
		{
			i.Stop(p_smooth);
		}
	}
	
	public virtual void EnableTrailRenderer(string p_name)
	{
		// In the BattleView scene a trail turns on only while the monster is in its Attack state;
		// in other scenes the request always applies.
		if ((Application.loadedLevelName == "BattleView")&&(m_monster.CurrentState != Monster.State.Attack)) return;
		TrailRenderer trailRenderer = GetTrailRenderer(p_name);
		if (trailRenderer != null)
		{
			trailRenderer.enabled = true;
		}
	}
	
	public virtual void DisableTrailRenderer(string p_name)
	{
		TrailRenderer trailRenderer = GetTrailRenderer(p_name);
		if (trailRenderer != null)
		{
			trailRenderer.enabled = false;
		}
	}
	
	public void DisableAllTrailRenderers()
	{
		Debug.Log("DisableAllTrailRenderers");
		foreach (TrailRenderer i in m_trailRenderers)
		{
			i.enabled = false;
		}
	}

	/// <summary>
	/// Collects every controller whose name matches exactly; on a missing list or no match it logs
	/// and returns an empty array, so callers loop zero times.
	/// </summary>
	protected ParticleSystemController[] GetParticles(string p_name)
	{
		List<ParticleSystemController> results = new List<ParticleSystemController>();
		if (m_particleSystems == null)
		{
			Debug.LogError("Particle system list has not been initialized.");
		}
		else
		{
			foreach (ParticleSystemController i in m_particleSystems)
			{
				if (i.name == p_name) results.Add(i);
			}
			if (results.Count == 0)
			{
				Debug.LogWarning("Cannot find particle system with name: "+p_name);
			}
		}
		return results.ToArray();
	}
	
	/// <summary>
	/// Returns the first trail renderer with the exact name, or null after logging; both callers
	/// check for null.
	/// </summary>
	protected TrailRenderer GetTrailRenderer(string p_name)
	{
		TrailRenderer toReturn = null;
		if (m_trailRenderers == null)
		{
			Debug.LogError("Trail-renderer list has not been initialized.");
		}
		else
		{
			foreach (TrailRenderer i in m_trailRenderers)
			{
				if (i.name == p_name)
				{
					toReturn = i;
					break;
				}
			}
			if (toReturn == null)
			{
				Debug.LogWarning("Cannot find trail-renderer with name: "+p_name);
			}
		}
		return toReturn;
	}

	protected virtual void Update()
	{
	}
}
