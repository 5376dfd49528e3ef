/*
 * Static helpers for arrays and lists: random picks through Unity's Random, membership and lookup
 * by default equality, and a null-or-empty test.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class NBContainerUtil
{
    public static T RandomElement<T> (this T[] p_list)
    {
        if (p_list == null || p_list.Length == 0)
        {
            Dbg.LogWarn("Cannot random from the empty list: " + p_list, Dbg.NBLogType.COMMON_WARNING);

            return default(T);
        }

        // Random.Range with int bounds excludes the upper bound, so for three elements the index
        // is 0, 1 or 2.
        return p_list[UnityEngine.Random.Range(0, p_list.Length)];
    }

    public static T RandomElement<T> (this List<T> p_list)
    {
        if (p_list == null || p_list.Count == 0)
        {
            Dbg.LogWarn("Cannot random from the empty list: " + p_list, Dbg.NBLogType.COMMON_WARNING);

            return default(T);
        }

        return p_list[UnityEngine.Random.Range(0, p_list.Count)];
    }

    /// <summary>
    /// Reports whether any element of the array equals the given value.
    /// </summary>
    public static bool IsContain<T> (T[] p_array, T p_value)
    {
        // A null array throws ArgumentNullException from Array.IndexOf.
        return Array.IndexOf<T>(p_array, p_value) >= 0;
    }

    public static T Find<T> (T[] p_array, T p_value)
    {
        // Array.Find returns the first match, or default(T) when nothing matches, so a found
        // default value looks the same as no match.
        return Array.Find<T>(p_array, delegate (T content)
        {
            // Null elements are compared safely through the default comparer.
            return EqualityComparer<T>.Default.Equals(content, p_value);
        });
    }

    public static bool IsNullOrEmpty<T> (T[] p_array)
    {
        return p_array == null || !(p_array.Length > 0);
    }
}
