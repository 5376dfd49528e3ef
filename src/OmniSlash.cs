/*
 * Runs one super attack that installs helper components on the player for weapon effects, camera
 * moves and scene lighting, then plays a single slash animation as a Super attack. Init creates
 * each helper only if it is missing, so repeated calls add nothing twice. During the sequence the
 * monster's AI is paused and the player's collision is off. They come back either when the camera
 * helper finishes its reset tween or at the end of the sequence if the monster's animation is
 * disabled. While any monster is petrified, neither is changed.
 */
using UnityEngine;
using System.Collections;

public class OmniSlash : SuperAttack
{

	private static readonly string SLASH_ANIMATION = "Att_Omnislash";

	[SerializeField]
	private PlayerBuffFx m_weaponGlowFxPrefab;
	
	[SerializeField]
	private SelfDestroy m_weaponFlareFxPrefab;

	[SerializeField]
	private SelfDestroy m_flareFxPrefab;
	
	[SerializeField]
	private SelfDestroy m_geyserFxPrefab;

	[SerializeField]
	private SelfDestroy[] m_slashEffects;

	[SerializeField]
	private GameObject m_cameraRootPrefab;

	[SerializeField]
	private Shader m_radiantSwordShader;
	
	[SerializeField]
	private Color m_radiantSwordColor = Color.white;
	
	
	private GameObject m_cameraTweenTargetRoot;

	private MonsterPetrifiedLogic[] m_monsterPetrifiedLogics;

	private OmniSlashFx m_slashFx;
	
	private OmniSlashCameraEvent m_cameraEvent;

	private OmniSlashSceneLightingEvent m_lightingEvent;

	protected override void OnDestroy()
	{
		base.OnDestroy();

		// The camera target root is a separate instance attached under the player, so it is
		// destroyed together with this component.
		if( null != m_cameraTweenTargetRoot ) {
		
			Object.Destroy( m_cameraTweenTargetRoot.gameObject );
		}
	}
	
	
	
	public override void PrebattleInit( PlayerData p_data )
	{
		if( p_data.IsEquipingFullSet( GLOBAL.DARK_WOLF_SETNAME ) ) {

			CharacterGenerator.SetOneMaterialPerPart( true );
		}
	}

	public override void Init()
	{
		base.Init();

		if( null == m_slashFx ) {
			
			m_slashFx = m_player.gameObject.AddComponent<OmniSlashFx>();

			if( null != m_slashFx ) {

				// The glow prefab must be assigned before player below: its setter spawns the glow
				// instance, and the player setter then hands that instance the player and enables
				// it.
				m_slashFx.flareFxPrefab      = m_flareFxPrefab;
				m_slashFx.slashEffects       = m_slashEffects;
				m_slashFx.weaponGlowFxPrefab = m_weaponGlowFxPrefab;
				m_slashFx.weaponFlareFxPrefab = m_weaponFlareFxPrefab;
				m_slashFx.radiantSwordShader = m_radiantSwordShader;
				m_slashFx.radiantSwordColor  = m_radiantSwordColor;
				m_slashFx.geyserFxPrefab     = m_geyserFxPrefab;

				m_slashFx.player = m_player;
			}
		}
		
		if( null == m_cameraTweenTargetRoot ) {
			
			// Must exist before the camera event is wired, because its cameraTweenTargetRoot
			// setter reads this instance's children.
			m_cameraTweenTargetRoot = AttachObjectToPlayer( m_cameraRootPrefab );
		}
		
		if( null == m_cameraEvent ) {
			
			m_cameraEvent = m_player.gameObject.AddComponent<OmniSlashCameraEvent>();
			
			BattleCamera battleCamera = FindObjectOfType( typeof( BattleCamera ) ) as BattleCamera;
			
			if( null != m_cameraEvent && null != battleCamera ) {

				m_cameraEvent.battleCameraRoot = battleCamera.Root;
				m_cameraEvent.cameraTweenTargetRoot = m_cameraTweenTargetRoot.transform;
				m_cameraEvent.onFinishResetCameraSetup += OnFinishResetCameraSetup;
			}
		}
		
		if( null == m_lightingEvent ) {
			
			m_lightingEvent = m_player.gameObject.AddComponent<OmniSlashSceneLightingEvent>();
		}
	}
	
	protected override void OnBattleStart()
	{
		base.OnBattleStart();

		// Gathered once per battle; EnableMonsterAttack reads their flags each time it runs.
		m_monsterPetrifiedLogics = FindObjectsOfType( typeof( MonsterPetrifiedLogic ) ) as MonsterPetrifiedLogic[];
	}

	protected override IEnumerator PlayAttackSequences()
	{
		if( null == m_player ) {
		
			yield break;
		}
		
		if( null == ( m_player.animation[ SLASH_ANIMATION ] ) ) {
			
			yield break;
		}

		// OnFinishResetCameraSetup or the check after the sequence turns this back on.
		EnableMonsterAttack( false );

		PlayerAttack attack = new PlayerAttack();
		attack.animation      = SLASH_ANIMATION;
		attack.interuptAnimation = true;
		attack.multiplier     = 0.7f;
		attack.type           = PlayerAttack.Type.Super;
		
		m_player.PerformAttackSequence( attack, 0.15f );
		
		// Polls every frame until the player is ready to attack again, then restores monster and
		// player state.
		while( !m_player.IsReadyToAttack ) {
		
			yield return null;
		}
		
		// Bypass the issue where the trigger will be triggered again
		// after onEnterState is unassigned (mark to be delete) and set into null
		if( !m_monster.animation.enabled ) {
			
			EnableMonsterAttack( true );
		}
		
		if( !m_player.IsMoving() && m_monster.Data.Hp > 0 ) {
			
			m_player.Idle();
		}

		// Resets any speed change made during the slash, such as one from
		// OmniSlashFx.ChangeAnimationSpeed.
		m_player.AnimPlayer.TimeScale = 1f;
	}
	
	private void OnFinishResetCameraSetup()
	{
		EnableMonsterAttack( true );
	}
	
	private void EnableMonsterAttack( bool p_enable )
	{
		// True if any of the battle's petrified logics is petrified; in that case neither
		// collision nor the AI pause changes, whatever p_enable says.
		bool monsterIsPetrified = false;
		
		if( null != m_monsterPetrifiedLogics && m_monsterPetrifiedLogics.Length > 0 ) {
			
			for( int i = 0; i < m_monsterPetrifiedLogics.Length; ++i ) {
				
				monsterIsPetrified |= m_monsterPetrifiedLogics[i].petrified;
			}
		}
		
		if( !monsterIsPetrified ) {
			
			m_player.EnableCollision( p_enable );
			// The pause is the inverse of p_enable, so enabling the attack unpauses the AI.
			m_monsterAI.Pause( !p_enable );
		}
	}
	
	private GameObject AttachObjectToPlayer( GameObject p_prefab )
	{
		if( null == p_prefab || null == m_player ) {
			
			return null;
		}
		
		// Returns null when the prefab or player is missing; the instance keeps its authored local
		// offset relative to the player.
		GameObject gameObject = Instantiate( p_prefab ) as GameObject;
		
		if( null != gameObject ) {

			gameObject.transform.AttachTo( m_player.transform, TransformAttachMode.RETAIN_LOCAL_TRANSFORM );
		}
		
		return gameObject;
	}
}
