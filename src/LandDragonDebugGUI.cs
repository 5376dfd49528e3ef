/*
 * Empty MonsterDebugGUI subclass; the attribute makes Unity require a LandDragonAI.
 */
using UnityEngine;

[RequireComponent(typeof(LandDragonAI))]
public class LandDragonDebugGUI : MonsterDebugGUI
{
	public LandDragonDebugGUI()
	{
	}
}
