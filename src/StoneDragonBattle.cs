/*
 * A battle logic type that adds nothing to BattleLogic.
 */
using UnityEngine;


public class StoneDragonBattle : BattleLogic
{
}
