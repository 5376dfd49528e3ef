/*
 * Base for a damage-over-time flame. Burn starts a total-duration timer and a repeating damage
 * timer that calls the overridable DealFlameDamage each interval, and Update ends the burn through
 * OnBurnOut once the duration timer reaches zero. A non-zero duration counter marks a burn in
 * progress. The battle-end listener uses it to end the burn, and the cutscene listeners use it to
 * pause and resume the burn by toggling the component, since OnEnable and OnDisable unpause and
 * pause both timers. Subclasses must assign collisionData before Burn.
 */
using UnityEngine;

public class FlameLogic : MonoBehaviour {

    protected CollisionData m_collisionData;

    protected NBTimer m_timer;
    protected NBTimer m_damageTimer;

    protected Callback m_onBurnOut;

    public PlayerData attackerData { get; set; }

    public float damageMultiplier { protected get; set; }
    public float duration { protected get; set; }
    public float damageInterval { protected get; set; }

    protected CollisionData collisionData
    {
        get {
            // The assert in this getter is the only check that a subclass has set the collision
            // data.
            Dbg.Assert(null != m_collisionData, "FalmeLogic.collisionData == null");
            return m_collisionData;
        }
        set {
            m_collisionData = value;
            // Every collision data assigned here is forced to ignore armour.
            m_collisionData.ignoreArmour = true;
        }
    }

    protected virtual void Awake()
    {
        m_timer = gameObject.AddComponent<NBTimer>();
        m_timer.Name = "Flame Timer";
        m_damageTimer = gameObject.AddComponent<NBTimer>();
        m_damageTimer.Name = "Flame Damage Timer";
        // A zero duration makes Burn refuse to start until a caller sets one.
        duration = 0.0f;
        enabled = false;

        Messenger.AddListener("battle_end", OnBattleEnd);
        Messenger<CutsceneController.CutsceneType>.AddListener("cutscene_start", OnCutsceneStart);
        Messenger<CutsceneController.CutsceneType>.AddListener("cutscene_end", OnCutsceneEnd);
    }

    protected void OnDestroy()
    {
        Messenger.RemoveListener("battle_end", OnBattleEnd);
        Messenger<CutsceneController.CutsceneType>.RemoveListener("cutscene_start", OnCutsceneStart);
        Messenger<CutsceneController.CutsceneType>.RemoveListener("cutscene_end", OnCutsceneEnd);
    }

    protected void OnEnable()
    {
        m_timer.Pause(false);
        m_damageTimer.Pause(false);
    }

    protected void OnDisable()
    {
        m_timer.Pause(true);
        m_damageTimer.Pause(true);        
    }

    protected void OnBattleEnd()
    {
        if (m_timer.Counter != 0) {
            OnBurnOut();
        }
    }

    protected void OnCutsceneStart(CutsceneController.CutsceneType p_cutscene) {
        if (m_timer.Counter != 0) {
            enabled = false;
        }
    }

    protected void OnCutsceneEnd(CutsceneController.CutsceneType p_cutscene) {
        if (m_timer.Counter != 0) {
            enabled = true;
        }
    }

    public virtual void Burn(Callback p_onBurnOut = null)
    {
        // Both checks return before any timer starts, so a rejected call leaves the current state
        // unchanged.
        if (0.0f == duration) {
            Dbg.LogWarn("FlameLogic.duration cannot be zero.", Dbg.NBLogType.COMMON_WARNING);
            return;
        }
        if (null == attackerData) {
            Dbg.LogWarn("FlameLogic.attackerData cannot be null.", Dbg.NBLogType.COMMON_WARNING);
            return;
        }
        collisionData.attackerData = attackerData;

        m_timer.CountDown(duration);
        m_damageTimer.CountDown(damageInterval, OnDamageTimerEnd);

        m_onBurnOut = p_onBurnOut;
        enabled = true;

    }

    protected void OnDamageTimerEnd()
    {
        DealFlameDamage();
        // Re-arming inside its own callback makes the damage repeat every damageInterval until
        // OnBurnOut resets the timer.
        m_damageTimer.CountDown(damageInterval, OnDamageTimerEnd);
    }

    protected virtual void DealFlameDamage()
    {
    }

    public void OnBurnOut()
    {
        m_timer.Reset();
        m_damageTimer.Reset();
        enabled = false;
        // The callback is cleared after one call, so it fires at most once per Burn.
        if (null != m_onBurnOut) {
            m_onBurnOut();
            m_onBurnOut = null;
        }
    }

    protected void Update()
    {
        // Update only runs while the component is enabled, so a burn paused by a cutscene does not
        // end here.
        if (0 == m_timer.Counter) {
            OnBurnOut();
        }
    }

    public static FlameLogic FindOrCreateFlameLogic<T>() where T : FlameLogic 
    { 
        System.Type type = typeof(T);
        string typeName = type.ToString(); 
        // Returns an existing instance of T from the scene if there is one; otherwise it creates a
        // new GameObject named after the type and adds T to it.
        FlameLogic logic = FindObjectOfType(type) as FlameLogic;
        if (null == logic) {
            GameObject gameObject = new GameObject(typeName);
            logic = gameObject.AddComponent<T>() as FlameLogic;
        }
        return logic;
    }
}
