/*
 * While an object named FX_Wing_Flame(Clone) exists, a riposte dodge becomes a normal strafe and
 * re-enables the monster AI. Otherwise the base riposte runs.
 */
using UnityEngine;

public class WingDragonDodgeLogic : DodgeSystem
{
	protected override void RipostDodgeLogic(Player.DodgeDirection p_dir)
	{
        // 第一形态的苟延残喘状态下，不允许再使用反击
        // 再说了，用什么反击呢
        if (GameObject.Find("FX_Wing_Flame(Clone)") != null)
        {
            m_dodgeResult = DodgeResult.Normal;
            StrafeLogic(p_dir);

            m_monsterAI.enabled = true;
            return;
        }

        base.RipostDodgeLogic(p_dir);
	}
}
