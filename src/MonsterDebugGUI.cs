/*
 * Empty MonoBehaviour used as the base of the monster debug components.
 */
using UnityEngine;

public class MonsterDebugGUI : MonoBehaviour
{
	public MonsterDebugGUI()
	{
	}
}
