using UnityEngine;

//In-game player fx manager
//		- It will detects player's different status, then spawn effect accordingly. 
//		- Also manages FXs' life cycle
//
//		- Note1: This script is initialized when the level starts
public class PlayerSpecialFx : MonoBehaviour
{
	//=== Referance From Script ===
	private PlayerAttack m_playerAttack;
	private BattleCamera m_battleCamera;
	private CameraTiltFx m_cameraTiltScript;
	private CameraShakeData m_cleanHitShakeData;
	private CameraShakeData m_blockShakeData;
	//Fx Benig Used
	private SlashEffectEmitter m_slashFX;
	private GameObject m_smokePoof;
	private ParticleSystemController m_blockFx;
	private ParticleSystemController m_perfectBlockFx;
	private ParticleSystemController m_perfectDodgeFx;
	private Shader m_shader;
	
	//=== SFX ===
	//This is temp swordswing effects for 11th week
	private string m_swordSwingEffects = "SLASH_SWING";
	//Temp player atk voice
	private string m_sfx_attack_voice = "list_player_attack_voice";
	//Temp element attack effect voice
	private string  m_sfx_att_element = "list_player_fire_attack";
	//Temp player wounded voice
	private string m_sfx_wounded_voice = "list_player_wounded_voice_light";
	//Temp player wounded effect
	private string m_sfx_wounded_effect = "list_player_wounded_effect_light";
	//Temp sword hit sfx (long)
	private string m_sfx_blade_hit = "list_mon_flesh_impact";
	//Temp critical hit sfx
	private string m_sfx_attack_critical = "list_player_crit_attack_voice";

	/// <summary>
	/// Indexed by (int)PlayerAttack.Direction in OnDamageWindow, so the eight entries must stay in
	/// the same order as that enum; adding a direction without adding an entry here throws an index
	/// error.
	/// </summary>
	private Vector3[] m_followTiltAngles = new Vector3[]
	{
					new Vector3(4,0,0),		//Top to Bottom
					new Vector3(-4,0,0),		//Bottom to Top
					new Vector3(0,4,0),		//Left to Right
					new Vector3(0,-4,0),		//Right to left
					new Vector3(2,2,0),		//Left Top Corner to Right Bottom Corner
					new Vector3(2,-2,0),		//Right Bottom Corner to Left Top Corner
					new Vector3(-2,2,0),		//Right Top Corner to Left Bottom Corner
					new Vector3(-2,2,0),		//Left Bottom Corner to Right Top Corner
	};

	//=== Interface ===
	public bool enableSwordSwingTilt {
		get; set;
	}

	//=== Overriden Method ===
	public void Awake()
	{
		//Initialize Refrance
		GameObject l_root = GameObject.Find("Camera_Root");
		if(l_root != null)
		{
			m_battleCamera = l_root.GetComponent<BattleCamera>();
		}
		
		// Both shake settings are added as components on this object at runtime, so they live and
		// die with the player rather than being shared assets.
		m_cleanHitShakeData = gameObject.AddComponent<CameraShakeData>();
		m_blockShakeData = gameObject.AddComponent<CameraShakeData>();
		
		if(m_cleanHitShakeData != null)
		{
			m_cleanHitShakeData.amplitude = new Vector3(0.2f, 0.1f, 0.1f);
			m_cleanHitShakeData.duration = 1.0f;
			m_cleanHitShakeData.frequency = 20.0f;
		}
		if(m_blockShakeData != null)
		{
			m_blockShakeData.amplitude = new Vector3(0.1f, 0.1f, 0.1f);
			m_blockShakeData.duration = 0.25f;
			m_blockShakeData.frequency = 10.0f;
		}

		
		// Kept so OnFinishFade can put this shader back on the model's materials once a revive
		// fade ends.
		m_shader = renderer.sharedMaterial.shader;
		
		//Setting the ambient light here
		renderer.sharedMaterial.SetColor("_AmbientColor", SingletonComponent<LevelSetting>.Instance.ambientLight);
		
		//Get correct slash fx by element
		Element.Type l_weaponElement = Element.Type.Metal;
		// Assumes a Player component on the same object; without one this line throws before any
		// fx are loaded.
		Equipment.Data l_weapon = gameObject.GetComponent<Player>().Data.GetEquipmentData(Equipment.Part.Weapon);
		if(l_weapon != null)
		{
			l_weaponElement = l_weapon.element;
		}
		
		string[] l_slashEmitters = new string[]
		{
			"FX/Prefabs/Fire_SlashEmitter",
			"FX/Prefabs/Nature_SlashEmitter",
			"FX/Prefabs/Lightning_SlashEmitter",
			"FX/Prefabs/Ice_SlashEmitter",
			"FX/Prefabs/Metal_SlashEmitter"
		};
		//Default to metal
		string l_selectedSlashEmitter = l_slashEmitters[4];
		// The element's enum value is used as the index, so the array order must match
		// Element.Type; any value past the end falls back to the metal emitter at index 4.
		if((int)l_weaponElement < l_slashEmitters.Length)
		{
			l_selectedSlashEmitter = l_slashEmitters[(int)l_weaponElement];
		}
		
		//Load slash effect
		Object l_fxObj = Resources.Load(l_selectedSlashEmitter);
		//Load smoke effect
		Object l_smokePoofObj = Resources.Load("FX/Prefabs/FX_SmokePoof");
		
		//Load block fx
		Object l_blockObj = Resources.Load("FX/Prefabs/FX_Block");
		//Load perfect block fx
		Object l_perfectBlockObj = Resources.Load("FX/Prefabs/FX_Perfect_Block");
		//Load perfect dodge fx
		Object l_perfectDodgeObj = Resources.Load("FX/Prefabs/FX_SlashCrescent");
		
		string[] l_attElmt = new string[]
		{
			"list_player_fire_attack",
			"list_player_nature_attack",
			"list_player_lightning_attack",
			"list_player_ice_attack",
			"list_player_metal_attack"
		};
		// Same element-to-index rule as the slash emitters, with metal as the fallback.
		m_sfx_att_element = l_attElmt[4];
		if((int)l_weaponElement < l_attElmt.Length)
		{
			m_sfx_att_element = l_attElmt[(int)l_weaponElement];
		}
		
		//Instantiate Slash FX
		if(l_fxObj != null)
		{	
			m_slashFX = ((GameObject)Instantiate(l_fxObj)).GetComponent<SlashEffectEmitter>();
		}
		else
			m_slashFX = null;
		
		//Instantiate Smoke FX
		if(l_smokePoofObj != null)
		{	
			m_smokePoof = (GameObject)Instantiate(l_smokePoofObj);
		}
		else
			m_smokePoof = null;
		
		//Instantiate Block FX
		GameObject l_instantiatedParticleSystems = null;
		if(l_blockObj != null)
		{	
			l_instantiatedParticleSystems =  (GameObject)Instantiate(l_blockObj);
		
			if(l_instantiatedParticleSystems != null)
			{
				m_blockFx = l_instantiatedParticleSystems.GetComponent<ParticleSystemController>();
			}
		}
		else
			m_blockFx = null;
		
		//Instantiate Perfect Block FX
		if(l_perfectBlockObj != null)
		{	
			l_instantiatedParticleSystems = (GameObject)Instantiate(l_perfectBlockObj);
		
			if(l_instantiatedParticleSystems != null)
			{
				m_perfectBlockFx = l_instantiatedParticleSystems.GetComponent<ParticleSystemController>();
			}
		}
		else
			m_perfectBlockFx = null;
		
		//Instantiate Perfect Dodge FX
		if(l_perfectDodgeObj != null)
		{	
			l_instantiatedParticleSystems = (GameObject)Instantiate(l_perfectDodgeObj);
		
			if(l_instantiatedParticleSystems != null)
			{
				m_perfectDodgeFx = l_instantiatedParticleSystems.GetComponent<ParticleSystemController>();
			}
		}
		else
			m_perfectDodgeFx = null;
		
		
		//=== Setting up FX ===
		//Check null
		if(m_slashFX == null)
		{
			Dbg.LogError("Unable to create slash effect", Dbg.NBLogType.COMMON_ERROR);
		}
		else
		{
			// Parented to the player so the emitter follows the player and is destroyed with it.
			m_slashFX.transform.parent = transform;
		}
		
		if(m_smokePoof == null)
		{
			Dbg.LogError("Unable to create smoke particle", Dbg.NBLogType.COMMON_ERROR);
		}
		else
		{
			// Starts hidden; strafe begin and finish switch it on and off.
			m_smokePoof.SetActiveRecursively(false);
		}
		
		if(m_blockFx == null)
		{
			Dbg.LogError("Unable to create block effect", Dbg.NBLogType.COMMON_ERROR);
		}
		else
		{
			// Stopped at once so the block effects do not play on spawn and only start on block or
			// dodge events.
			m_blockFx.Stop(true);
			m_blockFx.transform.parent = transform;
		}
		
		if(m_perfectBlockFx == null)
		{
			Dbg.LogError("Unable to create perfect-block effect", Dbg.NBLogType.COMMON_ERROR);
		}
		else
		{
			m_perfectBlockFx.Stop(true);
			m_perfectBlockFx.transform.parent = transform;
		}
		
		if(m_perfectDodgeFx == null)
		{
			Dbg.LogError("Unable to create perfect-dodge effect", Dbg.NBLogType.COMMON_ERROR);
		}
		else
		{
			m_perfectDodgeFx.Stop(true);
			m_perfectDodgeFx.transform.parent = transform;
		}
		
		
		//Temp value for test
		enableSwordSwingTilt = true;
		
		//Setting up listeners
		Messenger<PlayerAttack>.AddListener("player_begin_atk", OnAttackBegin);
		Messenger<DamageData>.AddListener("player_receive_dmg", OnHit);
		Messenger<DamageData>.AddListener("monster_receive_dmg", OnMonsterReceiveDamage);
		Messenger<CutsceneController.CutsceneType>.AddListener(CutsceneMessage.CUTSCENE_START, OnCutsceneStart);
		Messenger.AddListener("normal_block", OnNormalBlock);
		Messenger.AddListener("perfect_block", OnPerfectBlock);
		Messenger.AddListener("battle_init", OnBattleInit);
		Messenger.AddListener("player_revived", OnRevive);
		Messenger<Player.DodgeDirection>.AddListener("perfect_dodge_start", OnPefectDodge);
		Messenger<bool>.AddListener("battle_pause", OnPause);
	}
	
	/// <summary>
	/// Every listener added in Awake is removed here; a handler left registered would still be
	/// called after this object is gone.
	/// </summary>
	void OnDestroy()
	{
		//Destroying events
		Messenger<PlayerAttack>.RemoveListener("player_begin_atk", OnAttackBegin);
		Messenger<DamageData>.RemoveListener("player_receive_dmg", OnHit);
		Messenger<DamageData>.RemoveListener("monster_receive_dmg", OnMonsterReceiveDamage);
		Messenger<CutsceneController.CutsceneType>.RemoveListener(CutsceneMessage.CUTSCENE_START, OnCutsceneStart);
		Messenger.RemoveListener("normal_block", OnNormalBlock);
		Messenger.RemoveListener("perfect_block", OnPerfectBlock);
		Messenger.RemoveListener("battle_init", OnBattleInit);
		Messenger.RemoveListener("player_revived", OnRevive);
		Messenger<Player.DodgeDirection>.RemoveListener("perfect_dodge_start", OnPefectDodge);
		Messenger<bool>.RemoveListener("battle_pause", OnPause);
	}
	
	void Start ()
	{
		//Initialize Reference from script
		if(m_battleCamera && m_battleCamera.MainCameraNode)
		{
			m_cameraTiltScript = m_battleCamera.MainCameraNode.GetComponent<CameraTiltFx>();
		}
	}
	
	private void OnCutsceneStart(CutsceneController.CutsceneType p_type)
	{
		// Cleared so hit effects after a cutscene do not use the last attack's direction until a
		// new attack begins.
		m_playerAttack = null;
		//Stop all fx
		m_slashFX.StopAllFX();
		m_blockFx.Stop(true);
		m_perfectBlockFx.Stop(true);
		m_perfectDodgeFx.Stop(true);
	}
	
	private void OnBattleInit()
	{
		//Fx Prefab prepare for instantiate
		//Place it at the corner
		Vector3 l_playerPos = transform.position;
		// Puts the slash emitter ahead of the player by half the player-to-monster distance; with
		// the monster 6 units away the emitter sits 3 units forward, at a fixed height of 1.
		Vector3 l_monsterPos = SingletonComponent<StageManager>.Instance.EnemyObject.transform.position;
		
		//Move forward toward monster to player
		Vector3 l_fxPos = l_playerPos + (l_playerPos - l_monsterPos).magnitude*0.5f * transform.forward;
		//Adjust the height of fx
		l_fxPos.y = 1.0f;
		m_slashFX.transform.position = l_fxPos;
	}
	
	private void OnAttackBegin(PlayerAttack p_atk)
	{
		m_playerAttack = p_atk;
		
		PlaySoundFx(m_swordSwingEffects);
		
		//Only do ripost now
		if(p_atk.type == PlayerAttack.Type.Ripost && m_perfectDodgeFx != null)
		{
			m_perfectDodgeFx.Play();
		}
	}
	
	private void OnDamageWindow()
	{
		// A riposte plays the perfect-dodge effect in OnAttackBegin instead, so it gets no tilt.
		if(!enableSwordSwingTilt || m_playerAttack == null || m_playerAttack.type == PlayerAttack.Type.Ripost)
			return;
		
		
		float l_riseUp = 0.0f;
		//Duration for camera to tilt
		float l_tiltDuration = 0.1f;
		//Duration for camera to return
		float l_returnDuration = 0.2f;
		
		//Rise up duration, tilt duration and return duration
		m_cameraTiltScript.RiseUpAngle = Vector3.zero;
		// No rise-up phase: the camera goes straight to the follow angle over 0.1 s, then returns
		// over 0.2 s.
		m_cameraTiltScript.FollowUpAngle = m_followTiltAngles[(int)m_playerAttack.direction];
		
		m_cameraTiltScript.RiseUpPeriod = l_riseUp;
		m_cameraTiltScript.FollowUpPeriod = l_tiltDuration;
		m_cameraTiltScript.ReturnPeriod = l_returnDuration;
		
		//Play effect
		m_cameraTiltScript.Play();
		
		//Play sound effect
		SingletonComponent<SoundManager>.Instance.PlayPlaylist(m_sfx_attack_voice, 1.0f);
	}
	
	private void OnWindDown()
	{
	}
	
	private void OnMonsterReceiveDamage(DamageData p_damage)
	{
		switch(p_damage.damageType)
		{
		case DamageType.Block:
			OnGuardDamage();
			break;
		case DamageType.Critical:
			OnCriticalDamage();
			
			//Play additional sound for critical hit
			PlaySoundFx(m_sfx_att_element);
			break;
		case DamageType.Graze:
			OnGrazeDamage();
			break;
		// None and Special play nothing; any type not listed here falls to the default clean hit.
		case DamageType.None:
			break;
		case DamageType.Special:
			break;
		default:
			OnCleanDamage();
			break;
		}
	}
	
	private void OnCleanDamage()
	{
		//Trigger slash fx
		if(m_playerAttack != null)
		{
			CallSlashEmitter(SlashEffectEmitter.FxType.CleanHit, m_playerAttack.direction);
		}
		
		PlaySwordCollideSound();
	}
	
	private void OnGrazeDamage()
	{
		//Trigger slash fx
		if(m_playerAttack != null)
		{
			CallSlashEmitter(SlashEffectEmitter.FxType.GrazeHit, m_playerAttack.direction);
		}
		
		PlaySwordCollideSound();
	}
	
	private void OnGuardDamage()
	{
		//Trigger normal slash fx
		if(m_playerAttack != null)
		{
			CallSlashEmitter(SlashEffectEmitter.FxType.GuardHit, m_playerAttack.direction);
		}
		
		PlaySwordCollideSound();
		
		//Play sound effect
		if(SingletonComponent<SoundManager>.Instance != null)
		{
			//Temp effect for testing
			SingletonComponent<SoundManager>.Instance.PlayPlaylist(m_sfx_wounded_effect, 1.0f);
		}
	}
	
	private void OnCriticalDamage()
	{
		//Trigger slash fx
		if(m_playerAttack != null)
		{
			CallSlashEmitter(SlashEffectEmitter.FxType.CriticalHit, m_playerAttack.direction);
		}
		PlaySwordCollideSound();
		
		PlaySoundFx(m_sfx_blade_hit);
		
		//Play sound effect
		PlaySoundFx(m_sfx_attack_critical);
	}
	
	private void OnHit(DamageData p_damage)
	{
		switch(p_damage.damageType)
		{
		// None is handled as a block, so only a damage type other than None or Block shakes and
		// flashes as a clean hit.
		case DamageType.None:
		case DamageType.Block:
			OnBlockHit();
			break;
		default:
			OnCleanHit();
			break;
		}
	}
	
	private void OnCleanHit()
	{
		//Play sound effect
		if(SingletonComponent<SoundManager>.Instance != null)
		{
			//Temp effect for testing
			SingletonComponent<SoundManager>.Instance.PlayPlaylist(m_sfx_wounded_voice, 1.0f);
		}
		
		//Shake camera
		if(m_battleCamera != null)
		{
			m_battleCamera.ShakeCamera(m_cleanHitShakeData);
		}
		
		//Flashing effect when player receives a clean hit
		Color l_startColor = Color.red;
		// The screen flash fades from fully transparent red to 30% red over 0.25 s.
		Color l_endColor = Color.red;
		l_startColor.a = 0.0f;
		l_endColor. a = 0.3f;
		
		SingletonComponent<BattleScreenUI>.Instance.FlashScreen(l_startColor, l_endColor, 0.25f);
		
		
		//Stop slashfx
		if(m_slashFX != null)
		{
			// Stops any slash effects still showing from the player's own attack once the player
			// is hit.
			m_slashFX.StopAllFX();
		}	
	}

	private void OnBlockHit()
	{
		//Shake camera
		if(m_battleCamera != null)
		{
			m_battleCamera.ShakeCamera(m_blockShakeData);
		}
	}
	
	private void OnNormalBlock()
	{
		if(m_blockFx != null)
		{
			m_blockFx.Play();
		}
	}
	
	private void OnPerfectBlock()
	{
		//should be played already in base logic, but we don't have a normal block anim yet so play it here as well
		if(m_blockFx != null)
		{
			m_blockFx.Play();
		}
		
		//Play the perfect block fx
		if(m_perfectBlockFx != null)
		{
			m_perfectBlockFx.Play();
		}
	}
	
	/// <summary>
	/// Plays the perfect-block effect, not the perfect-dodge one; the dodge effect is played for a
	/// riposte in OnAttackBegin.
	/// </summary>
	private void OnPefectDodge(Player.DodgeDirection p_dir)
	{
		//Play the perfect block fx
		if(m_perfectBlockFx != null)
		{
			m_perfectBlockFx.Play();
		}
	}
	
	private void OnPause(bool p_pause)
	{
	}
	
	private void OnStrafeBegin(Player.DodgeDirection p_dir)
	{
		//Play smoke poof at player position
		m_smokePoof.transform.position = transform.position;
		m_smokePoof.transform.rotation = transform.rotation;
		
		//Turn on
		m_smokePoof.SetActiveRecursively(true);
	}
	
	private void OnStrafeFinish()
	{
		//Turn off
		m_smokePoof.SetActiveRecursively(false);
	}
	
	private void OnChargeBegin()
	{
	}
	
	private void OnChargeEnd()
	{
	}
	
	private void OnRevive()
	{
		//Reset Shader And Recover Alpha
		if(renderer != null)
		{
			// Only a model that is still partly transparent is faded back to full alpha.
			if(renderer.material.color.a != 1.0f)
			{
				ModelFader l_fader = gameObject.GetComponent<ModelFader>();
				if(l_fader != null)
				{
					l_fader.FadeFromCurrentAlpha(1.0f, 1.0f, OnFinishFade);
				}
			}
			
		}
	}
	
	void OnFinishFade( Renderer p_renderer )
	{
		if( p_renderer == null )
			return;
		
		//Only for fading model
		foreach(Material l_material in p_renderer.materials)
		{
			l_material.shader = m_shader;
		}
	}
	
	//=== Play Sfx ===
	public virtual void PlaySoundFx(string p_sfxPlaylist)
	{
		if(SingletonComponent<SoundManager>.Instance != null)
		{
			//Temp effect for testing
			SingletonComponent<SoundManager>.Instance.PlayPlaylist(p_sfxPlaylist, 0.5f);
		}
	}
	
	public virtual void PlaySwordCollideSound()
	{
		PlaySoundFx(m_sfx_blade_hit);
	}
	
	/// <summary>
	/// Works out the slash's travel direction from the player's own axes; a direction not listed
	/// leaves the vector at zero and nothing is emitted.
	/// </summary>
	private void CallSlashEmitter(SlashEffectEmitter.FxType p_fxType, PlayerAttack.Direction p_dir)
	{
		if(m_slashFX == null)
		{
			Dbg.LogWarn("Slash emitter is null", Dbg.NBLogType.COMMON_WARNING);
			return;
		}

		Vector3 l_dir = Vector3.zero;
		switch(p_dir)
		{
		case PlayerAttack.Direction.TopToBottom:
			l_dir = transform.up * -1;
			break;
		case PlayerAttack.Direction.BottomToTop:
			l_dir = transform.up;
			break;
		case PlayerAttack.Direction.LeftToRight:
			l_dir = transform.right;
			break;
		case PlayerAttack.Direction.RightToLeft:
			l_dir = transform.right * -1;
			break;
		case PlayerAttack.Direction.TopLeftToBottomRight:
			l_dir = (transform.up - transform.right) * -1;
			break;
		case PlayerAttack.Direction.BottomRightToTopLeft:
			l_dir = transform.up - transform.right;
			break;
		case PlayerAttack.Direction.TopRightToBottomLeft:
			l_dir = (transform.right + transform.up) * -1;
			break;
		case PlayerAttack.Direction.BottomLeftToTopRight:
			l_dir = transform.right + transform.up;
			break;
		}
		
		if(l_dir != Vector3.zero)
		{
			m_slashFX.EmitSlash(p_fxType, m_slashFX.transform.position, l_dir);
		}
	}
	
	/// <summary>
	/// Only active systems on an active object are touched; unpausing calls Play on each one.
	/// </summary>
	private void PauseParticles(GameObject p_particleSystem, bool p_pause)
	{
		if(p_particleSystem.active)
		{
			ParticleSystem[] l_particleSystems = p_particleSystem.GetComponentsInChildren<ParticleSystem>();
			foreach(ParticleSystem l_particleSystem in l_particleSystems)
			{
				if(l_particleSystem.gameObject.active)
				{
					if(p_pause)
					{
						l_particleSystem.Pause();
					}
					else
					{
						l_particleSystem.Play();
					}
				}
			}
		}
	}
}
