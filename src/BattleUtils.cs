// Structure of Monster Blade girl
// Battle logic - Battle stage - Player, Monster
//                            |
//                             - Skill system - Superattack, Friendship, SMS
//                            |
//                             - Battle Camera
//                            |
//                             - Cutscene controller
//                            |
//                             - DrainManaLogic
//
// Battle stage - Blade System - Blade Paths

using UnityEngine;

public static class BattleUtils
{
    /// <summary>
    /// Cache used by the property below; it stays null until
    /// SingletonComponent&lt;SkillSystem&gt;.Instance returns a non-null value.
    /// </summary>
    private static SkillSystem m_skillSystem=null;
    private static SkillSystem skillSystem {
        get {
            // The lookup repeats on every access while the cache is null, so a system created
            // later is still picked up; once found, it is reused without another lookup.
            if (null == m_skillSystem)
            {
                m_skillSystem = SingletonComponent<SkillSystem>.Instance;
            }
            
            return m_skillSystem;
        }
    }
    
    /// <summary>
    /// Cached the same way as the skill system, with the same retry while null.
    /// </summary>
    private static SuperAttackSystem m_superAttackSystem=null;
    private static SuperAttackSystem superAttackSystem {
        get {
            if (null == m_superAttackSystem)
            {
                m_superAttackSystem = SingletonComponent<SuperAttackSystem>.Instance;
            }
            
            return m_superAttackSystem;
        }
    }
    
    /// <summary>
    /// Applies one enable or disable request, passing p_requester along, first to the super attack
    /// skill data and then to the friend skill data; either system is skipped without error when it
    /// or its logic object is missing.
    /// </summary>
    public static void EnableSkills(bool p_enable, UnityEngine.Object p_requester)
    {
        // Main Skills
        if (null != superAttackSystem && null != superAttackSystem.superAttackLogic)
        {    
            if (p_enable)
            {
                superAttackSystem.superAttackLogic.data.EnableSkill(p_requester);
            }
            else
            {
                superAttackSystem.superAttackLogic.data.DisableSkill(p_requester);
            }
        }
        
        // Sub Skill
        if (null != skillSystem && null != skillSystem.friendSkill)
        {    
            if (p_enable)
            {
                skillSystem.friendSkill.skillData.EnableSkill(p_requester);
            }
            else
            {
                skillSystem.friendSkill.skillData.DisableSkill(p_requester);
            }
        }
    }
}
