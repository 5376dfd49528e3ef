/*
 * Holds the battle's skills. On Start it gathers every Skill under this object, enables the player
 * skills that the player's data grants and the friend assist skills that the first friend's data
 * grants, and disables the rest. One friend assist skill is chosen as friendSkill, with armor set
 * skills taking priority, and its cutscene prefab is loaded. TriggerFriendAssistSkill fires that
 * skill and then disables it unless infiniteFriendAsssist is set.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class SkillSystem : SingletonComponent<SkillSystem>
{
	public static bool infiniteFriendAsssist = false;
	
	public Skill[] skills { get; private set; }
	public PlayerSkill[] playerSkills { get; private set; }
	public FriendAssistSkill friendSkill { get; private set; }
	
	public Action<FriendAssistSkill> onFriendAssistSkillChangedCallback { get; set; }
	
	void Start()                                                                                  {
		var stageMgr = SingletonComponent<StageManager>.Instance;
    Player player = null;
    PlayerData friendData = null;
    if (stageMgr != null)
		{
      if (stageMgr.PlayerObject != null)
      {
        player = stageMgr.PlayerObject.GetComponent<Player>();
      }
      friendData = stageMgr.GetFriendData(0);
    }
    
    skills = gameObject.GetComponentsInChildren<Skill>();
    var playerSkillList = new List<PlayerSkill>();
    // Branch order matters: a skill is tested as a player skill first and then as a friend assist
    // skill, and anything matching neither is disabled.
    foreach (var skill in skills)
    {
      if (skill == null)                                                                        continue;
      
      else if(player != null && skill is PlayerSkill && skill.DoesCharacterHaveSkill(player.Data))
      {
        skill.enabled = true;
        playerSkillList.Add(skill as PlayerSkill);
      }
      else if(friendData != null && skill is FriendAssistSkill && skill.DoesCharacterHaveSkill(friendData))
      {
        skill.enabled = true;
        // The first matching friend skill is taken, and a later ArmorSetSkill replaces a non-armor
        // one but not another armor one. For example, Heal followed by an armor skill ends with
        // the armor skill, and the callback fires twice.
        if (friendSkill == null
          || skill is ArmorSetSkill && !(friendSkill is ArmorSetSkill))
        {
          friendSkill = skill as FriendAssistSkill;
          if (onFriendAssistSkillChangedCallback != null)
            onFriendAssistSkillChangedCallback(friendSkill);
        }
      }
      else
      {
        skill.enabled = false;
      }
    }
    // playerSkills is set only here, so DoesPlayerHaveSkill must not be called before Start.
    playerSkills = playerSkillList.ToArray();

		if (friendSkill != null)
		{
			CutsceneController.LoadCutscenePrefab(friendSkill.cutsceneEnum);
		}
	}
	
	// ============================================================================
	// Methods
	public bool DoesPlayerHaveSkill(Type p_skillType)
	{
    foreach (var skill in playerSkills)
    {
      // Compares exact types, so a subclass of p_skillType does not count.
      if (skill.GetType() == p_skillType)
      {
        return true;
      }
    }
    return false;
  }
  
	public void TriggerFriendAssistSkill()                                                         {
    if (friendSkill != null)
    {
      friendSkill.Trigger();
      if (!infiniteFriendAsssist)
        friendSkill.enabled = false;
    }
  }
}
