/*
 * Extends Monster with flying, gliding, take-off and landing behaviour for a dragon. Static tables
 * of animation names are used to pick random variants and to classify attacks as fireball or
 * fire-breath. The TakeOff and Land coroutines set the flying, takingOff and invincibility flags
 * around their animations. The idle, hit and turn overrides then choose by state in a fixed order:
 * takingOff, flying, tumble, gliding, and otherwise the base behaviour.
 */
using UnityEngine;
using System.Collections;

public class EpicDragon : Monster
{
	public const string TAKE_OFF_ANIM = "TakeOff";
	public const string LANDING_ANIM = "TakeOff_Recovery";
	
	public const string FLYING_FIREBALL_ANIM = "Flight_Att_Fireball";
	public const string FLYING_FIREBALL_RAPID_ANIM = "Flight_Att_Fireball_Rapid";
	public const string FLYING_FLAME_THROWER_ANIM = "Flight_Att_FlameThrower";
	public const string GROUND_FLAME_THROWER_COMBO = "Flight_Att_Combo";
	public const string GROUND_FLAME_THROWER_ANIM = "Att_FlameThrower";
	public const string GLIDE_IDLE_ANIM = "Glide_Idle";
	public const string GLIDE_HIT_LEFT_ANIM = "Glide_Hit_Left";
	public const string GLIDE_HIT_RIGHT_ANIM = "Glide_Hit_Right";

	private static readonly string[] ms_flightFireballAnims = new string[]
	{
		FLYING_FIREBALL_ANIM,
		FLYING_FIREBALL_RAPID_ANIM
	};

	private static readonly string[] ms_flightIdleAnims = new string[]
	{
		"Flight_Idle_01"
	};

	private static readonly string[] ms_flightHitAnims = new string[]
	{
		"Flight_Hit_Left",
		"Flight_Hit_Right"
	};

	private static readonly string[] ms_glideAttackAnims = new string[]
	{
		"Glide_Att_Left",
		"Glide_Att_Right"
	};
	
	private static readonly string[] ms_glideHitAnims = new string[]
	{
		GLIDE_HIT_LEFT_ANIM,
		GLIDE_HIT_RIGHT_ANIM
	};
	
	private static readonly string[] ms_groundFireballAnims = new string[]
	{
		"Att_Fireball",
		"Att_Fireball_02"
	};
	
	public bool flying { get; private set;}
	public bool takingOff { get; private set; }
	[SerializeField]
	private Transform m_flyingTarget;
	public Transform flyingTarget { get { return m_flyingTarget; } }
	
	public static string[] FLYING_IDLE_ANIMS { get { return ms_flightIdleAnims; } }
	public static string[] GLIDE_ATTACK_ANIMS { get { return ms_glideAttackAnims; } }
	public static string[] GROUND_FIREBALL_ANIMS { get { return ms_groundFireballAnims; } }
	
	public static string RandomFlyingIdleAnim()
	{
		return ms_flightIdleAnims.RandomElement();
	}

	public static string RandomFlyingFireballAnim()
	{
		return ms_flightFireballAnims.RandomElement();
	}

	public static string RandomFlyingHitReactAnim()
	{
		return ms_flightHitAnims.RandomElement();
	}

	public static bool IsFlyingIdleAnim(string p_anim)
	{
		return System.Array.IndexOf(ms_flightIdleAnims, p_anim) >= 0;
	}
	
	public static bool IsFlyingFireballAnim(string p_anim)
	{
		return System.Array.IndexOf(ms_flightFireballAnims, p_anim) >= 0;
	}
	
	public static bool IsFlyingHitReactAnim(string p_anim)
	{
		return System.Array.IndexOf(ms_flightHitAnims, p_anim) >= 0;
	}
	
	protected override void Awake()
	{
		base.Awake();
		// Body-collider trigger hits from colliders with a different tag are forwarded to
		// OnTriggerEnter.
		m_bodyCollider.collisionCallback += OnTriggerEnter;
	}

	protected override void InitAttackAnimations()
	{
		base.InitAttackAnimations();
		
		// Removes glide attacks, flight fireballs and the flying flame thrower from the attack
		// animations the base collected.
		RemoveAttackAnimations(ms_glideAttackAnims);
		RemoveAttackAnimations(ms_flightFireballAnims);
		RemoveAttackAnimations(new string[] { FLYING_FLAME_THROWER_ANIM } );
	}

	public IEnumerator TakeOff()
	{
		// Both flags are set before the animation plays, so RandomIdleAnim does nothing for the
		// whole take-off.
		takingOff = true;
		flying = true;
		yield return StartCoroutine(m_anim.PlayAndWait(TAKE_OFF_ANIM));
		
		takingOff = false;
		m_anim.Play(RandomFlyingIdleAnim());
	}
	
	public IEnumerator Land()
	{
		Messenger.Invoke("epicdragon_landing");
		// The dragon is invincible and still counts as flying until the landing animation
		// finishes, and only then does it return to idle.
		m_invincible = true;
		yield return StartCoroutine(m_anim.PlayAndWait(LANDING_ANIM));
		
		m_invincible = false;
		flying = false;
		Idle();
	}
	
	#region Special Animations & Reactions. (override)
	public override void RandomIdleAnim(float p_fadeLength, bool p_loop)
	{
		// A tumble plays Recovery once and clears m_tumble, so the next idle call is a normal one.
		if (takingOff)
			return;
		
		if (flying)
			m_anim.Play(RandomFlyingIdleAnim(), p_fadeLength);
		else if (m_tumble) {
			m_tumble = false;
			m_anim.Play("Recovery", p_fadeLength);
		}
		else if (gliding) {
			m_anim.Play(GLIDE_IDLE_ANIM, p_fadeLength);
		}
		else base.RandomIdleAnim( p_fadeLength, p_loop );
	}
	
	public bool gliding { get; set; }
	
	private bool m_tumble;		// Prevent any animation react while the stumble (tumble) animation is playing.
	public override void PlayStumbleAnim() {
		base.PlayStumbleAnim();
		m_tumble = true;
	}
	
	/// <summary>
	/// On the ground the base turn is used. In flight the rotor turns directly, and turning is
	/// skipped while tumbling.
	/// </summary>
	public override void Turn(float p_angle) {
		if (!flying)
			base.Turn(p_angle);
		else if (!m_tumble)
		{
			m_rotor.BeginRotate(p_angle, 1, OnFinishOrient);
		}
	}
	
	public override bool PlayHitAnim(PlayerAttack.Direction p_dir) {
		if (flying)
		{
			m_anim.Play(RandomFlyingHitReactAnim());
			return true;
		}
		
		if(gliding)
		{
			string hitAnim = string.Empty;
			// The first two entries are empty. When the pick comes back null or empty, a random
			// glide hit is used instead.
			string[] anims = new string[]
			{ 
				"",
				"",
				GLIDE_HIT_RIGHT_ANIM, 
				GLIDE_HIT_LEFT_ANIM,
				GLIDE_HIT_RIGHT_ANIM,
				GLIDE_HIT_LEFT_ANIM,
				GLIDE_HIT_RIGHT_ANIM,
				GLIDE_HIT_LEFT_ANIM
			};
			hitAnim = PickHitAnimation(p_dir, anims);
			if(string.IsNullOrEmpty(hitAnim))
			{
				hitAnim = ms_glideHitAnims.RandomElement();
			}
			StartCoroutine(m_anim.PlaySequence(hitAnim, 0.06f, 0f));
			return true;
		}
		
		// While tumbling on the ground, no hit animation plays and false is returned.
		return m_tumble ? false : base.PlayHitAnim(p_dir);
	}
	
	public override bool PlayHitHeavyAnim(PlayerAttack.Direction p_dir) {
		// In the air or while gliding, heavy hits react the same way as light ones.
		if(flying || gliding)
			return PlayHitAnim(p_dir);
		
		return m_tumble ? false : base.PlayHitHeavyAnim(p_dir);
	}
	
	private void OnDragonTakeOff() {
		// Sends the take-off message only while a take-off is in progress.
		if (takingOff) {
			Messenger.Invoke ("epicdragon_take_off");
		}
	}
	#endregion
	
	/// <summary>
	/// Flying idle and glide idle count as idle in addition to the base idle set, but only while an
	/// animation is playing.
	/// </summary>
	public override bool IsPlayingIdleAnimation() {
		return null != m_anim
				&& m_anim.IsPlaying
				&& (IsFlyingIdleAnim(m_anim.CurrentAnimName) || m_anim.CurrentAnimName == GLIDE_IDLE_ANIM || base.IsPlayingIdleAnimation());
	}
	
	public static bool IsFireBallAttack(MonsterAttack p_attack)
	{
		if (p_attack == null)
			return false;
		
		return IsFlyingFireballAnim(p_attack.animationName) || System.Array.IndexOf(ms_groundFireballAnims, p_attack.animationName) >= 0;
	}
	
	/// <summary>
	/// Returns true for either flame-thrower name, or for any name containing the combo name when
	/// the attack zone is Area. Null gives false.
	/// </summary>
	public static bool IsFireBreathAttack(MonsterAttack p_attack)
	{
		if(p_attack == null)
			return false;
		
		return p_attack.animationName == FLYING_FLAME_THROWER_ANIM || 
	           p_attack.animationName == GROUND_FLAME_THROWER_ANIM ||
				(p_attack.animationName.Contains(GROUND_FLAME_THROWER_COMBO) && p_attack.zone == MonsterAttack.Zone.Area);
	}
}
