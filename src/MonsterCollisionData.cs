/// <summary>
/// Collision data that also carries the monster attack involved.
/// </summary>
public class MonsterCollisionData : CollisionData
{
	public MonsterAttack attack;
}
