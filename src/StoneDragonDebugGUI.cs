/*
 * Empty MonsterDebugGUI subclass; the attribute makes Unity require a StoneDragonAI.
 */
using UnityEngine;

[RequireComponent(typeof(StoneDragonAI))]
public class StoneDragonDebugGUI : MonsterDebugGUI
{
	public StoneDragonDebugGUI()
	{
	}
}
