using System;

/// <summary>
/// Battle-specific data structure.
/// </summary>
public class Battle
{
	/// <summary>
	/// Battle types. Note that this order will be used as battle event IDs.
	/// </summary>
	public enum Type
	{
        /// <summary>
        /// These values are used as battle event IDs, so reordering or inserting entries changes
        /// the IDs.
        /// </summary>
        Dungeon,
        Survival,
        DungeonEvent,
        PetEvent,

		Max,
	}
	
	public static Type FromString(string p_string)
	{		
		// Matching ignores case; unknown names give Max, which ToString maps to an empty string.
		p_string = p_string.ToLower();
		
		if(p_string == "dungeon")		return Type.Dungeon;
		if(p_string == "survival")		return Type.Survival;
        if (p_string == "dungeonevent") return Type.DungeonEvent;
        if (p_string == "petevent") return Type.PetEvent;
		
		return Type.Max;
	}

	public static string ToString(Type p_type)
	{
		if(p_type == Type.Dungeon)		return "Dungeon";
		if(p_type == Type.Survival)		return "Survival";
        if (p_type == Type.DungeonEvent) return "DungeonEvent";
        if (p_type == Type.PetEvent) return "PetEvent";
		
		return string.Empty;
	}
}
