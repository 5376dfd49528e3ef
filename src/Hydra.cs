/*
 * Drives a three-headed monster whose heads are found by child name in Awake, at indices 0 left, 1
 * right and 2 middle. Those indices match the jaw attack points and HeadEnum. Damage routed
 * through AttackOnHead can cut off a head, which disables its jaw attack point and removes attacks
 * that need it from GetAvailableAttacks. RecoverRoar regrows every head with fresh HP, then plays
 * a Rage animation while invincible. While it runs, stuns and cutscenes are refused. Heads follow
 * the animation component's enabled state during battle and are disabled in cutscenes and falls.
 * Movement speed rises as HP drops.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class Hydra : Monster
{
    public static readonly float maxSpeedModifier = 1.75f;

	private bool m_recovering;
	private bool m_battleEnd;
	/// <summary>
	/// Slots must line up with m_headAttackPoints, because a head's index is also used to look up
	/// its jaw attack point.
	/// </summary>
	private HydraHead[] m_heads = new HydraHead[3];
	private List<HydraHead.HeadEnum> m_availableHeads = new List<HydraHead.HeadEnum>();
	private List<string> m_availableAttacks = new List<string>();
	private string m_bodyMesh = "Mob05_Body";
	private string[] m_headAttackPoints = new string[]
						{ "Mob05 Jaw Left", "Mob05 Jaw Right", "Mob05 Jaw" };
	private readonly string[] m_comboAttackAnims = new string[] {
		"Att_Combo_01", "Att_Combo_02", "Att_Combo_03"};

	public HydraHead[] Heads
	{
		get
		{
			return m_heads;
		}
	}
	public bool IsRecovering
	{
		get { return m_recovering; }
	}
	public string[] ComboAttackAnims { get { return m_comboAttackAnims; } }

	#region Unity Events
	protected override void Awake()
	{
		base.Awake();

		m_anim.TimeScale = 1;
		// FindInHierarchy results are used without null checks, so the model must contain these
		// child names with HydraHead components.
		m_heads[0] = TransformExtension.FindInHierarchy(transform, "Mob05_LHead").GetComponent<HydraHead>();
		m_heads[1] = TransformExtension.FindInHierarchy(transform, "Mob05_RHead").GetComponent<HydraHead>();
		m_heads[2] = TransformExtension.FindInHierarchy(transform, "Mob05_MHead").GetComponent<HydraHead>();
	}

	protected override void OnEnter(System.Enum p_previous, System.Enum p_current)
	{
		Monster.State state = (Monster.State)p_current;
		switch (state)
		{
		case Monster.State.Death:
			// The loop runs once per head, so only the first three faders are checked for the body
			// mesh fade-out.
			for (int i = 0; i < m_heads.Length; i++)
			{
				m_heads[i].OnMonsterDead();
				if (m_faders[i].name == m_bodyMesh)
					m_faders[i].Fade(1f, 0, m_fadeSpeed, null);
			}

			ShadowProjector shadow = gameObject.GetComponentInChildren<ShadowProjector>();
			shadow.gameObject.SetActive(false);

			StopCoroutine("RecoverRoar");
			break;
		}

		base.OnEnter(p_previous, p_current);
	}

	protected override void OnBattleStart()
	{
		base.OnBattleStart();
		m_battleEnd = false;
	}

	protected override void OnBattleEnd()
	{
		base.OnBattleEnd();
		m_battleEnd = true;
	}

	protected override void OnDamageWindow()
	{
		base.OnDamageWindow();

		int headIndex = -1;
		// Finds the head owning the current attack's point. An attack from a cut-off head has its
		// point disabled so it cannot hit.
		for (int i = 0; i < m_headAttackPoints.Length; i++)
		{
			if (CurrentAttack.attackPoint == m_headAttackPoints[i])
			{
				headIndex = i;
				break;
			}
		}
		if (headIndex != -1 && m_heads[headIndex].IsCutOff)
		{
			EnableAttackPoint(m_headAttackPoints[headIndex], false);
		}
	}

	protected override void OnCutsceneStart(CutsceneController.CutsceneType p_type)
	{
		base.OnCutsceneStart(p_type);

		foreach (HydraHead head in m_heads)
		{
			head.enabled = false;
		}
	}

	protected override void OnCutsceneEnd(CutsceneController.CutsceneType p_type)
	{
		base.OnCutsceneEnd(p_type);

		if (Data.Hp != 0f
			&& CurrentState != State.Fall)
		{
			foreach (HydraHead head in m_heads)
			{
				head.enabled = true;
			}
		}
	}
	#endregion

	#region Public Mob05 behavior methods
	public override void Fall(string p_fallAnim)
	{
		base.Fall(p_fallAnim);

		for (int i = 0; i < 3; i++)
		{
			m_heads[i].enabled = false;
		}
	}

	public override void Idle()
	{
		if (ChangeState(Monster.State.Idle))
		{
			RandomIdleAnim(1f, true);
			SendMessage("OnIdle");
		}
	}

	public override bool CanPlayCutscene()
	{
		return base.CanPlayCutscene() && !m_recovering;
	}

	public override bool CanStun()
	{
		return base.CanStun() && !m_recovering;
	}

	public bool IsAllHeadCutOff()
	{
		for (int i = 0; i < m_heads.Length; i++)
		{
			if (!m_heads[i].IsCutOff)
			{
				return false;
			}
		}
		return true;
	}

	public int GetNumHeadLeft()
	{
		int headsLeft = 0;
		for (int i = 0; i < 3; i++)
		{
			headsLeft += m_heads[i].IsCutOff ? 0 : 1;
		}
		return headsLeft;

	}

	public List<HydraHead.HeadEnum> GetAvailableHeads()
	{
		// Returns the same reused list on every call, so a later call overwrites what an earlier
		// caller holds. GetAvailableAttacks does the same.
		m_availableHeads.Clear();
		for (int i = 0; i < 3; i++)
		{
			if (!m_heads[i].IsCutOff)
			{
				m_availableHeads.Add((HydraHead.HeadEnum)i);
			}
		}
		return m_availableHeads;
	}

	private void ResetAllHeadHp()
	{
		// Each head gets a sixth of the body's current HP. For example, 1200 HP gives each head
		// 200, or 600 across all three.
		float hp = m_data.Hp / 6f;
		for (int i = 0; i < 3; i++)
		{
			m_heads[i].MaxHp = hp;
		}
	}

    public float GetAllHeadHpPercent()
    {
        float allHeadHpPercent = 0;
        for (int i = 0; i < 3; i++)
        {
            allHeadHpPercent += m_heads[i].HpPercent;
        }

        allHeadHpPercent /= 3;
        return allHeadHpPercent;
    }

	public IEnumerator RecoverRoar()
	{
		Dbg.Log("RecoverRoar", Dbg.NBLogType.COMMON_LOG);

		m_recovering = true;

		//reset hp
		ResetAllHeadHp();
		for (int i = 0; i < 3; i++)
			m_heads[i].Recover();

		HydraSpecialFx vfx = gameObject.GetComponent<HydraSpecialFx>();
		if (vfx != null)
		{
			StartCoroutine(vfx.PlayExplosionEffect());
		}

		// The 1.5-second wait lets the explosion effect play. The Rage animation is then skipped
		// if the monster died in the meantime.
		Waiter waiter = new Waiter();
		yield return StartCoroutine(waiter.WaitUntil(1.5f, false));

		//Dont need to play animation if dead
		if (m_data.Hp == 0f)
		{
			m_recovering = false;
			yield break;
		}

		Invincible = true;
		m_anim.Play("Rage");

		yield return StartCoroutine(waiter.WaitUntil(1f, false));
		SendMessage("OnRage", SendMessageOptions.DontRequireReceiver);

		// Polls each frame until Rage stops, then re-enables the heads and clears the recovering
		// flag.
		while (m_anim.IsPlaying && m_anim.CurrentAnimName == "Rage")
			yield return null;

		for (int i = 0; i < 3; i++)
			m_heads[i].enabled = true;

		m_recovering = false;
		Invincible = false;
		m_anim.Play("Idle_01");
		SendMessage("OnFullyRecover", SendMessageOptions.DontRequireReceiver);
	}
	#endregion
	public List<string> GetAvailableAttacks()
	{
		m_availableAttacks.Clear();
		int numHeadLeft = 0;
		for (int i = 0; i < 3; i++)
		{
			if (!m_heads[i].IsCutOff)
			{
				numHeadLeft++;
			}
		}
		for (int i = 0; i < m_allAttacks.Length; i++)
		{
			string attack = m_allAttacks[i];
			MonsterAttackParameter p = AttackParameterDB[attack];
			// Signature attacks are offered only while all three heads remain. Other attacks need
			// every attack point to belong to an uncut head, and a point that names no head
			// excludes the attack.
			if (p.types[0] == MonsterAttack.Type.Signature
				&& numHeadLeft != 3)
			{
				continue;
			}

			bool chooseable = true;
			for (int j = 0; j < p.attackPoints.Length; j++)
			{
				int headIndex = System.Array.IndexOf(m_headAttackPoints, p.attackPoints[j]);
				if (headIndex < 0 || m_heads[headIndex].IsCutOff)
				{
					chooseable = false;
					break;
				}
			}
			if (chooseable)
			{
				m_availableAttacks.Add(attack);
			}
		}

		return m_availableAttacks;
	}
	public void AttackOnHead(HydraHead.HeadEnum p_head, float p_dmg)
	{
		if (p_head == HydraHead.HeadEnum.None)
			return;
		HydraHead head = m_heads[(int)p_head];

		head.TakeDamage(p_dmg);
		Dbg.Log(p_head + " is attacked for " + p_dmg + " and has " + head.Hp + " left.", Dbg.NBLogType.COMMON_LOG);

		if (head.IsCutOff == true)
		{
			EnableAttackPoint(m_headAttackPoints[(int)p_head], false);
		}
	}

	#region Unity Update method override
	protected override void UpdateGlobal()
	{
		base.UpdateGlobal();

		if (!m_battleEnd)
		{
			for (int i = 0; i < 3; i++)
			{
				m_heads[i].enabled = m_anim.enabled;
			}
		}

        // Mathf.Lerp clamps its t value. Full HP gives 1, half HP gives 1.375, and zero HP gives
        // 1.75.
        m_speedModifier = Mathf.Lerp(maxSpeedModifier, 1f, m_data.HpPercent);
	}
	#endregion

}
