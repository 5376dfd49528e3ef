/*
 * Serializable SkillData subtype for friend assists that adds no fields.
 */
using UnityEngine;

[System.Serializable]
public class FriendAssistData : SkillData {
}
