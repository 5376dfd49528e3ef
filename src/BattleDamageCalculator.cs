using UnityEngine;

public class BattleDamageCalculator 
{
	/// <summary>
	/// Only one eighth of defence is subtracted. For example, Def 40 removes 5.
	/// </summary>
	public const float DEFAULT_ARMOR_MOD = 0.125f;
	public const float MAX_DAMAGE = 999999f;

	private BattleDamageCalculator()
	{
	}

	public static void CalculateDamage(PlayerData p_attacker, 
									   PlayerData p_defender, 
									   bool p_ignoreCritical, 
									   bool p_ignoreArmour, 
									   out float p_rawDamage, 
									   out float p_finalDamage,
									   out bool p_isCritical)
	{
		float attackPower = p_attacker.Atk;

		float dice100 = UnityEngine.Random.Range(0f, 100f);
		float playerCritChance = p_attacker.CriticalChance;
		// CriticalChance is a percent: 25 crits on about a quarter of rolls in [0, 100).
		bool isCritical = !p_ignoreCritical && !p_ignoreArmour && dice100 < playerCritChance;

		// A critical hit ignores armour entirely.
		float defenseMod = !p_ignoreArmour && !isCritical ? DEFAULT_ARMOR_MOD : 0f;
		float criticalMultiplier = isCritical ? p_attacker.CriticalMul : 1f;

		float levelDiff = p_attacker.Level - p_defender.Level;
		// Each level of difference changes damage by 10%. For example, +2 gives 1.2, and -10 or
		// lower gives at most 0 and is lifted to 0.1.
		float levelDiffMod = 1f + levelDiff*0.1f;
		if(levelDiffMod <= 0f)
			levelDiffMod = 0.1f;


		// For example, Atk 100, Def 40 and a level mod of 1.2 give (100 - 5) * 1.2 = 114.
		p_rawDamage = (attackPower - (p_defender.Def * defenseMod)) * levelDiffMod * criticalMultiplier;
		p_finalDamage = (attackPower - (p_defender.GetResistanceAgainst(p_attacker.AttackElement) * defenseMod)) * levelDiffMod * criticalMultiplier;

		//final check should be armor = 0, then critical = 1.
		//if it's critical, but ignoreArmour disabled this skill's critical chance, AND player is really lucky to critical and armor already zero, 
		//client will not show the yellow criticle icon.
		if(!p_ignoreArmour && defenseMod==0f)
		{
			p_isCritical = true;
		}
		else
		{
			p_isCritical = false;
		}

		// Damage is never below 1, even when defence exceeds attack.
		p_rawDamage = Mathf.Clamp(p_rawDamage, 1f, MAX_DAMAGE);
		p_finalDamage = Mathf.Clamp(p_finalDamage, 1f, MAX_DAMAGE);
	}
}
