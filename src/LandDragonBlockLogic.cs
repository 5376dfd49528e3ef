/*
 * Changes blocking while the land dragon is diving: ordinary blocks are ignored, and a perfect
 * block is downgraded to a normal block hit. That plays "BlockHit", enters the Hit state, clears
 * m_perfectBlock and broadcasts "normal_block".
 */
using UnityEngine;

public class LandDragonBlockLogic : BlockSystem
{
    protected override void OnPlayerBlock()
    {
        LandDragon p_dragon = (LandDragon)m_monster;

        if (!p_dragon.diving) {
            base.OnPlayerBlock();
        }
    }

    protected override void OnPerfectBlock(MonsterAttack p_attack)
    {
        LandDragon p_dragon = (LandDragon)m_monster;

        if (p_dragon.diving) {
            m_player.AnimPlayer.Play("BlockHit");
            m_player.ChangeState(Player.State.Hit);
            m_perfectBlock = false;

            Messenger.Invoke("normal_block");
        }
        else {
            base.OnPerfectBlock(p_attack);
        }
    }
}
