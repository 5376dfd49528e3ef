/*
 * Damage categories; None is -1 and Max equals 7, one past Special.
 */
using UnityEngine;

public enum DamageType
{
	None = -1,
	Normal,
	Heavy,
	Graze,
	Critical,
	Block,
	Heal,
	Special,
	Max
}
