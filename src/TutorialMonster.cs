/*
 * A monster variant for tutorials. It sets up and starts a random idle animation, does nothing in
 * Update and FixedUpdate, and when a battle starts it re-enables itself and goes idle.
 */
using UnityEngine;

public class TutorialMonster : Monster
{
	public bool IsTutorialMode = true;
	
    protected override void Awake()
    {
		base.Awake();
		InitIdleAnimationList();
    }
    
    protected override void Start()
    {
		base.Start();
		RandomIdleAnim(.3f, true);
    }

    protected override void Update()
    {
    }

    protected override void FixedUpdate()
    {
    }

    protected override void OnBattleStart()
    {
        enabled = true;
        Idle();
    }
}
