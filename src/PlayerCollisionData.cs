/*
 * Collision data that also carries the player attack behind it.
 */
using UnityEngine;

public class PlayerCollisionData : CollisionData
{
    public PlayerAttack attack;
}
