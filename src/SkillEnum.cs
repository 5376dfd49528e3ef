/*
 * Lists the skill kinds and turns text into SelfSkill and AssistSkill values. Each parser
 * lowercases and trims its input, compares it with a string table whose positions are the enum
 * values, and returns None when nothing matches.
 */
using UnityEngine;

public class SkillEnum
{
  /// <summary>
  /// None is -1, so the first real member is 0 and Max equals the number of real members, which the
  /// parsers use as their loop bound.
  /// </summary>
  public enum AssistSkill
  {
    None = -1,
    Default,
    MassiveDamage,
    Heal,
    BuffDamage,
    BuffCritical,
    Stun,
    Max,
  }
  
  public enum SelfSkill
  {
    None = -1,
    LifeSteal,
    HitPoints,
    Damage,
    Critical,
    Armour,
    Max,
  }
  
  public enum ArmorSetSkill
  {
    None = -1,
    Wolf,
    WingChicken,
    StoneDragon,
    Hydra,
    LandDragon,
    EpicDragon,
    Max,
  }
  
  public static SelfSkill ParseSelfSkill(string p_string)
  {
    // The order must match SelfSkill's declaration, because the index is cast straight to the
    // enum; for example, " Armour " becomes "armour" at index 4, which is Armour.
    string[] selfSkillStr = 
    {
      "lifesteal",
      "hitpoints",
      "damage",
      "critical",
      "armour"
    };
    // A null input throws here.
    p_string = p_string.ToLower();
    p_string = p_string.Trim();
    for (int i = 0; i < (int)SelfSkill.Max; ++i)
    {
      if (selfSkillStr[i] == p_string)
        return (SelfSkill)i;
    }
    return SelfSkill.None;
  }
  
  public static AssistSkill ParseAssistSkill(string p_string)
  {
    string[] skillStrArray = 
    {
      "none",
      "massivedamage",
      "heal",
      "buffdamage",
      "buffcritical",
      "stun"
    };
    p_string = p_string.ToLower();
    p_string = p_string.Trim();
    for (int i = 0; i < (int)AssistSkill.Max; ++i)
    {
      if (skillStrArray[i] == p_string)
        return (AssistSkill)i;
    }
    return AssistSkill.None;
  }
}
