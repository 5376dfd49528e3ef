/*
 * Tunes a wolf's animations and collider: the exhaust idles and the exhaust attack are removed,
 * and the body collider is switched off through the airborne part of its Signature attack.
 */
using UnityEngine;
using System.Collections.Generic;

public class Wolf : Monster
{
    protected override List<string> RetreiveIdleAnimList()
    {
        List<string> retVal = base.RetreiveIdleAnimList();
        // List.Remove drops only the first match and ignores names that are not in the list.
        retVal.Remove("Idle_Exhaust");
        retVal.Remove("Idle_04");
        return retVal;
    }

    protected override void InitAttackAnimations()
    {
        base.InitAttackAnimations();
        // Remove exhaust anim
        m_attackAnimations[0].Remove("Att_Exhaust_01");
    }

    protected override void OnExit(System.Enum p_current, System.Enum p_next)
    {
        Monster.State current = (Monster.State)p_current;
        if (current == State.Attack)
        {
            // Restores the collider when the wolf leaves Attack, in case the state ends during the
            // frames where it is disabled.
            this.collider.enabled = true;
        }

        base.OnExit(p_current, p_next);
    }

    protected override void Update()
    {
        base.Update();

        if (CurrentState != State.Attack)
            return;
        // don't let the wolf collider hurt player if the wolf jump in air.
        if (CurrentAttack != null 
            && CurrentAttack.animationName == "Signature"
            && m_anim.CurrentAnim != null)
        {
            int curFrame = m_anim.CurrentAnim.GetFrame();
            // Example: frame 15 keeps the collider on, frames 16 to 69 turn it off, and frame 70
            // turns it back on.
            if (curFrame > 15 && curFrame <= 69)
            {
                this.collider.enabled = false;
            }
            else
            {
                this.collider.enabled = true;
            }
        }

    }
}
