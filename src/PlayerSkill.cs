/*
 * Base for player skills, each reporting which SelfSkill type it is.
 */
using UnityEngine;

public abstract class PlayerSkill : Skill
{
	public abstract SkillEnum.SelfSkill selfSkillType { get; }
}
