/*
 * Adds no behavior of its own; Awake only runs the base setup.
 */
using UnityEngine;

public class WingDragonDamageLogic : MonsterDamageLogic
{
    protected override void Awake()
    {
        base.Awake();
    }
}
