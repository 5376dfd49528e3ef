/*
 * Tutorial dodge logic that makes every strafe do nothing until the "tutorial_free_battle" message
 * sets m_isFreeBattle; after that, strafes run the base dodge logic. The listener is added in
 * Awake and removed in OnDestroy.
 */
using UnityEngine;

public class FirstCombatTutorialDodgeLogic : DodgeSystem {

	bool m_isFreeBattle = false;

    protected override void Awake() 
    { 
        base.Awake();    

        Messenger.AddListener("tutorial_free_battle", OnTutorialFreeBattle);
    }

    protected override void OnDestroy()
    {
		base.OnDestroy();
    
        Messenger.RemoveListener("tutorial_free_battle", OnTutorialFreeBattle);
    }

    void OnTutorialFreeBattle()
    {
        m_isFreeBattle = true;
    }

    protected override void StrafeLogic(Player.DodgeDirection p_dir)
    {
        if (m_isFreeBattle) {
            base.StrafeLogic(p_dir);
        }
    }
}
