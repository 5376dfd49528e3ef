using UnityEngine;

/// <summary>
/// Equipment.
/// This class also provide convenient function for part classification given in different forms.
/// Ex) translating strings into different classification system of parts.
/// </summary>
public class Equipment
{
	/// <summary>
	/// Equipment.Part type.
	/// This will be the 'master' enum type of parts
	/// </summary>
	public enum Part
	{
		/// <summary>
		/// Max doubles as the "unknown part" result of FromString.
		/// </summary>
		Helm = 0,
		Shoulder,
		Chest,
		Pants,
		Weapon,
		Max,
	}
	
	/// <summary>
	/// The element defaults to Metal, the same fallback Element.FromString uses.
	/// </summary>
	public class Data
	{
		public string id = string.Empty;
		public float lifeMaxMod = 0.0f;
		public float minDamageMod = 0.0f;
		public float maxDamageMod = 0.0f;
		public float armorMod = 0.0f;
		public float critMod = 0.0f;
		public Element.Type element = Element.Type.Metal;
		public float elementDamage = 0.0f;
		public ItemDetails itemDetails = null;
		
		public override string ToString ()
		{
			return string.Format ("[Equipment.Data: LifeMaxMod={0}, MinDamageMod={1}, MaxDamageMod={2}, ArmorMod={3}, CritMod={4}, Element={5}\nItemDetails={6}]", lifeMaxMod, minDamageMod, maxDamageMod, armorMod, critMod, element, itemDetails);
		}
	}
	
	#region SubModel
	// submodel names
	public static string Helm = Part.Helm.ToString().ToLower();
	/// <summary>
	/// These are the lowercase enum names, for example "shoulder".
	/// </summary>
	public static string Shoulder = Part.Shoulder.ToString().ToLower();
	public static string Chest = Part.Chest.ToString().ToLower();
	public static string Pants = Part.Pants.ToString().ToLower();
	public static string Weapon = Part.Weapon.ToString().ToLower();
	public static string Belt = "belt";
	public static string Leg = "leg";		// This is for main player and mercs
	public static string Body = "body";		// This is for main player and mercs
	public static string Head = "head";		// Paperdolls with the name "Mask" are the same thing as helm and will be replaced.
	
	//  This is for parts slot empty. Except for weapon. Used in paperdolls.
	public static string Base = "base";
	public static string Empty = "empty";

	// NOTE: the order here is aligned to the armor order in the player.prefab
	private static Equipment.Part[] materialOrder = new Equipment.Part[]
	{
		Part.Pants,
		Part.Shoulder,
		Part.Weapon,
		Part.Chest,
		Part.Helm,
	};
	
	/// <summary>
	/// Gets the 'true' order number of the given part
	/// </summary>
	/// <param name="p_part">
	/// A <see cref="Equipment.Part"/>
	/// </param>
	/// <returns>
	/// A <see cref="System.Int32"/>
	/// </returns>
	public static int GetMaterialIndex(Equipment.Part p_part)
	{
		// Returns the part's slot in materialOrder, for example Weapon gives 2 and Helm gives 4.
		// Max gives -1.
		for( int i=0; i<materialOrder.Length; i++ )
		{
			if( materialOrder[i] == p_part )
				return i;
		}
		
		return -1;
	}
	#endregion

	/// <summary>
	/// Checks whether the given part is an armour part.
	/// </summary>
	public static bool IsArmour( Equipment.Part _part )
	{
		// Weapon and Max are not armour.
		return _part == Part.Chest || _part == Part.Helm || _part == Part.Pants || _part == Part.Shoulder;
	}


	public static Part FromString( string p_part )
	{
		// This is substring matching and the first test wins. "headchest" gives Helm. A null input
		// throws.
		string	part = p_part.ToLower();
		
		// Filter for helm
		if ( part.Contains("helm") || part.Contains( "head" ) )
			return Equipment.Part.Helm;
		
		// Filter for shoulders
		if ( part.Contains( "shoulder" ) )
			return Equipment.Part.Shoulder;
		
		// Filter for body
		if ( part.Contains( "chest" ) || part.Contains( "body" ) )
			return Equipment.Part.Chest;
		
		// Filter for pants
		if( part.Contains( "pants" ) || part.Contains( "leg" ) || part.Contains("legging") )
			return Equipment.Part.Pants;
		
		// Filter for weapon
		if( part.Contains( "weapon" ) )
			return Equipment.Part.Weapon;

		Dbg.LogWarn("Could not convert the given Part : " + p_part, Dbg.NBLogType.COMMON_WARNING);
		// Unmatched names are logged and return Max.
		return Equipment.Part.Max;
	}
	
	
	public static string ConvertString( string _part )
	{
		// This maps to submodel names, for example "Chest" to "body". Both "shoulder" and
		// "shoulders" match the shoulder submodel.
		string part = _part.ToLower();
		
		// Filter for helm
		if ( part.Contains("helm") || part.Contains( "head" ) )
			return Equipment.Head;
				
		// Filter for shoulders
		if ( part.Contains( "shoulder" ) )
			return Equipment.Shoulder;
		
		// Filter for body
		if ( part.Contains( "chest" ) || part.Contains( "body" ) )
			return Equipment.Body;

		// Filter for pants
		if( part.Contains( "pants" ) || part.Contains( "leg" ) || part.Contains("legging") )
			return Equipment.Leg;
		
		// Filter for weapon
		if( part.Contains( "weapon" ) )
			return Equipment.Weapon;
				
		// Default return
		return Belt;
	}
	
	public static string ToString( Part p_part )
	{
		// Names agree with ConvertString. Max falls through to "belt".
		if( p_part == Part.Helm ) 		return Equipment.Head;
		if( p_part == Part.Chest ) 		return Equipment.Body;
		if( p_part == Part.Pants ) 		return Equipment.Leg;
		if( p_part == Part.Shoulder ) 	return Equipment.Shoulder;
		if( p_part == Part.Weapon ) 	return Equipment.Weapon;

		return Belt;
	}
}
