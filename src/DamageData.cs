/// <summary>
/// Plain record of one hit's attacker, defender, raw and final damage, and type. The copy
/// constructor copies each field, and a null source leaves the defaults, with the type set to None.
/// </summary>
public class DamageData
{
	public PlayerData attacker;
	public PlayerData defender;
	public float rawDamage;
	public float finalDamage;
	public DamageType damageType = DamageType.None;

	public DamageData()
	{
	}

	public DamageData(DamageData p_rhs)
	{
		if (p_rhs == null)
		{
			return;
		}
		attacker = p_rhs.attacker;
		defender = p_rhs.defender;
		rawDamage = p_rhs.rawDamage;
		finalDamage = p_rhs.finalDamage;
		damageType = p_rhs.damageType;
	}
}
