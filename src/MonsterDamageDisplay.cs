/*
 * Monster variant of the damage display: points the base class at the enemy damage anchor and HUD
 * panel, and shows hits broadcast as "monster_receive_dmg".
 */
using UnityEngine;

public class MonsterDamageDisplay : CharacterDamageDisplay
{
    #region Unity functions
	protected override void Awake()
	{
		base.Awake();

		m_referencePointGameObject = "EnemyDamagePoint";
		m_damageValueHUD = "EnemyDamageValue_Panel";
		Messenger<DamageData>.AddListener("monster_receive_dmg", OnHit);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// Unsubscribing here stops the messenger from calling OnHit on a destroyed object.
		Messenger<DamageData>.RemoveListener("monster_receive_dmg", OnHit);
	}
    #endregion
}
