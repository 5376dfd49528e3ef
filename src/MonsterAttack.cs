/*
 * Describes one monster attack: its kind, target zone, current phase, place in a combo, animation,
 * attack point, damage multiplier and knock speed. Static helpers turn config strings into Type
 * and Zone and pick a random attack kind. Instance checks say whether the attack can be blocked or
 * interrupted. The copy constructor duplicates every field, so a template attack can be cloned
 * before its phase or combo index is changed.
 */
using UnityEngine;
using System;

public class MonsterAttack
{
	public enum Type {
		None = -1,
		Weak,
		Heavy,
		Signature,
		Ranged,
		Roar,
		Combo,
		Max
	}

	public enum Zone {
		None = -1,
		Center,
		Left,
		Right,
		Area,
		Max
	}

	public enum Phase {
		None = -1,
		WindUp,
		DamageWindow,
		WindDown
	}

	public Type type = Type.None;
	public Zone zone = Zone.None;
	public Phase phase = Phase.None;
	
	public int comboIndex = 1;
	public int comboLength = 1;
	
	public string animationName = string.Empty;
	public string attackPoint = string.Empty;
	public float multiplier = 1.0f;
	public float knockSpeed;

	public MonsterAttack() {}

	public MonsterAttack(MonsterAttack p_rhs) {
		this.type = p_rhs.type;
		this.zone = p_rhs.zone;
		this.phase = p_rhs.phase;
		this.comboIndex = p_rhs.comboIndex;
		this.comboLength = p_rhs.comboLength;
		this.animationName = p_rhs.animationName;
		this.attackPoint = p_rhs.attackPoint;
		this.multiplier = p_rhs.multiplier;
		this.knockSpeed = p_rhs.knockSpeed;
	}

	/// <summary>
	/// Matches keywords as case-insensitive substrings in a fixed order, and the first match wins.
	/// For example, "heavy_combo" gives Heavy, and the keyword "light" maps to Weak. A string with
	/// no keyword gives None, and a null string throws on ToLower.
	/// </summary>
	public static Type GetTypeFromString(string p_type) {
		Type type = Type.None;
		string lowerCase = p_type.ToLower();

		if (lowerCase.Contains("light")) {
			type = Type.Weak;
		} else if (lowerCase.Contains("heavy")) {
			type = Type.Heavy;
		} else if (lowerCase.Contains("signature")) {
			type = Type.Signature;
		} else if (lowerCase.Contains("ranged")) {
			type = Type.Ranged;
		} else if (lowerCase.Contains("roar")) {
			type = Type.Roar;
		} else if (lowerCase.Contains("combo")) {
			type = Type.Combo;
		}

		return type;
	}

	/// <summary>
	/// Uses the same substring scheme as GetTypeFromString. "right" is tested before "left", so a
	/// string containing both gives Right.
	/// </summary>
	public static Zone GetZoneFromString(string p_zone) {
		Zone zone = Zone.None;
		string lowerCase = p_zone.ToLower();

		if (lowerCase.Contains("right")) {
			zone = Zone.Right;
		} else if (lowerCase.Contains("left")) {
			zone = Zone.Left;
		} else if (lowerCase.Contains("center")) {
			zone = Zone.Center;
		} else if (lowerCase.Contains("area")) {
			zone = Zone.Area;
		}

		return zone;
	}

	/// <summary>
	/// Only Weak, Ranged and Roar attacks can be blocked; Heavy, Signature and Combo cannot.
	/// </summary>
	public bool IsBlockable() {
		return (type == Type.Weak || type == Type.Ranged || type == Type.Roar);
	}

	/// <summary>
	/// True only while winding down after the last hit of a combo, e.g. comboIndex 3 of comboLength
	/// 3; earlier hits never qualify.
	/// </summary>
	public bool IsInteruptable() {
		return (phase == Phase.WindDown && comboIndex == comboLength);
	}

	public static Type RandomAttack(bool p_includeSignature) {
		Type output = Type.None;
		Type[] attackTypes = new Type[]{Type.Weak, Type.Heavy, Type.Combo, Type.Signature};
		// Signature is the last entry, and integer Random.Range excludes its upper bound. So max 3
		// allows only Weak, Heavy and Combo, while max 4 also allows Signature.
		int max = (p_includeSignature) ? attackTypes.Length : attackTypes.Length-1;

		int attempt = 0;
		do {
			int index = UnityEngine.Random.Range(0, max);
			output = attackTypes[index];
			attempt++;
			// Avoid : Infinite Loop / Array OutOfRangeException
		} while (output != Type.None && attempt < 10);

		// This will most likely never happen
		if (output == Type.None) {
			output = Type.Weak;
		}

		return output;
	}

	public override string ToString() {
		string output = "[MonsterAttack: ";
		output += "Type=" + type + ", ";
		output += "Zone=" + zone + ", ";
		output += "Combo Index=" + comboIndex + ", ";
		output += "Combo Length=" + comboLength + ", ";
		output += "Animation=" + animationName + ", ";
		output += "Attack Point=" + attackPoint + ", ";
		output += "Knock Speed =" + knockSpeed + ", ";
		output += "Multiplier=" + multiplier;
		return output;
	}
}
