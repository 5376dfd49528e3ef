/*
 * Extends blocking for the dragon: every hit records whether it came from a fireball, so a perfect
 * block can turn that fireball back. A blocked fireball is aimed at the dragon's flying target,
 * retagged and re-armed as the player's special attack. In the final phase, a perfect block makes
 * the dragon play a hit instead; on the ground the base behaviour runs. The perfect_block and
 * perfect_block_end messages bracket each deflection.
 */
using UnityEngine;
using System.Collections;

public class EpicDragonBlockLogic : BlockSystem
{
    [SerializeField] float m_deflectDelayIdleTime = 0.2f;

    EpicDragon m_dragon;
    EpicDragonAI m_dragonAI;
    EpicDragonFireBall m_fireBall;

    protected override void OnBattleReady()
    {
        base.OnBattleReady();

        // Direct casts throw if the monster or its AI is not the dragon type.
        m_dragon = (EpicDragon)m_monster;
        m_dragonAI = (EpicDragonAI)m_monsterAI;
    }

    protected override void OnPlayerGetHit(MonsterCollisionData p_collData)
    {
        // Set or cleared on every hit, so it refers to the most recent hit.
        if(null != p_collData && null != p_collData.attack && EpicDragon.IsFireBallAttack(p_collData.attack))
        {
            m_fireBall = p_collData.gameObject.GetComponent<EpicDragonFireBall>();
        }
        else
        {
            m_fireBall = null;
        }

        base.OnPlayerGetHit(p_collData);
    }

    protected override void OnPerfectBlock(MonsterAttack p_attack)
    {
        Dbg.Log("Perfect Block", Dbg.NBLogType.COMMON_LOG);

        if(null != m_fireBall)
        {
            m_perfectBlock = true;

            // Clearing playExplosion and changing the target send the fireball back. Tagged Player
            // with its collider on, it can hit the dragon, and its collision data now credits the
            // player with a Special attack.
            m_fireBall.playExplosion = false;
            m_fireBall.target = m_dragon.flyingTarget.position;

            m_fireBall.gameObject.tag = "Player";
            m_fireBall.collider.enabled = true;

            PlayerCollisionData collData = m_fireBall.playerCollisionData;
            if(null != collData)
            {
                collData.attacker = m_player.gameObject;
                collData.attackerData = m_player.Data;
                collData.attack = new PlayerAttack();
                collData.attack.type = PlayerAttack.Type.Special;
            }

            StartCoroutine(m_player.DelayIdle(m_deflectDelayIdleTime, true));
            SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_player_perfect_block", 1f);

            Messenger.Invoke("perfect_block");
        }
        else if(m_dragonAI.phase == EpicDragonAI.Phase.FINAL)
        {
            m_perfectBlock = true;
            StartCoroutine(PlayFallingRepelAttack());
            SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_player_perfect_block", 1f);
        }
        else if(!m_dragon.flying)
        {
            base.OnPerfectBlock(p_attack);
        }
    }

    protected override void OnPlayerFinishBlock()
    {
        // perfect_block_end is sent here only for a deflected fireball; the final-phase path sends
        // its own from PlayFallingRepelAttack.
        if(m_perfectBlock && null != m_fireBall)
        {
            Messenger.Invoke("perfect_block_end");
        }

        m_fireBall = null;
    }

    /// <summary>
    /// Freezes the player and the combo timer for m_deflectDelayIdleTime seconds (0.2 by default).
    /// Meanwhile the dragon plays a heavy upward hit, or a normal one when the heavy one does not
    /// play. Afterwards everything is restored.
    /// </summary>
    IEnumerator PlayFallingRepelAttack()
    {
        Messenger.Invoke("perfect_block");
        m_player.ChangeState(Player.State.Idle);
        m_player.IsReady = false;
        if(m_player.ComboRecognitionTimer != null)
        {
            m_player.ComboRecognitionTimer.Pause(true);
        }

        m_player.enabled = false;
        m_playerController.enabled = false;

        if(!m_monster.PlayHitHeavyAnim(PlayerAttack.Direction.BottomToTop))
        {
            m_monster.PlayHitAnim(PlayerAttack.Direction.BottomToTop);
        }

        yield return new WaitForSeconds(m_deflectDelayIdleTime);
        
        m_player.IsReady = true;

        m_player.enabled = true;
        m_playerController.enabled = true;
        if(m_player.ComboRecognitionTimer != null)
        {
            m_player.ComboRecognitionTimer.Pause(false);
        }

        Messenger.Invoke("perfect_block_end");
    }
}
