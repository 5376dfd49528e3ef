/*
 * Turns monster hits into damage on the player once per frame. OnPlayerGetHit stores the latest
 * MonsterCollisionData, and the block, dodge and perfect-defense messages set flags earlier in the
 * frame. LateUpdate then runs, in order, CalculatePlayerDamage, DealDamageToPlayer,
 * DeterminePlayerReaction and BroadcastEvent, and clears the stored hit and the block flags.
 * Knockback hands control away through KnockPlayer and gets it back when the player has run back
 * to the battle reference position.
 */
using UnityEngine;


public class PlayerDamageLogic : BattleLogic
{	
	/// <summary>
	/// One instance is refilled for every hit and is the same object sent with each
	/// "player_receive_dmg" message, so listeners see it change on the next hit.
	/// </summary>
	protected DamageData m_damage = new DamageData();
	
	//Monster attack, collision, damage
	protected MonsterCollisionData m_collData;
	//is the player going to block
	protected bool m_blockSucceed;
	
	//is the player going to perfect dodge or perfect block
	protected bool m_perfectDefense;
	
	//did the player perform a heavy block?
	protected bool m_heavyBlock;
	//damage multiplier if player performed a block
	protected float m_blockDamageMod = 0.25f;

	/// <summary>
	/// While this is true, LateUpdate leaves a stored hit pending instead of processing it.
	/// </summary>
	protected bool m_cutscenePlaying;
	
	/// <summary>
	/// Set by "battle_exit" and never cleared in this class, so after a retreat no further hits are
	/// processed.
	/// </summary>
	protected bool m_retreating;

	/// <summary>
	/// Ends invincibility given during a tumble by calling OnInvincibleTimeEnd by name when the
	/// countdown finishes.
	/// </summary>
	protected NBTimer m_invincibleTimer;
	
	protected DamageBarBehavior m_healthBar;
	
	/// <summary>
	/// Every listener added here is removed in OnDestroy with the same name and handler; a change
	/// to one list must be made in the other.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		
		m_healthBar = gameObject.AddComponent<DamageBarBehavior>();
		m_invincibleTimer = gameObject.AddComponent<NBTimer>();
		m_invincibleTimer.Name = "Invincible Time";
		
		Messenger.AddListener("battle_exit", OnPlayerRetreat);
		Messenger.AddListener("normal_block", OnNormalBlock);
		Messenger.AddListener("perfect_block", OnPerfectBlock);
		Messenger.AddListener("block_failed", OnBlockFailed);
		Messenger<Player.DodgeDirection>.AddListener("perfect_dodge_start", OnPerfectDodge);
		Messenger<MonsterCollisionData>.AddListener("player_get_hit", OnPlayerGetHit);
		Messenger<PlayerCollisionData>.AddListener("monster_get_hit", OnMonsterGetHit);
		Messenger.AddListener("perfect_block_end", OnPerfectBlockEnd);
		Messenger.AddListener("perfect_dodge_end", OnPerfectDodgeEnd);
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		Messenger.RemoveListener("battle_exit", OnPlayerRetreat);
		Messenger.RemoveListener("normal_block", OnNormalBlock);
		Messenger.RemoveListener("perfect_block", OnPerfectBlock);
		Messenger.RemoveListener("block_failed", OnBlockFailed);
		Messenger<Player.DodgeDirection>.RemoveListener("perfect_dodge_start", OnPerfectDodge);
		Messenger<MonsterCollisionData>.RemoveListener("player_get_hit", OnPlayerGetHit);
		Messenger<PlayerCollisionData>.RemoveListener("monster_get_hit", OnMonsterGetHit);
		Messenger.RemoveListener("perfect_block_end", OnPerfectBlockEnd);
		Messenger.RemoveListener("perfect_dodge_end", OnPerfectDodgeEnd);
	}

	
	protected override void OnBattleStart()
	{
		base.OnBattleStart();
		
		// Sliders are bound by the exact object names among objects tagged "HealthBar"; if neither
		// name matches, the sliders are left as they were, but the bar still watches the player
		// data.
		GameObject[] list = GameObject.FindGameObjectsWithTag("HealthBar");
		if(m_healthBar != null && list != null)
		{
			foreach(GameObject go in list)
			{
				if(go.name == "playerHealthBar")
				{
					m_healthBar.ForegroundSlider = go.GetComponent<SliderSmoothExpand>();
				}
				
				if(go.name == "playerHealthBarBG")
				{
					m_healthBar.BackgroundSlider = go.GetComponent<SliderSmoothExpand>();
				}
			}
			
			m_healthBar.WatchingData = m_player.Data;
		}
		
		// Clears any perfect-defense state left from before the battle, so the first hit is not
		// absorbed.
		m_perfectDefense = false;
	}
	
	
	protected override void OnCutsceneStart(CutsceneController.CutsceneType p_type)
	{
		base.OnCutsceneStart(p_type);
		
		m_cutscenePlaying = true;
		m_perfectDefense = false;
	}
	
	
	protected override void OnCutsceneFinish(CutsceneController.CutsceneType p_type)
	{
		base.OnCutsceneFinish(p_type);
		
		m_cutscenePlaying = false;
	}
	
	
	protected override void OnPause( bool p_flag )
	{
		base.OnPause(p_flag);
		
		// The health bar stops updating while the game is paused and resumes when it is unpaused.
		m_healthBar.enabled = !p_flag;
	}
	
	
	protected virtual void OnPlayerGetHit(MonsterCollisionData p_collData)
	{
		// Hits that land once the player has 0 HP are ignored.
		if( m_player.Data.Hp == 0 )
		{
			return;
		}
		// Only the newest hit is kept; a second hit in the same frame replaces the first before
		// LateUpdate runs.
		this.m_collData = p_collData;
	}
	
	
	protected virtual void OnMonsterGetHit(PlayerCollisionData p_collData)
	{
		// An attack by the player ends any open perfect-defense window.
		this.m_perfectDefense = false;
	}
	
	
	protected virtual void OnPlayerRetreat()
	{
		m_retreating = true;
	}
	
	
	protected virtual void OnNormalBlock()
	{
		m_blockSucceed = true;
		m_perfectDefense = false;
		m_heavyBlock = false;
	}
	
	
	
	protected virtual void OnPerfectBlock()
	{
		m_blockSucceed = true;
		m_perfectDefense = true;
		m_heavyBlock = false;
	}
	
	
	protected virtual void OnBlockFailed()
	{
		// The heavy-block flag depends on the hit already being stored; it is raised only when
		// that stored attack is Heavy.
		if(m_collData != null && m_collData.attack.type == MonsterAttack.Type.Heavy)
		{
			m_heavyBlock = true;
		}
	}
	
	
	protected virtual void OnPerfectDodge(Player.DodgeDirection p_dir)
	{
		if( m_player.Data.Hp == 0 )
		{
			return;
		}
		// Perfect dodges are ignored once HP is 0, as in OnPlayerGetHit.
		m_perfectDefense = true;
	}
	protected virtual void OnPerfectBlockEnd()
	{
		m_perfectDefense = false;
	}
	protected virtual void OnPerfectDodgeEnd()
	{
		m_perfectDefense = false;
	}

	protected override void LateUpdate()
	{
		// A hit is held rather than dropped while the player is retreating, a cutscene plays or
		// the monster is at 0 HP. It is processed on a later frame if these conditions clear.
		if(!m_retreating && m_collData != null && m_monster.Data.Hp > 0 && !m_cutscenePlaying)
		{
			CalculatePlayerDamage();
			// Drops any fractional part, so the applied and broadcast damage is a whole number.
			m_damage.finalDamage = (int)m_damage.finalDamage;
			DealDamageToPlayer();
			DeterminePlayerReaction();
			BroadcastEvent();
			
			// Clearing these after processing stops one hit, block or heavy block from applying to
			// the next hit.
			m_collData = null;
			
			m_blockSucceed = false;
			m_heavyBlock = false;
		}
	}
	
	
	protected virtual void CalculatePlayerDamage()
	{
		// Invincibility makes the multiplier 0, so an invincible player takes 0 damage while the
		// rest of the damage steps still run.
		float damageMult = m_player.Invincible ? 0 : m_collData.attack.multiplier;
		if (m_perfectDefense)
		{
			damageMult = 0;
			m_damage.damageType = DamageType.Block;
		}
		else
		{
			// A collision without direct damage goes through BattleDamageCalculator with the
			// attacker's and player's data. Only this path stops the combo timer.
			if (Mathf.Approximately(m_collData.directDamage, 0))
			{
				// Combat effectiveness calculation
				bool isCriticalHit = false;
				BattleDamageCalculator.CalculateDamage(m_collData.attackerData, m_player.Data, true, m_collData.ignoreArmour, out m_damage.rawDamage, out m_damage.finalDamage, out isCriticalHit);
				
				// stop combo timer
				m_player.ComboRecognitionTimer.Stop();
				
				// Example of a blocked hit: calculated damage 40 with an attack multiplier of 1.5
				// becomes 40 × 1.5 × 0.25 = 15. A blocked Roar does 0 damage.
				if (m_blockSucceed == true)
				{
					// Do slightly less damage on block
					if (m_collData.attack.type == MonsterAttack.Type.Roar)
					{
						damageMult = 0;
					}
					else
					{
						damageMult *= m_blockDamageMod;
					}
					m_damage.damageType = DamageType.Block;
				}	
				else
				{
					m_damage.damageType = isCriticalHit ? DamageType.Critical : DamageType.Normal;
					
					// A failed block against a Heavy attack still gets the 0.25 reduction, but
					// keeps the Normal or Critical type.
					if(m_heavyBlock)
					{
						damageMult *= m_blockDamageMod;
					}
				}
			}
			else
			{
				// Direct damage skips the armour and critical calculation and is always reported
				// as Critical.
				m_damage.rawDamage = m_damage.finalDamage = m_collData.directDamage;
				m_damage.damageType = DamageType.Critical;
			}
		}
		
		// The multiplier applies to both values on every path, including 0 for perfect defense and
		// invincibility.
		m_damage.rawDamage *= damageMult;
		m_damage.finalDamage *= damageMult;
	}

	protected virtual void DeterminePlayerReaction()
	{
		// A perfect block or dodge gives no hit reaction.
		if (m_perfectDefense)
		{
			return;
		}
		
		// if player is invincible, do not perform any hit reaction
		m_blockSucceed |= m_player.Invincible;
		
		// We don't do any animation reaction if player blocks attack
		if(m_blockSucceed)
		{
			// Here a block also covers an invincible player, because invincibility was merged into
			// the block flag above; the player stays ready with no hit animation.
			m_player.IsReady = true;
		}
		else
		{
			// A positive knockSpeed knocks the player back instead of playing a hit animation.
			if (m_collData.attack.knockSpeed <= 0)
			{
				if( m_player.Data.Hp > 0 )
				{
					string currentAnimName = m_player.AnimPlayer.CurrentAnimName;
					Player.HitReact reactionDir = Player.HitReact.Bottom;
					// A tumble happens only if the player is not already tumbling and one trigger
					// holds. With MaxHp 200, for example, a hit of 50 or more causes a tumble on
					// its own. Strafing, critical hits, zone None and Signature attacks also
					// trigger it.
					bool isTumble = currentAnimName != "Tumble";
					isTumble = isTumble && (m_damage.damageType == DamageType.Critical || m_damage.finalDamage >= m_player.Data.MaxHp * 0.25f || m_player.AnimPlayer.CurrentAnimName.Contains("Strafe") 
												|| m_collData.attack.zone == MonsterAttack.Zone.None || m_collData.attack.type == MonsterAttack.Type.Signature);
					// The attack zone is cast to a HitReact direction except for None and Area,
					// which keep Bottom.
					if (m_collData.attack.zone != MonsterAttack.Zone.None && m_collData.attack.zone != MonsterAttack.Zone.Area)
					{
						reactionDir = (Player.HitReact)m_collData.attack.zone;
					}

					if (isTumble)
					{
						m_player.AnimPlayer.Play("Tumble");
					}
					else
					{
						if (m_collData.attack.type == MonsterAttack.Type.Heavy)
						{
							m_player.PlayHitHeavyAnim(reactionDir);
						}
						else
						{
							m_player.PlayHitAnim(reactionDir);
						}
					}
					// Tests the animation from before this hit: a player hit while already
					// tumbling becomes invincible for the current animation's time.
					if (currentAnimName == "Tumble")
					{
						m_player.Invincible = true;
						m_invincibleTimer.CountDown(m_player.AnimPlayer.CurrentAnim.time, "OnInvincibleTimeEnd");
					}
                    m_player.ChangeState(Player.State.Hit);
				}
			}
			else
			{
				KnockPlayer(m_collData.attack.knockSpeed);
			}
		}
	}

	protected virtual void DealDamageToPlayer()
	{
		m_player.TakeDamage(m_damage.finalDamage);
	}
	
	
	protected virtual void BroadcastEvent()
	{
		m_damage.attacker = m_collData.attackerData;
		m_damage.defender = m_player.Data;
		Messenger<DamageData>.Invoke("player_receive_dmg", m_damage);
	}
	
	
	protected void OnInvincibleTimeEnd()
	{
		m_player.Invincible = false;
	}
	

	protected virtual void OnPlayerFinishKnockback()
	{
		// Example of the return position: the reference point minus the player's forward vector
		// times the reference distance, so a player 5 units back after knockback with distance 3
		// runs 2 units forward.
		Vector3 returnPos = SingletonComponent<BattleManager>.Instance.BattleReferencePoint -
										  m_player.transform.forward*SingletonComponent<BattleManager>.Instance.BattleReferenceDistance;
		if(m_player.transform.position != returnPos)
		{
			m_player.RunTo(returnPos, 10f, OnPlayerFinishReturn);
		}
		else
		{
			OnPlayerFinishReturn();
		}
		
	}
	
	//We do this since when you got hit, your movement will be taken away until it's done
	protected virtual void OnPlayerFinishReturn()
	{
		m_playerController.enabled = true;
		m_monsterAI.enabled = true;
		m_monster.Idle();
	}
	
	//stop the whole battle for a while. 
	//first the player will be knocked back and then all movement controll will be given back to player
	protected virtual void KnockPlayer(float p_speed)
	{
		// The monster AI and player controller stay disabled until OnPlayerFinishReturn turns them
		// back on after knockback and the run back.
		m_monsterAI.enabled = false;
		m_playerController.enabled = false;
		m_player.KnockBack(p_speed, OnPlayerFinishKnockback);	
		m_player.ChangeState(Player.State.Hit);
	}
}
