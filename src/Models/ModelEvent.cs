/*
 * Maps event names to the event enum and back, and holds plain records for server dungeon events
 * and social messages.
 */
using UnityEngine;
using System;

public class EventEnum
{
	public enum Type
	{
		Dungeon,
		Pet,
		Tutorial,
		Max,
	}

	public static Type FromString(string p_string)
	{
		// Lower-casing first makes the match case-insensitive: "DUNGEON" gives Dungeon. Anything
		// unknown gives Max.
		p_string = p_string.ToLower();

		if (p_string == "dungeon")		return Type.Dungeon;
		if (p_string == "pet")			return Type.Pet;
		if (p_string == "tutorial")		return Type.Tutorial;

		return Type.Max;
	}

	/// <summary>
	/// Static overload taking the enum, separate from object.ToString; Max gives an empty string.
	/// </summary>
	public static string ToString(Type p_event)
	{
		if (p_event == Type.Dungeon)	return "Dungeon";
		if (p_event == Type.Pet)		return "Pet";
		if (p_event == Type.Tutorial)	return "Tutorial";

		return string.Empty;
	}
}

namespace Models	
{
	public class ServerDungeonEvent
	{
		public string id = string.Empty;
		public string name = string.Empty;
		public Element.Type element = Element.Type.Metal;
		public int difficulty = 1;
		public int min = 1;
		public int max = 1;
		public int igcReward = 0;
		public int staminaCost = 0;

		public string category = string.Empty;
		public EventEnum.Type type = EventEnum.Type.Dungeon;

		public bool is_cleared = false;
		public bool is_new = false;
	}

	public class SocialMessageDetails
	{
		public long ts = 0;

		public string fromValladorId = string.Empty;
		public string toValladorId = string.Empty;

		public string fromName = string.Empty;
		public string toName = string.Empty;

		public string message = string.Empty;

		public SocialMessageDetails() {}
	}
}
