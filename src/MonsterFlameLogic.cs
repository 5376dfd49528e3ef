/// <summary>
/// Reports each flame damage tick to the monster as a Skill hit. Awake attaches a directionless,
/// force-clean-hit Skill attack, Burn copies the flame's multiplier into it, and each
/// DealFlameDamage tick sets directDamage before sending "monster_get_hit".
/// </summary>
public class MonsterFlameLogic : FlameLogic
{
  private PlayerCollisionData m_collDataCached;

  public bool dealDirectDamage
  {
    get;
    set;
  }

  protected override void Awake()
  {
    base.Awake();
    collisionData = gameObject.AddComponent<PlayerCollisionData>();

    m_collDataCached = collisionData as PlayerCollisionData;
    m_collDataCached.attack = new PlayerAttack();
    
    m_collDataCached.attack.type = PlayerAttack.Type.Skill;
    m_collDataCached.attack.direction = PlayerAttack.Direction.None;
    m_collDataCached.attack.forceCleanHit = true;
  }

  public override void Burn(Callback p_onBurnOut = null)
  {
    base.Burn(p_onBurnOut);
    
    (collisionData as PlayerCollisionData).attack.multiplier = damageMultiplier;
  }

  protected override void DealFlameDamage()
  {
    base.DealFlameDamage();

    if (dealDirectDamage)
    {
      // Example: Atk 50 with multiplier 0.2 gives 10 direct damage. Zero makes MonsterDamageLogic
      // compute the damage from stats instead.
      m_collDataCached.directDamage = m_collDataCached.attackerData.Atk * damageMultiplier;
    }
    else
    {
      m_collDataCached.directDamage = 0;
    }

    Messenger<PlayerCollisionData>.Invoke("monster_get_hit", collisionData as PlayerCollisionData);
  }
}
