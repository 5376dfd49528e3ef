using System;
using UnityEngine;
using System.Reflection;


/// <summary>
/// Helper class that provides a set of generic methods.
/// Must not use MonoBehaviour to limit memory usage. Using static members will take precedence over singleton components.
/// </summary>
public static class NBGeneric
{
	/// <summary>
	/// Swaps the specified generic values.
	/// </summary>
	/// <typeparam name="T"> </typeparam>
	/// <param name="p_lhs"> </param>
	/// <param name="p_rhs"></param>
	public static void Swap<T>(ref T p_lhs, ref T p_rhs)
	{ T tmp = p_lhs; p_lhs = p_rhs; p_rhs = tmp; }

	// Parsers

	/// <summary>
	/// Attempts to parse the string into an integer value.
	/// </summary>
	/// <param name="p_value"> The string to parse. </param>
	/// <param name="p_outResult"> The result of the parsing operation, it is 0 if the parsing fails. </param>
	/// <returns> true if the parsing was successful; otherwise, false. </returns>
	public static bool TryParse<T>(string p_value, out int p_outResult)
	{
		// The out value is set to 0 before the empty check, so a null or empty string returns
		// false with 0 and never reaches int.TryParse.
		p_outResult = 0;
		if (string.IsNullOrEmpty(p_value)) { return false; }
		return int.TryParse(p_value, out p_outResult);
	}
	/// <summary>
	/// Attempts to parse the string into a float value.
	/// </summary>
	/// <param name="p_value"> The string to parse. </param>
	/// <param name="p_outResult"> The result of the parsing operation, it is 0 if the parsing fails. </param>
	/// <returns> true if the parsing was successful; otherwise, false. </returns>
	public static bool TryParse<T>(string p_value, out float p_outResult)
	{
		p_outResult = 0;
		if (string.IsNullOrEmpty(p_value)) { return false; }
		return float.TryParse(p_value, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out p_outResult);
	}
	/// <summary>
	/// Attempts to parse the string into a long value.
	/// </summary>
	/// <param name="p_value"> The string to parse. </param>
	/// <param name="p_outResult"> The result of the parsing operation, it is 0 if the parsing fails. </param>
	/// <returns> true if the parsing was successful; otherwise, false. </returns>
	public static bool TryParse<T>(string p_value, out long p_outResult)
	{
		p_outResult = 0;
		if (string.IsNullOrEmpty(p_value)) { return false; }
		return long.TryParse(p_value, out p_outResult);
	}
	/// <summary>
	/// Attempts to parse the string into a specified type. (The type must provide such a parser.)
	/// </summary>
	/// <param name="p_value"> The string to parse. </param>
	/// <param name="p_outResult"> The result of the parsing operation, it is the default value of the type if the parsing fails. </param>
	/// <returns> true if the parsing was successful; otherwise, false. </returns>
	public static bool TryParse<T>(string p_value, out T p_outResult)
	{
		// T must expose a public static TryParse(string, out T), as bool or DateTime do; otherwise
		// the method logs a warning and returns false.
		p_outResult = default(T);
		// Using args and paramTypes arrays to specify the function we want.
		object[] args = { p_value, p_outResult };
		Type[] paramTypes = { typeof(string), typeof(T).MakeByRefType() };
		MethodInfo dynMethod = typeof(T).GetMethod("TryParse", BindingFlags.Public | BindingFlags.Static, null, paramTypes, null);
		if (dynMethod != null)
		{
			if (!(bool)dynMethod.Invoke(null, args))
			{
				Dbg.LogWarn("Parser return an error. Cannot parse: " + p_value, Dbg.NBLogType.COMMON_WARNING);
				return false;
			}
			// Invoke writes the by-ref result back into args[1], not into p_outResult, so the
			// value has to be read from the array after the call.
			p_outResult = (T)args[1];

			return true;
		}

		Dbg.LogWarn("No suitable parser function implemented.", Dbg.NBLogType.COMMON_WARNING);
		return false;
	}

	/// <summary>
	/// Returns whether a string contains non ASCII characters
	/// </summary>
	public static bool ContainsNonAsciiChar(string p_string)
	{
		for (int i = 0; i < p_string.Length; ++i)
		{
			char c = p_string[i];
			int charValue = c;
			// Any UTF-16 code unit above 127 counts; an empty string returns false.
			if (charValue > 127)
			{
				return true;
			}

		}

		return false;
	}

	/// <summary>
	/// Returns a string with the time converted to day/hour/minute format.
	/// </summary>
	/// <param name="p_time"> in seconds </param>
	public static string ConvertTimeToDDHHMM(long p_time)
	{
		// Negative input returns an empty string instead of a formatted time.
		if (p_time < 0) { return string.Empty; }

		System.TimeSpan ts = System.TimeSpan.FromSeconds(p_time);

		// Units have a default value so they would appear as 
		// untranslated if this method is used before the localization component initialized.
		var dayUnit = "d";
		var hourUnit = "h";
		var minuteUnit = "m";

		var loc = SingletonComponent<NBLocalization>.Instance;
		if (null != loc)
		{
			dayUnit = loc.Get("leaderboard_timer_day");
			hourUnit = loc.Get("leaderboard_timer_hour");
			minuteUnit = loc.Get("leaderboard_timer_minute");
		}

		var formatString = "{0}{1}:{2}{3}:{4}{5}";
		// Without whole days, everything up to the first colon is cut, leaving hours and minutes:
		// 3720 s gives "1h:2m", while 90060 s gives "1d:1h:1m".
		if (ts.Days <= 0)
		{
			formatString = formatString.Substring(formatString.IndexOf(":") + 1);
		}

		// Seconds are dropped, not rounded: 119 s shows as "0h:1m".
		var buildString = string.Format(formatString, ts.Days, dayUnit, ts.Hours, hourUnit, ts.Minutes, minuteUnit);
		return buildString;
	}
}
