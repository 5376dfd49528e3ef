/*
 * Boss monster that, at wind-up, rewrites the current Signature or Roar attack's type from the AI
 * controller's chosen special attack, and at animation setup moves every special attack animation
 * into the heavy list. It records which special attacks the monster data allows, switches its two
 * named particle effects on through MonsterSpecialFx, and turns them off on entering the attack
 * state. Every state change first re-enables the collider.
 */
using UnityEngine;
using System.Collections.Generic;

public class Monster_TrashBoss : Monster 
{
	/// <summary>
	/// Copied onto a roar attack's knockSpeed at wind-up.
	/// </summary>
	public float	m_knockSpeed = 5.0f;

	/// <summary>
	/// One flag per entry of the monster data's specialAtkAbility; stays null until
	/// InitSpecialAttackAbility runs with data present.
	/// </summary>
	List<bool>		m_SpecialAttackAbility = null;
	int				m_SpecialAttackCount = 0;

	string[]		m_FXs = null;
	MonsterSpecialFx m_FxScript = null;

	/// <summary>
	/// Indexes m_FXs; MAXCOUNT is the array length.
	/// </summary>
	public enum		eSPAttackFX
	{
		Roar = 0,
		Combo,

		MAXCOUNT
	};
	

	protected override void Awake()
	{		
		base.Awake();

		// Each name must match a particle controller's object name for MonsterSpecialFx to find
		// it.
		m_FXs = new string[(int)eSPAttackFX.MAXCOUNT];
		m_FXs[(int)eSPAttackFX.Roar] = "FX_TrashBossRoar";
		m_FXs[(int)eSPAttackFX.Combo] = "FX_TrashBossCombo";

		m_SpecialAttackCount = 0;

	}

	protected override void Start()
	{
		base.Start ();
		// Until this runs, PlaySPAttackFX and ClearSPAttackFX do nothing.
		m_FxScript = gameObject.GetComponent<MonsterSpecialFx>();
	}

	protected override void OnWindUp(string p_attack) 
	{
		base.OnWindUp (p_attack);

		if (CurrentState != State.Attack || CurrentAttack == null)
			return;

		// Heavy keeps Heavy, Combo becomes Weak, Roar stays Roar and gets m_knockSpeed; any other
		// AI value leaves the type unchanged.
		if ( CurrentAttack.type == MonsterAttack.Type.Signature || 
		     CurrentAttack.type == MonsterAttack.Type.Roar)
		{
			AIController_TrashBoss aiTB = gameObject.GetComponent<AIController_TrashBoss>();

			switch (aiTB.CurrSPAttack)
			{
			case AIController_TrashBoss.eSPAttack.Heavy:
				CurrentAttack.type = MonsterAttack.Type.Heavy;
				break;
			
			case AIController_TrashBoss.eSPAttack.Combo:
				CurrentAttack.type = MonsterAttack.Type.Weak;
				break;
			case AIController_TrashBoss.eSPAttack.Roar:
				CurrentAttack.type = MonsterAttack.Type.Roar;
				CurrentAttack.knockSpeed = m_knockSpeed;
				break;
			}

		}
	}

	// to change ALL signature and weak to be heavy attack
	protected override void InitAttackAnimations()
	{
		base.InitAttackAnimations();


		// to change ALL signature and weak to be heavy attack
		List<string>[] SS = new List<string>[(int)MonsterAttack.Type.Max];

		for (int typeIdx = 0; typeIdx < (int)MonsterAttack.Type.Max; typeIdx++)
		{
			SS[typeIdx] = new List<string>();
		}

		for (int typeIdx = 0; typeIdx < (int)MonsterAttack.Type.Max; typeIdx++)
		{
			//for TrashBoss, heavy already contains "Special" details
			if (typeIdx == (int)MonsterAttack.Type.Heavy)
				continue;

			// Matching is by substring, so a name such as "Atk_Special_Slam" in the Weak list is
			// added to Heavy and noted in SS for Weak.
			foreach (string atk in m_attackAnimations[typeIdx])
			{
				//copy ALL start with Atk_Special_ or Att_Special_
				if (!atk.Contains("Atk_Special_") && !atk.Contains("Att_Special_"))
					continue;

				m_attackAnimations[(int)MonsterAttack.Type.Heavy].Add(atk);
				SS[typeIdx].Add(atk);
			}
		}

		List<string> cur_heavy2 = m_attackAnimations[(int)MonsterAttack.Type.Heavy];
		cur_heavy2.Sort();
		
		//remove from original list
		for (int typeIdx = 0; typeIdx < (int)MonsterAttack.Type.Max; typeIdx++)
		{
			foreach (string atk in SS[typeIdx])
			{
				m_attackAnimations[typeIdx].Remove(atk);
			}
		}

		InitSpecialAttackAbility();
   }

    void InitSpecialAttackAbility()
    {
        if (m_data == null)
            return;

        if (m_data.m_monsterData == null)
            return;

        m_SpecialAttackAbility = new List<bool>();

        // Copies each flag in order and counts the true ones; with flags true, false, true the
        // list holds three entries and the count is 2.
        for (int i = 0; i < m_data.m_monsterData.specialAtkAbility.Length; i++)
        {
            // get value out
            if (!m_data.m_monsterData.specialAtkAbility[i])
                m_SpecialAttackAbility.Add(false);
            else
            {
                m_SpecialAttackAbility.Add(true);
                m_SpecialAttackCount ++;
            }
        }
    }

    public int GetSpecialAttackMax()
    {
        return m_SpecialAttackAbility.Count;
    }

    public int GetSpecialAttackCount()
    {
        return m_SpecialAttackCount;
    }

    public bool GetSpecialAttackUseable(int type)
    {
        // An index outside the list logs and returns false instead of throwing.
        if (type >= m_SpecialAttackAbility.Count || type < 0)
        {
            //out of range, have problem.

            Dbg.Log("Monster_TrashBoss::GetSpecialAttackAbility: type is out of range.");
            return false;
        }


        return m_SpecialAttackAbility[type];
    }

   /// <summary>
   /// Returns the MonsterCollisionData of the first attack collider with that name, or null after a
   /// warning.
   /// </summary>
   public MonsterCollisionData GetAttackCollisonData(string attackName)
	{
		foreach (Collider col in m_attackPoints)
		{
			if (col.name == attackName)
			{
				return col.gameObject.GetComponent<MonsterCollisionData>();
			}
		}

		Dbg.LogWarn("Attack point not found: " + attackName);

		return null;

	}


    public override bool ChangeState(System.Enum p_next)
    {
		// The collider is re-enabled before every transition, even one that base.ChangeState
		// refuses.
		SetAttackable(true);

		bool result = base.ChangeState(p_next);

		if (result == false)
		{
			return result;
		}

		// Special attack effects are cleared only after a successful change into Attack.
		if (m_currentState != State.Attack)
		{
			return result;
		}

		ClearSPAttackFX();



		return result;

	}

	public void SetAttackable(bool isAttackable)
	{
		collider.enabled = isAttackable;
	}

	public void ClearSPAttackFX()
	{

		if (null == m_FxScript)
			return;

		foreach (string fxName in m_FXs)
		{
			m_FxScript.DisableParticle(fxName);
		}
	}

	public void PlaySPAttackFX(eSPAttackFX type)
	{
		if (null == m_FxScript)
			return;

		m_FxScript.EnableParticle(m_FXs[(int)type]);
	}


}
