/// <summary>
/// Holds per-animation attack timing as parallel arrays: entry i of each array describes hit i of
/// the combo, and comboCount is their length.
/// </summary>
public class MonsterAttackParameter
{
	public MonsterAttack.Type[] types;
	public MonsterAttack.Zone[] zones;

	public float[] windupWindows;
	public float[] damageWindows;
	public float[] windownWindows;
	public float[] startTrackingWindows;
	public float[] endTrackingWindows;

	public float[] perfectDodgeWindowStart;
	public float[] dodgeWindowStart;
	public float[] dodgeWindowEnd;
	public string[] attackPoints;
	public int comboCount;
}
