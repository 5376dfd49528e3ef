/*
 * Pulses the friend assist button when the player is at or below a quarter of their health in a
 * boss fight. After "battle_ready" it caches player and monster data. Update then alternates
 * between a pulsing phase, where the scale animation replays until the pulse timer runs out, and a
 * rest phase timed the same way. Losing the condition stops the timer and returns the phase to
 * None.
 */
using UnityEngine;

[RequireComponent(typeof(ButtonScale))]
public class FriendAssistButtonPulsing : MonoBehaviour
{
    /// <summary>
    /// None means idle and waiting for the trigger; each battle start resets the phase to None.
    /// </summary>
    private enum PulsePhase
    {
        None = -1,
        Rest = 0,
        Pulsing = 1,
    }

    #region Editor Members
    public float m_pulseTime = 5.0f;
    public float m_restTime = 10.0f;
    #endregion

    #region Instance Members
    private ButtonScale m_scaleAnim;
    private PlayerData m_playerData;
    private MonsterData m_monsterData;
    private NBTimer m_pulseTimer;
    private PulsePhase m_phase = PulsePhase.None;
    #endregion

    #region MonoBehaviour Implementation
    protected void Awake()
    {
        m_scaleAnim = gameObject.GetComponent<ButtonScale>();
        m_pulseTimer = gameObject.AddComponent<NBTimer>();
        m_pulseTimer.Name = "Pulse Timer";
        Messenger.AddListener("battle_ready", OnBattleReady);
    }

    protected void OnDestroy()
    {
        Messenger.RemoveListener("battle_ready", OnBattleReady);
    }
    #endregion

    #region Callbacks
    protected void OnBattleReady()
    {
        StageManager stageMgr = SingletonComponent<StageManager>.Instance;
        if (stageMgr != null &&
            stageMgr.PlayerObject != null && stageMgr.EnemyObject != null)
        {
            Player player = stageMgr.PlayerObject.GetComponent<Player>();
            if (player != null)
            {

                m_playerData = player.Data;
            }
            Monster monster = stageMgr.EnemyObject.GetComponent<Monster>();
            if (monster != null)
            {
                m_monsterData = monster.Data.m_monsterData;
            }
        }

        m_phase = PulsePhase.None;
    }

    protected void OnButtonFinishAnimate(GameObject p_button)
    {
        // A counter of zero is treated as the timer having run out. While it is still counting,
        // the scale animation restarts with this method as its callback, so the pulse repeats
        // until the pulse time ends and the rest timer starts; by default that is 5 seconds of
        // pulsing and 10 of rest.
        if (m_pulseTimer.Counter == 0.0f)
        {
            if (m_phase == PulsePhase.Pulsing)
            {
                m_pulseTimer.CountDown(m_restTime);
                m_phase = PulsePhase.Rest;
            }
        }
        else
        {
            m_scaleAnim.OnClicked(OnButtonFinishAnimate);
        }
    }
    #endregion

    #region Instance Methods
    protected void BeginPulse()
    {
        m_scaleAnim.OnClicked(OnButtonFinishAnimate);
        m_pulseTimer.CountDown(m_pulseTime);
        m_phase = PulsePhase.Pulsing;
    }
    #endregion

    #region Unity Methods
    protected void Update()
    {
        // Nothing happens until both data objects have been cached.
        if (null == m_playerData || null == m_monsterData)
        {
            return;
        }

        if (m_phase == PulsePhase.None)
        {
            if (m_playerData.HpPercent <= 0.25f && m_monsterData.isBoss)
            {
                BeginPulse();
            }
        }
        else
        {
            // This check runs first, so a recovered player or a non-boss enemy ends the cycle
            // before a rest phase could start a new pulse.
            if (m_playerData.HpPercent > 0.25f || !m_monsterData.isBoss)
            {
                m_pulseTimer.Stop();
                m_phase = PulsePhase.None;
            }

            if (m_phase == PulsePhase.Rest && m_pulseTimer.Counter == 0.0f)
            {
                BeginPulse();
            }
        }
    }
    #endregion
}
