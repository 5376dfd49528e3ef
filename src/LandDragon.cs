/*
 * A land dragon monster whose dive and emerge sequence suppresses idling, stunning and
 * end-of-animation handling while it is underground. The diving flag stays true from Dive until
 * OnEmergeDown, and fullyUnderGround is true only between OnDiveEnd and Emerge.
 */
using UnityEngine;
using System.Collections.Generic;

public class LandDragon : Monster
{
	List<KeyValuePair<string, MonsterAttack.Type>> m_attackAnimationSets;
	
	
	public static readonly string RAKE_ATK_ANIM = "Att_Rake";
	public static readonly string SNAP_ATK_ANIM = "Att_Snap";
	public static readonly string SLAM_ATK_ANIM = "Att_Slam";
	public static readonly string GEYSER_ATK_ANIM = "Geyser";

	public bool slamming { get; set; }
	public bool diving { get; private set; }
	public bool fullyUnderGround { get; private set; }

	public float slamKnockSpeed
	{
		get
		{
			// A constant; the setter discards any value.
			return 13f;
		}
		private set
		{
		}
	}

	public override void Idle()
	{
		// The state still changes to Idle while diving or slamming; only the idle animation and
		// the OnIdle message are held back.
		if (ChangeState(State.Idle) && !diving && !slamming)
		{
			RandomIdleAnim(0.4f, true);
			SendMessage("OnIdle");
		}
	}

	public bool CanJump()
	{
		return CanBecomeIdle() && (CurrentState != State.Cutscene);
	}

	public bool CanDive()
	{
		return CanBecomeIdle() && (CurrentState != State.Cutscene);
	}

	public override bool CanPlayCutscene()
	{
		return IsReachableFromCurrent(State.Cutscene);
	}

	public override bool CanStun()
	{
		return base.CanStun() && !diving;
	}

	public void Dive()
	{
		if (ChangeState(Monster.State.Idle))
		{
			Dbg.Log("Diving", Dbg.NBLogType.COMMON_LOG);
			
			m_anim.Play("Dive");
			
			diving = true;
			fullyUnderGround = false;

			Messenger.Invoke(LandDragonEvent.LAND_DRAGON_DIVE);
		}
	}

	public override bool PlayIntro()
	{
		if (base.PlayIntro())
		{
			// The emerge animation plays five seconds after the intro, without the state change or
			// emerge event that Emerge sends.
			Invoke("EmergeIntro", 5f);
			return true;
		}

		return false;
	}

	void EmergeIntro()
	{
		m_anim.Play("Emerge", 0f);
	}

	public void Emerge()
	{
		if (ChangeState(Monster.State.Idle))
		{
			fullyUnderGround = false;
			m_anim.Play("Emerge", 0f);

			Messenger.Invoke(LandDragonEvent.LAND_DRAGON_EMERGE);
		}
	}

	void OnDiveEnd()
	{
		fullyUnderGround = true;
		EnableShadow(false);
	}

	protected void OnEmergeDown()
	{
		EnableShadow(true);
		diving = false;
	}

	public void Stunned()
	{
		SingletonComponent<StunLogic>.Instance.StunMonster(10f);
	}

	protected override void OnAnimEnded(string p_anim)
	{
		if (!enabled)
		{
			return;
		}

		// End-of-animation handling is ignored during the dive so the base state machine does not
		// advance.
		if (!diving)
		{
			base.OnAnimEnded(p_anim);
		}
	}

	public List<KeyValuePair<string, MonsterAttack.Type>> attackAnimationSets
	{
		get
		{
			return m_attackAnimationSets;
		}
	}

	protected override void InitAttackAnimations()
	{
		base.InitAttackAnimations();

		// One index is one set, not one animation
		m_attackAnimationSets = new List<KeyValuePair<string, MonsterAttack.Type>>();
		// Each animation is paired with a type from its position in its set: a set of "A" and "B"
		// gives (A, 0) and (B, 1).
		foreach (List<string> animationSet in m_attackAnimations)
		{
			int attackType = 0;
			foreach (string anim in animationSet)
			{
				m_attackAnimationSets.Add(new KeyValuePair<string,MonsterAttack.Type>(anim, (MonsterAttack.Type) attackType));
				++ attackType;
			}
		}

		// Exclude Snap animation
		List<string> simpleMix = m_attackAnimations[1];
		// The removal happens after flattening, so attackAnimationSets still lists Snap while the
		// second set no longer does.
		simpleMix.Remove(SNAP_ATK_ANIM);
	}
}
