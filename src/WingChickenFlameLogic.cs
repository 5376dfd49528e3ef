/*
 * Runs a flame that sits on the player during the wing dragon fight. Burn activates it: one timer
 * repeatedly sends a light Heavy hit to the player, another caps the burn at 5 seconds, and the
 * player's materials blend toward green. If the player lands a typed attack on the monster first,
 * the flame explodes once: skills are disabled, a 4-second countdown tagged DelayDestroy is armed,
 * and the tint blends back. DestroySelf stops emission, and Update hides the object once all
 * particles are gone. The monster's isFlameOnPlayer flag tracks whether the burn is active.
 */
using System;
using UnityEngine;

public class WingChickenFlameLogic : MonoBehaviour
{
    public GameObject m_Target;
    public float m_fHurtPeriod = 1.0f;
    /// <summary>
    /// Set once the explosion path or DestroySelf has run. It blocks a second explosion and further
    /// flame hurts, and it picks the direction of the color blend in Update. Burn clears it.
    /// </summary>
    private bool m_IsExplosioned = false;

    private NBTimer m_FlameTimer;
    private NBTimer m_TotalTimer;
    private NBTimer m_DelayExplosionTimer;

    private Player m_player;
    private WingDragon m_monster;

    private Color m_OriginColor;
    /// <summary>
    /// Green tint that the player's materials blend toward while burning. m_OriginColor (white) is
    /// the color blended back to and restored by DestroySelf.
    /// </summary>
    private Color m_TargetColor = new Color(0.0f, 0.5f, 0.0f, 1.0f);
    private float m_ColorBlendingTime_Curr = 0.0f;
    private float m_ColorBlendingTime_Dur = 0.5f;

    private eFlameState m_FlameState;

    MonsterCollisionData m_collisData;
    ParticleSystem[] m_ParticleSys;

    /// <summary>
    /// Of these states, only WaitToSelfKill is read, in Update, where it stops DestroySelf from
    /// being called again while already in that state.
    /// </summary>
    enum eFlameState : int
    {
        Disable = 0,

        ReadyForAttackEnd = 1,
        OnFire,

        WaitForCutScene,
        WaitToSelfKill,
    }

    protected void Awake()
	{
        // The timers are created before enabled is changed below, because OnEnable and OnDisable
        // pause them.
        m_FlameTimer = gameObject.AddComponent<NBTimer>();
        m_TotalTimer = gameObject.AddComponent<NBTimer>();
        m_DelayExplosionTimer = gameObject.AddComponent<NBTimer>();

        m_ParticleSys = gameObject.GetComponentsInChildren<ParticleSystem>();

        m_collisData = GetComponent<MonsterCollisionData>();

        if (null != StageManager.Instance)
        {
            m_player = StageManager.Instance.PlayerObject.GetComponent<Player>();
            m_monster = StageManager.Instance.EnemyObject.GetComponent<WingDragon>();
        }

        m_IsExplosioned = false;

        Messenger.AddListener("player_super_atk", SetWaitForCutScene);
        Messenger<PlayerCollisionData>.AddListener("monster_get_hit", OnMonsterGetHurt);

        Messenger<CutsceneController.CutsceneType>.AddListener(CutsceneMessage.CUTSCENE_START, OnCutsceneStart);
        Messenger<CutsceneController.CutsceneType>.AddListener(CutsceneMessage.CUTSCENE_END, OnCutsceneEnd);

        m_FlameState = eFlameState.Disable;

        // The flame starts hidden and disabled, and Burn is what shows and enables it.
        gameObject.SetActiveRecursively(false);
        m_OriginColor = Color.white;
        this.enabled = false;
	}

    protected void OnDestroy()
    {
        Messenger<PlayerCollisionData>.RemoveListener("monster_get_hit", OnMonsterGetHurt);
        Messenger.RemoveListener("player_super_atk", SetWaitForCutScene);

        Messenger<CutsceneController.CutsceneType>.RemoveListener(CutsceneMessage.CUTSCENE_START, OnCutsceneStart);
        Messenger<CutsceneController.CutsceneType>.RemoveListener(CutsceneMessage.CUTSCENE_END, OnCutsceneEnd);
    }

    /// <summary>
    /// Runs on the player's super attack. While the flame is active it resets both burn timers
    /// rather than pausing them, unlike the cutscene handlers.
    /// </summary>
    void SetWaitForCutScene()
    {
        if (!this.enabled)
            return;

        m_FlameState = eFlameState.WaitForCutScene;
        m_FlameTimer.Reset();
        m_TotalTimer.Reset();
    }

    /// <summary>
    /// Cutscene start and cutscene end both set WaitForCutScene. Only the timers' pause state
    /// differs, so the burn timers are held for the length of a cutscene.
    /// </summary>
    void OnCutsceneStart(CutsceneController.CutsceneType p_type)
    {
        if (!this.enabled)
            return;

        m_FlameState = eFlameState.WaitForCutScene;
        m_FlameTimer.Pause(true);
        m_TotalTimer.Pause(true);
    }

    void OnCutsceneEnd(CutsceneController.CutsceneType p_type)
    {
        if (!this.enabled)
            return;

        m_FlameState = eFlameState.WaitForCutScene;
        m_FlameTimer.Pause(false);
        m_TotalTimer.Pause(false);
    }

    /// <summary>
    /// A player hit on the monster with any attack type other than None sets off the explosion.
    /// HurtPlayerByExplosion itself ignores repeats.
    /// </summary>
    void OnMonsterGetHurt(PlayerCollisionData p_collData)
    {
        if (!this.enabled)
            return;

        if (p_collData.attack.type == PlayerAttack.Type.None)
        {
            return;
        }

        HurtPlayerByExplosion();
    }

    void HurtPlayerByExplosion()
    {
        if (m_IsExplosioned)
            return;

        // OnFlameHurt shares this collision data, so each path writes its own multiplier and type
        // before the data is sent.
        m_collisData.attack.multiplier = 100.0f;
        m_collisData.attack.type = MonsterAttack.Type.Signature;
        PlayGroundExplosion(m_player.transform);
        m_IsExplosioned = true;

        m_FlameTimer.Reset();
        m_TotalTimer.Reset();

        EnableSkill(false);
        // Super and friend skills stay disabled from here until DelayDestroy re-enables them.
        m_DelayExplosionTimer.CountDown(4.0f, "DelayDestroy");
        // Restarting the blend while m_IsExplosioned is true makes Update fade the tint from green
        // back to the original color.
        m_ColorBlendingTime_Curr = 0.0f;

        m_monster.isFlameOnPlayer = false;
    }

    public void Burn()
    {
        this.enabled = true;

        gameObject.SetActiveRecursively(true);

        foreach (ParticleSystem ps in m_ParticleSys)
        {
            if (null != ps)
                ps.enableEmission = true;
        }

        // The flame-hurt countdown uses m_fHurtPeriod (1 second by default), and the total
        // countdown is a fixed 5 seconds.
        m_FlameTimer.CountDown(m_fHurtPeriod, "OnFlameHurt");
        m_TotalTimer.CountDown(5.0f, "DestroySelf");
        // Clearing the flag lets a reused flame explode again and makes Update blend toward green.
        m_IsExplosioned = false;
        m_FlameState = eFlameState.Disable;

        m_monster.isFlameOnPlayer = true;
        m_ColorBlendingTime_Curr = 0.0f;
    }

    /// <summary>
    /// Final stage of the explosion: skills come back, the player takes one Signature hit with
    /// multiplier 100, two sound playlists play, and the flame shuts down through DestroySelf.
    /// </summary>
    void DelayDestroy()
    {
        EnableSkill(true);

        m_collisData.attack.type = MonsterAttack.Type.Signature;
        m_collisData.attack.multiplier = 100.0f;
        Messenger<MonsterCollisionData>.Invoke("player_get_hit", m_collisData);

        SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_mon_fall_light", 0.5f);
        SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_mon_jump", 0.5f);

        DestroySelf();
    }

    protected void Update()
    {
        // A dead player ends the burn. The state check keeps Update from calling DestroySelf again
        // once it has run.
        if (m_player.CurrentState == Player.State.Death && m_FlameState != eFlameState.WaitToSelfKill)
        {
            DestroySelf();
        }

        // The effect counts as gone only when no particle system is still emitting or holding live
        // particles. Null systems are skipped.
        bool bDisappear = true;
        foreach (ParticleSystem ps in m_ParticleSys)
        {
            if (null == ps)
                continue;

            if (ps.enableEmission || ps.particleCount != 0)
            {
                bDisappear = false;
                break;
            }
        }

        // 尝试使用颜色淡入淡出的动画
        if (m_ColorBlendingTime_Curr < m_ColorBlendingTime_Dur)
        {
            m_ColorBlendingTime_Curr += Time.deltaTime;
            if (m_ColorBlendingTime_Curr > m_ColorBlendingTime_Dur)
            {
                m_ColorBlendingTime_Curr = m_ColorBlendingTime_Dur;
            }

            if (!m_IsExplosioned)
            {
                // 未引发爆炸，将玩家变绿
                float t = m_ColorBlendingTime_Curr / m_ColorBlendingTime_Dur;
                // Example: halfway through the 0.5-second blend, t is 0.5, which gives (0.5, 0.75,
                // 0.5, 1), midway between white and the green target.
                Color newColor = m_TargetColor * (t) + m_OriginColor * (1.0f - t);
                SetPlayerColor(newColor);
            }
            else
            {
                // 引发爆炸，将玩家变回来
                float t = m_ColorBlendingTime_Curr / m_ColorBlendingTime_Dur;
                // This is the same blend with t reversed, so the tint starts at green and ends at
                // the original color.
                Color newColor = m_TargetColor * (1.0f - t) + m_OriginColor * (t);
                SetPlayerColor(newColor);
            }
        }

        // Hiding waits until DestroySelf has turned emission off and the existing particles have
        // expired.
        if (bDisappear)
        {
            gameObject.SetActiveRecursively(false);
            this.enabled = false;
        }
    }

    void SetPlayerColor(Color newColor)
    {
        // Only the first Renderer under the player is tinted. Its shared materials are the ones
        // changed, so every renderer using those materials changes too.
        Renderer renderer = m_player.gameObject.GetComponentInChildren<Renderer>();
        if (renderer.sharedMaterials == null)
            return;

        foreach (Material mtl in renderer.sharedMaterials)
        {
            if (null == mtl)
                continue;

            mtl.SetColor("_Color", newColor);
        }
    }

    /// <summary>
    /// Repeating burn hit: a Heavy attack with multiplier 0.05, re-armed each time until
    /// m_IsExplosioned is set. WingDragonBlockLogic matches exactly this type and multiplier to let
    /// the hit pass.
    /// </summary>
    public void OnFlameHurt()
    {
        if (m_IsExplosioned)
            return;

        m_collisData.attack.multiplier = 0.05f;
        m_collisData.attack.type = MonsterAttack.Type.Heavy;

        Messenger<MonsterCollisionData>.Invoke("player_get_hit", m_collisData);

        // Restart the timer
        m_FlameTimer.CountDown(m_fHurtPeriod, "OnFlameHurt");
    }

    protected void OnEnable()
    {
        m_FlameTimer.Pause(false);
        m_TotalTimer.Pause(false);
    }

    protected void OnDisable()
    {
        m_FlameTimer.Pause(true);
        m_TotalTimer.Pause(true);
    }

    /// <summary>
    /// Ends the burn without hiding the object. Setting m_IsExplosioned stops OnFlameHurt and
    /// HurtPlayerByExplosion from acting, and the player's original color is restored at once.
    /// </summary>
    void DestroySelf()
    {
        m_FlameState = eFlameState.WaitToSelfKill;
        m_IsExplosioned = true;

        m_FlameTimer.Reset();
        m_TotalTimer.Reset();

        if (m_player)
        {
            SetPlayerColor(m_OriginColor);
        }

        foreach (ParticleSystem ps in m_ParticleSys)
        {
            if (null != ps)
                ps.enableEmission = false;
        }

        m_monster.isFlameOnPlayer = false;
    }

    public void PlayGroundExplosion(Transform trans)
    {
        Messenger<Transform>.Invoke("fireball_PlayDelayExplosion", trans);
    }

    void EnableSkill(bool p_enable)
    {
        // Skills are toggled with this object as the argument. Either system may be absent, so
        // each one is null-checked separately.
        SuperAttackSystem sk = SuperAttackSystem.Instance;
        if (null != sk && null != sk.superAttackLogic)
        {
            if (p_enable)
            {
                sk.superAttackLogic.data.EnableSkill(this);
            }
            else
            {
                sk.superAttackLogic.data.DisableSkill(this);
            }
        }

        SkillSystem skk = SkillSystem.Instance;
        if (null != skk && null != skk.friendSkill)
        {
            if (p_enable)
            {
                skk.friendSkill.skillData.EnableSkill(this);
            }
            else
            {
                skk.friendSkill.skillData.DisableSkill(this);
            }
        }
    }
}
