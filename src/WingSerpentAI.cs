/*
 * Gives both the regular and the trash-boss wing serpent controllers the same swipe animations,
 * two for the left zone and two for the right.
 */
using UnityEngine;

public class WingSerpentAI : AIController 
{
    public float m_turnSpeed = 80f;
    public float m_fastTurnSpeed = 240f;

    protected override void Awake()
    {
        base.Awake();
        // Registered after base.Awake, so the names are assigned once the base controller has
        // finished its own Awake.
        string[] swipeLeftAnimations = new string[]
        {
            "Att_Swipe_Down_Left", // Claw sweep 
            "Att_Swipe_Left" // Claw sweep 2
        };
        string[] swipeRightAnimations = new string[]
        {
            "Att_Swipe_Down_Right", // Claw uppercut 2
            "Att_Swipe_Right" // Claw uppercut
        };

        AssignSwipeAttackAnim(MonsterAttack.Zone.Left, swipeLeftAnimations);
        AssignSwipeAttackAnim(MonsterAttack.Zone.Right, swipeRightAnimations);
    }
}


public class WingSerpentAI_TrashBoss : AIController_TrashBoss
{
    protected override void Awake()
    {
        base.Awake();
        // These are the same names and zones as in WingSerpentAI, repeated here because this class
        // derives from AIController_TrashBoss instead.
        string[] swipeLeftAnimations = new string[]
        {
            "Att_Swipe_Down_Left", // Claw sweep 
            "Att_Swipe_Left" // Claw sweep 2
        };
        string[] swipeRightAnimations = new string[]
        {
            "Att_Swipe_Down_Right", // Claw uppercut 2
            "Att_Swipe_Right" // Claw uppercut
        };

        AssignSwipeAttackAnim(MonsterAttack.Zone.Left, swipeLeftAnimations);
        AssignSwipeAttackAnim(MonsterAttack.Zone.Right, swipeRightAnimations);
    }
}
