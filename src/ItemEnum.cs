/*
 * Defines the item enums and turns text into their values. Each parser except CategoryFromString
 * walks an enum's integer range from its lowest value up to just below Max. It casts each integer
 * back and compares lower-cased names, exactly or, for loot types, by substring. When nothing
 * matches it returns Max as the failure value. CategoryFromString chains exact name checks, the
 * loot-type parser and Equipment.FromString to pick a category.
 */
using System;

public class ItemEnum
{
	public enum Category
	{
		NONE = -1,
		EQUIPMENT = 0,
		LOOT,
		Max,
	}

	public enum Chest
	{
		NONE = -1,
		// Equipment
		LOWEST = 0,
		LOW,
		MEDIUM,
		HIGH,
		VERYHIGH,

		// Not for equipment
		Max,
	}

	public enum LootType
	{
		NONE = -1,
		IGC = 0,
		HP,
		ESSENCE,
		PET,
		Max,
	}

	/// <summary>
	/// Values from zero alternate weapon then armour for each class, so weapon skills are even
	/// (WEAPON_HILL = 2) and armour skills odd (ARMOUR_HILL = 3).
	/// </summary>
	public enum Skill
	{
		NONE = -3,
		WEAPON_NONE = -2,
		ARMOUR_NONE = -1,

		// Item Order
		WEAPON_GHOUL = 0,
		ARMOUR_GHOUL,

		WEAPON_HILL,
		ARMOUR_HILL,

		WEAPON_BRUTE,
		ARMOUR_BRUTE,

		WEAPON_ROGUE,
		ARMOUR_ROGUE,

		WEAPON_SOLDIER,
		ARMOUR_SOLDIER,

		// Not for equipment
		Max,
	}

	public enum Type
	{
		NONE = -1,
		BASE_WEAPON = 0,
		BASE_ARMOUR_CHEST,
		BASE_ARMOUR_HELM,
		BASE_ARMOUR_SHOULDERS,
		BASE_ARMOUR_LEGGINGS,

		HEAVY_WEAPON,
		FAST_WEAPON,
		HEAVY_ARMOUR_CHEST,
		FAST_ARMOUR_CHEST,
		HEAVY_ARMOUR_HELM,
		FAST_ARMOUR_HELM,
		HEAVY_ARMOUR_SHOULDERS,
		FAST_ARMOUR_SHOULDERS,
		HEAVY_ARMOUR_LEGGINGS,
		FAST_ARMOUR_LEGGINGS,

		ESSENCE,
		CONSUMABLE,
		PET,

		// Not for equpimnet
		Max,
	}

	public static Skill SkillFromString(string _string)
	{
		string toCheck = _string.ToLower();

		// Starting at -3 lets the three negative entries match too; case is ignored, so
		// "Weapon_Hill" gives WEAPON_HILL.
		for (int i = (int)Skill.NONE; i < (int)Skill.Max; i++)
		{
			Skill skillType = (Skill)i;

			string skillName = skillType.ToString().ToLower();
			if (toCheck == skillName)
				return skillType;
		}

		return Skill.Max; // error here
	}

	public static Type TypeFromString(string _string)
	{
		string toCheck = _string.ToLower();

		for (int i = (int)Type.NONE; i < (int)Type.Max; i++)
		{
			Type type = (Type)i;

			string typeName = type.ToString().ToLower();
			if (toCheck == typeName)
				return type;
		}

		// Unlike the other parsers here, the unmatched text is logged as a warning.
		UnityEngine.Debug.LogWarning(_string);

		return Type.Max; // error here
	}

	public static Chest ChestFromString(string _string)
	{
		string toCheck = _string.ToLower();

		for (int i = (int)Chest.NONE; i < (int)Chest.Max; i++)
		{
			Chest type = (Chest)i;

			string chestName = type.ToString().ToLower();
			if (toCheck == chestName)
				return type;
		}

		return Chest.Max; // error here
	}

	public static Category CategoryFromString(string _string)
	{
		// These two checks are exact and case-sensitive, so "loot" skips them and falls through to
		// the later checks.
		if (_string == Category.EQUIPMENT.ToString())
		{
			return Category.EQUIPMENT;
		}
		if (_string == Category.LOOT.ToString())
		{
			return Category.LOOT;
		}
		LootType lootType = LootTypeString(_string);
		if (lootType != LootType.Max && lootType != LootType.NONE)
		{
			return Category.LOOT;
		}
		if (Equipment.FromString(_string) != Equipment.Part.Max)
		{
			return Category.EQUIPMENT;
		}
		return Category.NONE;
	}

	public static LootType LootTypeString(string _string)
	{
		string toCheck = _string.ToLower();

		for (int i = (int)LootType.NONE; i < (int)LootType.Max; i++)
		{
			LootType type = (LootType)i;

			string typeName = type.ToString().ToLower();
			// The first enum name found anywhere in the text wins, so "hp_potion" gives HP; NONE
			// is tried first, so any text containing "none" gives NONE.
			if (toCheck.Contains(typeName))
				return type;
		}

		return LootType.Max; // error here
	}
}
