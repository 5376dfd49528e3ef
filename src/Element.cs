using UnityEngine;

/// <summary>
/// Element
/// </summary>
public class Element
{
	/// <summary>
	/// usage: resistanceTable[element1, element2] ;;contains element x's advantage amount over element y
	/// </summary>
	/// <remark>
	/// Element.Type { None = -1, Fire, Earth, Lightning, Water, Metal, Max = 5 }
	/// </remark>
	public static readonly float[,] resistanceTable = new float[,]
	{
		{ 1.0f, 2.0f, 1.0f, 0.0f, 1.0f }, /* fire */
		{ 0.0f, 1.0f, 1.0f, 2.0f, 1.0f }, /* earth */
		{ 1.0f, 1.0f, 1.0f, 1.0f, 2.0f }, /* lightning */
		{ 2.0f, 0.0f, 1.0f, 1.0f, 1.0f }, /* water */
		{ 1.0f, 1.0f, 2.0f, 1.0f, 1.0f }  /* metal */
	};
	
	/// <summary>
	/// key value strings used for element lookup for damage calculation
	/// </summary>
	public static readonly string[] typeStrings = { "Fire", "Earth", "Lightning", "Water", "Metal" };
	
	/// <summary>
	/// Element type
	/// </summary>
	public enum Type
	{
		/// <summary>
		/// Fire to Metal must stay 0..4 because they index resistanceTable, typeStrings and the
		/// lookup arrays. Max equals the count.
		/// </summary>
		None = -1,
		Fire = 0,
		Earth,
		Lightning,
		Water,
		Metal,
		Max = 5,
	}
	
	/// <summary>
	/// Gets the weak element.
	/// </summary>
	/// <returns>
	/// The weak element.
	/// </returns>
	/// <param name='p_element'>
	/// P_element.
	/// </param>
	public static Type GetWeakElement( Type p_element )
	{
		// None, Max or any value outside the range is logged and yields None.
		if( p_element <= Type.None || p_element >= Type.Max )
		{
			Dbg.LogError("Invalid element type: " + (int)p_element, Dbg.NBLogType.COMMON_ERROR);
			return Type.None;
		}

		// This is the element p_element beats, matching the 2 in its table row. For example, Fire
		// beats Earth, since resistanceTable[0,1] is 2.
		Type[] weak = { Type.Earth, Type.Water, Type.Metal, Type.Fire, Type.Lightning };
		return weak[ (int)p_element ];
	}
	
	/// <summary>
	/// Gets the strong element.
	/// </summary>
	/// <returns>
	/// The strong element.
	/// </returns>
	/// <param name='p_element'>
	/// P_element.
	/// </param>
	public static Type GetStrongElement( Type p_element )
	{
		if( p_element <= Type.None || p_element >= Type.Max )
		{
			Dbg.LogError("Invalid element type: " + (int)p_element, Dbg.NBLogType.COMMON_ERROR);
			return Type.None;
		}
		
		// This is the element that beats p_element. For example, Water beats Fire, since
		// resistanceTable[3,0] is 2.
		Type[] strong = { Type.Water, Type.Fire, Type.Metal, Type.Earth, Type.Lightning };
		return strong[ (int)p_element ];
	}
	
	/// <summary>
	/// Transform a given string value into a proper element type
	/// </summary>
	/// <param name="p_string">
	/// A <see cref="System.String"/>
	/// </param>
	/// <returns>
	/// A <see cref="Type"/>
	/// </returns>
	public static Type FromString( string p_string )
	{
		// Matching is case-insensitive, with "nature" and "neutral" as aliases. A null string
		// throws. Unknown names are logged and fall back to Metal.
		string element = p_string.ToLower();
		if( element == "fire" )
			return Type.Fire;
		else if( element == "nature" || element == "earth")
			return Type.Earth;
		else if( element == "lightning" )
			return Type.Lightning;
		else if( element == "water" )
			return Type.Water;
		else if( element == "metal" || element == "neutral" )
			return Type.Metal;

		Dbg.LogError("Wrong element given " + p_string + ". Use Metal as default.", Dbg.NBLogType.COMMON_ERROR);
		return Type.Metal;
	}
}
