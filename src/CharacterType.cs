/*
 * Enum of four character kinds: main character, friend, stranger and dummy.
 */
using UnityEngine;

public enum CharacterType
{
	MainCharacter,
	Friend,
	Stranger,
	Dummy
}
