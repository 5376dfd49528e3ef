/*
 * Carries a hit's attacker, its data, an armour-ignore flag and direct damage.
 */
using UnityEngine;

public class CollisionData : MonoBehaviour {

	public GameObject attacker;
	public PlayerData attackerData;
	public bool ignoreArmour = false;
	public float directDamage = 0f;
}
