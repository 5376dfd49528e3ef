/*
 * Post kinds; General is the only value, equal to 0.
 */
using UnityEngine;

public enum PostType
{
	General,
}
