/*
 * Tracks one Hydra head's health, regenerating it after a short hit-free delay and restoring it
 * fully after a timed cut-off. Cut-off, recovery and hits are announced through messages carrying
 * this head's enum, and HydraSpecialFx uses them to swap materials and play effects.
 */
using UnityEngine;

public class HydraHead : MonoBehaviour
{
	/// <summary>
	/// Left, Right and Middle double as indexes into the per-head arrays of the Hydra effects.
	/// </summary>
	public enum HeadEnum
	{
		None = -1,
		Left = 0,
		Right = 1,
		Middle = 2,
		Max = 3
	}

	public bool IsCutOff
	{
		get
		{
			return m_hp == 0f;
		}
	}

	float m_regenRate;
	NBTimer m_regenTimer;
	NBTimer m_regenDelayTimer;

	public float m_hpRegenerateTime = 25f;
	public HeadEnum m_head = HeadEnum.None;

	float m_hp = 1f;
	float m_maxHp = 1f;
	public float MaxHp
	{
		set
		{
			m_maxHp = value;
			Hp = m_hp;
			// The rate refills a full bar in m_hpRegenerateTime seconds.
			m_regenRate = m_maxHp / m_hpRegenerateTime;
		}
	}
	
	public float Hp
	{
		get
		{
			return m_hp;
		}
		set
		{
			m_hp = value;
			m_hp = Mathf.Clamp(m_hp, 0f, m_maxHp);

			// Every set to zero, even on a head already cut off, restarts the regen timer and
			// sends the cut-off message again.
			if (m_hp == 0f)
			{
				m_regenTimer.CountDown(m_hpRegenerateTime);
				Messenger<HeadEnum>.Invoke("hydra_head_cut_off", m_head);
			}
			else if (m_regenTimer.enabled)
			{
				m_regenTimer.Reset();
			}
		}
	}

	public float HpPercent
	{
		get
		{
			return m_hp / (float) m_maxHp;
		}
	}

	void Awake()
	{
		m_regenTimer = gameObject.AddComponent<NBTimer>();
		m_regenTimer.Name = "Regen Timer";
		m_regenTimer.IsRealtime = false;
		
		m_regenDelayTimer = gameObject.AddComponent<NBTimer>();
		m_regenDelayTimer.Name = "Regen Delay Timer";
		m_regenDelayTimer.IsRealtime = false;

		Messenger.AddListener("battle_ready", OnBattleReady);
		Messenger.AddListener("battle_start", OnBattleStart);
		Messenger.AddListener("battle_end", OnBattleEnd);
	}

	void OnDestroy()
	{
		Messenger.RemoveListener("battle_ready", OnBattleReady);
		Messenger.RemoveListener("battle_start", OnBattleStart);
		Messenger.RemoveListener("battle_end", OnBattleEnd);
	}
	
	void OnBattleReady()
	{
		// Each head gets a sixth of the monster's max health: 600 gives 100 per head, regenerating
		// 4 per second over 25 seconds. The fields are written directly, so no messages fire.
		m_hp = m_maxHp = SingletonComponent<StageManager>.Instance.EnemyObject.GetComponent<Monster>().Data.MaxHp / 6f;
		m_regenRate = m_maxHp / (float) m_hpRegenerateTime;
	}
	
	void OnBattleStart()
	{
		enabled = true;
	}
	
	void OnBattleEnd()
	{
		enabled = false;
	}

	public void Recover()
	{
		if (!IsCutOff)
		{
			return;
		}
		
		// Writes the field directly, bypassing the clamp and cut-off logic of the Hp setter.
		m_hp = m_maxHp;
		Messenger<HeadEnum>.Invoke("hydra_head_recover", m_head);
	}

	public void OnMonsterDead()
	{
		m_regenTimer.Reset();
		enabled = false;
	}

	void OnEnable()
	{
		m_regenTimer.Pause(false);
	}

	void OnDisable()
	{
		m_regenTimer.Pause(true);
	}

	public void TakeDamage(float p_dmg)
	{
		Hp -= p_dmg;
		// Each hit restarts a half-second pause before regeneration resumes.
		m_regenDelayTimer.CountDown(0.5f);

		Messenger<HeadEnum>.Invoke("hydra_head_hit", m_head);
	}

	public void Pause(bool p_pause)
	{
		m_regenTimer.Pause(p_pause);
		m_regenDelayTimer.Pause(p_pause);
	}

	void LateUpdate()
	{
		if (!IsCutOff)
		{
			if (m_hp != m_maxHp && m_regenDelayTimer.Counter == 0f)
			{
				Hp += m_regenRate * Time.deltaTime;
			}
		}
		else
		{
			// A cut-off head comes back at full health once its regen countdown reaches zero.
			if (m_regenTimer.Counter == 0f)
			{
				Recover();
			}
		}
	}
}
