/*
 * Handles blocking. A block press starts a short timer, and a blockable hit that lands while the
 * timer is still counting becomes a perfect block. A later blockable hit becomes a normal block,
 * and an unblockable hit on a blocking player sends block_failed. A perfect block runs two
 * coroutines at once: one plays the player's repel counterattack, and the other staggers the
 * monster and then stuns it. The static enablePerfectBlock flag is shared with DodgeSystem, which
 * turns it off while a riposte is running.
 */
using UnityEngine;
using System.Collections;

public class BlockSystem : BattleLogic {
    /// <summary>
    /// Seconds after a block press during which a blockable hit still counts as perfect; each press
    /// in OnPlayerBlock restarts the countdown with this value.
    /// </summary>
    public static float perfectBlockPeriod = 0.18f;
    /// <summary>
    /// Static and shared by every BlockSystem: Awake sets it to true, and DodgeSystem.EnableSkill
    /// sets it to false while a riposte runs and back to true when the riposte ends.
    /// </summary>
    public static bool enablePerfectBlock = true;
    /// <summary>
    /// Makes every successful block perfect, but only while enablePerfectBlock is also true.
    /// </summary>
    public static bool alwaysPerfectBlock = false;

    /// <summary>
    /// Subscriptions follow enable and disable, so a disabled component gets no block or hit
    /// messages.
    /// </summary>
    protected virtual void OnEnable() {
        Messenger.AddListener("player_block", OnPlayerBlock);
        Messenger.AddListener("player_finish_block", OnPlayerFinishBlock);
        Messenger<MonsterCollisionData>.AddListener("player_get_hit", OnPlayerGetHit);
    }

    protected virtual void OnDisable() {
        Messenger.RemoveListener("player_block", OnPlayerBlock);
        Messenger.RemoveListener("player_finish_block", OnPlayerFinishBlock);
        Messenger<MonsterCollisionData>.RemoveListener("player_get_hit", OnPlayerGetHit);
    }

    protected override void Awake() {
        base.Awake();
        // The countdown lives in its own NBTimer component on this object, and its Counter is read
        // when a hit arrives.
        m_perfectBlockTimer = this.gameObject.AddComponent<NBTimer>();
        m_perfectBlockTimer.Name = "Perfect Block";

        BlockSystem.enablePerfectBlock = true;
    }

    protected virtual void OnPlayerBlock() {
        if (this.enabled && BlockSystem.enablePerfectBlock) {
            // Each press restarts the countdown, so a hit 0.1 s after pressing finds Counter above
            // zero and is perfect, while a hit after 0.18 s is only a normal block.
            m_perfectBlockTimer.CountDown(perfectBlockPeriod);
        }
    }
    
    protected virtual void OnPlayerFinishBlock() {
    }

    protected virtual void OnPlayerGetHit(MonsterCollisionData p_collData) {
        bool playerIsBlocking = m_player.IsBlocking();
        // A hit needs both an active block and a blockable attack; otherwise the method returns
        // without charging stamina or playing anything.
        bool p_IsDamageBlockable = playerIsBlocking && p_collData.attack.IsBlockable();
        
        Dbg.Log("Blocking: " + m_player.IsBlocking() + ", Blockable: " + p_collData.attack.IsBlockable(),
                Dbg.NBLogType.COMMON_LOG);
        if (p_IsDamageBlockable == false) {
            if (playerIsBlocking) {
                Messenger.Invoke("block_failed");
            }
            return;
        }
        
        Dbg.Log("Block Timer: " + m_perfectBlockTimer.Counter, Dbg.NBLogType.COMMON_LOG);
        // Perfect needs the global switch plus either a running timer or alwaysPerfectBlock;
        // anything else falls back to a normal block.
        if (BlockSystem.enablePerfectBlock &&
           (m_perfectBlockTimer.Counter > 0 
            || BlockSystem.alwaysPerfectBlock)) {
            this.OnPerfectBlock(p_collData.attack);
        }
        else {
            this.OnNormalBlock(p_collData.attack);
        }
    }

    protected virtual void OnNormalBlock(MonsterAttack p_attack) {
        Dbg.Log("Normal Block", Dbg.NBLogType.COMMON_LOG);
        m_player.AnimPlayer.Play("BlockHit");
        // A normal block costs m_blockStaminaCost (0.4 by default), while a perfect block pays
        // m_perfectBlockStaminaCost inside PlayPlayerRepelAttack instead.
        m_player.Stamina -= m_blockStaminaCost;
        m_perfectBlock = false;
        
        Messenger.Invoke("normal_block");
        
        // play sound
        SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_player_block_effect", 0.5f);
    }
    
    protected virtual void OnPerfectBlock(MonsterAttack p_attack) {
        Dbg.Log("Perfect Block", Dbg.NBLogType.COMMON_LOG);
        m_perfectBlock = true;
        this.StartCoroutine(this.PlayPlayerRepelAttack());
        this.StartCoroutine(this.PlayMonsterHitReact());
        
        // play sound
        SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_player_perfect_block", 1f);
        
        Messenger.Invoke("perfect_block");
    }

    /// <summary>
    /// Player input and the Player component stay disabled until the repel animation reaches 67%
    /// and the monster is still alive; they are not switched back on here if a cutscene starts or
    /// the monster has no HP left.
    /// </summary>
    protected IEnumerator PlayPlayerRepelAttack() {
        m_player.ChangeState(Player.State.Idle);
        m_player.IsReady = false;
        m_player.Stamina -= m_perfectBlockStaminaCost;
        if (m_player.ComboRecognitionTimer != null) {
            m_player.ComboRecognitionTimer.Pause();
        }
        m_player.enabled = false;
        m_playerController.enabled = false;
        this.StartCoroutine(m_player.AnimPlayer.PlaySequence("BlockRepel", 0.15f, 0f));
        // Waits until BlockRepel has played past 0.05 s before starting slow motion and the
        // counterattack.
        while (m_player.AnimPlayer.CurrentAnim.time <= 0.05f) {
            yield return null;
        }
        SingletonComponent<SlowMotionSystem>.Instance.LinearFade(15f, 0.6f, null);
        PlayerAttack.Direction[] attackDirections = new PlayerAttack.Direction[]{
            PlayerAttack.Direction.TopToBottom, 
            PlayerAttack.Direction.LeftToRight, 
            PlayerAttack.Direction.BottomToTop
        };
        // Integer Random.Range leaves out its upper bound, so the index is 0, 1 or 2, each equally
        // likely.
        int animIndex = Random.Range(0, attackDirections.Length);
        m_player.RepelAttack(attackDirections[animIndex]);
        CutsceneController cutsceneController = SingletonComponent<CutsceneController>.Instance;
        // Ends early with perfect_block_end as soon as a cutscene plays, which leaves the player
        // disabled.
        while (null != m_player.AnimPlayer.CurrentAnim && m_player.AnimPlayer.CurrentAnim.normalizedTime < 0.67f) {
            if (cutsceneController.Playing) {
                Messenger.Invoke("perfect_block_end");
                yield break;
            }
            yield return null;
        }
        m_player.IsReady = true;
        // If the player is in the Cutscene state, this returns without sending perfect_block_end.
        if (m_player.CurrentState == Player.State.Cutscene) {
            yield break;
        }
        // Control comes back only while the monster has HP; at zero HP the player stays disabled,
        // but perfect_block_end is still sent.
        if (null != m_monster &&
            null != m_monster.Data &&
            m_monster.Data.Hp > 0f) {
            // reset state
            m_player.enabled = true;
            m_playerController.enabled = true;
            if (m_player.ComboRecognitionTimer != null) {
                m_player.ComboRecognitionTimer.Pause(false);
            }
            m_player.Idle();
        }
        
        Messenger.Invoke("perfect_block_end");
    }
    
    /// <summary>
    /// Switches the monster AI off, and this coroutine does not switch it back on.
    /// </summary>
    protected IEnumerator PlayMonsterHitReact() {
        m_monster.ChangeState(Monster.State.Idle);
        m_monsterAI.enabled = false;
        // Falls back to the normal hit animation when the heavy one is not played.
        if (!m_monster.PlayHitHeavyAnim(PlayerAttack.Direction.BottomToTop)) {
            m_monster.PlayHitAnim(PlayerAttack.Direction.BottomToTop);
        }

        // Waits until the hit animation stops or reaches 80%; if the monster dies or enters a
        // cutscene during the wait, it is not stunned.
        while (m_monster.AnimPlayer.IsPlaying
               && m_monster.AnimPlayer.CurrentAnim.normalizedTime < 0.8f) {
            if (m_monster.Data.Hp == 0f
                || m_monster.CurrentState == Monster.State.Cutscene) {
                yield break;
            }
            yield return null;
        }
        
        if( m_monster.Data.Hp > 0 ) {
            SingletonComponent<StunLogic>.Instance.StunMonster(m_stunTime, null);
        }
    }

    [SerializeField]
    protected float m_stunTime = 4f;

    protected NBTimer m_perfectBlockTimer;

    [SerializeField]
    protected float m_blockStaminaCost = 0.4f;
    [SerializeField]
    protected float m_perfectBlockStaminaCost = 0.26f;

    /// <summary>
    /// Records whether the last handled block was perfect; both block handlers set it.
    /// </summary>
    protected bool m_perfectBlock = false;
}
