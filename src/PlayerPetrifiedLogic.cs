/*
 * Petrifies the player by stopping the player's animation and controller, holding the camera still
 * and showing a focus ring. While the player is petrified, pointer presses shake the stone and
 * lower the petrify timer's counter. OnUpdate handles the presses, and LateUpdate pins the camera
 * rotation for as long as petrified is true. Breaking gives control back, and shattering plays the
 * death animation with a fade and slow motion.
 */
using UnityEngine;

public class PlayerPetrifiedLogic : PetrifiedLogic
{
  private GameObject m_cameraRoot;
  private Quaternion m_cameraDefaultRot = Quaternion.identity;
  private OrbitAroundTarget3D m_orbitScript;
  
  /// <summary>
  /// Total counter change applied by presses during this petrification. Each step adds
  /// m_saveTimePerTap until m_maxSaveTime is reached, so at most 40 steps of 0.125 fit into 5
  /// seconds.
  /// </summary>
  private float m_saveTime;
  private float m_saveTimePerTap = 0.125f;
  private float m_maxSaveTime = 5.0f;
  
  // ============================================================================
	// Methods
	public override void Init()                                                                   {
		base.Init();

		m_orbitScript = m_player.gameObject.GetComponent<OrbitAroundTarget3D>();

		// A new shaker is added to the player, with its duration equal to its frequency of 0.5.
		m_shaker = m_player.gameObject.AddComponent<MonsterShakeScript>();
		if (null != m_shaker)
		{
			m_shaker.m_amplitude = 0.01f;
			m_shaker.m_frequency = 0.5f;
			m_shaker.m_duration = m_shaker.m_frequency;
		}

		if (null != m_player)
		{
			charData = m_player.Data;
		}
		petrifyFx.shakeParticleRoot = m_player.transform;
		petrifyFx.targetRenderers = m_player.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();

		if (null == m_cameraRoot)
		{
			// Looked up by name only while unset, so later Init calls keep the object already
			// found.
			m_cameraRoot = GameObject.Find("Camera_Root");
		}
	}
	
	public override void OnPetrified(float p_duration, float p_armourMod, Callback p_onBreak)    {
		base.OnPetrified(p_duration, p_armourMod, p_onBreak);
		
		if (null == m_playerController || null == m_player)
			return;

		m_player.ChangeState(Player.State.Idle);
		m_player.animation.enabled = false;
		m_playerController.enabled = false;
		// The pointer stays enabled while the controller is off, so OnUpdate can still read
		// presses.
		m_playerController.Pointer.enabled = true;
		if (m_orbitScript != null)
		{
			m_orbitScript.StopOrbit();
		}
		if (m_cameraRoot != null)
		{
			// The rotation captured here is what LateUpdate forces back every frame while
			// petrified.
			m_cameraDefaultRot = m_cameraRoot.transform.rotation;
		}
		
    SingletonComponent<BattleScreenUI>.Instance.ShowFocusRing(true, Vector3.zero);
		m_saveTime = 0.0f;
		// Turns this component on so that Update, and through it OnUpdate, and LateUpdate run
		// during petrification.
		enabled = true;
	}
	
	public override void OnBreak()                                                                {
		base.OnBreak();
		
		if (null == m_playerController || null == m_player)
			return;
			
		m_playerController.enabled = true;
		m_player.animation.enabled = true;
		m_player.Idle();
    SingletonComponent<BattleScreenUI>.Instance.ShowFocusRing(false);
	}
	
	public override void OnShattered()                                                            {
		base.OnShattered();

		m_player.animation.enabled = true;
		if (m_player.AnimPlayer.CurrentAnimName != "Death")
		{
			m_player.AnimPlayer.Play("Death");
		}
		m_player.fader.Fade(0.5f, 0.0f, 1.5f, null);
		SingletonComponent<SlowMotionSystem>.Instance.SlowTheTime(4.0f, 1.25f, null);
    SingletonComponent<BattleScreenUI>.Instance.ShowFocusRing(false);
	}
	
	protected override void OnUpdate()                                                            {
    if (!petrified)                                                                             return;

		if (null == m_playerController || null == m_player)
			return;

    // Turned off again every frame in case other code has switched the controller or animation
    // back on.
    if (m_playerController.enabled)
    {
      m_playerController.enabled = false;
    }
    if (m_player.animation.enabled)
    {
      m_player.animation.enabled = false;
    }
    
    // Checked on every update, so a pointer held in the Down state keeps applying steps frame by
    // frame. For example, after 39 steps m_saveTime is 4.875 and one more step is allowed.
    if (m_playerController.Pointer.m_state == Pointer.State.Down 
      && m_saveTime < m_maxSaveTime)
    {
      timer.ResetCounterTo(timer.Counter - m_saveTimePerTap);
      m_saveTime += m_saveTimePerTap;
      Shake();
    }
  }
  
  private void LateUpdate()                                                                     {
    // LateUpdate runs after Update, so this overrides any rotation applied to the camera root
    // earlier in the frame.
    if (petrified && null != m_cameraRoot)
    {
      m_cameraRoot.transform.rotation = m_cameraDefaultRot;
    }
  }
}
