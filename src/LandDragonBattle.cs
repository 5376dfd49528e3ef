/*
 * Adjusts player controls around the land dragon's dive, emerge and jump events, received through
 * Messenger. A dive drops the player's look-at target, turns off skills and perfect block, and may
 * play a tumble. An emerge restores the target and, if the player is not at the reference battle
 * distance, runs them back to the start position before control and skills return. During a jump
 * attacks are off. m_slamHit, set from "player_get_hit", decides whether dodge and skills stay
 * disabled after landing.
 */
using UnityEngine;
using System.Collections;

public class LandDragonBattle : BattleLogic
{
    private bool m_slamHit = false;
    private LandDragon m_dragon;
    private BattleScreenUI m_battleUI;

    protected override void Awake()
    {
        base.Awake();

        m_battleUI = SingletonComponent<BattleScreenUI>.Instance;
        Messenger.AddListener("player_dead", OnPlayerDead);
        Messenger<MonsterCollisionData>.AddListener("player_get_hit", OnPlayerHit);
        Messenger.AddListener(LandDragonEvent.LAND_DRAGON_DIVE, OnMonsterDive);
        Messenger.AddListener(LandDragonEvent.LAND_DRAGON_EMERGE, OnMonsterEmerge);
        Messenger.AddListener(LandDragonEvent.LAND_DRAGON_JUMP, OnLandDragonJump);
        Messenger.AddListener(LandDragonEvent.LAND_DRAGON_FINISH_JUMP, OnLandDragonFinishJump);
        Messenger<LandDragonAI.Phase>.AddListener(LandDragonEvent.LAND_DRAGON_PHASE_CHANGE, OnLandDragonChangePhase);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Messenger.RemoveListener("player_dead", OnPlayerDead);
        Messenger<MonsterCollisionData>.RemoveListener("player_get_hit", OnPlayerHit);
        Messenger.RemoveListener(LandDragonEvent.LAND_DRAGON_DIVE, OnMonsterDive);
        Messenger.RemoveListener(LandDragonEvent.LAND_DRAGON_EMERGE, OnMonsterEmerge);
        Messenger.RemoveListener(LandDragonEvent.LAND_DRAGON_JUMP, OnLandDragonJump);
        Messenger.RemoveListener(LandDragonEvent.LAND_DRAGON_FINISH_JUMP, OnLandDragonFinishJump);
        Messenger<LandDragonAI.Phase>.RemoveListener(LandDragonEvent.LAND_DRAGON_PHASE_CHANGE, OnLandDragonChangePhase);
    }

    protected override void OnBattleStart()
    {
        base.OnBattleStart();
        m_dragon = (LandDragon)m_monster;

        // Starting while the dragon is underground leaves skills and perfect block off until it
        // emerges.
        if (!m_dragon.diving) {
            BattleUtils.EnableSkills(true, this);
            BlockSystem.enablePerfectBlock = true;
        }
    }

    protected void OnMonsterDive()
    {
        ((SmoothLookAt)m_player.GetComponent<SmoothLookAt>()).target = null;
        BattleUtils.EnableSkills(false, this);
        BlockSystem.enablePerfectBlock = false;

        StartCoroutine(PlayTumbleOnDive());
    }

    protected void OnMonsterEmerge()
    {
        ((SmoothLookAt)m_player.GetComponent<SmoothLookAt>()).target = m_monster.transform;

        if (!m_player.IsDead()) {     
            // This is squared distance minus squared reference distance. With a reference of 5, a
            // player 5 units away gives 0 and keeps control, while one 8 units away gives 64 - 25
            // = 39 and starts the emerge sequence.
            float distSq = (m_player.transform.position - m_monster.transform.position).sqrMagnitude
                - (BattleManager.Instance.BattleReferenceDistance * BattleManager.Instance.BattleReferenceDistance);
            m_player.transform.LookAt(m_monster.transform.position);

            // Being either too close or too far triggers the sequence, since only the absolute
            // difference is tested.
            if (Mathf.Abs(distSq) > 0.001f) {
                StartCoroutine(PlayEmergeSequence());
            } else {
                BattleUtils.EnableSkills(true, this);
                BlockSystem.enablePerfectBlock = true;
            }
        }
    }

    protected void OnLandDragonJump() {
        m_playerController.AttackEnable = false;
        // Cleared on each jump so OnPlayerHit can record whether this jump's slam connected.
        m_slamHit = false;
    }

    protected void OnLandDragonFinishJump() {
        m_playerController.AttackEnable = true;
        // Without a slam hit, dodge and skills are switched off after landing.
        if (m_slamHit == false) {
            m_playerController.DodgeEnable = false;
            BattleUtils.EnableSkills(false, this);
        }
    }

    void OnPlayerDead()
    {
        // Death restores skills and perfect block, whatever state a dive or jump left them in.
        BattleUtils.EnableSkills(true, this);
        BlockSystem.enablePerfectBlock = true;
    }

    void OnPlayerHit(MonsterCollisionData p_collData)
    {
        if (p_collData.attack != null && p_collData.attack.animationName == LandDragon.SLAM_ATK_ANIM) {
            m_slamHit = true;
        }
    }

    void OnLandDragonChangePhase(LandDragonAI.Phase p_phase) {
        switch (p_phase) {
            case LandDragonAI.Phase.Calm:
                break;
            case LandDragonAI.Phase.Aggressive:
                break;
            default:
                break;
        }
    }

    IEnumerator PlayEmergeSequence()
    {
        Vector3 toPos = BattleManager.Instance.GetPlayerStartPosition();
        
        // Monster AI and player input stay off until the run finishes.
        m_monsterAI.enabled = false;
        m_playerController.enabled = false;
		
        CharacterMovement moveScript = m_player.GetComponent<CharacterMovement>() as CharacterMovement;
        
        // 等待玩家完全进入Idle状态
        Dbg.Log("Wait until can be idle.", Dbg.NBLogType.COMMON_LOG);
        // Polls once per frame until the player can go idle, and later again until the movement
        // script stops.
        while (!m_player.CanBecomeIdle()) {
            yield return null;
        }
        m_player.Idle();

        // 主角跑步到波斯唐肥面前開戰
        m_player.RunTo(toPos, 10f);

        // 等待玩家跑步完毕
        Dbg.Log("Wait until player finish running.", Dbg.NBLogType.COMMON_LOG);
        while (moveScript.IsMoving()) { 
            yield return null;
        }

        m_monsterAI.enabled = true;
        m_playerController.enabled = true;
        m_player.Idle();

        BattleUtils.EnableSkills(true, this);
        BlockSystem.enablePerfectBlock = true;
    }

	IEnumerator PlayTumbleOnDive() {
        // The tumble is skipped if the player is dead or already moving; input is disabled only
        // for the length of the animation.
        if (!m_player.IsDead() && !m_player.IsMoving()) {
            m_playerController.enabled = false;
            yield return StartCoroutine(m_player.AnimPlayer.PlayAndWait("Tumble"));
            m_playerController.enabled = true;
            m_player.Idle();
        }
    }
}
