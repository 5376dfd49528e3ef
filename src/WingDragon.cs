/*
 * Plays the wing dragon's three-part signature attack (take-off, hovering idle and landing) and
 * turns its collider off while it is airborne. OnAnimEnded chains each part into the next,
 * IsFlying works out the airborne window from the current animation and frame, and Update applies
 * that result to the collider every frame.
 */
using UnityEngine;

/// <summary>
/// This script handles the FLAME spitting from Wing dragon.
/// </summary>
public class WingDragon : Monster {
	public static readonly string SIGNATURE_ATK_BEGIN_ANIM = "Signature_Attack";
	public static readonly string SIGNATURE_ATK_IDLE_ANIM = "Signature_Attack_Idle";
	public static readonly string SIGNATURE_ATK_LANDIG_ANIM = "Signature_Attack_Landing";

	private bool m_isFlameOnPlayer;
	public bool isFlameOnPlayer
	{
		get { return m_isFlameOnPlayer; }
		set { m_isFlameOnPlayer = value; }
	}
	
	/// <summary>
	/// Update rewrites collider.enabled every frame from IsFlying, so a value set here lasts only
	/// until the next Update.
	/// </summary>
	public void SetAttackable(bool isAttackable)
	{
		gameObject.collider.enabled = isAttackable;
	}

    public GameObject GetAttackPointNode(string p_pointName)
    {
        // Returns the first attack point whose name matches exactly, or null with a warning when
        // none does.
        foreach (Collider c in m_attackPoints)
        {
            if (c.name == p_pointName)
            {
                return c.gameObject;
            }
        }
        Dbg.LogWarn("WingDragon::GetAttackPointPosition(): Not found: " + p_pointName);
        return null;
    }
	
	public void PlayPreFireballAttack()
	{
		m_anim.Play( SIGNATURE_ATK_BEGIN_ANIM, 0.1f );
	}
	
	public void PlayFireballIdle()
	{
		m_anim.Play( SIGNATURE_ATK_IDLE_ANIM, 0.1f );
	}
	
	public void PlayFireballLanding()
	{
		m_anim.Play( SIGNATURE_ATK_LANDIG_ANIM, 0.1f );
	}

	public bool IsFlying()
	{
		if( null == m_anim || null == m_anim.CurrentAnim )
		{
			return false;
		}
		
		// Example: Signature_Attack counts as grounded at frame 8 and airborne from frame 9;
		// Signature_Attack_Landing counts as airborne through frame 5 and grounded from frame 6.
		int frame = m_anim.CurrentAnim.GetFrame();
		
		// The following is to check the window when the dragon spits out fireballs
		bool  retVal = m_anim.CurrentAnimName == SIGNATURE_ATK_IDLE_ANIM; // spitting
		retVal |= (m_anim.CurrentAnimName == SIGNATURE_ATK_BEGIN_ANIM && frame >= 9); // take-off
		retVal |= (m_anim.CurrentAnimName == SIGNATURE_ATK_LANDIG_ANIM && frame < 6); // landing
		return retVal;
	}
	
	protected override void Update ()
	{
		base.Update();
		
		// Desable the colider while flying
		if( gameObject.collider != null )
		{
			if ( IsFlying() )
			{
				gameObject.collider.enabled = false;
			}
			else
			{
				gameObject.collider.enabled = true;
			}
		}
	}
	
	protected override void OnAnimEnded (string p_anim)
	{
		// While this component is disabled, an ended animation is neither chained to the next part
		// nor passed on to the base handling.
		if( !enabled )
		{
			return;
		}

		if( SIGNATURE_ATK_BEGIN_ANIM == p_anim ) // take-off
		{
			AnimPlayer.Play( SIGNATURE_ATK_IDLE_ANIM, 0.1f );
		}
		else if( SIGNATURE_ATK_IDLE_ANIM == p_anim  ) // landing
		{
			AnimPlayer.Play( SIGNATURE_ATK_LANDIG_ANIM, 0.1f );
		}
		else
		{
			base.OnAnimEnded(p_anim);
		}
	}
}
