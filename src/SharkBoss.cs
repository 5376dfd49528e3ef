/*
 * Extends the base boss update so that, during the Att_Special_01 attack, the collider is off
 * between frames 16 and 74 and on otherwise.
 */
using UnityEngine;

public class SharkBoss : Monster_TrashBoss 
{
	protected override void Update ()
	{
		base.Update ();
		if( CurrentState != State.Attack )
		{
			return;
		}
		if( CurrentAttack !=null && CurrentAttack.animationName == "Att_Special_01" && m_anim.CurrentAnim != null )
		{
			// check frame
			int l_frame = m_anim.CurrentAnim.GetFrame();
			
			// in spin mode
			if( l_frame > 15 && l_frame < 75 )
			{
				collider.enabled = false;
			}
			else
			{
				collider.enabled = true;
			}
		}
	}
}
