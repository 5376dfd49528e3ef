/*
 * Drives one reusable fireball projectile. The Target setter aims it with a velocity that reaches
 * the target in m_TimeToTarget seconds, OnFire activates it and starts a countdown, and either a
 * collision with the player or the countdown's end finishes the shot. A player hit broadcasts
 * "player_get_hit", attaches a flame object to the target and parks the ball far below the scene.
 * A miss moves the ball onto the recorded target position for a ground explosion. m_bIsUsedFlame
 * is shared by these two paths so only one of the two explosions plays per shot.
 */
using UnityEngine;

public class FireBallLogic : MonoBehaviour
{
    private Player m_player;

    public GameObject m_FlamePrefab;
    public GameObject m_Target;
    public PlayerData m_PlayerData;

    public float m_TimeToTarget = 0.3f;
    /// <summary>
    /// Cached so OnEnable can restore the flight velocity when the object is reactivated;
    /// DestroySelf clears it.
    /// </summary>
    private Vector3 m_velocity = Vector3.zero;
    
    private NBTimer m_FireBallTimer;

    private Vector3 m_EmitPos;
    private Vector3 m_TargetPos;
    
    private GameObject m_flameInstance;
    private WingChickenFlameLogic m_flameLogic;

    private bool m_bIsUsedFlame;		//當技能用過之後 停止攻擊及頂撞判定

    public GameObject Target
    {
        set{
            m_Target = value;
            // The velocity works out to direction / m_TimeToTarget: a target 6 units away with 0.3
            // s gives a speed of 20 units/s, so the ball covers the gap just as the OnFire
            // countdown ends.
            Vector3 direction = (m_Target.transform.position - transform.position);
            float distance = direction.magnitude;

            float speed = distance/m_TimeToTarget;
            m_velocity = (direction.normalized)*speed;
            rigidbody.velocity = m_velocity;
            rigidbody.isKinematic = false;
        }
    }

	protected void Start ()
    {
        if (StageManager.Instance != null)
            m_player = StageManager.Instance.PlayerObject.GetComponent<Player>();

        m_FireBallTimer = gameObject.AddComponent<NBTimer>();
        m_FireBallTimer.IsRealtime = false;
        gameObject.tag = "Untagged";

        CollisionDetector p_collisionDetector = gameObject.GetComponent<CollisionDetector>();
        if (p_collisionDetector != null) {
            p_collisionDetector.collisionCallback = OnCollide;
        }
        rigidbody.velocity = Vector3.zero;
        // The ball starts inactive; OnFire activates it, which in turn runs OnEnable.
        gameObject.SetActiveRecursively(false);

        // The flame is created once per fireball and stays inactive until UseFlame burns it on the
        // target.
        m_flameInstance = Instantiate(m_FlamePrefab) as GameObject;
        if (m_flameInstance != null) {
            m_flameLogic = m_flameInstance.GetComponent<WingChickenFlameLogic>();
        }
        m_flameInstance.active = false;
    }

    protected void OnDestroy()
    {
    }
	
    private void OnEnable()
    { 
        if (null != rigidbody) {
            rigidbody.velocity = m_velocity;
        }
        if (null != m_FireBallTimer) {
            m_FireBallTimer.Pause(false);
        }
    }

    private void OnDisable()
    {
        if (null != rigidbody) {
            rigidbody.velocity = Vector3.zero;
        }
        if (null != m_FireBallTimer) {
            m_FireBallTimer.Pause(true);
        }
    }

    private void OnCollide(Collider p_other) {
        if (!p_other.enabled || p_other.gameObject.tag != "Player") {
            return;
        }

        // The collider is disabled before the dodge check, so even a dodged hit cannot register
        // again during this shot; OnFire re-enables it.
        collider.enabled = false;

        // A strafe counts as a dodge only in the first half of its animation, when normalized time
        // is at most 0.5.
        if (m_player.CurrentState == Player.State.Strafe && (m_player.AnimPlayer.GetCurrentAnimNormalizeTime() <= 0.5f)) {
            return;
        }

        MonsterCollisionData p_collData = (MonsterCollisionData)(GetComponent<MonsterCollisionData>());
        Dbg.Log("OnCollide. Attackter: " + p_collData.attacker + ". Collider: " + p_other, Dbg.NBLogType.COMMON_LOG);
        Messenger<MonsterCollisionData>.Invoke("player_get_hit", p_collData);

        UseFlame(p_collData);
    }
	
    private void UseFlame(MonsterCollisionData p_collData) {
        // Keeps this from running twice within one shot; OnFire clears the flag.
        if (m_bIsUsedFlame)
            return;

        if (m_flameInstance == null)
            return;

        if (m_flameLogic == null)
            return;

        // Parented so the flame follows the target as it moves.
        m_flameInstance.transform.parent = m_Target.transform;
        m_flameInstance.transform.position = m_Target.transform.position;
        m_flameLogic.m_Target = m_Target;
        m_flameLogic.Burn();

        // The flame's collision data gets the fireball's attacker and attack, so its damage is
        // credited the same way.
        MonsterCollisionData p_flameCollData = (MonsterCollisionData)(m_flameInstance.GetComponent<MonsterCollisionData>());
        p_flameCollData.attackerData = p_collData.attackerData;
        p_flameCollData.attacker = p_collData.attacker;
        p_flameCollData.attack = p_collData.attack;

        PlayHitExplosion(gameObject.transform);
        // Parking the ball far below and sleeping its rigidbody takes it out of play while it
        // stays active until DestroySelf. DestroySelf then skips the ground explosion because
        // m_bIsUsedFlame is set.
        gameObject.transform.position = new Vector3(0,-10000,0);
        rigidbody.velocity = Vector3.zero;
        rigidbody.Sleep();
        m_bIsUsedFlame = true;

        SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_mon_fall_light", 0.5f);
        SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_mon_jump", 0.5f);
    }

    protected void Update()
    {
    }

    public void OnFire()
    {
        m_EmitPos = gameObject.transform.position;
        if (m_Target != null){
            m_TargetPos = m_Target.transform.position;
            // Turns the ball toward the recorded target position, using world up.
            gameObject.transform.LookAt(m_TargetPos, new Vector3(0,1,0));
        }

        // The countdown names DestroySelf to run after m_TimeToTarget, the same time the Target
        // velocity needs to reach the target.
        m_FireBallTimer.CountDown(m_TimeToTarget, "DestroySelf");
        m_bIsUsedFlame = false;
        collider.enabled = true;
        // Activation runs OnEnable, which restores m_velocity and unpauses the timer.
        gameObject.SetActiveRecursively(true);
    }

    private void DestroySelf()
    {
        m_FireBallTimer.enabled = false;
        // Only a miss reaches here with the flag clear; the ball is snapped to the target position
        // so the ground explosion plays where it would have landed.
        if (!m_bIsUsedFlame) {
            gameObject.transform.position = m_TargetPos;
            PlayGroundExplosion(gameObject.transform);
        }
        // Cleared so a later reactivation does not resume the old flight unless Target is set
        // again.
        m_velocity = Vector3.zero;
        gameObject.SetActiveRecursively(false);
    }

    public void PlayHitExplosion(Transform trans)
    {
        // Explosion effects are only broadcast by message; whoever listens plays them at the given
        // transform.
        Messenger<Transform>.Invoke("fireball_PlayHitExplosion", trans);
    }

    public void PlayGroundExplosion(Transform trans)
    {
        Messenger<Transform>.Invoke("fireball_PlayGroundExplosion", trans);
    }
}
