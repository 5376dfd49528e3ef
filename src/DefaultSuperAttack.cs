/*
 * Plays a scripted super attack: a chain of sword slashes driven by parallel per-slash arrays,
 * then a geyser effect, while a separate coroutine steps the global time scale through slow-motion
 * phases. Init finds the sword's collision component and spawns two particle effects parented to
 * the player. PlayAttackSequences then hands each slash's PlayerAttack to the player and the sword
 * collider, broadcasts it, and waits on the animation clock before starting the next slash.
 * Leaving the Attack state stops the remaining slashes, the slow motion and the geyser at their
 * next check.
 */
using UnityEngine;
using System.Collections;

public class DefaultSuperAttack : SuperAttack {
	public GameObject		superFxPrefab;
	public GameObject		geyserFxPrefab;
	/// <summary>
	/// Indexed per slash together with attackDirections, damageMultipliers and sequenceTimes; only
	/// this array's length and sequenceTimes' length are compared, but the other two are read at
	/// the same index.
	/// </summary>
	public string[] 		attackAnimations ;
	public PlayerAttack.Direction[] attackDirections ;
	public float[]			damageMultipliers ;
	/// <summary>
	/// Animation time in seconds that the current slash must reach before the next slash starts.
	/// </summary>
	public float[] 			sequenceTimes ;
	/// <summary>
	/// Paired by index with slowMotionTimes: each phase sets Time.timeScale and holds it for that
	/// many seconds, measured by WaitForSeconds in scaled time.
	/// </summary>
	public float[]			timeScales ;
	public float[]			slowMotionTimes ;

	protected PlayerCollisionData		m_swordCollisionData ;
	protected ParticleSystemController 	m_superTornadoFx;
	protected ParticleSystemController 	m_superAtkGeyser;

	public override void Init() {
		base.Init() ;

		Transform swordBone = m_player.transform.FindInHierarchy("Sword_Bone");
		if( null != swordBone ) {
			m_swordCollisionData = swordBone.gameObject.GetComponent<PlayerCollisionData>();
		}

		m_superTornadoFx = InstantiateFx(superFxPrefab);
		m_superAtkGeyser = InstantiateFx(geyserFxPrefab);
	}

	protected override void OnDestroy() {
		base.OnDestroy();

		// Stopping by name only reaches coroutines started by name, which is how TriggerSlowmotion
		// is started; the time scale is global, so it is reset here or it would stay slowed.
		StopCoroutine("TriggerSlowmotion");
		Time.timeScale = 1f;
	}

	protected override IEnumerator PlayAttackSequences() {
		// On mismatched or missing arrays the attack is skipped without changing the player's
		// state.
		if (attackAnimations == null || sequenceTimes == null || attackAnimations.Length != sequenceTimes.Length) {
			yield break;
		}

		m_player.ChangeState(Player.State.Attack);
		int index = 0;

        // One PlayerAttack instance is reused and overwritten for every slash, so anything holding
        // the reference sees the latest slash's values.
        PlayerAttack attack = new PlayerAttack();
        // Force clean hit check and animation interruption for the super attack slashes
        attack.forceCleanHit = true;
        attack.interuptAnimation = true;

		m_superTornadoFx.Play();
		
		StartCoroutine("TriggerSlowmotion");
		while(index < attackAnimations.Length) {
			if (m_player.CurrentState != Player.State.Attack) {
				Dbg.Log("Super Attack was canceled while performing slashes combo.", Dbg.NBLogType.COMMON_LOG);
				m_superTornadoFx.Stop(true);
				break;
			}

            attack.direction = attackDirections[index];
            attack.type = PlayerAttack.Type.Super;
            attack.animation = attackAnimations[index];
            attack.multiplier = damageMultipliers[index];
            attack.comboIndex = 0;

			m_player.CurrentAttack = attack ;
			if( null != m_swordCollisionData ) {
				m_swordCollisionData.attack = attack;
			}

			float fadeTime = 0.3f;
			m_player.AnimPlayer.Play(attack.animation, fadeTime);

			Messenger<PlayerAttack>.Invoke("player_begin_atk", attack);

			// Example: with sequenceTimes {0.4, 0.5}, the first slash hands over once its clip
			// reaches 0.4 s; a null current animation ends the wait at once.
			while (m_player.AnimPlayer.CurrentAnim != null && m_player.AnimPlayer.CurrentAnim.time < sequenceTimes[index]) {
				yield return null;
			}
			++index;
		}

		// With the monster still alive, a combo cut short or one that never set m_monsterHit
		// re-enables m_monsterAI; a full combo that hit plays the monster's stun animation
		// instead.
		if (m_monster.Data.Hp > 0) {
			if ( index < attackAnimations.Length || ! m_monsterHit) {
				m_monsterAI.enabled = true;
			} else if ( m_monster.AnimPlayer.enabled ) {
				m_monster.TryPlayAnim("Stun");
			}
		}

		m_superTornadoFx.Stop(true);

		// Waits until the animation playing at that moment reaches 1.7 s, or the player leaves the
		// Attack state.
		float geyserExplosionTime = 1.7f;
		while (m_player.AnimPlayer.CurrentAnim != null
			&& m_player.AnimPlayer.CurrentAnim.time < geyserExplosionTime
			&& m_player.CurrentState == Player.State.Attack)  {
			yield return null;
		}

		if (m_player.CurrentState == Player.State.Attack && m_superAtkGeyser != null) {
			m_superAtkGeyser.Play();
		} else {
			Dbg.Log("Super Attack was canceled before geyser.", Dbg.NBLogType.COMMON_LOG);
		}

		// The coroutine only finishes once the player can attack again.
		while(!m_player.IsReadyToAttack) {
			yield return null;
		}
	}

	protected IEnumerator TriggerSlowmotion() {
		if (timeScales == null || slowMotionTimes == null || timeScales.Length != slowMotionTimes.Length) {
			yield break;
		}

        // Check to make sure player is still in attack state, or else exit the slow mo state
		int index = 0;
		while(index < slowMotionTimes.Length) {
			if (m_player.CurrentState != Player.State.Attack) {
				break;
			}
			Time.timeScale = timeScales[index];
			yield return new WaitForSeconds(slowMotionTimes[index]);
			++index;
		}
		// Reached both after the last phase and after an early break, so the time scale always
		// ends at 1.
		Time.timeScale = 1f;
	}

	protected ParticleSystemController InstantiateFx (GameObject p_prefab) {
		if( null != p_prefab ) {
			GameObject obj = Instantiate( p_prefab ) as GameObject;
			if( null != obj ) {
				// Adding the player's position makes the prefab's own position act as an offset
				// from the player.
				obj.transform.position += m_player.transform.position ;
				obj.transform.parent = m_player.transform;
				return obj.gameObject.GetComponent<ParticleSystemController>();
			}
		}
		return null ;
	}
}
