/*
 * Interface exposing an armor set skill's type and whether it has triggered.
 */
using UnityEngine;

interface ArmorSetSkill
{
	SkillEnum.ArmorSetSkill armorSkillType
	{
		get;
	}
	
	
	bool skillTriggered
	{
		get;
	}
}
