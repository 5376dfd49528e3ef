/*
 * Drives the weapon and hit effects of the slash super attack on the player's object. The owning
 * attack fills in its prefabs, and it reacts to messenger events. A Super attack start resets the
 * combo counter, each Super damage window spawns the next slash effect, and each Super hit spawns
 * a flare. When the attack ends, it can spawn a weapon flare on the sword bone. The glow effect is
 * created when its prefab is assigned and receives the player later through the player setter.
 */
using UnityEngine;
using System.Collections;

public class OmniSlashFx : MonoBehaviour
{
	public SelfDestroy weaponFlareFxPrefab;

	public SelfDestroy flareFxPrefab;
	
	public SelfDestroy geyserFxPrefab;

	public SelfDestroy[] slashEffects;

	public Shader radiantSwordShader;

	public Color radiantSwordColor = Color.white;


	private PlayerBuffFx m_weaponGlowFxPrefab;

	/// <summary>
	/// Index of the next slash effect; reset to zero when a Super attack begins.
	/// </summary>
	private int    m_comboCount = 0;
	private int    m_weaponMaterialIndex;

	private PlayerBuffFx m_weaponGlowFx = null;

	private Transform m_swordBone = null;

	private Shader m_defaultShader = null;

	private Player m_player = null;
	
	public PlayerBuffFx weaponGlowFxPrefab
	{
		private get
		{
			return m_weaponGlowFxPrefab;
		}
		
		set
		{
			m_weaponGlowFxPrefab = value;
		
			if( null != m_weaponGlowFxPrefab && null != swordBone ) {
				
				// Needs the sword bone in the hierarchy; without it no glow is created and the
				// player setter has nothing to enable.
				GameObject fxObj = InstantiateFx( m_weaponGlowFxPrefab.gameObject, swordBone );

				if( null != fxObj ) {
					
					fxObj.active   = true;
					m_weaponGlowFx = fxObj.GetComponent<PlayerBuffFx>();
				}
			}
		}
	}
	
	public Player player
	{
		get
		{
			return m_player;
		}
		
		set
		{
			if( null != m_weaponGlowFx ) {
				
				m_weaponGlowFx.player  = value;
				m_weaponGlowFx.enabled = true;
			}

			m_player = value;
		}
	}
	
	private Transform swordBone
	{
		get
		{
			if( null == m_swordBone ) {
				
				// Looked up by name once and cached; a miss is retried on the next access.
				m_swordBone = transform.FindInHierarchy( "Sword_Bone" );
			}
			
			return m_swordBone;
		}
	}
	
	private void Awake()
	{
		// Which renderer material is the weapon's; TriggerRadiantFx checks it against the
		// renderer's material count.
		m_weaponMaterialIndex = Equipment.GetMaterialIndex( Equipment.Part.Weapon );
		
		Messenger<PlayerAttack>.AddListener( "player_begin_atk",    OnPlayerBeginAttack );
		Messenger<PlayerAttack>.AddListener( "player_damage_window", OnPlayerDamageWindow );
		
		Messenger<PlayerCollisionData>.AddListener( "monster_get_hit", OnMonsterGetHit );

		Messenger.AddListener( "player_super_atk_end", OnSuperAttackEnd );
	}
	
	private void OnDestroy()
	{
		if( null != m_weaponGlowFx ) {
			
			StopParticle( m_weaponGlowFx.gameObject );
		}
		
		ResetSwordShader();
		
		Messenger<PlayerAttack>.RemoveListener( "player_begin_atk", OnPlayerBeginAttack );
		Messenger<PlayerAttack>.RemoveListener( "player_damage_window", OnPlayerDamageWindow );
		
		Messenger<PlayerCollisionData>.RemoveListener( "monster_get_hit", OnMonsterGetHit );

		Messenger.RemoveListener( "player_super_atk_end", OnSuperAttackEnd );
	}
	
	private void OnPlayerBeginAttack( PlayerAttack p_atk )
	{
		if( p_atk.type == PlayerAttack.Type.Super ) {
			
			m_comboCount = 0;
		}
	}
	
	private void OnPlayerDamageWindow( PlayerAttack p_atk )
	{
		if( null == p_atk || p_atk.type != PlayerAttack.Type.Super ) {
			
			return;
		}
	
		if( null != slashEffects && slashEffects.Length > m_comboCount ) {
			
			// Effects are used in array order, one per window: with three effects, windows one to
			// three spawn indices 0 to 2, and later windows spawn nothing.
			InstantiateFx( slashEffects[ m_comboCount++ ].gameObject, transform );
		}
	}
	
	private void OnMonsterGetHit( PlayerCollisionData p_collisionData )
	{
		if( null != p_collisionData && p_collisionData.attack != null
			&& p_collisionData.attack.type == PlayerAttack.Type.Super && null != flareFxPrefab )
		{
			InstantiateFx( flareFxPrefab.gameObject, transform );
		}
	}
	
	private void OnSuperAttackEnd()
	{
		ResetSwordShader();
	}
	
	private void TriggerLastAttackSlowMotion()
	{
		SingletonComponent<SlowMotionSystem>.Instance.LinearFade( 10f, 1f, null );
	}
	
	private void ChangeAnimationSpeed( float p_speed )
	{
		if( null != player && null != player.AnimPlayer ) {
			
			player.AnimPlayer.TimeScale = p_speed;
		}
	}
	
	private void TriggerRadiantFx()
	{
		// Both bounds of the material index are checked before a flare is spawned on the sword
		// bone.
		if( null != renderer && null != radiantSwordShader && renderer.materials.Length > m_weaponMaterialIndex && m_weaponMaterialIndex >= 0 ) {

			InstantiateFx( weaponFlareFxPrefab.gameObject, swordBone );
		}
	}
	
	private void TriggerParticelGeyser()
	{
		InstantiateFx( geyserFxPrefab.gameObject, transform );	
	}

	private GameObject InstantiateFx( GameObject p_prefab, Transform p_root )
	{
		if( null == p_prefab || null == p_root ) {
			
			return null;
		}
			
		GameObject gameObject = Instantiate( p_prefab ) as GameObject;
		
		if( null == gameObject ) {
			
			return null;
		}
		
		// Keeps the prefab's authored local offset relative to p_root.
		gameObject.transform.AttachTo( p_root, TransformAttachMode.RETAIN_LOCAL_TRANSFORM );

		return gameObject;
	}
	
	private void StopParticle( GameObject p_fx )
	{
		if( null != p_fx ) {

			// Includes particle systems on nested children; each is stopped, not destroyed.
			ParticleSystem[] particles = p_fx.GetComponentsInChildren<ParticleSystem>();

			for( int i = 0; i < particles.Length; ++i ) {
				
				particles[ i ].Stop();
			}
		}
	}

	private void ResetSwordShader()
	{
		// A coroutine cannot be started on an inactive object, so nothing happens in that case.
		if( gameObject.active ) {
		
			StartCoroutine( ResetSwordColor() );
		}
	}
	
	private IEnumerator ResetSwordColor()
	{
		if( null == renderer || null == radiantSwordShader || renderer.materials.Length >= m_weaponMaterialIndex && m_weaponMaterialIndex < 0 ) {

			yield break;
		}

		InstantiateFx( weaponFlareFxPrefab.gameObject, swordBone );
	}

}
