/*
 * Immutable record of the localization keys and sprite names used to show one skill, with one
 * variant for the owner's own use and one for assist use. Every field is readonly and set once by
 * the public constructor. The private constructor builds NONE_SKILL_VISUAL, whose skill is NONE
 * and whose strings are all empty.
 */
using UnityEngine;

/// <summary>
/// Data specifying how to visualize a skill.
/// </summary>
public class SkillVisual {
    /// <summary>
    /// Shared instance that holds only the field defaults.
    /// </summary>
    public static SkillVisual NONE_SKILL_VISUAL = new SkillVisual();

    public readonly ItemEnum.Skill skill            = ItemEnum.Skill.NONE;
    public readonly string label_self               = string.Empty;
    public readonly string description_self         = string.Empty;
    public readonly string sprite_self              = string.Empty;
    public readonly string label_assist             = string.Empty;
    public readonly string description_assist       = string.Empty;
    public readonly string sprite_assist            = string.Empty;

    /// <summary>
    /// Private, so the all-default instance can only be created inside this class.
    /// </summary>
    private SkillVisual() { }

    public SkillVisual(ItemEnum.Skill _skill,
                       string _label_self,
                       string _description_self,
                       string _sprite_self,
                       string _label_assist,
                       string _description_assist,
                       string _sprite_assist)
    {
        skill                = _skill;
        label_self           = _label_self;
        description_self     = _description_self;
        sprite_self          = _sprite_self;
        label_assist         = _label_assist;
        description_assist   = _description_assist;
        sprite_assist        = _sprite_assist;
    }

    public override string ToString()
    {
        // Prints the skill and its self values on one line and the assist values on the next, each
        // labelled with a short prefix.
        return string.Format("[SkillVisual]\n"+
                             "{0}  label_s:{1}  desc_s:{2}  sprite_s:{3}\n"+
                             "label_a:{4}  desc_a:{5}  sprite_a:{6}\n",
                             skill,
                             label_self,
                             description_self,
                             sprite_self,
                             label_assist,
                             description_assist,
                             sprite_assist);
    }
}
